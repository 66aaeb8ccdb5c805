/*
 * Holds one leaderboard row, and only RankId and avatar can be set after construction. DivisionId,
 * Image and CountryFlag are computed on every read. The rating is sent to LeaderboardsProvider for
 * a division id, and that id looks up the division's sprite in the settings. The flag sprite is
 * loaded from Resources under the country string.
 */
using UnityEngine;

/// <summary>
/// One row of a leaderboard: a player with rank, rating and the division the rating falls in.
/// </summary>
public class LeaderboardRecord
{
	public LeaderboardRecord(int rankId, string accountId, string playerName, string playerTag, string country, int rating, bool myFriend, Texture2D avatar = null)
	{
		RankId = rankId;
		AccountId = accountId;
		PlayerName = playerName;
		PlayerTag = playerTag;
		Country = country;
		Rating = rating;
		MyFriend = myFriend;
		this.avatar = avatar;
	}

	public int RankId { get; set; }

	public string AccountId { get; private set; }

	public string PlayerName { get; private set; }

	public string PlayerTag { get; private set; }

	public string Country { get; private set; }

	public int Rating { get; private set; }

	public bool MyFriend { get; private set; }

	public Texture2D avatar;

	public int DivisionId
	{
		get { return LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Rating); }
	}

	public Sprite Image
	{
		get { return SettingsProvider.Instance.RatingDivisions[DivisionId].Image; }
	}

	public Sprite CountryFlag
	{
		get { return Resources.Load<Sprite>("Flags/" + Country); }
	}
}
