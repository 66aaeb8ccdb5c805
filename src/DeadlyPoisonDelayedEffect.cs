/*
 * On each update, stops at once the enemy pet's effect instance with this effect's id, if it has
 * one.
 */
using UnityEngine;

public class DeadlyPoisonDelayedEffect : SympleDelayedEffect
{
    public override void EffectUpdated(BattleEffect effect)
    {
		if (owner.enemy.battleEffects.ContainsKey (effect.id)) {
			owner.enemy.battleEffects [effect.id].StopEffectsNow ();
		}
    }
}
