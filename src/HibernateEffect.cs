/*
 * Plays the hibernate effect once until it is stopped, and adds a floating localized hibernate
 * label to the influence text. A skipped effect plays and finishes at once. While beenShowed is
 * set, further Use calls finish without animation.
 */
using System.Collections.Generic;
using UnityEngine;
public class HibernateEffect : BaseBattleEffect
{
    [SerializeField]
    private float lifeTime = 1f;

    [SerializeField]
    Color color;
    bool beenShowed = false;
    public override void Use(BattleEffect effect, List<BattleEffect> effectsLeft, Callbacks.FightEffectsCallback callback)
    {
        this.effect = effect;
        this._effectsLeft = effectsLeft;
        this._callback = callback;
        
        if (effect.Skipped)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " skipped");
            PlayEffects();
            EffectPlayFinished();
        }
        else
        {
            if (beenShowed)
            {
                Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " been played, skip");
                EffectPlayFinished();
                return;
            }
            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
            beenShowed = true;
            // EffectBeenPlayed clears beenShowed on the next stop event and then detaches itself,
            // so each shown play adds one handler that runs once.
            effectWasStopedEvent += EffectBeenPlayed;
        }
    }
    void EffectBeenPlayed()
    {
        beenShowed = false;
        effectWasStopedEvent -= EffectBeenPlayed;
    }
    protected override void ShowPlayerInfluanceText(BattleEffect effect)
    {
        base.ShowPlayerInfluanceText(effect);
        // lifeTime defaults to 1 and color comes from the inspector. The enemy override shows the
        // same label on the enemy's UI.
        parentPet.uiController.ShowMovable(LocalizationProvider.GetString(StringKey.EFFECT_HIBERNATE), lifeTime, color, string.Empty);
    }
    protected override void ShowEnemyInfluanceText(BattleEffect effect)
    {
        base.ShowEnemyInfluanceText(effect);
        parentPet.enemy.uiController.ShowMovable(LocalizationProvider.GetString(StringKey.EFFECT_HIBERNATE), lifeTime, color, string.Empty);
    }
}
