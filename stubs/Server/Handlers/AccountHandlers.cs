// Stands in for the server's account, sign-in and fight-log services.
using System;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public static class AccountHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.Ping] = (s, body) => new Reply("{}");
			server.Handlers[Code.SignUp] = SignUp;
			server.Handlers[Code.SignInWithToken] = SignInWithToken;
			server.Handlers[Code.SignInWithEmail] = SignInWithEmail;
			server.Handlers[Code.LinkEmail] = LinkEmail;
			server.Handlers[Code.SetClientData] = SetClientData;
			server.Handlers[Code.SignOut] = SignOut;
			server.Handlers[Code.GetCurrentAccount] = (s, body) => Reply.Ok(s.Player.Account(s.Server));
			server.Handlers[Code.AnyAccountInfo] = AnyAccountInfo;
			server.Handlers[Code.GetCurrentCity] = (s, body) => Reply.Ok(s.Player.City(s.Server, false));
			server.Handlers[Code.FightLog] = FightLog;
			server.Handlers[Code.TutorialAchievement] = (s, body) => Reply.Ok(s.Player.Account(s.Server));
		}

		private static Reply SignUp(Session s, JsonNode body)
		{
			if (s.Server.SignInError != 0)
			{
				return Reply.Fail(s.Server.SignInError, "sign-in blocked");
			}
			return SignedIn(s, Player.Create(s.Server, (string)body["name"]));
		}

		private static Reply SignInWithToken(Session s, JsonNode body)
		{
			if (s.Server.SignInError != 0)
			{
				return Reply.Fail(s.Server.SignInError, "sign-in blocked");
			}
			string token = (string)body["token"];
			Player player = s.Server.FindPlayer(p => p.Token == token);
			return player == null ? Reply.Fail(Errors.UnknownToken, "unknown token") : SignedIn(s, player);
		}

		private static Reply SignInWithEmail(Session s, JsonNode body)
		{
			if (s.Server.SignInError != 0)
			{
				return Reply.Fail(s.Server.SignInError, "sign-in blocked");
			}
			string email = (string)body["email"];
			string password = (string)body["password"];
			Player player = s.Server.FindPlayer(p => p.Email != string.Empty && p.Email == email);
			return player == null || player.Password != password ? Reply.Fail(Errors.WrongCredentials, "wrong e-mail or password") : SignedIn(s, player);
		}

		/// <summary>
		/// The account with the token the client keeps for the next launch. Its lastAction is the
		/// previous one (the last sign-in or session end), so the client shows what happened since.
		/// </summary>
		private static Reply SignedIn(Session s, Player player)
		{
			s.Player = player;
			player.Session = s;
			JsonObject account = player.Account(s.Server);
			account["token"] = player.Token;
			player.IsAdmin = s.Server.Admins.Contains(player.Name);
			account["isAdmin"] = player.IsAdmin;
			player.LastAction = DateTime.UtcNow;
			return Reply.Ok(account);
		}

		private static Reply LinkEmail(Session s, JsonNode body)
		{
			string email = (string)body["email"];
			if (s.Server.FindPlayer(p => p != s.Player && p.Email == email) != null)
			{
				return Reply.Fail(Errors.EmailTaken, "e-mail already linked to another account");
			}
			s.Player.Email = email;
			s.Player.Password = (string)body["password"];
			return new Reply("{}");
		}

		/// <summary>
		/// {"data": the ClientData JSON as a string}.
		/// </summary>
		private static Reply SetClientData(Session s, JsonNode body)
		{
			s.Player.ClientData = JsonNode.Parse((string)body["data"]).AsObject();
			return new Reply("{}");
		}

		private static Reply SignOut(Session s, JsonNode body)
		{
			s.Player.Session = null;
			s.Player.LastAction = DateTime.UtcNow;
			s.Player = null;
			return new Reply("{}");
		}

		private static Reply AnyAccountInfo(Session s, JsonNode body)
		{
			string id = (string)body["accountId"];
			Player player = s.Server.FindPlayer(p => p.Id == id);
			if (player == null)
			{
				return Reply.Fail(Errors.ServerFail, "no account " + id);
			}
			// Only the player's own account carries the quests (the client reads them into its own).
			JsonObject account = player.Account(s.Server);
			account.Remove("quests");
			account.Remove("questsRewards");
			account.Remove("questsWillBeAvaibleIn");
			return Reply.Ok(account);
		}

		/// <summary>
		/// {"fightType", "drop", "take"}: that page of the player's logs of that fight type.
		/// </summary>
		private static Reply FightLog(Session s, JsonNode body)
		{
			string type = (string)body["fightType"];
			int drop = (int)body["drop"];
			int take = (int)body["take"];
			var logs = new JsonArray();
			foreach (JsonObject log in s.Player.FightLogs)
			{
				if ((string)log["fightType"] == type && drop-- <= 0 && logs.Count < take)
				{
					logs.Add(log.DeepClone());
				}
			}
			return Reply.Ok(logs);
		}
	}
}
