/*
 * Fills a grid with one item per building that can go on a chosen plot, each item holding the
 * building's settings and the text of its unmet requirements. Init records the plot and rebuilds
 * the items from the city's buildings and the building settings, while Show only sets the title
 * and refreshes the items already made. Clicking an item asks the city to build that building at
 * level 1 on the stored plot, and the panel closes only if the city accepts.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup for choosing a building for one empty plot. Each Init makes the items anew, and each
/// later Show only refreshes them.
/// </summary>
public class SelectBuildingPanel : BasePanel
{ 	
	private const int MAX_GOLD_MINES_COUNT = 5;

	[SerializeField] protected TextMeshProUGUI label;
	[SerializeField] protected GridLayoutGroup grid;

	/// <summary>
	/// Plot chosen by the last Init; every build request from an item goes to it.
	/// </summary>
	private int spotId;
    [HideInInspector]
    public List<BuildingItem> items;
	
	public override void Show()
	{
		base.Show();
		label.text = LocalizationProvider.GetString(StringKey.BUILDING_SELECT_PANEL_TITLE);

        if (items != null && items.Count > 0)
        {
            foreach (BuildingItem i in items)
                i.Refresh();
        }
	}

    public void Init(int spotId)
	{
		this.spotId = spotId;
        InitView(City.Instance.BaseBuildings, SettingsProvider.Instance.BuildingsSettings);
	}

    public void OnBuildingSelected(BuildingItem buildingItem)
    {
        if (City.Instance.BuildBuilding(buildingItem.building.id, spotId, 1))
            Close();
    }	

    protected void InitView(Dictionary<int, Building> buildings, Dictionary<int, BuildingSettings> buildingsSettings)
    {
        // The panel is reused: the items of its last opening go.
        foreach (Transform child in grid.transform)
            Destroy(child.gameObject);
        items = new List<BuildingItem>();
        foreach (BuildingSettings settings in buildingsSettings.Values)
        {
            if (settings.id == 3)
                continue;

            List<Requirement> requirements = City.Instance.GetRequerements(settings.id, 1);
            // Collects the ToString text of each requirement not yet passed, joined with no
            // separator; it stays empty when there are no requirements or all of them pass.
            string requireList = string.Empty;
            if (requirements.Count > 0)
            {

                foreach (var item in requirements)
                {
                    if (item.PassedRequirement())
                        continue;
                    
                    requireList += item.ToString();
                }
            }

            // All gold mines not yet built share one item, which ends up with the lowest id met.
            // With unbuilt mines 7 and 4 met in that order, mine 7 makes the item, then mine 4
            // replaces its settings and requirement text. Either way its max count becomes the
            // city's allowed number for the city hall level.
            if (settings.isGoldMine)
            {
                if (buildings.ContainsKey(settings.id))
                    continue;

                BuildingItem goldMine = items.FirstOrDefault(i => i.building.isGoldMine);

                if (goldMine != null)
                {
                    if (goldMine.building.id > settings.id)
                    {
                        goldMine.building = settings;
                        goldMine.requireList = requireList;
                    }
                    goldMine.building.maxCount = City.Instance.CountOfGoldminesAccordingToCityHallLevel;
                    goldMine.Refresh();
                    continue;
                }
                else
                    settings.maxCount = City.Instance.CountOfGoldminesAccordingToCityHallLevel;
            }
            GameObject building = ResourcesManager.GetUIPrefab("BuildingItem");
            GameObject go = Instantiate(building);
            go.transform.SetParent(grid.transform, false);
            BuildingItem item0 = go.GetComponent<BuildingItem>();
            item0.Init(settings, requireList);
            item0.Clicked += OnBuildingSelected;
            items.Add(item0);
        }

        // ReadyToBuild items move to the front one by one, each ahead of those moved before it, so
        // they end in reverse list order; the other items follow in list order.
        foreach (BuildingItem item in items)
        {
            if (item.State == BuildingItem.ButtonState.ReadyToBuild)
                item.transform.SetAsFirstSibling();
            else
                item.transform.SetAsLastSibling();
        }
        // A second pass pushes items already built to their max count behind everything else.
        foreach (BuildingItem item in items)
        {
            if (item.State == BuildingItem.ButtonState.BuildedMaxCount)
                item.transform.SetAsLastSibling();
        }
        StartCoroutine(GridReposition());
    }

    IEnumerator GridReposition()
    {
        // Reads the grid width only at the end of the frame, after the new items have gone through
        // it, then shifts the grid right by half that width.
        yield return new WaitForEndOfFrame();
        grid.transform.localPosition = new Vector3(((RectTransform)grid.transform).sizeDelta.x / 2, 0);
    }
}
