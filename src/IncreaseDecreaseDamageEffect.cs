/*
 * Plays an effect that raises or lowers damage, animating it once until an immediate stop. Blocked
 * effects show resisted text, stop at once and finish, and skipped ones play and finish. While
 * beenShowed is set, further Use calls finish without animation.
 */
using System.Collections.Generic;

public class IncreaseDecreaseDamageEffect : BaseBattleEffect
{
    bool beenShowed = false;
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
                Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " showed, skip");
                EffectPlayFinished();
                return;
            }
            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
            beenShowed = true;
        }
    }
    /// <summary>
    /// Left empty, so only StopEffectsNow clears beenShowed and lets the animation play again.
    /// </summary>
    public override void StopEffects()
    {
    }
    public override void StopEffectsNow()
    {
        base.StopEffectsNow();
        beenShowed = false;
    }
}
