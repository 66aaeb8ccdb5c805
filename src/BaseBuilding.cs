/*
 * Ties one city building's data object to its scene object: it switches the visuals between a
 * finished look and a construction look, tracks the construction countdown, and opens the panels
 * for building, upgrading, speeding up, moving and info when the building is tapped. The State
 * setter is the hub of this: UpdateView picks the state from Building.IsCompleted, and FixedUpdate
 * polls the countdown while constructing. Once construction completes, FixedUpdate calls
 * UpdateView, replays the show animation and reports to City. Building, spotHolder, spot and the
 * text fields are public and set from outside, and the State setter needs them before it runs.
 * Selection changes are broadcast through a static event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BaseBuilding : MonoBehaviour, ITouchable {
    
    private const int MOVE_SPEED = 5;
    private const int TIME_TO_DESTROY_OR_MOVE = 2;
    private const int ID_BUILDING_IN_PROCESS = 0;

    public float MAX_POS_Y;
    public float MIN_POS_Y = -3.0f;
    /// <summary>
    /// Raised on every IsSelected assignment with the new value and the building; it is static, so
    /// one subscription hears every building.
    /// </summary>
    public static event Action<bool, BaseBuilding> setSelectedBuildingEvent;
    
    [SerializeField]
    private GameObject mesh;

    [HideInInspector]
    public TextMeshProUGUI titleText;

    [HideInInspector]
    public TextMeshProUGUI levelText;

    [HideInInspector]
    public TextMeshProUGUI timeText;
    
    [HideInInspector]
    public GameObject spot;

    [HideInInspector]
	public Spot 	   spotHolder;
	
	/// <summary>
	/// Local position that SelfShow snaps the building back to before it animates up.
	/// </summary>
	private Vector3 START_POST_TO_SHOW = new Vector3(0.0f, 0.0f, 0.0f);

    /// <summary>
    /// Action sets for the HUD; Start fills each with defaults only while it is still null, so
    /// other code or a subclass can supply its own list first.
    /// </summary>
    public List<ClickButton> BuildButtons;
    public List<ClickButton> UpgradeButtons;
    public List<ClickButton> SpeedUpButtons;
    public List<ClickButton> CancelMoveButtons;

    private Transform _tr;
    private BuildingAnimator _buildingAnimator;
    private Building _building;
    /// <summary>
    /// Backing field for State; writing it directly skips all the visual switching done by the
    /// State setter.
    /// </summary>
    public BuildingState _state;
    private bool isSelected;
    /// <summary>
    /// Panel opened by OnPress; while it is non-null the panel is open, and the next tap acts on it
    /// instead of opening another.
    /// </summary>
    private BuildingPanel panel;

    /// <summary>
    /// Looked up on first use and cached; if the object has no BuildingAnimator it stays null, so
    /// the lookup repeats on every access.
    /// </summary>
    private BuildingAnimator BuildingAnimator {
        get {
            if (_buildingAnimator == null) {
                _buildingAnimator = GetComponent<BuildingAnimator>();
            }
            return _buildingAnimator;
        }
    }

    public Building Building {
        get {
            return _building;
        }
        set {
            _building = value;
        }
    }

    public Sprite Image2D { get { return ResourcesManager.GetBuilding2DSprite(GetIdentifier ().ToString ()); } }



    public int SpotId {get; set;}
    /// <summary>
    /// Casts the numeric Building.id to the BuildingId enum; unlike GetIdentifier this is not
    /// virtual.
    /// </summary>
    public BuildingId BuildingId { get { return (BuildingId) Building.id; } }
	
	public virtual TouchType TouchType { get { return TouchType.Building; } }

    public int Level {
        get {
            return Building.Level;
        }
    }

    protected BuildingState State {
		get {
			return _state;
		} 
		set {
			_state = value;
			// Default state for a non-spot building hides the spot marker, shows the mesh, hides
			// the title and progress slider, stops the construction effect and plays the rise
			// animation through SelfShow.
			if (_state == BuildingState.Default) {
				if (timeText != null)
					timeText.gameObject.SetActive (false);
				if (!Building.isSpot)
				{
					spot.SetActive (false);
					if (mesh != null)
						mesh.SetActive (true);
					// remove the title string
					spotHolder.titleGO.SetActive (false);
					spotHolder.buildingSlider.gameObject.SetActive (false);
					spotHolder.StopConstructionEffect ();

					SelfShow ();
				}
			} else {
				// Any other state shows the countdown and the progress slider, and a non-spot
				// building hides its mesh while it is under construction.
				if (timeText != null)
					timeText.gameObject.SetActive (true);
				
				if(!Building.isSpot)
				{
					spot.SetActive (false);
					if (mesh != null)
						mesh.SetActive (false);
				}
				
				spotHolder.buildingSlider.gameObject.SetActive (true);
				// The slider range is the build time of the next level, so buildingTime needs an
				// entry at Level + 1; the value is the elapsed time, e.g. a 60-unit build with 45
				// left shows 15 of 60.
				spotHolder.buildingSlider.maxValue = SettingsProvider.Instance.BuildingsSettings [Building.id].buildingTime [Building.Level + 1];
				spotHolder.buildingSlider.value = SettingsProvider.Instance.BuildingsSettings [Building.id].buildingTime [Building.Level + 1] - Building.TimeToCompleteLong;
				spotHolder.StartConstructionEffect ();
			}
		}
	}

    public bool IsSelected {
        get {
            return isSelected;
        }
        set {
            isSelected = value;
            // The event fires before the animator check, so listeners hear the change even when
            // the animator is missing and the setter returns early.
            if (setSelectedBuildingEvent != null) {
                setSelectedBuildingEvent(value, this);
            }
            if (BuildingAnimator == null) {
                Logger.Log(LogMode.Warning, LoggerLogType.Building, new object[] { "need building animator" });
                return;
            }
            if (value) {
                BuildingAnimator.SelectCurrentBuilding();
            } else {
                BuildingAnimator.DeselectCurrentBuilding();
            }
        }
    }

    public bool ShowLevelLabel {
        get {
            // Identifiers 0 and 3 never get a level label; GetIdentifier is virtual, so a subclass
            // decides which identifier it reports.
            return GetIdentifier() != 0 && GetIdentifier() != 3;
        }
    }

    public bool HideSliderOnDeselect {
        get {
            return GetIdentifier() != 0 && State != BuildingState.Default;
    }
    }

    public virtual int GetIdentifier() {
        return Building.id;
    }

    public virtual  void Awake() {
        _tr = transform;
    }

    private void OnEnable() {
        // Re-enabling an object that is mid-construction restarts the construction effect, which
        // the State setter started only once.
        if (State == BuildingState.Building) {
			spotHolder.StartConstructionEffect ();
        }
    }

    public virtual void Init() {
       
    }

    protected virtual void Start() {
        LocalizationProvider.SettingsUpdated += UpdateTitle;

        if (BuildButtons == null) {
            BuildButtons = new List<ClickButton>();
            BuildButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo));
            BuildButtons.Add(new ClickButton("Buttons/HUD_IconBuild", OpenMenu));
        }
        if (UpgradeButtons == null) {
            UpgradeButtons = new List<ClickButton>();
            UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo));
            UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconUpgrade", Upgrade));
            // The move entry passes false for closeAfterClick, so clicking it leaves the menu
            // open.
            UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, false));
            UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconStables", OpenMenu));
        }
        if (SpeedUpButtons == null) {
            SpeedUpButtons = new List<ClickButton>();
            SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo));
            SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconAbort", CancelBuildUpgrade));
            SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconBoostUpgrade", SpeedUp));
            SpeedUpButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, false));
        }
        if (CancelMoveButtons == null) {
            CancelMoveButtons = new List<ClickButton>();
            CancelMoveButtons.Add(new ClickButton("Buttons/HUD_IconAbort", CancelMove));
        }
    }

    /// <summary>
    /// Acts on release only. A tap while this building's panel is open either swaps that panel for
    /// the menu (finished building) or speeds up construction; otherwise all screens close and a
    /// new BuildingPanel opens.
    /// </summary>
    public virtual void OnPress(bool isDown) {
        if (!isDown) {
            if (panel != null) {
                if (Building.IsCompleted) {
                    panel.Close();
                    OpenMenu();
                } else {
                    SpeedUp();
                }
                return; 
            }
			ScreenController.Instance.CloseAll();
			panel = ScreenController.Instance.Show<BuildingPanel>(true);
            if (State == BuildingState.Default) {
                // A finished level-0 building gets BuildAndUpgrade mode and higher levels get
                // Upgrade mode; the last argument turns false once the maximum level is reached.
                panel.Init(Level > 0 ? BuildingPanelMode.Upgrade : BuildingPanelMode.BuildAndUpgrade, this, !Building.ReachedMaxLevel);
				PlaySound ();
            } else {
                panel.Init(BuildingPanelMode.SpeedUp, this, true);
				PlaySound ();
            }
			spotHolder.OnSelected ();
			// The close actions deselect the spot and clear the panel reference, so the next tap
			// opens a fresh panel instead of acting on a closed one.
			panel.AddCloseActions (spotHolder.OnDeselect);
			panel.AddCloseActions (() => panel = null);
        }
    }

    public virtual void Build() {
        Building.Build(SpotId);
    }

    /// <summary>
    /// Only opens the confirmation panel; StartUpgrade is the call that asks Building to upgrade on
    /// this spot and returns its result.
    /// </summary>
    public virtual void Upgrade() {
        BuildingUpgradePanel panel = ScreenController.Instance.Show<BuildingUpgradePanel>(true);
        panel.Init(this);
    }

    public virtual bool StartUpgrade() {
       return Building.Upgrade(SpotId);
    }

    public virtual void SpeedUp() {
        Building.SpeedUp();
    }

    /// <summary>
    /// Same as ShowInfo, but it hands back the panel so the caller can work with it further.
    /// </summary>
    public virtual BuildingInfoPanel ShowInfoReturnPanel() {
        BuildingInfoPanel result = ScreenController.Instance.Show<BuildingInfoPanel>(true);
        result.Init(this);
        return result;
    }

    public virtual void ShowInfo() {
        BuildingInfoPanel panel = ScreenController.Instance.Show<BuildingInfoPanel>(true);
        panel.Init(this);
    }

    public void CancelMove() {
        City.Instance.MovableBuildingId = -1;
    }

    /// <summary>
    /// Marks this building as the one City may move, then shows the panel in CancelMove mode;
    /// closing the panel clears the mark.
    /// </summary>
    public void Move() {
        City.Instance.MovableBuildingId = Building.id;
        BuildingPanel panel = ScreenController.Instance.Show<BuildingPanel>(true);
        panel.Init(BuildingPanelMode.CancelMove, this, !Building.ReachedMaxLevel);
        panel.AddCloseActions(() => StartCoroutine(DisableMovingBuilding()));
    }


    /// <summary>
    /// Waits one frame before clearing the movable id, so the reset happens after the frame in
    /// which the panel closed.
    /// </summary>
    private IEnumerator DisableMovingBuilding() {
        yield return null;
        City.Instance.MovableBuildingId = -1;
    }

    public void HideHUD() {
        if (titleText != null) titleText.enabled = false;
    }

    public virtual void OpenMenu() {
       
    }

    public virtual void PlaySound() { }
    public virtual void PlayCounstuctionSound() {
		EnviromentSoundProvider.Instance.OnBuildingConstructinoStarted();
    }

    public virtual List<AchievementComponent> UnlockedAfterUpgrade() {
        return null;
    }

    public virtual void CancelBuildUpgrade() {
        Building.CancelBuild(() => {
            // Cancelling the first build (level below 1) also clears the spot.
            if (Level < 1) {
                spotHolder.Clear ();
            }
        });
    }

    public virtual void UpdateView() {
        State = Building.IsCompleted ? BuildingState.Default : BuildingState.Building;
        UpdateTitle();
    }

    /// <summary>
    /// Removing and then re-adding keeps exactly one UpdateTitle subscription, because removing a
    /// handler that is not subscribed does nothing in C#.
    /// </summary>
    public void Reassign() {
        LocalizationProvider.SettingsUpdated -= UpdateTitle;
        LocalizationProvider.SettingsUpdated += UpdateTitle;
    }

    public virtual List<BuildingLevelData> GetInfo() {
        return new List<BuildingLevelData>();
    }

    public virtual List<BuildingLevelData> GetUpdateInfo() {
        return new List<BuildingLevelData>();
    }

    /// <summary>
    /// The position reset happens even for unfinished buildings; only completed ones go on to play
    /// RepositionUp.
    /// </summary>
    public virtual void SelfShow() {
		_tr.localPosition = START_POST_TO_SHOW;

        if (!Building.IsCompleted) {
            return;
        }

		if (BuildingAnimator)
		{
			BuildingAnimator.PlayAnimation(BuildingAnimator.AnimationType.RepositionUp);
		}
	}

    /// <summary>
    /// Without a BuildingAnimator nothing moves; with one, the object is parked at MIN_POS_Y only
    /// after the down animation finishes.
    /// </summary>
    public virtual void SelfHide() {
		if (BuildingAnimator)
		{
			BuildingAnimator.PlayAnimation(BuildingAnimator.AnimationType.RepositionDown, () => {
				_tr.localPosition = new Vector3(0.0f, MIN_POS_Y, 0.0f);
				}
				);
		}
	}

    /// <summary>
    /// With an animator, destruction waits for the down animation; without one, it happens at once.
    /// </summary>
    public virtual void SelfDestroy () {
		if (BuildingAnimator)
		{
			BuildingAnimator.PlayAnimation(BuildingAnimator.AnimationType.RepositionDown, () => Destroy(gameObject));
		}
		else
		{
			Destroy(gameObject);
		}
    }

    /// <summary>
    /// Polls each physics step while constructing, and the slider is refreshed only when timeText
    /// exists. When Building reports completion, UpdateView switches State to Default, which stops
    /// this branch on later steps, so City is notified once.
    /// </summary>
    public virtual void FixedUpdate() {
        if (State == BuildingState.Building) {
            if (!Building.IsCompleted) {
                if (timeText != null) {
                    timeText.text = Building.TimeToComplete.ToString();
					spotHolder.buildingSlider.value = SettingsProvider.Instance.BuildingsSettings[Building.id].buildingTime[Building.Level + 1] - Building.TimeToCompleteLong;
                }
            } else {
                UpdateView();
                SelfShow();
                City.Instance.BuildingConstructed(this);
            }
        }
    }

    protected virtual void UpdateTitle() {
        if (titleText != null) {
            titleText.text = Building.Name;
        }
        if (levelText != null) {
            // Example: a level 3 building shows the localized level label followed by 3.
            levelText.text = LocalizationProvider.GetString(StringKey.PET_DETAILS_levelLabel) + Building.Level;
        }
    }

    /// <summary>
    /// Unsubscribing here keeps the static localization event from calling UpdateTitle on a
    /// destroyed building.
    /// </summary>
    protected void OnDestroy() {
        LocalizationProvider.SettingsUpdated -= UpdateTitle;
    }
}
