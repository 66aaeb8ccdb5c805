/*
 * Models one pet on the client: its identity, level, XP, stats, assigned battle abilities, guard
 * assignment and a timed State, plus getters that turn these into localized strings, sprites,
 * prices and defence bonuses. Parse builds a Pet from a server JSON object and sets State in a
 * fixed order: injury or arena in the constructor, then guard building, then quest.
 * Settings-driven values such as level caps, prices and ability tables are looked up in
 * SettingsProvider.Instance on each call. Actions like level-up, renaming, guarding and health
 * speed-up send the pet's ID to PetsManagement with MainController's shared error handler, some
 * only after confirmation or cash-shop popups that retry the action.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Serializable so the public fields can be serialized by Unity or .NET. The protected fields hold
/// values that Parse or the constructors fill and the properties below expose.
/// </summary>
[Serializable]
public class Pet
{
    /// <summary>
    /// Set only by Parse, from the "limitedEdition" key, defaulting to false.
    /// </summary>
    public bool limitedEdition;
    /// <summary>
    /// Filled by Parse from the "petType" string. Unknown strings and a missing key both give
    /// PetType.None.
    /// </summary>
    public PetType type;
    /// <summary>
    /// The raw species string from the server JSON, unlike the Species property, which returns a
    /// localized name keyed by settingsId.
    /// </summary>
    public string species;
    public float StateParameterValue;
    /// <summary>
    /// Start of the current timed state. Together with stateEnded it gives StateDuration.
    /// </summary>
    public DateTime StateStartTime;
    protected string accountName;
    protected string name;
    protected int level;
    protected string id;
    protected bool onArena;
    protected int settingsId;
    protected int prefabId;
    /// <summary>
    /// Current and maximum health, regeneration and injury data. The health speed-up and PetClass
    /// members read it.
    /// </summary>
    protected PetStats stats;
    protected string accountId;
    protected int xp;
    /// <summary>
    /// Set only through SetCost, which Parse calls with the parsed "price" or an empty Cash.
    /// </summary>
    protected Cash cost;
    protected int goldMineIdGuardian;
    /// <summary>
    /// Each pair holds an ability and its slot position, as read by Parse from the "abilities"
    /// array.
    /// </summary>
    protected List<KeyValuePair<BattleAbility, int>> abilities;

    public const string STAT_HEALTH = "Health";
    public const string STAT_MOJO = "Mojo";
    public const string STAT_FEROCITY = "Ferocity";
    public const string STAT_ENDURANCE = "Endurance";

    public string questId;
    /// <summary>
    /// Slot inside the guarded building, or -1 when Parse finds no "guardian" object.
    /// </summary>
    public int guardBuidlingIdSlot;
    public bool displayInShop = true;
    /// <summary>
    /// End time of the timed state. DateTime.MinValue means no end was set, so StateSecondsLeft and
    /// StateEndedLeftStr give 0 and an empty string.
    /// </summary>
    public DateTime stateEnded = DateTime.MinValue;
	/// <summary>
	/// Backing field for GuardBuidlingId. It is set only through the property, because the setter
	/// also changes State.
	/// </summary>
	private int guardBuidlingId;
	public ColorFromPetRarity colorFromRarity;
	/// <summary>
	/// int.MaxValue is the default when the JSON has no "requiredCityLevel".
	/// </summary>
	public int AvaibleAtCityHallLevel = int.MaxValue;
	public string rarity = "Common";

    /// <summary>
    /// Builds a pet for a settings entry. When SettingsProvider knows settingsId, prefabId comes
    /// from that entry; otherwise settingsId itself is used as the prefab id. Stats, the ability
    /// list and the rarity colour helper all start empty or new.
    /// </summary>
    public Pet(string id = "", int settingsId = 0, string name = "", int level = 0)
    {
        this.name = name;
        this.level = level;
        this.id = id;
        this.settingsId = settingsId;
        if (SettingsProvider.Instance.Pets.ContainsKey(settingsId))
        {
            prefabId = SettingsProvider.Instance.Pets[settingsId].PrefabId;
        }
        else
        {
            prefabId = settingsId;
        }
        this.stats = new PetStats();
        this.abilities = new List<KeyValuePair<BattleAbility, int>>();
		colorFromRarity = new ColorFromPetRarity();
    }

    /// <summary>
    /// Builds a pet from parsed server values. It leaves the ability list and settingsId for the
    /// caller; Parse sets both right after this call.
    /// </summary>
    public Pet(string name, int level, string id, int prefabId, int xp, string rarity, PetStats stats, bool onArena = false)
    {
        this.name = name;
        this.level = level;
        this.id = id;
        this.prefabId = prefabId;
        this.stats = stats;
        this.xp = xp;
        this.rarity = rarity;
        this.onArena = onArena;
        // An injury recovery time still in the future puts the pet in Injured until that time.
        if (stats.InjuryRecoveredAt > TimeUtil.Now)
        {
            SetState(PetState.Injured, stats.InjuryRecoveredAt);
        }
        // Checked after the injury, so an arena pet shows Subscribed even while injured.
        // stateEnded keeps the recovery time, because this SetState overload does not touch it.
        if (onArena)
        {
            SetState(PetState.Subscribed);
        }
		colorFromRarity = new ColorFromPetRarity();
    }

    #region properties
    #region State
    /// <summary>
    /// Length of the current state in seconds. It is 0 when the end lies before the start, for
    /// example when stateEnded is still MinValue.
    /// </summary>
    public double StateDuration
    {
        get
        {
            if (stateEnded < StateStartTime)
            {
                return 0;
            }
            return (stateEnded - StateStartTime).TotalSeconds;
        }
    }
    /// <summary>
    /// Seconds remaining until stateEnded, clamped at 0 once the end has passed.
    /// </summary>
    public double StateSecondsLeft
    {
        get
        {
            if (stateEnded < TimeUtil.Now)
            {
                return 0;
            }
            return (stateEnded - TimeUtil.Now).TotalSeconds;
        }
    }
    /// <summary>
    /// Remaining time as localized short units, each followed by a space. Once days or hours are
    /// printed, every smaller unit down to minutes is printed too, even when zero. Seconds are
    /// added only when hours and minutes are both zero. Example: 2 days 0 h 0 min 10 s gives day,
    /// hour, minute and second parts, "2 0 0 10" with their unit suffixes. 3 min 40 s gives only
    /// the minutes part.
    /// </summary>
    public string StateEndedLeftStr
    {
        get
        {
            if (stateEnded < TimeUtil.Now)
            {
                return string.Empty;
            }

            var ts = stateEnded - TimeUtil.Now;
            string msg = string.Empty;
            bool flag = false;
            if (ts.Days > 0)
            {
                msg += ts.Days.ToString() + LocalizationProvider.GetString(StringKey.TIME_SHORT_DAY) + " ";
                flag = true;
            }
            if (ts.Hours > 0 || flag)
            {
                msg += ts.Hours.ToString() + LocalizationProvider.GetString(StringKey.TIME_SHORT_HOUR) + " ";
                flag = true;
            }
            if (ts.Minutes > 0 || flag)
            {
                msg += ts.Minutes.ToString() + LocalizationProvider.GetString(StringKey.TIME_SHORT_MINUTE) + " ";
            }
            if (ts.Minutes <= 0 && ts.Hours <= 0 && ts.Seconds > 0)
            {
                msg += ts.Seconds.ToString() + LocalizationProvider.GetString(StringKey.TIME_SHORT_SECOND) + " ";
            }
            return msg;
        }
    }
    /// <summary>
    /// Only code in the same assembly can change State directly. Other callers go through SetState
    /// or the GuardBuidlingId setter.
    /// </summary>
    public PetState State
    {
        get;
        internal set;
    }
    /// <summary>
    /// Builds the localization key by adding the state's enum name to PET_STATE_. NoHealth and any
    /// state not listed give an empty string.
    /// </summary>
    public string StateStr
    {
        get
        {
            switch (State)
            {
                case PetState.Default:
                case PetState.CityGuard:
                case PetState.GoldGuard:
                case PetState.Gyming:
                case PetState.GymingReadyToCollect:
                case PetState.Questing:
                case PetState.Injured:
                case PetState.Subscribed:
                    return LocalizationProvider.GetString(StringKey.PET_STATE_ + State.ToString());
                default:
                    return string.Empty;
            }
        }
    }
    /// <summary>
    /// Differs from StateStr: Default, guard, ready-to-collect and NoHealth states use the
    /// PET_STATE_PROFILE_ keys. Gyming, Questing, Injured and Subscribed reuse the plain PET_STATE_
    /// keys.
    /// </summary>
    public string StateProfileStr
    {
        get
        {
            switch (State)
            {
                case PetState.Default:
                case PetState.CityGuard:
                case PetState.GoldGuard:
                case PetState.GymingReadyToCollect:
                case PetState.NoHealth:
                    return LocalizationProvider.GetString(StringKey.PET_STATE_PROFILE_ + State.ToString());
                case PetState.Gyming:
                case PetState.Questing:
                case PetState.Injured:
                    return LocalizationProvider.GetString(StringKey.PET_STATE_ + State.ToString());
                case PetState.Subscribed:
                    return LocalizationProvider.GetString(StringKey.PET_STATE_ + State.ToString());
                default:
                    return string.Empty;
            }
        }
    }
    /// <summary>
    /// Default and NoHealth are the only states that count as free. The next three predicates use
    /// the same two states, so they agree with each other.
    /// </summary>
    public bool GetStateAvailableToSelect
    {
        get
        {
            return State == PetState.Default || State == PetState.NoHealth;
        }
    }
    public bool GetStateWalkingInVillage
    {
        get
        {
            return State == PetState.Default || State == PetState.NoHealth;
        }
    }
    public bool GetStateCanRemovePet
    {
        get { return State == PetState.Default || State == PetState.NoHealth; }
    }
    public bool ShowStateButton
    {
        get
        {
            return State != PetState.Default && State != PetState.NoHealth;
        }
    }
    #endregion State
    /// <summary>
    /// False at or above the global max level, and false when the settings have no level table for
    /// this pet. Otherwise true once xp reaches the requirement for level + 1.
    /// </summary>
    public bool ReadyToLevelUp
    {
        get
        {
			if (Level >= SettingsProvider.Instance.MaxPetsLevel)
			{
				return false;
			}
            if (!SettingsProvider.Instance.PetLevelRequirement.ContainsKey(settingsId))
            {
                return false;
            }
            return xp >= NextLevelXP;
        }
    }
    /// <summary>
    /// Price of moving to level + 1, or zero cash when no level table exists for this settingsId.
    /// </summary>
    public Cash UpdatePrice
    {
        get
        {
            if (SettingsProvider.Instance.PetLevelRequirement.ContainsKey(settingsId))
            {
                return SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1);
            }
            return new Cash(0, 0, 0);
        }
    }
    /// <summary>
    /// Converts the seconds left in the current state into cash with the Gym coefficients. It is
    /// only meaningful while the pet is training.
    /// </summary>
    public Cash SpeedUpTrainingPrice
    {
        get
        {
            return TimeUtil.TimeToCash(StateSecondsLeft, TimeToCashCoefs.Gym);
        }
    }
    public string AccountName
    {
        get
        {
            return accountName;
        }
        set
        {
            accountName = value;
        }
    }
    public bool OnArena
    {
        get
        {
            return onArena;
        }
    }
    /// <summary>
    /// True only when a custom name is stored. The Name getter never returns empty, so it can't be
    /// used for this check.
    /// </summary>
    public bool NameIsAlreadySet
    {
        get
        {
            return !string.IsNullOrEmpty(name);
        }
    }
    /// <summary>
    /// Without a stored name, returns the localized default name keyed by PET_NAME_ plus
    /// settingsId.
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(name))
            {
                return LocalizationProvider.GetString(StringKey.PET_NAME_.ToString() + settingsId);
            }
            return name;
        }
        set
        {
            name = value;
        }
    }
    public string Species
    {
        get
        {
            return LocalizationProvider.GetString(StringKey.PET_SPECIES_.ToString() + settingsId);
        }
    }
    public string Description
    {
        get
        {
            return LocalizationProvider.GetString(StringKey.PET_DESCRIPTION_.ToString() + settingsId);
        }
    }
    /// <summary>
    /// Looks up the class modifier by the class id in stats. The id comes from "petClassId" or
    /// "classId" in Parse.
    /// </summary>
    public PetClassModifier PetClass
    {
        get
        {
            return SettingsProvider.Instance.PetClasses[stats.petClassId];
        }
    }
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            level = value;
        }
    }
    public string ID
    {
        get
        {
            return id;
        }
    }
    public int SettingsID
    {
        get { return settingsId; }
        set { settingsId = value; }
    }

    public int PrefabId
    {
        get
        {
            return prefabId;
        }
        set
        {
            prefabId = value;
        }
    }
    /// <summary>
    /// Pet sprites and the 3D prefab are looked up by prefabId as a string. The backgrounds and
    /// card effects below are looked up by rarity.
    /// </summary>
    public Sprite ImageSmall
    {
        get
        {
            return ResourcesManager.GetPetImageSmallSprite(prefabId.ToString());
        }
    }

    public Sprite ImageBig
    {
        get
        {
            return ResourcesManager.GetPetImageSprite(prefabId.ToString());
        }
    }
    
    public Sprite BackgroundSmall
    {
        get
        {
            return ResourcesManager.GetPetBackgroundSmall(rarity);
        }
    }
	
    public Sprite BackgroundBig
    {
        get
        {
            return ResourcesManager.GetPetBackgroundBig(rarity);
        }
    }

    public GameObject RarityCardEffect
    {
        get
        {
            return ResourcesManager.GetRarityCardParticles(rarity);
        }
    }

    public GameObject RaritySmallCardEffect
    {
        get
        {
            return ResourcesManager.GetRaritySmallCardParticles(rarity);
        }
    }

    public GameObject Pet3D
    {
        get
        {
            return ResourcesManager.GetPetPrefab(prefabId.ToString());
        }
    }
    public PetStats Stats
    {
        get
        {
            return this.stats;
        }
        set
        {
            this.stats = value;
        }
    }
    public string AccountId
    {
        get
        {
            return accountId;
        }
        set
        {
            accountId = value;
        }
    }

    public int XP { get { return xp; } set { xp = value; } }
    /// <summary>
    /// XP needed for level + 1. Without a level table it returns the current xp, so the requirement
    /// always looks met; ReadyToLevelUp rules that case out separately.
    /// </summary>
    public int NextLevelXP
    {
        get
        {
            if (!SettingsProvider.Instance.PetLevelRequirement.ContainsKey(settingsId))
            {
                return xp;
            }
            return SettingsProvider.Instance.PetLevelRequirement[settingsId].XpForLevelRequired(level + 1);
        }
    }
    public Cash Cost
    {
        get
        {
            return cost;
        }
    }
    /// <summary>
    /// Setting the id also sets State: the city building gives CityGuard, and the five mines and
    /// the storage base give GoldGuard. Any other value, such as the -1 Parse uses for no guard,
    /// leaves State as it was.
    /// </summary>
    public int GuardBuidlingId
    {
        get
        {
            return guardBuidlingId;
        }
        set
        {
            guardBuidlingId = value;
            switch (guardBuidlingId)
            {
                case (int)BuildingType.CITY:
                    State = PetState.CityGuard;
                    break;
                case (int)BuildingType.MINE_1:
                case (int)BuildingType.MINE_2:
                case (int)BuildingType.MINE_3:
                case (int)BuildingType.MINE_4:
                case (int)BuildingType.MINE_5:
                case (int)BuildingType.STORAGE_BASE_IGS:
                    State = PetState.GoldGuard;
                    break;
            }
        }
    }
    public bool IsCityGuardian
    {
        get
        {
            return State == PetState.CityGuard;
        }
    }
    public bool IsGoldMineGuardian
    {
        get
        {
            return State == PetState.GoldGuard;
        }
    }
    /// <summary>
    /// Percent is Level × K capped at the configured max, then truncated to an int. Example: level
    /// 7, K 1.5, max 20 gives 10.5, which becomes 10.
    /// </summary>
    public int GoldMineDefenceBonusPercent()
    {
        float K = SettingsProvider.Instance.PetGuardsCoefficients.GoldMineCoefK;
        float max = SettingsProvider.Instance.PetGuardsCoefficients.GoldMineCoefMax;
        float bonus = Mathf.Min(Level * K, max);
        return (int)bonus;
    }
    /// <summary>
    /// Integer maths: 1234 gold at 10% gives 1234 × 10 / 100 = 123, with the remainder dropped.
    /// </summary>
    public Cash GoldMineDefenceBonus(int gold)
    {
        return new Cash(gold * GoldMineDefenceBonusPercent() / 100, 0, 0);
    }

    /// <summary>
    /// Same formula as the gold mine bonus, but with the vault coefficients.
    /// </summary>
    public int VaultDefenceBonusPercent()
    {
        float K = SettingsProvider.Instance.PetGuardsCoefficients.VaultCoefK;
        float max = SettingsProvider.Instance.PetGuardsCoefficients.VaultCoefMax;
        float bonus = Mathf.Min(Level * K, max);
        return (int)bonus;
    }
    public Cash VaultMineDefenceBonus(int gold)
    {
        return new Cash(gold * VaultDefenceBonusPercent() / 100, 0, 0);
    }

    public List<KeyValuePair<BattleAbility, int>> AssignedAbilities
    {

        get
        {
            return abilities;
        }
        set
        {
            abilities = value;
        }
    }
    /// <summary>
    /// Picks the highest-level version of an ability group that the pet may use. If the pet is
    /// below the level-1 entry's requirement, it returns null. Otherwise it starts from that entry
    /// and moves to any higher level whose pet-level requirement is met, whose AbilityId is in the
    /// account's ability list and which is completed. A copy is returned so the settings entry is
    /// not shared.
    /// </summary>
    public BattleAbility GetBattleAbilityForPetByMetaId(int metaId)
    {
        Dictionary<int, BattleAbility> abilitiesByLevel = SettingsProvider.Instance.AbilitiesByMetaByLevel[metaId];
        // The Dictionary indexer throws KeyNotFoundException when the table has no level-1 entry.
        BattleAbility ability = abilitiesByLevel[1];
        if (ability.PetLevelRequired > level)
        {
            return null;
        }
        int tmp = ability.Level;
        // Example: pet level 12 with entries for ability levels 1, 2 and 3 requiring pet levels 1,
        // 5 and 15. Level 3 is rejected, and level 2 is chosen if the account owns it and it is
        // completed.
        foreach (KeyValuePair<int, BattleAbility> kvp in abilitiesByLevel)
        {
            if (kvp.Value.PetLevelRequired <= level && kvp.Value.Level > tmp && 
                Account.Instance.AbilityList.ContainsKey(kvp.Value.AbilityId) &&
                kvp.Value.IsCompleted)
            {
                ability = kvp.Value;
                tmp = ability.Level;
            }
        }
        return ability.Copy();
    }
    /// <summary>
    /// Reads the favourite id from account info. Setting true sends a request to mark this pet as
    /// favourite; setting false sends an empty id to clear the favourite.
    /// </summary>
    public bool IsFavourite
    {
        get
        {
            return Account.Instance.Info.favouritePetId.Equals(id);
        }
        set
        {
            if (value)
            {
                PetsManagement.SetFavouritePet(id, null, null);
            }
            else
            {
                PetsManagement.SetFavouritePet(string.Empty, null, null);
            }
        }
    }
    #endregion properties

	#region Static
    /// <summary>
    /// Builds a Pet from one server JSON object. Any exception is logged and the current result is
    /// returned. Before the full constructor runs, that is a blank default Pet. After it, it is the
    /// partly filled pet.
    /// </summary>
    public static Pet Parse(JsonData pet)
    {
        Pet result = new Pet();
        try
        {

            string name = pet["name"] != null ? (string)pet["name"] : String.Empty;
            string species = pet["species"] != null ? (string)pet["species"] : String.Empty;
            // "petClassId" takes precedence over "classId". If neither is present the class id is
            // 0.
            int petClassId = pet["petClassId"] != null ? (int)pet["petClassId"] : pet["classId"] != null ? (int)pet["classId"] : 0;
            bool limitedEdition = pet["limitedEdition"] != null ? (bool)pet["limitedEdition"] : false;
            bool displayInShop = pet["displayInShop"] != null ? (bool)pet["displayInShop"] : true;
			string id = pet["id"] != null ? (string)pet["id"] : String.Empty;
			string rarity = "Common";
			int settingsId = 0;
			int prefabId = 0;
			// With "prefabId" present, the string id must be numeric, because it becomes the
			// settings id. A non-numeric id throws a FormatException, which the outer catch turns
			// into a blank pet.
			if (pet["prefabId"] != null)
			{
				settingsId = int.Parse(id);
				prefabId = (int)pet["prefabId"];
				rarity = pet["rarity"] != null ? (string)pet["rarity"] : rarity;
			} 
			// "pid" overrides settings id, prefab and rarity from the settings table. An unknown
			// pid is logged and keeps the values found so far.
			if (pet["pid"] != null)
			{
				if (!SettingsProvider.Instance.Pets.ContainsKey((int)pet["pid"]))
				{
					Logger.Log(LogMode.Error, LoggerLogType.Parsing, "No pet in settings!!", pet["pid"]);
				}
				else
				{
					settingsId = (int)pet["pid"];
					prefabId = SettingsProvider.Instance.Pets[settingsId].prefabId;
					rarity = SettingsProvider.Instance.Pets[settingsId].rarity;
				}
			}

			// Stats are read in layers: top-level keys first, then "currentStats", then "stats". A
			// present object replaces every stat, and any key missing inside it becomes 0 rather
			// than keeping the earlier value.
			float health = pet["health"] != null ? (float)pet["health"] : 0;
			float initialHealth = health;
			float initialEndurance = 0f;
			float initialMana = 0f;

			float mana = pet["mana"] != null ? (int)pet["mana"] : 0;
			float mojo = pet["mojo"] != null ? (float)pet["mojo"] : 0;
			float endurance = pet["endurance"] != null ? (float)pet["endurance"] : 0;
			float ferocity = pet["ferocity"] != null ? (float)pet["ferocity"] : 0;
			int skillPoints = pet["skillPoints"] != null ? (int)pet["skillPoints"] : 0;

			int level = 1;
			int xp = 0;
			bool onArena = false;

			if (pet["onArena"] != null)
				onArena = (bool)pet["onArena"];
            if (pet["currentStats"] != null)
            {
				health = pet["currentStats"]["health"] != null ? (float)pet["currentStats"]["health"] : 0;
				mana = pet["currentStats"]["mana"] != null ? (float)pet["currentStats"]["mana"] : 0;
				mojo = pet["currentStats"]["mojo"] != null ? (float)pet["currentStats"]["mojo"] : 0;
				endurance = pet["currentStats"]["endurance"] != null ? (float)pet["currentStats"]["endurance"] : 0;
				ferocity = pet["currentStats"]["ferocity"] != null ? (float)pet["currentStats"]["ferocity"] : 0;
            }
			if (pet["stats"] != null)
			{
				health = pet["stats"]["health"] != null ? (float)pet["stats"]["health"] : 0;
				mana = pet["stats"]["mana"] != null ? (float)pet["stats"]["mana"] : 0;
				mojo = pet["stats"]["mojo"] != null ? (float)pet["stats"]["mojo"] : 0;
				endurance = pet["stats"]["endurance"] != null ? (float)pet["stats"]["endurance"] : 0;
				ferocity = pet["stats"]["ferocity"] != null ? (float)pet["stats"]["ferocity"] : 0;
				level = pet["stats"]["level"] != null ? (int)pet["stats"]["level"] : 1;
				xp = pet["stats"]["xp"] != null ? (int)pet["stats"]["xp"] : 0;
				skillPoints = pet["stats"]["skillPoints"] != null ? (int)pet["stats"]["skillPoints"] : 0;
			}
			else
			{
				// Without a "stats" object, the level comes from the top-level "level" key,
				// defaulting to 1.
				level = pet["level"] != null ? (int)pet["level"] : 1;
			}

			// initialStats feeds the base values given to PetStats. Only health, mana and
			// endurance have base values; mojo and ferocity do not.
			if (pet["initialStats"] != null) 
			{
				initialHealth = pet["initialStats"]["health"] != null ? (float)pet["initialStats"]["health"] : 0;
				initialMana = pet["initialStats"]["mana"] != null ? (float)pet["initialStats"]["mana"] : 0;
				initialEndurance = pet["initialStats"]["endurance"] != null ? (float)pet["initialStats"]["endurance"] : 0;
			}

			// With "currentHealth" present, top-level "health" is treated as the base health and
			// currentHealth as the present value.
			if (pet["currentHealth"] != null)
			{
				initialHealth = pet["health"] != null ? (float)pet["health"] : 0;
				health = pet["currentHealth"] != null ? (float)pet["currentHealth"] : 0;
			}

			var healthPerTick = 0f;
			var tickDuration = 0;
			long injuryRecoveredAt = 0;
			if (pet["regeneration"] != null)
			{
				healthPerTick = pet["regeneration"]["healthPerTick"] != null ? (float)pet["regeneration"]["healthPerTick"] : healthPerTick;
				tickDuration = pet["regeneration"]["tickDuration"] != null ? (int)pet["regeneration"]["tickDuration"] : tickDuration;
				injuryRecoveredAt = pet["regeneration"]["injuryRecoveredAt"] != null ? (long)pet["regeneration"]["injuryRecoveredAt"] : injuryRecoveredAt;
			}

			// A top-level "xp" overrides the xp read from "stats".
			xp = pet["xp"] != null ? (int)pet["xp"] : xp;
			int guardedBuildingId;
			int guardedBuildingSlot;
			// A guardian object must contain both "buildingId" and "slot"; otherwise the cast
			// throws into the outer catch. Without it, both values are -1.
			if (pet["guardian"] != null)
			{
				guardedBuildingId = (int)pet["guardian"]["buildingId"];
				guardedBuildingSlot = (int)pet["guardian"]["slot"];
			}
			else 
			{
				guardedBuildingSlot = guardedBuildingId = -1;
			}


			Cash petCost = new Cash();
			if (pet["price"] != null)
			{
				petCost = Cash.Parse(pet["price"]);
			}
			int avaibleAtCityHallLevel = pet["requiredCityLevel"] != null ? (int)pet["requiredCityLevel"] : int.MaxValue;
			string quest = string.Empty;
			// The literal string "null" is treated the same as no quest.
			if (pet["quest"] != null && (string)pet["quest"] != "null")
			{
				quest = (string)pet["quest"];
			}
            PetType type = PetType.None;
            if (pet["petType"] != null)
            {
                switch ((string)pet["petType"])
                {
                    case "Shop":
                        type = PetType.Shop;
                        break;
                    case "Beast":
                        type = PetType.Beast;
                        break;
                    case "Rare":
                        type = PetType.Rare;
                        break;
                    case "Award":
                        type = PetType.Award;
                        break;
                    default:
                        type = PetType.None;
                        break;
                }
            }
			// The constructor's injury and arena checks run here. Everything set after this point
			// is kept even if a later step throws.
			result = new Pet(name, level, id, prefabId, xp, rarity, new PetStats(petClassId, initialHealth, initialEndurance, initialMana, health, endurance, mana, mojo, ferocity, skillPoints, healthPerTick, tickDuration, injuryRecoveredAt, 10), onArena);
			List<KeyValuePair<BattleAbility, int>> abls = new List<KeyValuePair<BattleAbility, int>>();
			if (pet["abilities"] != null)
			{
				int abilityId = 0;
				int position = -1;
				BattleAbility ability = null;
				// Each entry is either a bare ability id or an object. Casting an object to int
				// throws, which sends it to the catch branch.
				foreach (JsonData abl in pet["abilities"].List)
				{
					try {
						// Bare ids are looked up directly, and positions count up 0, 1, 2 by array
						// order. The counter advances even when the id is unknown, so a missing
						// ability leaves a gap in the positions.
						abilityId = (int)abl;
						if (SettingsProvider.Instance.Abilities.ContainsKey(abilityId))
						{
							ability = SettingsProvider.Instance.Abilities[abilityId];
						}
						else
						{
							ability = null;
							Logger.Log(LogMode.Error, LoggerLogType.Parsing, "do not have ability for pet ", result.id, " id = ", abilityId);
						}
						position ++;
					}
					catch (Exception)
					{
						// Object entries: "abilityId" wins over "abilityMetaId" when both are
						// present. The chosen id is resolved as a meta id through the pet's level
						// and the account's abilities. Without a "position" key, the previous
						// position is reused.
						if (abl["abilityMetaId"] != null)
						{
							abilityId = (int)abl["abilityMetaId"];
						}
						if (abl["abilityId"] != null)
						{
							abilityId = (int)abl["abilityId"];
						}
						if (abl["position"] != null)
						{
							position = (int)abl["position"];
						}
						ability = result.GetBattleAbilityForPetByMetaId(abilityId);
					}
					if (ability == null)
					{
						Logger.Log(LogMode.Error, LoggerLogType.Parsing, "can not parse pet abilities for pet id ", result.id, " meta id = ", abilityId, " at position ", position);
					}
					else
					{
						abls.Add(new KeyValuePair<BattleAbility, int>(ability, position));
					}
				}
			}
			result.AssignedAbilities = abls;
			result.SettingsID = settingsId;
            result.type = type;
			result.limitedEdition = limitedEdition;
			result.displayInShop = displayInShop;
			result.species = species;
			result.SetCost(petCost);
			// Set after the constructor, so a guard building's CityGuard or GoldGuard state
			// replaces Injured or Subscribed.
			result.GuardBuidlingId = guardedBuildingId;
			result.guardBuidlingIdSlot = guardedBuildingSlot;
			result.AvaibleAtCityHallLevel = avaibleAtCityHallLevel;

			// The quest is applied only if the account's available quests are already loaded and
			// contain it. It then overrides any earlier state with Questing until the quest's
			// remaining time ends. The pet id is added to the quest's pet list at most once.
			if (!string.IsNullOrEmpty(quest) && Account.Instance.AvaibleQuests.ContainsKey(quest))
			{
				result.questId = quest;
				result.SetState(PetState.Questing, TimeUtil.LongToTime((long)Account.Instance.AvaibleQuests[quest].timeLeft));
				if (!Account.Instance.AvaibleQuests[quest].petsIds.Contains(result.id))
				{
					Account.Instance.AvaibleQuests[quest].petsIds.Add(result.id);
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}
		return result;
	}
	#endregion

    /// <summary>
    /// Sets the state together with its end time, which the timer properties read.
    /// </summary>
    public void SetState(PetState state, DateTime endTime)
    {
        State = state;
        stateEnded = endTime;
    }
    /// <summary>
    /// Changes only the state. stateEnded keeps its previous value, so the timer properties may
    /// still report the old end time.
    /// </summary>
    public void SetState(PetState state)
    {
        State = state;
    }
    public void SetCost(Cash cost)
    {
        this.cost = cost;
    }
    /// <summary>
    /// Runs in three steps and stops at the first blocker. First, a non-zero pet-ranch setting for
    /// the current ranch level caps pet levels, and reaching it offers a ranch upgrade instead.
    /// Second, if the price is more than the account's cash, the cash-shop popup calls LevelUp
    /// again after a purchase. Third, the server request is sent, and its success callback logs any
    /// diamond spend and then calls calback.
    /// </summary>
    public void LevelUp(List<string> petIdsToDestroy, Callbacks.EmptyCallback calback)
    {
        if (SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[(int)BaseBuildingType.PetRanch].Level].Value != 0)
        {
            if (this.Level >= SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[(int)BaseBuildingType.PetRanch].Level].Value)
            {
                string title1 = string.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_HEADER), City.Instance.BaseBuildings[(int)BaseBuildingType.PetRanch].Level + 1);
                string description1 = string.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_DESCRIPTION), SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[(int)BaseBuildingType.PetRanch].Level].Value);
                MainController.Instance.ShowConfirmPopup(title1, description1, () =>
                    {
                        City.Instance.Spots[City.Instance.BaseBuildings[(int)BaseBuildingType.PetRanch].spotId].BaseBuilding.Upgrade();
                    }, null);
                return;
            }
        }

        if (SettingsProvider.Instance.PetLevelRequirement.ContainsKey(settingsId) && SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1) > Account.Instance.Cash)
        {
            MainController.Instance.ShowPopupToOpenCashShop(SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1), () =>
            {
                EnviromentSoundProvider.Instance.OnPetLevelUpWithDiamonds();
                this.LevelUp(petIdsToDestroy, calback);
            });
            return;
        }
        PetsManagement.LevelUpPetById(ID, petIdsToDestroy, () =>
        {
            // level is read when the success callback runs, so the logged level and price follow
            // whatever level the pet has at that moment.
            if (SettingsProvider.Instance.PetLevelRequirement.ContainsKey(settingsId) && SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1).Diamonds > 0)
            {
                MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:pet levelup:" + (level + 1), SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1).Diamonds);
                MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", SettingsProvider.Instance.PetLevelRequirement[settingsId].LevelUpPrice(level + 1).Diamonds, "pet levelup", (level + 1).ToString());
            }
            EnviromentSoundProvider.Instance.OnPursacheDiamond();
            if (calback != null)
            {
                calback();
            }
        }, MainController.Instance.RequestErrorHappened);
    }
    /// <summary>
    /// Like the following action methods, this only sends the request with the pet's ID and the
    /// shared error handler. It returns this so calls can be chained.
    /// </summary>
    public Pet SetPetName(string name, Callbacks.EmptyCallback calback)
    {
        PetsManagement.SetPetName(ID, name, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }
    public void Remove(Callbacks.EmptyCallback calback)
    {
        PetsManagement.RemovePet(ID, calback, MainController.Instance.RequestErrorHappened);
    }
    public Pet UpgradeStat(Dictionary<string, int> upgrades, Callbacks.EmptyCallback calback)
    {
        PetsManagement.UpdatePetSkills(ID, upgrades, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }
    public Pet SetAsGuard(int buidlingID, int slot, Callbacks.EmptyCallback calback)
    {
        PetsManagement.SetPetAsGuard(ID, buidlingID, slot, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }
    public Pet UnsetAsGuard(int buidlingID, Callbacks.EmptyCallback calback)
    {
        PetsManagement.UnsetPetAsGuard(ID, buidlingID, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }
    /// <summary>
    /// Seconds left in the current state plus the regeneration time to full health. The missing
    /// health is rounded up, divided by health per tick, and rounded up to whole ticks. Example:
    /// max 100, health 37.5, 5 per tick, 30 s per tick: 63 / 5 = 12.6, which becomes 13 ticks,
    /// giving 390 s plus the state time. Unlike SpeedUpHealth, the state time is added whatever the
    /// state.
    /// </summary>
    public long TimeToMaxHealth
    {
        get
        {
            return (long)(StateSecondsLeft + Mathf.Ceil(Mathf.Ceil(Mathf.Ceil(Stats.MaxHealth - Stats.Health) / (float)Stats.healthPerTick) * Stats.tickDuration));
        }
    }
    /// <summary>
    /// Computes the remaining heal time and prices it, then shows a confirmation popup. On confirm
    /// it either opens the cash shop or sends the speed-up request and logs the spend in analytics.
    /// </summary>
    public void SpeedUpHealth(Callbacks.EmptyCallback callback, Callbacks.EmptyCallback healthSpeedUpCanceled = null)
    {
        double timeLeft = 0;
        // The injury time counts only while the pet is Injured.
        if (State == PetState.Injured)
        {
            timeLeft = StateSecondsLeft;
        }
        if (Stats.Health != Stats.MaxHealth)
        {
            timeLeft += Mathf.Ceil(
            Mathf.Ceil(
            Mathf.Ceil(Stats.MaxHealth - Stats.Health) / (float)Stats.healthPerTick
            ) * Stats.tickDuration);
        }
        // Rounded up to whole minutes before pricing. Example: 390 s becomes 7 minutes, which is
        // 420 s.
        timeLeft = Mathf.Ceil((float)timeLeft / 60f) * 60;
        Cash cashToSpeedupHealth = TimeUtil.TimeToCash(timeLeft, TimeToCashCoefs.PetHealth);
        // The fraction of max health still missing. It is used only to choose the analytics
        // bucket.
        float percentToRecover = (Stats.MaxHealth - Stats.Health) / Stats.MaxHealth;
        MainController.Instance.ShowConfirmPopup(
            LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_SPEEDUP_HEALTH_TITLE),
            string.Format(LocalizationProvider.GetString(StringKey.PET_DETAILS_POPUP_SPEEDUP_HEALTH_DESCRIPTION), "<sprite=4>" + TimeUtil.StringTimeFromSecondsShort((int)timeLeft), cashToSpeedupHealth.ToString()),
            () =>
            {
                if (cashToSpeedupHealth > Account.Instance.Cash)
                {
                    MainController.Instance.ShowPopupToOpenCashShop(cashToSpeedupHealth, () =>
                    {
                        // The retry passes only callback, so healthSpeedUpCanceled does not carry
                        // over to the second attempt.
                        this.SpeedUpHealth(callback);
                    });
                    return;
                }
                SpeedUpPetHealth((long)timeLeft, () =>
                {
                    string str = string.Empty;
                    // Example: 30% missing gives "26-50". Each bucket's limit is just above its
                    // quarter, so 0.255 still counts as "0-25".
                    if (percentToRecover < 0.26f)
                    {
                        str = "0-25";
                    }
                    else if (percentToRecover < 0.51f)
                    {
                        str = "26-50";
                    }
                    else if (percentToRecover < 0.76f)
                    {
                        str = "51-75";
                    }
                    else
                    {
                        str = "76-100";
                    }
					MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Restore HP:" + str + ":" + this.SettingsID, cashToSpeedupHealth.Diamonds);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", cashToSpeedupHealth.Diamonds, "Restore HP", str);
                    EnviromentSoundProvider.Instance.OnRestorePetHealth();
                    if (callback != null)
                    {
                        callback();
                    }
                });
            },
            cashToSpeedupHealth.ToString()
        ).AddCloseActions(() =>
        {
            // Registered as a close action on the confirmation popup, so the cancel handler runs
            // when the popup closes, if one was given.
            if (healthSpeedUpCanceled != null)
            {
                healthSpeedUpCanceled();
            }
        }
        );
    }
    /// <summary>
    /// Sends the rounded time left computed by SpeedUpHealth, not the raw value.
    /// </summary>
    public Pet SpeedUpPetHealth(long timeLeft, Callbacks.EmptyCallback calback)
    {
        PetsManagement.SpeedUpPetHealt(ID, timeLeft, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }

    /// <summary>
    /// Asks the server to set the pet directly to the given level.
    /// </summary>
    public Pet LevelCheat(int level, Callbacks.EmptyCallback calback)
    {
        PetsManagement.SetPetLevel(ID, level, calback, MainController.Instance.RequestErrorHappened);
        return this;
    }
    
    public Color GetPetRarityColor()
    {
        return colorFromRarity.GetColor(rarity);
    }

    /// <summary>
    /// Joins the account id, the pet id and the given name with underscores, giving a key of the
    /// form account_pet_name that is specific to this account and pet.
    /// </summary>
    private string GetKey(string name)
    {
        return string.Format("{0}_{1}_{2}", Account.Instance.ID.ToString(), ID.ToString(), name);
    }
}
