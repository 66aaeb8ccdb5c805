/*
 * Shows poison influence text on the player's or the enemy's UI, or resisted text instead when the
 * effect was blocked. No extra label goes with the influence.
 */
using UnityEngine;

public class PoisonEffect : BaseBattleEffect
{
    [SerializeField]
    Color color;
    protected override void ShowPlayerInfluanceText(BattleEffect effect)
    {
        if (effect.BeenBlocked)
        {
            ShowResistedText(effect);
        }
        else
        {
            parentPet.uiController.ShowInfluance(effect, string.Empty);
        }
    }
    protected override void ShowEnemyInfluanceText(BattleEffect effect)
    {
        if (effect.BeenBlocked)
        {
            ShowResistedText(effect);
        }
        else
        {
            parentPet.enemy.uiController.ShowInfluance(effect, string.Empty);
        }
    }
}
