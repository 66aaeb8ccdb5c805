/*
 * Shows up to three gym training slots for the account's pets and lets the player complete, speed
 * up or stop a pet's training. Init records the gym level and the callback, builds the three
 * SelectionItem slots, then fills them from the pets in Account.Instance.Pets that are training or
 * ready to collect. Clicks pick a pet and then a confirm popup, a PetsManagement server call, and
 * RefreshAfterServerCall, which shows the XP result and rebuilds the slots. selectedPet,
 * currentPetTrainHours and currentResponseWaiting are set just before each server call and read
 * back when it returns. FixedUpdate redraws the slots every physics step so countdown text stays
 * current.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PetSpeedUpSelectPanel : BasePanel
{
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private GridLayoutGroup gridLayout;
    [SerializeField] private Sprite defaultItemSprite;
    /// <summary>
    /// Rebuilt by SetPetsGyming; holds only pets whose state is Gyming or GymingReadyToCollect, in
    /// the enumeration order of Account.Instance.Pets.
    /// </summary>
    private List<Pet> petsGymingList;   
    /// <summary>
    /// Always three entries once Init has run; slot i shows petsGymingList[i] when that pet exists
    /// and the slot is unlocked.
    /// </summary>
    private List<SelectionItem> selectionPetsList;
    private Pet selectedPet;

    private string panelTitle;
    private string panelDescription;

    private List<Pet> completePets;
    private int gymLevel;

    /// <summary>
    /// Tells RefreshAfterServerCall which request just returned, so it can pick the right result
    /// message.
    /// </summary>
    private PetServerResponse currentResponseWaiting;
    /// <summary>
    /// Whole hours of training, truncated, captured before the request so XP and the message use
    /// the same figure.
    /// </summary>
    private int currentPetTrainHours;

    public delegate void SpeedUpSlotsUpgraded(PetSpeedUpSelectPanel selectPanel);
    private SpeedUpSlotsUpgraded slotsUpgradedCallBack;

    public int MaxPetCount
    {
        get
        {
            // GymLevels is indexed directly by the level given to Init; this count decides how
            // many of the three slots are unlocked.
            return SettingsProvider.Instance.GymLevels[this.gymLevel].maxPetCount;
        }
    }

    public void Init(string _title, string _description, int _gymLevel, SpeedUpSlotsUpgraded _slotsUpgradedCallBack)
    {
        this.slotsUpgradedCallBack = _slotsUpgradedCallBack;

        this.gymLevel = _gymLevel;

        this.panelTitle = _title;
        this.panelDescription = _description;

        this.InitGridItems(this.gridLayout);
        this.title.text = this.panelTitle;
        this.description.text = this.panelDescription;
    }

    private void InitGridItems(GridLayoutGroup _gridLayout)
    {
        this.SetPetsGyming();

        if (this.selectionPetsList == null)
        {
            this.selectionPetsList = new List<SelectionItem>();
        }
        else
        {
            // On re-init the old slot objects are destroyed, so the grid never holds more than
            // three items.
            this.selectionPetsList.ForEach(old => Destroy(old.gameObject));
            this.selectionPetsList.Clear();
        }
        
        for (int i = 0; i < 3; i++)
        {
            GameObject prefabSelectionItem = ResourcesManager.GetUIPrefab("SelectionItem");
            GameObject go = Instantiate(prefabSelectionItem);
            SelectionItem item = go.GetComponent<SelectionItem>();
            go.transform.SetParent(_gridLayout.transform);
            // The parent was set without resetting local values, so position and scale are zeroed
            // and reset to 1 by hand to sit correctly in the layout.
            go.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0.0f, 0.0f, 0.0f);
            go.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
            this.selectionPetsList.Add(item);
            // Handlers are attached here and detached in Close.
            item.OnClick += SelectItemClicked;
        }
        // Needs petsGymingList, which SetPetsGyming filled at the start of this method.
        this.SetSelectionitems();
    }

    /// <summary>
    /// isConfirmAction true offers Complete for a ready pet or a paid speed-up for a training one;
    /// false offers to stop a training pet early. A null ControllItem means the slot holds no pet,
    /// and nothing happens.
    /// </summary>
    public void SelectItemClicked(SelectionItem sitem, bool isConfirmAction)
    {
        this.selectedPet = (Pet)sitem.ControllItem;
        if (sitem.ControllItem != null)
        {               
            if (isConfirmAction)
            {
                if (this.selectedPet.State == PetState.GymingReadyToCollect)
                {
                    this.CompletePetTraining();
                }
                else if (this.selectedPet.State == PetState.Gyming)
                {
                    // The same price is shown in the message and on the confirm button.
                    Cash cost = this.selectedPet.SpeedUpTrainingPrice;
                    MainController.Instance.ShowConfirmPopup("Speed up training?",
                        "Do you realy want to finish the training instantly for " + cost.ToString() + "?", () =>
                    {
                        this.SpeedUpPetTraining();

                    }, cost.ToString(), () =>
                    {

                    }, "Cancel");
                }
            }
            else
            {
                if (this.selectedPet.State == PetState.Gyming)
                {
                    MainController.Instance.ShowConfirmPopup("Stop training?",
                        "Do you realy want to stop training and receive XP only for the time trained?", () =>
                        {
                            this.AbortPetTraining();
                        }, "Yes", () =>
                        {
                        }, "No");
                }
            }
        }
    }
    /// <summary>
    /// Expects Init to have run, since it walks all three slots to detach the click handler before
    /// closing.
    /// </summary>
    public override void Close()
    {
        for (int i = 0; i < 3; i++)
        {
            SelectionItem item = this.selectionPetsList[i];
            item.OnClick -= SelectItemClicked;
        }
        base.Close();
    }

    /// <summary>
    /// For each of the three slots: an unlocked slot with a pet shows its name, time left and
    /// either the speed-up price or "Complete"; an unlocked slot past the end of the list shows
    /// empty; a locked slot names the gym level needed. Example: MaxPetCount 2 with one pet
    /// training gives pet, empty, then the text for GetRequiredGymLevel(3).
    /// </summary>
    private void SetSelectionitems()
    {
        for (int i = 0; i < 3; i++)
        {
            SelectionItem item = this.selectionPetsList[i];

            if (i < this.MaxPetCount)
            {
                // SetPetsGyming admits only the two training states, so one of the branches below
                // matches unless the pet's state changed after the list was built.
                if (i < this.petsGymingList.Count)
                {                    
                    Pet pet = this.petsGymingList[i];
                    Cash speedUpPrice = pet.SpeedUpTrainingPrice;

                    if (pet.State == PetState.Gyming)
                    {
                        item.Refresh(pet.Name, pet.StateEndedLeftStr, pet.ImageBig, this.defaultItemSprite, speedUpPrice.ToString(), null, pet, false);
                    }
                    else if (pet.State == PetState.GymingReadyToCollect)
                    {
                        item.Refresh(pet.Name, pet.StateEndedLeftStr, pet.ImageBig, this.defaultItemSprite, "Complete", null, pet, false);
                    }
                }
                else
                {
                    item.Refresh(string.Empty, this.defaultItemSprite, false);
                }
            }
            else
            {
                // The slot number passed is one-based (i + 1).
                item.Refresh("Gym level " + City.Instance.GetRequiredGymLevel(i + 1) + " required", this.defaultItemSprite, true);
            }
        }
    }

    private void SetPetsGyming()
    {
        if (this.petsGymingList == null)
        {
            // The account's pet count is used only as the starting capacity.
            this.petsGymingList = new List<Pet>(Account.Instance.Pets.Count);
        }
        else
        {
            this.petsGymingList.Clear();
        }

        foreach (var petKeyValuePair in Account.Instance.Pets)
        {
            if (petKeyValuePair.Value.State == PetState.Gyming || petKeyValuePair.Value.State == PetState.GymingReadyToCollect)
            {
                this.petsGymingList.Add(petKeyValuePair.Value);
            }
        }
    }

    private void RefreshSlots()
    {
        this.SetPetsGyming();
        this.SetSelectionitems();
    }

    /// <summary>
    /// fromBegining uses the full StateDuration, for complete and speed-up; otherwise elapsed time
    /// since StateStartTime, for abort. Both are in seconds: 9000 s gives 2.5 h, truncated to 2.
    /// </summary>
    private void SetCurrentHours(bool fromBegining)
    {
        double currnetTrainTime = 0;
        if (fromBegining)
        {
            currnetTrainTime = this.selectedPet.StateDuration;
        }
        else
        {
            currnetTrainTime = (TimeUtil.Now - this.selectedPet.StateStartTime).TotalSeconds;
        }
        this.currentPetTrainHours = (int)(currnetTrainTime / 60 / 60);
    }


    private void CompletePetTraining()
    {

        this.SetCurrentHours(true);

        this.currentResponseWaiting = PetServerResponse.Complete;
        PetsManagement.CompletePetTraining(this.selectedPet.ID,
            new Callbacks.EmptyCallback(this.RefreshAfterServerCall),
            new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
    }
    private void AbortPetTraining()
    {
        this.SetCurrentHours(false);
        this.currentResponseWaiting = PetServerResponse.Abort;

        PetsManagement.AbortPetTraining(this.selectedPet.ID,
            new Callbacks.EmptyCallback(this.RefreshAfterServerCall),
            new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
    }
    private void SpeedUpPetTraining()
    {
        this.SetCurrentHours(true);
        this.currentResponseWaiting = PetServerResponse.SpeedUp;
        // The seconds still left are sent, truncated to a whole number.
        PetsManagement.SpeedUpPetTraining(this.selectedPet.ID, (long)this.selectedPet.StateSecondsLeft,
            new Callbacks.EmptyCallback(this.RefreshAfterServerCall),
            new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
    }

    private void RefreshAfterServerCall()
    {
        
        // XP depends on the level of BaseBuildings[1] and the truncated hours, so a pet stopped
        // after 59 minutes gets the 0-hour amount.
        int xpReceived = SettingsProvider.Instance.ReceivedXpOverTimeFormGym(City.Instance.BaseBuildings[1].Level, this.currentPetTrainHours);
        // Complete and Abort report hours and XP; SpeedUp reports XP only.
        if (this.currentResponseWaiting == PetServerResponse.Complete)
        {
            if (this.selectedPet != null)
            {
                MainController.Instance.ShowConfirmPopup("Training information", "Your pet " + this.selectedPet.Name +
                    " has been training for " + this.currentPetTrainHours + " hours and received " + xpReceived + " XP",
                     () =>
                     {
                         this.CheckAllSlotsComplete();
                     }, "Ok", null, "No");
            }
        }
        else
        if (this.currentResponseWaiting == PetServerResponse.SpeedUp)
        {
            if (this.selectedPet != null)
            {
                MainController.Instance.ShowConfirmPopup("Training information", "Your pet " + this.selectedPet.Name +
                    " received " + xpReceived + " XP",
                    () =>
                    {
                        this.CheckAllSlotsComplete();
                    }, "Ok", null, "No");
            }
        }
        else
        if (this.currentResponseWaiting == PetServerResponse.Abort)
        {
            if (this.selectedPet != null)
            {
                MainController.Instance.ShowConfirmPopup("Training information", "Your pet " + this.selectedPet.Name
                    + " has been training for " + this.currentPetTrainHours + " hours and received " + xpReceived + " XP",
                     () =>
                     {
                         this.CheckAllSlotsComplete();
                     }, "Ok", null, "No");
            }
        }
        // Rebuilds the list from account data after each call; CheckAllSlotsComplete, run when the
        // popup is confirmed, reads that list.
        this.RefreshSlots();
    }
 
    /// <summary>
    /// Signals the owner through the Init callback once no pet in the account is training or ready
    /// to collect.
    /// </summary>
    private void CheckAllSlotsComplete()
    {
        if (this.petsGymingList.Count <= 0)
        {
            this.slotsUpgradedCallBack.Invoke(this);
        }
    }
    void FixedUpdate()
    {
        // FixedUpdate can run before Init; until the list exists there is nothing to draw.
        if (this.petsGymingList == null)
        {
            return;
        }

        // Only redraws; the list is not rebuilt here, so a new state shows only if it changes on
        // the Pet objects already listed.
        this.SetSelectionitems();
    }
}
