/*
 * Plays a quick attack animation once, then finishes later Use calls without animation while
 * beenShowed is set. Skipped effects play and finish at once.
 */
using System.Collections.Generic;

public class QuickAttackEffect : BaseBattleEffect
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
                // The reset handler is attached only on a repeated call like this one, so
                // beenShowed stays set until a stop event fires after at least one repeat. The
                // handler then detaches itself.
                effectWasStopedEvent += EffectBeenPlayed;
                return;
            }
            StartCoroutine(PlayEffectAnimation(effect.animationId));
            StartCoroutine("FinishEffectAutomaticly");
            beenShowed = true;
            
        }
    }
    void EffectBeenPlayed()
    {
        beenShowed = false;
        effectWasStopedEvent -= EffectBeenPlayed;
    }
}
