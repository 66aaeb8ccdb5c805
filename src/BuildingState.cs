/// <summary>
/// Default (0) is a finished building.
/// </summary>
public enum BuildingState
{
	Default,
	Building
}
