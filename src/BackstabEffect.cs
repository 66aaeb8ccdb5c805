/*
 * Plays the backstab effect. A skipped effect plays its effects and finishes at once, one whose
 * influence does not apply finishes with no animation, and any other starts its animation and
 * automatic finish.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackstabEffect : BaseBattleEffect
{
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
            // Influance must be set here, because it is read without a null check.
            if (!effect.Influance.Applyable)
            {
                Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, "backstab has no influance skip");
                EffectPlayFinished();
            }
            else
            {

                StartCoroutine(PlayEffectAnimation(effect.animationId));
                // Started by name, so it can be stopped with StopCoroutine using the same string.
                StartCoroutine("FinishEffectAutomaticly");
            }
        }
    }
}
