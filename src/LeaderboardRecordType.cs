public enum LeaderboardRecordType
{
	Friends
}
