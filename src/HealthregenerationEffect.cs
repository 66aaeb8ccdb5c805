/*
 * Adds an inspector-set color; PlayEffects only defers to the base class.
 */
using UnityEngine;
public class HealthregenerationEffect : BaseBattleEffect
{
    [SerializeField]
    Color color;

    public override void PlayEffects()
    {
        base.PlayEffects();
    }
}
