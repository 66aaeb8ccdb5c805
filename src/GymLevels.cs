/*
 * Reads five integer gym values from one level's JSON entry. Each value falls back to 0 when its
 * key is null.
 */
using LitJson;

/// <summary>
/// Gym values for one gym level, read from that level's settings entry.
/// </summary>
public class GymLevels
{
	public int maxPetCount;
	public int maxHoursTrain;
	public int xpPerHour;
	public int coinsPerHour;
	public int trainingCoef;

	/// <summary>
	/// Each key is read on its own, so an entry with only xpPerHour gives that value and zeros for
	/// the rest.
	/// </summary>
	public static GymLevels Parse(JsonData level)
	{
		var result = new GymLevels();
		result.maxPetCount = level["maxPetCount"] != null ? (int)level["maxPetCount"] : 0;
		result.maxHoursTrain = level["maxHoursTrain"] != null ? (int)level["maxHoursTrain"] : 0;
		result.xpPerHour = level["xpPerHour"] != null ? (int)level["xpPerHour"] : 0;
		result.coinsPerHour = level["coinsPerHour"] != null ? (int)level["coinsPerHour"] : 0;
		result.trainingCoef = level["trainingCoef"] != null ? (int)level["trainingCoef"] : 0;
		return result;
	}
}
