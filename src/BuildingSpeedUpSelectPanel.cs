/*
 * Shows three selection slots for buildings under construction and lets the player speed one up or
 * cancel it. Init reads the city's in-progress list, rebuilds and fills the slots, and subscribes
 * to the city's cancel, speed-up and finish events. Each of those events re-reads the list and
 * refills the slots. Slots at or beyond the simultaneous limit show a city hall level requirement
 * instead. Init must run before Close, since Close indexes the slot list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingSpeedUpSelectPanel : BasePanel
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private GridLayoutGroup gridLayout;
    [SerializeField] private Sprite defaultItemSprite;

    private List<Building> buildingsInProcessList;
    private List<SelectionItem> selectionItemsList;
    private string panelTitle;
    private string panelDescription;
    private int currentPetTrainHours;
    private int maxBuildingsSimultaneouslyCount;
    /// <summary>
    /// The slot count is fixed at three whatever the simultaneous limit is, and every loop here
    /// indexes up to this value.
    /// </summary>
    private int maxBuildingsCount = 3;

    public void Init(string _title, string _description, int _maxBuildingsSimultaneouslyCount)
    {
        // The list and the limit must be set before InitGridItems, because SetSelectionitems reads
        // both.
        RefreshBuildings();

        maxBuildingsSimultaneouslyCount = _maxBuildingsSimultaneouslyCount;
        panelTitle = _title;
        panelDescription = _description;
        InitGridItems(gridLayout);

        title.text = panelTitle;
        description.text = panelDescription;

        // These handlers are removed in OnDestroy, and before they are added again by a later Init.
        City.Instance.BuildingCanceled -= BuildingCanceled;
        City.Instance.BuildingCanceled += BuildingCanceled;
        City.Instance.BuildingSpeedUpped -= BuildingsSpeedUpped;
        City.Instance.BuildingSpeedUpped += BuildingsSpeedUpped;
        City.Instance.BuildingConstructionFinished -= BuildingConstructionFinished;
        City.Instance.BuildingConstructionFinished += BuildingConstructionFinished;
    }

    private void InitGridItems(GridLayoutGroup _gridLayout)
    {
        // A repeated Init destroys the previous slots so they do not pile up in the grid.
        if (selectionItemsList == null)
        {
            selectionItemsList = new List<SelectionItem>();
        }
        else
        {
            for (int i = 0; i < selectionItemsList.Count; i++)
            {
                Destroy(selectionItemsList[i].gameObject);
            }

            selectionItemsList.Clear();
        }
        for (int i = 0; i < maxBuildingsCount; i++)
        {
            GameObject obj = ResourcesManager.GetUIPrefab("SelectionItem");
            GameObject objInstantiated = GameObject.Instantiate(obj);
            SelectionItem item = objInstantiated.GetComponent<SelectionItem>();

            objInstantiated.transform.SetParent(_gridLayout.transform);
            // SetParent without false keeps world values, so position and scale are reset to fit
            // the grid.
            objInstantiated.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, 0);
            objInstantiated.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            selectionItemsList.Add(item);
            item.OnClick += SelectItemClicked;
        }

        // Runs after all slots are parented so the fitter sees the full set.
        gridLayout.GetComponent<GridLayoutScreenFitter>().AdjustToWidth();
        SetSelectionitems();
    }

    public void SelectItemClicked(SelectionItem sitem, bool isConfirmAction)
    {
        // A null ControllItem casts to null. A confirm click speeds the building up, any other
        // click cancels it, and completed buildings are ignored.
        Building theBuilding = (Building)sitem.ControllItem;
        if (sitem.ControllItem != null)
        {
            if (isConfirmAction)
            {
                if (!theBuilding.IsCompleted)
                {
                    SpeedUpBuilding(theBuilding);
                }
            }
            else
            {
                if (!theBuilding.IsCompleted)
                {
                    AbortBuilding(theBuilding);
                }
            }
        }
    }

    /// <summary>
    /// Handles clicks on locked slots through OnEmptyClickAction. It shows the upgrade-residence
    /// popup only when a city hall exists, otherwise it logs an error.
    /// </summary>
    public void SelectItemClicked()
    {
        if (City.Instance.BaseBuildings.ContainsKey((int)BuildingConstructorManager.BuildingsEnum.CityHall))
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.UPGRADE_RESIDENCE_HEADER),
                LocalizationProvider.GetString(StringKey.UPGRADE_RESIDENCE_DESCRIPTION),
                false);
        }
        else
        {
            Debug.LogError("Can't find city hall");
        }
    }

    public override void Close()
    {
        // Detaches the slot click handlers. This throws if Init never created the list.
        for (int i = 0; i < maxBuildingsCount; i++)
        {
            SelectionItem item = selectionItemsList[i];
            item.OnClick -= SelectItemClicked;
        }

        base.Close();
    }

    private void SetSelectionitems()
    {
        for (int i = 0; i < maxBuildingsCount; i++)
        {
            SelectionItem item = selectionItemsList[i];

            // With a limit of 2, slots 0 and 1 show buildings or stay empty. Slot 2 shows the
            // requirement for GetRequiredCityHallLevel(3), since i + 1 is the slot's one-based
            // number.
            if (i < maxBuildingsSimultaneouslyCount)
            {
                if (i < buildingsInProcessList.Count)
                {
                    Building building = buildingsInProcessList[i];
                    // Completed buildings and those with no time left show as empty slots.
                    if (!building.IsCompleted && building.TimeToCompleteLong > 0)
                    {
                        // The slot image comes from the building's spot, looked up by building id
                        // then spotId.
                        Sprite itemSprite = City.Instance.Spots[City.Instance.BaseBuildings[building.id].spotId].BaseBuilding.Image2D;
                        item.Refresh(
                                     building.Name,
                                     TimeUtil.StringTimeFromSeconds((int)building.TimeToCompleteLong),
                                     itemSprite,
                                     defaultItemSprite,
                                     building.SpeedUpPrice.ToString(),
                                     null,
                                     building,
                                     false
                                    );
                    }
                    else
                    {
                        item.Refresh(
                                     string.Empty,
                                     defaultItemSprite,
                                     false
                                    );
                    }
                }
                else
                {
                    item.Refresh(
                                 string.Empty,
                                 defaultItemSprite,
                                 false
                                );
                }
            }
            else
            {
                item.Refresh(
                             string.Format(LocalizationProvider.GetString(StringKey.BUILDING_SPEED_UP_POPUP_CITY_HALL_REQUIREMENT),
                                                                                City.Instance.GetRequiredCityHallLevel(i + 1)),
                             defaultItemSprite,
                             true
                            );
                // Removing before adding keeps each refill from stacking another handler on the
                // same slot.
                item.OnEmptyClickAction -= SelectItemClicked;
                item.OnEmptyClickAction += SelectItemClicked;
            }
        }
    }

    private void AbortBuilding(Building theBuilding)
    {
        // Cancelled as on its spot, so a first build also clears the spot.
        City.Instance.Spots[City.Instance.BaseBuildings[theBuilding.id].spotId].BaseBuilding.CancelBuildUpgrade();
    }

    private void SpeedUpBuilding(Building theBuilding)
    {
        theBuilding.SpeedUp();
    }

    private void ErrorServerCall(string error)
    {
        MainController.Instance.ShowConfirmPopup("!!!", error, false);
    }

    public void RefreshBuildings()
    {
        // Only re-reads the city's list, so the slots change only once SetSelectionitems runs.
        buildingsInProcessList = City.Instance.BuildingInProcessNow;
    }
    private void BuildingCanceled()
    {
        RefreshBuildings();
        SetSelectionitems();
    }

    private void BuildingsSpeedUpped()
    {
        RefreshBuildings();
        SetSelectionitems();
    }

    private void BuildingConstructionFinished(BaseBuilding buildingConstructed)
    {
        RefreshBuildings();
        SetSelectionitems();
    }

    /// <summary>
    /// Without these removals, city events would keep calling into a destroyed panel.
    /// </summary>
    private void OnDestroy()
    {
        City.Instance.BuildingCanceled -= BuildingCanceled;
        City.Instance.BuildingSpeedUpped -= BuildingsSpeedUpped;
        City.Instance.BuildingConstructionFinished -= BuildingConstructionFinished;
    }
}
