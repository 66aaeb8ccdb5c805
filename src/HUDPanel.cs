/*
 * Drives the main heads-up display: it copies account currencies, level, rank, guardian pets,
 * shield time and quest counts into UI widgets, and rebuilds the grid of building shortcut
 * buttons. Start calls WaitForCity, which shows the splash background and subscribes to the city's
 * load event, and Start also hooks account, construction and panel-stack events. OnCityLoaded then
 * builds the grid, hides the splash after a delay and refreshes the data. UpdateData is the shared
 * refresh path for those handlers, while FixedUpdate ticks the shield countdown and re-checks
 * quests about every five seconds. Dispose removes the += subscriptions made by Start and
 * WaitForCity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Profile;
using UnityEngine;
using UnityEngine.UI;

public class HUDPanel : BasePanel, IDisposable
{
	// Parameters
	[SerializeField] 
	private Image background;
	[SerializeField] 
	private Image topCover;
	[SerializeField] 
	private Image rankIcon;
	[SerializeField] 
	private TMPro.TextMeshProUGUI diamondsCount, goldCountMax, pedCount, petGuards, shields, userLevel;
	[SerializeField] 
	private Text username;
	[SerializeField] 
	private Slider goldCount;

	// HUD Buttons
	[SerializeField] 
	private GridLayoutGroup HUDButtonsGrid;
	[SerializeField]
	private GameObject	BattlesButton, ShopButton, GametesterButton, FriendsButton, SettingsButton, HistoryButton, LeaderboardsButton, SpeedUpsButton,
		Shields, GuardPets, PlayerStats;
	[SerializeField]
	NotificationHandler questNotificationHandler, globalMessageNotificationHandler, battleNotificatoion;

	[SerializeField]
	GameObject linkAccountButton;

	[SerializeField]
	MovableManager movableManager;

	[SerializeField]
	Image coinIcon;

	[SerializeField]
	GameObject questHighliter;

	[SerializeField]
	GameObject raidedTimesGO;

	[SerializeField]
	TMPro.TextMeshProUGUI raidedTimes;

	/// <summary>
	/// Backing store for RaidedTimes; change it only through the property so the label and badge
	/// stay in sync.
	/// </summary>
	int _raidedTimes = 0;

	[SerializeField]
	Sprite infoSprite;

	[SerializeField]
	Image pedsButton;

    [SerializeField]
    GameObject subscribe;

	/// <summary>
	/// Write-only; CheckMaxQuestAmount sets it to show or hide the quest highlight.
	/// </summary>
	bool QuestHighliter
	{
		set { questHighliter.SetActive(value); }
	}

	public NotificationHandler GlobalNotification { get { return globalMessageNotificationHandler; } }

	/// <summary>
	/// The setter writes the count into the label and shows the badge only while the count is above
	/// 0, e.g. 0 hides it and 3 shows "3".
	/// </summary>
	int RaidedTimes {
		get { return _raidedTimes; }
		set
		{
			_raidedTimes = value;
			raidedTimes.text = _raidedTimes.ToString();
			raidedTimesGO.SetActive(_raidedTimes > 0);
		}
	}

	public GameObject BattlesButtonGO
	{
		get
		{
			return BattlesButton; 
		}
	}

	public void BattlesButtonState(bool state)
	{
		BattlesButtonGO.SetActive(state);
	}

	// Event Handling -->
	public Action BackgroundHided;
	/// <summary>
	/// ShowSplashScreen raises CoverHided after its delay; BackgroundHided, declared above, is
	/// raised by OnPanelClosed when no cover is needed.
	/// </summary>
	public Action CoverHided;

	public bool ShowBackground
	{
		get
		{
			return background.gameObject.activeInHierarchy;
		}
		set
		{
			background.gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// The getter reads isActiveAndEnabled, but the setter toggles only the Image component, not
	/// its GameObject. Outside tutorial mode the guard-pets widget is shown only while the cover is
	/// off.
	/// </summary>
	public bool ShowCover
	{
		get
		{
			return ((Image)topCover).isActiveAndEnabled;
		}
		set
		{
			((Image)topCover).enabled = value;

			if (tutorialMode == false)
				GuardPets.SetActive(!value);
		}
	}

	/// <summary>
	/// Set by TutorialMode; it stops the ShowCover setter from re-showing GuardPets and pauses the
	/// periodic quest checks in FixedUpdate.
	/// </summary>
	bool tutorialMode = false;
	/// <summary>
	/// Seconds accumulated in FixedUpdate since the last quest check; it is reset to 0 once it
	/// passes 5.
	/// </summary>
	float refreshCompletedQuest;

	protected override void Awake()
	{
		base.Awake();
		 _isPopup = true;
		// The link-account button stays hidden until CheckPassedBeast shows it.
		linkAccountButton.SetActive(false);
	}

	/// <summary>
	/// Waits four frames, then switches the Shop and Battles buttons off for one frame and back on.
	/// Only buttons that were active in the hierarchy are toggled, so a button hidden elsewhere,
	/// e.g. by tutorial mode, stays hidden.
	/// </summary>
	System.Collections.IEnumerator RefreshPanelButton()
	{
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		
		var shopButtonActive = ShopButton.activeInHierarchy;

		if (shopButtonActive)
		{
			ShopButton.SetActive(false);
		}
		
		var battleButtonActive = BattlesButton.activeInHierarchy;

		if (battleButtonActive)
		{
			BattlesButton.SetActive(false);
		}


		yield return null;

		if (shopButtonActive)
			ShopButton.SetActive(true);

		if (battleButtonActive)
			BattlesButton.SetActive(true);
	}

	protected void Start()
	{
		WaitForCity();
	
		City.Instance.BuildingConstructionFinished += OnBuildingConstructionFinished;
		Account.Instance.AccountUpdated += UpdateData;
		ScreenController.Instance.PanelAdded += OnPanelAdded;
		ScreenController.Instance.PanelClosed += OnPanelClosed;

        // Assigned with = rather than +=, so this replaces any handler set earlier, and Dispose
        // leaves it in place.
        Account.Instance.SubscribeChanged = CheckSubsribe;

		GetScreenPositionCoinIcon();

		ResetRaidedCount();

		pedsButton.overrideSprite = infoSprite;
	}

	public void Dispose()
	{
		City.Instance.CityLoaded -= OnCityLoaded;
		City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
		Account.Instance.AccountUpdated -= UpdateData;
		ScreenController.Instance.PanelAdded -= OnPanelAdded;
		ScreenController.Instance.PanelClosed -= OnPanelClosed;
	}

	// Show Hud & subscribe to necessary events
	public void WaitForCity()
	{
		background.gameObject.SetActive(true);
		City.Instance.CityLoaded += OnCityLoaded;
		StartCoroutine(RefreshPanelButton());
	}

	/// <summary>
	/// Any panel that is not a popup raises the cover; popups leave the HUD unchanged.
	/// </summary>
	void OnPanelAdded(BasePanel panel)
	{
		if(panel.IsPopup == true)
			return;
		
		ShowCover = true;
	}

    void CheckSubsribe()
    {
        subscribe.SetActive(Account.Instance.IsSubscribeActive);
    }

	/// <summary>
	/// The cover follows ScreenController.NeedCover. Because ShowCover is read back through
	/// isActiveAndEnabled, BackgroundHided also fires when the cover's GameObject is inactive.
	/// </summary>
	void OnPanelClosed(BasePanel panel)
	{
		ShowCover = ScreenController.Instance.NeedCover;

		if (!ShowCover) {
			if (BackgroundHided != null) {
				BackgroundHided.Invoke();
			}
		}
	}

	/// <summary>
	/// Passing true hides the secondary controls together. The flag is stored first, so later
	/// ShowCover writes leave GuardPets alone.
	/// </summary>
	public void TutorialMode(bool tutorialMode)
	{
		this.tutorialMode = tutorialMode;
		ShopButton.SetActive(!tutorialMode);
		FriendsButton.SetActive(!tutorialMode);
		SettingsButton.SetActive(!tutorialMode);
		HistoryButton.SetActive(!tutorialMode);
		LeaderboardsButton.SetActive(!tutorialMode);
		SpeedUpsButton.SetActive(!tutorialMode);
		PlayerStats.SetActive(!tutorialMode);
		GuardPets.SetActive(!tutorialMode);
		Shields.SetActive(!tutorialMode);
		BattlesButtonState(!tutorialMode);
		battleNotificatoion.SetState(!tutorialMode);
	}

	public void ShowGrid(bool show)
	{
		HUDButtonsGrid.gameObject.SetActive(show);
	}

	public void OnCityLoaded()
	{
		InitButtons();


		// The panel is activated before StartCoroutine below, because a coroutine cannot start on
		// an inactive object.
		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
		}
		// The splash hides after the default 1-second delay, but UpdateData runs at once.
		StartCoroutine(ShowSplashScreen(false));


		UpdateData();
	}

	public void OnBuildingConstructionFinished(BaseBuilding building)
	{
		// The grid is rebuilt because the Gym and Library buttons depend on whether those
		// buildings are completed.
		InitButtons();

		if (building != null && building.BuildingId == BuildingId.Vault)
		{
			// The cap comes from the finished vault's level, e.g. level 3 reads
			// VaultCapasity[3].Key, so the UpdateData call below draws the gold bar against it.
			Account.Instance.Info.maxGold = SettingsProvider.Instance.VaultCapasity[building.Level].Key;
		}

		UpdateData();
	}

	public IEnumerator ShowSplashScreen(bool show, float delay = 1)
	{
		yield return new WaitForSeconds(delay);
		// Waits delay seconds, then sets the background to match show. CoverHided is raised
		// whatever show is.
		if (background.gameObject.activeInHierarchy != show)
		{
			background.gameObject.SetActive(show);
		}
		if (CoverHided != null) {
			CoverHided.Invoke();
		}
		if (TutorialManager.Instance.ContinueTutorial != null) {
			TutorialManager.Instance.ContinueTutorial.Invoke();
			// Cleared after invoking, so a pending tutorial step runs only once.
			TutorialManager.Instance.ContinueTutorial = null;
		}
	}

	public void LinkAccount()
	{
		ScreenController.Instance.Show<CreateCompetAccountPanel>();
	}

	public void OnUsernameClicked()
	{
		// Opens the details panel only when none exists, using a record built from the current
		// account.
		if (ScreenController.Instance.GetExistPanel<PlayerDetailsPanel>() == null) {
			ScreenController.Instance.Show<PlayerDetailsPanel>()
				.Init(new LeaderboardRecord(0, Account.Instance.ID, Account.Instance.Name, 
					Account.Instance.Tag,string.Empty, 0, false, null), 0, 0);
		}
	}

	public void UpdateData()
	{
		// Every widget is null-checked, so the other widgets still refresh when one of them is not
		// assigned.
		if(username != null)
			username.text = Account.Instance.Name;
		if(diamondsCount != null)
			diamondsCount.text = Cash.ValuetToStr(Account.Instance.Cash.Diamonds);
		if (rankIcon != null)
		{
			rankIcon.overrideSprite = Account.Instance.Info.RatingDivision.Image;
			rankIcon.material = ResourcesManager.GetDivisionBadgesUIMaterial();
		}
		// maxValue is set before value, because Slider clamps value to the range; if the order
		// were swapped, new gold above an old, lower cap would be clamped.
		if (goldCount != null)
		{
			goldCount.maxValue = Account.Instance.Info.maxGold;
		}
		if (goldCount != null)
		{
			goldCount.value = Account.Instance.Cash.Gold;
		}
		if(goldCountMax != null)
			goldCountMax.text = String.Format("{0}/{1}", Cash.ValuetToStr(Account.Instance.Cash.Gold), Cash.ValuetToStr(Account.Instance.Info.maxGold));
		if (pedCount != null)
			pedCount.text = Cash.ValuetToStr(Account.Instance.Cash.PED);
		if (userLevel != null)
			userLevel.text = Account.Instance.Level.ToString();
		if (petGuards != null) {
			// Current guardian count over the cap for this level, e.g. two pets at level 5 shows
			// "2/" followed by MaxGuardianPets[5].
			petGuards.text = Account.Instance.GuardianPetsIds.Count + "/" +
				SettingsProvider.Instance.MaxGuardianPets [Account.Instance.Level];
		}

		// Only these checks are wrapped, so an exception here is logged and the caller continues;
		// the labels above are not covered.
		try {
			CheckPassedBeast();
			CheckMaxQuestAmount();
			CheckCompletedQuest();
			// A count of zero clears the badge instead of showing "0".
			battleNotificatoion.Amount = Account.Instance.Info.BeastFightsLeft == 0 ? string.Empty : Account.Instance.Info.BeastFightsLeft.ToString();

		} catch (Exception e) {
			Logger.Log(LogMode.Error, LoggerLogType.UI, e.ToString());
		}
	}

	public void OnAddGoldClick()
	{
		ScreenController.Instance.Show<CashShopPanel>().Init(PackType.GOLD);
	}

	public void OnAddDiamondsClick()
	{
		ScreenController.Instance.Show<CashShopPanel>().Init(PackType.DIAMONDS);
	}

	public void OnAddPedsClick()
	{
		// Confirming opens the external link from LinksSettings; cancel does nothing.
		MainController.Instance.ShowConfirmPopup(
			LocalizationProvider.GetString(StringKey.HUD_PREMIUM_CURRENCY_TITLE),
			LocalizationProvider.GetString(StringKey.HUD_PREMIUM_CURRENCY_DESCRIPTION), 
			() => Application.OpenURL(SettingsProvider.Instance.LinksSettings.notMarketApplication_Url),
			LocalizationProvider.GetString(StringKey.HUD_PREMIUM_CURRENCY_BUTTON_OK),
			() => {},
			LocalizationProvider.GetString(StringKey.HUD_PREMIUM_CURRENCY_BUTTON_CANCEL),
			false
		);
	}

    public void OnShieldsClick()
    {
        ScreenController.Instance.Show<ShieldShopPanel>();
    }

	public void OnBattleClick(UnlockedItem unlocked) {
		// Both overloads clear the stored BattlePetID before showing the battle-type panel; this
		// one also unlocks the given type.
		ScreenController.Instance.SetData(DataType.BattlePetID, string.Empty);
		ScreenController.Instance.Show<SelectBattleTypePanel>().UnlockBattleType(unlocked);
	}

    public void OnBattleClick()
	{
		ScreenController.Instance.SetData(DataType.BattlePetID, String.Empty);
		ScreenController.Instance.Show<SelectBattleTypePanel>();
	}

	public void OnEditGuardPetsClick()
    {
        ScreenController.Instance.Show<CityGuardPanel>();
    }

	// --> HUD Buttons

	public void OnSettingsClick()
	{
        ScreenController.Instance.Show<SettingsPanel>();
	}

	public void OnOpenQuestsPanel()
	{
		ScreenController.Instance.Show<QuestPanel>();
	}

	public void OnSocialActivityClick()
    {
        ScreenController.Instance.Show<SocialActivityPanel>();
    }

	public void OnFriendsClick()
	{
		ScreenController.Instance.Show<FriendsPanel>().Init();
	}

	public void OnShopsClick()
	{
		EnviromentSoundProvider.Instance.OnOpenShop();
		ScreenController.Instance.Show<ShopsPanel>();
	}

	public void OnGametesterClick()
	{
	}

	public void OnHistroyClick()
	{
		ScreenController.Instance.Show<FightLogPanel>();

		// Opening the fight log resets the raid badge to 0.
		ResetRaidedCount();
	}
	// <-- HUD Buttons

	private void AddButton(string imagePath, Action callback, bool interactable = true, string buildingName = "")
	{
		// Instantiates the BuildingButton prefab under the grid; SetParent with false keeps the
		// prefab's local layout values.
		var uiprefab = ResourcesManager.GetUIPrefab("BuildingButton");
		var toActivate = GameObject.Instantiate(uiprefab);

		toActivate.transform.SetParent(HUDButtonsGrid.transform, false);

		var panel = toActivate.GetComponent<ImageItem>();

		panel.InitAll(imagePath, buildingName);
		// Interactable buttons run callback. Otherwise the button is greyed and a click shows a
		// popup asking to complete the building, with buildingName formatted into its text.
		if (interactable) {
			panel.Clicked += callback;
		} else {
			panel.ImageColor = Color.gray;
			panel.Clicked += () => MainController.Instance.ShowConfirmPopup(
				LocalizationProvider.GetString(StringKey.POPUP_COMPLETE_BUILDING_TITLE),
				string.Format(LocalizationProvider.GetString(StringKey.POPUP_COMPLETE_BUILDING_DESCRIPTION), buildingName), 
				false);
		}
	}

	// Shows all initiated buttons on HUD
	public void InitButtons()
	{
		// Removes all HUD buttons from parent gameobject
		for(int i = HUDButtonsGrid.transform.childCount; i > 0; i--)
			GameObject.DestroyImmediate(HUDButtonsGrid.transform.GetChild(i - 1).gameObject);

		// The loop above deletes children from the last index down, so the remaining indices stay
		// valid, and DestroyImmediate empties the grid before new buttons are added. With no
		// current profile, or with its hud setting off, the grid stays empty.
		if (Profile.ProfileManager.GetCurrentProfile() == null || Profile.ProfileManager.GetCurrentProfile().localSettings.hud == false)
			return;

		AddButton("Buttons/HUD_IconStables", () => { ScreenController.Instance.Show<StablesPanel>(); }, true, LocalizationProvider.GetString(StringKey.HUD_ + "STABLES"));
		// Gym and Library are interactable only if BaseBuildings has that building and it
		// IsCompleted; until then they appear grey.
		AddButton("Buttons/HUD_IconGym", () => { ScreenController.Instance.Show<GymPanel>().Init(); }, 
			City.Instance.BaseBuildings.ContainsKey((int)BuildingId.Gym) && City.Instance.BaseBuildings[(int)BuildingId.Gym].IsCompleted, LocalizationProvider.GetString(StringKey.HUD_ + "GYM"));
		AddButton("Buttons/HUD_IconBeasts", () => { ScreenController.Instance.Show<ChapterSelectPanel>(); }, true, LocalizationProvider.GetString(StringKey.HUD_ + "BEASTS"));
		AddButton("Buttons/HUD_IconLibrary", () => { ScreenController.Instance.Show<LibraryPanel>(); }, 
			City.Instance.BaseBuildings.ContainsKey((int)BuildingId.Library) && City.Instance.BaseBuildings[(int)BuildingId.Library].IsCompleted, LocalizationProvider.GetString(StringKey.HUD_ + "LIBRARY"));
		// The quests button only opens an "Under construction" popup.
		AddButton("Buttons/HUD_IconQuests", () => { MainController.Instance.ShowConfirmPopup("Under construction", "The quests feature is in the development phase right now and will be available in the nearest future", () => { }, (Action)null); }, true, LocalizationProvider.GetString(StringKey.HUD_ + "QUESTS"));

	}

	public void FixedUpdate()
	{
		// Shows the time remaining while shieldEndsAt lies in the future, otherwise the localized
		// "none" text.
		if (Account.Instance.Info.shieldEndsAt > TimeUtil.Now) {
			shields.text = TimeUtil.StringTimeFromTimeSpan (Account.Instance.Info.shieldEndsAt - TimeUtil.Now);
		} else {
			shields.text = LocalizationProvider.GetString(StringKey.HUD_SHIELD_NONE);
		}

		if (tutorialMode == false) {
			refreshCompletedQuest += Time.fixedDeltaTime;
			// Throttles the quest checks: with a 0.02 s fixed step, the accumulator passes 5 after
			// roughly 250 steps.
			if (refreshCompletedQuest > 5) {
				refreshCompletedQuest = 0;
				CheckMaxQuestAmount();
				CheckCompletedQuest();
			}
		}
	}

	public void ShowMovableText(string textToShow, Color color)
	{
		movableManager.ShowNewMovableText(textToShow, color);
	}

	public override void Hide()
	{

	}

	public override void OnPanelClosed()
	{
		
	}

	public override void OnPanelShowed()
	{
		
	}

	public Vector2 GetScreenPositionCoinIcon()
	{
		// Gets the coin icon's screen rect from the nearest parent Canvas and returns its centre
		// in screen pixels.
		var screenRect = GetScreenRect(((Graphic)coinIcon).rectTransform, this.GetComponentInParent<Canvas>());
		return screenRect.center;
	}

	/// <summary>
	/// Handle to the running pop animation, kept so StartAnimatoinCoinIcon can stop it.
	/// </summary>
	Coroutine coinIconAnimation;

	public void StartAnimatoinCoinIcon()
	{
		// Stops the previous coin icon animation if it is still running, and resets the scale so
		// repeated taps restart from normal size.
		if (coinIconAnimation != null)
			StopCoroutine(coinIconAnimation);
		((MaskableGraphic)coinIcon).transform.localScale = new Vector3(1f, 1f, 1f);
		coinIconAnimation = StartCoroutine(UpdateCoinIconAnimation());
	}

	IEnumerator UpdateCoinIconAnimation()
	{
		// Jumps to 1.5 times the starting scale and shrinks back linearly over 0.2 s, e.g. at
		// timer 0.1 the scale is 1.25 times.
		float scaleTime = 0.2f;
		float timer = 0f;

		var scale = ((MaskableGraphic)coinIcon).transform.localScale;
		((MaskableGraphic)coinIcon).transform.localScale = scale * 1.5f;

		while (timer < scaleTime)
		{
			((MaskableGraphic)coinIcon).transform.localScale = Vector3.Lerp(scale * 1.5f, scale, timer / scaleTime);

			timer += Time.deltaTime;

			yield return null;
		}

		((MaskableGraphic)coinIcon).transform.localScale = scale;
	}

	/// <summary>
	/// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so this uses top-left
	/// and bottom-right. The Rect starts at top-left and its height comes out negative, but its
	/// centre is still the midpoint. Overlay canvases pass a null camera.
	/// </summary>
	public Rect GetScreenRect(RectTransform rectTransform, Canvas canvas)
	{
		Vector3[] corners = new Vector3[4];
		Vector3[] screenCorners = new Vector3[2];
		rectTransform.GetWorldCorners(corners);
		if (canvas.renderMode == RenderMode.ScreenSpaceCamera ||
		    canvas.renderMode == RenderMode.WorldSpace) {
			screenCorners[0] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[1]);
			screenCorners[1] = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, corners[3]);
		} else {
			screenCorners[0] = RectTransformUtility.WorldToScreenPoint(null, corners[1]);
			screenCorners[1] = RectTransformUtility.WorldToScreenPoint(null, corners[3]);
		}

		screenCorners[0].y = screenCorners[0].y;
		screenCorners[1].y = screenCorners[1].y;
		return new Rect(screenCorners[0], screenCorners[1] - screenCorners[0]);
	}

	private void CheckCompletedQuest()
	{
		// Counts quests that have left the Avaible state and are Complited; the badge is empty
		// when the count is 0.
		int notifAmountQuest = 0;
		foreach (var availableQuest in Account.Instance.AvaibleQuests)
		{
			if (availableQuest.Value.State != QuestState.Avaible)
			{
				if (availableQuest.Value.Complited)
				{
					notifAmountQuest++;
				}
			}
		}

		questNotificationHandler.Amount = notifAmountQuest == 0? string.Empty : notifAmountQuest.ToString();
	}

	private void CheckMaxQuestAmount()
	{
		// Highlights quests once held quests reach the per-level limit, e.g. with a limit of 3,
		// holding 3 or more lights it.
		if (Account.Instance.AvaibleQuests.Values.Count >= SettingsProvider.Instance.QuestSettings.GetQuestPerLevel(Account.Instance.Level))
		{
			QuestHighliter = true;
		}
		else
		{
			QuestHighliter = false;
		}
	}

	public void CheckPassedBeast()
	{
		// For an unlinked profile, the button shows once beastsStars has an entry for the
		// configured chapter and beast pair; with a linked profile or no profile it is hidden.
		if (ProfileManager.GetCurrentProfile() != null && !ProfileManager.GetCurrentProfile().IsAccountLinked)
		{
			if (linkAccountButton)
			{
				linkAccountButton.SetActive(
					Account.Instance.Info.beastsStars.ContainsKey(
						new KeyValuePair<int, int>(SettingsProvider.Instance.LinkAccountAfterChapter, 
							SettingsProvider.Instance.LinkAccountAfterBeast)));
			}
		}
		else if (linkAccountButton)
		{
			linkAccountButton.SetActive(false);
		}
	}

	public void PlayerBeenRaided()
	{
		// Goes through the property so the badge updates.
		RaidedTimes++;
	}

	public void ResetRaidedCount()
	{
		RaidedTimes = 0;
	}

	public void OnTestButton()
	{
		// Asks for a count N, builds N identifier strings whose first group is the index padded to
		// eight digits, and passes them to GetPlayersForRaid, routing errors to
		// RequestErrorHappened.
		MainController.Instance.ShowInputPopup("number of UUID for GetPlayersForRaid", "just numger please", (string numberStr) =>
			{
				var testRequestlenght = new List<string>();
				int testRequestNumber = int.Parse(numberStr);
				for (int i = 0; i < testRequestNumber; ++i)
				{
					testRequestlenght.Add(string.Format("{0}-0000-0000-0000-000000000000", i.ToString("D8")));
				}

				Debug.Log(testRequestlenght.Count);

				BattleManagement.GetPlayersForRaid(testRequestlenght, null, new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
			}, "send" , null, "not send");
	}
}
