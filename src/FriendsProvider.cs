/*
 * A lazily created singleton keeps the lists. Lookups and removals work only on what is cached.
 * ProvideCompetFriends stores the Compet list it gets from the server before passing it on. Friend
 * requests are fetched and passed on but never stored.
 */
using System.Collections.Generic;

/// <summary>
/// Caches the friend lists by source; a list is null until it is loaded.
/// </summary>
public class FriendsProvider {

	private Dictionary<FriendType, List<Friend>> friends = new Dictionary<FriendType, List<Friend>>();

	private FriendsProvider() {

	}
	private static FriendsProvider _instance;
	public static FriendsProvider Instance {
		get {
			if (_instance == null) {
				_instance = new FriendsProvider();
			}
			return _instance;
		}
	}

	public void ClearFriends() {
		friends.Clear();
	}

	public List<Friend> GetFriends(FriendType type) {
		return friends.ContainsKey(type) ? friends[type] : null;
	}

	public Friend GetFriendById(string accountId, FriendType type) {
		var list = GetFriends(type);
		// This returns null both when the list isn't loaded and when no friend has that id.
		return list == null ? null : list.Find(f => f.AccountId == accountId);
	}

	public void UpdateFriendList(FriendType type, List<Friend> list) {
		// This replaces the whole cached list for the source.
		friends[type] = list;
	}

	public void RemoveById(FriendType type, string accountId) {
		var list = GetFriends(type);
		// Nothing happens if the list hasn't been loaded.
		if (list != null)
			list.RemoveAll(f => f.AccountId == accountId);
	}

	public void ProvideCompetFriends(Callbacks.FriendsCallback onOk, Callbacks.RawRespoceCallback onFail) {
		FriendsManagement.GetCompetFriends(list => {
			// A failed fetch leaves the cached list as it was.
			UpdateFriendList(FriendType.Compet, list);
			if (onOk != null)
				onOk(list);
		}, raw => {
			if (onFail != null)
				onFail(raw);
		});
	}

	public void ProvideFriendRequests(Callbacks.FriendRequestsCallback onOk, Callbacks.RawRespoceCallback onFail = null) {
		FriendsManagement.GetFriendRequests(requests => {
			if (onOk != null)
				onOk(requests);
		}, raw => {
			if (onFail != null)
				onFail(raw);
		});
	}
}
