using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the tutorial. The offline part starts from the start screen's new adventure, before any
/// account exists: the player picks a first pet and plays a fight with it against the first beast
/// (made here, as no server is there yet), then enters a name, which creates the account (the picked
/// pet is bought at that first login). The village part follows in the city: a
/// welcome, then the arena and the raid are unlocked. Each village step is saved on the server as
/// the account's tutorial state, so a later login resumes it; 93 means done. The back key during
/// the offline part opens the tutorial menu (skip, log in, resume, quit).
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public static TutorialManager Instance;

	private const int PickPet = 1;
	private const int PetFight = 2;
	private const int EnterName = 3;
	private const int VillageWelcome = 10;
	private const int ArenaUnlock = 20;
	private const int RaidUnlock = 30;
	private const int TutorialDone = 93;

	/// <summary>
	/// The step to resume; run (and cleared) by the login or once the city is shown.
	/// </summary>
	public Action ContinueTutorial;

	/// <summary>
	/// Settings id of the pet picked in the tutorial, bought when the new account first logs in.
	/// </summary>
	public int selectedPetId;

	private int tutorialState = TutorialDone;

	private bool offlineTutorial;

	// The tutorial's fight: the sides (the pet's account id is the side's), the side to move, the
	// turn's number and the effects since the last turn.
	private PlayerFightData player;
	private PlayerFightData enemy;
	private PlayerFightData current;
	private int fightTurn;
	private List<BattleEffect> effects;

	public bool IsTutorialInVillage
	{
		get { return tutorialState > 0 && tutorialState < TutorialDone; }
	}

	/// <summary>
	/// True during the tutorial's own fight, whose first round plays without pauses.
	/// </summary>
	public bool IsTutorialInFirstRound
	{
		get { return offlineTutorial && BattleController.Instance.battleType == BattleType.Tutorial; }
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		if (offlineTutorial && Input.GetKeyDown(KeyCode.Escape) && !ScreenController.Instance.HasPanel<TutorialSettingsPanel>())
			ScreenController.Instance.Show<TutorialSettingsPanel>();
	}

	public bool TutorialOfflineInProcess()
	{
		return offlineTutorial;
	}

	/// <summary>
	/// Starts the offline tutorial with the first-pet choice.
	/// </summary>
	public void StartTutorial()
	{
		offlineTutorial = true;
		tutorialState = PickPet;
		if (SettingsProvider.Instance.InitialPets.Count > 0)
			selectedPetId = SettingsProvider.Instance.InitialPets[0];
		SelectInitialPetPanel panel = ScreenController.Instance.Show<SelectInitialPetPanel>();
		panel.blockInputClose = true;
	}

	/// <summary>
	/// The fight starts once the choice's panel has closed (it unloads the stage the fight uses too).
	/// </summary>
	public void SetSelectedPet(int settingsId)
	{
		selectedPetId = settingsId;
		tutorialState = PetFight;
		ScreenController.Instance.GetPanel<SelectInitialPetPanel>().AddCloseActions(StartFight);
	}

	/// <summary>
	/// The closed result popup of the tutorial's fight: the name is asked.
	/// </summary>
	public void TutorialFightClosed()
	{
		if (tutorialState != PetFight)
			return;
		tutorialState = EnterName;
		AskName();
	}

	/// <summary>
	/// The name popup creates the account; the village part starts once the inviter popup that
	/// follows is closed. A sign-up refused is asked again by the login of its retry.
	/// </summary>
	private void AskName()
	{
		Account.Instance.LogInPanel(() =>
		{
			tutorialState = VillageWelcome;
			Account.Instance.SetTutorialStep(VillageWelcome);
			ScreenController.Instance.GetPanel<EnterReferralIdPopup>().AddCloseActions(ContinueInVillage);
		}).AddCloseActions(() => ContinueTutorial = AskName);
	}

	/// <summary>
	/// Called at every login with the account's saved state (93 when done). A login from the tutorial's
	/// menu ends its fight.
	/// </summary>
	public void SetTutorialState(int state)
	{
		if (offlineTutorial && BattleController.Instance.battleType == BattleType.Tutorial)
			BattleController.Instance.CompleteBattle(false);
		offlineTutorial = false;
		tutorialState = state;
		ContinueTutorial = IsTutorialInVillage ? ContinueInVillage : (Action)null;
	}

	public void ResetTutorialState()
	{
		offlineTutorial = false;
		tutorialState = TutorialDone;
		selectedPetId = 0;
		ContinueTutorial = null;
	}

	/// <summary>
	/// Offline: the pet choice (the first starter pet is kept) or the fight is skipped and the name is
	/// asked at once. In the village: the tutorial ends and is saved as done.
	/// </summary>
	public void OnSkip()
	{
		if (offlineTutorial)
		{
			tutorialState = EnterName;
			if (BattleController.Instance.battleType == BattleType.Tutorial)
				BattleController.Instance.CompleteBattle(false);
			ScreenController.Instance.CloseAll();
			AskName();
			return;
		}
		ScreenController.Instance.CloseAll();
		tutorialState = TutorialDone;
		Account.Instance.SetTutorialStep(TutorialDone);
		ScreenController.Instance.GetPanel<HUDPanel>().TutorialMode(false);
	}

	private void ContinueInVillage()
	{
		HUDPanel hud = ScreenController.Instance.GetPanel<HUDPanel>();
		switch (tutorialState)
		{
			case VillageWelcome:
				hud.TutorialMode(true);
				Speech(StringKey.TUTORIAL_Tutorial1_1, () =>
				{
					tutorialState = ArenaUnlock;
					Account.Instance.SetTutorialStep(ArenaUnlock);
					ContinueInVillage();
				});
				break;
			case ArenaUnlock:
				hud.TutorialMode(true);
				Speech(StringKey.TUTORIAL_Tutorial4_1, () => Unlock(UnlockedItem.Arena, RaidUnlock));
				break;
			case RaidUnlock:
				hud.TutorialMode(true);
				Speech(StringKey.TUTORIAL_Tutorial5_1, () => Unlock(UnlockedItem.Raid, TutorialDone));
				break;
			default:
				hud.TutorialMode(false);
				Speech(StringKey.TUTORIAL_Tutorial10_1, MainController.Instance.ShowRateUsPopupIfNeeded);
				break;
		}
	}

	/// <summary>
	/// Saves the unlock with the next step and shows it on the battle-type panel; closing that
	/// panel goes on.
	/// </summary>
	private void Unlock(UnlockedItem item, int nextState)
	{
		tutorialState = nextState;
		Account.Instance.SetUnlockedBattleType(item, nextState);
		ScreenController.Instance.GetPanel<HUDPanel>().OnBattleClick(item);
		ScreenController.Instance.GetPanel<SelectBattleTypePanel>().AddCloseActions(ContinueInVillage);
	}

	#region Fight

	/// <summary>
	/// The picked pet against the first chapter's first beast. The player is a stub account owning the
	/// pet until the real one signs up; the pet moves first.
	/// </summary>
	private void StartFight()
	{
		Dictionary<int, Beast> beasts = SettingsProvider.Instance.Beasts[SettingsProvider.Instance.Beasts.Keys.Min()];
		Account.Instance.ID = PublicVariables.TUTORIAL_ACCOUNT_STUB_NAME;
		TurnFightData first = StartFight(SettingsProvider.Instance.Pets[selectedPetId], PublicVariables.TUTORIAL_PET_STUB_ID, beasts[beasts.Keys.Min()].pet);
		Account.Instance.Pets = new Dictionary<string, Pet> { { player.pet.ID, player.pet } };
		BattleController.Instance.StartTutorialBattle(first, OnFightAbilityUsed);
	}

	/// <summary>
	/// The account's pet (petId) against the enemy's; the first turn. A fake battle (a pet against
	/// itself) is played by these rules too.
	/// </summary>
	public TurnFightData StartFight(Pet playerPet, string petId, Pet enemyPet)
	{
		player = Side(playerPet, Account.Instance.ID, petId);
		enemy = Side(enemyPet, PublicVariables.TUTORIAL_ENEMY_STUB_NAME, PublicVariables.TUTORIAL_PET_ENEMY_STUB_ID);
		current = player;
		fightTurn = 0;
		effects = new List<BattleEffect>();
		BeginTurn();
		return Turn();
	}

	/// <summary>
	/// The player's ability is used (null: the turn is skipped); the beast answers at once with the
	/// last ability it can use, as the server's AI does. Each move hands the battle its turn.
	/// </summary>
	public void OnFightAbilityUsed(BattleAbility used)
	{
		BattleAbility ability = used == null ? null : player.abils.Find(a => a.MetaId == used.MetaId);
		if (current != player || player.status != string.Empty || used != null && (ability == null || !CanUse(player, ability)))
			return;
		Move(ability);
		if (player.status == string.Empty)
			Move(enemy.abils.FindLast(a => CanUse(enemy, a)));
	}

	private PlayerFightData Side(Pet settingsPet, string accountId, string petId)
	{
		PlayerFightData side = new PlayerFightData(accountId == PublicVariables.TUTORIAL_ACCOUNT_STUB_NAME);
		side.status = string.Empty;
		side.pet = FightPet(settingsPet, petId, accountId);
		side.abils = settingsPet.AssignedAbilities.ConvertAll(a => a.Key.Copy());
		foreach (BattleAbility ability in side.abils)
			ability.Cooldown = 0;
		return side;
	}

	private static Pet FightPet(Pet from, string petId, string accountId)
	{
		PetStats s = from.Stats;
		Pet pet = new Pet(string.Empty, from.Level, petId, from.PrefabId, from.XP, from.rarity, new PetStats(s.petClassId, s.MaxHealth, s.MaxEndurance, s.MaxMana, s.Health, s.Endurance, s.Mana, s.Mojo, s.Ferocity));
		pet.SettingsID = from.SettingsID;
		pet.AccountId = accountId;
		return pet;
	}

	private PlayerFightData Opponent(PlayerFightData side)
	{
		return side == player ? enemy : player;
	}

	/// <summary>
	/// The ability's cooldown is the own turns still to wait.
	/// </summary>
	private static bool CanUse(PlayerFightData side, BattleAbility ability)
	{
		return ability.RequireMana <= side.pet.Stats.Mana && ability.Cooldown <= 0;
	}

	/// <summary>
	/// The side to move uses the ability (null: skips its turn), and the turn passes.
	/// </summary>
	private void Move(BattleAbility ability)
	{
		PlayerFightData side = current;
		PlayerFightData opponent = Opponent(side);
		if (ability == null)
		{
			AddEffect(SettingsEffect(BattleEffectType.SkipTurn), 0, side, side, null);
		}
		else
		{
			side.pet.Stats.Mana -= ability.RequireMana;
			ability.Cooldown = SettingsProvider.Instance.Abilities[ability.AbilityId].Cooldown + 1;
			BattleEffect name = SettingsEffect(BattleEffectType.AbilityName);
			// The player's own ability name only goes to the log, as the server sends it (-1).
			if (side == player)
				name.id = -1;
			AddEffect(name, ability.AbilityId, side, opponent, null);
			foreach (int effectId in ability.EffectsIds)
			{
				if (!SettingsProvider.Instance.Effects.ContainsKey(effectId))
					continue;
				BattleEffect effect = SettingsProvider.Instance.Effects[effectId].Copy();
				PlayerFightData target = effect.applyTo == BattleEffectApplyTo.Self ? side : opponent;
				AddEffect(effect, ability.AbilityId, side, target, Apply(side, target, effect.type, Value(effect)));
			}
		}
		fightTurn++;
		current = opponent;
		if (!Killed())
			BeginTurn();
		BattleController.Instance.Play(Turn());
	}

	/// <summary>
	/// The start of the current side's turn: from the second round its mana regenerates (the
	/// settings' manaRegenerationCoef of its maximum, at most maxManaRegeneration, at least 1), and
	/// its abilities' cooldowns count down.
	/// </summary>
	private void BeginTurn()
	{
		PetStats stats = current.pet.Stats;
		if (fightTurn > 1 && stats.Mana < stats.MaxMana)
		{
			FightSettings settings = SettingsProvider.Instance.FightSettings;
			int regen = Mathf.Max(1, (int)Mathf.Min(settings.maxManaRegeneration, (float)Math.Round(stats.MaxMana * settings.manaRegenerationCoef)));
			AddEffect(SettingsEffect(BattleEffectType.ManaRegeneration), 0, current, current, Apply(current, current, BattleEffectType.ManaRegeneration, regen));
		}
		foreach (BattleAbility ability in current.abils)
			ability.Cooldown--;
	}

	/// <summary>
	/// What an effect does at once, as the server's fight does it: damage grows with the attacker's
	/// ferocity over the target's stamina, heal and mana effects add their value within the pet's
	/// bounds, stamina damage takes it. Effects that stay on a pet for rounds (a block, a stun) are
	/// not kept: no starter pet's or beast's first ability has one.
	/// </summary>
	private static PetStatsInfluance Apply(PlayerFightData by, PlayerFightData to, BattleEffectType type, float value)
	{
		PetStats stats = to.pet.Stats;
		int health = 0, mana = 0, stamina = 0;
		switch (type)
		{
			case BattleEffectType.Damage:
				float damage = value * (1 + (by.pet.Stats.Ferocity - stats.Endurance) / 20f);
				health = -Mathf.Min((int)stats.Health, Mathf.Max(1, (int)Math.Round(damage)));
				break;
			case BattleEffectType.TurnBasedDamage:
				health = -Mathf.Min((int)stats.Health, (int)value);
				break;
			case BattleEffectType.Heal:
				health = Mathf.Min((int)(stats.MaxHealth - stats.Health), (int)value);
				break;
			case BattleEffectType.RestoreMana:
			case BattleEffectType.ManaRegeneration:
				mana = Mathf.Min((int)(stats.MaxMana - stats.Mana), (int)value);
				break;
			case BattleEffectType.StaminaDamage:
				stamina = -Mathf.Min((int)stats.Endurance, (int)value);
				break;
		}
		stats.Health += health;
		stats.Mana += mana;
		stats.Endurance += stamina;
		return new PetStatsInfluance(health, mana, stamina, 0, false);
	}

	private static float Value(BattleEffect effect)
	{
		foreach (KeyValuePair<string, int> attribute in effect.atributes)
		{
			if (attribute.Key == "value")
				return attribute.Value;
		}
		return 0;
	}

	private static BattleEffect SettingsEffect(BattleEffectType type)
	{
		return SettingsProvider.Instance.Effects.Values.First(e => e.type == type).Copy();
	}

	private void AddEffect(BattleEffect effect, int abilityId, PlayerFightData by, PlayerFightData to, PetStatsInfluance influance)
	{
		effect.abilityId = abilityId;
		effect.byId = by.pet.AccountId;
		effect.toId = to.pet.AccountId;
		effect.Influance = influance ?? new PetStatsInfluance();
		effects.Add(effect);
	}

	/// <summary>
	/// A pet whose health is gone loses the fight.
	/// </summary>
	private bool Killed()
	{
		PlayerFightData dead = player.pet.Stats.Health <= 0 ? player : enemy.pet.Stats.Health <= 0 ? enemy : null;
		if (dead == null)
			return false;
		dead.status = "Loser";
		Opponent(dead).status = "Winner";
		return true;
	}

	/// <summary>
	/// The turn as the server pushes it: the effects since the last turn, both pets as they are now,
	/// and at the end the result (stars by the health left; no reward, there is no account yet).
	/// </summary>
	private TurnFightData Turn()
	{
		bool ended = player.status != string.Empty;
		TurnFightData data = new TurnFightData();
		data.IsTutorial = true;
		data.turnNumber = fightTurn;
		data.userTurnId = ended ? string.Empty : current.pet.AccountId;
		data.endOfFight = ended;
		data.logType = FightLogType.Beasts;
		data.effects = effects;
		effects = new List<BattleEffect>();
		data.player = Shown(player, ended);
		data.enemy = Shown(enemy, ended);
		if (ended)
		{
			data.completeReasonStr = "Killed";
			data.damagePersantage = player.pet.Stats.Health / player.pet.Stats.MaxHealth;
			data.victoryRank = !data.playerIsWinner ? 0 : data.damagePersantage > 0.75f ? 3 : data.damagePersantage > 0.5f ? 2 : 1;
		}
		data.ProcessEffects();
		return data;
	}

	private PlayerFightData Shown(PlayerFightData side, bool ended)
	{
		PlayerFightData shown = new PlayerFightData(side == player);
		shown.status = side.status;
		shown.pet = FightPet(side.pet, side.pet.ID, side.pet.AccountId);
		shown.abils = new List<BattleAbility>();
		shown.activeAblis = new List<int>();
		foreach (BattleAbility ability in side.abils)
		{
			BattleAbility copy = ability.Copy();
			copy.Cooldown = Mathf.Max(0, ability.Cooldown);
			shown.abils.Add(copy);
			if (!ended && side == current && CanUse(side, ability))
				shown.activeAblis.Add(ability.MetaId);
		}
		return shown;
	}

	#endregion

	private void Speech(StringKey text, Action next)
	{
		BasePanel popup = MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.TUTORIAL_LORD), LocalizationProvider.GetString(text));
		if (next != null)
			popup.AddCloseActions(next);
	}
}
