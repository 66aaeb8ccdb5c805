using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the next level of a building brings (each value with its gain), its price and build time;
/// the upgrade button starts it (or builds the building when it is not built yet).
/// </summary>
public class BuildingUpgradePanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	[SerializeField]
	private TMPro.TextMeshProUGUI info;

	[SerializeField]
	private TMPro.TextMeshProUGUI price;

	[SerializeField]
	private Image image;

	private BaseBuilding building;

	public void Init(BaseBuilding building)
	{
		this.building = building;
		title.text = string.Format(LocalizationProvider.GetString(StringKey.UPGRADE_BUILDING_TO_LEVEL), building.Building.Name, building.Level + 1);
		image.overrideSprite = building.Image2D;
		string text = string.Empty;
		foreach (BuildingLevelData data in building.GetUpdateInfo())
			text += data.text + " " + data.currentValue + " +" + data.deltaValue + "\n";
		info.text = text;
		price.text = building.Building.UpdatePrice.ToString();
	}

	public void OnUpgrade()
	{
		Close();
		if (building.Level > 0)
			building.StartUpgrade();
		else
			building.Build();
	}
}
