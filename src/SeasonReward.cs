/*
 * Holds the outcome of one finished rating season for an account and builds it from server JSON.
 * Parse reads ratings, rank and completedAt from the top level. The reward cash and division come
 * from the nested gift object, and the season name and end date from the nested season object.
 */
using System;
using LitJson;

public class SeasonReward {
	public Cash RewardCash = new Cash();
	public int RatingBefore, RatingAfter;
	public int Rank;
	public DateTime ApplyedAt;
	public int DivisionId;
	public string Name;
	public DateTime SeasonCompleatedAt;

	public SeasonReward () {
	}

	public SeasonReward (int ratingBefore, int ratingAfter, int rank, DateTime applyedAt, int divisionId, Cash rewardCash, string name, DateTime seasonCompleatedAt) {
		RatingBefore = ratingBefore;
		RatingAfter = ratingAfter;
		Rank = rank;
		ApplyedAt = applyedAt;
		DivisionId = divisionId;
		RewardCash = rewardCash;
		Name = name;
		SeasonCompleatedAt = seasonCompleatedAt;
	}
	
	public static SeasonReward Parse (JsonData jSeasonReward) {
		// Without a gift object the problem is logged and an empty reward is returned, with zero
		// cash, zero ratings and default dates.
		if (jSeasonReward ["gift"] == null) {
			Logger.Log (LogMode.Error, LoggerLogType.Network, "bad season rewards");
			return new SeasonReward ();
		}
		Cash giftCash = Cash.Parse (jSeasonReward ["gift"] ["cash"]);
		int divisionId = jSeasonReward ["gift"] ["divisionId"] != null ? (int)jSeasonReward ["gift"] ["divisionId"] : 0;
		int ratingBefore = jSeasonReward ["ratingBefore"] != null ? (int)jSeasonReward ["ratingBefore"] : 0;
		int ratingAfter = jSeasonReward ["ratingAfter"] != null ? (int)jSeasonReward ["ratingAfter"] : 0;
		int rank = jSeasonReward ["rank"] != null ? (int)jSeasonReward ["rank"] : 0;
		// A missing date becomes DateTime.MinValue, and a present one is parsed and shifted to
		// local time; a malformed string throws FormatException here. The top-level completedAt
		// fills ApplyedAt.
		DateTime applyedAt = jSeasonReward ["completedAt"] != null ? DateTime.Parse ((string)jSeasonReward ["completedAt"]).ToLocalTime () : DateTime.MinValue;
		string name = jSeasonReward ["season"] ["name"] != null ? (string)jSeasonReward ["season"]["name"] : string.Empty;

		DateTime seasonCompleatedAt = jSeasonReward ["season"] ["completedAt"] != null ? DateTime.Parse ((string)jSeasonReward ["season"] ["completedAt"]).ToLocalTime () : DateTime.MinValue;
		return new SeasonReward (ratingBefore, ratingAfter, rank, applyedAt, divisionId, giftCash, name, seasonCompleatedAt);
	}
}
