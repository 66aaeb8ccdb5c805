/// <summary>
/// Default (0) is a finished building, which the gold mine calls Completed.
/// </summary>
public enum BuildingState
{
	Default,
	Building,
	Completed = Default
}
