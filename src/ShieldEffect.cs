/*
 * Plays a shield animation once, then finishes later Use calls without animation while beenShowed
 * is set. Skipped effects play and finish at once. beenShowed clears on an immediate stop, or on a
 * stop event after a repeated call.
 */
using System.Collections.Generic;

public class ShieldEffect : BaseBattleEffect
{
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
                Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " showed, skip");
                EffectPlayFinished();
                // Attached only on a repeated call. EffectBeenPlayed clears the flag on the next
                // stop event and detaches itself.
                effectWasStopedEvent += EffectBeenPlayed;
                return;
            }

            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
            beenShowed = true;
        }
    }
    public override void StopEffectsNow()
    {
        base.StopEffectsNow();
        beenShowed = false;
    }
    void EffectBeenPlayed()
    {
        beenShowed = false;
        effectWasStopedEvent -= EffectBeenPlayed;
    }
}
