// Stands in for the server's friend and referral services.
using System;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public class FriendRequest
	{
		public string Id;
		public Player From, To;
		public DateTime CreatedAt;
	}

	public static class FriendHandlers
	{
		public static void Register(GameServer server)
		{
			server.Handlers[Code.SetInviter] = SetInviter;
			server.Handlers[Code.MakeFriendRequest] = MakeFriendRequest;
			server.Handlers[Code.SentChatMessage] = SentChatMessage;
		}

		private static Player Find(GameServer server, string name, string tag)
		{
			return server.FindPlayer(p => p.Name == name && p.NameTag == tag);
		}

		/// <summary>
		/// {"name", "nameTag"}: the player who invited this one; set once. Replies with the account.
		/// </summary>
		private static Reply SetInviter(Session s, JsonNode body)
		{
			Player inviter = Find(s.Server, (string)body["name"], (string)body["nameTag"]);
			if (inviter == null || inviter == s.Player || s.Player.InviterId != string.Empty)
			{
				return Reply.Fail(Errors.ServerFail, "no such inviter, or the inviter is already set");
			}
			s.Player.InviterId = inviter.Id;
			s.Player.InviterName = inviter.Name;
			s.Player.InviterTag = inviter.NameTag;
			return Reply.Ok(s.Player.Account(s.Server));
		}

		/// <summary>
		/// {"name", "tag"}: a friend request from this player to that one, kept until answered.
		/// </summary>
		private static Reply MakeFriendRequest(Session s, JsonNode body)
		{
			Player to = Find(s.Server, (string)body["name"], (string)body["tag"]);
			if (to == null || to == s.Player)
			{
				return Reply.Fail(Errors.ServerFail, "no such player");
			}
			foreach (FriendRequest request in s.Server.FriendRequests)
			{
				if (request.From == s.Player && request.To == to)
				{
					return Reply.Fail(Errors.DuplicateFriendRequest, "request already sent");
				}
			}
			s.Server.FriendRequests.Add(new FriendRequest { Id = Guid.NewGuid().ToString("N"), From = s.Player, To = to, CreatedAt = DateTime.UtcNow });
			return new Reply("{}");
		}

		/// <summary>
		/// {"to", "body", "type"}: relayed to the account "to" as an AsyncChatMessage push
		/// {"type", "from": {"id", "name"}, "body"}; an error when that player is not connected.
		/// </summary>
		private static Reply SentChatMessage(Session s, JsonNode body)
		{
			string toId = (string)body["to"];
			Player to = s.Server.FindPlayer(p => p.Id == toId);
			if (to == null || to.Session == null)
			{
				return Reply.Fail(Errors.ServerFail, "the player is not connected");
			}
			Push(to, (string)body["type"], s.Player, (string)body["body"]);
			return new Reply("{}");
		}

		/// <summary>
		/// An AsyncChatMessage push of that type from one player to another, if the other is connected.
		/// </summary>
		public static void Push(Player to, string type, Player from, string body)
		{
			if (to.Session == null)
			{
				return;
			}
			var message = new JsonObject { ["type"] = type, ["from"] = new JsonObject { ["id"] = from.Id, ["name"] = from.Name }, ["body"] = body ?? string.Empty };
			to.Session.Push(Code.AsyncChatMessage, message.ToJsonString());
		}
	}
}
