public class BuildingConstructorManager
{
	/// <summary>
	/// Values are building ids.
	/// </summary>
	public enum BuildingsEnum
	{
		CityHall = 2
	}
}
