/*
 * Each public method turns the reply string into a LitJson tree with JsonMapper.ToObject and walks
 * it to build its result. Arrays are iterated directly, and maps go through the object's
 * Dictionary. The four Get helpers at the end return the empty string, 0, false or
 * DateTime.MinValue wherever a key reads as null, so one reader can take both full and sparse
 * replies. ReadAccount serves the sign-in, preview and buildings replies. Besides the AccountInfo
 * it returns, it writes shared state: quests and quest rewards on Account.Instance, and research
 * end times on the settings abilities.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Profile;

/// <summary>
/// Reads the server's reply JSON into the client's types. Lists come as JSON arrays; times as the
/// longs that TimeUtil.LongToTime decodes. A sign-in or sign-up reply is the account with "token"
/// and "isAdmin" added, and reading it saves the profile.
/// </summary>
public static class ServerResponceDeserializing
{
	#region Account

	public static AccountInfo ReadAccountFromServerResponce(string responce)
	{
		JsonData jAccount = JsonMapper.ToObject(responce);
		AccountInfo info = ReadAccount(jAccount);
		// Only sign-in and sign-up replies carry a token; any other account reply is returned
		// without touching the saved profile.
		if (jAccount["token"] != null)
		{
			ProfileManager.ProcessProfile(info.name, info.nameTag, (string)jAccount["token"], info.id, GetBool(jAccount, "isAdmin"));
		}
		return info;
	}

	/// <summary>
	/// Another player's account as their preview shows it: the same keys, fewer of them filled.
	/// </summary>
	public static AccountInfo ReadShortAccountFromServerResponce(string responce)
	{
		return ReadAccount(JsonMapper.ToObject(responce));
	}

	/// <summary>
	/// Fills a new AccountInfo one key at a time. Enum names such as the wins keys and battleType
	/// go through Enum.Parse, which throws ArgumentException for a name the enum lacks, so one
	/// unknown name ends the whole read.
	/// </summary>
	private static AccountInfo ReadAccount(JsonData j)
	{
		var info = new AccountInfo();
		info.id = GetString(j, "id");
		info.name = GetString(j, "name");
		info.nameTag = GetString(j, "nameTag");
		info.email = GetString(j, "email");
		info.level = GetInt(j, "level");
		info.xp = GetInt(j, "xp");
		info.rating = GetInt(j, "rating");
		info.globalRank = GetInt(j, "globalRank");
		info.maxGold = GetInt(j, "maxGold");
		info.donations = GetInt(j, "donations");
		info.cash = Cash.Parse(j["cash"]);
		if (j["wins"] != null)
		{
			foreach (var win in j["wins"].Dictionary)
			{
				// Each key is a WinsTypes name and each value a count, so {"<name>": 3} sets that
				// entry of wins to 3.
				info.wins[(WinsTypes)Enum.Parse(typeof(WinsTypes), win.Key)] = (int)win.Value;
			}
		}
		info.fightId = GetString(j, "fightId");
		if (j["battleType"] != null)
		{
			info.battleType = (BattleType)Enum.Parse(typeof(BattleType), (string)j["battleType"]);
		}
		info.raided = GetBool(j, "raided");
		info.extraPetSlots = GetInt(j, "extraPetSlots");
		info.extraBeastSlots = GetInt(j, "extraBeastSlots");
		info.favouritePetId = GetString(j, "favouritePetId");
		info.equippedBattlepack = GetInt(j, "equippedBattlepack");
		info.isSubscribeActive = GetBool(j, "isSubscribeActive");
		if (j["cityGuardPetIds"] != null)
		{
			foreach (JsonData petId in j["cityGuardPetIds"])
			{
				info.cityGuardPetIds.Add((string)petId);
			}
		}
		JsonData jClientData = j["clientData"];
		if (jClientData != null)
		{
			info.clientData.TutorialState = GetInt(jClientData, "TutorialState");
			// Here a null flag counts as unlocked, the opposite of GetBool's default, so only an
			// explicit false locks raid or arena.
			info.clientData.RaidUnlocked = jClientData["RaidUnlocked"] == null || (bool)jClientData["RaidUnlocked"];
			info.clientData.ArenaUnlocked = jClientData["ArenaUnlocked"] == null || (bool)jClientData["ArenaUnlocked"];
		}
		if (j["abilities"] != null)
		{
			// The account holds which abilities it researched and when each research ends; the
			// rest of an ability comes from the settings.
			foreach (JsonData jAbility in j["abilities"])
			{
				int abilityId = (int)jAbility["abilityId"];
				// Abilities that the settings do not know are logged and skipped, so the account
				// holds only abilities it can build a copy of.
				if (!SettingsProvider.Instance.Abilities.ContainsKey(abilityId))
				{
					Logger.Log(LogMode.Error, LoggerLogType.Parsing, "No ability in settings ", abilityId);
					continue;
				}
				BattleAbility ability = SettingsProvider.Instance.Abilities[abilityId].Copy();
				ability.ComlitedAt = GetTime(jAbility, "completedAt");
				// The library's cards hold the settings abilities and read the research time from them too.
				SettingsProvider.Instance.Abilities[abilityId].ComlitedAt = ability.ComlitedAt;
				info.abilities[abilityId] = ability;
			}
		}
		if (j["battlePacks"] != null)
		{
			foreach (JsonData jPack in j["battlePacks"])
			{
				BattlePack pack = BattlePack.Parse(jPack);
				info.battlePacks[pack.id] = pack;
			}
		}
		// Only the player's own account carries "quests": {"questId": the quest as the settings give
		// it, with "state" and "endsAt"}. Pet.Parse looks the pets' quests up there, so they come first.
		if (j["quests"] != null)
		{
			// Clearing first makes this reply replace the whole quest list, so quests the server
			// dropped disappear; a reply without "quests" leaves the old list as it was.
			Account.Instance.AvaibleQuests.Clear();
			foreach (var jQuest in j["quests"].Dictionary)
			{
				Quest quest = Quest.Parse(jQuest.Value);
				quest.idInPlayerList = jQuest.Key;
				quest.State = (QuestState)Enum.Parse(typeof(QuestState), (string)jQuest.Value["state"]);
				quest.endsAt = GetTime(jQuest.Value, "endsAt");
				Account.Instance.AvaibleQuests[jQuest.Key] = quest;
			}
		}
		// With the quests: {"questId": succeeded} of the quests just completed, and when the next
		// quests come.
		if (j["questsRewards"] != null)
		{
			// These are cleared in the same way, so only the rewards named in this reply remain.
			Account.Instance.QuestsRewards.Clear();
			foreach (var jReward in j["questsRewards"].Dictionary)
			{
				Account.Instance.QuestsRewards[jReward.Key] = (bool)jReward.Value;
			}
		}
		if (j["questsWillBeAvaibleIn"] != null)
		{
			Account.Instance.QuestsWillBeAvaibleIn = GetTime(j, "questsWillBeAvaibleIn");
		}
		if (j["pets"] != null)
		{
			foreach (JsonData jPet in j["pets"])
			{
				Pet pet = Pet.Parse(jPet);
				// A pet in the gym: {"training": {"startedAt", "endsAt", "xpPerHour"}}.
				if (jPet["training"] != null)
				{
					pet.StateStartTime = GetTime(jPet["training"], "startedAt");
					pet.StateParameterValue = (int)jPet["training"]["xpPerHour"];
					DateTime endsAt = GetTime(jPet["training"], "endsAt");
					// A training whose end has passed is ready to collect. With endsAt at 12:00,
					// TimeUtil.Now at 11:55 gives Gyming and 12:05 gives GymingReadyToCollect;
					// equal times count as ready.
					pet.SetState(endsAt > TimeUtil.Now ? PetState.Gyming : PetState.GymingReadyToCollect, endsAt);
				}
				// If pets repeat an ID, the later one in the array replaces the earlier.
				info.pets[pet.ID] = pet;
			}
		}
		if (j["seasonRewards"] != null)
		{
			foreach (JsonData jReward in j["seasonRewards"])
			{
				info.seasonRewards.Add(SeasonReward.Parse(jReward));
			}
		}
		info.beastsRegenerationEndsAt = GetTime(j, "beastsRegenerationEndsAt");
		info.tickDuration = j["tickDuration"] != null ? (long)j["tickDuration"] : 0;
		// A null countryIso keeps AccountInfo's own initial value instead of the empty string that
		// GetString would give.
		info.countryIso = j["countryIso"] != null ? (string)j["countryIso"] : info.countryIso;
		info.inviterId = GetString(j, "inviterId");
		info.inviterName = GetString(j, "inviterName");
		info.inviterTag = GetString(j, "inviterTag");
		info.achievementPoints = GetInt(j, "achievementPoints");
		if (j["achievementProgress"] != null)
		{
			foreach (JsonData jAchievement in j["achievementProgress"])
			{
				Achievement achievement = Achievement.Parse(jAchievement);
				info.achievementProgress[achievement.AchievementId] = achievement;
			}
		}
		if (j["seenPetPrefabs"] != null)
		{
			foreach (JsonData prefabId in j["seenPetPrefabs"])
			{
				info.seenPetPrefabs.Add((int)prefabId);
			}
		}
		info.lastChapterOpenned = GetInt(j, "lastChapterOpenned");
		info.lastBeastOpenned = GetInt(j, "lastBeastOpenned");
		if (j["beastsStars"] != null)
		{
			foreach (JsonData jStars in j["beastsStars"])
			{
				// Stars are keyed by the chapter and beast pair: {"chapter":2,"beast":5,"stars":3}
				// stores 3 under (2, 5).
				info.beastsStars[new KeyValuePair<int, int>((int)jStars["chapter"], (int)jStars["beast"])] = (int)jStars["stars"];
			}
		}
		info.searchFriendFight = GetBool(j, "searchFriendFight");
		info.shieldEndsAt = GetTime(j, "shieldEndsAt");
		if (j["shieldCooldown"] != null)
		{
			foreach (JsonData jShield in j["shieldCooldown"])
			{
				// Each entry maps a shield id to the time its cooldown lasts until.
				info.shieldCooldown[(int)jShield["shieldId"]] = GetTime(jShield, "until");
			}
		}
		info.lastAction = GetTime(j, "lastAction");
		return info;
	}

	#endregion

	/// <summary>
	/// {"buildings":[{"spotId","id","level","completedAt"}], "account": the account or null}.
	/// </summary>
	public static KeyValuePair<List<Building>, AccountInfo> GetBuildingsFromServerResponce(string responce)
	{
		JsonData j = JsonMapper.ToObject(responce);
		var buildings = new List<Building>();
		foreach (JsonData jBuilding in j["buildings"])
		{
			// A null completedAt passes 0L to Building as a raw long, not decoded to a DateTime.
			var building = new Building((int)jBuilding["spotId"], (int)jBuilding["id"], (int)jBuilding["level"], jBuilding["completedAt"] != null ? (long)jBuilding["completedAt"] : 0L);
			// A gold mine: when it last started mining, and what it holds and mines at its level.
			if (jBuilding["timeStarted"] != null)
			{
				// When timeStarted is present, capacity and goldPerHour are cast directly, so the
				// reply must carry them as well.
				building.SetGoldMineDate((long)jBuilding["timeStarted"], (int)jBuilding["capacity"], (int)jBuilding["goldPerHour"]);
			}
			buildings.Add(building);
		}
		// A null "account" gives a null Value, and then none of ReadAccount's writes to shared
		// state happen.
		return new KeyValuePair<List<Building>, AccountInfo>(buildings, j["account"] != null ? ReadAccount(j["account"]) : null);
	}

	#region Battle

	public static TurnFightData GetTurnFightDataFromServerResponce(string responce)
	{
		JsonData j = JsonMapper.ToObject(responce);
		var data = new TurnFightData();
		// A null turnStartedAt keeps TurnFightData's initial value rather than GetTime's
		// DateTime.MinValue.
		data.turnStartedAt = j["turnStartedAt"] != null ? GetTime(j, "turnStartedAt") : data.turnStartedAt;
		data.IsTutorial = GetBool(j, "isTutorial");
		data.IsRecconectData = GetBool(j, "reconnect");
		data.userTurnId = GetString(j, "userTurnId");
		data.turnNumber = GetInt(j, "turnNumber");
		data.endOfFight = GetBool(j, "endOfFight");
		data.victoryRank = GetInt(j, "victoryRank");
		data.damagePersantage = j["damagePercentage"] != null ? (float)j["damagePercentage"] : 0f;
		// Without a reward object the award fields keep their initial values; inside it, a null
		// petId reads as 0.
		if (j["reward"] != null)
		{
			data.awardCash = Cash.Parse(j["reward"]["cash"]);
			data.awardXp = GetInt(j["reward"], "xp");
			data.awardPetId = GetInt(j["reward"], "petId");
		}
		data.completeReasonStr = GetString(j, "completeReason");
		if (j["fightType"] != null)
		{
			data.logType = (FightLogType)Enum.Parse(typeof(FightLogType), (string)j["fightType"]);
		}
		data.jackpot = Cash.Parse(j["jackpot"]);
		data.rating = GetInt(j, "rating");
		// Turn effects and lingering effects fill separate lists; ReadEffects adds nothing for
		// null.
		ReadEffects(j["effects"], data.effects);
		ReadEffects(j["appliedEffects"], data.appliedEffects);
		if (j["revealedAbilities"] != null)
		{
			foreach (JsonData jRevealed in j["revealedAbilities"])
			{
				data.rewealeadAbilities.Add(new KeyValuePair<int, int>((int)jRevealed["abilityId"], (int)jRevealed["position"]));
			}
		}
		// A null player or enemy object leaves that fighter's data as it was built.
		ReadFighter(j["player"], data.player);
		ReadFighter(j["enemy"], data.enemy);
		// ProcessEffects runs last, after both fighters and both effect lists are filled.
		data.ProcessEffects();
		return data;
	}

	private static void ReadEffects(JsonData jEffects, List<BattleEffect> effects)
	{
		if (jEffects == null)
		{
			return;
		}
		foreach (JsonData jEffect in jEffects)
		{
			effects.Add(ReadTurnEffect(jEffect));
		}
	}

	/// <summary>
	/// A turn's effect: the settings form, with who used it on whom ("byId", "toId"), the ability, its change of
	/// the pets ("influence": health, mana, stamina, initiative, critical), a lingering effect's "localId" and
	/// "roundsLeft", "blocked", and the effects an effect of id -4 completes ("affectedEffects").
	/// </summary>
	private static BattleEffect ReadTurnEffect(JsonData j)
	{
		// BattleEffect.Parse gets the id and the same JSON object, and the per-turn keys below are
		// then set on its result.
		BattleEffect effect = BattleEffect.Parse((int)j["id"], j);
		effect.abilityId = GetInt(j, "abilityId");
		effect.byId = GetString(j, "byId");
		effect.toId = GetString(j, "toId");
		effect.localId = GetInt(j, "localId");
		effect.roundsLeft = GetInt(j, "roundsLeft");
		effect.BeenBlocked = GetBool(j, "blocked");
		if (j["influence"] != null)
		{
			JsonData i = j["influence"];
			// Influence keys that read as null count as 0 or false, so {"health": -12} changes
			// health by -12 and nothing else.
			effect.Influance = new PetStatsInfluance(GetInt(i, "health"), GetInt(i, "mana"), GetInt(i, "stamina"), GetInt(i, "initiative"), GetBool(i, "critical"));
		}
		if (j["affectedEffects"] != null)
		{
			foreach (JsonData id in j["affectedEffects"])
			{
				effect.affectedEffects.Add((int)id);
			}
		}
		return effect;
	}

	/// <summary>
	/// {"status", "name", "pet", "abilities":[ability ids, or {"id", "cooldown": own turns it still waits}],
	/// "activeAbilities":[meta ids that can be used now], "manaRegen": the mana each of its turns begins with}.
	/// </summary>
	private static void ReadFighter(JsonData j, PlayerFightData fighter)
	{
		// Returning early here also skips resetting abils and activeAblis, so a null fighter keeps
		// its earlier lists.
		if (j == null)
		{
			return;
		}
		fighter.status = GetString(j, "status");
		fighter.pet = j["pet"] != null ? Pet.Parse(j["pet"]) : null;
		if (fighter.pet != null)
		{
			fighter.pet.AccountName = GetString(j, "name");
			fighter.pet.Stats.ManaRegenValue = GetInt(j, "manaRegen");
		}
		fighter.abils = new List<BattleAbility>();
		if (j["abilities"] != null)
		{
			foreach (JsonData jAbility in j["abilities"])
			{
				// An entry whose Dictionary is non-null is read as the object form, any other as a
				// bare id. So 7 gives ability 7 with cooldown 0, and {"id":7,"cooldown":2} gives
				// cooldown 2.
				int abilityId = jAbility.Dictionary != null ? (int)jAbility["id"] : (int)jAbility;
				// Ids missing from the settings are dropped here without a log, unlike in
				// ReadAccount.
				if (SettingsProvider.Instance.Abilities.ContainsKey(abilityId))
				{
					BattleAbility ability = SettingsProvider.Instance.Abilities[abilityId].Copy();
					ability.Cooldown = jAbility.Dictionary != null ? GetInt(jAbility, "cooldown") : 0;
					fighter.abils.Add(ability);
				}
			}
		}
		fighter.activeAblis = new List<int>();
		if (j["activeAbilities"] != null)
		{
			foreach (JsonData abilityId in j["activeAbilities"])
			{
				fighter.activeAblis.Add((int)abilityId);
			}
		}
	}

	/// <summary>
	/// {"fightId": "..."}
	/// </summary>
	public static string ParseFightId(string responce)
	{
		return GetString(JsonMapper.ToObject(responce), "fightId");
	}

	public static ArenaMatch ParseArenaMatch(string responce)
	{
		return ArenaMatch.Parse(JsonMapper.ToObject(responce));
	}

	/// <summary>
	/// {"accountId": the player who refused}
	/// </summary>
	public static string ParseRefuseResponce(string responce)
	{
		return GetString(JsonMapper.ToObject(responce), "accountId");
	}

	public static List<RaidPlayer> GetAvaibleForRaidPlayersFromServerResponce(string responce)
	{
		var players = new List<RaidPlayer>();
		// The reply is a bare JSON array with one object per player.
		foreach (JsonData jPlayer in JsonMapper.ToObject(responce))
		{
			players.Add(RaidPlayer.Parse(jPlayer));
		}
		return players;
	}

	/// <summary>
	/// {"accountId": available, ...}
	/// </summary>
	public static Dictionary<string, bool> GetCheckAvailableForRaidPlayersFromServerResponce(string responce)
	{
		var result = new Dictionary<string, bool>();
		foreach (var item in JsonMapper.ToObject(responce).Dictionary)
		{
			// Each value must be a JSON boolean for this cast.
			result[item.Key] = (bool)item.Value;
		}
		return result;
	}

	public static List<FightLog> ParseFightLogs(string responce)
	{
		var logs = new List<FightLog>();
		foreach (JsonData jLog in JsonMapper.ToObject(responce))
		{
			logs.Add(FightLog.Parse(jLog));
		}
		return logs;
	}

	#endregion

	#region Friends and leaderboards

	public static List<Friend> GetFriendList(string responce)
	{
		var friends = new List<Friend>();
		foreach (JsonData jFriend in JsonMapper.ToObject(responce))
		{
			friends.Add(Friend.Parse(jFriend));
		}
		return friends;
	}

	public static List<FriendRequest> GetFriendRequests(string responce)
	{
		var requests = new List<FriendRequest>();
		foreach (JsonData jRequest in JsonMapper.ToObject(responce))
		{
			requests.Add(FriendRequest.Parse(jRequest));
		}
		return requests;
	}

	/// <summary>
	/// {"&lt;LeaderboardRecordType&gt;": [{"rank","accountId","name","nameTag","countryIso","rating"}], ...};
	/// the records of the Friends board are the player's friends.
	/// </summary>
	public static Dictionary<LeaderboardRecordType, List<LeaderboardRecord>> ParseLeaderboards(string responce)
	{
		var boards = new Dictionary<LeaderboardRecordType, List<LeaderboardRecord>>();
		foreach (var jBoard in JsonMapper.ToObject(responce).Dictionary)
		{
			// Each top-level key must name a LeaderboardRecordType, or Enum.Parse throws and no
			// boards are returned.
			var type = (LeaderboardRecordType)Enum.Parse(typeof(LeaderboardRecordType), jBoard.Key);
			var records = new List<LeaderboardRecord>();
			foreach (JsonData r in jBoard.Value)
			{
				records.Add(new LeaderboardRecord(GetInt(r, "rank"), GetString(r, "accountId"), GetString(r, "name"), GetString(r, "nameTag"), GetString(r, "countryIso"), GetInt(r, "rating"), type == LeaderboardRecordType.Friends));
			}
			boards[type] = records;
		}
		return boards;
	}

	#endregion

	#region Shop and seasons

	/// <summary>
	/// An array of packs, keyed here by pack id.
	/// </summary>
	public static Dictionary<string, BattlePack> GetBattlePackShopFromServerResponce(string responce)
	{
		var packs = new Dictionary<string, BattlePack>();
		foreach (JsonData jPack in JsonMapper.ToObject(responce))
		{
			BattlePack pack = BattlePack.Parse(jPack);
			// If a pack id repeats, the last pack in the array is the one kept.
			packs[pack.id] = pack;
		}
		return packs;
	}

	public static List<JackpotRecord> GetJackpotList(string responce)
	{
		var jackpots = new List<JackpotRecord>();
		foreach (JsonData jJackpot in JsonMapper.ToObject(responce))
		{
			jackpots.Add(JackpotRecord.Parse(jJackpot));
		}
		return jackpots;
	}

	public static List<ActiveSeasonRecord> GetSeasonsList(string responce)
	{
		var seasons = new List<ActiveSeasonRecord>();
		foreach (JsonData jSeason in JsonMapper.ToObject(responce))
		{
			seasons.Add(ActiveSeasonRecord.Parse(jSeason));
		}
		return seasons;
	}

	public static List<PurchaseRecord> GetPurchasesList(string responce)
	{
		var purchases = new List<PurchaseRecord>();
		foreach (JsonData jPurchase in JsonMapper.ToObject(responce))
		{
			purchases.Add(PurchaseRecord.Parse(jPurchase));
		}
		return purchases;
	}

	/// <summary>
	/// {"paymentId": "..."}
	/// </summary>
	public static string GetPEDsShopPayload(string responce)
	{
		return GetString(JsonMapper.ToObject(responce), "paymentId");
	}

	#endregion

	private static string GetString(JsonData j, string key)
	{
		// A null value gives string.Empty rather than null, so callers can show or compare the
		// result directly.
		return j[key] != null ? (string)j[key] : string.Empty;
	}

	private static int GetInt(JsonData j, string key)
	{
		// A null value gives 0, so counts and levels left out of a sparse reply read as zero.
		return j[key] != null ? (int)j[key] : 0;
	}

	private static bool GetBool(JsonData j, string key)
	{
		return j[key] != null && (bool)j[key];
	}

	private static DateTime GetTime(JsonData j, string key)
	{
		// A null value gives DateTime.MinValue, which is earlier than any real time, so
		// comparisons such as the training check treat it as long past.
		return j[key] != null ? TimeUtil.LongToTime((long)j[key]) : DateTime.MinValue;
	}
}
