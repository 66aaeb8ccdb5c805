/*
 * Lists the shop pets the player can currently see, with a class filter bar, a limited-edition
 * toggle, a stable count, and a buy flow behind a confirmation popup. Show runs InitShop,
 * InitFilter and RefreshUI in that order. InitShop and InitFilter build their items only when
 * their container is still empty, and on later shows they refresh or leave the existing items.
 * FilterChanged applies the chosen class tab and rebinds the toggle to that tab, so flipping the
 * toggle reapplies the last tab's filter. Buying checks stable capacity and cash before calling
 * PetsManagement.BuyPet.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using TMPro;

public class PetShopPanel : BasePetScrollPanel
{
    [SerializeField]
    private TextMeshProUGUI caption;

    [SerializeField]
    private TextMeshProUGUI petCount;

    [SerializeField]
    private TextMeshProUGUI limitedEditionText;

    [SerializeField]
    protected GridLayoutGroup filter;

    [SerializeField]
    private Toggle limitedEditionToggle;
    protected Transform _filterTr;

    private List<ImageItem> filterTabs = new List<ImageItem>();

    private bool showLimitedEdition = true;

    protected override void Awake()
    {
        base.Awake();
        // The filter container's transform is cached once in Awake. InitFilter uses it to decide
        // whether tabs already exist.
        _filterTr = filter.transform;
    }

    public override void Show()
    {
        base.Show();

        InitShop();
        InitFilter();
        RefreshUI();
    }

    /// <summary>
    /// Refreshes every item already in the inherited petItems list without rebuilding the grid.
    /// </summary>
    private void RefreshItems()
    {
        foreach (PetItem petItem in petItems)
        {
            petItem.Refresh();
        }
    }

    public void InitFilter()
    {
        InitFilter(SettingsProvider.Instance.PetClasses);
    }

    /// <summary>
    /// Returns early when the filter container already has children, so repeated Show calls do not
    /// duplicate tabs. The tabs are an "Any" tab followed by one tab per class, each wired to
    /// FilterChanged, and the first tab is clicked at the end.
    /// </summary>
    protected void InitFilter(Dictionary<int, PetClassModifier> filterClasses)
    {
        if (_filterTr.childCount > 0)
            return;

        var gObject = ResourcesManager.GetUIPrefab("Image");
        var o = Instantiate(gObject);
        o.transform.SetParent(_filterTr, false);
        var imageItem = o.GetComponent<ImageItem>();
        imageItem.InitAll(string.Empty, "Any", null);
        imageItem.Click += FilterChanged;

        filterTabs.Add(imageItem);

        foreach (PetClassModifier petClass in filterClasses.Values)
        {
            gObject = ResourcesManager.GetUIPrefab("Image");
            o = Instantiate(gObject);
            o.transform.SetParent(_filterTr, false);
            imageItem = o.GetComponent<ImageItem>();
            imageItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
            imageItem.Click += FilterChanged;

            filterTabs.Add(imageItem);
        }

        filterTabs.First().OnClick();
    }

    /// <summary>
    /// Marks only the clicked tab active, rebinds the toggle to it, and shows or hides each pet
    /// item. For example, with the toggle on and a class tab selected, only limited-edition pets of
    /// that class stay visible. With the toggle off and "Any" selected, every item is shown.
    /// </summary>
    protected void FilterChanged(ImageItem imageItem)
    {
        foreach (ImageItem filterTab in filterTabs)
        {
            filterTab.SetActive(false);
        }

        imageItem.SetActive(true);
        UpdateToggleValue(imageItem);

        EnviromentSoundProvider.Instance.OnFilterClick();

        switch (imageItem.Text)
        {
            case "Any":
                if (_gridTr.childCount > 0)
                {
                    foreach (PetItem petItem in petItems)
                    {
                        if (limitedEditionToggle.isOn)
                            petItem.gameObject.SetActive(petItem.Pet.limitedEdition);
                        else
                            petItem.gameObject.SetActive(true);
                    }
                }
                break;
            default:
                if (_gridTr.childCount > 0)
                {
                    foreach (PetItem petItem in petItems)
                    {
                        if (limitedEditionToggle.isOn)
                            petItem.gameObject.SetActive(petItem.Pet.limitedEdition && petItem.Pet.PetClass.ClassName.ToString() == imageItem.Text);
                        else
                            petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == imageItem.Text);
                    }
                }
                break;
        }

        // Repositions the grid in a coroutine after visibility changes, through the base class's
        // GridReposition.
        StartCoroutine(GridReposition(grid));
    }

    /// <summary>
    /// If the grid already has items, they are only refreshed. Otherwise the shop is built from a
    /// copy of ShopPets, so removing entries leaves the settings dictionary untouched. The IDs are
    /// removed in a second loop because removing from a Dictionary while enumerating it throws.
    /// </summary>
    private void InitShop()
    {
        if (grid.transform.childCount > 0)
        {
            RefreshItems();
            return;
        }

        List<int> petToRemove = new List<int>();

        Dictionary<int, Pet> pets = new Dictionary<int, Pet>(SettingsProvider.Instance.ShopPets);

        foreach (KeyValuePair<int, Pet> petPair in pets)
        {
            // A pet whose AvaibleAtCityHallLevel is above the level of BaseBuildings[2] is
            // dropped. For example, a pet needing level 4 is dropped when that level is 3, and so
            // is any pet with displayInShop off.
            if (petPair.Value.AvaibleAtCityHallLevel > City.Instance.BaseBuildings[2].Level)
                petToRemove.Add(petPair.Key);
            else if (!petPair.Value.displayInShop)
                petToRemove.Add(petPair.Key);
        }

        foreach (int id in petToRemove)
        {
            pets.Remove(id);
        }

        InitView(pets);
    }

    private void RefreshUI()
    {
        int petStableCount = SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Key;

        // With 7 pets, a stables Key of 10 and 2 extra slots, the text reads "7 / 10" followed by
        // a colored "+2". With no extra slots, no suffix is added.
        petCount.text = Account.Instance.Pets.Count + " / " + petStableCount + (Account.Instance.Info.extraPetSlots > 0 ? string.Format(" <color=#00FF00>+{0}</color>", Account.Instance.Info.extraPetSlots) : string.Empty);
        RefreshItems();
    }

    public void UpdateToggleValue(ImageItem image)
    {
        // Clearing the listeners first leaves the toggle bound only to the most recently chosen
        // tab.
        limitedEditionToggle.onValueChanged.RemoveAllListeners();
        limitedEditionToggle.onValueChanged.AddListener
        (
            (value) =>
            {
                OnToggleChanged(image);
            }
        );
    }

    public void OnToggleChanged(ImageItem image)
    {
        FilterChanged(image);
    }

    public override void SelectPet(PetItem item)
    {
        ScreenController.Instance.Show<PetDetailsPanel>(true).Init(item.Pet, false);
    }

    public override void BuyPet(PetItem item, bool hideTopPanel)
    {
        BuyPet(item.Pet, hideTopPanel);
    }

    /// <summary>
    /// On confirmation, the stable capacity is checked first. For example, 12 pets with a Key of 10
    /// and 2 extra slots give 12 &gt;= 12, so an offer to upgrade the building at
    /// BaseBuildings[5]'s spot is shown instead. If the cost exceeds the cash, the cash shop popup
    /// is shown, and its callback calls BuyPet again, which starts over from this confirmation.
    /// </summary>
    public void BuyPet(Pet petToBuy, bool hideTopPanel)
    {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_CONFIRM_TITLE), string.Format(LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_CONFIRM_DESCRIPTION), petToBuy.Name), () =>
        {
            if (Account.Instance.Pets.Count >= SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Key + Account.Instance.Info.extraPetSlots)
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_CONFIRM_TITLE), LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_UPGRADE_STABLES_DESCRIPTION), () =>
                {
                    City.Instance.Spots[City.Instance.BaseBuildings[5].spotId].BaseBuilding.Upgrade();
                }, null);
                return;
            }
            else if (petToBuy.Cost > Account.Instance.Cash)
            {
                MainController.Instance.ShowPopupToOpenCashShop(petToBuy.Cost, () =>
                {
                    BuyPet(petToBuy, hideTopPanel);
                });
                return;
            }

            // On success, a sound plays and the top screen may close. A spend event is logged for
            // each currency the cost uses with a positive amount, and then the count and items are
            // refreshed. Request errors go to RequestErrorHappened.
            PetsManagement.BuyPet(petToBuy.SettingsID, () =>
            {
                EnviromentSoundProvider.Instance.OnPursacheGold();

                if (hideTopPanel)
                    ScreenController.Instance.CloseTop();

                // SINK
                if (petToBuy.Cost.Gold > 0)
                {
                    MyGAWrapper.NewDesignEvent("GOLD_SPEND:PETS:" + petToBuy.SettingsID, petToBuy.Cost.Gold);
                    MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", petToBuy.Cost.Gold, "By Pet", petToBuy.SettingsID.ToString());
                }
                if (petToBuy.Cost.Diamonds > 0)
                {
                    MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:PETS:" + petToBuy.SettingsID, petToBuy.Cost.Diamonds);
                    MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", petToBuy.Cost.Diamonds, "By Pet", petToBuy.SettingsID.ToString());
                }
                if (petToBuy.Cost.PED > 0)
                {
                    MyGAWrapper.NewDesignEvent("PEDS_SPEND:PETS:" + petToBuy.SettingsID, petToBuy.Cost.PED);
                    MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", petToBuy.Cost.PED, "By Pet", petToBuy.SettingsID.ToString());
                }

                RefreshUI();
            
            }, MainController.Instance.RequestErrorHappened);
        }, 
        LocalizationProvider.GetString(StringKey.PET_SHOP_BUY), () => {}, LocalizationProvider.GetString(StringKey.CANCEL), false);
    }

    /// <summary>
    /// Sets the limited-edition label and the panel caption in the current language.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        limitedEditionText.text = LocalizationProvider.GetString(StringKey.LIMITED_EDITION);
        caption.text = LocalizationProvider.GetString(StringKey.PET_SHOP_PANEL_TITLE);
    }

}
