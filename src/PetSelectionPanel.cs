/*
 * Shows the account's pets as a grid of PetItemStables entries so the player can pick one for a
 * battle, or mark several for an arena subscription. Each Provide method calls Init with two
 * lambdas. The first builds one item per pet, sets the item's state, wires its clicks, then sorts
 * the items and reorders the grid to match. The second builds a filter bar with an "Any" tab and
 * one tab per pet class, which show or hide those items. The two lambdas share a local petItems
 * list. Init also stores closeAction and triggerCloseActionOnBack, which decide whether CloseAll,
 * CustomClose and CloseByInputButton run the caller's close callback.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using System;
using TMPro;

public class PetSelectionPanel : SelectionItemPanel
{
    /// <summary>
    /// Turned on by Init whenever BattleController has a fight in progress.
    /// </summary>
    [SerializeField]
    private Image cover;
    [SerializeField]
    private TextMeshProUGUI petCount;

    /// <summary>
    /// Shown when the current filter leaves no visible pet item.
    /// </summary>
    [SerializeField]
    public TextMeshProUGUI noSuchTypePetsText;

    [SerializeField]
    public PowerScrollRect scroll;

    /// <summary>
    /// Only made visible by the subscribe mode, and kept interactable only while
    /// Account.Instance.SubscribedPets is non-empty.
    /// </summary>
    [SerializeField]
    public Button continueButton;

    [SerializeField]
    public TextMeshProUGUI continueText;

    /// <summary>
    /// CloseAll always runs this callback. CustomClose(true) and CloseByInputButton run it only
    /// when triggerCloseActionOnBack is set.
    /// </summary>
    private System.Action closeAction;
    private bool triggerCloseActionOnBack;

    /// <summary>
    /// Rebuilt on every Init from the ImageItem children of filerLayout, for use by SelectFilter.
    /// </summary>
    public List<ImageItem> filtres;


    /// <summary>
    /// Stores the close settings, fills the pet count or clears it, then hands the grid and filter
    /// builders to base.Init. After that it collects the filter tabs and marks the first one
    /// active. For example, 7 pets and a stables Key of 10 give the text "7 / 10".
    /// </summary>
    public void Init(string title, InitDataDelegate initAction, InitFilterDelegate filterAction, bool showCount = true, System.Action closeAction = null, bool triggerCloseActionOnBack = false)
    {
        this.closeAction = closeAction;
        this.triggerCloseActionOnBack = triggerCloseActionOnBack;

        if (showCount)
        {
            // The count is shown against the stables setting for the level of BaseBuildings[5].
            petCount.text = Account.Instance.Pets.Count + " / " + SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Key;
        }
        else
        {
            petCount.text = String.Empty;
        }

        // The scroll is refreshed after base.Init, so it measures whatever content that call has
        // put in place.
        base.Init(title, initAction, filterAction);
        scroll.Refresh();
        // A new list on each call, so tabs collected by an earlier Init are not kept.
        filtres = new List<ImageItem>();
        foreach (Transform child in filerLayout.transform)
        {
            var imageItem = child.GetComponent<ImageItem>();
            if (imageItem != null)
            {
                filtres.Add(imageItem);
            }
        }

        // Removing the handler before adding it keeps exactly one SelectFilter subscription per
        // tab, even when Init runs again on the same tab objects.
        filtres.ForEach(r => { r.Click -= SelectFilter; r.Click += SelectFilter; });

        filtres.FirstOrDefault().SetActive(true);

        // Init only ever turns the cover on; no line here turns it off.
        if (BattleController.Instance.fight != null)
            cover.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the active mark on every collected tab and then sets it on the clicked one, so at
    /// most one tab looks active.
    /// </summary>
    void SelectFilter(ImageItem selected)
    {
        filtres.ForEach(t => t.SetActive(false));
        selected.SetActive(true);
    }

    // For battle
    public void ProvidePetInRangeOfLevels(int minLevel, int maxLevel, bool friendFight, Callbacks.PetCallback callback)
    {
        if (friendFight)
        {
            // In a friend fight, closing by input is blocked and the back button is hidden, so
            // neither can dismiss the panel.
            blockInputClose = true;
            backButton.SetActive(false);
        }

        // Filled by the grid lambda and read later by the filter tab handlers when a tab is
        // clicked.
        List<PetItemStables> petItems = new List<PetItemStables>();

        // The trailing false is showCount, so the pet count text is cleared. closeAction is left
        // null.
        Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
        (grid, Close) =>
        {
            foreach (Pet pet in Account.Instance.Pets.Values)
            {
                var gObject = ResourcesManager.GetUIPrefab("PetItemStables");
                var o = Instantiate(gObject);
                o.transform.SetParent(grid.transform, false);
                var petItem = o.GetComponent<PetItemStables>();

                // Each item's GameObject is named after its pet class.
                o.name = pet.PetClass.ToString();

                if (pet.GetStateAvailableToSelect && pet.Level >= minLevel && pet.Level <= maxLevel)
                {
                    // Low-HP pets are still selectable, but they show the SelectProtection state
                    // instead of Default.
                    petItem.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.SelectProtection : PetItemStablesEnum.Default, false);

                    // Clicking an empty item runs the Close delegate that base.Init passes in.
                    petItem.ClickEmpty += Close;
                    petItem.Click += selectedPet =>
                    {
                        // The chosen pet's ID is stored under BattlePetID before callback runs, so
                        // code started from the callback can read it.
                        ScreenController.Instance.SetData(DataType.BattlePetID, selectedPet.Pet.ID);

                        if (callback != null)
                            callback(selectedPet.Pet);
                    };
                }
                else
                {
                    // Pets that fail the check are still listed, but they get no click handlers
                    // and cannot be picked.
                    petItem.Init(pet, PetItemStablesEnum.NonAvaibleToSelect, false);
                }
                petItems.Add(petItem);
            }

            // Idle pets come first, and each group is ordered by level, highest first. For
            // example, Idle L3, non-Idle L9 and Idle L7 sort to Idle L7, Idle L3, non-Idle L9.
            petItems.Sort((petItem1, petItem2) =>
            {
                if (petItem1.Pet == null || petItem2.Pet == null)
                    return -1;
                if (petItem1.Pet.State == PetState.Idle)
                    return petItem2.Pet.State == PetState.Idle ? petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1;
                return petItem2.Pet.State == PetState.Idle ? 1 : petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
            });

            // Moving each item to the end in sorted order makes the grid's child order, and so the
            // visual order, match the sorted list.
            foreach (PetItemStables petItem in petItems)
            {
                petItem.transform.SetAsLastSibling();
            }
        },
        (filterGrid, petsGrid) =>
        {
            var gObject = ResourcesManager.GetUIPrefab("Image");
            var o = Instantiate(gObject);
            o.transform.SetParent(filterGrid.transform, false);
            var imageItem = o.GetComponent<ImageItem>();

            // Every tab's handler first makes all tabs interactable, then disables the clicked
            // one, so the current tab cannot be clicked again.
            var filters = new List<ImageItem>();

            imageItem.InitAll(string.Empty, "Any", null);
            imageItem.Click += selected =>
            {
                foreach (ImageItem filter in filters)
                {
                    filter.Interactable = true;
                }

                selected.Interactable = false;
                EnviromentSoundProvider.Instance.OnFilterClick();

                // Items are toggled only when the pets grid has children.
                if (petsGrid.transform.childCount > 0)
                {
                    foreach (PetItemStables petItem in petItems)
                    {
                        petItem.gameObject.SetActive(true);
                    }
                    scroll.Refresh();
                }
                // On "Any", the empty-state text shows only when the grid has no children at all.
                noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
            };

            filters.Add(imageItem);
            // The "Any" tab is clicked right away, so the panel opens unfiltered with that tab
            // disabled.
            imageItem.OnClick();

            // One tab per configured pet class. The tab's text is the class name, and its handler
            // matches that text against each pet's ClassName.ToString().
            foreach (PetClassModifier petClass in SettingsProvider.Instance.PetClasses.Values)
            {
                gObject = ResourcesManager.GetUIPrefab("Image");
                o = Instantiate(gObject);
                o.transform.SetParent(filterGrid.transform, false);
                imageItem = o.GetComponent<ImageItem>();
                imageItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
                imageItem.Click += selected =>
                {
                    foreach (ImageItem filter in filters)
                    {
                        filter.Interactable = true;
                    }

                    selected.Interactable = false;
                    EnviromentSoundProvider.Instance.OnFilterClick();

                    if (petsGrid.transform.childCount > 0)
                    {
                        foreach (PetItemStables petItem in petItems)
                        {
                            petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                        }
                        scroll.Refresh();
                    }

                    // activeInHierarchy is also false when a parent is inactive, so a pet counts
                    // here only if it is actually visible in the hierarchy.
                    bool hasActiveObject = false;
                    foreach (PetItemStables petItem in petItems)
                    {
                        if (petItem.gameObject.activeInHierarchy == true)
                        {
                            hasActiveObject = true;
                            break;
                        }
                    }

                    noSuchTypePetsText.gameObject.SetActive(!hasActiveObject);
                };

                filters.Add(imageItem);
            }
        },
        false);
    }

    // For Arena subscribe
    public void ProvidePetInRangeOfLevelsForSubscribe()
    {
        // Arena subscribe mode. Clicking an item adds its pet to Account.Instance.SubscribedPets
        // or removes it, highlighting the item to match. The continue button is interactable only
        // while at least one pet is subscribed.
        continueButton.gameObject.SetActive(true);

        List<PetItemStables> petItems = new List<PetItemStables>();

        Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
        (grid, Close) =>
        {
            foreach (Pet pet in Account.Instance.Pets.Values)
            {
                var gObject = ResourcesManager.GetUIPrefab("PetItemStables");
                var o = Instantiate(gObject);
                o.transform.SetParent(grid.transform, false);
                var petItem = o.GetComponent<PetItemStables>();

                o.name = pet.PetClass.ToString();

                if (pet.GetStateAvailableToSelect)
                {
                    // A pet below the arena minimum level shows ArenaLevelRequired. It still
                    // receives the click handler below.
                    if (pet.Level < SettingsProvider.Instance.ArenaSettings.minPetLevelForArena)
                    {
                        petItem.Init(pet, PetItemStablesEnum.ArenaLevelRequired, false);
                    }
                    else
                    {
                        petItem.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.SelectProtection : PetItemStablesEnum.Default, false);
                    }

                    // Reconciles subscriptions saved earlier. A subscribed pet whose item ends up
                    // in the Default state is highlighted. A subscribed pet in any other state,
                    // such as SelectProtection or ArenaLevelRequired, is removed from
                    // SubscribedPets.
                    for (int i = 0; i < Account.Instance.SubscribedPets.Count; i++)
                    {
                        if (Account.Instance.SubscribedPets[i].ID == petItem.Pet.ID)
                        {
                            if (petItem.State == PetItemStablesEnum.Default)
                            {
                                petItem.SelectedLightState(true);
                                continue;
                            }
                            else
                            {
                                Account.Instance.SubscribedPets.RemoveAt(i);
                            }
                        }
                    }

                    // Refreshed after each pet, so the button reflects the subscriptions that
                    // remain after reconciliation.
                    if (continueButton != null)
                        continueButton.interactable = Account.Instance.SubscribedPets.Count > 0;

                    petItem.Click += selectedPet =>
                    {
                        // Toggle. If the pet is already subscribed, it is removed, unhighlighted,
                        // and the handler returns. Otherwise it falls through and is added.
                        for (int i = 0; i < Account.Instance.SubscribedPets.Count; i++)
                        {
                            if (Account.Instance.SubscribedPets[i].ID == selectedPet.Pet.ID)
                            {
                                Account.Instance.SubscribedPets.RemoveAt(i);
                                selectedPet.SelectedLightState(false);
                                if (continueButton != null)
                                    continueButton.interactable = Account.Instance.SubscribedPets.Count > 0;
                                return;
                            }
                        }

                        Account.Instance.SubscribedPets.Add(selectedPet.Pet);

                        if (continueButton != null)
                            continueButton.interactable = Account.Instance.SubscribedPets.Count > 0;

                        selectedPet.SelectedLightState(true);
                    };
                }
                else
                {
                    petItem.Init(pet, PetItemStablesEnum.NonAvaibleToSelect, false);
                }
                petItems.Add(petItem);
            }

            // Same ordering as the battle mode: Idle pets first, then level from highest to lowest
            // within each group.
            petItems.Sort((petItem1, petItem2) =>
            {
                if (petItem1.Pet == null || petItem2.Pet == null)
                    return -1;
                if (petItem1.Pet.State == PetState.Idle)
                    return petItem2.Pet.State == PetState.Idle ? petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1;
                return petItem2.Pet.State == PetState.Idle ? 1 : petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
            });

            foreach (PetItemStables petItem in petItems)
            {
                petItem.transform.SetAsLastSibling();
            }
        },
        (filterGrid, petsGrid) =>
        {
            // Builds the same filter bar as the battle mode, acting on this method's own petItems
            // list.
            var gObject = ResourcesManager.GetUIPrefab("Image");
            var o = Instantiate(gObject);
            o.transform.SetParent(filterGrid.transform, false);
            var imageItem = o.GetComponent<ImageItem>();

            var filters = new List<ImageItem>();

            imageItem.InitAll(string.Empty, "Any", null);
            imageItem.Click += selected =>
            {
                foreach (ImageItem filter in filters)
                {
                    filter.Interactable = true;
                }

                selected.Interactable = false;
                EnviromentSoundProvider.Instance.OnFilterClick();

                if (petsGrid.transform.childCount > 0)
                {
                    foreach (PetItemStables petItem in petItems)
                    {
                        petItem.gameObject.SetActive(true);
                    }
                    scroll.Refresh();
                }
                noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
            };

            filters.Add(imageItem);
            imageItem.OnClick();

            foreach (PetClassModifier petClass in SettingsProvider.Instance.PetClasses.Values)
            {
                gObject = ResourcesManager.GetUIPrefab("Image");
                o = Instantiate(gObject);
                o.transform.SetParent(filterGrid.transform, false);
                imageItem = o.GetComponent<ImageItem>();
                imageItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
                imageItem.Click += selected =>
                {
                    foreach (ImageItem filter in filters)
                    {
                        filter.Interactable = true;
                    }

                    selected.Interactable = false;
                    EnviromentSoundProvider.Instance.OnFilterClick();

                    if (petsGrid.transform.childCount > 0)
                    {
                        foreach (PetItemStables petItem in petItems)
                        {
                            petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                        }
                        scroll.Refresh();
                    }

                    bool hasActiveObject = false;
                    foreach (PetItemStables petItem in petItems)
                    {
                        if (petItem.gameObject.activeInHierarchy == true)
                        {
                            hasActiveObject = true;
                            break;
                        }
                    }
                    noSuchTypePetsText.gameObject.SetActive(!hasActiveObject);
                };

                filters.Add(imageItem);
            }
        },
        false);
    }

    /// <summary>
    /// Same as ProvidePetInRangeOfLevels, but with no level range and no friend-fight lock. Any pet
    /// whose state allows selection can be picked.
    /// </summary>
    public void ProvideAvailblePet(Callbacks.PetCallback callback)
    {
        List<PetItemStables> petItems = new List<PetItemStables>();

        Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
        (grid, Close) =>
        {
            foreach (Pet pet in Account.Instance.Pets.Values)
            {
                var gObject = ResourcesManager.GetUIPrefab("PetItemStables");
                var o = Instantiate(gObject);
                o.transform.SetParent(grid.transform, false);
                var petItem = o.GetComponent<PetItemStables>();

                o.name = pet.PetClass.ToString();

                if (pet.GetStateAvailableToSelect)
                {
                    petItem.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.SelectProtection : PetItemStablesEnum.Default, false);

                    petItem.ClickEmpty += Close;
                    petItem.Click += selectedPet =>
                    {
                        ScreenController.Instance.SetData(DataType.BattlePetID, selectedPet.Pet.ID);

                        if (callback != null)
                            callback(selectedPet.Pet);
                    };
                }
                else
                {
                    petItem.Init(pet, PetItemStablesEnum.NonAvaibleToSelect, false);
                }
                petItems.Add(petItem);
            }

            petItems.Sort((petItem1, petItem2) =>
            {
                if (petItem1.Pet == null || petItem2.Pet == null)
                    return -1;
                if (petItem1.Pet.State == PetState.Idle)
                    return petItem2.Pet.State == PetState.Idle ? petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1;
                return petItem2.Pet.State == PetState.Idle ? 1 : petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
            });

            foreach (PetItemStables petItem in petItems)
            {
                petItem.transform.SetAsLastSibling();
            }
        },
        (filterGrid, petsGrid) =>
        {
            var gObject = ResourcesManager.GetUIPrefab("Image");
            var o = Instantiate(gObject);
            o.transform.SetParent(filterGrid.transform, false);
            var imageItem = o.GetComponent<ImageItem>();

            var filters = new List<ImageItem>();

            imageItem.InitAll(string.Empty, "Any", null);
            imageItem.Click += selected =>
            {
                foreach (ImageItem filter in filters)
                {
                    filter.Interactable = true;
                }

                selected.Interactable = false;
                EnviromentSoundProvider.Instance.OnFilterClick();

                if (petsGrid.transform.childCount > 0)
                {
                    foreach (PetItemStables petItem in petItems)
                    {
                        petItem.gameObject.SetActive(true);
                    }
                    scroll.Refresh();
                }
                noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
            };

            filters.Add(imageItem);
            imageItem.OnClick();

            foreach (PetClassModifier petClass in SettingsProvider.Instance.PetClasses.Values)
            {
                gObject = ResourcesManager.GetUIPrefab("Image");
                o = Instantiate(gObject);
                o.transform.SetParent(filterGrid.transform, false);
                imageItem = o.GetComponent<ImageItem>();
                imageItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
                imageItem.Click += selected =>
                {
                    foreach (ImageItem filter in filters)
                    {
                        filter.Interactable = true;
                    }

                    selected.Interactable = false;
                    EnviromentSoundProvider.Instance.OnFilterClick();

                    if (petsGrid.transform.childCount > 0)
                    {
                        foreach (PetItemStables petItem in petItems)
                        {
                            petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                        }
                        scroll.Refresh();
                    }

                    bool hasActiveObject = false;
                    foreach (PetItemStables petItem in petItems)
                    {
                        if (petItem.gameObject.activeInHierarchy == true)
                        {
                            hasActiveObject = true;
                            break;
                        }
                    }
                    noSuchTypePetsText.gameObject.SetActive(!hasActiveObject);
                };

                filters.Add(imageItem);
            }
        },
        false);
    }

    /// <summary>
    /// Updates the empty-state and continue labels after the base class has applied its own
    /// localized texts.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        base.OnLocalizationUpdated();

        noSuchTypePetsText.text = LocalizationProvider.GetString(StringKey.NO_SUCH_PET_TYPE_IN_PET_SELECTION);
        continueText.text = LocalizationProvider.GetString(StringKey.SUBSCRIBE_CONTINUE);
    }

    /// <summary>
    /// Opens PetBattlePackPopup only when at least one pet is subscribed. Otherwise it does
    /// nothing.
    /// </summary>
    public void SubscribeContinue()
    {
        if (Account.Instance.SubscribedPets.Count > 0)
            ScreenController.Instance.Show<PetBattlePackPopup>(true);
    }

    /// <summary>
    /// Replaces any stored close callback rather than adding a second one.
    /// </summary>
    public void AddCloseAction(Action action)
    {
        closeAction = action;
    }

    /// <summary>
    /// Runs the stored close callback before the base class closes the panels.
    /// </summary>
    public override void CloseAll()
    {
        if (closeAction != null)
            closeAction();

        base.CloseAll();
    }

    /// <summary>
    /// If no arena match search is running, subscribing is switched off and the toggle on an open
    /// SelectBattleTypePanel is reset to false. With back set, this panel closes alone, and the
    /// callback runs only if triggerCloseActionOnBack is set. Without it, CloseAll runs, which
    /// always calls the callback.
    /// </summary>
    public void CustomClose(bool back)
    {
        if (!ArenaMatchController.Searching)
        {
            Account.Instance.IsSubscribeActive = false;
            if (ScreenController.Instance.HasPanel<SelectBattleTypePanel>())
                ScreenController.Instance.GetPanel<SelectBattleTypePanel>().UpdateToogleValue(false);
        }

        if (back)
        {
            // On back, closeAction runs only when the caller asked for it; CloseAll always runs it.
            if (triggerCloseActionOnBack && closeAction != null)
                closeAction();
            Close();
        }
        else
        {
            CloseAll();
        }
    }

    /// <summary>
    /// Applies the same opt-in rule as CustomClose(true) before the base input-close handling.
    /// </summary>
    public override void CloseByInputButton()
    {
        if (triggerCloseActionOnBack && closeAction != null)
            closeAction();

        base.CloseByInputButton();
    }

}
