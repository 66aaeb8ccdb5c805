/*
 * Shows the sleeping parasite effect's influence each time it applies; otherwise repeat Use calls
 * finish once beenShowed is set. A blocked effect shows resisted text only the first time, and
 * skipped effects play and finish. StopEffectsNow clears beenShowed.
 */
using System.Collections.Generic;

public class SleepingParasiteEffect : BaseBattleEffect
{
    bool beenShowed = false;

    public override void Use(BattleEffect effect, List<BattleEffect> effectsLeft, Callbacks.FightEffectsCallback callback)
    {
        this.effect = effect;
        this._effectsLeft = effectsLeft;
        this._callback = callback;

        // Once beenShowed is set, a blocked effect goes on to the branches below.
        if (effect.BeenBlocked && !beenShowed)
        {
            ShowResistedText(effect);
            EffectPlayFinished();
            beenShowed = true;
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
            // Influance must be set here, because it is read without a null check.
            if (effect.Influance.Applyable)
            {
                ShowInfluance();
                beenShowed = true;
            }
            else
            {
                if (beenShowed)
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.AbilityCasting, effect.id, " showed, skip");
                    EffectPlayFinished();
                    return;
                }
                
                // The first non-applying call only sets the flag; it neither animates nor
                // finishes.
                beenShowed = true;
            }
        }
    }

    public override void StopEffects()
    {
    }

	public override void StopEffectsNow()
	{
		base.StopEffectsNow();
		beenShowed = false;
	}
}
