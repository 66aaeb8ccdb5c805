using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs a battle: loads the fight scene of the battle type next to the city, opens the battle
/// panel, connects to the server's fight and hands each turn the server pushes (AsyncFightData) to
/// the FightController; the player's moves go back as Attack, SkipTurn and GiveUp. After the result
/// popup the scene is unloaded and the city comes back. A fake battle tries a pet's abilities out
/// against the pet itself, played here without the server; the tutorial's fight gets its turns from
/// the TutorialManager.
/// </summary>
public class BattleController : MonoBehaviour
{
	public static BattleController Instance;

	// Pauses of the battle flow, in seconds.
	public float DELAY_BeforeChangeRoundAnimation = 0.5f;
	public float DELAY_BeforeChangeInitiativeAnimation = 1f;
	public float DELAY_BeforeChangeTurnAnimation = 0.5f;
	public float DELAY_BeforeTriggeringEffects = 0.3f;
	public float DELAY_TimeToShowAbilityCard = 1.5f;
	public float DELAY_BeforePlayingPetAnimations = 0.2f;
	public float DELAY_BeforePlayingParticles = 0.2f;
	public float DELAY_AfterPlayingParticles = 0.3f;
	// An effect whose animation never reports its end is finished after this.
	public float DELAY_AutoSkipEffect = 5f;

	/// <summary>
	/// The running fight; null when there is none.
	/// </summary>
	public FightController fight;

	/// <summary>
	/// Raised once the fight scene is up and the fight exists, before its first turn.
	/// </summary>
	public event Action BattleSceneWasLoadedEvent;

	public BattleScene scene { get; private set; }
	public BattlePanel panel { get; private set; }
	public BattleType battleType { get; private set; }
	public int LastBeastChapterNumber { get; set; }
	public int LastBeastNumber { get; set; }

	private string sceneName;
	private TurnFightData lastTurn;
	// Turns that come while the intro plays; null once they go to the fight.
	private List<TurnFightData> turnsDuringIntro;

	/// <summary>
	/// The battle panel's log of the current battle (sent with bug reports).
	/// </summary>
	public string Log
	{
		get { return panel != null ? panel.GetLog() : string.Empty; }
	}

	void Awake()
	{
		Instance = this;
	}

	public void StartBattle(string fightId, int chapter, int beast)
	{
		LastBeastChapterNumber = chapter;
		LastBeastNumber = beast;
		StartBattle(fightId, BattleType.Beast);
	}

	public void StartBattle(string fightId, BattleType type)
	{
		ScreenController.Instance.CloseAll();
		Begin(type, () =>
		{
			ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, TurnReceived);
			BattleManagement.ConnectToFight(fightId, null, MainController.Instance.RequestErrorHappened);
		});
	}

	/// <summary>
	/// Resumes the server's fight after a login. While the battle is still up (the connection came
	/// back), the server is only asked for the fight's state again.
	/// </summary>
	public void StartRecconect(string fightId, BattleType type)
	{
		if (battleType != BattleType.None)
		{
			if (fight != null)
				BattleManagement.ConnectToFight(fightId, null, MainController.Instance.RequestErrorHappened);
			return;
		}
		StartBattle(fightId, type);
	}

	/// <summary>
	/// The pet fights its copy, played here by the tutorial fight's rules (TutorialManager makes
	/// each turn, the copy answering each move). The panel it was started from comes back when the
	/// player gives up.
	/// </summary>
	public void StartFakeBattle(Pet pet)
	{
		Begin(BattleType.Fake, () => Play(TutorialManager.Instance.StartFight(pet, pet.ID, pet)));
	}

	/// <summary>
	/// The tutorial's fight, before any account or connection exists: the TutorialManager makes each
	/// turn as the server would and hands it to Play; the player's abilities go to abilityUsed, as the
	/// battle panel shows only the tutorial's controls.
	/// </summary>
	public void StartTutorialBattle(TurnFightData first, Action<BattleAbility> abilityUsed)
	{
		Begin(BattleType.Tutorial, () =>
		{
			panel.DoTutorialMode();
			panel.AbilityUsed += abilityUsed;
			Play(first);
		});
	}

	private void Begin(BattleType type, Action loaded)
	{
		if (battleType != BattleType.None)
			CompleteBattle(false);
		battleType = type;
		lastTurn = null;
		StartCoroutine(LoadScene(loaded));
	}

	private IEnumerator LoadScene(Action loaded)
	{
		sceneName = battleType == BattleType.Beast ? "Fight 2" : battleType == BattleType.Raid || battleType == BattleType.Tutorial ? "Fight 3c" : "Fight 1";
		Application.LoadLevelAdditive(sceneName);
		// The scene comes in at the end of the frame; its objects have started by the next one.
		yield return null;
		SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
		scene = FindObjectOfType<BattleScene>();
		DynamicShadowCamera.Instance.UpdateShadowForScene(battleType);
		BattleCameraController.IsActive = true;
		panel = ScreenController.Instance.Show<BattlePanel>(true);
		// The panel is the one of the last battle.
		panel.isGiveUpProcess = false;
		panel.prevTurnNumber = -1;
		panel.prevRoundId = 0;
		fight = new FightController(this, panel, scene);
		if (BattleSceneWasLoadedEvent != null)
			BattleSceneWasLoadedEvent();
		loaded();
	}

	private void TurnReceived(string message)
	{
		Play(TurnFightResponce.GetData(message));
	}

	/// <summary>
	/// A turn as the server pushes it (or the tutorial makes it). The first turn sets the fight up
	/// and, unless it resumes a fight, plays the intro; the turns wait for its end.
	/// </summary>
	public void Play(TurnFightData data)
	{
		bool first = lastTurn == null;
		lastTurn = data;
		if (first)
		{
			fight.Init(data, data.turnNumber);
			if (!data.IsRecconectData && battleType != BattleType.Fake && IntroBattleController.Instance != null)
			{
				turnsDuringIntro = new List<TurnFightData>();
				IntroBattleController.Instance.Play(IntroPlayed);
			}
		}
		if (turnsDuringIntro != null)
			turnsDuringIntro.Add(data);
		else
			fight.DoMoveOverQueue(data);
	}

	private void IntroPlayed()
	{
		if (turnsDuringIntro == null || fight == null)
			return;
		List<TurnFightData> turns = turnsDuringIntro;
		turnsDuringIntro = null;
		foreach (TurnFightData turn in turns)
			fight.DoMoveOverQueue(turn);
	}

	public void OnAbilityUsed(BattleAbility ability, Callbacks.EmptyCallback callback)
	{
		if (battleType == BattleType.Fake)
			TutorialManager.Instance.OnFightAbilityUsed(ability);
		else
			BattleManagement.Attack(ability.MetaId, callback, MainController.Instance.RequestErrorHappened);
	}

	public void OnSkipTurn(Callbacks.EmptyCallback callback)
	{
		if (battleType == BattleType.Fake)
			TutorialManager.Instance.OnFightAbilityUsed(null);
		else
			BattleManagement.SkipTurn(callback, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// Asked once; the server's last turn of the fight brings the result.
	/// </summary>
	public void OnGiveUp(Callbacks.EmptyCallback callback)
	{
		if (battleType == BattleType.Fake)
		{
			CompleteBattle(false);
			return;
		}
		// The tutorial's fight is not given up; its menu (the back key) skips it.
		if (battleType == BattleType.Tutorial)
			return;
		if (panel.isGiveUpProcess)
			return;
		panel.isGiveUpProcess = true;
		BattleManagement.GiveUp(callback, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// The result popup; closing it ends the battle. A rematch opens the beast's card itself. After
	/// the offline tutorial's fight no pet card opens (the pet is not bought yet): the tutorial goes on.
	/// </summary>
	public void ShowBattleEndsPopup(TurnFightData data)
	{
		ScreenController.Instance.Show<BattleEndPopup>(false).Init(data, Log, (bool isRematch) =>
		{
			bool tutorial = TutorialManager.Instance.TutorialOfflineInProcess();
			CompleteBattle(!isRematch && !tutorial);
			if (!isRematch)
				Account.Instance.Reload();
			if (tutorial)
				TutorialManager.Instance.TutorialFightClosed();
		});
	}

	/// <summary>
	/// Ends the battle on this side: the fight scene is unloaded and the city is back. With
	/// showPopup the fighting pet's after-fight profile opens.
	/// </summary>
	public void CompleteBattle(bool showPopup)
	{
		StopAllCoroutines();
		ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, TurnReceived);
		BattleType type = battleType;
		battleType = BattleType.None;
		turnsDuringIntro = null;
		if (fight != null)
		{
			fight.Dispose();
			fight = null;
		}
		if (panel != null)
		{
			panel.Close();
			// The tutorial's panel, with its fewer controls, is not the next battle's.
			if (type == BattleType.Tutorial)
				Destroy(panel.gameObject);
			panel = null;
		}
		if (sceneName != null)
		{
			BattleCameraController.IsActive = false;
			if (scene != null)
				scene.Clear();
			SceneManager.UnloadScene(sceneName);
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("Main"));
			sceneName = null;
		}
		scene = null;
		if (showPopup && lastTurn != null && lastTurn.player.pet != null)
			ScreenController.Instance.Show<PetDetailsPanel>(true).InitAfterFight(lastTurn.player.pet.ID, type);
	}
}
