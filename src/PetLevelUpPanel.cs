/*
 * Lets the player level up one pet by paying a price and sacrificing a set number of other pets,
 * picked into card slots. Init stores the pet's ID, builds one empty card per required sacrifice
 * in FillGrid, and fills the labels in Refresh. Each card opens a selection modal, and a confirmed
 * pick goes into listToSacrify. The level-up button is enabled only while the number of picks
 * equals the required amount. OnLevelUpClicked hands that list to the pet and reopens its details
 * after success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PetLevelUpPanel : BasePanel
{ 
	private const int MAX_PETS_NEEDED_TO_SACRIFY = 4;

	/// <summary>
	/// Only the ID is kept; petToUpdate looks the pet up in the account on every read, so the panel
	/// always uses the account's current object.
	/// </summary>
	private string petId;

	#region Inspector variables
	[SerializeField]
	protected Image PetImage;
	[SerializeField]
	protected Image PetBackground;
	[SerializeField]
	protected TextMeshProUGUI caption;
	[SerializeField]
	protected TextMeshProUGUI petName;
	[SerializeField]
	protected TextMeshProUGUI description;
	[SerializeField]
	protected TextMeshProUGUI explanation;
	[SerializeField]
	protected TextMeshProUGUI levelUpButtonLabel;
	[SerializeField]
	protected TextMeshProUGUI level;
	[SerializeField]
	public Button button;
	[SerializeField]
	protected GridLayoutGroup grid;
	#endregion

	#region Public interface
	public void Init(Pet pet) {		
		if (pet == null) {
			return;
		}
		// petId must be set before FillGrid and Refresh, since both read the pet through
		// petToUpdate; Refresh also needs petAmount and petlevel, which FillGrid sets.
		petId = pet.ID;
		FillGrid (petToUpdate);
		Refresh ();
		AddEffect (pet);
			
	}


	[SerializeField]
	private Vector3 effectOffset = new Vector3(-60, -20, 0);

	/// <summary>
	/// Moves the pet's rarity effect under the big image, resets its scale, places it at
	/// effectOffset and starts its particles.
	/// </summary>
	private void AddEffect(Pet pet)
	{
		GameObject effect = pet.RarityCardEffect;
		if (effect) {
			effect.transform.SetParent(PetImage.transform);
			effect.transform.localScale = new Vector3 (1, 1, 1);
			effect.transform.localPosition = effectOffset;
			effect.GetComponent<ParticleSystem> ().Play ();
		}
	}

	public void OnLevelUpClicked() {
		// On success every panel is closed and the details panel is reopened for the same pet ID.
		petToUpdate.LevelUp(listToSacrify, new Callbacks.EmptyCallback(() => {
			CloseAll();
			var panel = ScreenController.Instance.Show<PetDetailsPanel>();
			panel.Init(petToUpdate.ID);
		}));
	}
	#endregion
	#region Private variables
	private Transform _gridTr;

	/// <summary>
	/// Set by FillGrid from the next level's requirement: candidates below petlevel are not
	/// offered, and petAmount is how many pets must be picked.
	/// </summary>
	private int petlevel;
	private int petAmount;

	private Pet petToUpdate {
		get {
			return Account.Instance.Pets[petId];
		}
	}
	#endregion

	#region Overridden methods
	protected override void Awake() {
		base.Awake();

		// FillGrid clears and fills this cached transform, so Init only works once Awake has run.
		_gridTr = grid.transform;
	}
	#endregion

	#region Other Private methods
	public void FillGrid(Pet petToUpdate)
	{
		// The requirement is for Level + 1, the level being bought; a level 3 pet reads level 4's
		// entry, whose Key and Value become petlevel and petAmount.
		var value = SettingsProvider.Instance.PetLevelRequirement[petToUpdate.SettingsID].PetsNeededToSacrifice(petToUpdate.Level + 1);
		petlevel = value.Key;
		petAmount = value.Value;
		// The panel is reused: its last opening's cards and picks go.
		foreach (Transform child in _gridTr)
			Destroy(child.gameObject);
		listToSacrify.Clear();

		// One card per required pet; with petAmount 0 no cards are made and the button is enabled
		// at once, since the cleared list also has 0 entries.
		for (var j = 0; j < petAmount; j++)
		{
			GameObject prefab = ResourcesManager.GetUIPrefab("PetLevelUpCard");
			GameObject item = (GameObject) GameObject.Instantiate(prefab);
			var reward = item.GetComponent<PetLevelUpCard>();

			item.transform.SetParent(_gridTr, false);
			// Each card gets its slot index and the modal opener, so clicking a slot opens the
			// selection panel for it.
			reward.Init(ShowPetSelectModal, j);
		}
		button.interactable = petAmount == listToSacrify.Count;

	}

	/// <summary>
	/// IDs of pets confirmed for sacrifice, at most one per filled slot; SelectionPetClosed keeps
	/// it in step with the slot cards.
	/// </summary>
	private List<string> listToSacrify = new List<string>();

	/// <summary>
	/// The slot being edited, shared by the modal, its item clicks and the confirm popup.
	/// </summary>
	private PetStateItem selectedItem;

	private void ShowPetSelectModal(PetStateItem selectedPetItem)
	{	
		selectedItem = selectedPetItem;
		var selectionPanel = ScreenController.Instance.Show<PetSelectionPanel> ();
		List<PetItemStables> petItems = new List<PetItemStables> ();
		selectionPanel.Init (LocalizationProvider.GetString (StringKey.PET_SELECTION_PANEL_TITLE),
			new SelectionItemPanel.InitDataDelegate ((grid, Close) => {
				// Candidates are pets at or above petlevel, other than the pet being levelled.
				// Pets already picked for other slots are left out, while this slot's own pick
				// stays listed so tapping it can empty the slot.
				foreach (var pet in Account.Instance.Pets.Values) {
					if (pet.Level < petlevel) {
						continue;
					}
					if (pet.ID == petId) {
						continue;
					}
					if (listToSacrify != null && listToSacrify.Contains (pet.ID) && selectedItem != null) {
						if (selectedItem.Pet == null) {
							continue;
						}
						if (selectedItem.Pet.ID != pet.ID) {
							continue;
						}
					}

					GameObject prefab = ResourcesManager.GetUIPrefab("PetItemStables");
					GameObject item = (GameObject)GameObject.Instantiate(prefab);
					item.transform.SetParent(grid.transform, false);
					PetItemStables petItem= item.GetComponent<PetItemStables>();
					item.name = pet.PetClass.ToString();
					if (pet.GetStateAvailableToSelect){						
						// The third argument marks the pet already in this slot; only selectable
						// pets get click handlers.
						petItem.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.LowHealth : PetItemStablesEnum.Normal, selectedItem.Pet != null && selectedItem.Pet.ID == pet.ID);
						petItem.ClickEmpty += Close;
						petItem.Click += SelectionPetClosed;
					} else {
						petItem.Init (pet, PetItemStablesEnum.NonAvaibleToSelect);
					}
					petItems.Add (petItem);
				}
				// Normal-state pets come first, and each group runs from high to low level; Normal
				// pets of level 2 and 5 with a non-Normal level 9 give 5, 2, 9.
				petItems.Sort((petItem1, petItem2) => {
					if (petItem1.Pet == null) {
						return -1;
					}
					if (petItem2.Pet == null) {
						return -1;
					}
					
					return petItem1.Pet.State == State.Normal ?
						(petItem2.Pet.State == State.Normal ?
							petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1)
						: (petItem2.Pet.State == State.Normal ? 1 :
							petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));
				});
				foreach (var petItem in petItems) {
					// Moving each item to the end in sorted order makes the grid's child order
					// match the list.
					petItem.transform.SetAsLastSibling ();
				}
			}),
			new SelectionItemPanel.InitFilterDelegate ((filterGrid, petsGrid) => {
				GameObject prefab = ResourcesManager.GetUIPrefab("Image");
				GameObject item = (GameObject)GameObject.Instantiate(prefab);
				item.transform.SetParent(filterGrid.transform, false);
				ImageItem imageItem = item.GetComponent<ImageItem>();
				List<ImageItem> filters = new List<ImageItem>();
				imageItem.InitAll (string.Empty, "Any");
				imageItem.Click += (selected) => {
					foreach (var filter in filters) {
						filter.Interactable = true;
					}
					selected.Interactable = false;
					EnviromentSoundProvider.Instance.OnFilterClick();
					if (petsGrid.transform.childCount > 0) {
						foreach (var petItem in petItems) {
							petItem.gameObject.SetActive (true);
						}
						selectionPanel.scroll.Refresh ();
					}
					selectionPanel.noSuchTypePetsText.gameObject.SetActive (petsGrid.transform.childCount == 0);
				};
				filters.Add (imageItem);
				// Clicking Any at once makes the modal open with every candidate shown and that
				// filter selected.
				imageItem.OnClick ();
				foreach (var petClass in SettingsProvider.Instance.PetClasses.Values) {
					prefab = ResourcesManager.GetUIPrefab("Image");
					item = (GameObject)GameObject.Instantiate(prefab);
					item.transform.SetParent(filterGrid.transform, false);
					imageItem = item.GetComponent<ImageItem>();
					imageItem.InitAll (string.Empty, petClass.ClassName, petClass.ClassIcon);
					imageItem.Click += (selected) => {
						foreach (var filter in filters) {
							filter.Interactable = true;
						}
						selected.Interactable = false;
						EnviromentSoundProvider.Instance.OnFilterClick();
						if (petsGrid.transform.childCount > 0) {
							foreach (var petItem in petItems) {
								// A class filter keeps only items whose pet class name equals the
								// filter's text, then shows the empty text when none stay active.
								petItem.gameObject.SetActive (petItem.Pet.PetClass.ClassName.ToString () == selected.Text);
							}
							selectionPanel.scroll.Refresh ();
							bool anyPetExists = false;
							foreach (var petItem in petItems) {
								if (petItem.gameObject.activeInHierarchy) {
									anyPetExists = true;
									break;
								}
							}

							selectionPanel.noSuchTypePetsText.gameObject.SetActive (!anyPetExists);
						}
					};
					filters.Add (imageItem);
				}
		}));
	
	}

	private void SelectionPetClosed(PetItemStables petItem)
	{
		// The slot's old pet is released once the new pick is confirmed; picking the same pet again
		// just empties the slot.
		if (selectedItem.Pet != null)
		{
			// Picking a different pet asks for confirmation; yes swaps the slot's ID in
			// listToSacrify, and no reopens the modal for the same slot.
			if (selectedItem.Pet.ID == petItem.Pet.ID)
			{
				listToSacrify.Remove(selectedItem.Pet.ID);
				selectedItem.Clear();
				button.interactable = petAmount == listToSacrify.Count;
				return;
			}
		}
		MainController.Instance.ShowConfirmPopup ( LocalizationProvider.GetString(StringKey.POPUP_SACRIFICE_TITLE),
			System.String.Format(LocalizationProvider.GetString(StringKey.POPUP_SACRIFICE_DESCRIPTION), petItem.Pet.Name, petItem.Pet.Level.ToString ()),
			()=>{
				if (selectedItem.Pet != null) {
					listToSacrify.Remove(selectedItem.Pet.ID);
				}
				// The card shows the pick with PetState.NoHealth; the button turns on only when
				// picks equal petAmount, so 2 of 3 keeps it off.
				selectedItem.Init (petItem.Pet, false, 0, PetState.NoHealth);
				listToSacrify.Add(petItem.Pet.ID);
				button.interactable = petAmount == listToSacrify.Count;
			}, LocalizationProvider.GetString(StringKey.POPUP_YES),
			()=>{ShowPetSelectModal(selectedItem);}, LocalizationProvider.GetString(StringKey.POPUP_NO));
	}

	public void Refresh() {
		petName.text = petToUpdate.Name;
		PetImage.overrideSprite = petToUpdate.ImageBig;
		PetBackground.overrideSprite = petToUpdate.BackgroundBig;
		// The price is for the next level and turns red above the player's cash; when no price
		// comes back, the label keeps its old text.
		var price = SettingsProvider.Instance.PetLevelRequirement[petToUpdate.SettingsID].LevelUpPrice(petToUpdate.Level+1);
		if (price != null) {
			levelUpButtonLabel.text = price.ToString ();
			levelUpButtonLabel.color = price > Account.Instance.Cash ? Color.red : Color.white;
		}

		level.text = (petToUpdate.Level + 1).ToString ();

		// With nothing to sacrifice the cost-only text is used; otherwise it takes the count and
		// the minimum level, such as 2 pets of level 4.
		description.text =  petAmount == 0 ? LocalizationProvider.GetString (StringKey.LEVELUP_PANEL_COST_DESCRIPTION) :
			System.String.Format (LocalizationProvider.GetString (StringKey.LEVELUP_PANEL_DESCRIPTION), petAmount, petlevel);
		explanation.text = System.String.Format(LocalizationProvider.GetString(StringKey.LEVELUP_PANEL_EXPLANATION), petToUpdate.Level + 1);

	}

	public override void OnLocalizationUpdated()
	{
		caption.text = LocalizationProvider.GetString(StringKey.LEVELUP_PANEL_CAPTION);
	}
	#endregion

}
