/*
 * Keeps leaderboard records by type in a lazily created singleton, loading them through
 * LeaderboardsManagement and reloading only after more than a minute has passed since the last
 * load. ProvideLeaderboards reloads, rebuilds the Friends list from game friends and, for
 * Facebook-linked profiles, Facebook friends, then hands the shared dictionary to the callback.
 * AddFriendsLeaderboard merges friends into that list and ranks it by rating.
 */
using Profile;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardsProvider {

	private Dictionary<LeaderboardRecordType, List<LeaderboardRecord>> leaderboards = new Dictionary<LeaderboardRecordType, List<LeaderboardRecord>>();
	private const int RELOAD_INTERVAL_IN_MINUTES = 1;

	private LeaderboardsProvider() {

	}
	private static LeaderboardsProvider _instance;
	public static LeaderboardsProvider Instance {
		get {
			if (_instance == null) {
				_instance = new LeaderboardsProvider();

			}
			return _instance;
		}
	}



	public void Init() {
		leaderboards.Clear();
		LeaderboardsManagement.GetLogs(leadbrds => {
			leaderboards = leadbrds;
			lastReloadedTime = TimeUtil.Now;
		}, MainController.Instance.RequestErrorHappened);
	}

	public void Clear() {
		if (leaderboards != null)
			leaderboards.Clear();
		// Resetting to the default DateTime makes the next ProvideLeaderboards call reload, since
		// the time elapsed since DateTime.MinValue exceeds the interval.
		lastReloadedTime = default(DateTime);
	}

	DateTime lastReloadedTime;


	public int GetDivisionIdBasedOnRating(int rating){
		// Walks from the highest id down to 1 and returns the first division whose minimum the
		// rating reaches; with minimums 1:0, 2:100, 3:500 and rating 250, id 3 fails and id 2 is
		// returned. Returns 0 if none match.
		for (int divId = SettingsProvider.Instance.RatingDivisions.Count; divId > 0; --divId) {
			if (!SettingsProvider.Instance.RatingDivisions.ContainsKey(divId)) {
				Logger.Log(LogMode.Error, LoggerLogType.Settings, "incorrect ids of RatingDivisions" );
			}

			if (SettingsProvider.Instance.RatingDivisions[divId].minPointsNeeded <= rating) {
				return divId;
			}

		}
		return 0;
	}

	public Dictionary<LeaderboardRecordType, List<LeaderboardRecord>> AddFriendsLeaderboard(List<Friend> friends) {


		// Friends already in the list only get their avatar refreshed and are removed from the
		// caller's list; i is decremented so the element shifted into slot i is not skipped.
		for (int i = 0; i < friends.Count; ++i) {
			foreach (var rec in leaderboards[LeaderboardRecordType.Friends]) {
				if (rec.AccountId == friends[i].AccountId) {
					rec.avatar = friends[i].Avatar;
					friends.RemoveAt(i);
					--i;
					break;
				}
			}
		}

		for (int i = 0; i < friends.Count; ++i) {
			leaderboards[LeaderboardRecordType.Friends].Add(new LeaderboardRecord(0, friends[i].AccountId, friends[i].CompetName, friends[i].NameTag, friends[i].Country, friends[i].Rating, true, friends[i].Avatar));
		}

		// Sorts by descending rating, so the rank loop below gives the highest rating rank 1.
		leaderboards[LeaderboardRecordType.Friends].Sort(
		delegate(LeaderboardRecord friend1, LeaderboardRecord friend2) {
			return friend2.Rating.CompareTo(friend1.Rating);
		});
		

		for (int i = 0; i < leaderboards[LeaderboardRecordType.Friends].Count; ++i) {
			leaderboards[LeaderboardRecordType.Friends][i].RankId = i+1;
		}

		return leaderboards;
	}
		
	public void ProvideLeaderboards(Callbacks.LeaderboardsCallback responce) {
		if ((TimeUtil.Now - lastReloadedTime).TotalMinutes > RELOAD_INTERVAL_IN_MINUTES) {
			LeaderboardsManagement.GetLogs(leadbrds => {
				leaderboards = leadbrds;
				lastReloadedTime = TimeUtil.Now;

				FriendsManagement.GetCompetFriends(competFriends => {
					if (!leaderboards.ContainsKey(LeaderboardRecordType.Friends)) {
						leaderboards.Add(LeaderboardRecordType.Friends, new List<LeaderboardRecord>());
					}
					else {

						// The Friends list is replaced so that repeated reloads do not pile up
						// duplicate records.
						leaderboards[LeaderboardRecordType.Friends] = new List<LeaderboardRecord>();
					}
					// append data with friends
					AddFriendsLeaderboard(competFriends);
					// provide leaderboards to interested class
					if (ProfileManager.GetCurrentProfile().IsFacebookLinked) {
						FacebookController.Instance.GetFriendList((friends) => {
							AddFriendsLeaderboard(friends);
							responce(leaderboards);
						}, () => {
							// If the Facebook request fails, the leaderboards still go out with
							// the game friends already merged.
							responce(leaderboards);
						}, null);
					} else {
						responce(leaderboards);
					}
				}, raw => {
					// If the friends request fails, the freshly loaded leaderboards are still
					// delivered.
					responce(leaderboards);
				});
			}, MainController.Instance.RequestErrorHappened);
		} else {
			responce(leaderboards);
		}
	}
}
