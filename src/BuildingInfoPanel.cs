using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A building's description and the values of its current level (capacity, gold per hour ...).
/// </summary>
public class BuildingInfoPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	[SerializeField]
	private TMPro.TextMeshProUGUI description;

	[SerializeField]
	private TMPro.TextMeshProUGUI info;

	[SerializeField]
	private Image image;

	public void Init(BaseBuilding building)
	{
		title.text = building.Building.Name;
		description.text = building.Building.Description;
		image.overrideSprite = building.Image2D;
		string text = string.Empty;
		foreach (BuildingLevelData data in building.GetInfo())
			text += data.text + " " + data.currentValue + "\n";
		info.text = text;
	}
}
