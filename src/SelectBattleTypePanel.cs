/*
 * Drives the battle-type menu (forest, raid and arena), showing raid and arena as locked or open
 * from account flags and fading a newly unlocked type into colour. Show recomputes the raid price,
 * lock state, subscription toggle and fight counter each time the panel opens. Raid and arena
 * clicks share one flow: use the pet ID already stored in ScreenController data if there is one,
 * else open a PetSelectionPanel that builds sorted pet items and class filter buttons. The
 * subscription toggle leads into the same pet selection through a confirm popup. Any screen opened
 * from here gets Account.ContinueSubscribeSearch as its close action.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectBattleTypePanel : BasePanel
{
    #region METHODS

    #region PUBLIC

    #region BASE_CLASS_METHODS

    /// <summary>
    /// Rewrites every label, including both locked notices and the subscription text, from its
    /// StringKey, so switching language refreshes the panel without reopening it.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_PANEL_TITLE);
        forest.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_FOREST);
        raid.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_RAID);
        arena.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_ARENA);
        arenaLockedText.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_ARENA_LOCKED);
        raidLockedText.text = LocalizationProvider.GetString(StringKey.BATTLE_TYPE_RAID_LOCKED);
        subscriptionText.text = LocalizationProvider.GetString(StringKey.SUBSCRIBE_TOGGLE_TEXT);
    }

    #endregion //BASE_CLASS_METHODS

    #region SPECIFIC_METHODS

    /// <summary>
    /// Forces raid and arena to the fully blended locked look and hides the raid price,
    /// subscription toggle and fight notification. Show sets these again, so this is meant to run
    /// after it.
    /// </summary>
    public void PrepareTutorialScene()
    {
        raidImage.material.SetFloat("_Blend", 1f);
        arenaImage.material.SetFloat("_Blend", 1f);
        raidPrice.gameObject.SetActive(false);
        subscribeToogle.gameObject.SetActive(false);
        battleNotificatoion.SetState(false);
    }

    /// <summary>
    /// Any UnlockedItem other than Arena or Raid is ignored. The account flag and button only
    /// change once the fade in ToColored finishes, so the type stays unclickable while the
    /// animation runs.
    /// </summary>
    public void UnlockBattleType(UnlockedItem unlock)
    {
        switch (unlock)
        {
            case UnlockedItem.Arena:
                StartCoroutine(ToColored(arenaImage, () =>
                {
                    // A chained assignment: the button becomes interactable and the account flag
                    // is set to the same true value.
                    Account.Instance.ClientData.ArenaUnlocked = arenaButton.interactable = true;

                    arenaLockedText.gameObject.SetActive(false);

                    EnviromentSoundProvider.Instance.OnUnlockBattleType();
                }));
                break;

            case UnlockedItem.Raid:
                StartCoroutine(ToColored(raidImage, () =>
                {
                    Account.Instance.ClientData.RaidUnlocked = raidButton.interactable = true;

                    // Raid also shows its price image again, which Show and PrepareTutorialScene
                    // hide while raid is locked.
                    raidPrice.gameObject.SetActive(true);
                    raidLockedText.gameObject.SetActive(false);

                    EnviromentSoundProvider.Instance.OnUnlockBattleType();
                }));
                break;
        }
    }

    public override void Show()
    {
        base.Show();

        // The raid price is (Level + 1) times the per-level search price. For example, level 2
        // with a setting of 50 gives 3 * 50 = 150, passed as the first Cash amount with the other
        // two at zero.
        var battlePrice = new Cash((Account.Instance.Level + 1) * SettingsProvider.Instance.GetRaidSearchPricesForCityHallLevel(Account.Instance.Level), 0, 0);
        raidCost.text = battlePrice.ToString();
        // The cost turns red when the price is more than the account's cash, as judged by Cash's
        // comparison operator.
        raidCost.color = battlePrice > Account.Instance.Cash ? Color.red : Color.white;
        // Both blends are reset to 0 first, so a type unlocked since the last show loses the
        // locked look. The checks below set it back to 1 for types still locked.
        arenaImage.material.SetFloat("_Blend", 0f);
        raidImage.material.SetFloat("_Blend", 0f);

        // Buttons are only switched off here. They are switched back on only by UnlockBattleType.
        if (!Account.Instance.ClientData.ArenaUnlocked)
        {
            arenaButton.interactable = false;

            arenaImage.material.SetFloat("_Blend", 1f);
            arenaLockedText.gameObject.SetActive(true);

            // The subscribe toggle is only shown while the arena is unlocked.
            subscribeToogle.gameObject.SetActive(false);
        }
        else
            subscribeToogle.gameObject.SetActive(true);

        // A locked raid also hides its price, which is shown again only by UnlockBattleType.
        if (!Account.Instance.ClientData.RaidUnlocked)
        {
            raidButton.interactable = false;

            raidImage.material.SetFloat("_Blend", 1f);

            raidPrice.gameObject.SetActive(false);
            raidLockedText.gameObject.SetActive(true);
        }

        // A count of zero shows an empty badge instead of "0". Any other value is shown as its
        // number.
        battleNotificatoion.Amount = Account.Instance.Info.BeastFightsLeft == default(int) ? string.Empty : Account.Instance.Info.BeastFightsLeft.ToString();

        UpdateToogleValue(Account.Instance.IsSubscribeActive);
    }

    /// <summary>
    /// Listeners are removed before isOn is set, because the Unity Toggle setter raises
    /// onValueChanged when the value changes. Setting it from code would otherwise run
    /// OnToggleChanged and open the subscribe popup again. The handler is added back afterwards so
    /// later user clicks still reach OnToggleChanged.
    /// </summary>
    public void UpdateToogleValue(bool isOn)
    {
        subscribeToogle.onValueChanged.RemoveAllListeners();
        subscribeToogle.isOn = isOn;

        subscribeToogle.onValueChanged.AddListener(value =>
        {
            OnToggleChanged();
        });
    }

    public void OnForestClick()
    {
        // The method passes itself to AbortSubscribeSearchPopup. A true result stops the click
        // here.
        if (Account.Instance.AbortSubscribeSearchPopup(OnForestClick)) return;

        ScreenController.Instance.
        Show<ChapterSelectPanel>(true).
        AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
    }

    public void OnRaidClick()
    {
        if (Account.Instance.AbortSubscribeSearchPopup(OnRaidClick)) return;

        // While the shield end time is still ahead, the player must confirm first. The popup shows
        // the remaining time, confirm runs DoRaid and cancel does nothing. Once the shield has
        // expired, the raid starts at once.
        if (Account.Instance.Info.shieldEndsAt > TimeUtil.Now)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.RAID_SHIELD_IS_ACTIVE_TITLE),
                string.Format(LocalizationProvider.GetString(StringKey.RAID_SHIELD_IS_ACTIVE_DESCRIPTION), TimeUtil.StringTimeFromTimeSpan(Account.Instance.Info.shieldEndsAt - TimeUtil.Now)),
                DoRaid,
                LocalizationProvider.GetString(StringKey.RAID_SHIELD_IS_ACTIVE_OK_BUTTON),
                () => {},
                LocalizationProvider.GetString(StringKey.RAID_SHIELD_IS_ACTIVE_CANCEL_BUTTON_BUTTON), false);
        }
        else
        {
            DoRaid();
        }
    }

    /// <summary>
    /// An active subscription blocks a manual arena search and only shows a notice.
    /// </summary>
    public void OnArenaClick()
    {
        if (Account.Instance.IsSubscribeActive)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.ALREADY_IN_ARENA_TITLE),
                LocalizationProvider.GetString(StringKey.ALREADY_IN_ARENA_DESCRIPTION), false);
        }
        else
        {
            // A missing stored ID becomes an empty string, so a null and an empty entry both lead
            // to the pet selection branch.
            var petId = (string)ScreenController.Instance.GetData(DataType.BattlePetID) ?? string.Empty;

            if (!string.IsNullOrEmpty(petId))
            {
                var pet = GetPetById(petId);

                // The level check needs the pet to exist. An ID not found in Pets skips it and
                // goes straight to the arena search.
                if (pet != null && pet.Level < SettingsProvider.Instance.ArenaSettings.minPetLevelForArena)
                {
                    MainController.Instance.ShowConfirmPopup(
                        LocalizationProvider.GetString(StringKey.PET_LEVEL_REQUIRED_ARENA_TITLE),
                        string.Format(LocalizationProvider.GetString(StringKey.PET_LEVEL_REQUIRED_ARENA_DESCRIPTION),
                            SettingsProvider.Instance.ArenaSettings.minPetLevelForArena), false);
                }
                else
                {
                    // The ID is stored again before ArenaSearchPanel opens, so that panel reads
                    // the same pet.
                    ScreenController.Instance.SetData(DataType.BattlePetID, petId);
                    ScreenController.Instance.
                    Show<ArenaSearchPanel>(true).
                    AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                }
            }
            else
            {
                // petItems is shared by both callbacks below: the first fills it, and the filter
                // handlers in the second show or hide its entries.
                var selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>(true);
                var petItems = new List<PetItemStables>();

                selectionPanel.Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
                    (GridLayoutGroup grid, System.Action Close) =>
                    {
                        foreach (var item in Account.Instance.Pets.Values)
                        {
                            var objPfb = ResourcesManager.GetUIPrefab("PetItemStables");
                            var obj = GameObject.Instantiate(objPfb);
                            obj.transform.SetParent(grid.transform, false);
                            var component = obj.GetComponent<PetItemStables>();
                            obj.name = item.PetClass.ToString();

                            // Pets that can be selected get a label (level too low, low HP or
                            // default) and click handlers. The rest are shown as not selectable
                            // and get no handlers.
                            if (item.GetStateAvailableToSelect)
                            {
                                if (item.Level < SettingsProvider.Instance.ArenaSettings.minPetLevelForArena)
                                    component.Init(item, PetItemStablesEnum.ArenaLevelRequired, false);
                                else
                                    component.Init(item, item.Stats.LowHP ? PetItemStablesEnum.LowHP : PetItemStablesEnum.Default, false);

                                // Clicking an empty part of an item runs the Close action given by
                                // the selection panel.
                                component.ClickEmpty += Close;
                                component.Click += (selectedPet) =>
                                {
                                    ScreenController.Instance.SetData(DataType.BattlePetID, selectedPet.Pet.ID);
                                    ScreenController.Instance.
                                    Show<ArenaSearchPanel>(true).
                                    AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                                };
                            }
                            else
                            {
                                component.Init(item, PetItemStablesEnum.NonAvaibleToSelect, false);
                            }

                            petItems.Add(component);
                        }

                        // Pets in battle come first and each group is ordered by level, highest
                        // first. For example, A (in battle, level 3), B (idle, level 5) and C
                        // (idle, level 7) sort to A, C, B.
                        petItems.Sort((petItem1, petItem2) => petItem1.Pet == null ? -1 : petItem2.Pet == null ? -1 : petItem1.Pet.State == PetState.InBattle ? petItem2.Pet.State == PetState.InBattle ? petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1 : petItem2.Pet.State == PetState.InBattle ? 1 : petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));

                        // Moving each item to the end in list order makes the grid's child order
                        // match the sorted list.
                        foreach (var item in petItems)
                        {
                            item.transform.SetAsLastSibling();
                        }
                    },
                    (GridLayoutGroup filterGrid, GridLayoutGroup petsGrid) =>
                    {
                        var objPfb = ResourcesManager.GetUIPrefab("Image");
                        var obj = GameObject.Instantiate(objPfb);
                        obj.transform.SetParent(filterGrid.transform, false);
                        var component = obj.GetComponent<ImageItem>();
                        var filters = new List<ImageItem>();

                        // The first filter button is "Any". Clicking it shows every pet item
                        // again.
                        component.InitAll(string.Empty, "Any", null);
                        component.Click += (selected) =>
                        {
                            // All filters are made clickable again and the chosen one is disabled,
                            // which marks it as the current filter.
                            foreach (var filter in filters)
                            {
                                filter.Interactable = true;
                            }

                            selected.Interactable = false;
                            EnviromentSoundProvider.Instance.OnFilterClick();

                            if (petsGrid.transform.childCount > 0)
                            {
                                foreach (var petItem in petItems)
                                {
                                    petItem.gameObject.SetActive(true);
                                }

                                selectionPanel.scroll.Refresh();
                            }

                            // The "no pets" text shows only when the pets grid has no children at
                            // all.
                            selectionPanel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
                        };
                        // Added to filters before OnClick is called, so its own handler sees it in
                        // the list when the panel opens.
                        filters.Add(component);
                        component.OnClick();

                        // Adds one filter button per configured pet class, using the class name
                        // and icon.
                        foreach (var pet in SettingsProvider.Instance.PetClasses.Values)
                        {
                            objPfb = ResourcesManager.GetUIPrefab("Image");
                            obj = GameObject.Instantiate(objPfb);
                            obj.transform.SetParent(filterGrid.transform, false);
                            component = obj.GetComponent<ImageItem>();

                            component.InitAll(string.Empty, pet.ClassName, pet.ClassIcon);
                            component.Click += (selected) =>
                            {
                                foreach (var filter in filters)
                                {
                                    filter.Interactable = true;
                                }

                                selected.Interactable = false;
                                EnviromentSoundProvider.Instance.OnFilterClick();

                                if (petsGrid.transform.childCount > 0)
                                {
                                    foreach (var petItem in petItems)
                                    {
                                        // An item stays visible only when its pet's class name, as
                                        // a string, equals the Text of the chosen filter.
                                        petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                                    }

                                    selectionPanel.scroll.Refresh();
                                }

                                // Despite its name, noSuchPetFilter becomes true when at least one
                                // item is still active. The empty text therefore shows only when
                                // every item is hidden.
                                var noSuchPetFilter = false;

                                foreach (var item in petItems)
                                {
                                    // activeInHierarchy is also false when a parent is inactive,
                                    // so hidden parents count as no match.
                                    if (item.gameObject.activeInHierarchy)
                                    {
                                        noSuchPetFilter = true;
                                        break;
                                    }
                                }

                                selectionPanel.noSuchTypePetsText.gameObject.SetActive(!noSuchPetFilter);
                            };
                            filters.Add(component);
                        }
                    },
                    false,
                    Account.Instance.ContinueSubscribeSearch,
                    true);
            }
        }
    }

    /// <summary>
    /// The subscription flag is cleared on every change and set back to true only when the popup is
    /// confirmed.
    /// </summary>
    public void OnToggleChanged()
    {
        Account.Instance.IsSubscribeActive = false;

        if (subscribeToogle.isOn)
        {
            // Confirming sets the flag and opens pet selection. The close action turns the toggle
            // back off through UpdateToogleValue, which does not run this method again.
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.ARENA_SUBSCRIBE_TITLE), LocalizationProvider.GetString(StringKey.ARENA_SUBSCRIBE_DESCRIPTION),
                () =>
                {
                    Account.Instance.IsSubscribeActive = true;
                    SelectPets();
                },
                LocalizationProvider.GetString(StringKey.ARENA_SUBSCRIBE_BUTTON), (System.Action)null, string.Empty, false).
                AddCloseActions(() => UpdateToogleValue(false));
        }

        // Turning the toggle off stops any subscription search that is running.
        if (!subscribeToogle.isOn)
            Account.Instance.AbortSubscribeSearch(null);
    }

    private void SelectPets()
    {
        // Opens the selection panel with false as its argument, then lets it pick pets by level
        // range for the subscription.
        var selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>(false);
        selectionPanel.ProvidePetInRangeOfLevelsForSubscribe();
    }

    #endregion //SPECIFIC_METHODS

    #endregion //PUBLIC

    #region PRIVATE

    /// <summary>
    /// Each frame moves the blend 2 * deltaTime of the way toward 0, so it eases out. At 60 fps,
    /// 1.0 becomes about 0.967 after one frame and drops below 0.05 after about 90 frames, roughly
    /// 1.5 seconds. It then snaps to 0 and runs the callback once.
    /// </summary>
    private System.Collections.IEnumerator ToColored(Image image, System.Action callback)
    {
        while (true)
        {
            var value = Mathf.Lerp(image.material.GetFloat("_Blend"), 0f, Time.deltaTime * 2f);
            image.material.SetFloat("_Blend", value);

            if (value <= 0.05f)
            {
                image.material.SetFloat("_Blend", 0f);

                // The callback may be null, in which case the fade just ends.
                if (callback != null)
                    callback.Invoke();
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Checks the key first and returns null for an unknown ID, where the indexer would throw.
    /// </summary>
    private Pet GetPetById(string petId)
    {
        if (Account.Instance.Pets.ContainsKey(petId))
        {
            return Account.Instance.Pets[petId];
        }

        return null;
    }

    /// <summary>
    /// Same flow as the arena branch of OnArenaClick, but it uses the raid minimum level and opens
    /// RaidPlayerPanel.
    /// </summary>
    private void DoRaid()
    {
        var petId = (string)ScreenController.Instance.GetData(DataType.BattlePetID) ?? string.Empty;

        if (!string.IsNullOrEmpty(petId))
        {
            var pet = GetPetById(petId);

            // Only a pet that is found and below the raid minimum is blocked. The popup shows the
            // required level.
            if (pet != null && pet.Level < SettingsProvider.Instance.MinPetLevelForRaid)
            {
                MainController.Instance.ShowConfirmPopup(
                    LocalizationProvider.GetString(StringKey.PET_LEVEL_REQUIRED_RAID_TITLE),
                    string.Format(LocalizationProvider.GetString(StringKey.PET_LEVEL_REQUIRED_RAID_DESCRIPTION),
                        SettingsProvider.Instance.MinPetLevelForRaid), false);
            }
            else
            {
                ScreenController.Instance.SetData(DataType.BattlePetID, petId);
                ScreenController.Instance.
                Show<RaidPlayerPanel>(true).
                AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
            }
        }
        else
        {
            // The pet items and filters below match the arena selection, except that the level
            // check uses the raid minimum.
            var selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>(true);
            var petItems = new List<PetItemStables>();

            selectionPanel.Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
                (GridLayoutGroup grid, System.Action Close) =>
                {
                    foreach (var item in Account.Instance.Pets.Values)
                    {
                        var objPfb = ResourcesManager.GetUIPrefab("PetItemStables");
                        var obj = GameObject.Instantiate(objPfb);
                        obj.transform.SetParent(grid.transform, false);
                        var component = obj.GetComponent<PetItemStables>();
                        obj.name = item.PetClass.ToString();

                        if (item.GetStateAvailableToSelect)
                        {
                            // Pets below the raid minimum are still listed and clickable, but they
                            // are labelled as needing a higher level.
                            if (item.Level < SettingsProvider.Instance.MinPetLevelForRaid)
                                component.Init(item, PetItemStablesEnum.RaidLevelRequired, false);
                            else
                                component.Init(item, item.Stats.LowHP ? PetItemStablesEnum.LowHP : PetItemStablesEnum.Default, false);

                            component.ClickEmpty += Close;
                            component.Click += (selectedPet) =>
                            {
                                ScreenController.Instance.SetData(DataType.BattlePetID, selectedPet.Pet.ID);
                                ScreenController.Instance.
                                Show<RaidPlayerPanel>(true).
                                AddCustomCloseAction(Account.Instance.ContinueSubscribeSearch);
                            };
                        }
                        else
                        {
                            component.Init(item, PetItemStablesEnum.NonAvaibleToSelect, false);
                        }

                        petItems.Add(component);
                    }

                    // Same ordering as the arena list: pets in battle first, then higher levels
                    // before lower ones.
                    petItems.Sort((petItem1, petItem2) => petItem1.Pet == null ? -1 : petItem2.Pet == null ? -1 : petItem1.Pet.State == PetState.InBattle ? petItem2.Pet.State == PetState.InBattle ? petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1 : petItem2.Pet.State == PetState.InBattle ? 1 : petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));

                    foreach (var item in petItems)
                    {
                        item.transform.SetAsLastSibling();
                    }
                },
                (GridLayoutGroup filterGrid, GridLayoutGroup petsGrid) =>
                {
                    var objPfb = ResourcesManager.GetUIPrefab("Image");
                    var obj = GameObject.Instantiate(objPfb);
                    obj.transform.SetParent(filterGrid.transform, false);
                    var component = obj.GetComponent<ImageItem>();
                    var filters = new List<ImageItem>();

                    component.InitAll(string.Empty, "Any", null);
                    component.Click += (selected) =>
                    {
                        foreach (var filter in filters)
                        {
                            filter.Interactable = true;
                        }

                        selected.Interactable = false;
                        EnviromentSoundProvider.Instance.OnFilterClick();

                        // When the grid is empty, no items are shown and only the empty text
                        // changes.
                        if (petsGrid.transform.childCount > 0)
                        {
                            foreach (var petItem in petItems)
                            {
                                petItem.gameObject.SetActive(true);
                            }

                            selectionPanel.scroll.Refresh();
                        }

                        selectionPanel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
                    };
                    filters.Add(component);
                    // Called once here so the list starts with the "Any" filter chosen.
                    component.OnClick();

                    foreach (var pet in SettingsProvider.Instance.PetClasses.Values)
                    {
                        objPfb = ResourcesManager.GetUIPrefab("Image");
                        obj = GameObject.Instantiate(objPfb);
                        obj.transform.SetParent(filterGrid.transform, false);
                        component = obj.GetComponent<ImageItem>();

                        component.InitAll(string.Empty, pet.ClassName, pet.ClassIcon);
                        component.Click += (selected) =>
                        {
                            foreach (var filter in filters)
                            {
                                filter.Interactable = true;
                            }

                            selected.Interactable = false;
                            EnviromentSoundProvider.Instance.OnFilterClick();

                            if (petsGrid.transform.childCount > 0)
                            {
                                foreach (var petItem in petItems)
                                {
                                    // Matches on the class name as text against the filter's Text,
                                    // the same way as the arena filter.
                                    petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                                }

                                selectionPanel.scroll.Refresh();
                            }

                            var noSuchPetFilter = false;

                            foreach (var item in petItems)
                            {
                                if (item.gameObject.activeInHierarchy)
                                {
                                    noSuchPetFilter = true;
                                    break;
                                }
                            }

                            // The empty text shows only when no item passed the class filter.
                            selectionPanel.noSuchTypePetsText.gameObject.SetActive(!noSuchPetFilter);
                        };
                        filters.Add(component);
                    }
                },
                false,
                Account.Instance.ContinueSubscribeSearch,
                true);
        }
    }

    #endregion //PRIVATE

    #endregion //METHODS

    #region PROPERTIES

    /// <summary>
    /// Exposes the forest image's GameObject, not a Button, for code outside this panel.
    /// </summary>
    public GameObject ForestButtonGameObject { get { return forestImage.gameObject; } }

    #endregion //PROPERTIES

    #region FIELDS
#pragma warning disable 169

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI forest;
    [SerializeField]
    private TextMeshProUGUI raid;
    /// <summary>
    /// The text that shows the raid price worked out in Show. It turns red when the player cannot
    /// afford it.
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI raidCost;
    [SerializeField]
    private TextMeshProUGUI arena;

    [SerializeField]
    private Image forestImage;
    /// <summary>
    /// The raid and arena images use a material with a _Blend float: 1 gives the locked look and 0
    /// full colour.
    /// </summary>
    [SerializeField]
    private Image raidImage;
    [SerializeField]
    private Image arenaImage;
    /// <summary>
    /// An image shown next to the raid cost. It is hidden while raid is locked and in the tutorial.
    /// </summary>
    [SerializeField]
    private Image raidPrice;
    [SerializeField]
    private Button raidButton;
    [SerializeField]
    private Button arenaButton;

    [SerializeField]
    private TextMeshProUGUI raidLockedText;
    [SerializeField]
    private TextMeshProUGUI arenaLockedText;
    [SerializeField]
    private TextMeshProUGUI subscriptionText;
    /// <summary>
    /// Its listener is managed only through UpdateToogleValue, which always replaces the single
    /// OnToggleChanged handler.
    /// </summary>
    [SerializeField]
    private Toggle subscribeToogle;
    /// <summary>
    /// Shows how many BeastFightsLeft remain, or nothing when the count is zero.
    /// </summary>
    [SerializeField]
    private NotificationHandler battleNotificatoion;

#pragma warning restore 169
    #endregion //FIELDS
}
