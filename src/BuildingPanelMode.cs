/// <summary>
/// The four modes a building panel can be opened in.
/// </summary>
public enum BuildingPanelMode
{
	BuildAndUpgrade,
	Upgrade,
	SpeedUp,
	CancelMove
}
