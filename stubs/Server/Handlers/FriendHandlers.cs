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
			server.Handlers[Code.GetCompetFriends] = GetCompetFriends;
			server.Handlers[Code.GetFriendRequest] = GetFriendRequest;
			server.Handlers[Code.ApproveFriendRequest] = ApproveFriendRequest;
			server.Handlers[Code.DeclineFriendRequest] = DeclineFriendRequest;
			server.Handlers[Code.RemoveFriend] = RemoveFriend;
			server.Handlers[Code.GetInvitedFriendCount] = GetInvitedFriendCount;
			server.Handlers[Code.AnyAccountInfo] = AnyAccountInfo;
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
			if (s.Player.Friends.Contains(to))
			{
				return Reply.Fail(Errors.DuplicateFriendRequest, "already friends");
			}
			foreach (FriendRequest request in s.Server.FriendRequests)
			{
				if (request.From == s.Player && request.To == to || request.From == to && request.To == s.Player)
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

		/// <summary>
		/// A friend as Friend.Parse reads it.
		/// </summary>
		private static JsonObject Friend(Player p)
		{
			return new JsonObject
			{
				["accountId"] = p.Id, ["facebookName"] = string.Empty, ["nameTag"] = p.NameTag, ["competName"] = p.Name,
				["avatar"] = string.Empty, ["rating"] = p.Rating, ["online"] = p.Session != null,
				["countryIso"] = p.CountryIso, ["inviter"] = p.InviterId
			};
		}

		private static Reply Friends(Player player)
		{
			var list = new JsonArray();
			foreach (Player friend in player.Friends)
			{
				list.Add(Friend(friend));
			}
			return Reply.Ok(list);
		}

		/// <summary>
		/// One side of a friend request as FriendRequest.Parse reads it.
		/// </summary>
		private static JsonObject Side(Player p)
		{
			return new JsonObject { ["accountId"] = p.Id, ["rating"] = p.Rating, ["competName"] = p.Name, ["nameTag"] = p.NameTag, ["cityLevel"] = p.Level, ["inviter"] = p.InviterId };
		}

		/// <summary>
		/// The requests made to this player, not yet answered.
		/// </summary>
		private static Reply Requests(GameServer server, Player player)
		{
			var list = new JsonArray();
			foreach (FriendRequest request in server.FriendRequests)
			{
				if (request.To == player)
				{
					list.Add(new JsonObject { ["id"] = request.Id, ["from"] = Side(request.From), ["to"] = Side(request.To), ["createdAt"] = request.CreatedAt.ToString("o") });
				}
			}
			return Reply.Ok(list);
		}

		private static FriendRequest TakeRequest(Session s, JsonNode body)
		{
			string id = (string)body["requestId"];
			FriendRequest found = s.Server.FriendRequests.Find(r => r.Id == id && r.To == s.Player);
			if (found != null)
			{
				s.Server.FriendRequests.Remove(found);
			}
			return found;
		}

		private static Reply GetCompetFriends(Session s, JsonNode body)
		{
			return Friends(s.Player);
		}

		private static Reply GetFriendRequest(Session s, JsonNode body)
		{
			return Requests(s.Server, s.Player);
		}

		/// <summary>
		/// {"requestId"}: the two become friends, each is told by a FriendshipStart push; replies with
		/// the friends.
		/// </summary>
		private static Reply ApproveFriendRequest(Session s, JsonNode body)
		{
			FriendRequest request = TakeRequest(s, body);
			if (request == null)
			{
				return Reply.Fail(Errors.ServerFail, "no such request");
			}
			if (!request.To.Friends.Contains(request.From))
			{
				request.To.Friends.Add(request.From);
				request.From.Friends.Add(request.To);
			}
			Push(request.From, "FriendshipStart", request.To, string.Empty);
			Push(request.To, "FriendshipStart", request.From, string.Empty);
			return Friends(s.Player);
		}

		/// <summary>
		/// {"requestId"}: the request is dropped; replies with the requests left.
		/// </summary>
		private static Reply DeclineFriendRequest(Session s, JsonNode body)
		{
			if (TakeRequest(s, body) == null)
			{
				return Reply.Fail(Errors.ServerFail, "no such request");
			}
			return Requests(s.Server, s.Player);
		}

		/// <summary>
		/// {"friendId"}: the friendship ends on both sides, each is told by a FriendshipEnd push from
		/// the other; replies with the friends left.
		/// </summary>
		private static Reply RemoveFriend(Session s, JsonNode body)
		{
			string id = (string)body["friendId"];
			Player friend = s.Player.Friends.Find(p => p.Id == id);
			if (friend == null)
			{
				return Reply.Fail(Errors.ServerFail, "not a friend");
			}
			s.Player.Friends.Remove(friend);
			friend.Friends.Remove(s.Player);
			Push(friend, "FriendshipEnd", s.Player, string.Empty);
			Push(s.Player, "FriendshipEnd", friend, string.Empty);
			return Friends(s.Player);
		}

		/// <summary>
		/// {"fields": ["InvitedFriendsCount"]}: how many players entered this one as their inviter, as a string.
		/// </summary>
		private static Reply GetInvitedFriendCount(Session s, JsonNode body)
		{
			int count = 0;
			foreach (Player p in s.Server.Players)
			{
				if (p.InviterId == s.Player.Id)
				{
					count++;
				}
			}
			return Reply.Ok(new JsonObject { ["data"] = new JsonObject { ["InvitedFriendsCount"] = count.ToString() } });
		}

		/// <summary>
		/// {"accountId"}: that player's account.
		/// </summary>
		private static Reply AnyAccountInfo(Session s, JsonNode body)
		{
			string id = (string)body["accountId"];
			Player player = s.Server.FindPlayer(p => p.Id == id);
			if (player == null)
			{
				return Reply.Fail(Errors.ServerFail, "no such account");
			}
			return Reply.Ok(player.Account(s.Server));
		}
	}
}
