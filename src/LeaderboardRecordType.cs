/// <summary>
/// Chooses between the friends leaderboard and the global one.
/// </summary>
public enum LeaderboardRecordType
{
	Friends,
	Global
}
