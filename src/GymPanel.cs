/*
 * Drives a gym screen where pets train for a chosen number of hours to gain XP. Init builds three
 * slot items from pets already in gym states, locks slots beyond the gym level's pet count and
 * selects the first occupied slot. Picking a slot sets petId. selectedPet is looked up from
 * Account on each read, and RefreshPetsInfo redraws bars, labels and the buttons SetUIElements
 * chooses by pet state. Start, abort, complete and speed-up go through PetsManagement requests.
 * Each one first records currentResponseWaiting (and, except start, currentPetTrainHours) so
 * RefreshAfterServerCall can show the matching result popup, while FixedUpdate keeps the time and
 * XP display live.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class GymPanel : BasePanel
{
    [SerializeField]
    private RotateDrag3D pet3D;
    [SerializeField]
    private TextMeshProUGUI petName;
    [SerializeField]
    private TextMeshProUGUI revard;
    [SerializeField]
    private TextMeshProUGUI timeToTrain;
    [SerializeField]
    private TextMeshProUGUI petLevel;
    [SerializeField]
    private TextMeshProUGUI petTrainXP;
    [SerializeField]
    private TextMeshProUGUI petTrainingTime;
    [SerializeField]
    private TextMeshProUGUI actionButtonLabel;
    [SerializeField]
    private TextMeshProUGUI abortButtonLabel;
    [SerializeField]
    private TextMeshProUGUI completeButtonLabel;
    [SerializeField]
    private TextMeshProUGUI selectPetInfoLabel;
    [SerializeField]
    private TextMeshProUGUI speedUpLabel;
    [SerializeField]
    private TextMeshProUGUI changePetLabel;
    [SerializeField]
    private TextMeshProUGUI panelCaption;

    /// <summary>
    /// Slot items built by InitPetSlots, in screen order. PetIsOnGymList scans them so that pets
    /// already in a slot are kept out of the selection lists.
    /// </summary>
    protected List<PetStateItem> petTrainItems = new List<PetStateItem>();
    /// <summary>
    /// Resolved from Account.Instance.Pets on every read rather than cached, so after a server call
    /// it returns the updated pet object. It yields null when petId is empty or no longer a key in
    /// the account's pets.
    /// </summary>
    protected Pet selectedPet
    {
        get
        {
            if (string.IsNullOrEmpty(petId) || !Account.Instance.Pets.ContainsKey(petId))
            {
                return null;
            }
            return Account.Instance.Pets[petId];
        }
    }

    /// <summary>
    /// Whole hours captured by SetCurrentHours just before a complete, abort or speed-up request.
    /// RefreshAfterServerCall turns it into the XP and hours shown in the result popup.
    /// </summary>
    private int currentPetTrainHours;
    /// <summary>
    /// Level of the PetTraining building read in Init. It indexes GymLevels for slider range, cost
    /// and XP preview. RefreshAfterServerCall reads its own fresh copy instead.
    /// </summary>
    private int gymLevel;
    [SerializeField]
    private Slider petXP;
    [SerializeField]
    private Slider petExtraXP;
    [SerializeField]
    private Slider timeToTrainSlider;
    [SerializeField]
    private Transform gymStaff;
    [SerializeField]
    private RectTransform sliderTextParent;
    [SerializeField]
    private GameObject sliderTextPrefab;
    [SerializeField]
    private RectTransform handleSliderTransform;
    [SerializeField]
    private Button abortButton;
    [SerializeField]
    private Transform speedUpButton;
    [SerializeField]
    private Transform startTrainButton;
    [SerializeField]
    private Transform completeTrainingButton;
    [SerializeField]
    private Transform levelUpButton;
    [SerializeField]
    private RectTransform background;
    [SerializeField]
    private Button changePetButton;
    
    [SerializeField]
    private RectTransform GymingTime;
    [SerializeField]
    private RectTransform TrainInfoPanel;
    [SerializeField]
    private RectTransform PetsTrainPanel;
    [SerializeField]
    private RectTransform timeSliderPanel;
    [SerializeField]
    private RectTransform levelUpIndPanel;
    
    [SerializeField]
    private TextMeshProUGUI levelUpIndText;
    [SerializeField]
    private Image flareExtraXP;
    [SerializeField]
    private Image flareCurrentXP;

    /// <summary>
    /// Which request went out last. RefreshAfterServerCall branches on it, and Start has no branch
    /// there, so starting training shows no popup.
    /// </summary>
    private PetServerResponse currentResponseWaiting;
    
    /// <summary>
    /// Id of the pet shown in the panel; empty means none.
    /// </summary>
    protected string petId;
    /// <summary>
    /// Id of the pet whose 3D model was last loaded, so the model is rebuilt only when the pick
    /// changes.
    /// </summary>
    protected string prevPetId;
    /// <summary>
    /// Slot currently highlighted. SelectionPetClosed writes the chosen pet's id into it.
    /// </summary>
    private PetStateItem selectedItem;

    /// <summary>
    /// Drops the AccountUpdated handler so a closed panel is not redrawn by account changes. The
    /// localization handler stays until OnDestroy.
    /// </summary>
    public override void Close()
    {
        Account.Instance.AccountUpdated -= RefreshPetsInfo;
        
        base.Close();
    }

    /// <summary>
    /// Order matters here: labels are localized and the old pick is cleared with
    /// SetUIElements(null) hiding every action before the slots are rebuilt. Rebuilding may
    /// immediately select a training pet.
    /// </summary>
    public void Init()
    {
        LocalizeStaticStrings();
        // The panel is reused: the last opening's pick goes.
        petId = string.Empty;
        SetUIElements(null);
        // Removing before adding leaves one handler even when Init runs on every opening of the
        // reused panel; removing an absent handler is a no-op.
        Account.Instance.AccountUpdated -= RefreshPetsInfo;
        Account.Instance.AccountUpdated += RefreshPetsInfo;

        // The enum is cast to an index into BaseBuildings.
        gymLevel = City.Instance.BaseBuildings[(int)BaseBuildingType.PetTraining].Level;
        // maxPetCount decides which slots are locked and maxHoursTrain the slider's upper end.
        // Three slots are always built, so with maxPetCount 2 the third one is locked.
        InitPetSlots(SettingsProvider.Instance.GymLevels[gymLevel].maxPetCount, gymLevel
        , SettingsProvider.Instance.GymLevels[gymLevel].maxHoursTrain, 3);
        
        LocalizationProvider.SettingsUpdated -= LocalizeStaticStrings;
        LocalizationProvider.SettingsUpdated += LocalizeStaticStrings;
    }

    /// <summary>
    /// Rewrites the fixed labels. It runs from Init and again on every SettingsUpdated, so labels
    /// follow a language change while the panel exists.
    /// </summary>
    void LocalizeStaticStrings()
    {
        levelUpIndText.text = LocalizationProvider.GetString(StringKey.GYM_LEVEL_UP);
        completeButtonLabel.text = LocalizationProvider.GetString(StringKey.GYM_COMPLETE_TRAINING);
        actionButtonLabel.text =  LocalizationProvider.GetString(StringKey.GYM_START_TRAINING);
        abortButtonLabel.text =   LocalizationProvider.GetString(StringKey.GYM_ABORT_TRAINING);
        changePetLabel.text =     LocalizationProvider.GetString(StringKey.GYM_CHANGE_PET);
        selectPetInfoLabel.text = LocalizationProvider.GetString(StringKey.GYM_INFO_SELECT_PET);
        panelCaption.text =       LocalizationProvider.GetString(StringKey.GYM_PANEL_CAPTION);
    }

    /// <summary>
    /// Builds trainSlotsCount slot items spread evenly across the screen width. Pets in Gyming or
    /// GymingReadyToCollect state fill them from the first slot on; remaining slots stay empty, and
    /// training pets beyond the slot count get no slot.
    /// </summary>
    private void InitPetSlots(int maxPetsCount, int gymLevel
        , int maxHoursTrain, int trainSlotsCount)
    {
        // The hour slider is reset first, so its range matches this gym level before any pet is
        // selected.
        InitTimeSlider(maxHoursTrain);
        // The panel is reused: its last opening's slots go.
        foreach (PetStateItem item in petTrainItems)
            DestroyImmediate(item.gameObject);
        petTrainItems.Clear();
        float rectWidth = Screen.width;
        // Example: width 1200 and 3 slots give step 300, so x runs 300, 600, 900. After
        // subtracting half the width at placement this becomes -300, 0, 300, which centres the
        // middle slot.
        float step = rectWidth / (trainSlotsCount + 1);
        float x = step;

        List<Pet> petsTraining = new List<Pet>();
        foreach (Pet pet in Account.Instance.Pets.Values)
        {
            if (pet.State == PetState.Gyming || pet.State == PetState.GymingReadyToCollect)
                petsTraining.Add(pet);
        }
        int petsIndex = 0;
        for (int i = 0; i < trainSlotsCount; i++)
        {
            Pet pet = null;
            if (petsIndex < petsTraining.Count)
            {
                pet = petsTraining[petsIndex];
                petsIndex++;
            }
            GameObject slotPrefab = ResourcesManager.GetUIPrefab("PetStateItem");
            GameObject itemObject = (GameObject)Instantiate(slotPrefab);
            PetStateItem petSlot = itemObject.GetComponent<PetStateItem>();
            itemObject.transform.SetParent(PetsTrainPanel.transform);
            itemObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(x - rectWidth / 2, 0, 0);
            // SetParent without a worldPositionStays argument keeps world scale, so local scale is
            // forced back to 1 here.
            itemObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            // A slot is locked when its 1-based number exceeds maxPetsCount; with maxPetsCount 1,
            // slots 2 and 3 are locked.
            petSlot.Init(pet, ((i+1)>maxPetsCount), i + 1, PetState.Gyming);

            petSlot.Click += OnPetSelected;
            petTrainItems.Add(petSlot);
            x += step;
        }
        // Because training pets fill slots from the first, slot 0 holds a training pet whenever
        // any exist, and it is selected so the panel opens on it.
        if (petsTraining.Count > 0)
        {
          OnPetSelected(petTrainItems[0]);
        }
        else
        {
            gymStaff.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A locked slot only shows a popup naming the gym level required for it and changes no
    /// selection. Any other slot becomes the highlighted one. An empty slot clears petId and opens
    /// the pet picker, whose choice arrives through SelectionPetClosed.
    /// </summary>
    public void OnPetSelected(PetStateItem petItem)
    {
        if (petItem.IsLocked)
        {
            // This local shadows the gymLevel field.
            int gymLevel = City.Instance.GetRequiredGymLevel(petItem.ID);
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_SLOT_LOCKED_CAPTION),
                                                     string.Format(LocalizationProvider.GetString(StringKey.GYM_POPUP_SLOT_LOCKED_BODY), gymLevel),
                                                     () => { },
                                                     LocalizationProvider.GetString(StringKey.POPUP_YES),
                                                     null, LocalizationProvider.GetString(StringKey.POPUP_NO));
        }
        else
        {
            if (selectedItem != null) selectedItem.Selected = false;
            selectedItem = petItem;
            petItem.Selected = true;
            if (petItem.Pet != null)
            {
                petId = petItem.Pet.ID;
            }
            else
            {
                // Clearing petId first makes the panel show no pet while the picker is open.
                petId = string.Empty;
                ShowPetSelectModal();
            }
            RefreshPetsInfo();
        }
    }

    /// <summary>
    /// Redraws bars, labels, the slot and the 3D model for selectedPet; it also serves as the
    /// AccountUpdated handler. With no pet only SetUIElements(null) runs, which hides all actions.
    /// </summary>
    public void RefreshPetsInfo()
    {
        if (selectedPet != null)
        {
            petName.text = string.Empty;
            // Both bars share one scale: the XP needed for the next level.
            petExtraXP.maxValue = petXP.maxValue = selectedPet.NextLevelXP;
            // This is the XP at the end of training. The code treats StateParameterValue as XP per
            // hour and StateDuration as seconds, so XP 100, rate 10 and 7200 s give 120.
            float maxValue = (float)(selectedPet.XP + (selectedPet.StateParameterValue * selectedPet.StateDuration) / 60f / 60f);
            // Only whole elapsed hours count here (Hours plus Days times 24), so 2 h 59 min at
            // rate 10 adds 20, not 29.9. FixedUpdate uses fractional TotalHours instead.
            float currentValue = selectedPet.XP + selectedPet.StateParameterValue * ((TimeUtil.Now - selectedPet.StateStartTime).Hours + (TimeUtil.Now - selectedPet.StateStartTime).Days * 24f);

            // When earned XP has caught up with the end value but the pet still says Gyming, the
            // pet is moved to GymingReadyToCollect, keeping its existing end time.
            if (currentValue >= maxValue && selectedPet.State == PetState.Gyming)
            {
                currentValue = maxValue;
                selectedPet.SetState(PetState.GymingReadyToCollect, selectedPet.stateEnded);
            }
            petXP.value      = currentValue;
            petExtraXP.value = maxValue;
            // At max level the main bar is pinned full at 1 of 1 and the extra-XP bar hidden.
            if (selectedPet.Level >= SettingsProvider.Instance.MaxPetsLevel)
            {
                petXP.maxValue = 1;
                petXP.value = 1;
                petExtraXP.gameObject.SetActive(false);
                petLevel.text = LocalizationProvider.GetString(StringKey.GYM_MAX_LEVEL);
            }
            else
            {
                petExtraXP.gameObject.SetActive(true);
                petLevel.text = string.Format(LocalizationProvider.GetString(StringKey.GYM_LEVEL), selectedPet.Level);
            }
            if (petXP.value < 1)
            {
                flareCurrentXP.enabled = false;
            }
            else
            {
                flareCurrentXP.enabled = true;
            }
            // The XP gain label is shown only for an idle pet that is still short of its next
            // level.
            petTrainXP.enabled = false;
            if (selectedPet.State == PetState.Default && selectedPet.XP < selectedPet.NextLevelXP)
            {
                petTrainXP.enabled = true;
            }
            selectedItem.Refresh();
            // Recomputes cost, gain and the level-up hint for the current slider value.
            TimeValueChanged();

            // The RawImage is hidden until the new model is set a frame later. The object is
            // activated first because Unity cannot start a coroutine on an inactive GameObject.
            if (prevPetId != petId)
            {
                prevPetId = petId;

                pet3D.GetComponent<RawImage>().enabled = false;
                gameObject.SetActive(true);
                StartCoroutine(Set3DNextFrame());
            }
        }
        SetUIElements(selectedPet);
    }

    /// <summary>
    /// Waits one frame, then loads the pet model, pad and rarity particles tinted by rarity, and
    /// shows the image. selectedPet is read after the wait, so a pick made during that frame wins.
    /// </summary>
    private IEnumerator Set3DNextFrame()
    {
        yield return null;
        pet3D.Init(selectedPet.Pet3D, ResourcesManager.GetPetPad(), true);
        pet3D.AddEffect(ResourcesManager.GetRarityParticles(), selectedPet.GetPetRarityColor());
        pet3D.GetComponent<RawImage>().enabled = true;
    }

    /// <summary>
    /// Fills gridLayout with an item for every account pet. Pets that are not idle or already sit
    /// in a gym slot get a disabled button. A click picks the pet through SelectionPetClosed, while
    /// ClickEmpty runs closeAction. Items are sorted before being parented so the grid follows the
    /// sorted order.
    /// </summary>
    public void InitSelectPetSlots(GridLayoutGroup gridLayout, Action closeAction)
    {
        List<PetItemStables> petItems = new List<PetItemStables>();

        foreach (var pet in Account.Instance.Pets.Values)
        {
            GameObject slotPrefab = ResourcesManager.GetUIPrefab("PetItemStables");
            GameObject itemObject = (GameObject)Instantiate(slotPrefab);
            PetItemStables item = itemObject.GetComponent<PetItemStables>();
            itemObject.name = pet.PetClass.ToString();

            item.Init(pet,PetItemStablesEnum.Normal,false);
            petItems.Add(item);
            if (pet.State != PetState.Default || PetIsOnGymList(pet.ID))
            {
                item.Button.interactable = false;
            }
            item.Click += SelectionPetClosed;
            item.ClickEmpty += closeAction;
        }
        
        // Idle pets come before busy ones and, within each group, higher Level first: idle L5,
        // idle L3, gyming L7.
        petItems.Sort(delegate(PetItemStables petItem1, PetItemStables petItem2)
        {
            if (petItem1.Pet == null) return -1;
            if (petItem2.Pet == null) return -1;
            if (petItem1.Pet.State == PetState.Default)
            {
                if (petItem2.Pet.State != PetState.Default) return -1;
                return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
            }
            if (petItem2.Pet.State == PetState.Default) return 1;
            return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);  
        });
        
        foreach (PetItemStables petItem in petItems)
        {
            // worldPositionStays false keeps the prefab's local layout under the grid.
            petItem.transform.SetParent(gridLayout.transform, false);
        }
    }

    /// <summary>
    /// True only when a non-empty slot holds a pet with this id.
    /// </summary>
    private bool PetIsOnGymList(string petID)
    {
        foreach (PetStateItem pet in petTrainItems)
        {
            if (pet.Pet != null && pet.Pet.ID == petID) return true;
        }
        return false;
    }

    /// <summary>
    /// Previews a training run of the slider's hours. The hour label updates for any pet, but cost,
    /// gain and the level-up hint only for an idle pet. The cost turns red when it compares greater
    /// than the account's cash.
    /// </summary>
    public void TimeValueChanged()
    {
        if (selectedPet == null) return;

        var timeToTrain = (int)timeToTrainSlider.value;
        int receivedXP = SettingsProvider.Instance.ReceivedXpOverTimeFormGym(gymLevel, timeToTrain);

        this.timeToTrain.text = string.Format("{0}{1}H", "<sprite=4>", timeToTrain);
        levelUpIndPanel.gameObject.SetActive(false);

        if (selectedPet.State != PetState.Default) return;
        int receivedXPForOneHour = SettingsProvider.Instance.ReceivedXpOverTimeFormGym(gymLevel, 1);       
        Cash trainingCash = GetTrainingCost();
        revard.text = trainingCash.ToStringReverse();
        revard.color = trainingCash > Account.Instance.Cash ? Color.red : Color.white;

        // If the run would pass the next level by at least one more hour's XP, the slider drops an
        // hour. Example at 20 XP per hour with XP 100 and NextLevelXP 200: 6 h gives 220 ≥ 220 and
        // is cut to 5 h, while 5 h gives 200 < 220 and is kept. The slider's minimum of 1 stops
        // the drop there.
        if (selectedPet.XP + receivedXP >= (selectedPet.NextLevelXP + receivedXPForOneHour))
         {
            petTrainXP.text = "+" + receivedXP;
            petExtraXP.value = selectedPet.XP + receivedXP;
            timeToTrainSlider.value -= 1;
        }
        else
        {
            levelUpIndPanel.gameObject.SetActive(false);
            petTrainXP.text="+" + receivedXP;
            petExtraXP.value = selectedPet.XP + receivedXP;
        }

        // The hint appears once projected XP reaches the next level; for a pet already at max
        // level it reads max level instead.
        if (selectedPet.XP + receivedXP >= selectedPet.NextLevelXP)
        {
            levelUpIndPanel.gameObject.SetActive(true);
            if (selectedPet.Level >= SettingsProvider.Instance.MaxPetsLevel)
            {
                levelUpIndText.text = LocalizationProvider.GetString(StringKey.GYM_MAX_LEVEL);
            }
            else
            {
                levelUpIndText.text = LocalizationProvider.GetString(StringKey.GYM_LEVEL_UP);
            }
        }
    }

    /// <summary>
    /// When any currency falls short, the cash-shop popup opens with this method as its callback;
    /// otherwise training starts.
    /// </summary>
    public void ActionButtonClicked()
    {
        Cash requiredCash = GetTrainingCost();
        if (!IsEnoughCash(requiredCash))
        {
            MainController.Instance.ShowPopupToOpenCashShop(requiredCash, ActionButtonClicked);
            return;
        }
        TrainPet();
    }

    /// <summary>
    /// The confirm button is labelled with the price. The confirm action goes to
    /// SpeedUpPetTraining, which checks cash again.
    /// </summary>
    public void SpeedUpButtonPressed()
    {
        Cash cashToSpeedUp = GetSpeedUpCash();
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_SPEED_UP_CAPTION),
                                                 string.Format(LocalizationProvider.GetString(StringKey.GYM_POPUP_SPEED_UP_BODY), cashToSpeedUp.ToString()),
                                                 () =>
                                                 {
                                                     SpeedUpPetTraining();
                                                 },
                                                 cashToSpeedUp.ToString(),
                                                 () => { }, LocalizationProvider.GetString(StringKey.CANCEL));
    }

    /// <summary>
    /// A nonzero StablesSettings value for the level of BaseBuildings[5] caps pet levels. Pets at
    /// or above it get a popup naming that building's next level, and confirming opens the building
    /// speed-up panel while its work is unfinished or starts an upgrade otherwise. A value of zero
    /// means no cap, and the level-up panel opens directly.
    /// </summary>
    public void LevelUpButtonClicked()
    {
        if (SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value != 0)
        {
            if (selectedPet.Level >= SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value)
            {
                var localizedTitle = string.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_HEADER),
                                                   City.Instance.BaseBuildings[5].Level + 1);
                var localizedDescr = string.Format(LocalizationProvider.GetString(StringKey.STABLE_LEVEL_REQUIRED_DESCRIPTION),
                                                   SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Value);
                MainController.Instance.ShowConfirmPopup(localizedTitle, localizedDescr, 
                                                         () =>
                                                         {
                                                             if (!City.Instance.BaseBuildings[5].IsCompleted)
                                                             {
                                                                 City.Instance.BuildingSpeedUpSelectionPanel();
                                                             }
                                                             else
                                                             {
                                                                 City.Instance.Spots[City.Instance.BaseBuildings[5].spotId].BaseBuilding.Upgrade();
                                                             }
                                                         },
                                                         null);
                return;
            }
        }
        ScreenController.Instance.Show<PetLevelUpPanel>(true).Init(selectedPet);
    }

    /// <summary>
    /// Asks for confirmation; only "yes" sends the abort request.
    /// </summary>
    public void AbortButtonClicked()
    {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_STOP_TRAINING_CAPTION),
                                                 LocalizationProvider.GetString(StringKey.GYM_POPUP_STOP_TRAINING_BODY),
                                                 () =>
                                                 {
                                                     AbortPetTraining();
                                                 },
                                                 LocalizationProvider.GetString(StringKey.POPUP_YES),
                                                 () => { }, LocalizationProvider.GetString(StringKey.POPUP_NO));
    }

    public void CompleteButtonClicked()
    {
        CompletePetTraining();
    }

    public void ChangePetButtonClicked()
    {
        ShowPetSelectModal();
    }

    /// <summary>
    /// Cost is hours × (coinsPerHour + trainingCoef × pet level), placed in the first Cash
    /// component. For example 4 h, 10 per hour, coef 2 and level 5 give 4 × 20 = 80. It needs a
    /// selected pet.
    /// </summary>
    private Cash GetTrainingCost()
    {
        int trainingTimeHours = (int) timeToTrainSlider.value;
        int coinsPerHour = SettingsProvider.Instance.GymLevels[gymLevel].coinsPerHour;
        int coef = SettingsProvider.Instance.GymLevels[gymLevel].trainingCoef;
        return new Cash(trainingTimeHours * (coinsPerHour + coef * selectedPet.Level), 0, 0);
    }

    /// <summary>
    /// Returns the pet's own speed-up price, or zero cash when no pet is selected.
    /// </summary>
    private Cash GetSpeedUpCash()
    {        
        if (selectedPet != null)
        {
            return selectedPet.SpeedUpTrainingPrice;
        }
        return new Cash(0,0,0);
    }

    /// <summary>
    /// Compares each currency separately, so a shortfall in any one of them fails the check even if
    /// the others are in surplus.
    /// </summary>
    private bool IsEnoughCash(Cash actionCash)
    {
        Cash playerCash = Account.Instance.Cash;

        if (actionCash.Gold > playerCash.Gold ||
            actionCash.Diamonds > playerCash.Diamonds ||
            actionCash.PED > playerCash.PED)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hides every action, then shows the ones for this pet's state. An idle pet below the
    /// next-level XP and below max level gets start, info and slider; one that has reached that XP
    /// but not max level gets level-up; a max-level pet gets neither. Every idle pet can be
    /// changed. Gyming shows abort, speed-up and time; ReadyToCollect shows complete. Null leaves
    /// all hidden with the select-pet hint.
    /// </summary>
    private void SetUIElements(Pet thePet)
    {
        startTrainButton.gameObject.SetActive(false);
        abortButton.gameObject.SetActive(false);
        speedUpButton.gameObject.SetActive(false);
        startTrainButton.gameObject.SetActive(false);
        levelUpButton.gameObject.SetActive(false);
        changePetButton.gameObject.SetActive(false);
        GymingTime.gameObject.SetActive(false);
        TrainInfoPanel.gameObject.SetActive(false);
        completeTrainingButton.gameObject.SetActive(false);
        selectPetInfoLabel.enabled = true;
        timeSliderPanel.gameObject.SetActive(false);
        gymStaff.gameObject.SetActive(false);

        if (thePet == null)
        {
            return;
        }
        flareExtraXP.gameObject.SetActive(true);
        gymStaff.gameObject.SetActive(true);
        selectPetInfoLabel.enabled = false;

        switch (thePet.State)
        {
            case PetState.Default:
                if (thePet.XP < thePet.NextLevelXP && thePet.Level < SettingsProvider.Instance.MaxPetsLevel)
                {
                    startTrainButton.gameObject.SetActive(true);
                    TrainInfoPanel.gameObject.SetActive(true);
                    timeSliderPanel.gameObject.SetActive(true);
                }
                else
                {
                    if (thePet.Level < SettingsProvider.Instance.MaxPetsLevel)
                    {
                        levelUpButton.gameObject.SetActive(true);
                    }
                }
                
                changePetButton.gameObject.SetActive(true);
                break;
            case PetState.Gyming:
                abortButton.gameObject.SetActive(true);
                speedUpButton.gameObject.SetActive(true);
                GymingTime.gameObject.SetActive(true);
                break;
            case PetState.GymingReadyToCollect:
                flareExtraXP.gameObject.SetActive(false);
                completeTrainingButton.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Sets the slider to 1..maxHoursTrain and lays hour labels along the track. Hour h sits at
    /// fraction (h - 1) / (maxHoursTrain - 1). Roughly seven intervals are used, or three below 8
    /// hours. Rounding repeats are skipped, so 24 hours step by 23/7 and give labels 1, 4, 8, 11,
    /// 14, 17, 21, 24.
    /// </summary>
    private void InitTimeSlider(int maxHoursTrain)
    {
        timeToTrainSlider.minValue = 1;
        timeToTrainSlider.maxValue = maxHoursTrain;
        // The panel is reused: its last opening's hour labels go.
        foreach (Transform child in sliderTextParent)
            Destroy(child.gameObject);

        // Fraction of the track that one hour takes.
        float stepOfLavels = 1f / (maxHoursTrain - 1);

        float valueMin = 0;
        float valueMax = 1;

        float lablesFrequency = 7f;
        if (maxHoursTrain < 8) lablesFrequency = 3f;

        float lablesFrequencyStep = (maxHoursTrain - 1) / lablesFrequency;

        float tempFloat = 1f;
        valueMin = 0;
        valueMax = 1f;

        int previousLable = 0;
        // The +0.5 bound lets the last step land on maxHoursTrain despite float error.
        while (tempFloat < (maxHoursTrain + 0.5f))
        {
            int lableValue = (int)(tempFloat + 0.5f);
            if (lableValue == previousLable)
            {
                tempFloat += lablesFrequencyStep;
                continue;
            }
            RectTransform sliderText = (Instantiate(sliderTextPrefab)).GetComponent<RectTransform>();
            sliderText.SetParent(sliderTextParent, false);
            // The position uses the unrounded tempFloat, so a label sits where its step falls
            // rather than exactly at its printed hour.
            sliderText.anchorMin = new Vector2(stepOfLavels * (tempFloat - 1f), sliderText.anchorMin.y);
            sliderText.anchorMax = new Vector2(stepOfLavels * (tempFloat - 1f), sliderText.anchorMax.y);

            sliderText.GetComponent<TextMeshProUGUI>().text = lableValue.ToString();
            previousLable = lableValue;
            tempFloat += lablesFrequencyStep;
        }
        // The handle's anchors are reset to span the full 0..1 range.
        handleSliderTransform.anchorMin = new Vector2(valueMin, handleSliderTransform.anchorMin.y);
        handleSliderTransform.anchorMax = new Vector2(valueMax, handleSliderTransform.anchorMax.y);
    }

    /// <summary>
    /// Handles a pick from the selection list. It stores the pet both as the panel's pet and in the
    /// highlighted slot, then redraws both.
    /// </summary>
    private void SelectionPetClosed(PetItemStables petItem)
    {
        petId = petItem.Pet.ID;
        selectedItem.petId = petItem.Pet.ID;
        selectedItem.Refresh();
        RefreshPetsInfo();
    }

    /// <summary>
    /// Opens PetSelectionPanel with a title, a filler for the pet grid and a builder for the class
    /// filters. Both lambdas share petItems, so the filters show or hide exactly the items the
    /// filler built.
    /// </summary>
    private void ShowPetSelectModal()
    {
        PetSelectionPanel selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>(true);
        
        List<PetItemStables> petItems = new List<PetItemStables>();

        selectionPanel.Init
            (
                LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
                (grid, Close) =>
                {
                    foreach (var obj in Account.Instance.Pets.Values)
                    {
                        // Pets already in a gym slot are left out entirely.
                        if (PetIsOnGymList(obj.ID)) continue;
                        GameObject slotPrefab = ResourcesManager.GetUIPrefab("PetItemStables");
                        GameObject itemObject = (GameObject)Instantiate(slotPrefab);
                        itemObject.transform.SetParent(grid.transform, false);
                        PetItemStables item = itemObject.GetComponent<PetItemStables>();
                        itemObject.name = obj.PetClass.ToString();

                        // Selectable pets get click handlers and a LowHP style when their stats
                        // say so; the rest are shown as not selectable with no handlers.
                        if (obj.GetStateAvailableToSelect)
                        {
                            item.Init(obj,obj.Stats.LowHP ? PetItemStablesEnum.LowHP : PetItemStablesEnum.Normal,false);
                            item.ClickEmpty += Close;
                            item.Click += SelectionPetClosed;
                        }
                        else
                        {
                            item.Init(obj, PetItemStablesEnum.NonAvaibleToSelect,false);
                        }
                        petItems.Add(item);
                    }

                    petItems.Sort(delegate(PetItemStables petItem1, PetItemStables petItem2)
                    {
                        if (petItem1.Pet == null) return -1;
                        if (petItem2.Pet == null) return -1;
                        if (petItem1.Pet.State == PetState.Default)
                        {
                            if (petItem2.Pet.State != PetState.Default) return -1;
                            return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
                        }
                        if (petItem2.Pet.State == PetState.Default) return 1;
                        return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
                    });

                    // Moving each item to the end in sorted order reorders the grid children to
                    // match the sort.
                    foreach (PetItemStables petItem in petItems)
                    {
                        petItem.transform.SetAsLastSibling();
                    }
                }, 
                (filterGrid, petsGrid) =>
                {
                    GameObject imageItemOBject = ResourcesManager.GetUIPrefab("Image");
                    GameObject obj = (GameObject)Instantiate(imageItemOBject);
                    obj.transform.SetParent(filterGrid.transform, false);
                    ImageItem imageItem = obj.GetComponent<ImageItem>();
                    List<ImageItem> filters = new List<ImageItem>();
                    // The "Any" filter shows every built item. The later OnClick call selects it
                    // when the picker opens.
                    imageItem.InitAll(string.Empty, "Any", null);
                    imageItem.Click += selected => {
                        foreach (ImageItem item in filters)
                        {
                            item.Interactable = true;
                        }
                        
                        // The chosen filter becomes the only non-interactable one, which marks it
                        // as active.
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

                        selectionPanel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
                    };
                    filters.Add(imageItem);
                    imageItem.OnClick();
                    
                    // One filter per pet class in settings. It keeps only pets whose class name
                    // equals the filter's Text, and the no-such-type text shows when nothing stays
                    // active.
                    foreach (PetClassModifier petType in SettingsProvider.Instance.PetClasses.Values)
                    {
                        imageItemOBject = ResourcesManager.GetUIPrefab("Image");
                        obj = (GameObject)Instantiate(imageItemOBject);
                        obj.transform.SetParent(filterGrid.transform, false);
                        imageItem = obj.GetComponent<ImageItem>();
                        imageItem.InitAll(string.Empty, petType.ClassName, petType.ClassIcon);
                        imageItem.Click += selected => {
                            foreach (ImageItem item in filters)
                            {
                                item.Interactable = true;
                            }
                            
                            selected.Interactable = false;
                            EnviromentSoundProvider.Instance.OnFilterClick();

                            if (petsGrid.transform.childCount > 0)
                            {
                                foreach (PetItemStables petItem in petItems)
                                {
                                    petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
                                }
                                selectionPanel.scroll.Refresh();
                            }

                            bool isSomePetActive = false;
                            foreach (PetItemStables petStableItem in petItems)
                            {
                                if (petStableItem.gameObject.activeInHierarchy)
                                {                                    
                                    isSomePetActive = true;
                                    break;
                                }
                            }

                            selectionPanel.noSuchTypePetsText.gameObject.SetActive(!isSomePetActive);
                        };
                        filters.Add(imageItem);
                    }
                }
            );   
    }

    /// <summary>
    /// Sends pet id and slider hours. The cost is computed before the request. Success logs
    /// analytics, plays a sound and runs RefreshAfterServerCall; failures go to
    /// RequestErrorHappened.
    /// </summary>
    private void TrainPet()
    {
        currentResponseWaiting = PetServerResponse.Start;
        Cash trainingCost = GetTrainingCost();
        PetsManagement.StartPetTraining(selectedPet.ID, (int)timeToTrainSlider.value,
                                        () =>
                                        {
                                            //analytics
                                            MyGAWrapper.NewDesignEvent("GOLD_SPEND:pet training:" +
                                                                       gymLevel + ":" + (int) timeToTrainSlider.value,
                                                                       trainingCost.Gold);
                                            MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold",
                                                                         trainingCost.Gold, "pet training",
                                                                         ((int) timeToTrainSlider.value).ToString());

                                            EnviromentSoundProvider.Instance.OnPursacheGold();

                                            RefreshAfterServerCall();
                                        },
                                        MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// The full training duration is taken as the hours earned, before currentResponseWaiting is
    /// set and the request goes out.
    /// </summary>
    private void CompletePetTraining()
    {
        //analytics
        MyGAWrapper.NewDesignEvent("XP_RECEICVED:Training:" + gymLevel, petExtraXP.value);

        SetCurrentHours(true);
        currentResponseWaiting = PetServerResponse.Complete;
        PetsManagement.CompletePetTraining(selectedPet.ID, RefreshAfterServerCall, MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// Only time actually elapsed counts, so an abort under one hour yields 0 and
    /// RefreshAfterServerCall shows no popup.
    /// </summary>
    private void AbortPetTraining()
    {
        SetCurrentHours(false);
        currentResponseWaiting = PetServerResponse.Abort;
        PetsManagement.AbortPetTraining(selectedPet.ID, RefreshAfterServerCall, MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// Checks cash again because the price may have changed since the confirm popup. If short, the
    /// cash shop opens with this method as its callback. Remaining seconds are cast to long for the
    /// request.
    /// </summary>
    private void SpeedUpPetTraining()
    {
        if (GetSpeedUpCash() > Account.Instance.Cash)
        {
            MainController.Instance.ShowPopupToOpenCashShop(GetSpeedUpCash(), SpeedUpPetTraining);
            return;
        }
        SetCurrentHours(true);
        currentResponseWaiting = PetServerResponse.SpeedUp;
        Cash speedupCash = GetSpeedUpCash();
        PetsManagement.SpeedUpPetTraining(selectedPet.ID, (long)selectedPet.StateSecondsLeft,
                                          () =>
                                          {
                                              EnviromentSoundProvider.Instance.OnPursacheDiamond();

                                              //analytics
                                              MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink,
                                                                           "diamonds", speedupCash.Diamonds,
                                                                           "pet speedup",
                                                                           "at gym level " + gymLevel);
                                              MyGAWrapper.NewDesignEvent("XP_RECEICVED:Training:" + gymLevel, petExtraXP.value);

                                              RefreshAfterServerCall();
                                          },
                                          MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// Converts seconds to whole hours, truncating: 5399 s gives (5399.5) / 3600 ≈ 1.4998, so 1
    /// hour; 3599 s gives 0. The added 0.5 is half a second.
    /// </summary>
    private void SetCurrentHours(bool fromBegining)
    {
        double timeProceeded = 0;
        if (fromBegining)
        {
            timeProceeded = selectedPet.StateDuration;
        }
        else
        {
            timeProceeded = (TimeUtil.Now - selectedPet.StateStartTime).TotalSeconds;
        }
        currentPetTrainHours = (int) ((timeProceeded + 0.5)/60/60);
    }

    /// <summary>
    /// Runs after every successful request: it plays a sound, shows the popup for
    /// currentResponseWaiting using XP for currentPetTrainHours, then redraws. Complete shows hours
    /// and XP, speed-up shows XP only, and abort appears only when hours are nonzero.
    /// </summary>
    private void RefreshAfterServerCall()
    {
        EnviromentSoundProvider.Instance.OnStartPetTraining();

        int gymLevel = City.Instance.BaseBuildings[(int) BaseBuildingType.PetTraining].Level;
        int receivedXP = SettingsProvider.Instance.ReceivedXpOverTimeFormGym(gymLevel, currentPetTrainHours);
        if (currentResponseWaiting == PetServerResponse.Complete)
        {
            if (selectedPet != null)
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_CAPTION),
                                                         string.Format(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_BODY_LONG), selectedPet.Name, currentPetTrainHours, receivedXP),
                                                         () => { },
                                                         LocalizationProvider.GetString(StringKey.POPUP_YES),
                                                         null, LocalizationProvider.GetString(StringKey.POPUP_NO));
            }
        }
        else if (currentResponseWaiting == PetServerResponse.SpeedUp)
        {
            if (selectedPet != null)
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_CAPTION),
                                                         string.Format(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_BODY_SHORT), selectedPet.Name, receivedXP),
                                                         () => { },
                                                         LocalizationProvider.GetString(StringKey.POPUP_YES),
                                                         null, LocalizationProvider.GetString(StringKey.POPUP_NO));
            }
        }
        else if (currentResponseWaiting == PetServerResponse.Abort)
        {
            if (selectedPet != null && currentPetTrainHours != 0)
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_CAPTION),
                                                         string.Format(LocalizationProvider.GetString(StringKey.GYM_POPUP_TRAIN_INFO_BODY_LONG), selectedPet.Name, currentPetTrainHours, receivedXP),
                                                         () => { },
                                                         LocalizationProvider.GetString(StringKey.POPUP_YES),
                                                         null, LocalizationProvider.GetString(StringKey.POPUP_NO));
            }
        }
        // Redrawing last lets selectedPet pick up the state the request changed.
        RefreshPetsInfo();
    }

    /// <summary>
    /// Runs every fixed timestep to refresh the remaining-time and speed-up labels. It moves the
    /// bars using fractional hours, so they advance smoothly. When a Gyming pet's earned XP reaches
    /// the end value, it switches to ReadyToCollect and the buttons are rebuilt at once.
    /// </summary>
    private void FixedUpdate()
    {
        if (selectedPet != null)
        {
            petTrainingTime.text = "<sprite=4>" + selectedPet.StateEndedLeftStr;
            speedUpLabel.text = LocalizationProvider.GetString(StringKey.GYM_SPEED_UP_TRAINING) +
                                "\n" + GetSpeedUpCash().ToString();
            
            float maxValue = (float)(selectedPet.XP + (selectedPet.StateParameterValue * selectedPet.StateDuration) / 60f / 60f);
            float currentValue = selectedPet.XP + selectedPet.StateParameterValue * (float)(TimeUtil.Now - selectedPet.StateStartTime).TotalHours;

            if (currentValue >= maxValue && selectedPet.State == PetState.Gyming)
            {
                currentValue = maxValue;
                selectedPet.SetState(PetState.GymingReadyToCollect, selectedPet.stateEnded);
                SetUIElements(selectedPet);
            }
            if (selectedPet.State == PetState.Gyming)
            {
                petXP.value = currentValue;
                petExtraXP.value = maxValue;
                if (petXP.value < 1)
                {
                    flareCurrentXP.enabled = false;
                }
                else
                {
                    flareCurrentXP.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// SettingsUpdated is reached through the type, so it is static. The handler is removed here so
    /// the event stops calling into a destroyed panel.
    /// </summary>
    private void OnDestroy()
    {
        LocalizationProvider.SettingsUpdated -= LocalizeStaticStrings;
    }
}
