/*
 * Keeps the player's city as a scene singleton. BaseBuildings maps building id to Building, and
 * Spots maps spot id to the Spot components found under SpotsHolder. ApplyBuildings stores
 * incoming buildings and places each one on its spot. Build, speed-up, cancel and move requests
 * check cash and builder slots, call CityBuilderManagement, and report outcomes through the Action
 * events. The class also answers lookups in SettingsProvider tables keyed by building levels, and
 * hides Enviroment while a full-screen panel is open.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class City : MonoBehaviour, IDisposable
{
	/// <summary>
	/// Hidden while a non-popup panel is open and shown again when panels close.
	/// </summary>
	public GameObject Enviroment;

	public Dictionary<int, Building> BaseBuildings;
	public Dictionary<int, Spot> Spots;
	[SerializeField]
	private GameObject SpotsHolder;

	/// <summary>
	/// Assigned in Awake, so Instance is null until this object has woken.
	/// </summary>
	static City instance;
	public static City Instance { get { return instance; } }

	/// <summary>
	/// -1 means no building is selected for moving; MoveBuilding resets it to -1.
	/// </summary>
	public int MovableBuildingId{ get; set;}
	
	public System.Action CityLoaded;
	/// <summary>
	/// Receives the finished scene building, or null when ResetProgress runs.
	/// </summary>
	public System.Action<BaseBuilding> BuildingConstructionFinished;
	public System.Action BuildingCanceled;
	public System.Action BuildingSpeedUpped;
	public System.Action CityLoadedAfterFight;
	public System.Action<BaseBuilding> LibraryIsSpeedUpped;


	void Awake()
	{
		instance = this;
		MovableBuildingId = -1;
		BaseBuildings = new Dictionary<int, Building>();
		Spots = new Dictionary<int, Spot>();

		foreach (Spot spot in SpotsHolder.transform.GetComponentsInChildren<Spot>())
		{
			// Dictionary.Add throws if two child spots share a spotId.
			Spots.Add(spot.spotId, spot);
		}

		// Each login triggers LoadBuildings.
		Account.Instance.AccountLogedIn += LoadBuildings;
	}

	protected void Start()
	{
		ScreenController.Instance.PanelAdded += OnPanelAdded;
		ScreenController.Instance.PanelClosed += OnPanelClosed;
	}

	#region IDisposable implementation

	/// <summary>
	/// Unity does not call Dispose, so the owner must call it to drop these subscriptions.
	/// </summary>
	public void Dispose ()
	{
		Account.Instance.AccountLogedIn -= LoadBuildings;
		ScreenController.Instance.PanelAdded -= OnPanelAdded;
		ScreenController.Instance.PanelClosed -= OnPanelClosed;
	}

	#endregion
	private void OnPanelAdded(BasePanel panel)
	{
		// Popups leave the city visible behind them.
		if (panel.IsPopup)
			return;
		if (Enviroment.activeInHierarchy)
			Enviroment.SetActive(false);
	}

	private void OnPanelClosed(BasePanel panel)
	{
		bool status = ScreenController.Instance.NeedCover;
		// This only changes anything when Enviroment is hidden and NeedCover is false. When it is
		// active and NeedCover is true, SetActive(true) is a no-op.
		if (Enviroment.activeInHierarchy == status)
			Enviroment.SetActive(true);
	}

	public void ResetProgress ()
	{
		foreach (Spot spot in Spots.Values)
			spot.Clear();
		// Null tells listeners about the reset without naming a building.
		BuildingConstructed(null);
	}

	public List<Building> BuildingInProcessNow {
		get {
			// Builds a new list on each access; its Count is the number of builders currently
			// busy.
			List<Building> list = new List<Building>();
			foreach (Building build in BaseBuildings.Values) {
				if (!build.IsCompleted)
					list.Add (build);
			}

			return list;
		}
	}

	public void LoadBuildings()
	{
		// Skipped entirely while a fight id is set.
		if (String.IsNullOrEmpty(Account.Instance.FightId))
		{
			CityBuilderManagement.GetCity(() => {
				if (CityLoadedAfterFight != null) {
					CityLoadedAfterFight();
					// After firing once, the event is replaced by an empty delegate, so the
					// handlers registered before this load run only once.
					CityLoadedAfterFight = () => {};
				}
			   }, MainController.Instance.RequestErrorHappened);
		}
	}

	public void BuildingSpeedUpSelectionPanel()
	{
		// Shown when all builder slots are busy; the description is formatted with the slot count.
		BuildingSpeedUpSelectPanel panel = ScreenController.Instance.Show<BuildingSpeedUpSelectPanel>(true);

		panel.Init (LocalizationProvider.GetString (StringKey.SPEED_UP_PANEL_CONSTRUCTION_TITLE),
			string.Format (LocalizationProvider.GetString (StringKey.SPEED_UP_PANEL_CONSTRUCTION_DESCRIPTION), BuildingsCanBuildSimuntaniusly),
		            BuildingsCanBuildSimuntaniusly);
	}

	/// <summary>
	/// Returns false when the price can't be paid or the slots are full. It returns true as soon as
	/// the server request is sent, before the server answers.
	/// </summary>
	public bool BuildBuilding(int buildingId, int spotId, int level)
	{
		BuildingSettings settings = GetSettings (buildingId);
		Cash buildPrice = null;

		// If the settings or the price for this level are missing, the cash check is skipped and
		// buildPrice stays null, so no spend events are logged.
		if (settings != null && settings.buildingPrice.ContainsKey (level)) {
			buildPrice = settings.buildingPrice [level];

			if (buildPrice > Account.Instance.Cash) {
				// The shop callback retries only if cash now covers the price, then closes the top
				// screen.
				MainController.Instance.ShowPopupToOpenCashShop (buildPrice, () => { 
					if (Account.Instance.Cash >= buildPrice ) {
						BuildBuilding (buildingId, spotId, level);
						ScreenController.Instance.CloseTop ();
					}
				});
				return false;
			}
		}

		// With a limit of 2 and two incomplete buildings, the request is refused. With no hall
		// entry the limit is 0, so every request is refused here.
		if (BuildingInProcessNow.Count >= BuildingsCanBuildSimuntaniusly) {
			BuildingSpeedUpSelectionPanel();

			return false;
		}

		// On success, one design event and one resource event are logged per currency actually
		// spent, then the purchase and construction sounds play.
		CityBuilderManagement.UpgradeBuilding (buildingId, spotId, () => {
			if(buildPrice!=null){
				if (buildPrice.Gold > 0){
					MyGAWrapper.NewDesignEvent("GOLD_SPEND:BUILDING:"+buildingId.ToString()+": "+level.ToString(), settings.buildingPrice[level].Gold);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink,"gold", settings.buildingPrice[level].Gold,"upgrade building",buildingId.ToString()+" at level "+level.ToString());
				}
				if (buildPrice.Diamonds > 0){
					MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:BUILDING:"+buildingId.ToString()+": "+level.ToString(), settings.buildingPrice[level].Diamonds);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink,"diamonds", settings.buildingPrice[level].Diamonds,"upgrade building",buildingId.ToString()+" at level "+level.ToString());
				}
				if (buildPrice.PED > 0){
					MyGAWrapper.NewDesignEvent("PEDS_SPEND:BUILDING:"+buildingId.ToString()+": "+level.ToString(), settings.buildingPrice[level].PED);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink,"peds", settings.buildingPrice[level].PED,"upgrade building",buildingId.ToString()+" at level "+level.ToString());
				}
			}
			EnviromentSoundProvider.Instance.OnPursacheGold();
			EnviromentSoundProvider.Instance.OnBuildingConstructinoStarted();
		}, MainController.Instance.RequestErrorHappened);
       
		return true;
	}

	/// <summary>
	/// Returns null for ids that have no settings entry.
	/// </summary>
	public BuildingSettings GetSettings(int buildingId)
	{
		if (SettingsProvider.Instance.BuildingsSettings.ContainsKey (buildingId))
			return SettingsProvider.Instance.BuildingsSettings [buildingId];

		return null;
	}
	
	/// <summary>
	/// Counts buildings of this id that are built or under construction; any id of 20 or above
	/// counts all buildings with ids of 20 or above. A new building still under construction
	/// reports Level 0 but is counted because it is incomplete. A completed level-0 entry is not
	/// counted.
	/// </summary>
	public int BuildedBiuildings(int buildingId)
	{
		int result = 0;
		foreach (Building build in BaseBuildings.Values) {
			if (build.id == buildingId || (buildingId >= 20 && build.id >=20)) {
				if (build.Level > 0 || !build.IsCompleted) { //incomplete new building has level 0
					++result;
				}
			}
		}
		return result;
	}

	public List<Requirement> GetRequerements(int buildingId, int level)
	{
		// Copies the requirements into a new list, so callers can't alter the settings; the list
		// is empty when the id or level has no entry.
		List<Requirement> ret = new List<Requirement>();
		if (SettingsProvider.Instance.BuildingsSettings.ContainsKey (buildingId) &&
			SettingsProvider.Instance.BuildingsSettings [buildingId].levelRequerementes != null &&
		    SettingsProvider.Instance.BuildingsSettings[buildingId].levelRequerementes.ContainsKey (level)) {
			foreach (Requirement i in SettingsProvider.Instance.BuildingsSettings[buildingId].levelRequerementes[level])
				ret.Add (i);
		}
		return ret;
	}

	/// <summary>
	/// Lists what this building reaching the given level unlocks: every building with a level that
	/// requires exactly this building at exactly this level. Gold-mine settings share key 20. Each
	/// entry records the requiring level item.Key, and when several levels match, the last one
	/// visited overwrites the earlier ones.
	/// </summary>
	public List<AchievementComponent> UnlockedAtLevel(int buildingId, int level)
	{
		Dictionary<int, AchievementComponent> dict = new Dictionary<int, AchievementComponent>();
		foreach (BuildingSettings settings in SettingsProvider.Instance.BuildingsSettings.Values) {
			foreach (KeyValuePair<int, List<Requirement>> item in settings.levelRequerementes) { // need find level
				foreach (Requirement require in item.Value) { // check type requirements
					if (require.type != RequirementType.Building)
						continue;

					if (buildingId != ((BuildingRequirement)require).buildingId)
						continue; 

					if (level == ((BuildingRequirement)require).level) {
						int id = settings.isGoldMine ? 20 : settings.id;
						if (dict.ContainsKey (id)) {
							dict [id].level = item.Key;
						} else {
							dict.Add (settings.isGoldMine ? 20 : settings.id, new AchievementComponent(ResourcesManager.GetBuilding2DSprite (id.ToString()), settings.Name, item.Key, AchievementType.Building));
						}
						
					}
					// Once a requirement on this building asks for a higher level, the rest of
					// that requirement list is skipped.
					if (level < ((BuildingRequirement)require).level)
						break; // level incorrect 
					
				}
			}
		}

		// Pets are keyed by SettingsID*100, so pet 3 uses key 300, and each pet is added only
		// once.
		if (buildingId == 2) { // has pets
			foreach (Pet pet in SettingsProvider.Instance.ShopPets.Values) {
				if (pet.AvaibleAtCityHallLevel == level && !dict.ContainsKey(pet.SettingsID*100)) {
					dict.Add (pet.SettingsID*100, new AchievementComponent (ResourcesManager.GetPetImageSprite (pet.SettingsID.ToString ()), pet.Name, pet.Level, AchievementType.Pet));
				}
			}
		}
		return dict.Values.ToList();
	}

	/// <summary>
	/// Returns the lowest gym level whose maxPetCount is at least the given count. With counts
	/// {1:2, 2:4, 3:6} and a count of 3, levels 2 and 3 qualify and the result is 2. It returns -1
	/// when no level fits.
	/// </summary>
	public int GetRequiredGymLevel(int petGymingCount)
	{
		int ret = int.MaxValue;

		foreach (KeyValuePair<int, GymLevels> item in SettingsProvider.Instance.GymLevels) {
			int level = item.Key;
			if (item.Value.maxPetCount >= petGymingCount)
				if (ret > level)
					ret = level;
		}

		if (ret == int.MaxValue)
			return -1;

		return ret;
	}

	/// <summary>
	/// Same search over builder slots: the lowest hall level allowing at least buildersCount slots,
	/// or -1.
	/// </summary>
	public int GetRequiredCityHallLevel(int buildersCount)
	{
		int ret = int.MaxValue;
		
		foreach (KeyValuePair<int, int> item in SettingsProvider.Instance.CityHallBuildingsCanBuildSimuntaniuslyAtLevel) {
			int level = item.Key;
			if (item.Value >= buildersCount)
				if (ret > level)
					ret = level;
		}
		
		if (ret == int.MaxValue)
			return -1;
		
		return ret;
	}

	public void SpeedUp(int buildingId, long timeLeft, int level)
	{
		// Cash is checked only when the settings have a building time for this level; otherwise
		// the request goes straight out. The shop retry reuses the original timeLeft, so the price
		// is not recomputed.
		if (SettingsProvider.Instance.BuildingsSettings.ContainsKey (buildingId))
						if (SettingsProvider.Instance.BuildingsSettings [buildingId].buildingTime.ContainsKey (level))
								if (TimeUtil.TimeToCash (timeLeft, TimeToCashCoefs.Building) > Account.Instance.Cash) {
					MainController.Instance.ShowPopupToOpenCashShop (TimeUtil.TimeToCash (timeLeft, TimeToCashCoefs.Building),
					                                                 () => { SpeedUp (buildingId, timeLeft, level); }
					                                                 );
										return;
								}
		// The sound plays before the server answers.
		EnviromentSoundProvider.Instance.OnPursacheDiamond();
		Cash buildPrice = TimeUtil.TimeToCash(timeLeft, TimeToCashCoefs.Building);
		CityBuilderManagement.SpeedUpBuildingUpgrade (buildingId, timeLeft, () => {
			MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Building speedup:"+buildingId.ToString()+":"+level.ToString(), buildPrice.Diamonds);
			MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink,"diamonds", buildPrice.Diamonds,"Building speedup",buildingId.ToString()+" to level "+level);
			BuildingSpeedUppedCallback(buildingId);
		}, error =>
		              {
						MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.BUILDING_ALREADE_CONSTRUCTED_TITLE), 
						                                         LocalizationProvider.GetString(StringKey.BUILDING_ALREADE_CONSTRUCTED_DESCRIPTION),
						                                         false);
			});
	}

	public void CanselBuild(int buildingId)
	{
		// On success, BuildingCanceled fires and the abort sound plays; failures go to the common
		// error handler.
		CityBuilderManagement.CancelBuildUpgrade (buildingId, BuildingCanceledCallback, MainController.Instance.RequestErrorHappened);
	}

	private void BuildingCanceledCallback()
	{
		if (BuildingCanceled != null)
			BuildingCanceled ();
		EnviromentSoundProvider.Instance.OnAbortConstruction();
	}

	private void BuildingSpeedUppedCallback(int building)
	{
		if (BuildingSpeedUpped != null)
			BuildingSpeedUpped ();
		// Library speed-up listeners get the scene building on building 8's spot, and are skipped
		// when that spot holds none.
		if (building == 8 && LibraryIsSpeedUpped != null) {
			BaseBuilding baseBuilding = Spots[BaseBuildings[8].spotId].BaseBuilding;
			if (baseBuilding != null)
				LibraryIsSpeedUpped(baseBuilding);
		}
		EnviromentSoundProvider.Instance.OnSpeedUpConstruction();
	}

	public void MoveBuilding(int buildingId, int newSpotId)
	{
		//locked spots for city hall and pet houses and hero statue
		if ( BaseBuildings[3].spotId == newSpotId ||
			 BaseBuildings[2].spotId == newSpotId ||
			 BaseBuildings[5].spotId == newSpotId ) {
			 	MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.NOT_ALLOWED_MOVE_BUILDING_TITLE),
			                                         	LocalizationProvider.GetString(StringKey.NOT_ALLOWED_MOVE_BUILDING_TEXT),
			                                         	false);
			return;
		}
		
		// Dynamic layers are set on the source spot, and on the target unless it holds an empty
		// spot, before the shadow cameras refresh.
		Spots[BaseBuildings[buildingId].spotId].buildingAnimator.SetDynamicLayers();
		if ((int)Spots[newSpotId].BaseBuilding.BuildingId != (int)BuildingId.Spot)
			Spots[newSpotId].buildingAnimator.SetDynamicLayers();
		ShadowMapCamera.Instance.UpdateStaticCameras();

		// The old spot is cleared and the building is dropped from BaseBuildings before the server
		// request is sent; ApplyBuildings is where entries are added back.
		Spots [BaseBuildings [buildingId].spotId].Clear ();
		BaseBuildings.Remove (buildingId);
		
		CityBuilderManagement.MoveBuilding(buildingId , newSpotId, 
		                                   () => { EnviromentSoundProvider.Instance.OnSwapBuilding(); ScreenController.Instance.CloseAll();},
		                                   MainController.Instance.RequestErrorHappened);
		MovableBuildingId = -1;
	}

	public void ApplyBuildings(List<Building>buildings)
	{
		// Inserts or replaces entries by id. CityLoaded fires once after the whole list has been
		// applied.
		foreach (Building building in buildings) {
			if (!BaseBuildings.ContainsKey (building.id))
				BaseBuildings.Add(building.id, building);
			else
				BaseBuildings[building.id] = building;

			
			// An unknown spot id falls back to a spot whose id equals the building id.
			if (!Spots.ContainsKey(building.spotId))
			{
				Debug.Log("no such spot!" + building.spotId);
				building.spotId = building.id;
			}
			Spot spot = Spots[building.spotId];
			spot.ApllyBuilding(building);
		}
		if (CityLoaded != null)
			CityLoaded();
	}

	/// <summary>
	/// Gets the count of goldmines according to city hall's level, or 0 if there is none.
	/// </summary>
	public int CountOfGoldminesAccordingToCityHallLevel
	{
		get {
			// The hall's Level lags behind during an upgrade, so the capacity is that of the
			// completed level.
			if(BaseBuildings.ContainsKey((int)BuildingId.Hall) && SettingsProvider.Instance.CityHallGoldMineCapacity.ContainsKey(BaseBuildings[(int)BuildingId.Hall].Level))
				return SettingsProvider.Instance.CityHallGoldMineCapacity[BaseBuildings[(int)BuildingId.Hall].Level];
			return 0;
		}
	}

	public int BuildingsCanBuildSimuntaniusly{
		get {
			// Returns 0 when there is no hall or no table entry for its level.
			if(BaseBuildings.ContainsKey((int)BuildingId.Hall) && SettingsProvider.Instance.CityHallBuildingsCanBuildSimuntaniuslyAtLevel.ContainsKey(BaseBuildings[(int)BuildingId.Hall].Level))
				return SettingsProvider.Instance.CityHallBuildingsCanBuildSimuntaniuslyAtLevel[BaseBuildings[(int)BuildingId.Hall].Level];
			return 0;
		}
	}

	public void BuildingConstructed(BaseBuilding building)
	{
		if (BuildingConstructionFinished != null)
			BuildingConstructionFinished(building);
	}

	public int GetExtraBeastsSlotsFromVeterenarrian()
	{
		// Returns 0 extra slots when there is no veterinarian or no data for its level.
		if (!BaseBuildings.ContainsKey((int)BuildingId.Veterenarrian))
			return 0;
		if(!SettingsProvider.Instance.VeterenarianLevels.ContainsKey(BaseBuildings[(int)BuildingId.Veterenarrian].Level))
			return 0;
		
		return SettingsProvider.Instance.VeterenarianLevels[BaseBuildings[(int)BuildingId.Veterenarrian].Level].bonusBeastsSlots;
	}

	public float GetBeastRegenereationSpeedupFromVeterenarian()
	{
		if (!BaseBuildings.ContainsKey((int)BuildingId.Veterenarrian))
			return 1f;
		if (!SettingsProvider.Instance.VeterenarianLevels.ContainsKey(BaseBuildings[(int)BuildingId.Veterenarrian].Level))
			return 1f;
		
		// A decreaseBeastInterval of 25 gives (100 - 25) / 100 = 0.75. The result is 1 when there
		// is no data.
		return ((100 - SettingsProvider.Instance.VeterenarianLevels[BaseBuildings[(int)BuildingId.Veterenarrian].Level].decreaseBeastInterval) / 100f);
	}

}
