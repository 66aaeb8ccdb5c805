/*
 * Holds every game setting in one lazily created instance, rebuilt from a JSON text that comes
 * from a saved copy, the shipped resource or a server reply. LoadSettings picks the text, Parse
 * rebuilds each table from it, and the store prices saved beside it are then laid over the money
 * packs. ParseSettings parses a server reply, then Save writes both the text and those prices to
 * persistent storage, so the next LoadSettings starts from them. Until Parse has run through, the
 * tables hold empty defaults and SettingsVersion is 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// The game settings (buildings, pets, abilities, packs, quests, level tables). They ship with the
/// game as Resources/Settings/settings, and the server sends newer ones (a reply with error code 1)
/// whenever the version in a request differs from its own; those are saved and read on the next
/// start.
/// </summary>
public class SettingsProvider
{
	/// <summary>
	/// A Resources path with no extension, as Resources.Load expects.
	/// </summary>
	private const string DEFAULT_SETTINGS = "Settings/settings";
	private const string SAVED_SETTINGS_FILE = "settings.json";
	/// <summary>
	/// One line per money pack, in the form "id=cost".
	/// </summary>
	private const string SAVED_PRICES_FILE = "settings_prices.txt";

	/// <summary>
	/// Set on first use of Instance; the private constructor keeps this the only instance.
	/// </summary>
	private static SettingsProvider _instance;
	public static SettingsProvider Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SettingsProvider();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The last text that Parse read through to the end; Save writes only this, so a text that
	/// failed to parse is never written.
	/// </summary>
	private string settingsText;

	/// <summary>
	/// Sent in every request; 0 means no settings are loaded.
	/// </summary>
	public int SettingsVersion { get; private set; }

	/// <summary>
	/// Keyed by building id; the per-building tables below are keyed by that building's level.
	/// </summary>
	public Dictionary<int, BuildingSettings> BuildingsSettings = new Dictionary<int, BuildingSettings>();
	public Dictionary<int, GymLevels> GymLevels = new Dictionary<int, GymLevels>();
	// Stables level -> (pet slots, max pet level; 0 = no cap).
	public Dictionary<int, KeyValuePair<int, int>> StablesSettings = new Dictionary<int, KeyValuePair<int, int>>();
	// Vault level -> (gold capacity, 0).
	public Dictionary<int, KeyValuePair<int, int>> VaultCapasity = new Dictionary<int, KeyValuePair<int, int>>();
	// Gold mine level -> (storage capacity, gold per hour).
	public Dictionary<int, KeyValuePair<int, int>> GoldMineSettings = new Dictionary<int, KeyValuePair<int, int>>();
	public Dictionary<int, VeterinarianSettings> VeterenarianLevels = new Dictionary<int, VeterinarianSettings>();
	// City hall level -> value.
	public Dictionary<int, int> MaxGuardianPets = new Dictionary<int, int>();
	/// <summary>
	/// City hall level -&gt; the "builders" value of that level.
	/// </summary>
	public Dictionary<int, int> CityHallBuildingsCanBuildSimuntaniuslyAtLevel = new Dictionary<int, int>();
	public Dictionary<int, int> CityHallGoldMineCapacity = new Dictionary<int, int>();
	/// <summary>
	/// Private; read through GetRaidSearchPricesForCityHallLevel, which gives 0 for a level not in
	/// the table.
	/// </summary>
	private Dictionary<int, int> raidSearchPrices = new Dictionary<int, int>();
	// Library level -> meta ids of the abilities it opens.
	public Dictionary<int, List<int>> LibraryLevels = new Dictionary<int, List<int>>();

	public Dictionary<int, BattleEffect> Effects = new Dictionary<int, BattleEffect>();
	public Dictionary<int, BattleAbility> Abilities = new Dictionary<int, BattleAbility>();
	/// <summary>
	/// Meta id -&gt; ability level -&gt; ability, so every level of one ability is reached from its
	/// meta id.
	/// </summary>
	public Dictionary<int, Dictionary<int, BattleAbility>> AbilitiesByMetaByLevel = new Dictionary<int, Dictionary<int, BattleAbility>>();
	public Dictionary<int, Dictionary<int, List<SympleSynergyRequirement>>> SynergyRequirements = new Dictionary<int, Dictionary<int, List<SympleSynergyRequirement>>>();
	// Pet level from which each ability slot is open, slot 1 first.
	private List<int> abilitySlotLevels = new List<int>();

	public Dictionary<int, PetClassModifier> PetClasses = new Dictionary<int, PetClassModifier>();
	public Dictionary<int, Pet> Pets = new Dictionary<int, Pet>();
	/// <summary>
	/// The Pets entries whose type is Shop; the same Pet objects, not copies.
	/// </summary>
	public Dictionary<int, Pet> ShopPets = new Dictionary<int, Pet>();
	public List<int> InitialPets = new List<int>();
	/// <summary>
	/// Keyed 1..n in the order of the "gallery" list.
	/// </summary>
	public Dictionary<int, GalleryPet> GalleryPets = new Dictionary<int, GalleryPet>();
	public Dictionary<int, PetLevelRequirement> PetLevelRequirement = new Dictionary<int, PetLevelRequirement>();
	// Chapter -> beast number -> beast.
	public Dictionary<int, Dictionary<int, Beast>> Beasts = new Dictionary<int, Dictionary<int, Beast>>();

	public Dictionary<int, BattlePack> BattlePacksSettings = new Dictionary<int, BattlePack>();
	public Dictionary<int, CashPack> MoneyPacksSettings = new Dictionary<int, CashPack>();
	public Dictionary<int, CashPack> DiamondPacksSettings = new Dictionary<int, CashPack>();
	public Dictionary<int, CashPack> GoldPacksSettings = new Dictionary<int, CashPack>();
	public Dictionary<int, ShieldPack> ShieldPacksSettings = new Dictionary<int, ShieldPack>();

	public Dictionary<int, RatingDivision> RatingDivisions = new Dictionary<int, RatingDivision>();
	public Dictionary<int, Quest> Quests = new Dictionary<int, Quest>();
	public QuestSettings QuestSettings = new QuestSettings();
	public FightSettings FightSettings = new FightSettings();
	public PetGuardsCoefficients PetGuardsCoefficients = new PetGuardsCoefficients();
	public LinksSettings LinksSettings = new LinksSettings();
	public ArenaSettings ArenaSettings = new ArenaSettings();
	public GoldPackSettingsKoeficientsHolder GoldPackSettingsKoeficientsHolder = new GoldPackSettingsKoeficientsHolder();
	public SlotPrice ExtraBeastFightPrice = new SlotPrice();
	public SlotPrice ExtraPetSlotPrice = new SlotPrice();
	public Cash ChangePetNamePrice = new Cash();

	/// <summary>
	/// Scalar values, set near the end of Parse from top-level keys of the JSON.
	/// </summary>
	public int MaxPetsLevel;
	public int MinPetLevelForRaid;
	public int MinPasswordLength;
	public int MaxPasswordLength;
	public int FightTurnTime;
	public int FightTurnMaxTime;
	public int JoinArenaTimeoutSec;
	public int RaidRefreshTimeout;
	public int TimeToWaitForAutostartRaid;
	public int LinkAccountAfterChapter;
	public int LinkAccountAfterBeast;

	private SettingsProvider()
	{
	}

	private static string SavedSettingsPath
	{
		get { return Path.Combine(Application.persistentDataPath, SAVED_SETTINGS_FILE); }
	}

	private static string SavedPricesPath
	{
		get { return Path.Combine(Application.persistentDataPath, SAVED_PRICES_FILE); }
	}

	/// <summary>
	/// Reads the saved settings, or the ones shipped with the game when none are saved.
	/// </summary>
	public void LoadSettings()
	{
		// A saved copy wins over the shipped one.
		string text = null;
		if (File.Exists(SavedSettingsPath))
		{
			text = File.ReadAllText(SavedSettingsPath);
		}
		else
		{
			var asset = Resources.Load<TextAsset>(DEFAULT_SETTINGS);
			if (asset != null)
			{
				text = asset.text;
			}
		}
		// Neither source gave text: nothing is parsed, so the tables and the version stay as they
		// were.
		if (text == null)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Settings, "no settings");
			return;
		}
		Parse(text);
		// Prices are laid over after Parse, so a saved store price replaces the Cost the settings
		// gave. The split stops at the first '=': "3=1=2" gives id 3 and cost "1=2". Lines with no
		// '=', a non-numeric id, or an id no longer among the money packs are skipped.
		if (File.Exists(SavedPricesPath))
		{
			foreach (var line in File.ReadAllLines(SavedPricesPath))
			{
				var parts = line.Split(new[] { '=' }, 2);
				int id;
				if (parts.Length == 2 && int.TryParse(parts[0], out id) && MoneyPacksSettings.ContainsKey(id))
				{
					MoneyPacksSettings[id].Cost = parts[1];
				}
			}
		}
	}

	/// <summary>
	/// Drops the saved copy, which gave no usable settings, and starts again from the shipped ones.
	/// </summary>
	public void ReloadSettings()
	{
		// File.Delete does not throw for a missing file, so this works whether or not a copy was
		// saved; with both files gone, LoadSettings falls back to the shipped resource.
		File.Delete(SavedSettingsPath);
		File.Delete(SavedPricesPath);
		LoadSettings();
	}

	/// <summary>
	/// The body of a reply with error code 1 is the server's settings.
	/// </summary>
	public void ParseSettings(RawResponce responce)
	{
		// Save runs after Parse; if parsing failed, settingsText still holds the earlier text that
		// parsed, and that is what gets written.
		Parse(responce.Message);
		Save();
	}

	/// <summary>
	/// Keeps the settings, and the store prices of the money packs, for the next start.
	/// </summary>
	public void Save()
	{
		// No settings have parsed yet, so there is nothing to keep.
		if (string.IsNullOrEmpty(settingsText))
		{
			return;
		}
		try
		{
			File.WriteAllText(SavedSettingsPath, settingsText);
			var prices = new List<string>();
			// Writes the "id=cost" lines that LoadSettings reads back.
			foreach (var pack in MoneyPacksSettings.Values)
			{
				prices.Add(pack.id + "=" + pack.Cost);
			}
			File.WriteAllLines(SavedPricesPath, prices);
		}
		catch (Exception ex)
		{
			// File errors are logged and not rethrown; the settings in memory stay in use.
			Logger.Log(LogMode.Error, LoggerLogType.Settings, ex);
		}
	}

	public int ReceivedXpOverTimeFormGym(int gymLevel, int hours)
	{
		// Throws KeyNotFoundException for a gym level missing from the table. Example: 40 xp per
		// hour over 3 hours gives 120.
		return GymLevels[gymLevel].xpPerHour * hours;
	}

	/// <summary>
	/// How many ability slots a pet of this level has.
	/// </summary>
	public int AvaibleAbilitySlotsAtPetLevel(int petLevel)
	{
		// Counts the slot levels at or below the pet level, so the list need not be sorted.
		// Example: slot levels [1, 5, 10] and pet level 7 give 2.
		return abilitySlotLevels.FindAll(level => level <= petLevel).Count;
	}

	/// <summary>
	/// The pet level at which slot slotNumber (from 1) opens; MaxPetsLevel + 1 for a slot that
	/// never opens.
	/// </summary>
	public int NextAvaibleAbilitySlotsAtPetLevel(int slotNumber)
	{
		// With slot levels [1, 5, 10], slot 2 gives 5 and slot 4 gives MaxPetsLevel + 1;
		// slotNumber must be at least 1, as slot 0 would index -1.
		return slotNumber <= abilitySlotLevels.Count ? abilitySlotLevels[slotNumber - 1] : MaxPetsLevel + 1;
	}

	/// <summary>
	/// Gold per account level that one raid search costs at this city hall level.
	/// </summary>
	public int GetRaidSearchPricesForCityHallLevel(int level)
	{
		return raidSearchPrices.ContainsKey(level) ? raidSearchPrices[level] : 0;
	}

	/// <summary>
	/// Replaces every value with those of the settings JSON. The version is taken last, so
	/// settings that fail to parse are not reported as current.
	/// </summary>
	private void Parse(string text)
	{
		try
		{
			// Any exception below, such as a duplicate key in one of the Add calls, goes to the
			// catch and skips the settingsText and version updates at the end.
			JsonData json = JsonMapper.ToObject(text);

			// Buildings come first because ParseAbilities reads the library's maxLevel from
			// BuildingsSettings.
			ParseBuildings(json["buildings"]);

			Effects = new Dictionary<int, BattleEffect>();
			// The effects JSON is an object keyed by effect id as a string, parsed to int for the
			// key.
			foreach (var item in json["effects"].Dictionary)
			{
				Effects.Add(int.Parse(item.Key), BattleEffect.Parse(int.Parse(item.Key), item.Value));
			}
			ParseAbilities(json["abilities"]);
			SynergyRequirements = SynergyFactory.Parse(json["synergies"]);
			abilitySlotLevels = new List<int>();
			foreach (JsonData level in json["abilitySlotLevels"].List)
			{
				abilitySlotLevels.Add((int)level);
			}

			PetClasses = new Dictionary<int, PetClassModifier>();
			foreach (JsonData jClass in json["petClasses"].List)
			{
				var petClass = PetClassModifier.Parse(jClass);
				PetClasses.Add(petClass.id, petClass);
			}
			// Beasts are built from entries of the pets list, so both lists are passed together.
			ParsePets(json["pets"], json["beasts"]);
			InitialPets = new List<int>();
			foreach (JsonData petId in json["initialPets"].List)
			{
				InitialPets.Add((int)petId);
			}
			GalleryPets = new Dictionary<int, GalleryPet>();
			foreach (JsonData jGalleryPet in json["gallery"].List)
			{
				// The key is the running count plus one: the first entry gets 1, the third gets 3.
				GalleryPets.Add(GalleryPets.Count + 1, new GalleryPet {
					PetID = (int)jGalleryPet["PetID"],
					PetPrefabId = (int)jGalleryPet["PetPrefabId"],
					Name = jGalleryPet["Name"] != null ? (string)jGalleryPet["Name"] : string.Empty
				});
			}

			BattlePacksSettings = new Dictionary<int, BattlePack>();
			foreach (JsonData jPack in json["battlePacks"].List)
			{
				var pack = BattlePack.Parse(jPack);
				BattlePacksSettings.Add(pack.bid, pack);
			}
			// The three cash pack kinds share ParsePacks and differ only in the parse function
			// passed.
			MoneyPacksSettings = ParsePacks(json["moneyPacks"], CashPack.ParseMoney);
			DiamondPacksSettings = ParsePacks(json["diamondPacks"], CashPack.ParseDiamonds);
			GoldPacksSettings = ParsePacks(json["goldPacks"], CashPack.ParseGold);
			ShieldPacksSettings = new Dictionary<int, ShieldPack>();
			foreach (JsonData jShield in json["shields"].List)
			{
				var shield = ShieldPack.Parse(jShield);
				ShieldPacksSettings.Add(shield.id, shield);
			}

			Quests = new Dictionary<int, Quest>();
			foreach (JsonData jQuest in json["quests"].List)
			{
				var quest = Quest.Parse(jQuest);
				Quests.Add(quest.id, quest);
			}
			QuestSettings = QuestSettings.Parse(json["questSettings"]);

			RatingDivisions = new Dictionary<int, RatingDivision>();
			foreach (JsonData jDivision in json["ratingDivisions"].List)
			{
				RatingDivisions.Add((int)jDivision["id"], new RatingDivision((int)jDivision["id"], (int)jDivision["minPoints"]));
			}

			FightSettings = ParseFightSettings(json["fight"]);
			PetGuardsCoefficients = ParseGuardsCoefficients(json["guards"]);
			LinksSettings = LinksSettings.Parse(json["links"]);
			ArenaSettings = ArenaSettings.Parse(json["arena"]);
			// These three read a string value and hand it to their own parser.
			GoldPackSettingsKoeficientsHolder = GoldPackSettingsKoeficientsHolder.Parse((string)json["goldPackCoefficients"]);
			ExtraBeastFightPrice = SlotPrice.Parse((string)json["extraBeastFightPrice"]);
			ExtraPetSlotPrice = SlotPrice.Parse((string)json["extraPetSlotPrice"]);
			ChangePetNamePrice = Cash.Parse(json["changePetNamePrice"]);

			MaxPetsLevel = (int)json["maxPetLevel"];
			MinPetLevelForRaid = (int)json["minPetLevelForRaid"];
			MinPasswordLength = (int)json["minPasswordLength"];
			MaxPasswordLength = (int)json["maxPasswordLength"];
			FightTurnTime = (int)json["fightTurnTime"];
			FightTurnMaxTime = (int)json["fightTurnMaxTime"];
			JoinArenaTimeoutSec = (int)json["joinArenaTimeoutSec"];
			RaidRefreshTimeout = (int)json["raidRefreshTimeout"];
			TimeToWaitForAutostartRaid = (int)json["timeToWaitForAutostartRaid"];
			LinkAccountAfterChapter = (int)json["linkAccountAfterChapter"];
			LinkAccountAfterBeast = (int)json["linkAccountAfterBeast"];

			// Set last, so only a text that parsed through every step above replaces settingsText
			// and the version sent with requests.
			settingsText = text;
			SettingsVersion = (int)json["version"];
		}
		catch (Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Settings, ex);
		}
	}

	/// <summary>
	/// Each level entry holds, besides price, time and requirements, the values of that
	/// building's own table: gym 1, city hall 2, stables 5, veterinarian 6, vault 7, gold mines 20.
	/// </summary>
	private void ParseBuildings(JsonData jBuildings)
	{
		// Every table is rebuilt from empty, so no level from an earlier settings text remains.
		BuildingsSettings = new Dictionary<int, BuildingSettings>();
		GymLevels = new Dictionary<int, GymLevels>();
		StablesSettings = new Dictionary<int, KeyValuePair<int, int>>();
		VaultCapasity = new Dictionary<int, KeyValuePair<int, int>>();
		GoldMineSettings = new Dictionary<int, KeyValuePair<int, int>>();
		VeterenarianLevels = new Dictionary<int, VeterinarianSettings>();
		MaxGuardianPets = new Dictionary<int, int>();
		CityHallBuildingsCanBuildSimuntaniuslyAtLevel = new Dictionary<int, int>();
		CityHallGoldMineCapacity = new Dictionary<int, int>();
		raidSearchPrices = new Dictionary<int, int>();

		foreach (JsonData jBuilding in jBuildings.List)
		{
			var building = BuildingSettings.Parse(jBuilding);
			BuildingsSettings.Add(building.id, building);
			// Levels are JSON object keys, so they arrive as strings and are parsed to int.
			foreach (var item in jBuilding["levels"].Dictionary)
			{
				int level = int.Parse(item.Key);
				JsonData jLevel = item.Value;
				// A building id not listed here goes into BuildingsSettings only.
				switch (building.id)
				{
					case 1:
						GymLevels.Add(level, global::GymLevels.Parse(jLevel));
						break;
					case 2:
						CityHallBuildingsCanBuildSimuntaniuslyAtLevel.Add(level, (int)jLevel["builders"]);
						CityHallGoldMineCapacity.Add(level, (int)jLevel["goldMines"]);
						MaxGuardianPets.Add(level, (int)jLevel["guardians"]);
						raidSearchPrices.Add(level, (int)jLevel["raidSearchPrice"]);
						break;
					case 5:
						StablesSettings.Add(level, new KeyValuePair<int, int>((int)jLevel["petSlots"], (int)jLevel["maxPetLevel"]));
						break;
					case 6:
						VeterenarianLevels.Add(level, VeterinarianSettings.Parse(jLevel));
						break;
					case 7:
						// The vault level has only a capacity; the second value is always 0.
						VaultCapasity.Add(level, new KeyValuePair<int, int>((int)jLevel["capacity"], 0));
						break;
					case 20:
						GoldMineSettings.Add(level, new KeyValuePair<int, int>((int)jLevel["capacity"], (int)jLevel["goldPerHour"]));
						break;
				}
			}
		}
	}

	/// <summary>
	/// One entry per ability level. The library opens a meta id at the library level its first
	/// level requires; beast abilities are not in the library.
	/// </summary>
	private void ParseAbilities(JsonData jAbilities)
	{
		Abilities = new Dictionary<int, BattleAbility>();
		AbilitiesByMetaByLevel = new Dictionary<int, Dictionary<int, BattleAbility>>();
		LibraryLevels = new Dictionary<int, List<int>>();
		// The library is building 8; every level from 1 to its maxLevel gets a list, empty when no
		// ability opens there.
		if (BuildingsSettings.ContainsKey(8))
		{
			for (int level = 1; level <= BuildingsSettings[8].maxLevel; level++)
			{
				LibraryLevels.Add(level, new List<int>());
			}
		}

		foreach (JsonData jAbility in jAbilities.List)
		{
			var requires = new List<int>();
			foreach (JsonData id in jAbility["requires"].List)
			{
				requires.Add((int)id);
			}
			var effects = new List<int>();
			foreach (JsonData id in jAbility["effects"].List)
			{
				effects.Add((int)id);
			}
			int abilityId = (int)jAbility["id"];
			// The "type" text must match an AbilityType name exactly, as Enum.Parse is
			// case-sensitive here and throws otherwise.
			var ability = new BattleAbility(abilityId.ToString(), abilityId, (int)jAbility["metaId"], (int)jAbility["level"],
				(int)jAbility["petLevel"], (int)jAbility["libraryLevel"],
				(AbilityType)Enum.Parse(typeof(AbilityType), (string)jAbility["type"]),
				(int)jAbility["cooldown"], (int)jAbility["mana"], (int)jAbility["researchTime"], Cash.Parse(jAbility["price"]),
				requires, effects, (bool)jAbility["beastAbility"], (int)jAbility["beast"], (int)jAbility["chapter"]);

			Abilities.Add(ability.AbilityId, ability);
			if (!AbilitiesByMetaByLevel.ContainsKey(ability.MetaId))
			{
				AbilitiesByMetaByLevel.Add(ability.MetaId, new Dictionary<int, BattleAbility>());
			}
			// A second entry with the same meta id and level throws here.
			AbilitiesByMetaByLevel[ability.MetaId].Add(ability.Level, ability);
			// Only the first level of each non-beast ability adds its meta id, so a meta id
			// appears once. Example: meta id 12 with levels 1 to 3 and library level 2 puts 12 in
			// LibraryLevels[2] once; a library level outside 1..maxLevel gets its list here.
			if (ability.Level == 1 && !ability.BeastAbility)
			{
				if (!LibraryLevels.ContainsKey(ability.LibraryLevelRequired))
				{
					LibraryLevels.Add(ability.LibraryLevelRequired, new List<int>());
				}
				LibraryLevels[ability.LibraryLevelRequired].Add(ability.MetaId);
			}
		}
	}

	/// <summary>
	/// Pets are keyed by settings id; each carries its level-up table under "levelUp". A beast is
	/// a pet of the list, parsed again so that it gets a Pet of its own.
	/// </summary>
	private void ParsePets(JsonData jPets, JsonData jBeasts)
	{
		Pets = new Dictionary<int, Pet>();
		ShopPets = new Dictionary<int, Pet>();
		PetLevelRequirement = new Dictionary<int, PetLevelRequirement>();
		// Raw JSON by settings id, kept so each beast can parse a Pet of its own from it.
		var jPetsById = new Dictionary<int, JsonData>();
		foreach (JsonData jPet in jPets.List)
		{
			var pet = Pet.Parse(jPet);
			Pets.Add(pet.SettingsID, pet);
			jPetsById.Add(pet.SettingsID, jPet);
			// Shop pets are the same objects as in Pets.
			if (pet.type == PetType.Shop)
			{
				ShopPets.Add(pet.SettingsID, pet);
			}
			if (jPet["levelUp"] != null)
			{
				PetLevelRequirement.Add(pet.SettingsID, global::PetLevelRequirement.Parse(jPet["levelUp"]));
			}
		}

		Beasts = new Dictionary<int, Dictionary<int, Beast>>();
		foreach (JsonData jBeast in jBeasts.List)
		{
			int chapter = (int)jBeast["chapter"];
			if (!Beasts.ContainsKey(chapter))
			{
				Beasts.Add(chapter, new Dictionary<int, Beast>());
			}
			// Each beast gets a new Pet parsed from the same JSON rather than the one in Pets. A
			// petId missing from the pets list throws KeyNotFoundException, which ends Parse in
			// its catch.
			Beasts[chapter].Add((int)jBeast["beast"], Beast.Parse(Pet.Parse(jPetsById[(int)jBeast["petId"]]), jBeast["reward"]));
		}
	}

	/// <summary>
	/// Keyed by each pack's id; a duplicate id throws from Add.
	/// </summary>
	private static Dictionary<int, CashPack> ParsePacks(JsonData jPacks, Func<JsonData, CashPack> parse)
	{
		var packs = new Dictionary<int, CashPack>();
		foreach (JsonData jPack in jPacks.List)
		{
			var pack = parse(jPack);
			packs.Add(pack.id, pack);
		}
		return packs;
	}

	/// <summary>
	/// Keys missing from the JSON keep the defaults of FightSettings.
	/// </summary>
	private static FightSettings ParseFightSettings(JsonData jFight)
	{
		var fight = new FightSettings();
		// Each line takes the JSON value when present; otherwise the field keeps the value a new
		// FightSettings starts with.
		fight.baseBeastsFightsPerDay = jFight["baseBeastsFightsPerDay"] != null ? (int)jFight["baseBeastsFightsPerDay"] : fight.baseBeastsFightsPerDay;
		fight.maxBeastsFightsPerDay = jFight["maxBeastsFightsPerDay"] != null ? (int)jFight["maxBeastsFightsPerDay"] : fight.maxBeastsFightsPerDay;
		fight.fightRestoreCoefficient = jFight["fightRestoreCoefficient"] != null ? (int)jFight["fightRestoreCoefficient"] : fight.fightRestoreCoefficient;
		fight.fightBeastsRegenerationMinutes = jFight["fightBeastsRegenerationMinutes"] != null ? (int)jFight["fightBeastsRegenerationMinutes"] : fight.fightBeastsRegenerationMinutes;
		fight.manaRegenerationCoef = jFight["manaRegenerationCoef"] != null ? (float)jFight["manaRegenerationCoef"] : fight.manaRegenerationCoef;
		fight.maxManaRegeneration = jFight["maxManaRegeneration"] != null ? (float)jFight["maxManaRegeneration"] : fight.maxManaRegeneration;
		fight.autoFightPrice = jFight["autoFightPrice"] != null ? Cash.Parse(jFight["autoFightPrice"]) : fight.autoFightPrice;
		return fight;
	}

	/// <summary>
	/// Keys missing from the JSON keep the defaults of PetGuardsCoefficients.
	/// </summary>
	private static PetGuardsCoefficients ParseGuardsCoefficients(JsonData jGuards)
	{
		var guards = new PetGuardsCoefficients();
		// Same pattern as ParseFightSettings, with every value read as a float.
		guards.VaultCoefK = jGuards["VaultCoefK"] != null ? (float)jGuards["VaultCoefK"] : guards.VaultCoefK;
		guards.VaultCoefMax = jGuards["VaultCoefMax"] != null ? (float)jGuards["VaultCoefMax"] : guards.VaultCoefMax;
		guards.GoldMineCoefK = jGuards["GoldMineCoefK"] != null ? (float)jGuards["GoldMineCoefK"] : guards.GoldMineCoefK;
		guards.GoldMineCoefMax = jGuards["GoldMineCoefMax"] != null ? (float)jGuards["GoldMineCoefMax"] : guards.GoldMineCoefMax;
		guards.BasicProtectedGoldPercentage = jGuards["BasicProtectedGoldPercentage"] != null ? (float)jGuards["BasicProtectedGoldPercentage"] : guards.BasicProtectedGoldPercentage;
		guards.MiningProtection = jGuards["MiningProtection"] != null ? (float)jGuards["MiningProtection"] : guards.MiningProtection;
		return guards;
	}
}
