/*
 * Plays the amnesia effect for one step. A skipped effect plays its effects and finishes at once.
 * One that the delayed-effects manager already holds as active finishes with no animation. Any
 * other starts its animation and its automatic finish.
 */
using System.Collections.Generic;

public class AmneziaEffect : BaseBattleEffect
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
            if (DelayedEffectsManager.Instance.ContainsActiveEffect(effect))
            {
                Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " been played, skip");
                EffectPlayFinished();
                return;
            }

            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
        }
    }
}
