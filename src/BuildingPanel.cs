using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The round of buttons shown over a tapped building: which list of the building's ClickButtons
/// depends on the mode. A button marked closeAfterClick closes the panel before its action runs;
/// with upgrading not allowed (maximum level) the upgrade button is greyed out.
/// </summary>
public class BuildingPanel : BasePanel
{
	private const string UpgradeIcon = "Buttons/HUD_IconUpgrade";

	[SerializeField]
	private GridLayoutGroup buttonsGrid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public void Init(BuildingPanelMode mode, BaseBuilding building, bool canUpgrade)
	{
		title.text = building.Building.Name;
		for (int i = buttonsGrid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(buttonsGrid.transform.GetChild(i).gameObject);
		foreach (ClickButton button in Buttons(mode, building))
		{
			ImageItem item = Instantiate(ResourcesManager.GetUIPrefab("Image")).GetComponent<ImageItem>();
			item.transform.SetParent(buttonsGrid.transform, false);
			item.InitAll(button.imageName, string.Empty);
			// The button is named after its icon, e.g. "HUD_IconUpgrade".
			item.Button.name = button.imageName.Substring(button.imageName.LastIndexOf('/') + 1);
			if (button.imageName == UpgradeIcon && !canUpgrade)
			{
				item.ImageColor = Color.gray;
				item.Interactable = false;
				continue;
			}
			ClickButton clicked = button;
			item.Button.onClick.AddListener(() =>
			{
				if (clicked.closeAfterClick)
					Close();
				clicked.callback();
			});
		}
	}

	private static List<ClickButton> Buttons(BuildingPanelMode mode, BaseBuilding building)
	{
		switch (mode)
		{
			case BuildingPanelMode.BuildAndUpgrade:
				return building.BuildButtons;
			case BuildingPanelMode.SpeedUp:
				return building.SpeedUpButtons;
			case BuildingPanelMode.CancelMove:
				return building.CancelMoveButtons;
			default:
				return building.UpgradeButtons;
		}
	}
}
