using System.Collections.Generic;
using LitJson;

/// <summary>
/// Arena limits: the lowest pet level allowed in, and how far an opponent's pet level may differ.
/// </summary>
public class ArenaSettings
{
	public int minPetLevelForArena;

	// Pet level from which a delta holds -> delta.
	private SortedDictionary<int, int> levelDeltas = new SortedDictionary<int, int>();

	/// <summary>
	/// Half-width of the level window: level 10 with a delta of 2 allows opponents of 8 to 12. The
	/// delta of the highest listed level not above petLevel applies; below all of them it is 0.
	/// </summary>
	public int GetLevelDeltaForPetLevel(int petLevel)
	{
		int delta = 0;
		foreach (var item in levelDeltas)
		{
			if (item.Key > petLevel)
				break;
			delta = item.Value;
		}
		return delta;
	}

	public static ArenaSettings Parse(JsonData jArena)
	{
		var arena = new ArenaSettings();
		arena.minPetLevelForArena = jArena["minPetLevel"] != null ? (int)jArena["minPetLevel"] : 0;
		if (jArena["levelDelta"] != null)
		{
			foreach (var item in jArena["levelDelta"].Dictionary)
			{
				arena.levelDeltas.Add(int.Parse(item.Key), (int)item.Value);
			}
		}
		return arena;
	}
}
