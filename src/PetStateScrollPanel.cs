/*
 * Builds a grid of pet slots and tracks a fixed number of selections among them. InitView clears
 * the previous items, adds the preselected pets first and marks them selected, then adds every
 * other pet, sorted with resting pets first and higher levels first, and moves low-HP pets to the
 * end, disabled. indexes has one entry per allowed selection, each either -1 or a position in
 * petItems. SelectPet, wired to every slot's Click, updates those entries, optionally swapping out
 * an older choice, and passes the clicked item to the caller's action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parent layout for all types of pet scroll panels
/// </summary>
public class PetStateScrollPanel : BasePanel
{        
   
    [SerializeField] protected GridLayoutGroup grid = null;
    
    /// <summary>
    /// Kept in creation order, preselected pets first; indexes and SelectPet use positions in this
    /// list, not the on-screen order.
    /// </summary>
    protected List<PetStateItem> petItems = new List<PetStateItem>();
    

    private PetState activePetState;
    private RectTransform _gridTr = null;
    private Action<PetStateItem> petSelectAction = null;
    private List<Pet> petsSorted;

    protected int selectionCount;
    /// <summary>
    /// Length is selectionCount; -1 marks a free selection, any other value is a petItems position.
    /// </summary>
    protected int[] indexes;

    /// <summary>
    /// When true, picking a pet with every selection full drops the earliest-filled selection; when
    /// false, the pick is ignored.
    /// </summary>
    private bool isSwitchMode;
    /// <summary>
    /// A negative value accepts pets of the active state guarding any building.
    /// </summary>
    private int buildingID;

    protected override void Awake()
    {
        base.Awake();

        this._gridTr = this.grid.GetComponent<RectTransform>();       
    }

    public void InitView(Dictionary<string, Pet> pets, int buildingID, List<Pet> selectedPets, PetState activePetState,
        Action<PetStateItem> selectAction = null, int selectionCount = 1, bool isSwitchMode = true)
    {
        // The panel is reused: the pets of its last opening go.
        petItems.ForEach(old => Destroy(old.gameObject));
        petItems.Clear();
        // With no pets the grid stays empty and every other field keeps its value from the last
        // call.
        if (pets.Count <= 0)
        {
            return;
        }

        this.isSwitchMode = isSwitchMode;

        this.activePetState = activePetState;
        this.indexes = new int[selectionCount];

        for (int i = 0; i < selectionCount; i++)
        {
            this.indexes[i] = -1;
        }
        this.selectionCount = selectionCount;
        this.buildingID = buildingID;
        this.petSelectAction = selectAction;

        int tempCount = 0;
        if (selectedPets != null)
        {
            foreach (Pet thePet in selectedPets)
            {               
                if (thePet != null)
                {

                    PetStateItem petSlot = this.InitPetSlot(thePet, tempCount, thePet.State);
                    petSlot.SetActive(true);
                    petSlot.Selected = true;
                    // Preselected pets are the first items created, so their petItems position
                    // equals the running count.
                    this.indexes[tempCount] = tempCount;
                    tempCount++;
                }
            }
        }

        this.petsSorted = new List<Pet>();
        foreach (Pet pet in pets.Values)
        {
            // Pets already shown as preselected are matched by ID and not added twice.
            Pet existingPet = selectedPets != null ? selectedPets.Find(thePet => thePet != null && thePet.ID == pet.ID) : null;
            if (existingPet != null)
            {
                continue;
            }
            else
            {
                this.petsSorted.Add(pet);
            }
        }

        List<PetStateItem> petSlots = new List<PetStateItem>();

        foreach (Pet pet in this.petsSorted)
        {
            petSlots.Add(this.InitPetSlot(pet, tempCount, activePetState)); 
            tempCount++;
        }

        // Resting pets come before all others, and within each group higher levels come first;
        // e.g. Rest 5, Guard 9, Rest 3 sorts to Rest 5, Rest 3, Guard 9.
        petSlots.Sort((PetStateItem petItem1, PetStateItem petItem2) =>
        {
            if (petItem1.Pet == null)
            {
                return -1;
            }

            if (petItem2.Pet == null)
            {
                return -1;
            }

            if (petItem1.Pet.State == PetState.Rest)
            {
                if (petItem2.Pet.State == PetState.Rest)
                {
                    return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
                }
                return -1;
            }
            else
            {
                if (petItem2.Pet.State == PetState.Rest)
                {
                    return 1;
                }
                return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
            }            
        });

        foreach (PetStateItem item in petSlots)
        {
            // Moving each item to the end in sorted order reorders the grid; preselected items
            // were created first and stay ahead of them.
            item.transform.SetAsLastSibling();
        }

        for (int i = 0; i < petSlots.Count; i++)
        {
            // Low-HP pets keep their sorted order among themselves but go after all others, and
            // are disabled.
            if (petSlots[i].Pet.Stats.LowHP)
            {
                petSlots[i].transform.SetAsLastSibling();
                petSlots[i].Disable();
            }
        }
    }
    protected void RefreshPetSlots()
    {
        foreach (PetStateItem item in this.petItems)
        {
            item.Refresh();
        }
    }

    private PetStateItem InitPetSlot(Pet thePet, int slotID, PetState activePetState)
    {  
        GameObject prefabPetSlot = ResourcesManager.GetUIPrefab("PetStateItem");
        GameObject go = Instantiate(prefabPetSlot);        
        // Passing false keeps the prefab's local layout values, so the grid positions it.
        go.transform.SetParent(this._gridTr, false);
        PetStateItem petSlot = go.GetComponent<PetStateItem>();
        petSlot.Init(thePet, false, slotID, activePetState);
        this.petItems.Add(petSlot);
        // Each slot reports clicks to SelectPet; the items are destroyed on the next InitView.
        petSlot.Click += SelectPet;
        return petSlot;
    }
    private int FindIndex(Pet pet)
    {
        for (int i = 0; i < this.petItems.Count; i++)
        {
            if (pet.ID == this.petItems[i].Pet.ID)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns which selection entry holds the given petItems position, or -1 when that pet is not
    /// selected.
    /// </summary>
    private int FindIndex(int index)
    {
        for (int i = 0; i < this.indexes.Length; i++)
        {
            if (this.indexes[i] == index)
            {
                return i;
            }
        }
        return -1;
    }
    private int FindFreeIndex()
    {
        for (int i = 0; i < this.indexes.Length; i++)
        {
            if (this.indexes[i] == -1)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Returns the earliest entry that holds a pet; switch mode uses it to decide which selection
    /// to drop.
    /// </summary>
    private int FindFullIndex()
    {
        for (int i = 0; i < this.indexes.Length; i++)
        {
            if (this.indexes[i] >= 0)
            {
                return i;
            }
        }
        return -1;
    }

    private void confirmSelectAbilitiesCallback()
    {
              
    }

    /// <summary>
    /// Only pets that are resting, or are in the active state and guard this building (or any
    /// building when buildingID is negative), can be toggled. A pet with no abilities gets a popup
    /// offering its details panel instead. Example: selectionCount 1 in switch mode with A
    /// selected: clicking B drops A and selects B; clicking A again deselects it.
    /// </summary>
    public void SelectPet(PetStateItem item)
    {
        if (petItems.Contains(item))
        {
            if (item.Pet.AssignedAbilities.Count == 0)
            {
                MainController.Instance.ShowConfirmPopup("No Abilities", "The selected pet has no abilities.",
                    ()=>
                    {
                        ScreenController.Instance.Show<PetDetailsPanel>(true).Init(item.Pet.ID);
                    }, "Select", ()=>{}, "Close");
                return;
            }
            int petIndex = petItems.IndexOf(item);
            int index = FindIndex(petIndex);
            int freeIndex = FindFreeIndex();
            // The caller's action runs for every click that passes this check, even if the
            // selection did not change.
            if (item.Pet.State == PetState.Rest || (item.Pet.State == this.activePetState && (item.Pet.GuardBuidlingId == this.buildingID || this.buildingID < 0)))
            {
                if (index != -1)
                {
                    petItems[petIndex].Selected = !petItems[petIndex].Selected;
                    if (petItems[petIndex].Selected)
                    {
                        petItems[petIndex].SetActive(true);
                        indexes[index] = petIndex;
                    }
                    else
                    {
                        petItems[petIndex].SetActive(false);
                        indexes[index] = -1;
                    }

                }
                else
                {
                    if (freeIndex == -1 && this.isSwitchMode)
                    {
                        int fullIndex = this.FindFullIndex();
                        if (fullIndex != -1)
                        {
                            this.petItems[this.indexes[fullIndex]].Selected = false;
                            this.petItems[this.indexes[fullIndex]].SetActive(false);
                            this.indexes[fullIndex] = -1;
                        }                        
                    }
                    // In switch mode the pick always happens, because a slot was freed above if
                    // needed; otherwise it happens only when a free slot already existed.
                    if ((this.petItems[petIndex] != null && this.isSwitchMode) || (!this.isSwitchMode && freeIndex != -1))
                    {
                        petItems[petIndex].Selected = true;
                        petItems[petIndex].SetActive(true);
                        // Looked up again because the swap above may have freed an entry.
                        freeIndex = FindFreeIndex();
                        indexes[freeIndex] = petIndex;
                    }                    
                }

                // fire action
                if (this.petSelectAction != null)
                {
                    this.petSelectAction.Invoke(item);
                }
            }
        }
    }
}
