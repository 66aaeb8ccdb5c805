/*
 * Plays the end-of-battle result screen as a chain of coroutines, each setting state and then
 * starting the next by name: pet camera view, win or defeat banner with the reason, stars,
 * currency count-up, XP bar, won pet panel, arena rank bar and finally the home and rematch
 * buttons. Init runs only from ShowingState.None, and Close returns there so the panel can be
 * reused. Skip stops the chain early and BreakAll writes every final value at once. ReturnHome
 * closes the popup, sends analytics for the awards and invokes callbackAfterClose.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BattleEndPopup : BasePanel
{
	[SerializeField]
	private TextMeshProUGUI victoryResultLabel;
	[SerializeField]
	private TextMeshProUGUI defeatResultLabel;
	[SerializeField]
	private TextMeshProUGUI battleResultDescription;
	[SerializeField]
	private TextMeshProUGUI gainedLabel;
	[SerializeField]
	private TextMeshProUGUI levelUpLabel;

	[SerializeField]
	private Slider XP;
	[SerializeField]
	private TextMeshProUGUI xpGained;
	[SerializeField]
	private TextMeshProUGUI petLevelLabel;
	[SerializeField]
	private GameObject xpHolder;
	[SerializeField]
	private GameObject startHolder;
	[SerializeField]
	public Button buttonHome;

	[SerializeField]
	private GameObject winGO;
	[SerializeField]
	private GameObject defeatGO;

	[SerializeField]
	private Text battleLog;

	/// <summary>
	/// Seconds the battle camera shows the pets before the result banner appears.
	/// </summary>
	[SerializeField]
	private float delayBeforeShow = 6f;
	/// <summary>
	/// Number of steps in every count-up and bar animation; step delays are divided by it, so the
	/// gold count lasts about half a second and the XP and rank bars about one second whatever its
	/// value.
	/// </summary>
	public float rewardSpeed = 25f;

	/// <summary>
	/// XP the bar should end at: the pet's stored XP plus the award.
	/// </summary>
	private int newXpVal;

	[SerializeField]
	private GameObject rankGO;
	[SerializeField]
	private Slider rank;
	[SerializeField]
	private TextMeshProUGUI rankDelta;
	[SerializeField]
	private Image currentRankIcon;
	[SerializeField]
	private Image nextRankIcon;

	[SerializeField]
	private CanvasGroup winCanvasGroup;
	[SerializeField]
	private CanvasGroup defeatCanvasGroup;
	[SerializeField]
	private CanvasGroup resultCanvasGroup;

	[SerializeField]
	private GameObject rematchButton;

	/// <summary>
	/// Current stage of the chain; Init needs None, and Skip compares it by order with PetReward.
	/// </summary>
	private ShowingState state;

	/// <summary>
	/// Invoked once when the home button first appears, then cleared.
	/// </summary>
	private Callbacks.EmptyCallback homeButtonShowed;
	private Callbacks.BoolCallback callbackAfterClose;
	private TurnFightData data;
	private bool win;
	private bool isRematch;

	public void Init(TurnFightData data, string log, Callbacks.BoolCallback callbackAfterClose = null, Callbacks.EmptyCallback homeButtonShowed = null)
	{
		// A call while a result is still being shown or not yet closed is ignored.
		if (state != ShowingState.None)
		{
			return;
		}

		this.callbackAfterClose = callbackAfterClose;
		this.homeButtonShowed = homeButtonShowed;

		state = ShowingState.Init;
		this.data = data;
		win       = data.playerIsWinner;

		// Every section starts hidden; each stage of the chain reveals its own.
		rankGO.SetActive(false);
		xpHolder.SetActive(false);

		winGO.SetActive(false);
		defeatGO.SetActive(false);

		buttonHome.gameObject.SetActive(false);
		rematchButton.SetActive(false);
		levelUpLabel.gameObject.SetActive(false);

		battleResultDescription.text = string.Empty;
		// ShowGoldReward writes only a reward there is; the reused popup shows no earlier fight's.
		gainedLabel.text             = string.Empty;
		battleLog.text               = log;

		// Started by name, like every later stage, and each stage starts the next only after its
		// own animation; StopAllCoroutines in Skip ends whichever one is running.
		StartCoroutine("ShowPet");
	}

	/// <summary>
	/// Left empty so the input close button does nothing on this screen.
	/// </summary>
	public override void CloseByInputButton()
	{
	}

	private IEnumerator ShowPet()
	{
		// Hands the camera over for the pet view and waits delayBeforeShow seconds before the
		// banner.
		BattleCameraController.Instance.IsWorking = false;
		BattleCameraController.Instance.ShowPets();
		yield return new WaitForSeconds(delayBeforeShow);

		state = ShowingState.Reason;
		StartCoroutine("ShowReason");
	}	

	private IEnumerator ShowReason()
	{
		winGO.SetActive(win);
		defeatGO.SetActive(!win);

		// Both labels get the same text; only the one under the active banner is shown.
		victoryResultLabel.text = defeatResultLabel.text = LocalizationProvider.GetString(((win) ? StringKey.FIGHT_REWARD_POPUP_WIN : StringKey.FIGHT_REWARD_POPUP_LOST).ToString());
		CanvasGroup canvas      = (win) ? winCanvasGroup : defeatCanvasGroup;
		canvas.alpha            = 0;
		resultCanvasGroup.alpha = 0;

		// Five steps of 0.2 alpha every 0.1 s fade the banner in over about half a second; the
		// description below fades in the same way.
		for (int i = 0; i < 5; i++)
		{
			canvas.alpha += 0.2f;
			yield return new WaitForSeconds(0.1f);
		}

		// The lookup key is a string: the enum name FIGHT_ENDS_REASON_, then completeReasonStr,
		// then the POSTFIX_WINNER or POSTFIX_LOSER name.
		battleResultDescription.text = LocalizationProvider.GetString(StringKey.FIGHT_ENDS_REASON_ + data.completeReasonStr + (win ? StringKey.POSTFIX_WINNER : StringKey.POSTFIX_LOSER).ToString());

		for (int i = 0; i < 5; i++)
		{
			resultCanvasGroup.alpha += 0.2f;
			yield return new WaitForSeconds(0.1f);
		}

		state = ShowingState.Stars;
		StartCoroutine("ShowStars");
	}

	private IEnumerator ShowStars()
	{
		if (win)
		{
			Image[] stars = startHolder.GetComponentsInChildren<Image>();

			for (int i = 0; i < stars.Length; ++i)
			{
				// Stars at index victoryRank and above are grayed; earned ones play a sound.
				// Example: victoryRank 2 with three stars gives two lit stars and one gray one.
				if (i > data.victoryRank - 1)
				{
					stars[i].material = ResourcesManager.GetGrayscale();
				}
				else
				{
					EnviromentSoundProvider.Instance.OnShowStar();
				}

				// Each star grows from zero to full size in five 0.2 steps, 0.05 s apart, one star
				// after another.
				stars[i].rectTransform.localScale = Vector3.zero;
				stars[i].enabled = true;

				for (int j = 0; j < 5; j++)
				{
					RectTransform rect = stars[i].rectTransform;

					rect.localScale += Vector3.one * 0.2f;

					yield return new WaitForSeconds(0.05f);
				}
			}
		}
		else
		{
			startHolder.SetActive(false);
		}

		yield return new WaitForEndOfFrame();

		state = ShowingState.GoldReward;
		StartCoroutine("ShowGoldReward");
	}

	private IEnumerator ShowGoldReward()
	{
		// gold is a running display total built from a new Cash; the sound plays even when nothing
		// is awarded.
		Cash gold = new Cash();
		EnviromentSoundProvider.Instance.OnFightGoldRewardReceived();

		if (data.awardCash.Gold > 0)
		{
			// Each step adds the award divided by rewardSpeed, truncated to int, so the steps can
			// fall short; the exact total is written afterwards. Example: 130 gold with
			// rewardSpeed 25 adds 5 per step, reaches 125, then shows 130.
			for (int i = 0; i < rewardSpeed; i++)
			{
				gold.AddGold((int)(data.awardCash.Gold / rewardSpeed));

				gainedLabel.text = gold.ToString();

				yield return new WaitForSeconds(0.5f / rewardSpeed);
			}

			gold = new Cash(data.awardCash.Gold, 0, 0);
			gainedLabel.text = gold.ToString();

			yield return new WaitForSeconds(0.1f);
		}

		// Diamonds and then PED count up the same way on top of what is already shown, each ending
		// with the exact totals so far.
		if (data.awardCash.Diamonds > 0)
		{
			for (int i = 0; i < rewardSpeed; i++)
			{
				gold.AddDiamonds((int)(data.awardCash.Diamonds / rewardSpeed));

				gainedLabel.text = gold.ToString();

				yield return new WaitForSeconds(0.5f / rewardSpeed);
			}

			gold = new Cash(data.awardCash.Gold, data.awardCash.Diamonds, 0);
			gainedLabel.text = gold.ToString();

			yield return new WaitForSeconds(0.9f / rewardSpeed);
		}

		if (data.awardCash.PED > 0)
		{
			for (int i = 0; i < rewardSpeed; i++)
			{
				gold.AddPED((int)(data.awardCash.PED / rewardSpeed));

				gainedLabel.text = gold.ToString();

				yield return new WaitForSeconds(0.5f / rewardSpeed);
			}

			gold = data.awardCash;
			gainedLabel.text = gold.ToString();

			yield return new WaitForSeconds(0.9f / rewardSpeed);
		}

		// The jackpot panel opens without waiting for it; the chain carries on underneath.
		if (!data.jackpot.IsEmpty)
		{
			ScreenController.Instance.Show<JackpotPanel>(force: false).Init(data.jackpot);
		}

		yield return new WaitForEndOfFrame();

		state = ShowingState.XpReward;
		StartCoroutine("ShowXpReward");
	}

	private IEnumerator ShowXpReward()
	{
		xpHolder.SetActive(true);

		xpGained.text = data.awardXp + "<sprite=5>";

		if (Account.Instance.Pets.ContainsKey(data.player.pet.ID))
		{
			// The bar's maximum is the XP needed for the next level and it starts at the pet's
			// stored XP.
			XP.maxValue = Account.Instance.Pets[data.player.pet.ID].NextLevelXP;
			XP.value    = Account.Instance.Pets[data.player.pet.ID].XP;

			newXpVal = Account.Instance.Pets[data.player.pet.ID].XP + data.awardXp;
			petLevelLabel.text = Account.Instance.Pets[data.player.pet.ID].Level.ToString();
		}

		// A full bar is not animated. Each step adds awardXp / rewardSpeed while below newXpVal;
		// Slider clamps at maxValue, so the loop ends when the level fills. Example: NextLevelXP
		// 100, XP 90, awardXp 25, rewardSpeed 25: +1 per step, full after 10 steps.
		if (XP.value != XP.maxValue)
		{
			EnviromentSoundProvider.Instance.OnFightXPRewardReceived();

			for (int i = 0; i < rewardSpeed; i++)
			{
				if (XP.value < newXpVal)
				{
					XP.value += data.awardXp / rewardSpeed;
				}

				yield return new WaitForSeconds(1f / rewardSpeed);

				if (XP.value == XP.maxValue)
				{
					break;
				}
			}
		}

		// Level-up is judged by the bar reaching its maximum, not by comparing XP numbers.
		if (XP.value >= XP.maxValue)
		{
			levelUpLabel.gameObject.SetActive(true);
			levelUpLabel.text = LocalizationProvider.GetString(StringKey.GYM_LEVEL_UP);

			EnviromentSoundProvider.Instance.OnFightXPMaxRewardReceived();
		}

		yield return new WaitForEndOfFrame();

		state = ShowingState.PetReward;
		StartCoroutine("ShowPetReward");
	}

	private IEnumerator ShowPetReward()
	{
		// The pet panel is opened without waiting, so the rank stage starts at once in both
		// branches. Skip is refused from this stage on, so BreakAll, which opens the same panel,
		// does not follow it.
		yield return new WaitForEndOfFrame();

		if (data.awardPetId > 0)
		{
			PetReceivedPanel panel = ScreenController.Instance.Show<PetReceivedPanel>(force: false);

			panel.Init(data.awardPetId);

			state = ShowingState.RankReward;
			StartCoroutine("ShowRankReward");;
		}
		else
		{
			state = ShowingState.RankReward;
			StartCoroutine("ShowRankReward");	
		}
	}

	private IEnumerator ShowRankReward()
	{
		// Only arena fights with a nonzero rating get the rank bar; all others go straight to the
		// home button.
		if (data.logType != FightLogType.Arena || data.rating == 0)
		{
			state = ShowingState.HomeButtonShow;
			StartCoroutine("ShowHomeButton");

			yield break;
		}

		yield return new WaitForEndOfFrame();

		rankGO.SetActive(true);

		// Account.Instance.Info.rating is treated as the rating before the fight and data.rating
		// as the rating after it.
		int newRankId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(data.rating);
		int prevRankId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Account.Instance.Info.rating);

		if (newRankId != prevRankId)
		{
			NewRankReseivedPanel panel = ScreenController.Instance.Show<NewRankReseivedPanel>(force: false);

			panel.Init(prevRankId, newRankId);

			// Crossing divisions runs in two phases. First the bar spans the old division, from
			// its minimum to the next division's minimum (or its own minimum if none follows),
			// starting at the old rating.
			rank.maxValue = SettingsProvider.Instance.RatingDivisions.ContainsKey(prevRankId + 1) ? SettingsProvider.Instance.RatingDivisions[prevRankId + 1].minPointsNeeded : SettingsProvider.Instance.RatingDivisions[prevRankId].minPointsNeeded;
			rank.minValue = SettingsProvider.Instance.RatingDivisions[prevRankId].minPointsNeeded;
			rank.value = Account.Instance.Info.rating;

			nextRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions.ContainsKey(prevRankId + 1) ? SettingsProvider.Instance.RatingDivisions[prevRankId + 1].Image : SettingsProvider.Instance.RatingDivisions[prevRankId].Image;
			nextRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();

			currentRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions[prevRankId].Image;
			currentRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();

			// delta is the distance to the edge being crossed: up to maxValue on promotion, down
			// to minValue on demotion. The label gets "+" only for a positive delta; negative
			// numbers print their own minus.
			float delta = (newRankId > prevRankId) ? rank.maxValue - Account.Instance.Info.rating : rank.minValue - Account.Instance.Info.rating;
			rankDelta.text = (delta > 0)? "+" : string.Empty;
			rankDelta.text += delta + "<sprite=8>";

			for (int i = 0; i < rewardSpeed; i++)
			{
				// Stops as soon as the bar touches either end.
				if (rank.value == rank.maxValue || rank.value == rank.minValue)
				{
					break;
				}

				rank.value += delta / rewardSpeed;
				yield return new WaitForSeconds(1f / rewardSpeed);
			}

			// Second phase: the bar spans the new division, topped by int.MaxValue when no
			// division follows, and starts at the edge just crossed.
			rank.maxValue = SettingsProvider.Instance.RatingDivisions.ContainsKey(newRankId + 1) ? SettingsProvider.Instance.RatingDivisions[newRankId + 1].minPointsNeeded : int.MaxValue;
			rank.minValue = SettingsProvider.Instance.RatingDivisions[newRankId].minPointsNeeded;
			rank.value = newRankId > prevRankId? rank.minValue : rank.maxValue;

			nextRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions.ContainsKey(newRankId + 1) ? SettingsProvider.Instance.RatingDivisions[newRankId + 1].Image : SettingsProvider.Instance.RatingDivisions[newRankId].Image;
			nextRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();

			currentRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions[newRankId].Image;
			currentRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();

			// Example, with divisions starting at 0, 100 and 200: rating 90 to 115 first moves +10
			// to 100, then restarts at 100 and moves +15 to 115.
			delta = (newRankId > prevRankId) ? data.rating - rank.minValue : data.rating - rank.maxValue;
			rankDelta.text = (delta > 0)? "+" : string.Empty;
			rankDelta.text += delta + "<sprite=8>";

			for (int i = 0; i < rewardSpeed; i++)
			{
				rank.value += delta / rewardSpeed;
				yield return new WaitForSeconds(1f / rewardSpeed);
			}
		}
		else
		{
			// Same division: the bar moves by the whole rating change, for example 140 to 128
			// shows "-12" and moves -0.48 per step with rewardSpeed 25.
			float delta = (data.rating - Account.Instance.Info.rating);
			rankDelta.text = (delta > 0)? "+" : string.Empty;
			rankDelta.text += delta + "<sprite=8>";

			rank.maxValue = SettingsProvider.Instance.RatingDivisions.ContainsKey(prevRankId + 1) ? SettingsProvider.Instance.RatingDivisions[prevRankId + 1].minPointsNeeded : int.MaxValue;
			rank.minValue = SettingsProvider.Instance.RatingDivisions[prevRankId].minPointsNeeded;
			rank.value = Account.Instance.Info.rating;

			nextRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions.ContainsKey(prevRankId + 1) ? SettingsProvider.Instance.RatingDivisions[prevRankId + 1].Image : SettingsProvider.Instance.RatingDivisions[prevRankId].Image;
			currentRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions[prevRankId].Image;

			nextRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();
			currentRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();

			// A bar already at its maximum is not animated; otherwise it stops early if it lands
			// exactly on data.rating.
			if (rank.value != rank.maxValue)
			{
				EnviromentSoundProvider.Instance.OnFightXPRewardReceived();

				for (int i = 0; i < rewardSpeed; i++)
				{
					if (rank.value == data.rating)
					{
						break;
					}

					rank.value += delta / rewardSpeed;
					yield return new WaitForSeconds(1f / rewardSpeed);
				}
			}

		}

		state = ShowingState.HomeButtonShow;
		StartCoroutine("ShowHomeButton");
	}

	private IEnumerator ShowHomeButton()
	{
		// Marks the chain finished before the buttons appear, so Skip is refused from here on.
		state = ShowingState.Fin;

		buttonHome.gameObject.SetActive(true);

		// The rematch button appears only for beast fights, and only while a TutorialManager
		// exists and the offline tutorial is not running.
		if (TutorialManager.Instance != null && !TutorialManager.Instance.TutorialOfflineInProcess())
		{
			rematchButton.SetActive(data.logType == FightLogType.Beasts);
		}

		if (homeButtonShowed != null)
		{
			// Cleared after the call so it runs only once.
			homeButtonShowed();
			homeButtonShowed = null;
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Puts the screen straight into its final state. Like the animated path, it leaves the XP
	/// slider as it is when the player's pet is missing from Account.Instance.Pets.
	/// </summary>
	private void BreakAll()
	{
		// Set first, like the last stage of the chain, so a second Skip is refused.
		state = ShowingState.Fin;

		if (data.awardPetId > 0)
		{
			PetReceivedPanel panel = ScreenController.Instance.Show<PetReceivedPanel>(force: false);

			panel.Init(data.awardPetId);
		}

		xpGained.text           = data.awardXp + "<sprite=5>";
		xpHolder.SetActive(true);

		if (Account.Instance.Pets.ContainsKey(data.player.pet.ID))
		{
			XP.maxValue             = Account.Instance.Pets[data.player.pet.ID].NextLevelXP;
			XP.value                = Account.Instance.Pets[data.player.pet.ID].XP;

			newXpVal                = Account.Instance.Pets[data.player.pet.ID].XP + data.awardXp;
			petLevelLabel.text      = Account.Instance.Pets[data.player.pet.ID].Level.ToString();
			// Jumps straight to the target XP; the bar clamps at its maximum, which then turns on
			// the level-up label below.
			XP.value = newXpVal;
		}

		if (XP.value >= XP.maxValue)
		{
			levelUpLabel.gameObject.SetActive(true);
			levelUpLabel.text       = LocalizationProvider.GetString(StringKey.GYM_LEVEL_UP);
		}


		if (win)
		{
			winGO.SetActive(true);
			winCanvasGroup.alpha     = 1;
			victoryResultLabel.text  = LocalizationProvider.GetString(StringKey.FIGHT_REWARD_POPUP_WIN.ToString());

			Image[] stars = startHolder.GetComponentsInChildren<Image>();

			for (int i = 0; i < stars.Length; ++i)
			{
				if (i > data.victoryRank - 1)
				{
					stars[i].material = ResourcesManager.GetGrayscale();
				}

				stars[i].rectTransform.localScale = Vector3.one;
				stars[i].enabled = true;
			}
		}
		else
		{
			defeatGO.SetActive(true);
			defeatCanvasGroup.alpha  = 1;
			defeatResultLabel.text   = LocalizationProvider.GetString(StringKey.FIGHT_REWARD_POPUP_LOST.ToString());
			startHolder.SetActive(false);
		}

		// The bar is placed directly in the new division at data.rating, and the label shows the
		// whole rating change rather than a per-phase one.
		if (data.logType == FightLogType.Arena && data.rating > 0)
		{
			rankGO.SetActive(true);

			float delta  = data.rating - Account.Instance.Info.rating;
			rankDelta.text = (delta > 0)? "+" : string.Empty;
			rankDelta.text += delta + "<sprite=8>";

			int newRankId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(data.rating);
			int prevRankId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Account.Instance.Info.rating);

			if (newRankId != prevRankId)
			{
				ScreenController.Instance.Show<NewRankReseivedPanel>(force: false).Init(prevRankId, newRankId);
			}

			rank.maxValue = SettingsProvider.Instance.RatingDivisions.ContainsKey(newRankId + 1) ? SettingsProvider.Instance.RatingDivisions[newRankId + 1].minPointsNeeded : int.MaxValue;
			rank.minValue = SettingsProvider.Instance.RatingDivisions[newRankId].minPointsNeeded;
			rank.value  = data.rating;

			nextRankIcon.overrideSprite    = SettingsProvider.Instance.RatingDivisions.ContainsKey(newRankId + 1) ? SettingsProvider.Instance.RatingDivisions[newRankId + 1].Image : SettingsProvider.Instance.RatingDivisions[newRankId].Image;
			currentRankIcon.overrideSprite = SettingsProvider.Instance.RatingDivisions[newRankId].Image;

			nextRankIcon.material    = ResourcesManager.GetDivisionBadgesUIMaterial();
			currentRankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();
		}

		battleResultDescription.text = LocalizationProvider.GetString(StringKey.FIGHT_ENDS_REASON_ + data.completeReasonStr + (win ? StringKey.POSTFIX_WINNER : StringKey.POSTFIX_LOSER).ToString());
		resultCanvasGroup.alpha      = 1;
		// The full award is written at once instead of counted up.
		gainedLabel.text             = data.awardCash.ToString();
		buttonHome.gameObject.SetActive(true);

		if (homeButtonShowed != null)
		{
			homeButtonShowed();
			homeButtonShowed = null;
		}

		if(TutorialManager.Instance != null && !TutorialManager.Instance.TutorialOfflineInProcess())
		{
			rematchButton.SetActive(data.logType == FightLogType.Beasts);
		}
			

		// Opens the jackpot panel when the fight awarded one, as ShowGoldReward does.
		if (!data.jackpot.IsEmpty)
		{
			ScreenController.Instance.Show<JackpotPanel>(force: false).Init(data.jackpot);
		}
	}

	public void Skip()
	{
		// Works only before the pet reward stage and only when the battle camera allows it; it
		// stops the running stage and shows the final screen at once.
		if (state < ShowingState.PetReward && BattleCameraController.Instance.CanSkip)
		{
			StopAllCoroutines();
			BreakAll();
		}
	}

	public void OnRematch()
	{
		// Set before ReturnHome so Close passes true to callbackAfterClose.
		isRematch = true;

		ReturnHome();

		// Reopens the details of the last beast fought; panel.OnBattleClick is handed to
		// Account.Instance.Reload as its callback.
		PetDetailsPanel panel = ScreenController.Instance.Show<PetDetailsPanel>(force: true).Init(
			BattleController.Instance.LastBeastChapterNumber, 
			BattleController.Instance.LastBeastNumber
		);

		ScreenController.Instance.GetPanel<HUDPanel>().ShowBackground = true;

		Account.Instance.Reload(panel.OnBattleClick);
	}

	public void ReturnHome()
	{
		// Closes first, which records the fight log, then sends analytics: a design and a resource
		// event for each positive currency, plus events for XP, a won pet and the fight type's
		// result.
		Close();

		if (data.awardCash.Gold > 0)
		{
			MyGAWrapper.NewDesignEvent("GOLD_RECEIVED:" + data.logType + ":" + (win ? "Winner" : "Loser") + ":" + Account.Instance.Level, data.awardCash.Gold);

			MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "gold", data.awardCash.Gold, "get in " + data.logType, Account.Instance.Level.ToString());
		}

		if (data.awardCash.Diamonds > 0)
		{
			MyGAWrapper.NewDesignEvent("DIAMONDS_RECEIVED:" + data.logType + ":" + (win ? "Winner" : "Loser") + ":" + Account.Instance.Level, data.awardCash.Diamonds);

			MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "diamonds", data.awardCash.Diamonds, "get in " + data.logType, Account.Instance.Level.ToString());
		}

		if (data.awardCash.PED > 0)
		{
			MyGAWrapper.NewDesignEvent("PEDS_RECEIVED:" + data.logType + ":" + (win ? "Winner" : "Loser") + ":" + Account.Instance.Level, data.awardCash.PED);

			MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "peds", data.awardCash.PED, "get in " + data.logType, Account.Instance.Level.ToString());
		}

		if (data.awardXp > 0)
		{
			MyGAWrapper.NewDesignEvent("XP_RECEICVED:" + data.logType + ":" + data.player.pet.SettingsID, data.awardXp);
		}

		if(data.awardPetId > 0)
		{
			MyGAWrapper.NewDesignEvent("PET_RECEICVED:FIGHT:" + data.logType + ":" + data.player.pet.SettingsID, data.awardPetId);
		}

		if (data.logType == FightLogType.Beasts)
		{
			MyGAWrapper.NewDesignEvent("BEAST_RESULT_RsNK:" + data.victoryRank + ":" + data.enemy.pet.SettingsID + ":" + data.player.pet.SettingsID, 0f);
			MyGAWrapper.NewDesignEvent("BEAST_RESULT:" + data.enemy.pet.SettingsID + ":" + (win ? "Winner" : "Loser") + ":" + Account.Instance.Level, 0f);
		}

		if (data.logType == FightLogType.Pve)
		{
			MyGAWrapper.NewDesignEvent("RAID_RESULT:" + (win ? "Winner" : "Loser") + ":FIGHT", 0f);
		}

		if (data.logType == FightLogType.Arena)
		{
			MyGAWrapper.NewDesignEvent("ARENA_RES:" + Account.Instance.Info.equippedBattlepack + (data.playerIsWinner ? ":WIN" : ":LOSE") + ":" + Account.Instance.Level, 0f);
			MyGAWrapper.NewDesignEvent("ARENA_RES:" + (data.playerIsWinner ? "WIN:" : "LOSE:") + Account.Instance.Info.equippedBattlepack + ":" + Account.Instance.Level, 0f);
		}
			
		if (callbackAfterClose != null)
		{
			callbackAfterClose(isRematch);
			callbackAfterClose = null;
		}
	}

	public override void Close()
	{
		if (data != null)
		{
			// A fight log is added only when there is data and the enemy has a pet.
			if (data.enemy.pet != null)
			{
				FightLogProvider.Instance.AddLog(new FightLog(data));
			}
		}

		base.Close();
		// The panel is reused by the next battle, which shows its own result.
		state = ShowingState.None;
		if (callbackAfterClose != null)
		{
			callbackAfterClose(isRematch);
		}
		// Cleared after the callback so the next result starts with no rematch flag.
		isRematch = false;
	}

    /// <summary>
    /// Stages in the order they run; Skip compares values with &lt;, so the numbers must stay
    /// ascending in that order.
    /// </summary>
    private enum ShowingState
    {
        None = 0,
        Init = 1,
        WinningPet = 2,
        Reason = 3,
        Stars = 4,
        GoldReward = 5,
		XpReward = 6,
        PetReward = 7,
        RankReward = 8,
        HomeButtonShow = 9,
        Fin = 10
    }
}
