// Stands in for the server's quest, achievement and leaderboard services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	/// <summary>
	/// One quest in a player's list: a settings quest under an id of its own, with the pets sent on it,
	/// when it ends and the chance of success those pets gave it.
	/// </summary>
	public class QuestRun
	{
		public string Id;
		public int QuestId;
		public bool Started;
		public DateTime EndsAt = DateTime.MinValue;
		public List<string> PetIds = new List<string>();
		public double Chance;
	}

	public static class QuestHandlers
	{
		/// <summary>
		/// Seconds of questing that one diamond speeds up, as the client's TimeUtil.TimeToCash counts them.
		/// </summary>
		public const int SECONDS_PER_DIAMOND = 600;

		public static Random Random = new Random();

		public static void Register(GameServer server)
		{
			server.Handlers[Code.GenerateQuests] = GenerateQuests;
			server.Handlers[Code.StartQuest] = StartQuest;
			server.Handlers[Code.CancelQuest] = CancelQuest;
			server.Handlers[Code.SpeedUpQuest] = SpeedUpQuest;
			server.Handlers[Code.CompleteQuest] = CompleteQuest;
			server.Handlers[Code.RemoveQuest] = RemoveQuest;
			server.Handlers[Code.ClaimAchievementReward] = ClaimAchievementReward;
			server.Handlers[Code.Leaderboards] = Leaderboards;
		}

		public static JsonNode SettingsQuest(GameServer server, int questId)
		{
			return server.Settings.Data["quests"].AsArray().First(q => (int)q["id"] == questId);
		}

		private static DateTime NextQuestsAt(GameServer server, Player player)
		{
			return player.QuestsGeneratedAt == DateTime.MinValue ? DateTime.MinValue : player.QuestsGeneratedAt.AddSeconds((int)server.Settings.Data["questSettings"]["questDistributionPeriod"]);
		}

		/// <summary>
		/// The player's quests as the account's "quests" reads them: {id: the settings quest with "state"
		/// and "endsAt"}; a quest whose time is up is ready to collect.
		/// </summary>
		public static JsonObject Quests(GameServer server, Player player)
		{
			var quests = new JsonObject();
			foreach (QuestRun run in player.Quests)
			{
				JsonObject quest = SettingsQuest(server, run.QuestId).DeepClone().AsObject();
				quest["state"] = !run.Started ? "Avaible" : run.EndsAt > DateTime.UtcNow ? "InProgres" : "ReadyToCollect";
				quest["endsAt"] = Player.Time(run.EndsAt);
				quests[run.Id] = quest;
			}
			return quests;
		}

		public static long QuestsWillBeAvaibleIn(GameServer server, Player player)
		{
			return Player.Time(NextQuestsAt(server, player));
		}

		/// <summary>
		/// Once a distribution period has passed since the last, the list of quests not started is
		/// filled up to the number the settings give for the player's level, the settings' quests in turn.
		/// </summary>
		private static Reply GenerateQuests(Session s, JsonNode body)
		{
			Player p = s.Player;
			if (NextQuestsAt(s.Server, p) <= DateTime.UtcNow)
			{
				JsonArray all = s.Server.Settings.Data["quests"].AsArray();
				JsonNode perLevel = s.Server.Settings.Data["questSettings"]["questsPerLevel"][p.Level.ToString()];
				int count = perLevel != null ? (int)perLevel : 0;
				while (p.Quests.Count(q => !q.Started) < count)
				{
					p.Quests.Add(new QuestRun { Id = Guid.NewGuid().ToString("N"), QuestId = (int)all[p.QuestsGiven++ % all.Count]["id"] });
				}
				p.QuestsGeneratedAt = DateTime.UtcNow;
			}
			return Reply.Ok(p.Account(s.Server));
		}

		private static QuestRun Find(Session s, JsonNode body)
		{
			string id = (string)body["questId"];
			return s.Player.Quests.FirstOrDefault(q => q.Id == id);
		}

		private static JsonObject Pet(Player player, string petId)
		{
			return player.Pets.Select(pet => pet.AsObject()).FirstOrDefault(pet => (string)pet["id"] == petId);
		}

		/// <summary>
		/// {"questId", "petIds"}: the player's free pets, no more than the quest takes, go on it for its
		/// price; the chance of success is the quest rules' for those pets.
		/// </summary>
		private static Reply StartQuest(Session s, JsonNode body)
		{
			QuestRun run = Find(s, body);
			if (run == null || run.Started)
			{
				return Reply.Fail(Errors.ServerFail, "no such quest to start");
			}
			JsonNode quest = SettingsQuest(s.Server, run.QuestId);
			var pets = new List<JsonObject>();
			foreach (JsonNode id in body["petIds"].AsArray())
			{
				JsonObject pet = Pet(s.Player, (string)id);
				if (pet == null || pet["quest"] != null || pets.Contains(pet))
				{
					return Reply.Fail(Errors.ServerFail, "pet " + id + " is not free to go on a quest");
				}
				pets.Add(pet);
			}
			if (pets.Count == 0 || pets.Count > (int)quest["petsAmountNeeded"])
			{
				return Reply.Fail(Errors.ServerFail, "the quest takes 1 to " + quest["petsAmountNeeded"] + " pets");
			}
			if (!s.Player.Pay(quest["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash to start the quest");
			}
			run.Started = true;
			run.EndsAt = DateTime.UtcNow.AddSeconds((int)quest["duration"]);
			run.Chance = Chance(s.Server, quest, pets);
			foreach (JsonObject pet in pets)
			{
				pet["quest"] = run.Id;
				run.PetIds.Add((string)pet["id"]);
			}
			return Reply.Ok(s.Player.Account(s.Server));
		}

		private static float Value(JsonNode pet, string key, float otherwise = 0)
		{
			return pet[key] != null ? (float)pet[key] : otherwise;
		}

		/// <summary>
		/// The quest's rules (settings questSettings.successSettings) for these pets, as a fraction:
		/// the base, a term for the pets' summed level and each summed stat against the quest's need,
		/// and one for the pets of a preferred class, clamped to min..max.
		/// </summary>
		public static double Chance(GameServer server, JsonNode quest, List<JsonObject> pets)
		{
			JsonNode k = server.Settings.Data["questSettings"]["successSettings"];
			Func<string, float> K = key => k[key] != null ? (float)k[key] : 0;
			Func<float, float, string, float> term = (has, need, name) =>
				has == need ? K(name + "Base") : has > need ? Math.Min(K(name + "Max"), (has - need) * K(name + "Step")) : Math.Max(K(name + "Min"), (has - need) * K(name + "Step"));
			float level = pets.Sum(p => p["stats"]?["level"] != null ? (float)p["stats"]["level"] : Value(p, "level", 1));
			float levelNeed = (int)quest["petsLevelNeeded"];
			float chance = K("base");
			chance += level == levelNeed ? K("levelBase") : level > levelNeed ? Math.Min(K("levelMax"), K("levelBase") + (level - levelNeed) * K("levelStep")) : Math.Max(K("levelMin"), K("levelBase") + (level - levelNeed) * K("levelStep"));
			chance += term(pets.Sum(p => (int)(p["initialStats"]?["health"] != null ? (float)p["initialStats"]["health"] : Value(p, "health"))), (int)quest["petsHealthNeeded"], "health");
			chance += term(pets.Sum(p => (int)Value(p, "mojo")), (int)quest["petsMojoNeeded"], "mojo");
			chance += term(pets.Sum(p => (int)Value(p, "ferocity")), (int)quest["petsFerocityNeeded"], "ferocity");
			chance += term(pets.Sum(p => (int)Value(p, "endurance")), (int)quest["petsEnduranceNeeded"], "endurance");
			List<int> classes = quest["petsClassesNeeded"].AsArray().Select(c => (int)c).ToList();
			int preferred = pets.Count(p => classes.Contains(p["petClassId"] != null ? (int)p["petClassId"] : p["classId"] != null ? (int)p["classId"] : 0));
			chance += K("classMax") * preferred / (int)quest["petsAmountNeeded"];
			return Math.Clamp(chance, K("min"), K("max"));
		}

		private static void FreePets(Player player, QuestRun run)
		{
			foreach (string petId in run.PetIds)
			{
				Pet(player, petId)?.Remove("quest");
			}
			run.PetIds.Clear();
		}

		/// <summary>
		/// {"questId"}: a running quest stops, its pets come home and half its price comes back; the
		/// quest can be started again.
		/// </summary>
		private static Reply CancelQuest(Session s, JsonNode body)
		{
			QuestRun run = Find(s, body);
			if (run == null || !run.Started || run.EndsAt <= DateTime.UtcNow)
			{
				return Reply.Fail(Errors.ServerFail, "no running quest to abort");
			}
			JsonNode price = SettingsQuest(s.Server, run.QuestId)["price"];
			s.Player.Coins += (price["coins"] != null ? (int)price["coins"] : 0) / 2;
			s.Player.Diamonds += (price["diamonds"] != null ? (int)price["diamonds"] : 0) / 2;
			s.Player.Peds += (price["peds"] != null ? (int)price["peds"] : 0) / 2;
			FreePets(s.Player, run);
			run.Started = false;
			run.EndsAt = DateTime.MinValue;
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"questId", "clientTimeLeft"}: the rest of a running quest for a diamond per started
		/// SECONDS_PER_DIAMOND seconds, and its result at once.
		/// </summary>
		private static Reply SpeedUpQuest(Session s, JsonNode body)
		{
			QuestRun run = Find(s, body);
			if (run == null || !run.Started || run.EndsAt <= DateTime.UtcNow)
			{
				return Reply.Fail(Errors.ServerFail, "no running quest to speed up");
			}
			int diamonds = (int)Math.Ceiling((run.EndsAt - DateTime.UtcNow).TotalSeconds / SECONDS_PER_DIAMOND);
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = diamonds }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds to speed up the quest");
			}
			Complete(s, run);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"questId"}: a quest whose time is up succeeds by its chance; its result is in the account's
		/// "questsRewards".
		/// </summary>
		private static Reply CompleteQuest(Session s, JsonNode body)
		{
			QuestRun run = Find(s, body);
			if (run == null || !run.Started || run.EndsAt > DateTime.UtcNow)
			{
				return Reply.Fail(Errors.ServerFail, "no finished quest to complete");
			}
			Complete(s, run);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// Success gives the quest's cash and battle pack (its pet is the player's to take, through AddWonPet); either
		/// way the pets come home and the quest leaves the list.
		/// </summary>
		private static void Complete(Session s, QuestRun run)
		{
			Player p = s.Player;
			bool success = Random.NextDouble() < run.Chance;
			if (success)
			{
				JsonNode quest = SettingsQuest(s.Server, run.QuestId), reward = quest["rewardCash"];
				p.Coins += reward["coins"] != null ? (int)reward["coins"] : 0;
				p.Diamonds += reward["diamonds"] != null ? (int)reward["diamonds"] : 0;
				p.Peds += reward["peds"] != null ? (int)reward["peds"] : 0;
				if (quest["rewardPetId"] != null)
				{
					p.WonPets.Add((int)quest["rewardPetId"]);
				}
				if (quest["rewardBattlePackId"] != null)
				{
					ArenaHandlers.AddPack(p, ArenaHandlers.SettingsPack(s.Server, (int)quest["rewardBattlePackId"]));
				}
				p.QuestsCompleted++;
			}
			FreePets(p, run);
			p.Quests.Remove(run);
			p.QuestsRewards = new JsonObject { [run.Id] = success };
			CheckAchievements(s.Server, p);
		}

		/// <summary>
		/// {"questId"}: a quest not started leaves the list.
		/// </summary>
		private static Reply RemoveQuest(Session s, JsonNode body)
		{
			QuestRun run = Find(s, body);
			if (run == null || run.Started)
			{
				return Reply.Fail(Errors.ServerFail, "no quest to remove");
			}
			s.Player.Quests.Remove(run);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// What a settings achievement ("counts") counts for this player.
		/// </summary>
		private static int Has(GameServer server, Player player, JsonNode achievement)
		{
			switch ((string)achievement["counts"])
			{
				case "questsCompleted": return player.QuestsCompleted;
				case "invitedFriends": return server.Players.Count(other => other.InviterId == player.Id);
				default: return 0;
			}
		}

		/// <summary>
		/// The settings' achievements with this player's progress, as Achievement.Parse reads them.
		/// </summary>
		public static JsonArray AchievementProgress(GameServer server, Player player)
		{
			var progress = new JsonArray();
			foreach (JsonNode a in server.Settings.Data["achievements"].AsArray())
			{
				int id = (int)a["id"], need = (int)a["need"];
				progress.Add(new JsonObject
				{
					["AchievementId"] = id, ["Id"] = id.ToString(), ["Points"] = (int)a["points"],
					["Has"] = Math.Min(Has(server, player, a), need), ["Need"] = need, ["IsCompleted"] = Has(server, player, a) >= need,
					["IsFriendAchievement"] = a["friend"] != null && (bool)a["friend"], ["RewardClimed"] = player.ClaimedAchievements.Contains(id),
					["MoneyReward"] = a["reward"]?.DeepClone() ?? new JsonObject(), ["PetIdReward"] = a["rewardPetId"] != null ? (int)a["rewardPetId"] : -1
				});
			}
			return progress;
		}

		public static int AchievementPoints(GameServer server, Player player)
		{
			return AchievementProgress(server, player).Where(a => (bool)a["IsCompleted"] && !(bool)a["IsFriendAchievement"]).Sum(a => (int)a["Points"]);
		}

		/// <summary>
		/// Runs after whatever a player's achievements count has changed: each achievement the player
		/// reaches for the first time is pushed to them as an AchievementUnlocked chat message.
		/// </summary>
		public static void CheckAchievements(GameServer server, Player player)
		{
			foreach (JsonNode a in server.Settings.Data["achievements"].AsArray())
			{
				int id = (int)a["id"];
				if (Has(server, player, a) >= (int)a["need"] && !player.UnlockedAchievements.Contains(id))
				{
					player.UnlockedAchievements.Add(id);
					player.Session?.Push(Code.AsyncChatMessage, new JsonObject
					{
						["type"] = "AchievementUnlocked", ["from"] = new JsonObject { ["id"] = string.Empty, ["name"] = string.Empty }, ["body"] = id.ToString()
					}.ToJsonString());
				}
			}
		}

		/// <summary>
		/// {"achievementId": its "Id"}: the reward of a reached achievement, once: its cash, or its pet
		/// into the stables.
		/// </summary>
		private static Reply ClaimAchievementReward(Session s, JsonNode body)
		{
			string id = (string)body["achievementId"];
			JsonNode a = s.Server.Settings.Data["achievements"].AsArray().FirstOrDefault(x => ((int)x["id"]).ToString() == id);
			if (a == null || Has(s.Server, s.Player, a) < (int)a["need"] || s.Player.ClaimedAchievements.Contains((int)a["id"]))
			{
				return Reply.Fail(Errors.ServerFail, "no reward to claim for achievement " + id);
			}
			s.Player.ClaimedAchievements.Add((int)a["id"]);
			JsonNode reward = a["reward"];
			s.Player.Coins += reward?["coins"] != null ? (int)reward["coins"] : 0;
			s.Player.Diamonds += reward?["diamonds"] != null ? (int)reward["diamonds"] : 0;
			s.Player.Peds += reward?["peds"] != null ? (int)reward["peds"] : 0;
			if (a["rewardPetId"] != null)
			{
				s.Player.Pets.Add(PetHandlers.NewPet(PetHandlers.SettingsPet(s.Server, (int)a["rewardPetId"])));
			}
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"Global": every player by rating, highest first}; the client adds its Friends board.
		/// </summary>
		private static Reply Leaderboards(Session s, JsonNode body)
		{
			var global = new JsonArray();
			foreach (Player p in s.Server.Players.OrderByDescending(p => p.Rating))
			{
				global.Add(new JsonObject
				{
					["rank"] = global.Count + 1, ["accountId"] = p.Id, ["name"] = p.Name, ["nameTag"] = p.NameTag, ["countryIso"] = p.CountryIso, ["rating"] = p.Rating
				});
			}
			return Reply.Ok(new JsonObject { ["Global"] = global });
		}
	}
}
