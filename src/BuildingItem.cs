/*
 * Draws one entry in a building catalogue. Init stores the settings and a requirement text and
 * resolves a BaseBuilding for the entry: the one placed in the city, or a new instance not placed
 * on any spot. Refresh then picks one of three looks and sets State. The build button's handler
 * acts on State: it raises Clicked when the building can be built, or opens an info panel when it
 * is at its maximum count. When requirements are unmet it opens the upgrade panel of the building
 * stored under id 2. The temporary instance is destroyed together with the item.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Effects;

public class BuildingItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private Image image;
    [SerializeField]
    private TextMeshProUGUI buildTime;
    [SerializeField]
    private TextMeshProUGUI amount;
    [SerializeField]
    private TextMeshProUGUI requireListLabel;
    [SerializeField]
    private TextMeshProUGUI price;
    [SerializeField]
    private Button buildButton;
    [SerializeField]
    private Button thisButton;
    [SerializeField]
    private GameObject buildingState;
    [SerializeField]
    private GameObject notBuildingState;

    /// <summary>
    /// A non-empty value means requirements are unmet; Refresh shows it as text and blocks
    /// building.
    /// </summary>
    [HideInInspector]
    public string requireList;
    public Action<BuildingItem> Clicked;

    [HideInInspector]
    public BuildingSettings building;
    BaseBuilding bBuilding;

    /// <summary>
    /// Written by Refresh and read by OnBuildUpgradeClicked to choose what a press does.
    /// </summary>
    public ButtonState State;

    public enum ButtonState
    {
        NotDefined = 0,
        ReadyToBuild = 1,
        BuildedMaxCount = 2,
        NotReadyToBuild = 3,
    }

    /// <summary>
    /// The getter reads only the button, while the setter also swaps the buildingState and
    /// notBuildingState objects.
    /// </summary>
    public bool Interactable
    {
        get
        {
            return thisButton.interactable;
        }
        set
        {
            buildingState.SetActive(value);
            notBuildingState.SetActive(!value);
            thisButton.interactable = value;
        }
    }

    public void OnInfoClicked()
    {
        bBuilding.ShowInfoReturnPanel();
    }

    /// <summary>
    /// GetBuilding gives its temporary instance spot id -1, so only such a negative-spot building
    /// is destroyed here; a building taken from the city's spots is left in place.
    /// </summary>
    public void OnDestroy()
    {
        if (bBuilding != null && bBuilding.Building.spotId < 0)
        {
            Destroy(bBuilding.gameObject);
        }
    }

    public BaseBuilding GetBuilding(BuildingSettings buildingSettings)
    {
        // A building already in the city is reached through its spot and reused, not duplicated.
        if (City.Instance.BaseBuildings.ContainsKey(buildingSettings.id))
        {
            return City.Instance.Spots[City.Instance.BaseBuildings[buildingSettings.id].spotId].BaseBuilding;
        }
        else
        {
            // Otherwise a Building with spot -1 goes into a new empty GameObject carrying the
            // BaseBuilding subclass that matches the id; all five gold mine ids share
            // GoldMineBuilding.
            var b = new Building(-1, buildingSettings);
            var go = new GameObject();
            BaseBuilding newItem = null;
            switch ((BuildingId)buildingSettings.id)
            {
                case BuildingId.CityHall:
                    newItem = go.AddComponent<CityHallBuilding>();
                    break;
                case BuildingId.GoldMineFirst:
                case BuildingId.GoldMineSecond:
                case BuildingId.GoldMineThird:
                case BuildingId.GoldMineFourth:
                case BuildingId.GoldMineFifth:
                    newItem = go.AddComponent<GoldMineBuilding>();
                    break;
                case BuildingId.Gym:
                    newItem = go.AddComponent<GymBuilding>();                                           
                    break;
                case BuildingId.Library:
                    newItem = go.AddComponent<LibraryBuilding>();
                    break;
                case BuildingId.Stables:
                    newItem = go.AddComponent<StablesBuilding>();
                    break;
                case BuildingId.Vault:
                    newItem = go.AddComponent<VaultBuilding>();
                    break;
                case BuildingId.Veterinarian:
                    newItem = go.AddComponent<VeterinarianBuilding>();
                    break;
            }

            // An id with no matching case returns null.
            if (newItem != null)
            {
                newItem.Building = b;
            }
            return newItem;
        }
    }

    public void OnBuildUpgradeClicked()
    {
        switch (State)
        {
            // NotDefined presses do nothing.
            case ButtonState.NotDefined:
                break;
            case ButtonState.ReadyToBuild:
                if (Clicked != null)
                {
                    Clicked(this);
                }
                break;
            case ButtonState.BuildedMaxCount:
                // This state is set only when the built count equals maxCount, so the building is
                // expected in BaseBuildings; the dictionary lookup throws if it is not.
                var panel = ScreenController.Instance.Show<BuildingInfoPanel>(true);
                panel.Init(City.Instance.Spots[City.Instance.BaseBuildings[building.id].spotId].BaseBuilding);
                break;
            case ButtonState.NotReadyToBuild:
                // The building under id 2 is used as the city hall whose upgrade panel opens; if
                // it is missing, only an error is logged.
                if (City.Instance.BaseBuildings.ContainsKey(2))
                {
                    var upgradePanel = ScreenController.Instance.Show<BuildingUpgradePanel>(true);
                    var cityHall = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].BaseBuilding;
                    upgradePanel.Init(cityHall);
                }
                else
                {
                    Debug.LogError("Can't find city hall");
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The settings and requirement text are stored first because Refresh reads them, and bBuilding
    /// must be resolved before Refresh uses its image.
    /// </summary>
    public void Init(BuildingSettings building, string requireList)
    {
        this.building = building;
        this.requireList = requireList;
        bBuilding = GetBuilding(building);
        Refresh();
    }

    public void Refresh()
    {
        label.text = building.Name;
        image.overrideSprite = bBuilding.Image2D;
        // Index 1 of buildingTime and buildingPrice gives the time and price shown.
        buildTime.text = TimeUtil.StringTimeFromSecondsShort(building.buildingTime[1]);
        // Unmet requirements are checked before the max-count case.
        if (!string.IsNullOrEmpty(requireList))
        {
            label.color = Color.white;
            GetComponent<Image>().material = ResourcesManager.GetGrayscale();
            image.material = ResourcesManager.GetGrayscale();
            // Setting Interactable to false switches to the not-building look and disables the
            // button. The button is then enabled again so a press still reaches
            // OnBuildUpgradeClicked and opens the upgrade or info panel.
            Interactable = false;
            State = ButtonState.NotReadyToBuild;
            requireListLabel.text = requireList;
            thisButton.interactable = true;
        }
        else if (City.Instance.BuildedBiuildings(building.id) == building.maxCount)
        {
            label.color = Color.white;
            GetComponent<Image>().material = ResourcesManager.GetGrayscale();
            image.material = ResourcesManager.GetGrayscale();
            Interactable = false;
            State = ButtonState.BuildedMaxCount;
            thisButton.interactable = true;
            requireListLabel.text = LocalizationProvider.GetString(StringKey.BUILDING_ITEM_MAX_COUNT_BUILDED);
        }
        else
        {
            GetComponent<Image>().material = null;
            image.material = null;
            // Shows built versus allowed, for example "2/5".
            amount.text = string.Format("{0}/{1}", City.Instance.BuildedBiuildings(building.id), building.maxCount);
            price.text = building.buildingPrice[1].ToString();
            price.color = Color.white;
            // The price turns orange when it exceeds the account's cash, for example a price of
            // 500 against 300 cash, but the item stays buildable.
            if (building.buildingPrice[1] > Account.Instance.Cash)
            {
                price.color = new Color(1f, 0.306f, 0f);
            }
            State = ButtonState.ReadyToBuild;
            Interactable = true;
        }
    }
}
