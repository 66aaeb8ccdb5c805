/// <summary>
/// Building ids as the server and settings number them. Hall and CityHall, and Veterinarian and
/// Veterenarrian, are two names for one building.
/// </summary>
public enum BuildingId
{
	Spot = 0,
	Gym = 1,
	CityHall = 2,
	Stables = 5,
	Veterinarian = 6,
	Vault = 7,
	Library = 8,
	GoldMineFirst = 20,
	GoldMineSecond = 21,
	GoldMineThird = 22,
	GoldMineFourth = 23,
	GoldMineFifth = 24,
	Hall = CityHall,
	Veterenarrian = Veterinarian
}
