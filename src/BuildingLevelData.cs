/// <summary>
/// One row of building info for display: a label, the current value, and the increase shown beside
/// it; the two-argument form leaves the increase empty.
/// </summary>
public class BuildingLevelData
{
	public string text;
	public string currentValue;
	public string deltaValue;

	public BuildingLevelData (string text, string currentValue, string deltaValue)
	{
		this.text = text;
		this.currentValue = currentValue;
		this.deltaValue = deltaValue;
	}

	public BuildingLevelData (string text, string currentValue)
	{
		this.text = text;
		this.currentValue = currentValue;
		this.deltaValue = string.Empty;
	}
}
