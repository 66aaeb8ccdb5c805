// Stands in for the server's fight services: beast fights (manual and AI), the moves of a running fight, and the
// player's beast-fight attempts.
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class FightHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.StartBeastsFight] = StartBeastsFight;
			server.Handlers[Code.ConnectToFight] = ConnectToFight;
			server.Handlers[Code.Attack] = (s, body) => Move(s, (int)body["abilityMetaId"]);
			server.Handlers[Code.SkipTurn] = (s, body) => Move(s, null);
			server.Handlers[Code.GiveUp] = GiveUp;
			server.Handlers[Code.RestoreBeastFights] = RestoreBeastFights;
			server.Handlers[Code.BuyBeastFightSlot] = BuyBeastFightSlot;
		}

		/// <summary>
		/// The player's own pet with this id; null when there is none.
		/// </summary>
		public static JsonObject OwnPet(Player player, string petId)
		{
			return player.Pets.Select(p => p.AsObject()).FirstOrDefault(p => (string)p["id"] == petId);
		}

		/// <summary>
		/// The side of a player's own pet: the player's account id and name.
		/// </summary>
		public static Fighter PlayerSide(GameServer server, Player player, JsonObject pet)
		{
			Fighter f = Fighter.Of(server, pet, player.Id, player.Name, player);
			f.Player = player;
			return f;
		}

		/// <summary>
		/// Opens the fight as the player's one open fight (its id goes on the account) and starts it.
		/// </summary>
		public static void Open(Player player, Fight fight, string battleType)
		{
			player.Fight = fight;
			player.FightId = fight.Id;
			player.BattleType = battleType;
			fight.Start();
		}

		/// <summary>
		/// At the end of a fight: the player's pet keeps the health it has left, the fight is no longer open, and
		/// the fight log (newest first) gets the fight as FightLog.Parse reads it.
		/// </summary>
		public static void Close(Player player, Fight fight, Fighter side, JsonObject reward)
		{
			Fighter opponent = fight.Opponent(side);
			JsonObject pet = OwnPet(player, (string)side.Pet["id"]);
			if (pet != null)
			{
				pet["currentHealth"] = (double)side.Health;
				pet["healthAt"] = Player.Time(DateTime.UtcNow);
			}
			if (player.Fight == fight)
			{
				player.Fight = null;
				player.FightId = string.Empty;
				player.BattleType = "None";
			}
			player.FightLogs.Insert(0, new JsonObject
			{
				["fightId"] = fight.Id, ["fightType"] = fight.Type, ["createdAt"] = DateTime.UtcNow.ToFileTimeUtc(),
				["resultType"] = fight.Winner == side ? "Victory" : "Defeat", ["completeReason"] = fight.CompleteReason,
				["victoryPercentage"] = (double)side.Health / side.MaxHealth,
				["fighterData"] = LogSide(side, player.Rating, reward),
				["opponentData"] = LogSide(opponent, opponent.Player != null ? opponent.Player.Rating : 0, null)
			});
		}

		private static JsonObject LogSide(Fighter f, int rating, JsonObject reward)
		{
			int settingsId = f.Pet["pid"] != null ? (int)f.Pet["pid"] : int.Parse((string)f.Pet["id"]);
			return new JsonObject
			{
				["accountId"] = f.Id, ["accountName"] = f.Name, ["petTypeId"] = settingsId,
				["petLevel"] = f.Pet["level"] != null ? (int)Fighter.Num(f.Pet["level"]) : 1,
				["initialHealth"] = f.MaxHealth, ["resultHealth"] = f.Health, ["rating"] = rating, ["ratingGrowth"] = 0,
				["reward"] = reward?.DeepClone()
			};
		}

		/// <summary>
		/// The settings beast of that chapter and number; null when there is none.
		/// </summary>
		private static JsonNode SettingsBeast(GameServer server, int chapter, int beast)
		{
			return server.Settings.Data["beasts"].AsArray().FirstOrDefault(b => (int)b["chapter"] == chapter && (int)b["beast"] == beast);
		}

		/// <summary>
		/// {"petId", "chapter", "chapterBeast", "useAI"}: the player's pet against a beast that is open to the
		/// player (chapters and beasts up to the last one opened), while the player has a beast fight left and no
		/// fight open. Manual: replies {"fightId"} and the turns follow as AsyncFightData; with useAI the server
		/// plays both sides (charging the settings' autoFightPrice) and pushes only the last turn.
		/// </summary>
		private static Reply StartBeastsFight(Session s, JsonNode body)
		{
			Player player = s.Player;
			int chapter = (int)body["chapter"], number = (int)body["chapterBeast"];
			bool ai = (bool)body["useAI"];
			JsonObject pet = OwnPet(player, (string)body["petId"]);
			JsonNode beast = SettingsBeast(s.Server, chapter, number);
			if (player.Fight != null)
			{
				return Reply.Fail(Errors.CanNotProcessMessageInStateInFight, "a fight is open");
			}
			if (pet == null || beast == null || chapter > player.LastChapterOpenned || chapter == player.LastChapterOpenned && number > player.LastBeastOpenned)
			{
				return Reply.Fail(Errors.ServerFail, "no such pet or beast open");
			}
			if (BeastFightsLeft(s.Server, player) < 1)
			{
				return Reply.Fail(Errors.ServerFail, "no beast fights left");
			}
			if (pet["currentHealth"] != null && Fighter.Num(pet["currentHealth"]) < Fighter.Num(pet["health"]) * 0.3)
			{
				return Reply.Fail(Errors.ServerFail, "the pet's health is too low");
			}
			if (ai && !player.Pay(s.Server.Settings.Data["fight"]["autoFightPrice"]))
			{
				return Reply.Fail(Errors.ServerFail, "not enough cash for an auto fight");
			}
			JsonNode beastPet = PetHandlers.SettingsPet(s.Server, (int)beast["petId"]);
			Fighter me = PlayerSide(s.Server, player, pet);
			me.Ai = ai;
			Fighter enemy = Fighter.Of(s.Server, beastPet, "beast-" + chapter + "-" + number, string.Empty);
			enemy.Ai = true;
			var fight = new Fight(s.Server, "Beasts", me, enemy);
			fight.Finish = (f, side) => side == me ? BeastResult(s.Server, player, f, me, beast) : null;
			if (ai)
			{
				fight.Start();
				// The client takes this push for the answer (PetDetailsPanel.FightInterapted): no reply follows.
				s.Push(Code.AsyncFightData, fight.LastTurn[me].ToJsonString());
				return null;
			}
			Open(player, fight, "Beast");
			return Reply.Ok(new JsonObject { ["fightId"] = fight.Id });
		}

		/// <summary>
		/// A beast fight's result for the player: a won fight gives the beast's reward money (up to the vault's
		/// capacity), its xpWeight as xp to the pet, maybe one of its reward pets (by probability, percent), stars
		/// by the health left (Fight.Stars), and opens the next beast; a lost one takes a beast fight (one regeneration tick).
		/// </summary>
		private static JsonObject BeastResult(GameServer server, Player player, Fight fight, Fighter me, JsonNode beast)
		{
			bool won = fight.Winner == me;
			int stars = fight.Stars(me);
			var cash = new JsonObject();
			int xp = 0, petId = 0;
			JsonObject pet = OwnPet(player, (string)me.Pet["id"]);
			if (won)
			{
				int coins = (int)Fighter.Num(beast["reward"]["money"]?["coins"]);
				coins = Math.Max(0, Math.Min(coins, player.MaxGold(server) - player.Coins));
				player.Coins += coins;
				cash["coins"] = coins;
				xp = (int)beast["reward"]["xpWeight"];
				if (pet != null)
				{
					pet["xp"] = (int)Fighter.Num(pet["xp"]) + xp;
				}
				foreach (JsonNode award in beast["reward"]["petIds"]?.AsArray() ?? new JsonArray())
				{
					if (petId == 0 && fight.Random.Next(100) < (int)award["probability"])
					{
						petId = (int)award["petId"];
						player.WonPets.Add(petId);
					}
				}
				player.BeastsDefeated++;
				OpenNextBeast(server, player, (int)beast["chapter"], (int)beast["beast"], stars);
			}
			else
			{
				SpendBeastFight(server, player);
			}
			var reward = new JsonObject { ["cash"] = cash, ["xp"] = xp, ["petId"] = petId };
			Close(player, fight, me, reward);
			return new JsonObject { ["reward"] = reward };
		}

		/// <summary>
		/// Keeps the best stars of a beast; beating the last one opened opens the next beast of its chapter, or the
		/// first of the next chapter.
		/// </summary>
		private static void OpenNextBeast(GameServer server, Player player, int chapter, int beast, int stars)
		{
			JsonObject record = player.BeastsStars.Select(b => b.AsObject()).FirstOrDefault(b => (int)b["chapter"] == chapter && (int)b["beast"] == beast);
			if (record == null)
			{
				player.BeastsStars.Add(new JsonObject { ["chapter"] = chapter, ["beast"] = beast, ["stars"] = stars });
			}
			else if ((int)record["stars"] < stars)
			{
				record["stars"] = stars;
			}
			if (chapter != player.LastChapterOpenned || beast != player.LastBeastOpenned)
			{
				return;
			}
			if (SettingsBeast(server, chapter, beast + 1) != null)
			{
				player.LastBeastOpenned = beast + 1;
			}
			else if (SettingsBeast(server, chapter + 1, 1) != null)
			{
				player.LastChapterOpenned = chapter + 1;
				player.LastBeastOpenned = 1;
			}
		}

		/// <summary>
		/// One beast-fight regeneration tick: the settings' fightBeastsRegenerationMinutes, shortened by the
		/// veterinarian's beastRegenSpeedupPercentage at its level.
		/// </summary>
		public static TimeSpan BeastFightTick(GameServer server, Player player)
		{
			double speedup = Fighter.Num(VeterinarianLevel(server, player)?["beastRegenSpeedupPercentage"]);
			return TimeSpan.FromMinutes(Fighter.Num(server.Settings.Data["fight"]["fightBeastsRegenerationMinutes"]) * (1 - speedup / 100));
		}

		private static JsonNode VeterinarianLevel(GameServer server, Player player)
		{
			Building vet = player.Buildings.FirstOrDefault(b => b.Id == 6 && b.Level > 0);
			JsonNode settings = server.Settings.Data["buildings"].AsArray().FirstOrDefault(b => (int)b["id"] == 6);
			return vet == null || settings == null ? null : settings["levels"][vet.Level.ToString()];
		}

		/// <summary>
		/// As AccountInfo.MaxBeastFights: the settings' daily fights, the bought slots and the veterinarian's.
		/// </summary>
		public static int MaxBeastFights(GameServer server, Player player)
		{
			return (int)server.Settings.Data["fight"]["baseBeastsFightsPerDay"] + player.ExtraBeastSlots + (int)Fighter.Num(VeterinarianLevel(server, player)?["beastFightSlots"]);
		}

		/// <summary>
		/// As AccountInfo.BeastFightsLeft: each fight spent comes back one tick after the ones before it.
		/// </summary>
		public static int BeastFightsLeft(GameServer server, Player player)
		{
			double ticks = (player.BeastsRegenerationEndsAt - DateTime.UtcNow).TotalMinutes / BeastFightTick(server, player).TotalMinutes;
			return MaxBeastFights(server, player) - (ticks > 0 ? (int)Math.Ceiling(ticks) : 0);
		}

		private static void SpendBeastFight(GameServer server, Player player)
		{
			DateTime from = player.BeastsRegenerationEndsAt > DateTime.UtcNow ? player.BeastsRegenerationEndsAt : DateTime.UtcNow;
			player.BeastsRegenerationEndsAt = from + BeastFightTick(server, player);
		}

		/// <summary>
		/// {"fid"}: the player's open fight of that id is pushed again as it stands (a login or a new scene).
		/// </summary>
		private static Reply ConnectToFight(Session s, JsonNode body)
		{
			Fight fight = s.Player.Fight;
			if (fight == null || fight.Id != (string)body["fid"])
			{
				return Reply.Fail(Errors.FightHasEndedOrDidNotExist, "no such fight");
			}
			fight.PushState(fight.Side(s.Player));
			return new Reply("{}");
		}

		/// <summary>
		/// The player's move in the open fight: an ability by metaId, or (null) skipping the turn.
		/// </summary>
		private static Reply Move(Session s, int? abilityMetaId)
		{
			Fight fight = s.Player.Fight;
			if (fight == null)
			{
				return Reply.Fail(Errors.FightHasEndedOrDidNotExist, "no fight");
			}
			if (!fight.Move(fight.Side(s.Player), abilityMetaId))
			{
				return Reply.Fail(Errors.ServerFail, "not the player's turn, or the ability can't be used now");
			}
			return new Reply("{}");
		}

		private static Reply GiveUp(Session s, JsonNode body)
		{
			Fight fight = s.Player.Fight;
			if (fight == null)
			{
				return Reply.Fail(Errors.FightHasEndedOrDidNotExist, "no fight");
			}
			fight.GiveUp(fight.Side(s.Player));
			return new Reply("{}");
		}

		/// <summary>
		/// All beast fights back at once, for MaxBeastFights × fightRestoreCoefficient diamonds (the price
		/// ChapterSelectPanel shows). Replies with the account.
		/// </summary>
		private static Reply RestoreBeastFights(Session s, JsonNode body)
		{
			int price = MaxBeastFights(s.Server, s.Player) * (int)s.Server.Settings.Data["fight"]["fightRestoreCoefficient"];
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = price }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			s.Player.BeastsRegenerationEndsAt = DateTime.MinValue;
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// One more daily beast fight, up to the settings' maxBeastsFightsPerDay extra ones, for
		/// extraBeastFightPrice base + (bought + 1) × growth diamonds (VeterinarianSettings.GetPriceForNextExtraSlot).
		/// </summary>
		private static Reply BuyBeastFightSlot(Session s, JsonNode body)
		{
			JsonNode settings = s.Server.Settings.Data;
			if (s.Player.ExtraBeastSlots >= (int)settings["fight"]["maxBeastsFightsPerDay"])
			{
				return Reply.Fail(Errors.ServerFail, "all extra beast fight slots bought");
			}
			// The settings keep this price as a JSON string (SlotPrice.Parse).
			JsonNode slotPrice = JsonNode.Parse((string)settings["extraBeastFightPrice"]);
			int price = (int)slotPrice["base"] + (s.Player.ExtraBeastSlots + 1) * (int)slotPrice["growth"];
			if (!s.Player.Pay(new JsonObject { ["diamonds"] = price }))
			{
				return Reply.Fail(Errors.ServerFail, "not enough diamonds");
			}
			s.Player.ExtraBeastSlots++;
			return Reply.Ok(s.Player.Account(s.Server));
		}
	}
}
