using System.Collections.Generic;
using LitJson;

/// <summary>
/// Settings of one building id: for each level, the price and the seconds it takes to reach it,
/// and the buildings it requires. Ids 20 and up are the gold mines.
/// </summary>
public class BuildingSettings
{
	public int id;
	public bool isGoldMine;
	public int maxCount;
	public int maxLevel;
	public Dictionary<int, Cash> buildingPrice = new Dictionary<int, Cash>();
	public Dictionary<int, int> buildingTime = new Dictionary<int, int>();
	public Dictionary<int, List<Requirement>> levelRequerementes = new Dictionary<int, List<Requirement>>();

	public string Name
	{
		get { return LocalizationProvider.GetString(StringKey.BUILDING_NAME_.ToString() + id); }
	}

	/// <summary>
	/// Levels are read in file order, which callers take to be ascending.
	/// </summary>
	public static BuildingSettings Parse(JsonData jBuilding)
	{
		var settings = new BuildingSettings();
		settings.id = (int)jBuilding["id"];
		settings.isGoldMine = settings.id >= 20;
		settings.maxCount = jBuilding["maxCount"] != null ? (int)jBuilding["maxCount"] : 1;
		foreach (var item in jBuilding["levels"].Dictionary)
		{
			int level = int.Parse(item.Key);
			settings.buildingPrice.Add(level, Cash.Parse(item.Value["price"]));
			settings.buildingTime.Add(level, item.Value["time"] != null ? (int)item.Value["time"] : 0);
			if (item.Value["requires"] != null)
			{
				var requirements = new List<Requirement>();
				foreach (JsonData jRequirement in item.Value["requires"].List)
				{
					requirements.Add(new BuildingRequirement().Parse(jRequirement));
				}
				settings.levelRequerementes.Add(level, requirements);
			}
			if (level > settings.maxLevel)
				settings.maxLevel = level;
		}
		return settings;
	}
}
