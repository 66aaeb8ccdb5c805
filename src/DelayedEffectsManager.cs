/*
 * Keeps one shared registry of delayed battle effects keyed by localId. StoreDelayedEffects
 * creates a display object for each new delayed effect, UpdateDelayedEffects and CompleteEffect
 * act on stored entries, and the query methods report which effects the local player or the
 * opponent is under. Init must run first, since it creates Instance and its dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class DelayedEffectsManager
{
	public static DelayedEffectsManager Instance;
	private BattleController battleController;
	/// <summary>
	/// Maps an effect's localId to its display object; an entry lives from StoreDelayedEffects
	/// until CompleteEffect or StopAllDelayedEffects.
	/// </summary>
	Dictionary<int, SympleDelayedEffect> savedDelayedEffects;
	public static void Init(BattleController battleController)
	{
		Instance = new DelayedEffectsManager ();
		Instance.battleController = battleController;
		Instance.savedDelayedEffects = new Dictionary<int, SympleDelayedEffect> ();
	}

	public void StopAllDelayedEffects()
	{
		// Every entry is completed first and the dictionary is cleared only after the loop,
		// because removing entries inside a foreach would throw.
		foreach (KeyValuePair<int, SympleDelayedEffect> entry in savedDelayedEffects)
		{
			entry.Value.CompleteDelayedEffect ();
		}
		savedDelayedEffects.Clear ();
	}

	public void StartSelectedEffect(BattleEffect battleEffect)
	{
		// Reveals the icon of every stored effect with the same ability id, so several delayed
		// effects from one ability appear together.
		foreach (KeyValuePair<int, SympleDelayedEffect> entry in savedDelayedEffects)
		{
			if (entry.Value.Effect.abilityId == battleEffect.abilityId)
			{
				entry.Value.ShowAbilityIcon (true);
			}
		}
	}

	public bool ContainsDelayedEffects(List <BattleEffectType> effects, bool playerApplyed)
	{
		foreach (KeyValuePair<int, SympleDelayedEffect> entry in savedDelayedEffects)
		{
            // With playerApplyed true, only effects aimed at the local account count; with false,
            // only effects aimed at anyone else count. The method returns on the first match.
            if ((playerApplyed && entry.Value.Effect.toId == Account.Instance.ID) || (!playerApplyed && entry.Value.Effect.toId != Account.Instance.ID))
            {
                if (effects.Contains(entry.Value.Effect.type))
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.Synergy, "delayed effect contained " + entry.Value.Effect.type);

                    return true;
                }
            }
        }
		return false;
	}

	public bool ContainsDelayedEffectsType(DelayedEffectType delayedEffectType, bool playerApplyed)
	{
		foreach (KeyValuePair<int, SympleDelayedEffect> entry in savedDelayedEffects)
		{
            // Uses the same target filter as ContainsDelayedEffects, but matches delayedEffectType
            // instead of a list of effect types.
            if ((playerApplyed && entry.Value.Effect.toId == Account.Instance.ID) || (!playerApplyed && entry.Value.Effect.toId != Account.Instance.ID))
            {
                if (entry.Value.Effect.delayedEffectType == delayedEffectType)
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.Synergy, "delayed effect contained type " + entry.Value.Effect.type);

                    return true;
                }
            }
        }
        return false;
	}

	public bool ContainsActiveEffect(BattleEffect effect)
	{
		// True only when the effect is registered and its icon is currently active; a stored
		// effect that is still hidden returns false.
		return savedDelayedEffects.ContainsKey (effect.localId) && savedDelayedEffects [effect.localId].Showed;
	}

	public void ShowAllDelayed()
	{
		foreach (KeyValuePair<int, SympleDelayedEffect> entry in savedDelayedEffects)
		{
			entry.Value.ShowAbilityIcon (true);
		}
	}

	public void UpdateDelayedEffects(TurnFightData data, ShowEffectAt showType)
	{
		foreach (BattleEffect e in data.appliedEffects) {
            // Only effects of the current display phase refresh their entries; effects not yet
            // stored are ignored.
            if (e.ShowEffectType != showType)
            {
                continue;
            }
            if (savedDelayedEffects.ContainsKey(e.localId)) {
				savedDelayedEffects[e.localId].EffectUpdated(e);
			}
		}
	}

	public void CompleteEffect(int localId)
	{
		if (savedDelayedEffects.ContainsKey(localId)) {
			savedDelayedEffects[localId].CompleteDelayedEffect();
			savedDelayedEffects.Remove(localId);
		}
	}

	public void StoreDelayedEffects(TurnFightData data)
	{
		foreach (BattleEffect e in data.appliedEffects) {
            // Blocked effects and localIds already present are skipped, so calling this once per
            // phase with the same turn data adds each effect only once.
            if (e.IsDelayed && !e.BeenBlocked && !savedDelayedEffects.ContainsKey(e.localId))
            {
                // not supporting multiple fight data because using localId from effect. ids wont duplicate

                savedDelayedEffects.Add(e.localId, GetDelayedEffectFromBattleEfect(e));
            }
        }
	}

	private SympleDelayedEffect GetDelayedEffectFromBattleEfect(BattleEffect effect)
	{
		SympleDelayedEffect newEffect = null;
		
		switch (effect.type) {
		case BattleEffectType.Amnesia:
		case BattleEffectType.MockingStrike:
		case BattleEffectType.BrutalStrike:
			newEffect = new TurnOfButtonsDelayedEffect ();
			break;
		case BattleEffectType.TurnBasedDamage:
			newEffect = new DeadlyPoisonDelayedEffect ();
    			break;
		case BattleEffectType.DamageOnRemove:
			newEffect = new SleepingParasiteDelayedEffect ();
			break;
		case BattleEffectType.HealParasite:
			newEffect = new HealthParasiteDelayedEffect ();
			break;
		case BattleEffectType.Stun:
			newEffect = new StunDelayedEffect ();
			break;
		case BattleEffectType.SleepAndDebuff:
			newEffect = new HibernateDelayedEffect ();
			break;
		default:
			newEffect = new SympleDelayedEffect ();
			break;
		}
		// The UI controller and pet are chosen by target: an effect on the local account attaches
		// to the player's side, and any other target attaches to the enemy's side.
		newEffect.Init (effect, battleController.panel, (effect.toId == Account.Instance.ID? battleController.panel.playerUIController: battleController.panel.enemyUIController), (effect.toId == Account.Instance.ID? battleController.scene.PlayerPet: battleController.scene.EnemyPet));
		return newEffect;
	}
}
