/*
 * Builds a pet gallery panel the first time it is shown. It creates the class filter buttons and
 * one gallery item per gallery entry, marking each item obtained, discovered or not discovered
 * from the account, and sorts the items by gallery key. It then switches to the vertical grid. The
 * Type property moves the same item instances between the two grid parents and resets both
 * scrollbars. Filter clicks show or hide the children of whichever grid is current. A null
 * galleryItems means the panel is not built yet, so the build runs once per panel instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BookOfCompetPanel : BasePanel
{
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] TextMeshProUGUI petCountText;
    [SerializeField] Transform filterParent;
    [SerializeField] Scrollbar horizontalScrollbar;
    [SerializeField] Scrollbar verticalScrollbar;
    [SerializeField] GameObject horizontalObj;
    [SerializeField] GameObject verticalObj;
    [SerializeField] GridLayoutGroup horizontalGrid;
    [SerializeField] GridLayoutGroup verticalGrid;
    [SerializeField] Button horizontalButton;
    [SerializeField] Button verticalButton;

    List<ImageItem> filters;
    List<GalleryPetItem> galleryItems;
    /// <summary>
    /// Starting at None makes the first OnVertical call a real change, so the setter body runs and
    /// activates a grid.
    /// </summary>
    GridType type = GridType.None;
    GridType Type
    {
        get => type;
        set
        {
            // Assigning the current value returns early, so it does not re-parent the items or
            // reset the scrollbars.
            if (type == value)
                return;
            type = value;
            verticalObj.SetActive(type == GridType.Vartical);
            horizontalObj.SetActive(type == GridType.Horizontal);
            horizontalButton.image.color = type == GridType.Horizontal ? Color.grey : Color.white;
            verticalButton.image.color = type == GridType.Vartical ? Color.grey : Color.white;
            // This is null on the first Show, because InitView runs before OnVertical there, and
            // those items were already placed under the grid that None resolves to.
            if (galleryItems != null)
            {
                Transform parent = GetCurrentGrid().transform;
                foreach (GalleryPetItem item in galleryItems)
                {
                    item.transform.SetParent(parent);
                    item.Show(type);
                }
            }
            horizontalScrollbar.value = 0;
            verticalScrollbar.value = 0;
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    public override void Show()
    {
        base.Show();

        // Only the first Show builds filters and items, so later Shows keep the existing filter
        // choice and grid type.
        if (galleryItems == null)
        {
            InitFilter(SettingsProvider.Instance.PetClasses);
            InitView();
            OnVertical();
        }
    }

    public void OnHorizontal()
    {
        Type = GridType.Horizontal;
    }

    public void OnVertical()
    {
        Type = GridType.Vartical;
    }

    GridLayoutGroup GetCurrentGrid()
    {
        // None also resolves to verticalGrid, so items built before any Type is set land in the
        // vertical grid.
        return Type == GridType.Horizontal ? horizontalGrid : verticalGrid;
    }

    private void InitView()
    {
        List<PetBookSetting> petPrefabIds = new List<PetBookSetting>();

        foreach (var item in SettingsProvider.Instance.GalleryPets)
        {
            foreach (var pet in SettingsProvider.Instance.Pets.Values)
            {
                // Beast and Rare pets are excluded. The break keeps only the first matching pet
                // per gallery entry, and entries with no matching pet produce no item.
                if (pet.type != PetType.Beast && pet.type != PetType.Rare && item.Value.PetPrefabId == pet.PrefabId)
                {
                    petPrefabIds.Add(new PetBookSetting(pet, GalleryPetItemType.NotDiscrovered, item.Key));
                    break;
                }
            }
        }

        int obtainedPetCount = 0;

        // Each setting is counted at most once. For example, two owned pets with prefab 5 mark the
        // prefab-5 setting Obtained once, and the second sees Obtained and does not increment.
        foreach (var myPet in Account.Instance.Pets.Values)
        {
            foreach (var petSetting in petPrefabIds)
            {
                if (myPet.PrefabId == petSetting.pet.PrefabId)
                {
                    if (petSetting.type != GalleryPetItemType.Obtained)
                        obtainedPetCount++;
                    petSetting.type = GalleryPetItemType.Obtained;
                    break;
                }
            }
        }

        // This runs after the obtained pass and only upgrades NotDiscrovered, so an obtained pet
        // is never downgraded to Discovered.
        var seenPetPrefabs = Account.Instance.SeenPetPrefabs;
        foreach (var seenPetPrefab in seenPetPrefabs)
        {
            foreach (var petSetting in petPrefabIds)
            {
                if (seenPetPrefab == petSetting.pet.PrefabId && petSetting.type == GalleryPetItemType.NotDiscrovered)
                {
                    petSetting.type = GalleryPetItemType.Discovered;
                    break;
                }
            }
        }

        // Sorting is ascending by gallery key, so the grid order follows the gallery dictionary
        // keys rather than its enumeration order.
        petPrefabIds.Sort((PetBookSetting pet1, PetBookSetting pet2) => pet1.sortingIndex.CompareTo(pet2.sortingIndex));

        InitView(petPrefabIds, obtainedPetCount);
    }

    private void InitView(List<PetBookSetting> petSetting, int obtainedPetCount)
    {
        horizontalScrollbar.value = 0;
        verticalScrollbar.value = 0;
        // Shows obtained over total listed, for example "3/20" when 3 of 20 settings were marked
        // Obtained.
        petCountText.text = $"{obtainedPetCount}/{petSetting.Count}";
        galleryItems = new List<GalleryPetItem>();

        foreach (var item in petSetting)
        {
            GameObject obj = ResourcesManager.GetUIPrefab("GalleryPetItem");
            GameObject objInstantiated = GameObject.Instantiate(obj);
            // Passing false keeps the prefab's local layout values under the grid instead of
            // preserving its world position.
            objInstantiated.transform.SetParent(GetCurrentGrid().transform, false);
            GalleryPetItem galleryPetItem = objInstantiated.GetComponent<GalleryPetItem>();

            galleryPetItem.Init(item.pet, item.type);
            // Names the item after its gallery key.
            galleryPetItem.name = item.sortingIndex.ToString();
            galleryItems.Add(galleryPetItem);
        }
    }

    void InitFilter(Dictionary<int, PetClassModifier> filterClasses)
    {
        // The "Any" entry is added first and starts active, while every class entry starts
        // inactive.
        filters = new List<ImageItem>();
        GameObject obj = ResourcesManager.GetUIPrefab("Image");
        GameObject objInstantiated = GameObject.Instantiate(obj);
        objInstantiated.transform.SetParent(filterParent, false);
        ImageItem anyItem = objInstantiated.GetComponent<ImageItem>();
        // FilterChanged matches on this "Any" text to show every item.
        anyItem.InitAll(string.Empty, "Any", null);
        anyItem.SetActive(true);
        anyItem.Click += FilterChanged;
        filters.Add(anyItem);

        foreach (var item in filterClasses.Values)
        {
            obj = ResourcesManager.GetUIPrefab("Image");
            objInstantiated = GameObject.Instantiate(obj);
            objInstantiated.transform.SetParent(filterParent, false);
            ImageItem filter = objInstantiated.GetComponent<ImageItem>();
            filter.InitAll(string.Empty, item.ClassName, item.ClassIcon);
            filter.SetActive(false);
            filter.Click += FilterChanged;
            filters.Add(filter);
        }
    }

    /// <summary>
    /// Makes the clicked filter the only active one, then toggles item visibility in the current
    /// grid. Items moved to the other grid later keep their active state.
    /// </summary>
    void FilterChanged(ImageItem imageItem)
    {
        EnviromentSoundProvider.Instance.OnFilterClick();

        foreach (var item in filters)
        {
            item.SetActive(false);
        }

        imageItem.SetActive(true);
        Transform grid = GetCurrentGrid().transform;

        switch (imageItem.Text)
        {
            case "Any":
                if (grid.childCount > 0)
                {
                    for (int i = grid.childCount - 1; i >= 0; i--)
                    {
                        Transform child = grid.GetChild(i);
                        child.gameObject.SetActive(true);
                    }
                }

                break;
            default:
                if (grid.childCount > 0)
                {
                    for (int i = grid.childCount - 1; i >= 0; i--)
                    {
                        // Assumes every child of the grid carries a GalleryPetItem, which holds
                        // because only InitView and the Type setter parent objects here.
                        GalleryPetItem child = grid.GetChild(i).GetComponent<GalleryPetItem>();
                        // Matches by class display name against the filter button's text, so an
                        // item shows only when its pet class name equals the label.
                        if (child.Pet.PetClass.ClassName != imageItem.Text)
                        {
                            child.gameObject.SetActive(false);
                        }
                        else
                        {
                            child.gameObject.SetActive(true);
                        }
                    }
                }

                break;
        }

        horizontalScrollbar.value = 0;
        verticalScrollbar.value = 0;
    }

    public override void OnLocalizationUpdated()
    {
        titleText.text = LocalizationProvider.GetString(StringKey.BOOK_OF_COMPET_TITLE);
    }

    public enum GalleryPetItemType
    {
        Obtained,
        Discovered,
        NotDiscrovered,
    }

    public enum GridType
    {
        None,
        Horizontal,
        Vartical
    }

    /// <summary>
    /// This is a class, not a struct, so the foreach passes in InitView can change type in place on
    /// the list's elements.
    /// </summary>
    public class PetBookSetting
    {
        public Pet pet;
        public GalleryPetItemType type;
        public int sortingIndex;

        public PetBookSetting(Pet pet, GalleryPetItemType type, int sortingIndex)
        {
            this.pet = pet;
            this.type = type;
            this.sortingIndex = sortingIndex;
        }
    }
}
