/*
 * Holds one spot's building state on the client: the building on the spot, its stored level, when
 * its current construction ends, and the price of its next level. Gold-mine figures are set
 * separately through SetGoldMineDate. The constructors read the price and max level from
 * SettingsProvider by building id. Build, upgrade, speed-up and cancel requests go to
 * City.Instance. The speed-up and cancel popups subscribe to City's BuildingConstructionFinished
 * while they are shown, and Dispose removes that subscription.
 */
using System;
using UnityEngine;

public class Building : IDisposable, IUIUpdatable
{
	public int id; //id building client
	public int spotId; //id spot in scene
	private int level;
	private Cash updatePrice;
	private int maxLevel;
	private long timeStarted;
	private int maxCapacity;
	private int goldPerHour;
	/// <summary>
	/// End time of the running construction or upgrade; DateTime.MinValue means nothing is running,
	/// which makes IsCompleted true.
	/// </summary>
	public DateTime comletedAt = DateTime.MinValue;
	/// <summary>
	/// The last confirm popup opened by SpeedUp or CancelBuild; OnBuildingConstructionFinished
	/// closes it.
	/// </summary>
	private BasePanel popup;

	/// <summary>
	/// Empty-spot form: id 0 makes isSpot true, the price is an empty Cash and maxLevel is 1.
	/// </summary>
	public Building (int spotId)
	{
		//для spot level should be 0
		this.spotId = spotId;
		this.id = 0;
		level = 0;
		comletedAt = DateTime.MinValue;
		updatePrice = new Cash();
		maxLevel = 1;
	}

	/// <summary>
	/// Loads a building from a stored long time. The price is the one for level+1: level 3 reads
	/// buildingPrice[4]. If there is no such entry, for example at the last level, the empty Cash
	/// is kept. An unknown id leaves maxLevel at 0.
	/// </summary>
	public Building (int spotId, int id, int level, long completedAt)
	{
		this.spotId = spotId;
		this.id = id;
		this.level = level;
		comletedAt = TimeUtil.LongToTime(completedAt);
		updatePrice = new Cash();
		if (SettingsProvider.Instance.BuildingsSettings.ContainsKey(id)) {
			updatePrice = SettingsProvider.Instance.BuildingsSettings [id].buildingPrice.ContainsKey (level + 1) ? SettingsProvider.Instance.BuildingsSettings [id].buildingPrice [level + 1] : updatePrice;
			maxLevel = SettingsProvider.Instance.BuildingsSettings[id].maxLevel;
		}
	}

	/// <summary>
	/// Same as the long-time form, but takes the completion time as a DateTime directly.
	/// </summary>
	public Building (int spotId, int id, int level, DateTime completedAt)
	{
		this.spotId = spotId;
		this.id = id;
		this.level = level;
		this.comletedAt = completedAt;
		
		updatePrice = new Cash();
		if (SettingsProvider.Instance.BuildingsSettings.ContainsKey(id)) {
			updatePrice = SettingsProvider.Instance.BuildingsSettings[id].buildingPrice.ContainsKey (level + 1) ? SettingsProvider.Instance.BuildingsSettings [id].buildingPrice [level + 1] : updatePrice;
			maxLevel = SettingsProvider.Instance.BuildingsSettings[id].maxLevel;
		}
	}

	/// <summary>
	/// A fresh building starts at level 1 with that level's price and no running timer.
	/// </summary>
	public Building (int spotId, BuildingSettings settings)
	{
		this.spotId = spotId;
		this.id = settings.id;
		level = 1;
		comletedAt = DateTime.MinValue;
		updatePrice = settings.buildingPrice[level];
		maxLevel = settings.maxLevel;
	}

	/// <summary>
	/// Recomputed on every call, so the shown speed-up price falls as the remaining time shrinks.
	/// </summary>
	public string GetUpdatableString()
	{
		return SpeedUpPrice.ToString ();
	}

	public string Name{
		get{ 
			// The localization key is the enum name with the building id appended; the other text
			// properties below use the same scheme.
			return LocalizationProvider.GetString(StringKey.BUILDING_NAME_.ToString () + id);;
		}
	}
	
	public string Description{
		get{ 
			return LocalizationProvider.GetString(StringKey.BUILDING_DESCRIPTION_.ToString () + id);
		}
	}

	public string InfoParameter1{
		get{ 
			return LocalizationProvider.GetString(StringKey.BUILDING_PARAMETER_1_.ToString () + id);
		}
	}

	public string InfoParameter2{
		get{ 
			return LocalizationProvider.GetString(StringKey.BUILDING_PARAMETER_2_.ToString () + id);
		}
	}

	public string InfoParameter3{
		get{ 
			return LocalizationProvider.GetString(StringKey.BUILDING_PARAMETER_3_.ToString () + id);
		}
	}

	/// <summary>
	/// The level field holds the level being built toward. While upgrading from 3 to 4 it stores 4,
	/// and Level reports 3 until comletedAt passes. A new building under construction reports 0.
	/// </summary>
	public int Level{
		get{
			if (IsCompleted)
				return level;
			else 
				return level - 1;
		}
	}

	public bool ReachedMaxLevel{
		// Uses the stored target level, so a building still upgrading to its last level already
		// counts as maxed.
		get{ return level >= maxLevel; }
	}

	public bool isSpot{
		get{ return id == 0;}
	}

	public bool IsCompleted {
		// True for DateTime.MinValue, so buildings with no timer count as completed.
		get{ return comletedAt < TimeUtil.Now;}
	}

	public GameObject Building3D{
		// Every id of 20 or above uses the prefab of id 20. The prefab is picked by stored level,
		// which includes an upgrade still in progress.
		get{ return ResourcesManager.GetBuildingPrefab (id >= 20 ? 20 : id, level); }
	}

	public DateTime TimeStarted{
		get{ return TimeUtil.LongToTime(timeStarted); }
	}

	public int Capacity{
		get{ return maxCapacity; }
	}

	public int GoldPerHour{
		get{ return goldPerHour; }
	}

	public long TimeToCompleteLong{
		// Whole seconds remaining; the value turns negative once the end time has passed.
		get{ return (long)(comletedAt - TimeUtil.Now).TotalSeconds; }
	}

	public string TimeToComplete{
		get{ return TimeUtil.StringTimeFromTimeSpanShort(comletedAt - TimeUtil.Now); }
	}

	public void SetGoldMineDate(long timeStarted, int maxCapacity, int goldPerHour)
	{
		// The only place these gold-mine fields are written; timeStarted stays a raw long until
		// TimeStarted converts it.
		this.timeStarted = timeStarted;
		this.maxCapacity = maxCapacity;
		this.goldPerHour = goldPerHour;
	}

	public Cash UpdatePrice{ get{ return updatePrice; } }

	public Cash SpeedUpPrice{
		// Converts the remaining seconds to a price with the Building coefficients, so a finished
		// timer gives a zero or negative input.
		get { return TimeUtil.TimeToCash (((comletedAt - TimeUtil.Now)).TotalSeconds, TimeToCashCoefs.Building); }
	}

	public void Build(int spotId)
	{
		Upgrade (spotId);
	}

	public bool Upgrade(int spotId)
	{
		// Asks for the stored level + 1, so a level-0 spot requests level 1. A false result means
		// City refused the request for lack of cash or builder slots. A true result only means the
		// request was sent.
		return City.Instance.BuildBuilding(id, spotId, level + 1);
	}

	/// <summary>
	/// The handler closes the popup if this building finishes while the dialog is open.
	/// </summary>
	public void SpeedUp()
	{
		// Removing the handler before adding it keeps one subscription even if SpeedUp is called
		// repeatedly.
		City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
		City.Instance.BuildingConstructionFinished += OnBuildingConstructionFinished;
		string msg = string.Empty;
		// A reported level of 0 means a first construction rather than an upgrade, which selects
		// the description text.
		if (Level == 0)
		{
			msg = LocalizationProvider.GetString(StringKey.BUILDING_POPUP_SPEED_UP_CONSTRUCTION_DESCRIPTION);
		}
		else
		{
			msg = LocalizationProvider.GetString(StringKey.BUILDING_POPUP_SPEED_UP_UPGRADE_DESCRIPTION);
		}
		// The text is formatted with the price at the moment the popup opens. On confirm, the
		// current remaining seconds and the stored level are passed to City.SpeedUp.
		popup = MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.BUILDING_POPUP_SPEED_UP_TITLE), string.Format(msg, SpeedUpPrice), 
		                                         () => {
													// During the offline tutorial the server call is
													// skipped and the popup is left for its own close
													// handling.
													if (TutorialManager.Instance.TutorialOfflineInProcess())
													{
														Debug.LogError("speedup building call to server in tutorial, blocked");
														City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
														return;
													}
													ScreenController.Instance.CloseTop();
													City.Instance.SpeedUp(id, TimeToCompleteLong, level);
													City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;}, 
		                                         SpeedUpPrice.ToString(), null, string.Empty);
	}

	private void OnBuildingConstructionFinished(BaseBuilding building)
	{
		// Ignores null, which ResetProgress sends, and buildings with other ids. It unsubscribes
		// only when a popup exists.
		if (building != null && (int)building.BuildingId == id)
		{
			if (popup != null)
			{
				popup.Close();
				City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
			}
		}
	}

	public void CancelBuild(Callbacks.EmptyCallback canceled)
	{
		// Both the Yes and No callbacks remove this handler again.
		City.Instance.BuildingConstructionFinished += OnBuildingConstructionFinished;
		popup = MainController.Instance.ShowConfirmPopup(Level == 0 ? 
		                                 LocalizationProvider.GetString(StringKey.BUILDING_POPUP_ABORT_CONSTRUCTION_TITLE) : 
		                                 LocalizationProvider.GetString(StringKey.BUILDING_POPUP_ABORT_UPGRADE_TITLE), 
		                                         LocalizationProvider.GetString(StringKey.BUILDING_POPUP_ABORT_DESCRIPTION), 
		                                         () => {
													// Confirm sends the cancel request first, then runs
													// the caller's callback and closes the top screen.
													City.Instance.CanselBuild(id); 
													City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
												if (canceled != null)
													canceled.Invoke();
													ScreenController.Instance.CloseTop();
													}, 
		                                         LocalizationProvider.GetString(StringKey.POPUP_YES), 
		                                         () => {City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;},
		                                         LocalizationProvider.GetString(StringKey.POPUP_NO));
	}

    /// <summary>
    /// The owner calls this when it drops the building, so City no longer holds a reference through
    /// the event.
    /// </summary>
    public void Dispose()
    {
        City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
    }
}
