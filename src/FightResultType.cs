/// <summary>
/// Win is another name for Victory, the server's word, which ToString gives.
/// </summary>
public enum FightResultType
{
	Defeat,
	Victory,
	Draw,
	Win = Victory
}
