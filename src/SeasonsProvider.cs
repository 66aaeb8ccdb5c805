/*
 * Keeps one lazily created instance whose season list starts empty and is replaced whole when the
 * seasons request succeeds; on an error the old list stays. The lookups and
 * ProvideSeasonsWithoutRequest use whatever list is held at call time, so before the first reply
 * they find nothing.
 */
using System.Collections.Generic;

/// <summary>
/// Keeps the active seasons, loaded after login, and answers season ends and rewards from them.
/// </summary>
public class SeasonsProvider {

	private List<ActiveSeasonRecord> seasons = new List<ActiveSeasonRecord>();

	private SeasonsProvider() {

	}
	private static SeasonsProvider _instance;
	public static SeasonsProvider Instance {
		get {
			if (_instance == null) {
				_instance = new SeasonsProvider();
			}
			return _instance;
		}
	}

	public void ProvideSeasons() {
		BusinessManagement.GetSeasonsLists(records => {
			seasons = records;
		}, MainController.Instance.RequestErrorHappened);
	}

	public void ProvideSeasonsWithoutRequest(Callbacks.SeasonsListCallback responce) {
		if (responce != null)
			responce(seasons);
	}

	public ActiveSeasonRecord ClosestSeasonEnd() {
		ActiveSeasonRecord closest = null;
		foreach (var season in seasons) {
			if (closest == null || season.completedAt < closest.completedAt)
				closest = season;
		}
		return closest;
	}

	/// <summary>
	/// Gives the reward of the season ending soonest; with no seasons, or no entry for the
	/// division, the result is a new Cash.
	/// </summary>
	public Cash ProvideSeasonRewardForDivision(int divisionId) {
		var season = ClosestSeasonEnd();
		if (season != null && season.gifts.ContainsKey(divisionId))
			return season.gifts[divisionId];
		return new Cash();
	}
}
