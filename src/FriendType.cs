/// <summary>
/// The source of a friend; FriendsProvider keeps one list for each source.
/// </summary>
public enum FriendType
{
	Compet,
	Facebook
}
