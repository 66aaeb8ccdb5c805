// Stands in for the server's player records: one player's account and city, as the client's parsers read them.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public class Building
	{
		public int SpotId, Id, Level;
		public DateTime CompletedAt = DateTime.MinValue;
		/// <summary>
		/// A gold mine's last collection (or the end of its build): it has mined since then.
		/// </summary>
		public DateTime MinedSince = DateTime.MinValue;
	}

	public class Player
	{
		public string Id, Name, NameTag, Token;
		public string Email = string.Empty, Password = string.Empty;
		public bool IsAdmin;
		public int Level = 1, Xp, Rating;
		public int Coins, Diamonds, Peds;
		public string CountryIso = "UA";
		public string InviterId = string.Empty, InviterName = string.Empty, InviterTag = string.Empty;
		public string FightId = string.Empty;
		public List<Player> Friends = new List<Player>();
		public string BattleType = "None";
		/// <summary>
		/// The fight open now (its id is FightId); null when there is none.
		/// </summary>
		public Fight Fight;
		/// <summary>
		/// The beasts open to the player: chapters before the last one opened, and in it the beasts up to the last.
		/// </summary>
		public int LastChapterOpenned = 1, LastBeastOpenned = 1;
		/// <summary>
		/// The best stars of each beast beaten: {"chapter", "beast", "stars"}.
		/// </summary>
		public JsonArray BeastsStars = new JsonArray();
		/// <summary>
		/// When every beast fight spent is back (one regeneration tick each); MinValue when none is spent.
		/// </summary>
		public DateTime BeastsRegenerationEndsAt = DateTime.MinValue;
		public int ExtraBeastSlots;
		public int BeastsDefeated;
		public int ArenaWins;
		public int RaidWins;
		public int EquippedBattlepack;
		/// <summary>
		/// The battle packs the player owns, each under an id of its own (BattlePack.Parse).
		/// </summary>
		public List<JsonObject> Battlepacks = new List<JsonObject>();
		/// <summary>
		/// Season results as SeasonReward.Parse reads them, oldest first.
		/// </summary>
		public JsonArray SeasonRewards = new JsonArray();
		public JsonObject ClientData = new JsonObject { ["TutorialState"] = 0 };
		public JsonArray Pets = new JsonArray();
		public int ExtraPetSlots;
		public string FavouritePetId = string.Empty;
		/// <summary>
		/// Settings ids of the pets won (fight or quest rewards) that the player has not taken yet.
		/// </summary>
		public List<int> WonPets = new List<int>();
		public List<Building> Buildings = new List<Building>();
		/// <summary>
		/// Each researched ability's settings id and when its research ends.
		/// </summary>
		public Dictionary<int, DateTime> Abilities = new Dictionary<int, DateTime>();
		/// <summary>
		/// Fight logs as FightLog.Parse reads them, newest first; "fightType" is "Arena", "Raid" or "Beasts".
		/// </summary>
		public List<JsonObject> FightLogs = new List<JsonObject>();
		public DateTime ShieldEndsAt = DateTime.MinValue;
		/// <summary>
		/// Until when each shield (by settings id) can't be bought again.
		/// </summary>
		public Dictionary<int, DateTime> ShieldCooldowns = new Dictionary<int, DateTime>();
		/// <summary>
		/// Purchases with real money as PurchaseRecord.Parse reads them, oldest first.
		/// </summary>
		public List<JsonObject> Purchases = new List<JsonObject>();
		public List<Payment> Payments = new List<Payment>();
		/// <summary>
		/// The quests in the player's list; the quest distribution that last filled it; how many quests
		/// it has given (the next is the settings' quest after those); the result of the last quest
		/// completed ({quest id: success}); the quests completed with success.
		/// </summary>
		public List<QuestRun> Quests = new List<QuestRun>();
		public DateTime QuestsGeneratedAt = DateTime.MinValue;
		public int QuestsGiven;
		public JsonObject QuestsRewards = new JsonObject();
		public int QuestsCompleted;
		/// <summary>
		/// Settings achievement ids: reached (pushed to the player), and whose reward was claimed.
		/// </summary>
		public List<int> UnlockedAchievements = new List<int>();
		public List<int> ClaimedAchievements = new List<int>();
		public DateTime LastAction = DateTime.UtcNow;
		public Session Session;

		/// <summary>
		/// Cash a new player starts with; the client's settings do not give it.
		/// </summary>
		public const int START_COINS = 500, START_DIAMONDS = 10;

		/// <summary>
		/// A new player's city holds, at level 1, each building whose first level the settings give
		/// for free (the city hall), on the spot of the same number.
		/// </summary>
		public static Player Create(GameServer server, string name)
		{
			var player = new Player();
			player.Id = Guid.NewGuid().ToString("N");
			player.Token = Guid.NewGuid().ToString("N");
			player.Name = name;
			player.NameTag = (1000 + server.Players.Count).ToString();
			player.Coins = START_COINS;
			player.Diamonds = START_DIAMONDS;
			foreach (JsonNode b in server.Settings.Data["buildings"].AsArray())
			{
				JsonNode first = b["levels"]["1"];
				if (first["price"].AsObject().Count == 0 && (int)first["time"] == 0)
				{
					player.Buildings.Add(new Building { SpotId = (int)b["id"], Id = (int)b["id"], Level = 1 });
				}
			}
			server.Players.Add(player);
			return player;
		}

		/// <summary>
		/// The gold the vault (building 7) holds at its level, or at level 1 before it is built.
		/// </summary>
		public int MaxGold(GameServer server)
		{
			int level = 1;
			foreach (Building b in Buildings)
			{
				if (b.Id == 7)
				{
					level = Math.Max(1, CityHandlers.Built(b));
				}
			}
			foreach (JsonNode b in server.Settings.Data["buildings"].AsArray())
			{
				if ((int)b["id"] == 7)
				{
					return (int)b["levels"][level.ToString()]["capacity"];
				}
			}
			return 0;
		}

		/// <summary>
		/// The battle packs (arena stakes) the player owns.
		/// </summary>
		public JsonArray BattlePacks(GameServer server)
		{
			var packs = new JsonArray();
			foreach (JsonObject pack in Battlepacks)
			{
				packs.Add(pack.DeepClone());
			}
			return packs;
		}

		/// <summary>
		/// Takes a settings price ({"coins", "diamonds", "peds"}, each optional) if the player has it all.
		/// </summary>
		public bool Pay(JsonNode price)
		{
			int coins = price?["coins"] != null ? (int)price["coins"] : 0;
			int diamonds = price?["diamonds"] != null ? (int)price["diamonds"] : 0;
			int peds = price?["peds"] != null ? (int)price["peds"] : 0;
			if (coins > Coins || diamonds > Diamonds || peds > Peds)
			{
				return false;
			}
			Coins -= coins;
			Diamonds -= diamonds;
			Peds -= peds;
			return true;
		}

		public static long Time(DateTime time)
		{
			return time == DateTime.MinValue ? 0 : time.ToFileTimeUtc();
		}

		public JsonObject Cash()
		{
			return new JsonObject { ["coins"] = Coins, ["diamonds"] = Diamonds, ["peds"] = Peds };
		}

		/// <summary>
		/// The account as ServerResponceDeserializing.ReadAccountFromServerResponce reads it; every key
		/// is present.
		/// </summary>
		public JsonObject Account(GameServer server)
		{
			int rank = 1;
			foreach (Player other in server.Players)
			{
				if (other.Rating > Rating)
				{
					rank++;
				}
			}
			return new JsonObject
			{
				["id"] = Id, ["name"] = Name, ["nameTag"] = NameTag, ["email"] = Email,
				["level"] = Level, ["xp"] = Xp, ["rating"] = Rating, ["globalRank"] = rank,
				["maxGold"] = MaxGold(server), ["donations"] = 0, ["cash"] = Cash(),
				["wins"] = new JsonObject { ["Arenas"] = ArenaWins, ["Raids"] = RaidWins, ["BeastsDefeated"] = BeastsDefeated },
				["fightId"] = FightId, ["battleType"] = BattleType, ["raided"] = false,
				["extraPetSlots"] = ExtraPetSlots, ["extraBeastSlots"] = ExtraBeastSlots, ["favouritePetId"] = FavouritePetId,
				["equippedBattlepack"] = EquippedBattlepack, ["isSubscribeActive"] = false, ["cityGuardPetIds"] = CityHandlers.CityGuardPetIds(this),
				["clientData"] = ClientData.DeepClone(), ["abilities"] = LibraryHandlers.Abilities(this), ["battlePacks"] = BattlePacks(server),
				["pets"] = PetHandlers.Pets(server, this), ["seasonRewards"] = SeasonRewards.DeepClone(),
				["beastsRegenerationEndsAt"] = Time(BeastsRegenerationEndsAt), ["tickDuration"] = (long)FightHandlers.BeastFightTick(server, this).TotalMilliseconds, ["countryIso"] = CountryIso,
				["inviterId"] = InviterId, ["inviterName"] = InviterName, ["inviterTag"] = InviterTag,
				["achievementPoints"] = QuestHandlers.AchievementPoints(server, this), ["seenPetPrefabs"] = new JsonArray(),
				["achievementProgress"] = QuestHandlers.AchievementProgress(server, this),
				["quests"] = QuestHandlers.Quests(server, this),
				["questsRewards"] = QuestsRewards.DeepClone(),
				["questsWillBeAvaibleIn"] = QuestHandlers.QuestsWillBeAvaibleIn(server, this),
				["lastChapterOpenned"] = LastChapterOpenned, ["lastBeastOpenned"] = LastBeastOpenned, ["beastsStars"] = BeastsStars.DeepClone(),
				["searchFriendFight"] = false, ["shieldEndsAt"] = Time(ShieldEndsAt), ["shieldCooldown"] = ShieldCooldown(),
				["lastAction"] = Time(LastAction)
			};
		}

		private JsonArray ShieldCooldown()
		{
			var list = new JsonArray();
			foreach (KeyValuePair<int, DateTime> cooldown in ShieldCooldowns)
			{
				list.Add(new JsonObject { ["shieldId"] = cooldown.Key, ["until"] = Time(cooldown.Value) });
			}
			return list;
		}

		/// <summary>
		/// The city as GetBuildingsFromServerResponce reads it; the account only where a change of the
		/// city changed it too.
		/// </summary>
		public JsonObject City(GameServer server, bool withAccount)
		{
			var buildings = new JsonArray();
			foreach (Building b in Buildings)
			{
				var building = new JsonObject { ["spotId"] = b.SpotId, ["id"] = b.Id, ["level"] = b.Level, ["completedAt"] = Time(b.CompletedAt) };
				JsonNode mine = b.Id >= CityHandlers.FIRST_MINE ? CityHandlers.MineSettings(server, Math.Max(1, CityHandlers.Built(b))) : null;
				if (mine != null)
				{
					building["timeStarted"] = Time(b.MinedSince);
					building["capacity"] = (int)mine["capacity"];
					building["goldPerHour"] = (int)mine["goldPerHour"];
				}
				buildings.Add(building);
			}
			return new JsonObject { ["buildings"] = buildings, ["account"] = withAccount ? Account(server) : null };
		}
	}
}
