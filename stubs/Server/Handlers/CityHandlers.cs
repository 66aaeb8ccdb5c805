// Stands in for the server's city services: building, upgrading, speeding up, cancelling and moving buildings,
// gold mines, and the pets that guard the buildings.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class CityHandlers
	{
		/// <summary>
		/// Diamonds for skipping a building's time: one for each started period of this many seconds,
		/// as the client's TimeUtil.TimeToCash prices TimeToCashCoefs.Building.
		/// </summary>
		public const int SECONDS_PER_DIAMOND = 300;

		/// <summary>
		/// The share of a build's price given back when it is cancelled; the client's settings do not give it.
		/// </summary>
		public const double CANCEL_REFUND = 0.5;

		public const int HALL = 2, VAULT = 7, FIRST_MINE = 20;

		public static void Register(GameServer server)
		{
			server.Handlers[Code.UpgradeBuilding] = UpgradeBuilding;
			server.Handlers[Code.SpeedUpBuilding] = SpeedUpBuilding;
			server.Handlers[Code.CancelBuilding] = CancelBuilding;
			server.Handlers[Code.MoveBuilding] = MoveBuilding;
			server.Handlers[Code.CollectGold] = CollectGold;
			server.Handlers[Code.SetGuardianPet] = SetGuardianPet;
			server.Handlers[Code.RemoveGuardianPet] = RemoveGuardianPet;
		}

		/// <summary>
		/// The settings of a building id at a level; null when there is none.
		/// </summary>
		public static JsonNode LevelSettings(GameServer server, int buildingId, int level)
		{
			foreach (JsonNode b in server.Settings.Data["buildings"].AsArray())
			{
				if ((int)b["id"] == buildingId)
				{
					return b["levels"][level.ToString()];
				}
			}
			return null;
		}

		/// <summary>
		/// Every gold mine (ids from 20 up) mines as the settings of building 20 say.
		/// </summary>
		public static JsonNode MineSettings(GameServer server, int level)
		{
			return LevelSettings(server, FIRST_MINE, level);
		}

		public static bool Busy(Building b)
		{
			return b.CompletedAt > DateTime.UtcNow;
		}

		/// <summary>
		/// The level a building has finished: one less than its level while that level is being built.
		/// </summary>
		public static int Built(Building b)
		{
			return Busy(b) ? b.Level - 1 : b.Level;
		}

		/// <summary>
		/// The finished level of the player's building with this id; 0 when there is none.
		/// </summary>
		public static int BuiltLevel(Player player, int buildingId)
		{
			Building b = player.Buildings.FirstOrDefault(x => x.Id == buildingId);
			return b == null ? 0 : Built(b);
		}

		/// <summary>
		/// The gold a mine holds now: what it mined since its last collection, up to its capacity.
		/// </summary>
		public static int Mined(GameServer server, Building b)
		{
			JsonNode mine = MineSettings(server, Built(b));
			if (mine == null || b.MinedSince == DateTime.MinValue)
			{
				return 0;
			}
			double hours = Math.Max(0, (DateTime.UtcNow - b.MinedSince).TotalHours);
			return (int)Math.Min((int)mine["capacity"], hours * (int)mine["goldPerHour"]);
		}

		private static Reply City(Session s)
		{
			return Reply.Ok(s.Player.City(s.Server, true));
		}

		/// <summary>
		/// {"buildingId", "spot"}: a new building (level 1) on an empty spot, or the next level of one the
		/// player has, for its settings price and time, when its requirements are built, the city hall
		/// allows one more gold mine, and a builder is free.
		/// </summary>
		private static Reply UpgradeBuilding(Session s, JsonNode body)
		{
			Player p = s.Player;
			int id = (int)body["buildingId"], spot = (int)body["spot"];
			Building b = p.Buildings.FirstOrDefault(x => x.Id == id);
			if (b != null && Busy(b))
			{
				return Reply.Fail(Errors.ServerFail, "building " + id + " is already being built");
			}
			JsonNode next = LevelSettings(s.Server, id, b == null ? 1 : b.Level + 1);
			if (next == null)
			{
				return Reply.Fail(Errors.ServerFail, "building " + id + " has no next level");
			}
			if (b == null && (LevelSettings(s.Server, spot, 1) == null || p.Buildings.Any(x => x.SpotId == spot)))
			{
				return Reply.Fail(Errors.ServerFail, "spot " + spot + " is not free");
			}
			if (next["requires"] != null)
			{
				foreach (JsonNode r in next["requires"].AsArray())
				{
					if (BuiltLevel(p, (int)r["buildingId"]) < (int)r["level"])
					{
						return Reply.Fail(Errors.ServerFail, "building " + id + " needs building " + r["buildingId"] + " at level " + r["level"]);
					}
				}
			}
			JsonNode hall = LevelSettings(s.Server, HALL, BuiltLevel(p, HALL));
			if (b == null && id >= FIRST_MINE && (hall == null || p.Buildings.Count(x => x.Id >= FIRST_MINE) >= (int)hall["goldMines"]))
			{
				return Reply.Fail(Errors.ServerFail, "the city hall allows no more gold mines");
			}
			if (hall == null || p.Buildings.Count(Busy) >= (int)hall["builders"])
			{
				return Reply.Fail(Errors.ServerFail, "all builders are busy");
			}
			if (!p.Pay(next["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash for building " + id);
			}
			if (b == null)
			{
				b = new Building { Id = id, SpotId = spot };
				p.Buildings.Add(b);
			}
			b.Level++;
			b.CompletedAt = DateTime.UtcNow.AddSeconds((int)next["time"]);
			if (id >= FIRST_MINE)
			{
				b.MinedSince = b.CompletedAt;
			}
			return City(s);
		}

		/// <summary>
		/// {"buildingId", "clientTimeLeft"}: finishes a running build for the diamonds its time left costs.
		/// </summary>
		private static Reply SpeedUpBuilding(Session s, JsonNode body)
		{
			Building b = s.Player.Buildings.FirstOrDefault(x => x.Id == (int)body["buildingId"]);
			if (b == null || !Busy(b))
			{
				return Reply.Fail(Errors.ServerFail, "no building of id " + body["buildingId"] + " is being built");
			}
			long left = (long)(b.CompletedAt - DateTime.UtcNow).TotalSeconds;
			int diamonds = (int)Math.Ceiling((double)left / SECONDS_PER_DIAMOND);
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = diamonds }))
			{
				return Reply.Fail(Errors.ServerFail, "speeding up building " + b.Id + " costs " + diamonds + " diamonds");
			}
			b.CompletedAt = DateTime.UtcNow;
			if (b.Id >= FIRST_MINE)
			{
				b.MinedSince = b.CompletedAt;
			}
			return City(s);
		}

		/// <summary>
		/// {"buildingId"}: stops a running build and gives back CANCEL_REFUND of its price; a new building
		/// leaves its spot.
		/// </summary>
		private static Reply CancelBuilding(Session s, JsonNode body)
		{
			Player p = s.Player;
			Building b = p.Buildings.FirstOrDefault(x => x.Id == (int)body["buildingId"]);
			if (b == null || !Busy(b))
			{
				return Reply.Fail(Errors.ServerFail, "no building of id " + body["buildingId"] + " is being built");
			}
			JsonNode price = LevelSettings(s.Server, b.Id, b.Level)["price"];
			foreach (string currency in new[] { "coins", "diamonds", "peds" })
			{
				int refund = price[currency] != null ? (int)((int)price[currency] * CANCEL_REFUND) : 0;
				if (currency == "coins")
					p.Coins += refund;
				else if (currency == "diamonds")
					p.Diamonds += refund;
				else
					p.Peds += refund;
			}
			b.Level--;
			b.CompletedAt = DateTime.UtcNow;
			if (b.Level > 0)
			{
				return City(s);
			}
			p.Buildings.Remove(b);
			return City(s);
		}

		/// <summary>
		/// {"buildingId", "spot"}: moves a building to another spot of the city; a building standing there
		/// takes the spot it left. The city hall's, the forest's and the stables' spots keep their building.
		/// </summary>
		private static Reply MoveBuilding(Session s, JsonNode body)
		{
			Player p = s.Player;
			int spot = (int)body["spot"];
			Building b = p.Buildings.FirstOrDefault(x => x.Id == (int)body["buildingId"]);
			Building there = p.Buildings.FirstOrDefault(x => x.SpotId == spot);
			if (b == null || LevelSettings(s.Server, spot, 1) == null)
			{
				return Reply.Fail(Errors.ServerFail, "no building " + body["buildingId"] + " or no spot " + spot);
			}
			if (new[] { HALL, 3, 5 }.Any(id => id == b.Id || (there != null && there.Id == id)))
			{
				return Reply.Fail(Errors.ServerFail, "the building on spot " + spot + " or " + b.SpotId + " does not move");
			}
			if (there != null)
			{
				there.SpotId = b.SpotId;
			}
			b.SpotId = spot;
			return City(s);
		}

		/// <summary>
		/// {"buildingId"}: the gold a finished mine mined since its last collection goes to the player, as
		/// much as the vault has room for; the mine starts again from empty.
		/// </summary>
		private static Reply CollectGold(Session s, JsonNode body)
		{
			Player p = s.Player;
			Building b = p.Buildings.FirstOrDefault(x => x.Id == (int)body["buildingId"]);
			if (b == null || b.Id < FIRST_MINE || Built(b) == 0)
			{
				return Reply.Fail(Errors.ServerFail, "no gold mine " + body["buildingId"]);
			}
			int room = p.MaxGold(s.Server) - p.Coins;
			if (room <= 0)
			{
				return Reply.Fail(Errors.ServerFail, "the vault is full");
			}
			p.Coins += Math.Min(room, Mined(s.Server, b));
			b.MinedSince = DateTime.UtcNow;
			return City(s);
		}

		/// <summary>
		/// How many pets can guard a finished building: the city hall as many as its level's "guardians",
		/// the vault and each gold mine one.
		/// </summary>
		public static int GuardSlots(GameServer server, Player p, int buildingId)
		{
			int level = BuiltLevel(p, buildingId);
			if (level == 0)
			{
				return 0;
			}
			if (buildingId == HALL)
			{
				return (int)LevelSettings(server, HALL, level)["guardians"];
			}
			return buildingId == VAULT || buildingId >= FIRST_MINE ? 1 : 0;
		}

		/// <summary>
		/// {"petId", "bid", "slot"}: the pet guards that building, leaving what it guarded before: in that
		/// slot, or the first free one when another pet holds it (the client counts only its new guards);
		/// refused when every slot is held.
		/// </summary>
		private static Reply SetGuardianPet(Session s, JsonNode body)
		{
			Player p = s.Player;
			JsonNode pet = p.Pets.FirstOrDefault(x => (string)x["id"] == (string)body["petId"]);
			int bid = (int)body["bid"], slot = (int)body["slot"], slots = GuardSlots(s.Server, p, bid);
			if (pet == null || slot < 0 || slot >= slots)
			{
				return Reply.Fail(Errors.ServerFail, "pet " + body["petId"] + " can't guard building " + bid + " in slot " + slot);
			}
			var held = p.Pets.Where(x => x != pet && x["guardian"] != null && (int)x["guardian"]["buildingId"] == bid).Select(x => (int)x["guardian"]["slot"]).ToList();
			while (held.Contains(slot) && held.Count < slots)
			{
				slot = (slot + 1) % slots;
			}
			if (held.Contains(slot))
			{
				return Reply.Fail(Errors.ServerFail, "every guard slot of building " + bid + " is held");
			}
			pet["guardian"] = new JsonObject { ["buildingId"] = bid, ["slot"] = slot };
			return Reply.Ok(p.Account(s.Server));
		}

		/// <summary>
		/// {"petId"}: the pet stops guarding.
		/// </summary>
		private static Reply RemoveGuardianPet(Session s, JsonNode body)
		{
			JsonNode pet = s.Player.Pets.FirstOrDefault(x => (string)x["id"] == (string)body["petId"]);
			if (pet == null || pet["guardian"] == null)
			{
				return Reply.Fail(Errors.ServerFail, "pet " + body["petId"] + " guards nothing");
			}
			pet.AsObject().Remove("guardian");
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// The ids of the pets guarding the city hall, by slot, as the account's "cityGuardPetIds".
		/// </summary>
		public static JsonArray CityGuardPetIds(Player p)
		{
			var ids = new JsonArray();
			foreach (JsonNode pet in p.Pets.Where(x => x["guardian"] != null && (int)x["guardian"]["buildingId"] == HALL).OrderBy(x => (int)x["guardian"]["slot"]))
			{
				ids.Add((string)pet["id"]);
			}
			return ids;
		}
	}
}
