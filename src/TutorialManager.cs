using System;
using UnityEngine;

/// <summary>
/// Runs the tutorial. The offline part starts from the start screen's new adventure, before any
/// account exists: the player picks a first pet, then enters a name, which creates the account
/// (the picked pet is bought at that first login). The village part follows in the city: a
/// welcome, then the arena and the raid are unlocked. Each village step is saved on the server as
/// the account's tutorial state, so a later login resumes it; 93 means done. The back key during
/// the offline part opens the tutorial menu (skip, log in, resume, quit).
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public static TutorialManager Instance;

	private const int PickPet = 1;
	private const int EnterName = 2;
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

	public void SetSelectedPet(int settingsId)
	{
		selectedPetId = settingsId;
		tutorialState = EnterName;
		AskName();
	}

	/// <summary>
	/// The name popup creates the account; after it the village part starts.
	/// </summary>
	private void AskName()
	{
		Account.Instance.LogInPanel(() =>
		{
			tutorialState = VillageWelcome;
			Account.Instance.SetTutorialStep(VillageWelcome);
			ContinueTutorial = ContinueInVillage;
		});
	}

	/// <summary>
	/// Called at every login with the account's saved state (93 when done).
	/// </summary>
	public void SetTutorialState(int state)
	{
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
	/// Offline: the pet choice is skipped (the first starter pet is kept) and the name is asked at
	/// once. In the village: the tutorial ends and is saved as done.
	/// </summary>
	public void OnSkip()
	{
		ScreenController.Instance.CloseAll();
		if (offlineTutorial)
		{
			tutorialState = EnterName;
			AskName();
			return;
		}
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

	private void Speech(StringKey text, Action next)
	{
		BasePanel popup = MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.TUTORIAL_LORD), LocalizationProvider.GetString(text));
		if (next != null)
			popup.AddCloseActions(next);
	}
}
