/// <summary>
/// Three states of a beast item: Locked (0, the default), Passed, Unlocked.
/// </summary>
public enum BeastItemState
{
	Locked,
	Passed,
	Unlocked
}
