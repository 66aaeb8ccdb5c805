// Stands in for the server's tester tools: the cheats that an admin account (named by the server's own setting) may use.
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class SettingsHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.UseGodMode] = Admin(UseGodMode);
			server.Handlers[Code.SetRating] = Admin(SetRating);
			server.Handlers[Code.SetPetLevel] = Admin(SetPetLevel);
		}

		private static Handler Admin(Handler cheat)
		{
			return (s, body) => s.Player.IsAdmin ? cheat(s, body) : Reply.Fail(Errors.ServerFail, "cheats are for admin accounts");
		}

		/// <summary>
		/// The player's resources to the most the city holds: the vault full of gold. Replies with the city and the
		/// account.
		/// </summary>
		private static Reply UseGodMode(Session s, JsonNode body)
		{
			s.Player.Coins = s.Player.MaxGold(s.Server);
			return Reply.Ok(s.Player.City(s.Server, true));
		}

		/// <summary>
		/// {"rating"}: the player's arena rating points.
		/// </summary>
		private static Reply SetRating(Session s, JsonNode body)
		{
			s.Player.Rating = (int)body["rating"];
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"petId", "level"}: that pet of the player at that level, up to the settings' maxPetLevel.
		/// </summary>
		private static Reply SetPetLevel(Session s, JsonNode body)
		{
			string petId = (string)body["petId"];
			int level = (int)body["level"];
			foreach (JsonNode pet in s.Player.Pets)
			{
				if ((string)pet["id"] == petId && level >= 1 && level <= (int)s.Server.Settings.Data["maxPetLevel"])
				{
					pet["level"] = level;
					return Reply.Ok(s.Player.Account(s.Server));
				}
			}
			return Reply.Fail(Errors.ServerFail, "no pet " + petId + " or no level " + level);
		}
	}
}
