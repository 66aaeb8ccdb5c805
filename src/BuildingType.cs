/// <summary>
/// Ids of the buildings a pet can guard, as the server sends them.
/// </summary>
public enum BuildingType
{
	CITY = 2,
	STORAGE_BASE_IGS = 7,
	MINE_1 = 20,
	MINE_2 = 21,
	MINE_3 = 22,
	MINE_4 = 23,
	MINE_5 = 24
}
