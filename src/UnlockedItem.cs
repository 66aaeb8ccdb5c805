/// <summary>
/// Values for an unlock: none, the arena, or raids.
/// </summary>
public enum UnlockedItem
{
	None,
	Arena,
	Raid
}
