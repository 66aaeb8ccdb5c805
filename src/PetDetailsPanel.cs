/*
 * Shows one pet's profile: its 3D model, stats, level, XP, health and ability slots, with the
 * actions that fit how the panel was opened. Three Init overloads and InitAfterFight set either
 * petId or _pet, assign State (whose setter shows and hides the buttons for that mode), switch to
 * the stats tab and call LocalInit, which rebuilds the preview and calls Refresh to fill every
 * widget. The pet property returns the live account pet when petId is found, otherwise the stored
 * _pet. Stat points the player spends are held in upgrades until SaveStats sends them. Beast
 * fights go through StartBattle, which checks the fight limit and health before starting either an
 * auto fight answered by an async server message or a delayed regular fight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UI;
using UI.BattlePacks;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

/// <summary>
/// Awake subscribes LocalInit to Account.AccountUpdated, so the whole panel is rebuilt on every
/// account change until Close or OnRemovePet unsubscribes it.
/// </summary>
public class PetDetailsPanel : BasePanel
{
	#region Blocks
    /// <summary>
    /// Overlay turned on while a beast fight is being requested. It is turned off when the request
    /// fails or when the async auto-fight result arrives, and LocalInit turns it back on while
    /// StartBattleButton is not interactable.
    /// </summary>
    [SerializeField]
    private GameObject topCover;
    /// <summary>
    /// These three images are recoloured per chapter by the beast Init. The cover image gets the
    /// chapter background sprite when one exists.
    /// </summary>
    [SerializeField]
    private Image backgorund;
    [SerializeField]
    private Image backgorundGradient;
    [SerializeField]
    private Image backgorundCover;
	/// <summary>
	/// Mode the panel was opened in. The State setter turns buttons on and off per mode. AccountPet
	/// and AfterFight share one button set, and AfterFight also changes the battle button text and
	/// where OnBattleButtonClicked leads.
	/// </summary>
	private enum PanelState
	{
		AccountPet,
		Beast,
		PetFromShop,
		AfterFight
	}

	#region ExecConfigurableObjects

	#region CommonPanelObjects

	[SerializeField]
	private TextMeshProUGUI caption;
    [SerializeField]
    private Text petNameGlobal;
    [SerializeField]
    private TextMeshProUGUI petClassGlobal;
    [SerializeField]
    private Image petClassImageGlobal;

    /// <summary>
    /// Rotatable preview. LocalInit reinitialises it with the pet's model and pad, adds the rarity
    /// particles and resets its rotation.
    /// </summary>
    [SerializeField]
	private RotateDrag3D pet3D;
    [SerializeField]
    private Image petBattlePack;
    [SerializeField]
    private GameObject battlePackHolder;
    /// <summary>
    /// Instance of the equipped battle pack's effect. Refresh destroys it before creating a new
    /// one, so at most one exists at a time.
    /// </summary>
    private GameObject battlePackEffectGO;

    [SerializeField]
	private TextMeshProUGUI petState;

	[SerializeField]
	private Button petStateButton;

	[SerializeField]
	private Button selectBattleButton;

	[SerializeField]
	private Button trainButton;

	[SerializeField]
	private Button levelPlusCheatButton;

	/// <summary>
	/// Besides starting a beast fight, its interactable flag marks a fight request in progress:
	/// StartBattle clears it, and failures and every State assignment set it again.
	/// </summary>
	[SerializeField]
	public Button StartBattleButton;
	[SerializeField]
	public Button BuyButton;

	[SerializeField]
	public Button levelUpButton;

	[SerializeField]
	public Button renameButton;

	[SerializeField]
	public Button removeButton;

	[SerializeField]
	private GameObject healthSpeedupButton;

	/// <summary>
	/// OnSetFavourite lets this toggle turn favourite on but snaps it back on if the player tries
	/// to turn it off.
	/// </summary>
	[SerializeField]
	private Toggle favouritePet;

	[SerializeField]
	private GameObject SaveChangesButton;


	/// <summary>
	/// Shown only for beasts of a passed chapter. While it is on, OnBattleClick checks cash against
	/// the auto-fight price and StartBattle takes the auto-fight path.
	/// </summary>
	[SerializeField]
	private Toggle autofight;
	#endregion CommonPanelObjects

	#region DebugButtons

	/// <summary>
	/// LocalInit hides this holder when there is no current profile and shows it when the profile's
	/// localSettings.petButtons is set. Otherwise its current state is left unchanged.
	/// </summary>
	[SerializeField]
	private GameObject DebugButtonsHolder;

	#endregion DebugButtons



	#endregion ExecConfigurableObjects

	#region PanelContent

	#region State Buttons

	[SerializeField]
	private TextMeshProUGUI battleButtonText;

	[SerializeField]
	private TextMeshProUGUI trainButtonText;

	[SerializeField]
	private TextMeshProUGUI infoTabText;

	[SerializeField]
	private TextMeshProUGUI statsTabText;

	[SerializeField]
	private TextMeshProUGUI skillsTabText;

	#endregion State Buttons


	#region Info


	[SerializeField]
	private Text petName;

	[SerializeField]
	private TextMeshProUGUI petSpecies;

	[SerializeField]
	private TextMeshProUGUI petClass;

	[SerializeField]
	private TextMeshProUGUI petSpeciesText;

	[SerializeField]
	private TextMeshProUGUI petClassText;

	[SerializeField]
	private TextMeshProUGUI petNameText;

	[SerializeField]
	private TextMeshProUGUI petStateText;

	[SerializeField]
	private TextMeshProUGUI petDescription;

	#endregion Info


	#region Stats

	/// <summary>
	/// Outside beast mode, Refresh writes each stat value as "value (class modifier)" with pending
	/// upgrades already added in. RefreshWithUpgradeButtons tints a value while that stat has
	/// pending points.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI healthValue;

	[SerializeField]
	private TextMeshProUGUI healthText;

	[SerializeField]
	private TextMeshProUGUI mojoValue;

	[SerializeField]
	private TextMeshProUGUI mojoText;

	[SerializeField]
	private TextMeshProUGUI ferocityValue;

	[SerializeField]
	private TextMeshProUGUI ferocityText;

	[SerializeField]
	private TextMeshProUGUI enduranceValue;

	[SerializeField]
	private TextMeshProUGUI enduranceText;

    [SerializeField]
    private TextMeshProUGUI pointsValue;

	[SerializeField]
	private TextMeshProUGUI levelLabel;

	[SerializeField]
	private TextMeshProUGUI levelValue;

	[SerializeField]
	private TextMeshProUGUI levelUpButtonLabel;

	/// <summary>
	/// Set in Refresh and again on every FixedUpdate, so health regeneration shows without a full
	/// refresh.
	/// </summary>
	[SerializeField]
	private Slider petHealth;

	[SerializeField]
	private TextMeshProUGUI petHealthLabel;

	[SerializeField]
	private Slider petXP;

	[SerializeField]
	private TextMeshProUGUI petXPLabel;
	#endregion Stats


	#region Skills

	/// <summary>
	/// One image per ability slot, indexed by slot position. Refresh indexes abilitiesLevelGO with
	/// the same loop index, so that list must be at least as long as this one, and
	/// abilitiesLevelTexts must cover every slot position an assigned ability can name.
	/// </summary>
	[SerializeField]
	private List<Image> abilities;

	[SerializeField]
	private List<Image> abilitiesLevelGO;

	[SerializeField]
	private List<TextMeshProUGUI> abilitiesLevelTexts;

	[SerializeField]
	private TextMeshProUGUI skillsDescription;

	[SerializeField]
	private TextMeshProUGUI saveChangesButtonTitle;

	#endregion Skills

	#endregion PanelContent

	#region CodeValues

    [SerializeField]
	private GameObject InfoStatePanel;

    [SerializeField]
	private GameObject InfoStateButton;

    [SerializeField]
	private GameObject StatsStatePanel;

    [SerializeField]
	private GameObject StatsStateButton;

    [SerializeField]
	private GameObject SkilsStatePanel;

    [SerializeField]
	private GameObject SkilsStateButton;

    /// <summary>
    /// Refresh shows Lock on slots beyond the available count and CanAddAbility on open slots that
    /// have no ability.
    /// </summary>
    [SerializeField]
	private Sprite Lock;

    [SerializeField]
	private Sprite CanAddAbility;
    
    /// <summary>
    /// Plus buttons appear while unspent skill points remain. Each minus button appears only while
    /// its stat has pending points in upgrades.
    /// </summary>
    [SerializeField]
    private GameObject HealthButtonPlus;

    [SerializeField]
    private GameObject HealthButtonMinus;

    [SerializeField]
    private GameObject MojoButtonPlus;

    [SerializeField]
    private GameObject MojoButtonMinus;
    
    [SerializeField]
    private GameObject FerocityButtonPlus;

    [SerializeField]
    private GameObject FerocityButtonMinus;

    [SerializeField]
    private GameObject EnduranceButtonPlus;

    [SerializeField]
    private GameObject EnduranceButtonMinus;

    [SerializeField]
	private TextMeshProUGUI buyButtontext;

	[SerializeField]
	private TextMeshProUGUI petInfo;

	/// <summary>
	/// OnInfoButton flips this panel on and off. Its texts are filled in OnLocalizationUpdated.
	/// </summary>
	[SerializeField]
	private GameObject statsInfoPanel;

	[SerializeField]
	private TextMeshProUGUI statsInfoHealthTitle;

	[SerializeField]
	private TextMeshProUGUI statsInfoHealthDescription;

	[SerializeField]
	private TextMeshProUGUI statsInfoMojoTitle;

	[SerializeField]
	private TextMeshProUGUI statsInfoMojoDescription;

	[SerializeField]
	private TextMeshProUGUI statsInfoFerocityTitle;

	[SerializeField]
	private TextMeshProUGUI statsInfoFerocityDescription;

	[SerializeField]
	private TextMeshProUGUI statsInfoEnduranceTitle;

	[SerializeField]
	private TextMeshProUGUI statsInfoEnduranceDescription;

	/// <summary>
	/// Pending stat spends not yet sent, keyed by "Health", "Mojo", "Ferocity" or "Endurance", with
	/// the number of points as the value. A key is removed rather than left at zero, so ContainsKey
	/// means at least one point is pending. The dictionary is cleared only after SaveStats
	/// succeeds.
	/// </summary>
	private Dictionary<string, int> upgrades = new Dictionary<string, int>();

	/// <summary>
	/// Resolves the pet every time it is read, so account data replaced by an update is picked up
	/// without storing a reference.
	/// </summary>
	private Pet pet
	{
		get
		{
			// Shop, gallery and beast modes leave petId empty, so they read _pet. An account pet
			// whose ID is no longer in Account.Pets also falls back to _pet.
			if (String.IsNullOrEmpty(petId) || !Account.Instance.Pets.ContainsKey(petId))
			{
				return _pet;
			}

			return Account.Instance.Pets[petId];
		}
	}

	[SerializeField]
    private Button abilityButton;

    public Button AbilityButton { get { return abilityButton; } }

    [SerializeField]
    private Button tutorialSlot;

    public Button TutorialSlot { get { return tutorialSlot; } }

    [SerializeField]
    private GameObject abilityHolder;

	[SerializeField]
	private GameObject limitedEdition;
    [SerializeField]
    private TextMeshProUGUI limitedEditionText;
	#endregion CodeValues

	#endregion Blocks

	/// <summary>
	/// Cached transform, used as the parent for the ability card that ShowCard creates.
	/// </summary>
	private Transform _tr;

	/// <summary>
	/// Set only by the beast Init. These are passed to the fight requests and used for auto-fight
	/// bookkeeping. In other modes they keep whatever value they had before.
	/// </summary>
	private int chapterNumber;
	private int beastNumber;

	private Pet _pet;
	private string petId;
    /// <summary>
    /// Set by InitAfterFight. It decides the battle button text and which search or selection panel
    /// OnBattleButtonClicked opens.
    /// </summary>
    private BattleType battletype;
	/// <summary>
	/// Run by CustomClose(false) before CloseAll. The beast Init sets it, and OnBattleClick
	/// overwrites it with Account.ContinueSubscribeSearch.
	/// </summary>
	private Action closeAction;

	/// <summary>
	/// In shop mode, a gallery view hides the buy button and the ability holder.
	/// </summary>
	private bool isGallery;

	private PanelState _state;
	/// <summary>
	/// Every assignment runs the full switch even when the value does not change. For that reason
	/// each Init sets chapterNumber, beastNumber, isGallery and _pet before assigning State,
	/// because the Beast and PetFromShop cases read them.
	/// </summary>
	private PanelState State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;
			// Set again at each opening (every Init sets the state) and when a fight request fails;
			// cleared when a fight is started, LocalInit shows the top cover while it is false so no
			// second fight can be started.
			StartBattleButton.interactable = true;

			// Account and after-fight pets get the management buttons, beasts get the start-fight
			// button and optional auto fight, and shop pets get only the buy button. Refresh later
			// overrides some of these, such as the level-up and health speed-up buttons.
			switch (_state)
			{
				case PanelState.AccountPet:
				case PanelState.AfterFight:
				{
					petStateButton.gameObject.SetActive(true);
					selectBattleButton.gameObject.SetActive(true);
					trainButton.gameObject.SetActive(false);
					levelPlusCheatButton.gameObject.SetActive(true);
					StartBattleButton.gameObject.SetActive(false);
					BuyButton.gameObject.SetActive(false);
					levelUpButton.gameObject.SetActive(true);
					SaveChangesButton.gameObject.SetActive(true);
					battlePackHolder.SetActive(false);
					autofight.gameObject.SetActive(false);

					renameButton.gameObject.SetActive(true);
					removeButton.gameObject.SetActive(true);
					healthSpeedupButton.SetActive(true);

					favouritePet.gameObject.SetActive(true);
					break;
                }
				case PanelState.Beast:
				{
					petStateButton.gameObject.SetActive(false);
					selectBattleButton.gameObject.SetActive(false);
					trainButton.gameObject.SetActive(false);
					levelPlusCheatButton.gameObject.SetActive(false);
					StartBattleButton.gameObject.SetActive(true);
					BuyButton.gameObject.SetActive(false);
					levelUpButton.gameObject.SetActive(false);
					SaveChangesButton.gameObject.SetActive(false);
					battlePackHolder.SetActive(false);
					
					// Auto fight is offered only once the chapter is passed. The toggle starts
					// from the saved per-beast choice, and existing listeners are removed before
					// one handler is added, so repeated openings do not stack handlers.
					if (Account.Instance.IsChapterPassed(chapterNumber))
					{
						autofight.gameObject.SetActive(true);
						autofight.isOn = Account.Instance.IsAutoFightBeast(chapterNumber, beastNumber);
						autofight.onValueChanged.RemoveAllListeners();
						autofight.onValueChanged.AddListener((bool stateValue) => { AutoBattleStatusChanged(); });
					}

					renameButton.gameObject.SetActive(false);
					removeButton.gameObject.SetActive(false);
					healthSpeedupButton.SetActive(false);

					petState.gameObject.SetActive(false);
					petStateText.gameObject.SetActive(false);

					petXP.gameObject.SetActive(false);
					petHealth.gameObject.SetActive(false);
					petInfo.gameObject.SetActive(true);
					
					favouritePet.gameObject.SetActive(false);

					petInfo.text = LocalizationProvider.GetString(StringKey.BEAST_PROFILE_STATS_DESCRIPTION);
					break;
                }
				case PanelState.PetFromShop:
				{
					petStateButton.gameObject.SetActive(false);
					selectBattleButton.gameObject.SetActive(false);
					trainButton.gameObject.SetActive(false);
					levelPlusCheatButton.gameObject.SetActive(false);
					StartBattleButton.gameObject.SetActive(false);
					// The gallery variant of the shop view hides buying and the ability holder.
					BuyButton.gameObject.SetActive(!isGallery);
					abilityHolder.SetActive(!isGallery);
                    levelUpButton.gameObject.SetActive(false);
					SaveChangesButton.gameObject.SetActive(false);
					battlePackHolder.SetActive(false);
					autofight.gameObject.SetActive(false);
					
					renameButton.gameObject.SetActive(false);
					removeButton.gameObject.SetActive(false);
					healthSpeedupButton.SetActive(false);

					petState.gameObject.SetActive(false);
					petStateText.gameObject.SetActive(false);

					petXP.gameObject.SetActive(false);
					petHealth.gameObject.SetActive(false);
					// Reads pet.Cost, so _pet must already be assigned when PetFromShop is set.
					buyButtontext.text = pet.Cost.ToString();
					petInfo.gameObject.SetActive(true);
					
					favouritePet.gameObject.SetActive(false);

					petInfo.text = LocalizationProvider.GetString(StringKey.BUY_PET_PROFILE_STATS_DESCRIPTION);
					break;
                }
			}
		}
	}

	#region Base

	/// <summary>
	/// Caches the transform and subscribes LocalInit to account updates. Close removes the
	/// subscription.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		_tr = transform;
		_isUnique = true;
		Account.Instance.AccountUpdated += LocalInit;
	}

	/// <summary>
	/// Unsubscribing here stops a closed panel from rebuilding on later account updates. Removing a
	/// handler that is already gone, as after OnRemovePet, does nothing in C#.
	/// </summary>
	public override void Close()
	{
		base.Close();

		Account.Instance.AccountUpdated -= LocalInit;
	}

	#region Inits

	/// <summary>
	/// Opens an account pet by ID. The pet property then reads it from Account.Pets, so the panel
	/// always shows the live data. The call order is State, then the stats tab (which runs
	/// RefreshWithUpgradeButtons), then LocalInit.
	/// </summary>
	public PetDetailsPanel Init(string petId)
	{
		this.petId = petId;

		State = PanelState.AccountPet;
		OnStatsStateButtonClicked();
		LocalInit();
		return this;
	}

	/// <summary>
	/// Opens a chapter beast. The background colours come from the UISetingsHolder lists only when
	/// the list is long enough for chapterNumber; for example, chapter 3 with only two gradient
	/// colours hides the cover, unless a chapter background sprite exists, which shows the cover
	/// again with that sprite.
	/// </summary>
	public PetDetailsPanel Init(int chapterNumber, int beastNumber, Action closeAction = null)
	{
		this.closeAction = closeAction;

        if (UISetingsHolder.Instance.backgroundColors.Count > chapterNumber)
        {
            backgorund.color = UISetingsHolder.Instance.backgroundColors[chapterNumber];
        }
        if (UISetingsHolder.Instance.backgroundGradientColors.Count > chapterNumber)
        {
            backgorundGradient.color = UISetingsHolder.Instance.backgroundGradientColors[chapterNumber];
        }
        else
            backgorundCover.gameObject.SetActive(false);

        Sprite backgroundSprite = ResourcesManager.GetBeastChapterBackground(chapterNumber);

        if (backgroundSprite != null)
        {
            backgorundCover.gameObject.SetActive(true);
            backgorundCover.overrideSprite = backgroundSprite; 
        }

        this.chapterNumber = chapterNumber;
		this.beastNumber = beastNumber;
		// Clearing petId makes the pet property return _pet. If the beast is missing from
		// SettingsProvider.Beasts, _pet keeps its previous value.
		petId = string.Empty;
        
        if (SettingsProvider.Instance.Beasts.ContainsKey(chapterNumber) && SettingsProvider.Instance.Beasts[chapterNumber].ContainsKey(beastNumber))
		{
			_pet = SettingsProvider.Instance.Beasts[chapterNumber][beastNumber].pet;
		}

		State = PanelState.Beast;
		OnStatsStateButtonClicked();
		LocalInit();
		return this;
	}

	/// <summary>
	/// Opens a pet object that is not in the account, such as a shop or gallery pet. petId is
	/// cleared so the passed object is what the panel shows.
	/// </summary>
	public PetDetailsPanel Init(Pet pet, bool isGallery = false)
	{
		petId = string.Empty;

		_pet = pet;

		this.isGallery = isGallery;

        State = PanelState.PetFromShop;
		OnStatsStateButtonClicked();
		LocalInit();
		return this;
	}

	/// <summary>
	/// Opens the account pet after a fight, or closes the panel when that pet no longer exists.
	/// JoiningArena and Standart share the arena text, and any other type gets the default battle
	/// text.
	/// </summary>
	public void InitAfterFight(string petId, BattleType type)
	{
		if (!Account.Instance.Pets.ContainsKey(petId))
		{
			Close();
			return;
		}

		this.petId = petId;

		State = PanelState.AfterFight;
        battletype = type;

        if (State == PanelState.AfterFight)
        {
            switch (battletype)
            {
                case BattleType.Beast:
                    this.battleButtonText.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_FOREST);
                    break;
                case BattleType.Raid:
                    this.battleButtonText.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_RAID);
                    break;
                case BattleType.JoiningArena:
                case BattleType.Standart:
                    this.battleButtonText.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_ARENA);
                    break;
                default:
                    this.battleButtonText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_BATTLE_BUTTON_TEXT);
                    break;
            }
        }

        OnStatsStateButtonClicked();
		LocalInit();
        // Hides the HUD background and the back button, so the panel is left through its own
        // buttons in this mode.
        ScreenController.Instance.GetPanel<HUDPanel>().ShowBackground = false;
        backButton.gameObject.SetActive(false);
    }

	/// <summary>
	/// Rebuilds everything that depends on the pet: badge, debug buttons, 3D preview, widgets,
	/// favourite toggle and localized texts. It runs after each Init and on every account update.
	/// </summary>
	private void LocalInit()
	{
		topCover.SetActive(false);

		limitedEdition.SetActive(pet.limitedEdition);

		// Because account updates rerun this while a fight request is still in flight, the overlay
		// is shown again instead of staying off.
		if (!StartBattleButton.interactable)
		{
			topCover.SetActive(true);
		}

		if (Profile.ProfileManager.GetCurrentProfile() == null)
		{
			DebugButtonsHolder.SetActive(false);
		}
		else if (Profile.ProfileManager.GetCurrentProfile().localSettings.petButtons)
		{
			DebugButtonsHolder.SetActive(true);
		}

		// The same pad object is passed to the preview and then positioned below, so the pad
		// offset applies to the pad that is shown.
		GameObject petPad = ResourcesManager.GetPetPad();
		pet3D.Init(pet.Pet3D, petPad, true);
        pet3D.AddEffect(ResourcesManager.GetRarityParticles(), pet.GetPetRarityColor());
        pet3D.Rotation = Vector3.zero;
		// The model and its pad are offset by the preview values from SceneWalkingAI, when the model has one.
		SceneWalkingAI walkingAi = pet3D.GetComponentInChildren<SceneWalkingAI>();
		if (walkingAi != null)
		{
			pet3D.GetComponentInChildren<PetAnimatorController>().transform.localPosition = walkingAi.offsetInPreview;
			petPad.transform.localPosition = walkingAi.padOffsetInPreview;
		}

		
		// Refresh fills the widgets first, then the favourite toggle is synced and the localized
		// texts, including the pet-dependent mojo description, are set.
		Refresh();
        if (pet != null)
            favouritePet.isOn = pet.IsFavourite;

		OnLocalizationUpdated();
	}

	#endregion Inits

	#region UI

	/// <summary>
	/// Sends the whole upgrades dictionary in one call. The pending points are cleared only inside
	/// the callback, so they stay shown until UpgradeStat reports back.
	/// </summary>
	public void SaveStats()
	{
		pet.UpgradeStat(upgrades, () =>
		{
			upgrades.Clear();
			RefreshWithUpgradeButtons();
		});
	}

	/// <summary>
	/// Picks one of three paths. If the stables settings for the current level of base building 5
	/// set a nonzero cap and the pet has reached it, a popup offers to upgrade that building
	/// instead. For example, building level 2 with a cap of 10 and a pet at level 10 asks for level
	/// 3. Otherwise, if the next level needs sacrificed pets, PetLevelUpPanel opens. If not, a cash
	/// price is confirmed and paid.
	/// </summary>
	public void OnLevelUp()
	{
		if (SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value != 0 && pet.Level >= SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value)
		{
			string title = String.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_HEADER), City.Instance.BaseBuildings[5].Level + 1);
			string description = String.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_DESCRIPTION), SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value);
			MainController.Instance.ShowConfirmPopup(title, description, () =>
			{
				// An unfinished building cannot be upgraded, so the speed-up selection opens
				// instead.
				if (!City.Instance.BaseBuildings[5].IsCompleted)
				{
					City.Instance.BuildingSpeedUpSelectionPanel();
					return;
				}
				City.Instance.Spots[City.Instance.BaseBuildings[5].spotId].BaseBuilding.Upgrade();
			});
			return;
		}

		if (SettingsProvider.Instance.PetLevelRequirement[pet.SettingsID].PetsNeededToSacrifice(pet.Level + 1).Value > 0)
		{
            // The close actions refresh the stats after the level-up panel finishes, whatever it
            // did.
            PetLevelUpPanel panel = ScreenController.Instance.Show<PetLevelUpPanel>();
			panel.AddCloseActions(() =>
			{
				RefreshWithUpgradeButtons();
				OnStatsStateButtonClicked();
			});
            panel.Init(pet);
        }
		else
		{
			Cash price = SettingsProvider.Instance.PetLevelRequirement[pet.SettingsID].LevelUpPrice(pet.Level + 1);
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_LEVELUP_POPUP_TITLE), String.Format(LocalizationProvider.GetString(StringKey.PET_LEVELUP_POPUP_DESCRIPTION), price.ToString()), () =>
			{
				// Too little cash opens the cash shop with OnLevelUp as the follow-up, so the
				// whole check runs again after buying. The paid path sends an empty list of
				// sacrificed pets.
				if (price > Account.Instance.Cash)
				{
					MainController.Instance.ShowPopupToOpenCashShop(price, OnLevelUp);
					return;
				}
				pet.LevelUp(new List<string>(), () =>
				{
					RefreshWithUpgradeButtons();
					OnStatsStateButtonClicked();
				});
				
			}, price.ToString());
		}
	}
	
	/// <summary>
	/// These debug handlers set the level directly through LevelCheat to 30, 9, 4 or one above the
	/// current level, then redraw the stats.
	/// </summary>
	public void OnLevelUpTo30Level()
	{
		pet.LevelCheat(30, RefreshWithUpgradeButtons);
	}

	public void OnLevelUpTo9Level()
	{
		pet.LevelCheat(9, RefreshWithUpgradeButtons);
	}

	public void OnLevelUpTo4Level()
	{
		pet.LevelCheat(4, RefreshWithUpgradeButtons);
	}

	public void OnLevelPlus()
	{
		pet.LevelCheat(pet.Level + 1, RefreshWithUpgradeButtons);
	}

	/// <summary>
	/// Adds one pending point to a stat without checking the points left. The plus buttons are what
	/// stop overspending. For example, with 3 skill points, two Health presses give {Health:2} and
	/// one point left. A third press leaves 0, and RefreshWithUpgradeButtons then hides all plus
	/// buttons.
	/// </summary>
	public void OnUpgradeStatPressed(string state)
	{
		if (upgrades.ContainsKey(state))
			upgrades[state]++;
		else
			upgrades.Add(state, 1);

		RefreshWithUpgradeButtons();
	}

	/// <summary>
	/// Removes one pending point, dropping the key when the last point goes. Pressing for a stat
	/// with nothing pending only redraws.
	/// </summary>
	public void OnDisUpgradeStatPressed(string state)
	{
		if (upgrades.ContainsKey(state))
		{
			if (upgrades[state] > 1)
				upgrades[state]--;
			else
				upgrades.Remove(state);
		}
		RefreshWithUpgradeButtons();
	}

	/// <summary>
	/// Syncs the save, plus and minus buttons and the value tint with upgrades, then calls Refresh
	/// so the shown values include the pending points.
	/// </summary>
	public void RefreshWithUpgradeButtons()
	{
        SaveChangesButton.SetActive(upgrades.Count > 0);
        EnduranceButtonPlus.SetActive(pet.Stats.SkillPoints - SkillPointsUsed() > 0);
        MojoButtonPlus.SetActive(pet.Stats.SkillPoints - SkillPointsUsed() > 0);
        HealthButtonPlus.SetActive(pet.Stats.SkillPoints - SkillPointsUsed() > 0);
        FerocityButtonPlus.SetActive(pet.Stats.SkillPoints - SkillPointsUsed() > 0);
        FerocityButtonMinus.SetActive(upgrades.ContainsKey("Ferocity"));
        EnduranceButtonMinus.SetActive(upgrades.ContainsKey("Endurance"));
        HealthButtonMinus.SetActive(upgrades.ContainsKey("Health"));
        MojoButtonMinus.SetActive(upgrades.ContainsKey("Mojo"));

        // A stat with pending points gets a highlight colour instead of white.
        ferocityValue.color = upgrades.ContainsKey("Ferocity") ? new Color(170f / 255f, 218f / 255f, 0f / 255f) : Color.white;
        enduranceValue.color = upgrades.ContainsKey("Endurance") ? new Color(170f / 255f, 218f / 255f, 0f / 255f) : Color.white;
        healthValue.color = upgrades.ContainsKey("Health") ? new Color(170f / 255f, 218f / 255f, 0f / 255f) : Color.white;
        mojoValue.color = upgrades.ContainsKey("Mojo") ? new Color(170f / 255f, 218f / 255f, 0f / 255f) : Color.white;

        Refresh();
	}

	#region StatesButtons

	/// <summary>
	/// Each tab handler plays the filter click, shows exactly one of the three content panels and
	/// the matching state-button object, and hides the other two. Only the stats tab also
	/// refreshes, because it shows the pending upgrades.
	/// </summary>
	public void OnInfoStateButtonClicked()
	{
        EnviromentSoundProvider.Instance.OnFilterClick();
        InfoStatePanel.gameObject.SetActive(true);
        StatsStatePanel.gameObject.SetActive(false);
        SkilsStatePanel.gameObject.SetActive(false);

        InfoStateButton.gameObject.SetActive(true);
        StatsStateButton.gameObject.SetActive(false);
        SkilsStateButton.gameObject.SetActive(false);
    }

    public void OnStatsStateButtonClicked()
	{
        EnviromentSoundProvider.Instance.OnFilterClick();
        InfoStatePanel.gameObject.SetActive(false);
        StatsStatePanel.gameObject.SetActive(true);
        SkilsStatePanel.gameObject.SetActive(false);

        InfoStateButton.gameObject.SetActive(false);
        StatsStateButton.gameObject.SetActive(true);
        SkilsStateButton.gameObject.SetActive(false);

        RefreshWithUpgradeButtons();
    }

    public void OnSkilsStateButtonClicked()
	{
        EnviromentSoundProvider.Instance.OnFilterClick();
        InfoStatePanel.gameObject.SetActive(false);
        StatsStatePanel.gameObject.SetActive(false);
        SkilsStatePanel.gameObject.SetActive(true);

        InfoStateButton.gameObject.SetActive(false);
        StatsStateButton.gameObject.SetActive(false);
        SkilsStateButton.gameObject.SetActive(true);
    }

	#endregion StatesButtons

	/// <summary>
	/// Refresh runs as the callback once SpeedUpHealth completes.
	/// </summary>
	public void OnHealthSpeedUp()
	{
		pet.SpeedUpHealth(Refresh);
	}

	/// <summary>
	/// Stores this pet's ID as the battle pet in ScreenController data, which OnBattleClick reads
	/// later. After a fight, it goes straight to the panel for the same battle type. When
	/// AbortSubscribeSearchPopup returns true, this method stops and the same panel-opening action
	/// is handed to the popup instead.
	/// </summary>
	public void OnBattleButtonClicked(bool skipHealthSpeedUp = false) // Select character
	{
		ScreenController.Instance.SetData(DataType.BattlePetID, pet.ID);
        if (State == PanelState.AfterFight)
        {
            switch (this.battletype)
            {
                case BattleType.Beast:
                    if (Account.Instance.AbortSubscribeSearchPopup(() => ScreenController.Instance.Show<ChapterSelectPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch)))
                        return;

                    ScreenController.Instance.Show<ChapterSelectPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                    break;
                case BattleType.Raid:
                    if (Account.Instance.AbortSubscribeSearchPopup(() => ScreenController.Instance.Show<RaidPlayerPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch)))
                        return;

                    ScreenController.Instance.Show<RaidPlayerPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                    break;
                case BattleType.JoiningArena:
                case BattleType.Standart:
                    if (Account.Instance.AbortSubscribeSearchPopup(() => ScreenController.Instance.Show<ArenaSearchPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch)))
                        return;

                    ScreenController.Instance.Show<ArenaSearchPanel>().AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                    break;
                default:
                    ScreenController.Instance.Show<SelectBattleTypePanel>();
                    break;
            }
        }
        else
            ScreenController.Instance.Show<SelectBattleTypePanel>();
    }

    private void AbortSubscribe()
    {
    }

    public void OnTrainButtonClicked()
	{
		ScreenController.Instance.Show<GymPanel>().Init();
	}


	public void OnShowPetQuestClicked()
	{
		ScreenController.Instance.Show<QuestDetailsPanel>().Init(pet.questId);
	}

	private bool HasAbilities(Pet pet)
	{
		return pet.AssignedAbilities.Count != 0;
	}

	/// <summary>
	/// Press-and-hold state shared by OnAbilityDown, FixedUpdate and OnAbilityUp. A hold longer
	/// than 0.25 seconds shows an ability card, and a shorter press counts as a tap.
	/// </summary>
	private BattleAbility selectedAbility;
	private BattleAbilityButton card;
	private bool buttonDown = false;
	private float timeDown = 0;
	/// <summary>
	/// In FixedUpdate, Time.deltaTime returns the fixed step, so timeDown adds up real hold time.
	/// buttonDown is cleared once the card is shown, so one hold creates only one card, and
	/// timeDown then stays above the threshold until the release.
	/// </summary>
	private void FixedUpdate()
	{
		if (pet == null)
			return;

		if (buttonDown)
		{
			timeDown += Time.deltaTime;
			if (timeDown > 0.25f)
			{
                card = ShowCard(selectedAbility);
			    buttonDown = false;
			}
		}

		// Keeps the health bar and label current on every step and hides the speed-up button once
		// health is full.
		petHealth.value = pet.Stats.Health;
		petHealthLabel.text = String.Format("{0}/{1}" , (int)pet.Stats.Health, pet.Stats.MaxHealth);
		if (pet.Stats.Health == pet.Stats.MaxHealth)
			healthSpeedupButton.SetActive(false);
	}

    /// <summary>
    /// Builds a card for the ability under the panel, anchored at a quarter of the width and half
    /// the height and sized 270 by 375. A null ability gives a null card, so releasing after a long
    /// hold on an empty slot takes the tap path in OnAbilityUp.
    /// </summary>
    private BattleAbilityButton ShowCard(BattleAbility ability)
    {
        if (ability == null)
            return null;

        GameObject prefab = ResourcesManager.GetUIPrefab("BattleAbilityButton");

        GameObject objectGO = Instantiate(prefab);
        objectGO.transform.SetParent(_tr, false);
        BattleAbilityButton abilityButton = objectGO.GetComponent<BattleAbilityButton>();
        abilityButton.Init(ability.AbilityId);
        RectTransform rectAbility = abilityButton.GetComponent<RectTransform>();
        if (rectAbility != null)
        {
            rectAbility.anchorMax = rectAbility.anchorMin = new Vector3(0.25f, 0.5f);
            rectAbility.sizeDelta = new Vector2(270, 375);
        }
        return abilityButton;
	}

    /// <summary>
    /// Rotates the rect toward no rotation over timeToShow seconds, stopping early if the rect is
    /// destroyed.
    /// </summary>
    IEnumerator CardShower(RectTransform rect,float timeToShow)
    {
        float deltatime = 0f;
        while (rect != null && deltatime < timeToShow)
        {
            deltatime += Time.deltaTime;
            rect.rotation = Quaternion.Lerp(rect.rotation, Quaternion.identity, deltatime / timeToShow);
            yield return new WaitForEndOfFrame();
        }

    }

	/// <summary>
	/// Shop pets ignore presses, and so do slots beyond what the pet's level allows; for example,
	/// with 2 available slots, posId 2 gives 3 &gt; 2 and returns. The ability assigned to posId is
	/// remembered. An empty slot leaves selectedAbility null, because each release clears it.
	/// </summary>
	public void OnAbilityDown(int posId)
	{
        if (State == PanelState.PetFromShop)
            return;

		if (posId + 1 > SettingsProvider.Instance.AvaibleAbilitySlotsAtPetLevel(pet.Level))
			return;

		foreach (var item in pet.AssignedAbilities)
		{
			if (item.Value == posId)
			{
				selectedAbility = item.Key;
			}
		}

		timeDown = 0f;
		buttonDown = true;
		
	}

	/// <summary>
	/// After a long hold, releasing destroys the card. Otherwise a tap on a locked slot shows the
	/// level that unlocks it, except for beasts. Beast and shop views stop there, and an account
	/// pet opens the ability selection for that slot with Refresh on close.
	/// </summary>
	public void OnAbilityUp(int posId)
	{
		buttonDown = false;

		if (timeDown > 0.25f && card != null)
		{
			selectedAbility = null;
			DestroyImmediate(card.gameObject);
		}
		else
		{
			if (posId + 1 > SettingsProvider.Instance.AvaibleAbilitySlotsAtPetLevel(pet.Level) && State != PanelState.Beast)
			{
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_PROFILE_POPUP_SKILL_LOCKED_TITLE), String.Format(LocalizationProvider.GetString(StringKey.PET_PROFILE_POPUP_SKILL_LOCKED_DESCRIPTION), SettingsProvider.Instance.NextAvaibleAbilitySlotsAtPetLevel(posId + 1)), false);
				return;
			}

            if (State == PanelState.Beast || State == PanelState.PetFromShop)
            {
                selectedAbility = null;
                return;
            }

			SelectPetAbilitiesPopup popup = ScreenController.Instance.Show<SelectPetAbilitiesPopup>();
			popup.Init(selectedAbility, posId, pet);
            popup.AddCloseActions(Refresh);
            selectedAbility = null;
		}
	}

	/// <summary>
	/// The battle pack popup refreshes this panel when it closes, so a newly equipped pack shows.
	/// </summary>
	public void OnOpenBattlePacks()
	{
		ScreenController.Instance.Show<PetBattlePackPopup>().AddCloseActions(Refresh);
	}

	/// <summary>
	/// Opens the screen that matches what the pet is busy with. For a gold guard, the amount passed
	/// is the mine's GoldMined for a gold mine or the first value of the vault's capacity entry at
	/// its level for a vault. States not listed do nothing.
	/// </summary>
	public void OnStateInfoPressed()
	{
		switch (pet.State)
		{
			case PetState.CityGuard:
			{
				CityGuardPanel panel = ScreenController.Instance.Show<CityGuardPanel>();
			}
				break;
			case PetState.GoldGuard:
			{
				if (City.Instance.BaseBuildings.ContainsKey(pet.GuardBuidlingId))
				{
					var buidling = City.Instance.Spots[City.Instance.BaseBuildings[pet.GuardBuidlingId].spotId].BaseBuilding;
					if (buidling is GoldMineBuilding)
					{
						GoldMineBuilding goldMine = (GoldMineBuilding)buidling;
						int goldLoses = goldMine.GoldMined;
						GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>();
						panel.Init(goldMine, LocalizationProvider.GetString(StringKey.GOLD_MINE_PANEL_TITLE), goldLoses);
					}
					else if (buidling is VaultBuilding)
					{
						VaultBuilding vault = (VaultBuilding)buidling;
						int goldLoses = SettingsProvider.Instance.VaultCapasity[vault.Level].Key;
						GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>();
						panel.Init(vault, LocalizationProvider.GetString(StringKey.VAULT_PANEL_TITLE), goldLoses);
					}
					else
					{
						Debug.LogError("Unknown type of guarding building");
					}
				}
				else
				{
					Debug.LogError("Can't find the pet's guard building");
				}
			}
				break;
			case PetState.Gyming:
			{
				OnTrainButtonClicked();
			}
				break;
			case PetState.GymingReadyToCollect:
			{
				OnTrainButtonClicked();
			}
				break;
			case PetState.Questing:
			{
				OnShowPetQuestClicked();
			}
				break;
		}
	}

    /// <summary>
    /// Total pending points across all stats. It is 0 when upgrades is empty, so all plus buttons
    /// show whenever the pet has any skill points.
    /// </summary>
    private int SkillPointsUsed()
    {
        int value = 0;
        foreach (var item in upgrades.Values)
        {
            value += item;
        }
        return value;
    }

	/// <summary>
	/// Redraws every pet-dependent widget from the current pet and upgrades. It does nothing while
	/// no pet resolves, and other handlers pass it as their completion callback.
	/// </summary>
	public void Refresh()
	{
		if (pet == null)
			return;

		// The old effect is destroyed before a new one may be created, so repeated refreshes do
		// not pile up effects.
		if (battlePackEffectGO != null)
			DestroyImmediate(battlePackEffectGO);

		// The battle pack comes from account info, not from the pet. A value of 0 or below means
		// none is equipped and clears the sprite.
		petBattlePack.overrideSprite = Account.Instance.Info.equippedBattlepack <= 0 ? null : SettingsProvider.Instance.BattlePacksSettings[Account.Instance.Info.equippedBattlepack].Image;

		if (Account.Instance.Info.equippedBattlepack > 0 && SettingsProvider.Instance.BattlePacksSettings[Account.Instance.Info.equippedBattlepack].EffectGO)
		{
			battlePackEffectGO = Instantiate(SettingsProvider.Instance.BattlePacksSettings[Account.Instance.Info.equippedBattlepack].EffectGO);
			BattlePackEffectsHolder effectHolder = battlePackEffectGO.GetComponent<BattlePackEffectsHolder>();
			effectHolder.UpdateEffect((petBattlePack.rectTransform.rect.size), petBattlePack.rectTransform, BattlePackEffectItem.ItemInfo.PanelType.PetInfo, petBattlePack);
		}

		petName.text = pet.Name;
		petClass.text = pet.PetClass.ClassName;
        petNameGlobal.text = pet.Name;
        petClassGlobal.text = LocalizationProvider.GetString(StringKey.PET_RARITY) + pet.rarity;
        petClassImageGlobal.overrideSprite = pet.PetClass.ClassIcon;
		

		petSpecies.text = pet.Species;
		petDescription.text = pet.Description;
		
		// This overrides the State setter. The level-up button shows only when the pet is ready to
		// level up, in any mode.
		levelUpButton.gameObject.SetActive(pet.ReadyToLevelUp);
        if (pet.ReadyToLevelUp)
            levelUpButtonLabel.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_LevelUP);

        petHealth.maxValue = pet.Stats.MaxHealth;
		petHealth.value = pet.Stats.Health;
		petHealthLabel.text = String.Format("{0}/{1}", (int)pet.Stats.Health, pet.Stats.MaxHealth);
		
		// Pending points are multiplied by the class modifier before being added. For example,
		// MaxHealth 100 with 2 pending Health points and a modifier of 5 gives (int)(100 + 2 * 5)
		// = 110, shown as "110 (5)". Beasts show only the raw stats.
		if (State != PanelState.Beast)
		{
			healthValue.text = String.Format("{0} ({1})", ((int)(pet.Stats.MaxHealth + (upgrades.ContainsKey("Health") ? upgrades["Health"] : 0) * pet.PetClass.healthModifier)).ToString(), pet.PetClass.healthModifier);
			mojoValue.text = String.Format("{0} ({1})", ((int)(pet.Stats.Mojo + (upgrades.ContainsKey("Mojo") ? upgrades["Mojo"] : 0) * pet.PetClass.mojoModifier)).ToString(), pet.PetClass.mojoModifier);
			ferocityValue.text = String.Format("{0} ({1})", ((int)(pet.Stats.Ferocity + (upgrades.ContainsKey("Ferocity") ? upgrades["Ferocity"] : 0) * pet.PetClass.ferocityModifier)).ToString(), pet.PetClass.ferocityModifier);
			enduranceValue.text = String.Format("{0} ({1})", ((int)(pet.Stats.Endurance + (upgrades.ContainsKey("Endurance") ? upgrades["Endurance"] : 0) * pet.PetClass.enduranceModifier)).ToString(), pet.PetClass.enduranceModifier);
		}
		else
		{
			healthValue.text = pet.Stats.MaxHealth.ToString();
			mojoValue.text = pet.Stats.Mojo.ToString();
			ferocityValue.text = pet.Stats.Ferocity.ToString();
			enduranceValue.text = pet.Stats.Endurance.ToString();
		}

        // The points-left line is hidden once pending spends use up every skill point.
        if (pet.Stats.SkillPoints - SkillPointsUsed() > 0)
        {
            pointsValue.gameObject.SetActive(true);
            pointsValue.text = String.Format(LocalizationProvider.GetString(StringKey.PET_PROFILE_SKILL_POINTS_LEFT), (pet.Stats.SkillPoints - SkillPointsUsed()));
        }
        else
            pointsValue.gameObject.SetActive(false);

		healthSpeedupButton.SetActive(pet.Stats.Health != pet.Stats.MaxHealth);
       
		levelValue.text = String.Format("{0}", pet.Level);

		if (String.IsNullOrEmpty(pet.StateProfileStr))
		{
            petState.text = String.Empty;
		}
		else
		{
		    petState.text = String.Format(pet.StateProfileStr);
		}
        
		petStateButton.gameObject.SetActive(pet.ShowStateButton);

		// Below the maximum level, the label caps XP at the next-level amount; for example, XP 130
		// with NextLevelXP 120 shows "120/120 XP". At the maximum level, the bar is forced full
		// with a 1/1 range and the debug level-plus button is hidden.
		petXP.maxValue = pet.NextLevelXP;
		petXP.value = pet.XP;
		if (pet.Level < SettingsProvider.Instance.MaxPetsLevel)
		{
			petXPLabel.text = String.Format("{0}/{1} XP" , Mathf.Min(pet.XP, pet.NextLevelXP), pet.NextLevelXP);
			levelPlusCheatButton.gameObject.SetActive(true);
		}
		else
		{
			petXPLabel.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_MAXLEVEL);
			petXP.maxValue = 1;
			petXP.value = 1;
			levelPlusCheatButton.gameObject.SetActive(false);
		}

		// The battle button works only when the pet's state allows selection, and training is
		// always disabled here.
		selectBattleButton.interactable = pet.GetStateAvailableToSelect;
		trainButton.interactable = false;

		// Beasts get a slot for each assigned ability, while other pets get the count their level
		// allows. For example, 3 allowed slots with 5 images leaves images 3 and 4 showing Lock.
		int slotsCount = State == PanelState.Beast ? pet.AssignedAbilities.Count : SettingsProvider.Instance.AvaibleAbilitySlotsAtPetLevel(pet.Level);
        // First every slot is reset to the empty look. Shop pets also get the grayscale material.
        for (int i = 0; i < abilities.Count; i++)
        {
            abilities[i].overrideSprite = CanAddAbility;
            abilitiesLevelGO[i].gameObject.SetActive(false);
            if(State == PanelState.PetFromShop)
                abilities[i].material = ResourcesManager.GetGrayscale();
        }

        for (int i = 0; i < abilities.Count; i++)
        {
            if (i >= slotsCount)
            {
                abilities[i].overrideSprite = Lock;
                abilitiesLevelGO[i].gameObject.SetActive(false);
                continue;
            }
            // Entry i names its own slot in Value, so the image it fills can differ from i. The
            // level shown is the entry's own level when petId is empty, and otherwise the level of
            // the pet's battle ability with that MetaId.
            if (pet.AssignedAbilities.Count > i)
            {
                abilitiesLevelGO[pet.AssignedAbilities[i].Value].gameObject.SetActive(true);
                abilitiesLevelTexts[pet.AssignedAbilities[i].Value].text = string.IsNullOrEmpty(petId) ? pet.AssignedAbilities[i].Key.Level.ToString() : pet.GetBattleAbilityForPetByMetaId(pet.AssignedAbilities[i].Key.MetaId).Level.ToString();
                abilities[pet.AssignedAbilities[i].Value].overrideSprite = pet.AssignedAbilities[i].Key.Image;
            }
        }
	}

	/// <summary>
	/// The first naming is free (an empty Cash), and renaming costs ChangePetNamePrice. Too little
	/// cash opens the shop with this method as the follow-up. The confirm button shows the price
	/// when renaming and a localized label for the first naming.
	/// </summary>
	public void OnChangePetName()
	{
		Cash price = pet.NameIsAlreadySet ? SettingsProvider.Instance.ChangePetNamePrice : new Cash();
		if (price > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(price, OnChangePetName);
			return;
		}
        ScreenController.Instance.Show<ChangePetNamePanel>(false).Init(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_CHANGE_NAME_TITLE), String.Format(LocalizationProvider.GetString(pet.NameIsAlreadySet ? StringKey.PET_DETAILS_POPUP_CHANGE_NAME_CHANGE_DESCRIPTION : StringKey.PET_DETAILS_POPUP_CHANGE_NAME_SET_DESCRIPTION), price), LocalizationProvider.GetString(StringKey.CHANGE_PET_NAME_INFO), (string petName) => 
        {
            pet.SetPetName(petName, Refresh);
        },
        pet.NameIsAlreadySet ? price.ToString() : LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_CHANGE_NAME_CHANGE));
	}

	public void StartFakeBattle()
	{
		BattleController.Instance.StartFakeBattle(pet);
	}

    /// <summary>
    /// Refuses to remove the account's only pet or a pet whose state blocks removal. On
    /// confirmation, LocalInit is unsubscribed before removal so the resulting account update does
    /// not rebuild the panel for a missing pet, and CloseAll runs once Remove completes.
    /// </summary>
    public void OnRemovePet()
    {
		if (Account.Instance.Pets.Count == 1)
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_LAST_PET_TITLE), LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_LAST_PET_DESCRIPTION), false);
			return;
		}
		if (!pet.GetStateCanRemovePet)
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_BUSY_PET_TITLE), String.Format(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_BUSY_PET_DESCRIPTION), pet.State.ToString()), false);
			return;
		}
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_DISBAND_PET_TITLE), String.Format(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_DISBAND_PET_DESCRIPTION), pet.Name, pet.Level), () => 
		{
			Account.Instance.AccountUpdated -= LocalInit;
			pet.Remove(CloseAll);
		}, LocalizationProvider.GetString(StringKey.POPUP_YES), ()=>{}, LocalizationProvider.GetString(StringKey.POPUP_NO), false);
    }

    public void OnAutoBattleClick()
    {
        OnBattleClick();
    }

    /// <summary>
    /// When the subscribe-search popup takes over, this method is handed to it as the retry.
    /// closeAction is replaced so that closing later resumes the search. Auto fight needs at least
    /// autoFightPrice in cash before anything else happens.
    /// </summary>
    public void OnBattleClick()
    {
        if (Account.Instance.AbortSubscribeSearchPopup(OnBattleClick))
            return;
        
        closeAction = Account.Instance.ContinueSubscribeSearch;
        
        if(autofight.isOn && Account.Instance.Cash < SettingsProvider.Instance.FightSettings.autoFightPrice)
        {
            MainController.Instance.ShowPopupToOpenCashShop(SettingsProvider.Instance.FightSettings.autoFightPrice);
            return;
        }

        // A pet already chosen through OnBattleButtonClicked or OnSelected goes straight to
        // StartBattle. Otherwise a selection panel lists every account pet.
        object petIDData = ScreenController.Instance.GetData(DataType.BattlePetID);
        string petID = String.Empty;
        if (petIDData != null)
            petID = (string)petIDData;

        if (string.IsNullOrEmpty(petID))
        {
            PetSelectionPanel selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>();

            List<PetItemStables> petItems = new List<PetItemStables>();

            // The first builder adds one item per account pet. Only selectable pets get click
            // handlers, and a low-health pet gets the low-health look.
            selectionPanel.Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE), (grid, Close) =>
            {
                foreach (Pet sourcePet in Account.Instance.Pets.Values)
                {
                    GameObject prefab = ResourcesManager.GetUIPrefab("PetItemStables");
                    GameObject objectGO = Instantiate(prefab);
                    objectGO.transform.SetParent(grid.transform, false);
                    PetItemStables petItem = objectGO.GetComponent<PetItemStables>();

                    if (sourcePet.GetStateAvailableToSelect)
                    {
                        petItem.Init(sourcePet, sourcePet.Stats.LowHP ? PetItemStablesEnum.LowHealth : PetItemStablesEnum.Default, false);
                        petItem.ClickEmpty += Close;
                        petItem.Click += OnSelected;
                    }
                    else
                        petItem.Init(sourcePet, PetItemStablesEnum.NonAvaibleToSelect, false);

                    petItems.Add(petItem);
                }


                // Puts idle pets (state None) first and higher levels first within each group,
                // then reorders the grid siblings to match. For example, level 5 idle, level 8
                // questing and level 3 idle end up as 5, 3, 8.
                petItems.Sort(
                    (petItem1, petItem2) =>
                    {
                        if (petItem1.Pet == null)
                            return (-1);

                        if (petItem2.Pet == null)
                            return (-1);

                        if (petItem1.Pet.State == PetState.None)
                        {
                            if (petItem2.Pet.State == PetState.None)
                                return (petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));
                            
                            return (-1);
                        }
                        
                        if (petItem2.Pet.State == PetState.None)
                            return (1);

                        return (petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));
                    }
                    );

                foreach (PetItemStables item in petItems)
                    item.transform.SetAsLastSibling();
            }, 
            (filterGrid, petsGrid) =>
            { 
                GameObject imageItemPrefab = ResourcesManager.GetUIPrefab("Image");
                GameObject imageItemObject = Instantiate(imageItemPrefab);
                imageItemObject.transform.SetParent(filterGrid.transform, false);
                ImageItem resultItem = imageItemObject.GetComponent<ImageItem>();
                List<ImageItem> filters = new List<ImageItem>();
                resultItem.InitAll(string.Empty, "Any");
                resultItem.Click +=
                    selected =>
                    {
                        foreach (ImageItem filterItem in filters)
                            filterItem.Interactable = true;
                        selected.Interactable = false;
                        
                        EnviromentSoundProvider.Instance.OnFilterClick();

                        if (petsGrid.transform.childCount > 0)
                        {
                            foreach (PetItemStables petItem in petItems)
                            {
                                petItem.gameObject.SetActive(true);
                            }

                            selectionPanel.scroll.Refresh();
                        }

                        // "Any" counts grid children, so the empty message appears only when the
                        // grid has no pets at all.
                        selectionPanel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
                    };
                filters.Add(resultItem);
                resultItem.OnClick();

                foreach (PetClassModifier petClass in SettingsProvider.Instance.PetClasses.Values)
                {
                    imageItemPrefab = ResourcesManager.GetUIPrefab("Image");
                    imageItemObject = Instantiate(imageItemPrefab);
                    imageItemObject.transform.SetParent(filterGrid.transform, false);
                    resultItem = imageItemObject.GetComponent<ImageItem>();
                    resultItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
                    resultItem.Click += 
                        selected =>
                        {
                            foreach (ImageItem filterItem in filters)
                                filterItem.Interactable = true;
                            selected.Interactable = false;
                            
                            EnviromentSoundProvider.Instance.OnFilterClick();

                            if (petsGrid.transform.childCount > 0)
                            {
                                foreach (PetItemStables petItem in petItems)
                                {
                                    // Class filters compare the pet's class name with the filter's
                                    // text, and the empty message then depends on whether any item
                                    // is still active.
                                    petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                                }

                                selectionPanel.scroll.Refresh();
                            }

                            bool isPetsAvaible = false;
                            foreach (PetItemStables petItem in petItems)
                            {
                                if (petItem.gameObject.activeInHierarchy)
                                {
                                    isPetsAvaible = true;
                                    break;
                                }
                            }
                            selectionPanel.noSuchTypePetsText.gameObject.SetActive(!isPetsAvaible);
                        };
                    filters.Add(resultItem);
                }
            },
            false, closeAction);
        }
        else
        {
            StartBattle(petID);
        }
    }

	/// <summary>
	/// Remembers the chosen pet as the battle pet, so the next OnBattleClick skips the selection,
	/// then starts the fight.
	/// </summary>
	public void OnSelected(PetItemStables petItem)
	{
		ScreenController.Instance.SetData(DataType.BattlePetID, petItem.Pet.ID);
		StartBattle(petItem.Pet.ID);
	}

	#endregion UI

	#region Server calls

	/// <summary>
	/// Handles the async fight data pushed after an auto fight. It removes itself so it runs once
	/// per registration, advances the request queue if StartBeastsFight is on top, parses the
	/// message and shows the result.
	/// </summary>
	private void FightInterapted(string message)
	{
		topCover.SetActive(false);
		ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, FightInterapted);
		ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.StartBeastsFight);
		TurnFightData data = TurnFightResponce.GetData(message);
		ShowPetPanel(data);
	}

	/// <summary>
	/// Closes every screen and opens a fresh panel in after-fight mode. Arena logs map to Standart,
	/// beast logs to Beast, and every other log type to Raid. The end popup shows on top.
	/// </summary>
	private void ShowPetPanel(TurnFightData data)
	{
		ScreenController.Instance.CloseAll();

        BattleType type = data.logType == FightLogType.Arena ? BattleType.Standart : data.logType == FightLogType.Beasts ? BattleType.Beast : BattleType.Raid;
		ScreenController.Instance.Show<PetDetailsPanel>().InitAfterFight(data.player.pet.ID, type);
		ScreenController.Instance.Show<AutoBattleEndPopup>(false).Init(data);

        Account.Instance.ContinueSubscribeSearch();
    }

	/// <summary>
	/// Runs the checks in order: the pet must exist, a beast fight must be left, then health is
	/// checked, and only then is the fight started. Each popup path calls StartBattle again, so the
	/// checks repeat after the player acts.
	/// </summary>
	private void StartBattle(string petID, bool skipHealthSpeedUp = false)
	{
		if (Account.Instance.Pets.ContainsKey(petID))
		{

			if (Account.Instance.Info.BeastFightsLeft < 1)
			{
				ScreenController.Instance.GetPanel<HUDPanel>().ShowBackground = false;
				// The restore price is MaxBeastFights multiplied by the restore coefficient, in
				// the second Cash component. For example, 10 fights with a coefficient of 2 gives
				// 20. After the restore, the panel only refreshes and reports each spent currency,
				// and the player starts the fight again.
				Cash price = new Cash(0, Account.Instance.Info.MaxBeastFights * SettingsProvider.Instance.FightSettings.fightRestoreCoefficient, 0);
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_POPUP_HEADER), LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_POPUP_DESCRIPTION, Account.Instance.Info.JustTimeToNextAvaibleBeastFight), () =>
				{
					if (price > Account.Instance.Cash)
					{
						MainController.Instance.ShowPopupToOpenCashShop(price, () => StartBattle(petID, skipHealthSpeedUp));
						return;
					}
					UserManagement.RestoreBeastFights(() =>
					{
						if (price.Gold > 0)
						{
							MyGAWrapper.NewDesignEvent("GOLD_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level, price.Gold);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", price.Gold, "restore beast fights", String.Empty);
						}
						if (price.Diamonds > 0)
						{
							MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level, price.Diamonds);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", price.Diamonds, "restore beast fights", String.Empty);
						}
						if (price.PED > 0)
						{
							MyGAWrapper.NewDesignEvent("PEDS_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level, price.PED);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", price.PED, "restore beast fights", String.Empty);
						}
                        Refresh();
					}, MainController.Instance.RequestErrorHappened);
				}, price.ToString(), () => { }, LocalizationProvider.GetString(StringKey.CLOSE), false);

				return;
			}

			// A pet below full health triggers a choice. Restoring speeds health up and retries.
			// Fighting anyway retries with skipHealthSpeedUp true, unless health is below 30
			// percent, which blocks the fight.
			if (!skipHealthSpeedUp && Account.Instance.Pets[petID].Stats.Health < Account.Instance.Pets[petID].Stats.MaxHealth)
			{
				ScreenController.Instance.GetPanel<HUDPanel>().ShowBackground = false;
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE), LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION), () =>
				{
					Account.Instance.Pets[petID].SpeedUpHealth(() => StartBattle(petID), null);
				}, LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_RESTORE), () =>
				{
					if (Account.Instance.Pets[petID].Stats.HealthLow30percent)
					{
						MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_TITLE), LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_DESCRIPTION_BLOCKED), false);
						return;
					}
					StartBattle(petID, true);
				}, LocalizationProvider.GetString(StringKey.POPUP_NOT_MAX_HEALTH_BUTTON_FIGHT), false);
				return;
			}


			// The handler is registered before the request so the async result cannot be missed.
			// The chapter and beast numbers are stored on BattleController, and a failed request
			// clears the overlay and re-enables the button.
			if (autofight.isOn)
			{
				StartBattleButton.interactable = false;
				ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, FightInterapted);

                BattleController.Instance.LastBeastChapterNumber = chapterNumber;
                BattleController.Instance.LastBeastNumber = beastNumber;

                topCover.SetActive(true);
                BattleManagement.StartAutoBeastsFight(petID, chapterNumber, beastNumber, () => Debug.Log("StartAutoBeastsFight started"), 
                ErrorResponce =>
                {
                    topCover.SetActive(false);
                    StartBattleButton.interactable = true;
                    MainController.Instance.RequestErrorHappened(ErrorResponce);
                });
            }
            else
            {
                // A regular fight blocks the button and shows the overlay at once, while the
                // request itself waits in StartBeastFight.
                StartBattleButton.interactable = false;

                MyGAWrapper.NewDesignEvent("Beasts start:" + Account.Instance.Level);
                topCover.SetActive(true);
                StartCoroutine(StartBeastFight(petID));
            }
		}
		else
		{
			Debug.LogError("Can't find the pet with ID - " + petID);
		}
	}

    /// <summary>
    /// Waits delay seconds (2 by default) before asking the server. A fight ID hands control to
    /// BattleController, and an error undoes the overlay and re-enables the button.
    /// </summary>
    private IEnumerator StartBeastFight(string petID, float delay = 2f)
    {
        yield return new WaitForSeconds(delay);

        BattleManagement.StartBeastsFight(petID, chapterNumber, beastNumber, fightId =>
        {
            BattleController.Instance.StartBattle(fightId, chapterNumber, beastNumber);
        },
        ErrorResponce =>
        {
            topCover.SetActive(false);
            StartBattleButton.interactable = true;
            MainController.Instance.RequestErrorHappened(ErrorResponce);
        });
    }

	#endregion Server calls

	/// <summary>
	/// A favourite cannot be unmarked here: switching the toggle off is reverted and returns early.
	/// For example, a favourite pet toggled off ends up on again with IsFavourite unchanged. The
	/// pet is written only when its flag differs from the toggle.
	/// </summary>
	public void OnSetFavourite()
	{
        if(!favouritePet.isOn && pet.IsFavourite)
        {
            favouritePet.isOn = true;
            return;
        }

        if (pet.IsFavourite != favouritePet.isOn)
            pet.IsFavourite = favouritePet.isOn;
	}

	/// <summary>
	/// Buying is handled by the PetShopPanel instance, which receives this pet.
	/// </summary>
	public void OnBuyClick()
	{
		ScreenController.Instance.GetPanel<PetShopPanel>().BuyPet(pet, true);
	}

	public void OnInfoButton()
	{
		statsInfoPanel.SetActive(!statsInfoPanel.activeInHierarchy);
	}

	/// <summary>
	/// Switching auto fight on asks for confirmation with the price: confirming saves the beast,
	/// and cancelling sets the toggle back off. Setting isOn fires onValueChanged again, so that
	/// second call takes the off branch and removes the beast. Switching off removes it directly.
	/// </summary>
	public void AutoBattleStatusChanged()
	{
		if (autofight.isOn)
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.AUTO_FIGHT_CONFIRM_TITLE),
				String.Format( LocalizationProvider.GetString(StringKey.AUTO_FIGHT_CONFIRM_DESCRIPTION), SettingsProvider.Instance.FightSettings.autoFightPrice.ToStringFull()),
				() => Account.Instance.AddAutoFightBeast(chapterNumber, beastNumber),
				() => { autofight.isOn = false; });
		}
		if (!autofight.isOn)
		{
			Account.Instance.RemoveAutoFightBeast(chapterNumber, beastNumber);
		}
	}

    /// <summary>
    /// back true closes only this panel. Otherwise closeAction runs first and then every screen is
    /// closed.
    /// </summary>
    public void CustomClose(bool back)
    {
        if (back)
            Close();
        else
        {
            if(closeAction != null)
                closeAction();
            CloseAll();
        }
           
    }

    /// <summary>
    /// Sets every static label from the current language. The mojo description is formatted with
    /// the pet's ManaRegenrationValue, or with an empty string when no pet resolves.
    /// </summary>
    public override void OnLocalizationUpdated()
	{
		caption.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_PANEL_TITLE);
		healthText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_HEALTH);
		mojoText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_MOJO);
		ferocityText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_FEROCITY);
		enduranceText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_ENDURANCE);
		skillsDescription.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_SKILLS_DESCRIPTION);

		infoTabText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_TAB_TITLE_INFO);
		statsTabText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_TAB_TITLE_STATS);
		skillsTabText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_TAB_TITLE_SKILLS);

		battleButtonText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_BATTLE_BUTTON_TEXT);
        battleButtonText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_BATTLE_BUTTON_TEXT);
		trainButtonText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_TRAIN_BUTTON_TEXT);

		petSpeciesText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_SPECIES);
		petClassText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_CLASS);
		petNameText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_NAME);
		petStateText.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_STATE);
		levelLabel.text = LocalizationProvider.GetString(StringKey.PET_PROFILE_LEVEL);

		saveChangesButtonTitle.text = LocalizationProvider.GetString(StringKey.SAVE_CHANGES_BUTTON_TITLE);

		statsInfoHealthTitle.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_HEALTH_TITLE);
		statsInfoHealthDescription.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_HEALTH_DESCRIPTION);
		statsInfoMojoTitle.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_MOJO_TITLE);
		statsInfoMojoDescription.text = String.Format(LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_MOJO_DESCRIPTION), pet != null ? pet.Stats.ManaRegenrationValue.ToString() : String.Empty);
		statsInfoFerocityTitle.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_FEROCITY_TITLE);
		statsInfoFerocityDescription.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_FEROCITY_DESCRIPTION);
		statsInfoEnduranceTitle.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_ENDURANCE_TITLE);
		statsInfoEnduranceDescription.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_STATS_ENDURANCE_DESCRIPTION);
		limitedEditionText.text = LocalizationProvider.GetString(StringKey.LIMITED_EDITION);

    }

    #endregion Base
}
