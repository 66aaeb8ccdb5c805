/*
 * Lets the player pick up to three city-guard pets from a scrolling pet list and send the picks to
 * the server. Show sets up the inherited list, then rebuilds three slot items and fills them from
 * the account's current guardians, which also become the baseline for changes. Toggling a list
 * item calls SelectGuard, which puts the pet into the first empty slot or clears its slot, then
 * recomputes isChange against that baseline. OnAssignGuardsPressed sends unset and set requests.
 * Closing the panel, or switching to another guard building, first asks whether to save while
 * isChange is true.
 */
using Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class CityGuardPanel : PetStateScrollPanel
{
    /// <summary>
    /// Number of slot items InitView always creates; slots at or above the level's guardian limit
    /// are locked.
    /// </summary>
    private const int MAX_GUARD_SLOTS_COUNT = 3;

    [SerializeField]
    private TMPro.TextMeshProUGUI caption;

    [SerializeField]
    private UnityEngine.UI.GridLayoutGroup guardPetsGrid;

    /// <summary>
    /// Slot i gets texture i for its pet render; slots past the end of this list get no render
    /// setup or tap action from InitView.
    /// </summary>
    [SerializeField]
    private List<RenderTexture> renderTexturesList;

    private GridLayoutScreenFitter gridFitter;

    /// <summary>
    /// Set by SetPetAsGuard when the slots differ from the starting guards, and cleared by Show and
    /// OnAssignGuardsPressed; while true, leaving the panel asks to save.
    /// </summary>
    private bool isChange = false;

    /// <summary>
    /// Guard list taken from the account when the slots were last filled; SetPetAsGuard compares
    /// the slots against it.
    /// </summary>
    private List<Pet> currentCityGuards;

    /// <summary>
    /// Slot items in index order; they are destroyed and recreated on every Show, so old item
    /// references point to destroyed objects.
    /// </summary>
    private List<PetCityGuardItem> cityGuardSlots = new List<PetCityGuardItem>();

    protected override void Awake()
    {
        gridFitter = guardPetsGrid.GetComponent<GridLayoutScreenFitter>();
        this.caption.text = LocalizationProvider.GetString(StringKey.CITY_GUARD_PANEL_TITLE);
        base.Awake();
    }

    public override void Close()
    {
        // Yes saves without the refresh callback and then closes; No closes without saving.
        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION),
                () =>
                {
                    this.OnAssignGuardsPressed(false);
                    base.Close();
                },
                LocalizationProvider.GetString(StringKey.POPUP_YES),
                () =>
                {
                    base.Close();
                },
                LocalizationProvider.GetString(StringKey.POPUP_NO)
            );
        }
        else
            base.Close();
    }

    /// <summary>
    /// Every account guardian missing from all slots is unset first. Then each slotted pet still
    /// Idle is set with a running index that counts only those requests. Example: slots [A in
    /// CityGuard, B Idle, C Idle] send B at 0 and C at 1, and A is not resent. isChange clears as
    /// soon as the requests go out.
    /// </summary>
    public void OnAssignGuardsPressed(bool refreshPetItems = true)
    {
        Callbacks.EmptyCallback callback = null;
        // Callers that close the panel right after pass false, so no item refresh is passed along.
        if (refreshPetItems)
            callback = this.RefreshPetItems;

        foreach (Pet pet in Account.Instance.CityGuardianPets)
        {
            PetCityGuardItem foundItem = FindPet(pet);
            if (foundItem == null)
            {
                PetsManagement.UnsetPetAsGuard(pet.ID, 2, callback, MainController.Instance.RequestErrorHappened);
            }
        }

        int index = 0;
        foreach (PetCityGuardItem item in cityGuardSlots)
        {
            // Pets already guarding get no request; a slotted pet in any state other than Idle is
            // skipped and does not use an index.
            if (item.Pet != null && item.Pet.State == PetState.Idle)
            {
                PetsManagement.SetPetAsGuard(item.Pet.ID, 2, index, callback, MainController.Instance.RequestErrorHappened);
                index++;
            }
        }
        this.isChange = false;
    }

    /// <summary>
    /// Passed to the guard requests as their callback; runs Refresh on every inherited list item.
    /// </summary>
    private void RefreshPetItems()
    {
        foreach (PetStateItem item in base.petItems)
            item.Refresh();
    }

    public void OnClickPrevButton()
    {
        // Example: with BuildedBiuildings(20) returning 3 the id is 22; if building 22 is not
        // completed the id drops to 21.
        int guardBuildingId = 20 + City.Instance.BuildedBiuildings(20) - 1;
        if (!City.Instance.BaseBuildings[guardBuildingId].IsCompleted)
            guardBuildingId--;

        // guardBuildingId is captured by both popup actions, so the chosen building opens only
        // after the popup is answered.
        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION),
                () =>
                {
                    this.OnAssignGuardsPressed(false);
                    base.Close();
                    SwitchPetGuardScreen(guardBuildingId);
                },
                LocalizationProvider.GetString(StringKey.POPUP_YES),
                () =>
                {
                    base.Close();
                    SwitchPetGuardScreen(guardBuildingId);
                },
                LocalizationProvider.GetString(StringKey.POPUP_NO)
            );
        }
        else
        {
            base.Close();
            SwitchPetGuardScreen(guardBuildingId);
        }
    }

    /// <summary>
    /// Picks building 7 when it exists and is completed. Otherwise it uses the same 20 + count - 1
    /// id as OnClickPrevButton, but without the completion check. The save prompt then works as in
    /// OnClickPrevButton.
    /// </summary>
    public void OnClickNextButton()
    {
        int guardBuildingId;
        if (City.Instance.BaseBuildings.ContainsKey(7))
        {
            if (City.Instance.BaseBuildings[7].IsCompleted)
                guardBuildingId = 7;
            else
                guardBuildingId = 20 + City.Instance.BuildedBiuildings(20) - 1;
        }
        else
            guardBuildingId = 20 + City.Instance.BuildedBiuildings(20) - 1;

        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION),
                () =>
                {
                    this.OnAssignGuardsPressed(false);
                    base.Close();
                    SwitchPetGuardScreen(guardBuildingId);
                },
                LocalizationProvider.GetString(StringKey.POPUP_YES),
                () =>
                {
                    base.Close();
                    SwitchPetGuardScreen(guardBuildingId);
                },
                LocalizationProvider.GetString(StringKey.POPUP_NO)
            );
        }
        else
        {
            base.Close();
            SwitchPetGuardScreen(guardBuildingId);
        }
    }

    public override void Show()
    {
        base.Show();
        // Each opening starts from the account, with nothing to save yet.
        isChange = false;

        // Sets up the inherited pet list with the account's pets and guardians, SelectGuard as
        // handler and the level's guardian limit; the slot row is then rebuilt with the same
        // limit.
        InitView(
            Account.Instance.Pets,
            2,
            Account.Instance.CityGuardianPets,
            PetState.CityGuard,
            SelectGuard,
            SettingsProvider.Instance.MaxGuardianPets[Account.Instance.Level],
            false
        );
        InitView(SettingsProvider.Instance.MaxGuardianPets[Account.Instance.Level]);
    }

    private void InitView(int cityGuardsCount)
    {
        // The panel is reused: the slots of its last opening go.
        cityGuardSlots.ForEach(old => Destroy(old.gameObject));
        cityGuardSlots.Clear();
        // Always exactly MAX_GUARD_SLOTS_COUNT slots whatever the limit; the limit only decides
        // locking below.
        for (int index = 0; index < MAX_GUARD_SLOTS_COUNT; index++)
        {
            GameObject cityGuardItemResource = ResourcesManager.GetUIPrefab("PetCityGuardItem");
            GameObject cityGuardItemObj = GameObject.Instantiate(cityGuardItemResource);
            PetCityGuardItem cityGuardItem = cityGuardItemObj.GetComponent<PetCityGuardItem>();
            cityGuardSlots.Add(cityGuardItem);
        }

        //put guard items in pairs
        for (int i = 0; i <= 1; i++)
        {
            // Trace: in pass 0, item1 and item2 are both slot 1, placed at x = -100. In pass 1,
            // slot 0 goes to x = 0 and slot 2 to x = -200, all at z = -500.
            PetCityGuardItem item1 = null;
            if (1 - i >= 0)
            {
                item1 = cityGuardSlots[1 - i];
            }
            PetCityGuardItem item2 = null;
            if (1 + i < MAX_GUARD_SLOTS_COUNT)
            {
                item2 = cityGuardSlots[1 + i];
            }

            if (item1 != null)
            {
                item1.gameObject.transform.SetParent(this.guardPetsGrid.transform, false);
                item1.gameObject.transform.localPosition = new Vector3((1 - i) * (-100), 0, -500);
            }

            if (item2 != null)
            {
                item2.gameObject.transform.SetParent(this.guardPetsGrid.transform, false);
                item2.gameObject.transform.localPosition = new Vector3((1 + i) * (-100), 0, -500);
            }
        }

        for (int i = 0; i < MAX_GUARD_SLOTS_COUNT; i++)
        {
            PetCityGuardItem item = cityGuardSlots[i];
            item.Refresh();
            // Only slots with a matching render texture get the pet pad, the texture and a tap
            // action. The tap finds the list item for the slot's current pet and calls its
            // OnClick, so tapping a slot pet follows the same path as tapping it in the list.
            if (i < renderTexturesList.Count)
            {
                item.renderImage.Init(null, ResourcesManager.GetPetPad(), true);

                item.renderImage.SetRenderTexture(renderTexturesList[i]);

                item.renderImage.SetSelectAction(() => {
                    if (item.Pet != null)
                    {
                        foreach (PetStateItem petStateItem in petItems)
                        {
                            if (petStateItem.petId == item.Pet.ID)
                            {
                                petStateItem.OnClick();
                                return;
                            }
                        }
                    }
                });
            }
            // Example: a limit of 2 locks slot 2 only; a limit of 3 or more locks none.
            if (i >= cityGuardsCount)
                item.Locked = true;
        }

        //init already set up guards
        InitGuards(Account.Instance.CityGuardianPets);

        gridFitter.AdjustToWidth();
    }

    /// <summary>
    /// Fills slots from index 0 in list order and keeps the list as the isChange baseline.
    /// Guardians past the third are not placed, and Locked slots are filled like any other.
    /// </summary>
    private void InitGuards(List<Pet> currentCityGuards)
    {
        this.currentCityGuards = currentCityGuards;
        int index = 0;

        foreach (Pet pet in currentCityGuards)
        {
            if (index < cityGuardSlots.Count)
            {
                cityGuardSlots[index].Pet = pet;
                index++;
            }
        }
    }

    /// <summary>
    /// Returns a new list of the dictionary's pets in CityGuard state; an empty dictionary gives an
    /// empty list.
    /// </summary>
    private List<Pet> FindCityGuards(Dictionary<int, Pet> pets)
    {
        List<Pet> cityGuardPets = new List<Pet>();
        foreach (Pet pet in pets.Values)
        {
            if (pet.State == PetState.CityGuard)
                cityGuardPets.Add(pet);
        }

        return cityGuardPets;
    }

    /// <summary>
    /// Returns the first slot whose Pet is null, or -1 when all slots hold a pet; Locked is not
    /// checked.
    /// </summary>
    private int FindFreeSlotIndex()
    {
        for (int i = 0; i < cityGuardSlots.Count; i++)
        {
            if (cityGuardSlots[i].Pet == null)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Matches by pet ID rather than by reference, so a different Pet object for the same pet still
    /// finds its slot; returns the first match or null.
    /// </summary>
    private PetCityGuardItem FindPet(Pet pet)
    {
        foreach (PetCityGuardItem petSlot in cityGuardSlots)
        {
            if (petSlot.Pet != null && petSlot.Pet.ID == pet.ID)
                return petSlot;
        }
        return null;
    }

    /// <summary>
    /// The list item's Selected flag decides whether its pet is added to or removed from the slots.
    /// </summary>
    private void SelectGuard(PetStateItem petItem)
    {
        SetPetAsGuard(petItem.Pet, petItem.Selected);
    }

    private void SetPetAsGuard(Pet pet, bool isGuard)
    {
        PetCityGuardItem existingItem = FindPet(pet);

        if (isGuard)
        {
            //add guard
            if (existingItem == null)
            {
                // With every slot full the index is -1 and the pet is not placed.
                int petIndex = FindFreeSlotIndex();
                if (petIndex >= 0)
                {
                    cityGuardSlots[petIndex].Pet = pet;
                    // The new tap action reads the slot's pet at tap time and opens the matching
                    // list item.
                    cityGuardSlots[petIndex].renderImage.SetSelectAction(() =>
                    {
                        if (cityGuardSlots[petIndex] != null && cityGuardSlots[petIndex].Pet != null)
                        {
                            foreach (PetStateItem petStateItem in petItems)
                            {
                                if (petStateItem.petId == cityGuardSlots[petIndex].Pet.ID)
                                {
                                    petStateItem.OnClick();
                                    return;
                                }
                            }
                        }
                    });
                }
            }
            //move guard to other slot
            else if (existingItem.Pet.ID != pet.ID)
            {
                existingItem.Pet = pet;
            }
        }
        else
        {
            //remove guard
            if (existingItem != null)
            {
                PetCityGuardItem item = FindPet(pet);
                if (item != null)
                    item.Pet = null;
            }
        }

        // isChange compares the pets in all slots with the guards the panel started with.
        List<Pet> slotPets = cityGuardSlots.Where(s => s.Pet != null).Select(s => s.Pet).ToList();
        // Example: with baseline [A, B], slots A, C give equal counts but C is not in the
        // baseline, so the result is true; slots B, A give false because order is ignored.
        this.isChange = slotPets.Count != currentCityGuards.Count
            || slotPets.Any(p => currentCityGuards.FirstOrDefault(r => r.ID == p.ID) == null);
    }

    /// <summary>
    /// The building's spot decides the screen's kind. A gold mine passes its GoldMined as the
    /// maximum, and a vault passes the Key of its level's VaultCapasity entry. Any other kind, or a
    /// missing id, only logs an error.
    /// </summary>
    private void SwitchPetGuardScreen(int guardBuildingId)
    {
        if (City.Instance.BaseBuildings.ContainsKey(guardBuildingId))
        {
            if (City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding is GoldMineBuilding)
            {
                GoldMineBuilding building = (GoldMineBuilding)City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding;
                int maxGold = building.GoldMined;
                GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>(true);
                panel.Init(building, LocalizationProvider.GetString(StringKey.GOLD_MINE_PANEL_TITLE), maxGold);
            }
            else if (City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding is VaultBuilding)
            {
                VaultBuilding building = (VaultBuilding)City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding;
                int maxGold = SettingsProvider.Instance.VaultCapasity[building.Level].Key;
                GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>(true);
                panel.Init(building, LocalizationProvider.GetString(StringKey.VAULT_PANEL_TITLE), maxGold);
            }
            else
            {
                Debug.LogError("Unknown type of guarding building");
            }
        }
        else
        {
            Debug.LogError("Can't find the pet's guard building");
        }
    }
}
