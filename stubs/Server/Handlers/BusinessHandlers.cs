// Stands in for the server's shop, battle pack, jackpot and season services.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	/// <summary>
	/// The season running on the server. The first starts with the server; each lasts
	/// GameServer.SeasonLength and the next starts where it ended.
	/// </summary>
	public class Season
	{
		public int Number;
		public DateTime CompletedAt;

		public string Name { get { return "Season " + Number; } }
	}

	public static class BusinessHandlers
	{
		/// <summary>
		/// A season's gift to each player, per rating division id; the client's settings do not give it.
		/// </summary>
		public const int SEASON_GIFT_DIAMONDS_PER_DIVISION = 5;

		public static void Register(GameServer server)
		{
			server.Handlers[Code.SetBattlepack] = SetBattlepack;
			server.Handlers[Code.JackpotsList] = JackpotsList;
			server.Handlers[Code.GetSeasonsList] = GetSeasonsList;
		}

		/// <summary>
		/// {"bid": id} equips one of the player's battle packs; {} takes the equipped one off.
		/// </summary>
		private static Reply SetBattlepack(Session s, JsonNode body)
		{
			if (body["bid"] == null)
			{
				s.Player.EquippedBattlepack = 0;
				return Reply.Ok(s.Player.Account(s.Server));
			}
			int bid = (int)body["bid"];
			foreach (JsonNode pack in s.Player.BattlePacks(s.Server))
			{
				if ((int)pack["bid"] == bid)
				{
					s.Player.EquippedBattlepack = bid;
					return Reply.Ok(s.Player.Account(s.Server));
				}
			}
			return Reply.Fail(Errors.ServerFail, "battle pack " + bid + " is not available");
		}

		/// <summary>
		/// [{"divisionId", "cash"}]: each rating division's jackpot pool.
		/// </summary>
		private static Reply JackpotsList(Session s, JsonNode body)
		{
			var list = new JsonArray();
			foreach (JsonNode division in s.Server.Settings.Data["ratingDivisions"].AsArray())
			{
				int id = (int)division["id"];
				JsonObject cash;
				if (!s.Server.Jackpots.TryGetValue(id, out cash))
				{
					cash = new JsonObject { ["coins"] = 0, ["diamonds"] = 0, ["peds"] = 0 };
				}
				list.Add(new JsonObject { ["divisionId"] = id, ["cash"] = cash.DeepClone() });
			}
			return Reply.Ok(list);
		}

		/// <summary>
		/// [{"id", "name", "completedAt", "gifts": [{"divisionId", "cash"}]}]: the running season.
		/// </summary>
		private static Reply GetSeasonsList(Session s, JsonNode body)
		{
			Season season = s.Server.Season;
			var gifts = new JsonArray();
			foreach (JsonNode division in s.Server.Settings.Data["ratingDivisions"].AsArray())
			{
				gifts.Add(new JsonObject { ["divisionId"] = (int)division["id"], ["cash"] = Gift((int)division["id"]) });
			}
			var record = new JsonObject
			{
				["id"] = season.Number.ToString(), ["name"] = season.Name, ["completedAt"] = season.CompletedAt.ToString("o"), ["gifts"] = gifts
			};
			return Reply.Ok(new JsonArray(record));
		}

		private static JsonObject Gift(int divisionId)
		{
			return new JsonObject { ["diamonds"] = SEASON_GIFT_DIAMONDS_PER_DIVISION * divisionId };
		}

		/// <summary>
		/// The rating division (settings ratingDivisions) that a rating falls in.
		/// </summary>
		public static JsonNode Division(GameServer server, int rating)
		{
			JsonNode found = null;
			foreach (JsonNode division in server.Settings.Data["ratingDivisions"].AsArray())
			{
				if ((int)division["minPoints"] <= rating && (found == null || (int)division["minPoints"] > (int)found["minPoints"]))
				{
					found = division;
				}
			}
			return found;
		}

		/// <summary>
		/// Runs under Lock before each request: starts the first season, and ends each season whose
		/// time is over - every player gets their division's gift, their rank, and a rating set back to
		/// the bottom of that division, recorded in their season rewards; each player online gets their account pushed.
		/// </summary>
		public static void UpdateSeason(GameServer server)
		{
			if (server.Season == null)
			{
				server.Season = new Season { Number = 1, CompletedAt = DateTime.UtcNow + server.SeasonLength };
			}
			while (server.Season.CompletedAt <= DateTime.UtcNow)
			{
				Season season = server.Season;
				var ranks = new Dictionary<Player, int>();
				foreach (Player player in server.Players)
				{
					int rank = 1;
					foreach (Player other in server.Players)
					{
						if (other.Rating > player.Rating) rank++;
					}
					ranks[player] = rank;
				}
				foreach (Player player in server.Players)
				{
					JsonNode division = Division(server, player.Rating);
					int divisionId = (int)division["id"];
					JsonObject gift = Gift(divisionId);
					player.Diamonds += (int)gift["diamonds"];
					player.SeasonRewards.Add(new JsonObject
					{
						["gift"] = new JsonObject { ["cash"] = gift, ["divisionId"] = divisionId },
						["ratingBefore"] = player.Rating, ["ratingAfter"] = (int)division["minPoints"], ["rank"] = ranks[player],
						["completedAt"] = season.CompletedAt.ToString("o"),
						["season"] = new JsonObject { ["name"] = season.Name, ["completedAt"] = season.CompletedAt.ToString("o") }
					});
					player.Rating = (int)division["minPoints"];
				}
				server.Season = new Season { Number = season.Number + 1, CompletedAt = season.CompletedAt + server.SeasonLength };
				foreach (Player player in server.Players)
				{
					if (player.Session != null)
					{
						player.Session.Push(Code.GetCurrentAccount, player.Account(server).ToJsonString());
					}
				}
			}
		}

		/// <summary>
		/// The news of the user panel, as NewsProvider reads them: {"news": [{"id", "title", "body", "time",
		/// "ImageURL", "SmallImageURL", "display"}]}, one article per season since the server started, dated at
		/// the season's start. Runs under Lock.
		/// </summary>
		public static JsonObject News(GameServer server)
		{
			UpdateSeason(server);
			var news = new JsonArray();
			for (int number = 1; number <= server.Season.Number; number++)
			{
				DateTime end = server.Season.CompletedAt - TimeSpan.FromTicks(server.SeasonLength.Ticks * (server.Season.Number - number));
				string body;
				if (number < server.Season.Number)
				{
					body = string.Format("Season {0} ended on {1:u}.", number, end);
				}
				else
				{
					var gifts = new List<string>();
					foreach (JsonNode division in server.Settings.Data["ratingDivisions"].AsArray())
					{
						gifts.Add(string.Format("division {0} ({1} points): {2} diamonds", (int)division["id"], (int)division["minPoints"],
							(int)Gift((int)division["id"])["diamonds"]));
					}
					body = string.Format("Season {0} runs until {1:u}. Then each player gets the gift of their division ({2}) and starts the next season at the bottom of that division.",
						number, end, string.Join(", ", gifts));
				}
				news.Add(new JsonObject
				{
					["id"] = number.ToString(), ["title"] = "Season " + number, ["body"] = body, ["time"] = (end - server.SeasonLength).ToString("o"),
					["ImageURL"] = string.Empty, ["SmallImageURL"] = string.Empty, ["display"] = true
				});
			}
			return new JsonObject { ["news"] = news };
		}
	}
}
