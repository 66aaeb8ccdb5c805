/// <summary>
/// Values are building ids; the Artifactarium is the city hall, whose level is the player's level.
/// </summary>
public enum BaseBuildingID
{
	Artifactarium = 2,
	Library = 8
}
