// Stands in for the server's arena matchmaking, raid lists and battle pack shop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
	/// <summary>
	/// One player's place in the arena queue (JoinArena) until the fight starts or they leave; an
	/// AI opponent is an entry with no player.
	/// </summary>
	public class ArenaEntry
	{
		public string EntryId = Guid.NewGuid().ToString("N");
		public Player Player;
		public List<string> PetIds = new List<string>();
		public List<int> Bids = new List<int>();
		public bool UseAI;
		public string OpponentId;
		/// <summary>
		/// Set once matched: the pet and pack this entry fights with, and the other side.
		/// </summary>
		public JsonNode Pet;
		public int Bid;
		public ArenaEntry Opponent;
		public bool Confirmed;
		public Timer AITimer;
	}

	public static class ArenaHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.JoinArena] = JoinArena;
			server.Handlers[Code.ConfirmArenaMatch] = ConfirmArenaMatch;
			server.Handlers[Code.LeaveArena] = LeaveArena;
			server.Handlers[Code.BrowseAccoutnsForRaid] = BrowseAccoutnsForRaid;
			server.Handlers[Code.CheckRaidPlayer] = CheckRaidPlayer;
			server.Handlers[Code.StartRaid] = StartRaid;
			server.Handlers[Code.ShopBattlepacks] = ShopBattlepacks;
			server.Handlers[Code.BuyBattlepack] = BuyBattlepack;
		}

		/// <summary>
		/// The players a raid list offers at once.
		/// </summary>
		public const int RAID_LIST_SIZE = 3;

		#region Arena

		/// <summary>
		/// {"petIds", "battlepackIds", "useAI"[, "opponentId"]}: queues the player. With useAI an AI
		/// opponent is found at once; otherwise another searching player whose pet is in the level
		/// window (settings arena.levelDelta) of this one, or, with opponentId, only that player
		/// searching for this one. A search for anyone gets an AI opponent when no player came in half
		/// the settings' joinArenaTimeoutSec (the client gives up at 0.6 of it). The match comes as an
		/// AsyncJoinArena push.
		/// </summary>
		private static Reply JoinArena(Session s, JsonNode body)
		{
			Player player = s.Player;
			if (player.FightId != string.Empty)
			{
				return Reply.Fail(Errors.CanNotProcessMessageInStateInFight, "already in a fight");
			}
			var entry = new ArenaEntry { Player = player, UseAI = body["useAI"] != null && (bool)body["useAI"], OpponentId = (string)body["opponentId"] };
			foreach (JsonNode id in body["petIds"].AsArray())
			{
				JsonNode pet = FindPet(player, (string)id);
				if (pet == null || (int)pet["level"] < (int)s.Server.Settings.Data["arena"]["minPetLevel"])
				{
					return Reply.Fail(Errors.ServerFail, "pet " + id + " is not the player's or below the arena's level");
				}
				entry.PetIds.Add((string)id);
			}
			foreach (JsonNode bid in body["battlepackIds"]?.AsArray() ?? new JsonArray())
			{
				if (!player.Battlepacks.Any(p => (int)p["bid"] == (int)bid))
				{
					return Reply.Fail(Errors.ServerFail, "battle pack " + bid + " is not the player's");
				}
				entry.Bids.Add((int)bid);
			}
			if (entry.PetIds.Count == 0)
			{
				return Reply.Fail(Errors.ServerFail, "no pet");
			}
			Leave(s.Server, player, false);
			s.Server.Arena.Add(entry);
			if (entry.UseAI)
			{
				MatchWithAI(s.Server, entry);
				return new Reply("{}");
			}
			foreach (ArenaEntry other in s.Server.Arena.ToArray())
			{
				if (other != entry && other.Opponent == null && !other.UseAI && Fits(s.Server, entry, other))
				{
					Match(s.Server, entry, other);
					return new Reply("{}");
				}
			}
			if (entry.OpponentId == null)
			{
				int ms = (int)s.Server.Settings.Data["joinArenaTimeoutSec"] * 500;
				entry.AITimer = new Timer(_ =>
				{
					lock (s.Server.Lock)
					{
						if (s.Server.Arena.Contains(entry) && entry.Opponent == null)
						{
							MatchWithAI(s.Server, entry);
						}
					}
				}, null, ms, Timeout.Infinite);
			}
			return new Reply("{}");
		}

		/// <summary>
		/// Whether the two searches fit: each is aimed at the other or neither is aimed, and a pet of
		/// each is in the other's level window. Sets each side's pet and pack.
		/// </summary>
		private static bool Fits(GameServer server, ArenaEntry a, ArenaEntry b)
		{
			if (a.Player == b.Player || (a.OpponentId ?? b.Player.Id) != b.Player.Id || (b.OpponentId ?? a.Player.Id) != a.Player.Id
				|| (a.OpponentId == null) != (b.OpponentId == null))
			{
				return false;
			}
			foreach (string petA in a.PetIds)
			{
				foreach (string petB in b.PetIds)
				{
					JsonNode pa = FindPet(a.Player, petA), pb = FindPet(b.Player, petB);
					int la = (int)pa["level"], lb = (int)pb["level"];
					if (a.OpponentId != null || (Math.Abs(la - lb) <= LevelDelta(server, la) && Math.Abs(la - lb) <= LevelDelta(server, lb)))
					{
						a.Pet = pa;
						b.Pet = pb;
						a.Bid = a.Bids.Count > 0 ? a.Bids[0] : 0;
						b.Bid = b.Bids.Count > 0 ? b.Bids[0] : 0;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The settings arena.levelDelta of the highest listed level not above the pet's.
		/// </summary>
		private static int LevelDelta(GameServer server, int petLevel)
		{
			int delta = 0, from = int.MinValue;
			foreach (KeyValuePair<string, JsonNode> item in server.Settings.Data["arena"]["levelDelta"].AsObject())
			{
				int level = int.Parse(item.Key);
				if (level <= petLevel && level > from)
				{
					from = level;
					delta = (int)item.Value;
				}
			}
			return delta;
		}

		/// <summary>
		/// An AI opponent: a settings pet at the level of the player's first pet, staking the same
		/// pack; it confirms at once.
		/// </summary>
		private static void MatchWithAI(GameServer server, ArenaEntry entry)
		{
			entry.Pet = FindPet(entry.Player, entry.PetIds[0]);
			entry.Bid = entry.Bids.Count > 0 ? entry.Bids[0] : 0;
			JsonArray pets = server.Settings.Data["pets"].AsArray();
			JsonObject pet = PetHandlers.NewPet(pets[Random.Shared.Next(pets.Count)]);
			pet["level"] = (int)entry.Pet["level"];
			var ai = new ArenaEntry { Pet = pet, Bid = entry.Bid, Confirmed = true };
			server.Arena.Add(ai);
			Match(server, entry, ai);
		}

		private static void Match(GameServer server, ArenaEntry a, ArenaEntry b)
		{
			a.Opponent = b;
			b.Opponent = a;
			foreach (ArenaEntry e in new[] { a, b })
			{
				e.AITimer?.Dispose();
				e.Player?.Session?.Push(Code.AsyncJoinArena, MatchJson(server, e).ToJsonString());
			}
		}

		/// <summary>
		/// The match as ArenaMatch.Parse reads it; an AI opponent has no id.
		/// </summary>
		private static JsonObject MatchJson(GameServer server, ArenaEntry e)
		{
			Player his = e.Opponent.Player;
			return new JsonObject
			{
				["entryId"] = e.EntryId,
				["pets"] = new JsonObject { ["my"] = e.Pet.DeepClone(), ["his"] = e.Opponent.Pet.DeepClone() },
				["battlepacks"] = new JsonObject { ["my"] = SettingsPack(server, e.Bid), ["his"] = SettingsPack(server, e.Opponent.Bid) },
				["opponent"] = new JsonObject
				{
					["cityLevel"] = his != null ? his.Level : e.Player.Level, ["rating"] = his != null ? his.Rating : e.Player.Rating,
					["name"] = his != null ? his.Name : "AI", ["id"] = his != null ? his.Id : string.Empty
				}
			};
		}

		/// <summary>
		/// {"entryId"}: the player takes the match; once both sides have, the fight starts and each
		/// gets its id as an AsyncJoinArena push {"fightId"}. When the opponent has left meanwhile,
		/// the AsyncArenaRefuse push has told the player.
		/// </summary>
		private static Reply ConfirmArenaMatch(Session s, JsonNode body)
		{
			string entryId = (string)body["entryId"];
			ArenaEntry entry = s.Server.Arena.FirstOrDefault(e => e.EntryId == entryId && e.Player == s.Player);
			if (entry == null)
			{
				return Reply.Fail(Errors.FightHasEndedOrDidNotExist, "no such match");
			}
			entry.Confirmed = true;
			if (entry.Opponent != null && entry.Opponent.Confirmed)
			{
				s.Server.Arena.Remove(entry);
				s.Server.Arena.Remove(entry.Opponent);
				StartArenaFight(s.Server, entry, entry.Opponent);
			}
			return new Reply("{}");
		}

		/// <summary>
		/// The arena fight of a confirmed match: its id to both players (AsyncJoinArena). A player who
		/// searched with useAI gets the whole fight played at once, and its last turn (AsyncFightData).
		/// </summary>
		private static void StartArenaFight(GameServer server, ArenaEntry a, ArenaEntry b)
		{
			Fighter fa = Side(server, a), fb = Side(server, b);
			var fight = new Fight(server, "Arena", fa, fb);
			fight.Finish = (f, side) => side.Player == null ? null : ArenaResult(server, f, side, side == fa ? a : b, side == fa ? b : a);
			foreach (ArenaEntry e in new[] { a, b })
			{
				if (e.Player != null && !e.UseAI)
				{
					e.Player.Fight = fight;
					e.Player.FightId = fight.Id;
					e.Player.BattleType = "JoiningArena";
				}
			}
			fight.Start();
			foreach (ArenaEntry e in new[] { a, b })
			{
				e.Player?.Session?.Push(Code.AsyncJoinArena, new JsonObject { ["fightId"] = fight.Id }.ToJsonString());
				if (e.Player != null && e.UseAI)
				{
					e.Player.Session?.Push(Code.AsyncFightData, fight.LastTurn[e == a ? fa : fb].ToJsonString());
				}
			}
		}

		/// <summary>
		/// A side of the fight: the player's pet (moved by the server with useAI), or the AI's.
		/// </summary>
		private static Fighter Side(GameServer server, ArenaEntry e)
		{
			Fighter f;
			if (e.Player != null)
			{
				f = FightHandlers.PlayerSide(server, e.Player, e.Pet.AsObject());
			}
			else
			{
				f = Fighter.Of(server, e.Pet, "ai-" + e.EntryId, "AI");
			}
			f.Ai = e.Player == null || e.UseAI;
			return f;
		}

		/// <summary>
		/// The arena's result for a player: the winner takes the loser's stake (its pack's price: gold
		/// up to the vault, diamonds), the loser's pack is spent; the rating moves by the settings'
		/// arena.ratingWin / ratingLoss. The last turn shows the reward and the new rating.
		/// </summary>
		private static JsonObject ArenaResult(GameServer server, Fight fight, Fighter side, ArenaEntry mine, ArenaEntry his)
		{
			Player player = mine.Player;
			bool won = fight.Winner == side;
			var cash = new JsonObject();
			if (won && his.Bid != 0)
			{
				JsonNode price = SettingsPack(server, his.Bid)["price"];
				int coins = Math.Max(0, Math.Min((int)Fighter.Num(price["coins"]), player.MaxGold(server) - player.Coins));
				int diamonds = (int)Fighter.Num(price["diamonds"]);
				player.Coins += coins;
				player.Diamonds += diamonds;
				cash["coins"] = coins;
				cash["diamonds"] = diamonds;
			}
			else if (!won && mine.Bid != 0)
			{
				JsonObject spent = player.Battlepacks.FirstOrDefault(p => (int)p["bid"] == mine.Bid);
				player.Battlepacks.Remove(spent);
				if (player.EquippedBattlepack == mine.Bid && !player.Battlepacks.Any(p => (int)p["bid"] == mine.Bid))
				{
					player.EquippedBattlepack = 0;
				}
			}
			MoveRating(server, player, won);
			var reward = new JsonObject { ["cash"] = cash, ["xp"] = 0, ["petId"] = 0 };
			FightHandlers.Close(player, fight, side, reward);
			if (won)
			{
				player.ArenaWins++;
			}
			return new JsonObject { ["reward"] = reward, ["rating"] = player.Rating };
		}

		/// <summary>
		/// A won arena fight or raid adds the settings' arena.ratingWin; a lost one takes ratingLoss,
		/// down to 0 at most.
		/// </summary>
		public static void MoveRating(GameServer server, Player player, bool won)
		{
			JsonNode arena = server.Settings.Data["arena"];
			player.Rating = Math.Max(0, player.Rating + (won ? (int)arena["ratingWin"] : -(int)arena["ratingLoss"]));
		}

		/// <summary>
		/// {}: the player leaves the queue; a matched opponent gets AsyncArenaRefuse {"accountId"}.
		/// </summary>
		private static Reply LeaveArena(Session s, JsonNode body)
		{
			Leave(s.Server, s.Player, true);
			return new Reply("{}");
		}

		public static void Leave(GameServer server, Player player, bool refuse)
		{
			foreach (ArenaEntry entry in server.Arena.Where(e => e.Player == player).ToArray())
			{
				entry.AITimer?.Dispose();
				server.Arena.Remove(entry);
				if (entry.Opponent != null)
				{
					if (entry.Opponent.Player == null)
					{
						server.Arena.Remove(entry.Opponent);
					}
					if (refuse)
					{
						string message = new JsonObject { ["accountId"] = player.Id }.ToJsonString();
						entry.Opponent.Player?.Session?.Push(Code.AsyncArenaRefuse, message);
					}
					entry.Opponent.Opponent = null;
					entry.Opponent.Confirmed = false;
				}
			}
		}

		#endregion

		#region Raid

		/// <summary>
		/// The price of a raid search, and of a raid: (city level + 1) times the city hall's
		/// raidSearchPrice at the player's level (as SelectBattleTypePanel shows it).
		/// </summary>
		public static JsonObject RaidPrice(GameServer server, Player player)
		{
			JsonNode hall = server.Settings.Data["buildings"].AsArray().First(b => (int)b["id"] == 2);
			JsonNode level = hall["levels"][player.Level.ToString()];
			int price = level?["raidSearchPrice"] != null ? (int)level["raidSearchPrice"] : 0;
			return new JsonObject { ["coins"] = (player.Level + 1) * price };
		}

		/// <summary>
		/// The gold a raid can take: what the settings' BasicProtectedGoldPercentage leaves unguarded.
		/// </summary>
		public static int MaxLoot(GameServer server, Player target)
		{
			return (int)(target.Coins * (1 - (double)server.Settings.Data["guards"]["BasicProtectedGoldPercentage"]));
		}

		/// <summary>
		/// Whether a player can be raided now: not in a fight.
		/// </summary>
		private static bool Raidable(Player target)
		{
			return target.FightId == string.Empty;
		}

		/// <summary>
		/// {"seen": [ids]}: for the raid search price, up to RAID_LIST_SIZE other players who can be
		/// raided and are not among those seen, the last active (signed in or out) first (when all have been seen, the list starts again). The
		/// paid account comes as a GetCurrentAccount push.
		/// </summary>
		private static Reply BrowseAccoutnsForRaid(Session s, JsonNode body)
		{
			var seen = new HashSet<string>(body["seen"]?.AsArray().Select(id => (string)id) ?? Enumerable.Empty<string>());
			List<Player> targets = s.Server.Players.Where(p => p != s.Player && Raidable(p)).OrderByDescending(p => p.LastAction).ToList();
			if (targets.All(p => seen.Contains(p.Id)))
			{
				seen.Clear();
			}
			if (!s.Player.Pay(RaidPrice(s.Server, s.Player)))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash for a raid search");
			}
			PushAccount(s.Server, s.Player);
			var list = new JsonArray();
			foreach (Player p in targets.Where(p => !seen.Contains(p.Id)).Take(RAID_LIST_SIZE))
			{
				JsonNode guard = GuardPet(p);
				list.Add(new JsonObject
				{
					["name"] = p.Name, ["id"] = p.Id, ["level"] = p.Level, ["rating"] = p.Rating, ["maxLoot"] = MaxLoot(s.Server, p),
					["raidCost"] = RaidPrice(s.Server, s.Player),
					["guard"] = guard == null ? null : new JsonObject { ["petId"] = (int)guard["pid"], ["level"] = (int)guard["level"], ["name"] = (string)guard["name"] ?? string.Empty }
				});
			}
			return Reply.Ok(list);
		}

		/// <summary>
		/// The pet guarding the player's city: the first of the city hall's guards; null when none.
		/// </summary>
		public static JsonNode GuardPet(Player player)
		{
			return CityHandlers.CityGuardPetIds(player).Select(id => FindPet(player, (string)id)).FirstOrDefault(p => p != null);
		}

		/// <summary>
		/// {"accountIds": [ids]} → {id: whether that player can be raided now}.
		/// </summary>
		private static Reply CheckRaidPlayer(Session s, JsonNode body)
		{
			var result = new JsonObject();
			foreach (JsonNode id in body["accountIds"].AsArray())
			{
				Player p = s.Server.FindPlayer(x => x.Id == (string)id);
				result[(string)id] = p != null && Raidable(p);
			}
			return Reply.Ok(result);
		}

		/// <summary>
		/// {"petId", "opponent", "useAI"}: for the raid price, the player's pet against the pet guarding
		/// that player's city (or, with no guard, their pet of the highest level), which the server moves.
		/// Manual: replies {"fightId"} and the turns follow; with useAI the server plays both sides and
		/// pushes only the last turn (the client takes it for the answer). The paid account is pushed.
		/// </summary>
		private static Reply StartRaid(Session s, JsonNode body)
		{
			Player player = s.Player;
			Player target = s.Server.FindPlayer(p => p.Id == (string)body["opponent"]);
			JsonObject pet = FightHandlers.OwnPet(player, (string)body["petId"]);
			bool ai = body["useAI"] != null && (bool)body["useAI"];
			if (player.Fight != null)
			{
				return Reply.Fail(Errors.CanNotProcessMessageInStateInFight, "a fight is open");
			}
			if (target == null || target == player || !Raidable(target))
			{
				return Reply.Fail(Errors.PlayerAlreadyBeingRaided, "that player can't be raided now");
			}
			JsonNode guard = GuardPet(target) ?? target.Pets.OrderByDescending(p => (int)p["level"]).FirstOrDefault();
			if (pet == null || (int)pet["level"] < (int)s.Server.Settings.Data["minPetLevelForRaid"] || guard == null)
			{
				return Reply.Fail(Errors.ServerFail, "no such pet at the raid's level, or nothing to raid");
			}
			if (!player.Pay(RaidPrice(s.Server, player)))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash for a raid");
			}
			Fighter me = FightHandlers.PlayerSide(s.Server, player, pet);
			me.Ai = ai;
			Fighter defender = FightHandlers.PlayerSide(s.Server, target, guard.AsObject());
			defender.Ai = true;
			var fight = new Fight(s.Server, "Raid", me, defender);
			fight.Finish = (f, side) => side == me ? RaidResult(s.Server, f, me, defender, player, target) : null;
			target.FightId = fight.Id;
			if (ai)
			{
				fight.Start();
				s.Push(Code.AsyncFightData, fight.LastTurn[me].ToJsonString());
				PushAccount(s.Server, player);
				return null;
			}
			PushAccount(s.Server, player);
			FightHandlers.Open(player, fight, "Raid");
			return Reply.Ok(new JsonObject { ["fightId"] = fight.Id });
		}

		/// <summary>
		/// A raid's result: a won raid takes the loot (MaxLoot, up to the raider's vault) from the raided
		/// city; the raider's rating moves as in the arena, the raided player's the other way. Both get it
		/// in their fight log; the raided player, if online, gets its account pushed (and so reloads its city).
		/// </summary>
		private static JsonObject RaidResult(GameServer server, Fight fight, Fighter me, Fighter defender, Player player, Player target)
		{
			bool won = fight.Winner == me;
			var cash = new JsonObject();
			if (won)
			{
				int loot = Math.Max(0, Math.Min(MaxLoot(server, target), player.MaxGold(server) - player.Coins));
				target.Coins -= loot;
				player.Coins += loot;
				cash["coins"] = loot;
				player.RaidWins++;
			}
			MoveRating(server, player, won);
			MoveRating(server, target, !won);
			target.FightId = string.Empty;
			var reward = new JsonObject { ["cash"] = cash, ["xp"] = 0, ["petId"] = 0 };
			FightHandlers.Close(player, fight, me, reward);
			FightHandlers.Close(target, fight, defender, new JsonObject { ["cash"] = new JsonObject { ["coins"] = -(int)Fighter.Num(cash["coins"]) } });
			PushAccount(server, target);
			return new JsonObject { ["reward"] = reward, ["rating"] = player.Rating };
		}

		#endregion

		#region Battle packs

		/// <summary>
		/// [pack]: the settings' battle packs whose rating and city level the player has.
		/// </summary>
		private static Reply ShopBattlepacks(Session s, JsonNode body)
		{
			return Reply.Ok(new JsonArray(ShopPacks(s.Server, s.Player).Select(p => p.DeepClone()).ToArray()));
		}

		private static IEnumerable<JsonNode> ShopPacks(GameServer server, Player player)
		{
			return server.Settings.Data["battlePacks"].AsArray().Where(pack => (int)pack["requiredRating"] <= player.Rating && (int)pack["requiredCityLevel"] <= player.Level);
		}

		public static JsonNode SettingsPack(GameServer server, int bid)
		{
			JsonNode pack = server.Settings.Data["battlePacks"].AsArray().FirstOrDefault(p => (int)p["bid"] == bid);
			return pack?.DeepClone();
		}

		/// <summary>
		/// {"bid"}: one more of that shop pack for its settings price, under an id of its own.
		/// Replies with the account.
		/// </summary>
		private static Reply BuyBattlepack(Session s, JsonNode body)
		{
			int bid = (int)body["bid"];
			JsonNode pack = ShopPacks(s.Server, s.Player).FirstOrDefault(p => (int)p["bid"] == bid);
			if (pack == null || !s.Player.Pay(pack["price"]))
			{
				return Reply.Fail(Errors.ServerFail, "battle pack " + bid + " is not for sale to the player, or costs more than they have");
			}
			AddPack(s.Player, pack);
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// One more of that settings pack for the player, under an id of its own.
		/// </summary>
		public static void AddPack(Player player, JsonNode pack)
		{
			JsonObject owned = pack.DeepClone().AsObject();
			owned["id"] = Guid.NewGuid().ToString("N");
			player.Battlepacks.Add(owned);
		}

		#endregion

		/// <summary>
		/// The account, as a GetCurrentAccount push, where a change is not in the reply.
		/// </summary>
		public static void PushAccount(GameServer server, Player player)
		{
			player?.Session?.Push(Code.GetCurrentAccount, player.Account(server).ToJsonString());
		}

		public static JsonNode FindPet(Player player, string id)
		{
			return player.Pets.FirstOrDefault(p => (string)p["id"] == id);
		}
	}
}
