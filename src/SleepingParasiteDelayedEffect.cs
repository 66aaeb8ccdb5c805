/*
 * On its first successful enable, plays the parasite effect instance on one of the scene's pets,
 * then runs base enabling. If that pet has no instance, one is created from the effect settings
 * first.
 */
using UnityEngine;

public class SleepingParasiteDelayedEffect : SympleDelayedEffect {
    bool enableEffect = false;

    public override void EnadleEffect()
    {
        if (enableEffect == false)
        {
            // The enemy pet's instance plays when the local account is the target; otherwise the
            // player pet's plays.
            BasePet p = _effect.toId == Account.Instance.ID ? BattleController.Instance.fight.Scene.EnemyPet : BattleController.Instance.fight.Scene.PlayerPet;
            if (p.battleEffects.ContainsKey(_effect.id))
            {
                p.battleEffects[_effect.id].PlayEffects();
                enableEffect = true;
            }
            else
            {
                if (!SettingsProvider.Instance.Effects.ContainsKey(_effect.id))
                {
                    Logger.Log(LogMode.Error, LoggerLogType.Settings, "Effect not found ", _effect.id);
                    // Returning here skips base.EnadleEffect and leaves enableEffect false, so a
                    // later call tries again.
                    return;
                }
                
                p.InitEfect(SettingsProvider.Instance.Effects[_effect.id]);
                
                p.battleEffects[_effect.id].PlayEffects();
                enableEffect = true;
            }            
            
            base.EnadleEffect();
        }
    }
}
