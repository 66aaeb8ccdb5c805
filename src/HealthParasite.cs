/*
 * Plays the health parasite effect. A blocked effect shows resisted text, stops at once and
 * finishes, and a skipped one plays its effects and finishes. One already active in the
 * delayed-effects manager finishes with no animation; otherwise its animation and automatic finish
 * start.
 */
using System.Collections.Generic;
using UnityEngine;
public class HealthParasite : BaseBattleEffect
{
    public override void Use(BattleEffect effect, List<BattleEffect> effectsLeft, Callbacks.FightEffectsCallback callback)
    {
        this.effect = effect;
        this._effectsLeft = effectsLeft;
        this._callback = callback;

        if (effect.BeenBlocked)
        {
            ShowResistedText(effect);
            StopEffectsNow();
            EffectPlayFinished();
            return;
        }

        if(effect.Skipped)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " skipped");
            PlayEffects();
            EffectPlayFinished();
        }
        else
        {
            if (DelayedEffectsManager.Instance.ContainsActiveEffect(effect))
            {
                EffectPlayFinished();
                return;
            }
            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
        }
    }

    /// <summary>
    /// Left empty, so the base StopEffects does not run for this effect.
    /// </summary>
    public override void StopEffects()
    {

    }
}
