/*
 * Plays server turn data in strict turn order. DoMoveOverQueue drops stale turns, queues the rest
 * sorted by turnNumber, and starts DoMove only when no move is running. Each move plays its
 * BeforeRoundPopup effects, may show revealed cards, updates the panel and plays AfterRoundPopup
 * effects. It then either dequeues the next move or hands the turn to a side. Effects run one at a
 * time as coroutines on the battle controller, with pets calling back to continue, and
 * movementQueue, movementInProcess and callbackAfterPlayedEffects are shared along that chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FightController : IDisposable
{
	private BattlePanel panel;
	private BattleScene scene;
    private ShowRevealedCards cardsShower;
    private BattleController battleController;
	/// <summary>
	/// Starts at -1 so that turn 0 is not treated as already played.
	/// </summary>
	private float turnNumber = -1;
	/// <summary>
	/// Pending turns, kept sorted ascending by turnNumber with at most one entry per turn.
	/// </summary>
	private List<TurnFightData> movementQueue = new List<TurnFightData>();
    private bool _movementInProcess;
    /// <summary>
    /// Continuation for the effect chain in progress; PlayAbilitiesEffects overwrites it, so a
    /// second chain started before the first ends takes over this callback.
    /// </summary>
    private Callbacks.EmptyCallback callbackAfterPlayedEffects;

    public event Action SomeOneMoveStarted;
	public event Action FightWasInitEvent;
	public event Action allEffectsWasPlayedEvent;

    public FightController(BattleController battleController, BattlePanel panel, BattleScene scene)
	{
		this.battleController = battleController;
		this.panel = panel;
		this.scene = scene;
        // Creates the shared DelayedEffectsManager that PlayAbilitiesEffects relies on.
        DelayedEffectsManager.Init(battleController);
    }

	public BattlePanel Panel { get { return panel; } }
	public BattleScene Scene { get { return scene; } }
	
	/// <summary>
	/// Calling Init twice without Dispose would subscribe the panel handlers twice.
	/// </summary>
	public void Init(TurnFightData turnData, int currentTurnNumber)
	{
		panel.InitUI (turnData);
		scene.InitBattle (turnData, panel);
		panel.UpdateUIValues (turnData);
		turnNumber = currentTurnNumber;
		panel.AbilityUsed += OnAbilityUsed;
		panel.GiveUp += OnGiveUp;
		panel.SkipTurn += OnSkipTurn;
		if (FightWasInitEvent != null) {
			FightWasInitEvent ();
		}
    }

    public void DoMoveOverQueue(TurnFightData data)
    {
        // бывает такое что последний ход идет следом за ходом игрока, тогда эти 2 сообщения прилетают в 1 пакете
        if (data.endOfFight && data.turnNumber == turnNumber)
        {
            data.turnNumber++;
        }

		// Example: while turn 7 plays, a late turn 6 is logged and dropped, but another turn 7 is
		// not rejected and is queued.
		if (data.turnNumber < turnNumber)
		{
			Logger.Log(LogMode.Error, LoggerLogType.BattleFlow, "already played turn received");
			return;
		}

        Enqueue(data);
        // Only one move runs at a time; the running move dequeues the next one when its effects
        // finish.
        if (!movementInProcess)
        {
            DoMove(Dequeue());
        }
        else
        {
            Logger.Log(LogMode.Normal, LoggerLogType.BattleFlow, "turn ", data.turnNumber," added to queue");
        }
    }

    public bool movementInProcess
    {
        get { return _movementInProcess; }
        set { _movementInProcess = value; }
    }

    void Enqueue(TurnFightData data)
    {
        // A turn already in the queue is replaced by the newer data instead of being added twice.
        bool addNew = true;
        for (int i = 0; i < movementQueue.Count; i++)
        {
            if (movementQueue[i].turnNumber == data.turnNumber)
            {
                movementQueue[i] = data;
                addNew = false;
                break;
            }
        }
        if (addNew)
        {
            movementQueue.Add(data);
        }

        // Sorting after every insert makes Dequeue always take the lowest turn; for example, [3,
        // 5] plus turn 4 becomes [3, 4, 5]. Null entries sort first.
        movementQueue.Sort((TurnFightData a, TurnFightData b) => 
        {
            if (a == null && b == null) return 0;
            if (a == null) return -1;
            if (b == null) return 1;
            return a.turnNumber.CompareTo(b.turnNumber);
        });
    }

    TurnFightData GetTop()
    {
        if (movementQueue.Count > 0)
        {
            return movementQueue[0];
        }
        return null;
    }

    /// <summary>
    /// Returns null on an empty queue, which DoMove handles by clearing movementInProcess.
    /// </summary>
    TurnFightData Dequeue()
    {
        TurnFightData data = GetTop();
        if (movementQueue.Count > 0)
        {
            movementQueue.RemoveAt(0);
        }
        return data;
    }

    void ProcessNextMovement()
    {
        // Cleared before dequeuing, so an empty queue leaves DoMoveOverQueue free to start the
        // next arriving turn directly.
        movementInProcess = false;
        if (movementQueue.Count > 0)
        {
            DoMove(Dequeue());
        }
    }
    void DoMove(TurnFightData data)
    {
        if (data == null)
        {
            ProcessNextMovement();
            return;
        }

        Logger.Log(LogMode.Normal, LoggerLogType.BattleFlow, "process turn " + data.turnNumber);
        movementInProcess = true;
        // Later arrivals are compared against this value to drop stale turns.
        turnNumber = data.turnNumber;
        // Any revealed-cards screen left from the previous move is closed before the new move
        // plays.
        if (cardsShower != null)
        {
            cardsShower.Close();
            cardsShower = null;
        }
		if (data.endOfFight) 
        {
			BattleEnds (data);
		} 
        else
        {
            if (!data.IsTutorial)
            {
                // On turn 0 outside tutorials, the stamina display is added for whichever side
                // moves first.
                if (data.turnNumber == 0)
                {
                    if (data.IsPlayerTurn)
                    {
                        panel.AddPlayerUIStamina();
                    }
                    else
                    {
                        panel.AddEnemyUIStamina();
                    }
                }
            }
            
            if (data.IsPlayerTurn)
            {
                PlayerMove (data);
            }
            else
            {
                EnemyMove (data);
            }
		}
	}
    private void OnGiveUp()
    {
        battleController.OnGiveUp(null);
    }

    public void OnSkipTurn()
    {
		panel.StopFightCooldown ();
        panel.DisableButtons();
        battleController.OnSkipTurn(null);
    }

    private void OnAbilityUsed(BattleAbility ability)
    {
        // In tutorials, ability use is ignored here and the fight cooldown is not stopped.
        if (battleController.battleType == BattleType.Tutorial) return;

		panel.StopFightCooldown ();
		panel.HideAbility ();
        battleController.OnAbilityUsed(ability, null);
    }

    IEnumerator CallInTime(float timeToWait, Callbacks.EmptyCallback callback)
    {
        yield return new WaitForSeconds(timeToWait);
        // If battleType became None during the wait, the callback is dropped and no later step of
        // the chain runs.
        if (battleController.battleType == BattleType.None) yield break;
        if (callback != null)
        {
            callback();
        }
    }
	
	void BattleEnds(TurnFightData data)
    {
        // Follows the same phase order as a normal move, but ends by stopping all delayed effects,
        // playing end states for both pets and showing the result popup after 0.25 s.
        PlayAbilitiesEffects(data, ShowEffectAt.BeforeRoundPopup, () =>
        {
            UpdateUI(data, () =>
            {
                PlayAbilitiesEffects(data, ShowEffectAt.AfterRoundPopup, () =>
                {
                    panel.UpdateUIValues(data);
                    DelayedEffectsManager.Instance.StopAllDelayedEffects();
                    if (data.playerIsWinner)
                    {
                        scene.PlayerPet.BattleEnds(BasePet.BattleEndPetState.Win);
                        // The loser plays Die if its health reached 0 or below; otherwise it plays
                        // Lose.
                        scene.EnemyPet.BattleEnds(data.enemy.pet.Stats.Health <= 0 ? BasePet.BattleEndPetState.Die : BasePet.BattleEndPetState.Lose);
                        EnviromentSoundProvider.Instance.PlayVictorySound();
                    }
                    else
                    {
                        scene.EnemyPet.BattleEnds(BasePet.BattleEndPetState.Win);
                        scene.PlayerPet.BattleEnds(data.player.pet.Stats.Health <= 0 ? BasePet.BattleEndPetState.Die : BasePet.BattleEndPetState.Lose);
                        EnviromentSoundProvider.Instance.PlayDefeatSound();
                    }
                    battleController.StartCoroutine(CallInTime(0.25f, () =>
                    {
                        battleController.ShowBattleEndsPopup(data);
                    }));
                });
            });
        });
    }
	
	void PlayerMove(TurnFightData data)
    {
        PlayAbilitiesEffects(data, ShowEffectAt.BeforeRoundPopup, () =>
        {
            // When abilities were revealed, the player's move continues only after the cards
            // screen calls back.
            if (data.rewealeadAbilities.Count > 0)
            {
                cardsShower = ScreenController.Instance.Show<ShowRevealedCards>(false);
                cardsShower.Init(data.rewealeadAbilities, () =>
                {
                    StartPlayerMove(data);
                });
            }
            else
            {
                StartPlayerMove(data);
            }
        });
	}

	private void StartPlayerMove(TurnFightData data)
	{
		panel.AbilityButtonsState(ButtonsState.PlayerTurn);
        UpdateUI(data, () =>
		{
			PlayAbilitiesEffects(data, ShowEffectAt.AfterRoundPopup, () =>
			{
				Logger.Log (LogMode.Normal, LoggerLogType.BattleFlow, "player turn started");

				if (allEffectsWasPlayedEvent != null) {
					Logger.Log(LogMode.Normal, LoggerLogType.Battle, "all effects played");
					allEffectsWasPlayedEvent ();
				}

				// Queued turns take priority: the player's turn start and SomeOneMoveStarted
				// happen only once nothing is left to play.
				if (movementQueue.Count > 0)
				{
					ProcessNextMovement ();
				}
				else 
				{
					movementInProcess = false;
					panel.UpdateUIValues(data);
					panel.StartTurn (true, data);
					if (SomeOneMoveStarted != null) 
					{
						SomeOneMoveStarted ();
					}
				}
			});
		});
	}

	void EnemyMove(TurnFightData data)
	{
        PlayAbilitiesEffects(data, ShowEffectAt.BeforeRoundPopup, () =>
        {
            if (data.rewealeadAbilities.Count > 0)
            {
                cardsShower = ScreenController.Instance.Show<ShowRevealedCards>(false);
                cardsShower.Init(data.rewealeadAbilities, () =>
                {
                    StartEnemyMove(data);
                    // For the enemy, SomeOneMoveStarted fires as soon as StartEnemyMove begins,
                    // before its UI update and after-round effects finish.
                    if (SomeOneMoveStarted != null)
                    {
                        SomeOneMoveStarted();
                    }
                });
            }
            else
            {
                StartEnemyMove(data);
                if (SomeOneMoveStarted != null)
                {
                    SomeOneMoveStarted();
                }
            }
        });
	}
	
	private void StartEnemyMove(TurnFightData data)
	{
		panel.AbilityButtonsState(ButtonsState.EnemyTurn);
        UpdateUI(data, () =>
        {
            PlayAbilitiesEffects(data, ShowEffectAt.AfterRoundPopup, () =>
            {
                Logger.Log(LogMode.Normal, LoggerLogType.BattleFlow, "enemy turn started");

                if (allEffectsWasPlayedEvent != null)
                {
                    Logger.Log(LogMode.Normal, LoggerLogType.Battle, "all effects played");
                    allEffectsWasPlayedEvent();
                }

                // Unlike the player path, values refresh even when another queued turn follows.
                panel.UpdateUIValues(data);
                if (movementQueue.Count > 0)
                {
                    ProcessNextMovement();
                }
                else
                {
                    movementInProcess = false;
                    panel.StartTurn(false, data);
                }
            });
        });
	}
	
	
	private void UpdateUI(TurnFightData data, Callbacks.EmptyCallback callback)
	{
		panel.UpdateUI(data, callback);
	}

    private void PlayAbilitiesEffects(TurnFightData data, ShowEffectAt showType, Callbacks.EmptyCallback callback)
    {
        // Storing before updating lets effects first seen in this data be registered and refreshed
        // in the same pass; later calls with the same data add nothing new.
        DelayedEffectsManager.Instance.StoreDelayedEffects(data);
        DelayedEffectsManager.Instance.UpdateDelayedEffects(data, showType);
        callbackAfterPlayedEffects = callback;
        // The chain consumes this phase's effect list from the front.
        UseEffectRecursive(data.GetTypedEffects(showType));
    }

    void UseEffectRecursive(List<BattleEffect> effectsLeft)
    {
		// Each step starts a new coroutine on the battle controller; the chain advances only when
		// a step or a pet callback calls back in here.
		battleController.StartCoroutine (EUseEffectRecursive (effectsLeft));
    }

	void RefreshAbilityCoolDown ()
	{
		if (panel.abilities != null) {
			foreach (BattleAbilityButton button in panel.abilities.Values)
			{
				button.RefreshCooldown ();
			}
		}
	}

    IEnumerator EUseEffectRecursive(List<BattleEffect> effectsLeft)
    {
        // Once someone is dead, the remaining effects are discarded and the phase callback runs
        // immediately.
        if(panel.SomeoneIsDead)
        {
            effectsLeft.Clear();
            callbackAfterPlayedEffects();
            RefreshAbilityCoolDown ();
            yield break;
        }

        // An empty list ends the phase: the stored callback runs and every ability button
        // refreshes its cooldown.
        if (effectsLeft.Count == 0)
        {
            if (callbackAfterPlayedEffects != null)
            {
                Logger.Log(LogMode.Normal, LoggerLogType.Battle, "finished EUseEffectRecursive");
                callbackAfterPlayedEffects();
                RefreshAbilityCoolDown ();
            }
            else
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle, "no callback to call after end of all effects!!!!");
            }
        }
        else
        {
            BattleEffect effect = effectsLeft[0];
            effectsLeft.RemoveAt(0);
			

            // Effects with id -4 only complete the delayed effects listed in affectedEffects, then
            // continue without a pause or animation.
            if (effect.id == -4)
            {
                if (effect.affectedEffects != null)
                {
					if (effect.affectedEffects.Count != 0)
					{
						foreach (int id in effect.affectedEffects)
						{
							DelayedEffectsManager.Instance.CompleteEffect (id);
						}
					}
                }
                UseEffectRecursive(effectsLeft);
                yield break;
            }
		     

            // Skipped effects play without the pause before triggering.
            if (!effect.Skipped)
            {
                yield return new WaitForSeconds(battleController.DELAY_BeforeTriggeringEffects);
            }

            if (effect.tutorialAction != null)
            {
                effect.tutorialAction();
                // Cleared so the tutorial action runs at most once, even if the effect is
                // processed again.
                effect.tutorialAction = null;
            }
            Logger.Log(LogMode.Normal, LoggerLogType.Battle, "effect = " + effect.id + " been blocked " +effect.BeenBlocked);
            // Id 0 effects, and id -1 effects by the local account, only add a log entry and move
            // on.
            if (effect.id == 0)
            {
                PrintAbilityLog(effect);
                UseEffectRecursive(effectsLeft);
                yield break;
            }
            else if (effect.id == -1 && effect.byId == Account.Instance.ID)
            {
                PrintAbilityLog(effect);
                UseEffectRecursive(effectsLeft);
                yield break;
            }
            else if (SettingsProvider.Instance.Abilities.ContainsKey(effect.abilityId) && effect.type == BattleEffectType.AbilityName && effect.byId != Account.Instance.ID)
            {
                if (!effect.Skipped)
                {
                    battleController.panel.ShowAbilityUsed(SettingsProvider.Instance.Abilities[effect.abilityId]);
                    battleController.StartCoroutine(CallInTime(battleController.DELAY_TimeToShowAbilityCard, () =>
                    {
                        UseEffectRecursive(effectsLeft);
                    }));
                }
                else
                {
                    UseEffectRecursive(effectsLeft);
                }
                PrintAbilityLog(effect);
                yield break;
            }
            // Any other effect is animated by the pet that caused it, which receives the remaining
            // list and calls UseEffectRecursive to resume.
            if (effect.byId == Account.Instance.ID)
            {
				Logger.Log(LogMode.Normal, LoggerLogType.Battle, "effect effect.ownerId");
				scene.PlayerPet.PlayEffect(effect, effectsLeft, UseEffectRecursive);
            }
            else
            {
				Logger.Log(LogMode.Normal, LoggerLogType.Battle, "effect enemy");
				scene.EnemyPet.PlayEffect(effect, effectsLeft, UseEffectRecursive);
            }
        }
    }

    private void PrintAbilityLog(BattleEffect effect)
	{
		// A SkipTurn effect shows the localized skipped text over the side that skipped.
		if (effect.type == BattleEffectType.SkipTurn) 
		{
			if (effect.byId == Account.Instance.ID) 
			{
				panel.playerUIController.ShowMovable (LocalizationProvider.GetString (StringKey.FIGHT_SKIPPED), Color.yellow);
			} 
			else
			{
				panel.enemyUIController.ShowMovable (LocalizationProvider.GetString (StringKey.FIGHT_SKIPPED), Color.yellow);
			}
		}

        if (SettingsProvider.Instance.Abilities.ContainsKey(effect.abilityId))
        {
            BattleAbility ab = SettingsProvider.Instance.Abilities[effect.abilityId].Copy();
			bool isPlayerOwner = effect.byId == Account.Instance.ID;
            // The log entry is labelled with the owner's displayed name, the panel's previous
            // round and the effect's description, and mana usage is shown on that side.
            ab.ownerName = isPlayerOwner ? panel.playerName.text : panel.enemyName.text;
            ab.turnNumber = panel.prevRoundId;
            ab.description = effect.TurnFightDataString;
			ab.playerIsOwner = isPlayerOwner;
            panel.AddAbilityToLog(ab);
			panel.ShowManaUsage (isPlayerOwner, ab.RequireMana);

			// An opponent's ability also stops the fight cooldown timer.
			if (!isPlayerOwner) 
			{
				panel.StopFightCooldown ();
			}
		}
        else
        {
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, "no ability id in settings " + effect.abilityId);
        }
    }
	
	/// <summary>
	/// Removes the handlers that Init added.
	/// </summary>
	public void Dispose()
	{
		panel.AbilityUsed -= OnAbilityUsed;
		panel.GiveUp -= OnGiveUp;
		panel.SkipTurn -= OnSkipTurn;
	}
}
