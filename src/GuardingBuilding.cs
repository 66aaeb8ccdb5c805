/*
 * Lets the player choose one pet to guard a gold mine or vault, shows that pet's defence bonus and
 * sends the choice to the server. Init looks up the pet already guarding the building, passes the
 * pet list to the base panel's InitView with SelectGuard as the selection callback, and draws the
 * pet. Selecting a pet only changes local fields and isChange. OnSetGuard compares the pending pet
 * with initialBuildingGuard to choose set, unset or change, and ConfirmGuard sends the matching
 * requests. On success, RefreshGuards moves the baseline to the new pet. Closing, or stepping to
 * the previous or next building, first offers to save when isChange is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GuardingBuilding : PetStateScrollPanel
{
    [SerializeField] private TextMeshProUGUI goldDefPercentage;
    [SerializeField] private TextMeshProUGUI goldDefValue;

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI petName;
    [SerializeField]
    private RotateDrag3D pet3D;
    [SerializeField]
    private Slider healthSlider;

    /// <summary>
    /// Written to the title label on every RefreshUI, so a new value appears on the next refresh.
    /// </summary>
    protected string titleStr = string.Empty;

    /// <summary>
    /// Held as a float but shown truncated to an int by RefreshUI.
    /// </summary>
    private float petsGoldDefPercentageVal;
    protected int goldDefValueVal;
    /// <summary>
    /// Gold amount passed to the pet's mine or vault bonus method to get the defended value shown
    /// in goldDefValue.
    /// </summary>
    protected int goldAmount;

    private string confirmQuestionString;

    private string goldDefenceString;

    /// <summary>
    /// True while the pending selectedPet differs from currentPet; Close and both arrow buttons
    /// read it to decide whether to ask about saving.
    /// </summary>
    private bool isChange;

    protected BaseBuilding guardBuilding;

    /// <summary>
    /// The guard as last confirmed: set in Init and changed only by RefreshGuards after a request
    /// succeeds. OnSetGuard compares against it.
    /// </summary>
    protected Pet initialBuildingGuard;

    private PetSetGuardianState currentPetSetState;

    /// <summary>
    /// Set only in Init, so isChange always compares against the guard that was in place when the
    /// panel opened.
    /// </summary>
    private Pet currentPet;
    private Pet selectedPet;

    public virtual void Init(BaseBuilding gBuilding, String titleString, int goldAmount)
    {
        guardBuilding = gBuilding;
        titleStr = titleString;
        this.goldAmount = goldAmount;
        isChange = false;

        // FindGoldMineQuard returns the first pet whose GuardBuidlingId equals the building id, or
        // null when no pet guards it.
        selectedPet = initialBuildingGuard = FindGoldMineQuard((int)gBuilding.BuildingId);
        List<Pet> currentPetsList = new List<Pet>();
        currentPet = selectedPet;
        if (selectedPet != null)
        {
            Debug.Log(currentPet.ID);
            currentPetsList.Add(selectedPet);
        }
        // The list starts with the current guard, if there is one, as its only selected entry;
        // selectionCount limits the choice to one pet.
        InitView(Account.Instance.Pets, (int)gBuilding.BuildingId, currentPetsList, PetState.GoldGuard, SelectGuard, selectionCount: 1, isSwitchMode: true);
        SetPetUI(selectedPet);
    }

    public override void Close()
    {
        // The early return keeps the panel open until the popup is answered. Yes saves and then
        // closes; No closes and drops the pending choice.
        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
            LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION),
                () =>
                {
                    OnSetGuard();
                    base.Close();
                },
                LocalizationProvider.GetString(StringKey.POPUP_YES),
                () =>
                {
                    base.Close();
                }, LocalizationProvider.GetString(StringKey.POPUP_NO)
                );

            return;
        }

        base.Close();
    }

    private void SelectGuard(PetStateItem item)
    {
        if (item.Selected)
        {
            selectedPet = item.Pet;
            EnviromentSoundProvider.Instance.OnSetGuard();
        }
        else
        {
            selectedPet = null;
        }

        // Compares references. For example, deselecting the current guard makes selectedPet null
        // while currentPet is not, so isChange becomes true.
        if (currentPet == selectedPet)
        {
            isChange = false;
        }
        else
        {
            isChange = true;
        }

        SetPetUI(selectedPet);
        RefreshUI();
    }

    public void OnSetGuard()
    {
        // The state stays notDefined when nothing differs, such as both pets being null or the
        // same ID reselected; ConfirmGuard then sends no request. Pets are compared by ID here, so
        // a different object with the same ID counts as no change.
        currentPetSetState = PetSetGuardianState.notDefined;

        if (selectedPet != null && initialBuildingGuard == null)
        {
            currentPetSetState = PetSetGuardianState.setNewPet;
        }
        else if (selectedPet == null && initialBuildingGuard != null)
        {
            currentPetSetState = PetSetGuardianState.unsetPet;
        }
        else if (selectedPet != null && initialBuildingGuard != null && selectedPet.ID != initialBuildingGuard.ID)
        {
            currentPetSetState = PetSetGuardianState.changePet;
        }

        // Cleared at once, before the server answers; a failed request does not set it back.
        isChange = false;
        ConfirmGuard();
    }

    public void ClearGuard()
    {
        selectedPet = null;
        // Only the pending choice is cleared. isChange follows it as in SelectGuard.
        isChange = currentPet != selectedPet;
        // Neither ConfirmGuard nor RefreshGuards has a case for notChanged, so nothing is sent
        // until OnSetGuard recomputes the state.
        currentPetSetState = PetSetGuardianState.notChanged;
        SetPetUI(null);
        RefreshUI();
    }

    #region changing guarded buildings

    public void OnClickPrevButton()
    {
        // Previous order. Take BuildedBiuildings = 3: id 22 goes to 21, and 21 goes to 20. Id 20
        // fails the > 20 test, so it goes to 7 if building 7 exists and is completed, and to 2
        // otherwise. Id 7 goes to 2, which SwitchPetGuardScreen turns into the CityGuardPanel.
        int nextGuarBuildId = guardBuilding.Building.id;

        if (nextGuarBuildId == 7)
        {
            nextGuarBuildId = 2;
        }
        else if (nextGuarBuildId > 20 &&
            nextGuarBuildId <= 20 + (City.Instance.BuildedBiuildings(nextGuarBuildId) - 1))
        {
            nextGuarBuildId--;
        }
        else if (City.Instance.BaseBuildings.ContainsKey(7))
        {
            if (City.Instance.BaseBuildings[7].IsCompleted)
                nextGuarBuildId = 7;
            else
                nextGuarBuildId = 2;
        }
        else
        {
            nextGuarBuildId = 2;
        }

        // The target is fixed before the popup, so both answers open the same screen. base.Close
        // skips this class's Close and its second prompt.
        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
                LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION), () =>
            {
                OnSetGuard();
                base.Close();
                SwitchPetGuardScreen(nextGuarBuildId);
            },
            LocalizationProvider.GetString(StringKey.POPUP_YES), () =>
            {
                base.Close();
                SwitchPetGuardScreen(nextGuarBuildId);
            },
            LocalizationProvider.GetString(StringKey.POPUP_NO));
        }
        else
        {
            base.Close();
            SwitchPetGuardScreen(nextGuarBuildId);
        }
    }

    public void OnClickNextButton()
    {
        int nextGuarBuildId = guardBuilding.Building.id;

        // Next order. Take BuildedBiuildings = 3: id 7 goes to 20, 20 goes to 21, and 21 goes to
        // 22. Id 22 fails the < 22 test, so it goes to 2. A step onto a missing or unfinished
        // building also goes to 2.
        if (nextGuarBuildId == 7)
        {
            nextGuarBuildId = 20;
        }
        else if (nextGuarBuildId >= 20 &&
            nextGuarBuildId < 20 + (City.Instance.BuildedBiuildings(nextGuarBuildId) - 1))
        {
            nextGuarBuildId++;
            if (City.Instance.BaseBuildings.ContainsKey(nextGuarBuildId))
            {
                if (!City.Instance.BaseBuildings[nextGuarBuildId].IsCompleted)
                    nextGuarBuildId = 2;
            }
            else
            {
                nextGuarBuildId = 2;
            }
        }
        else
        {
            nextGuarBuildId = 2;
        }

        if (isChange)
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_TITLE),
            LocalizationProvider.GetString(StringKey.GUARD_POPUP_SAVING_CHANGES_DESCRIPTION),
                () =>
                {
                    OnSetGuard();
                    base.Close();
                    SwitchPetGuardScreen(nextGuarBuildId);
                },
                LocalizationProvider.GetString(StringKey.POPUP_YES),
                () =>
                {
                    base.Close();
                    SwitchPetGuardScreen(nextGuarBuildId);
                }, LocalizationProvider.GetString(StringKey.POPUP_NO)
                );
        }
        else
        {
            base.Close();
            SwitchPetGuardScreen(nextGuarBuildId);
        }
    }

    Pet FindGoldMineQuard(int buildingID)
    {
        foreach (var pet in Account.Instance.Pets.Values)
        {
            if (pet.GuardBuidlingId == buildingID)
            {
                return pet;
            }
        }

        return null;
    }

    PetStateItem FindPetSlot(int petID)
    {
        foreach (PetStateItem item in petItems)
        {
            if (item.Pet.GuardBuidlingId == petID)
            {
                return item;
            }
        }
        return null;
    }

    #endregion

    protected void SetPetUI(Pet thePet)
    {
        if (thePet == null)
        {
            petsGoldDefPercentageVal = 0;
            goldDefenceString = new Cash().ToStringGold();

            petName.text = LocalizationProvider.GetString(StringKey.GUARD_3D_TITLE_NOGUARD);
            healthSlider.value = 0;

            pet3D.Init(null, ResourcesManager.GetPetPad(), true);
        }
        else
        {
            pet3D.Init(thePet.Pet3D, ResourcesManager.GetPetPad(), true);

            pet3D.AddEffect(ResourcesManager.GetRarityParticles(), thePet.GetPetRarityColor());

            // Only the five gold mines and the vault set the bonus; any other BuildingId keeps the
            // percentage and text from the previous call.
            switch (guardBuilding.BuildingId)
            {
                case BuildingId.GoldMineFirst:
                case BuildingId.GoldMineSecond:
                case BuildingId.GoldMineThird:
                case BuildingId.GoldMineFourth:
                case BuildingId.GoldMineFifth:
                    {
                        petsGoldDefPercentageVal = thePet.GoldMineDefenceBonusPercent();
                        goldDefenceString = thePet.GoldMineDefenceBonus(goldAmount).ToStringGold();
                        break;
                    }
                case BuildingId.Vault:
                    {
                        petsGoldDefPercentageVal = thePet.VaultDefenceBonusPercent();
                        goldDefenceString = thePet.VaultMineDefenceBonus(goldAmount).ToStringGold();
                        break;
                    }
            }

            // Every caller that passes a pet passes selectedPet, so these reads match thePet.
            petName.text = selectedPet.Name;
            healthSlider.maxValue = selectedPet.Stats.MaxHealth;
            healthSlider.value = selectedPet.Stats.Health;

            // Tapping the 3D model finds the list item with the selected pet's ID and calls its
            // OnClick, acting like a tap on that list entry.
            pet3D.SetSelectAction(() =>
            {
                if (selectedPet != null)
                {
                    foreach (var item in petItems)
                    {
                        if (item.petId == selectedPet.ID)
                        {
                            item.OnClick();
                            break;
                        }
                    }
                }
            });
        }

        RefreshUI();
    }

    void RefreshUI()
    {
        // The cast truncates, so 12.7 shows as "12%".
        goldDefPercentage.text = string.Format("{0}%", (int)petsGoldDefPercentageVal);
        goldDefValue.text = goldDefenceString;
        title.text = titleStr;
    }

    void RefreshGuards()
    {
        foreach (PetStateItem item in petItems)
        {
            if (item != null)
            {
                item.Refresh();
            }
        }

        // Runs on each successful request, so a change runs it twice (after the unset and after
        // the set). It reads currentPetSetState at callback time.
        switch (currentPetSetState)
        {
            case PetSetGuardianState.setNewPet:
                {
                    initialBuildingGuard = selectedPet;
                    break;
                }
            case PetSetGuardianState.unsetPet:
                {
                    initialBuildingGuard = null;
                    break;
                }
            case PetSetGuardianState.changePet:
                {
                    initialBuildingGuard = selectedPet;
                    break;
                }
        }
    }

    void ConfirmGuard()
    {
        switch (currentPetSetState)
        {
            case PetSetGuardianState.setNewPet:
                {
                    PetsManagement.SetPetAsGuard(selectedPet.ID, (int)guardBuilding.BuildingId, 0, RefreshGuards, MainController.Instance.RequestErrorHappened);
                    break;
                }
            case PetSetGuardianState.unsetPet:
                {
                    // Uses initialBuildingGuard because selectedPet is null in the unset case.
                    PetsManagement.UnsetPetAsGuard(initialBuildingGuard.ID, (int)guardBuilding.BuildingId, RefreshGuards, MainController.Instance.RequestErrorHappened);
                    break;
                }
            case PetSetGuardianState.changePet:
                {
                    // The unset and set are sent back to back as separate requests. The set does
                    // not wait for the unset to finish.
                    PetsManagement.UnsetPetAsGuard(initialBuildingGuard.ID, (int)guardBuilding.BuildingId, RefreshGuards, MainController.Instance.RequestErrorHappened);
                    PetsManagement.SetPetAsGuard(selectedPet.ID, (int)guardBuilding.BuildingId, 0, RefreshGuards, MainController.Instance.RequestErrorHappened);
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    void SwitchPetGuardScreen(int guardBuildingId)
    {
        // Id 2 leaves the guard screens and shows the CityGuardPanel.
        if (guardBuildingId == 2)
        {
            ScreenController.Instance.Show<CityGuardPanel>(true);

            return;
        }

        if (City.Instance.BaseBuildings.ContainsKey(guardBuildingId))
        {
            // The building object comes from its spot: BaseBuildings gives the spotId, and the
            // building's runtime type at that spot picks the branch.
            if (City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding is GoldMineBuilding)
            {
                GoldMineBuilding current = (GoldMineBuilding)City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding;

                // A mine's protected amount is the gold mined so far. A vault's is the Key of its
                // VaultCapasity entry for its current level.
                int goldForProtect = current.GoldMined;

                // Show returns the panel, which is then filled by Init with the new building,
                // title and gold amount.
                GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>(true);
                panel.Init(current, LocalizationProvider.GetString(StringKey.GOLD_MINE_PANEL_TITLE), goldForProtect);
            }
            else if (City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding is VaultBuilding)
            {
                VaultBuilding current = (VaultBuilding)City.Instance.Spots[City.Instance.BaseBuildings[guardBuildingId].spotId].BaseBuilding;

                int goldForProtect = SettingsProvider.Instance.VaultCapasity[current.Level].Key;

                GuardingBuilding panel = ScreenController.Instance.Show<GuardingBuilding>(true);
                panel.Init(current, LocalizationProvider.GetString(StringKey.VAULT_PANEL_TITLE), goldForProtect);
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
