/*
 * Wraps each friend-related server call. Every method builds a request body from its arguments,
 * sends it through ConnectionManager.Instance.SendMessageToServer with its own request code, and
 * routes the two handlers to the caller's callbacks. Success handlers parse the reply with
 * FriendsResponce or AccountResponce when a result is expected. Failure handlers forward the raw
 * failure response, except in GetFacebookFriends, which drops it. A null callback is skipped, and
 * only AddReferral writes shared state, replacing Account.Instance.Info.
 */
using System.Collections.Generic;

public static class FriendsManagement
{
	/// <summary>
	/// The message serializes itself with ToJson. The success reply body is ignored, so onOk
	/// receives no data.
	/// </summary>
	public static void SentChatMessage(BaseMessage message, Callbacks.EmptyCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var request = message.ToJson();
		
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SentChatMessage, request,
			responceOk =>
			{
				if (onOk != null) onOk.Invoke();
			},
			responceFail =>
			{
				if (onFail != null)  onFail.Invoke(responceFail);
			});
	}
	
	/// <summary>
	/// The failure callback here is an EmptyCallback, so the failure response is discarded and the
	/// caller only learns that the call failed.
	/// </summary>
	public static void GetFacebookFriends(string accessToken, Callbacks.FriendsCallback onOk, Callbacks.EmptyCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("accessToken", accessToken);
		string content = JsonParser.Encode(parameters);

		
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetFacebookFriends, content,
			responceOk =>
			{
				var data = FriendsResponce.GetData(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke();
			});
	}
	
	public static void GetCompetFriends(Callbacks.FriendsCallback onOk, Callbacks.RawRespoceCallback onFail)
	{   
		// "{}" is an empty JSON object, so this request carries no parameters beyond its request
		// code.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetCompetFriends, "{}",
			responceOk =>
			{
				var data = FriendsResponce.GetData(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}

	public static void GetFriendRequests(Callbacks.FriendRequestsCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetFriendRequest, "{}",
			responceOk =>
			{
				// The reply is parsed as a list of friend requests, not as friends, so onOk gets a
				// FriendRequestsCallback payload.
				var data = FriendsResponce.GetFriendRequests(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
	
	public static void ApproveFriendRequest(string requestId, Callbacks.FriendsCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("requestId", requestId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ApproveFriendRequest, content,
			responceOk =>
			{
				// Approving returns the friends list, parsed with GetData. The caller can refresh
				// its friends from this one reply without a separate GetCompetFriends call.
				var data = FriendsResponce.GetData(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
	
	public static void DeclineFriendRequest(string requestId, Callbacks.FriendRequestsCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("requestId", requestId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.DeclineFriendRequest, content,
			responceOk =>
			{
				// Declining returns the pending requests instead, parsed with GetFriendRequests,
				// which matches the FriendRequestsCallback type of onOk.
				var data = FriendsResponce.GetFriendRequests(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
	
	public static void AddReferral(string name, string tag, Callbacks.EmptyCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("name", name);
		// The tag is sent under the key nameTag, while AddFriend sends its tag under the key tag.
		// Keep each key as it is when editing either method.
		parameters.Add("nameTag", tag);
		string content = JsonParser.Encode(parameters);

		
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetInviter, content,
			responceOk =>
			{
				// The reply is a full account record. Account.Instance.Info is replaced before
				// onOk runs, so onOk already sees the updated account. If GetData throws, the
				// assignment and onOk are both skipped.
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (onOk != null) onOk.Invoke();
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
	
	public static void AddFriend(string name, string tag, Callbacks.EmptyCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		parameters.Add("name", name);
		parameters.Add("tag", tag);
		string content = JsonParser.Encode(parameters);

		
		// The reply is not read, so onOk takes no data.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.MakeFriendRequest, content,
			responceOk =>
			{
				if (onOk != null) onOk.Invoke();
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
	
	public static void AddFriendWithEmail(string email, Callbacks.EmptyCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		// The friend request is addressed by email instead of by name and tag, and it uses its own
		// request code.
		parameters.Add("email", email);
		string content = JsonParser.Encode(parameters);


		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.MakeFriendRequestWithEmail, content,
			responceOk => 
			{
				if (onOk != null) onOk.Invoke();
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}

	public static void RemoveFriend(string accountId, Callbacks.FriendsCallback onOk, Callbacks.RawRespoceCallback onFail)
	{
		var parameters = new Dictionary<string, string>();
		// The account id is sent under the key friendId.
		parameters.Add("friendId", accountId);
		string content = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RemoveFriend, content,
			responceOk =>
			{
				// The reply is the updated friends list, parsed like the other friend-list
				// replies.
				var data = FriendsResponce.GetData(responceOk);
				if (onOk != null) onOk.Invoke(data);
			},
			responceFail =>
			{
				if (onFail != null) onFail.Invoke(responceFail);
			});
	}
}
