/*
 * Presents a newly won pet, fades the panel in, then starts its rarity effect, and lets the player
 * keep the pet. SavePet asks the server to add it when the stables have room. When they are full,
 * it offers a selection panel instead. There the player can release an owned pet, after which
 * SavePet runs again, or buy an extra slot, after which the pet is added. The pet is read from the
 * settings by the ID passed to Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PetReceivedPanel : BasePanel
{
	[SerializeField]
	private TextMeshProUGUI title;
	[SerializeField]
	private TextMeshProUGUI petName;
	[SerializeField]
	private TextMeshProUGUI petLevel;
	[SerializeField]
	private Image petImage;
	[SerializeField]
	private Image background;
	[SerializeField]
	private Canvas block;

	[SerializeField]
	private CanvasGroup canvasGroup;


	Transform _tr;

	/// <summary>
	/// Settings ID of the won pet, used both for display and for the add-pet request.
	/// </summary>
	private int petId;
	[SerializeField]
	private Vector3 effectOffset = new Vector3(-60, -60, 0);

	public override void Show()
	{
		base.Show();
		// Alpha starts at 0 so ShowPanelStub can fade the panel in.
		canvasGroup.alpha = 0;
		StartCoroutine(ShowPanelStub());
	}

	IEnumerator ShowPanelStub()
	{
		// Waits 0.5 s, then raises alpha by 0.1 ten times at 0.1 s steps, reaching 1 after about
		// 1.5 s; only then does the effect start.
		yield return new WaitForSeconds(0.5f);
		for (int i = 0; i < 10; ++i)
		{		        
			canvasGroup.alpha += 0.1f;
			yield return new WaitForSeconds(0.1f);
		}
		AddEffect();
	}

	public void Init(int petId)
	{
		this.petId = petId;
		// For an ID missing from the settings, the labels keep their previous values.
		if (SettingsProvider.Instance.Pets.ContainsKey(petId))
		{
			petName.text = SettingsProvider.Instance.Pets[petId].Name;
			petLevel.text = SettingsProvider.Instance.Pets[petId].Level.ToString ();
			petImage.overrideSprite = SettingsProvider.Instance.Pets[petId].ImageBig;
			background.overrideSprite = SettingsProvider.Instance.Pets[petId].BackgroundBig;
		}
	}

	private void AddEffect()
	{
		GameObject effect = SettingsProvider.Instance.Pets[petId].RarityCardEffect;
		if (effect)
		{
			// The effect is moved under the pet image, rescaled to 1 and placed at effectOffset
			// before its particles play.
			effect.transform.SetParent(petImage.transform);
			effect.transform.localScale = new Vector3(1, 1, 1);
			effect.transform.localPosition = effectOffset;
			effect.GetComponent<ParticleSystem>().Play();
		}
	}

	public void SavePet()
	{
		block.sortingOrder = 4;
		// Adding needs the pet count below the stable capacity plus extra slots; with capacity 5
		// and 1 extra slot, adding works while 5 pets are owned.
		if (Account.Instance.Pets.Count < SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Key + Account.Instance.Info.extraPetSlots)
		{
			PetsManagement.AddWonPet(petId, new Callbacks.EmptyCallback(Close), new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
		}
		else
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_REWARAD_POPUPS_FULL_STABLES_TITLE),
			LocalizationProvider.GetString(StringKey.PET_REWARAD_POPUPS_FULL_STABLES_DESCRIPTION), () =>
			{
					var panel = ScreenController.Instance.Show<PetSelectionPanel>();
					List<PetItemStables> petItems = new List<PetItemStables>();
					// The block canvas order goes from 4 to 7 once the replace panel is shown.
					block.sortingOrder = 7;
					panel.Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE),
					new SelectionItemPanel.InitDataDelegate((grid, Close) =>
					{
						foreach (var pet in Account.Instance.Pets.Values)
						{
							// Only selectable pets are offered for release.
							if (!pet.GetStateAvailableToSelect) {
								continue;
							}
							GameObject prefab = ResourcesManager.GetUIPrefab("PetItemStables");
							GameObject item = (GameObject)GameObject.Instantiate(prefab);
							item.transform.SetParent(grid.transform, false);
							PetItemStables petItem = item.GetComponent<PetItemStables>();
							item.name = pet.PetClass.ToString();
							petItem.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.LowHealth : PetItemStablesEnum.Normal);
							petItem.Click += (selectedPet) => 
							{
								// On yes the selection closes and the chosen pet is removed on the
								// server; success calls SavePet again, which re-checks the
								// capacity.
								MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_REWARAD_POPUPS_REPLACE_PET_TITLE), LocalizationProvider.GetString(StringKey.PET_REWARAD_POPUPS_REPLACE_PET_DESRIPTION), () => {
									Close();
									PetsManagement.RemovePet(selectedPet.Pet.ID, new Callbacks.EmptyCallback(SavePet), new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
								}, () =>
								{
									
								});
							};
							petItems.Add(petItem);
						}
							// An extra tile offers one more slot. It is not in petItems, so the
							// class filters never hide it, and the reordering below moves every
							// pet after it.
							GameObject prefab1 = ResourcesManager.GetUIPrefab("PetItemStables");
							GameObject item1 = (GameObject)GameObject.Instantiate(prefab1);
							PetItemStables buyBtn = item1.GetComponent<PetItemStables>();
							buyBtn.transform.SetParent(grid.transform, false);
						    buyBtn.InitBuyExtraPetSlot();
							buyBtn.ClickEmpty += () =>
								{
							    	BuyExtraPetSlot(Close, panel);
							};
						// Same order as the level-up picker: Normal-state pets first, each group
						// from high to low level.
						petItems.Sort((petItem1, petItem2) =>
						{
							if (petItem1.Pet == null)
							{
								return -1;
							}
							if (petItem2.Pet == null)
							{
								return -1;
							}

							return petItem1.Pet.State == State.Normal ?
							   (petItem2.Pet.State == State.Normal ?
								petItem2.Pet.Level.CompareTo(petItem1.Pet.Level) : -1)
							   : (petItem2.Pet.State == State.Normal ? 1 :
								petItem2.Pet.Level.CompareTo(petItem1.Pet.Level));
						});
						foreach (var petItem in petItems)
						{
							petItem.transform.SetAsLastSibling();
						}
					}),
					new SelectionItemPanel.InitFilterDelegate((filterGrid, petsGrid) =>
					{
						GameObject prefab = ResourcesManager.GetUIPrefab("Image");
						GameObject item = (GameObject)GameObject.Instantiate(prefab);
						item.transform.SetParent(filterGrid.transform, false);
						ImageItem imageItem = item.GetComponent<ImageItem>();
						List<ImageItem> filters = new List<ImageItem>();
						imageItem.InitAll(string.Empty, "Any");
						imageItem.Click += (selected) =>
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
									  petItem.gameObject.SetActive(true);
								  }
								  panel.scroll.Refresh();
							  }
							  panel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);
						  };
						filters.Add(imageItem);
						imageItem.OnClick();
						foreach (var petClass in SettingsProvider.Instance.PetClasses.Values)
						{
							prefab = ResourcesManager.GetUIPrefab("Image");
							item = (GameObject)GameObject.Instantiate(prefab);
							item.transform.SetParent(filterGrid.transform, false);
							imageItem = item.GetComponent<ImageItem>();
							imageItem.InitAll(string.Empty, petClass.ClassName, petClass.ClassIcon);
							imageItem.Click += (selected) =>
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
										  petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
									  }
									  panel.scroll.Refresh();
								  }
								  // The empty text is set here even when the grid has no children,
								  // unlike the Any filter, which checks the child count.
								  bool anyPetExists = false;
								  foreach (var petItem in petItems)
								  {
									  if (petItem.gameObject.activeInHierarchy)
									  {
										  anyPetExists = true;
										  break;
									  }
								  }

								  panel.noSuchTypePetsText.gameObject.SetActive(!anyPetExists);
							  };
							filters.Add(imageItem);
						}
					}));
			}, null);
		}
	}

	private void BuyExtraPetSlot(Action close, PetSelectionPanel panel)
	{
		// The price depends on how many extra slots are already owned; when cash is short, a
		// top-up reactivates the selection panel and retries the purchase.
		Cash price = StablesPanel.GetPriceForNextExtraSlot(Account.Instance.Info.extraPetSlots);
		if (price > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(price, new Callbacks.EmptyCallback(() => {
				panel.gameObject.SetActive(true);
				BuyExtraPetSlot(close, panel);
			}));
		}
		else{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.BUY_EXTRA_PETS_POPUP_TITLE), String.Format(LocalizationProvider.GetString(StringKey.BUY_EXTRA_PETS_POPUP_DESCRIPTION), price.ToString()),
				() =>
			{
					// Close is this panel's own Close; close is the selection panel's closer
					// passed in.
					Close();
				UserManagement.BuyExtraPetSlots(new Callbacks.EmptyCallback(() => {
					// Each currency part above zero is reported as its own spend event, tagged
					// with the player's level.
					if (price.Gold > 0)
					{
						MyGAWrapper.NewDesignEvent("GOLD_SPEND:BUY_EXT_PET_SLT:" + Account.Instance.Level, price.Gold);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", price.Gold, "buy exta pet slot", string.Empty);
					}
					if (price.Diamonds > 0)
					{
						MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:BUY_EXT_PET_SLT:" + Account.Instance.Level, price.Diamonds);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", price.Diamonds, "buy exta pet slot", string.Empty);
					}
					if (price.PED > 0)
					{
						MyGAWrapper.NewDesignEvent("PEDS_SPEND:BUY_EXT_PET_SLT:" + Account.Instance.Level, price.PED);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", price.PED, "buy exta pet slot", string.Empty);
					}

					close();
					// After the slot is bought, the won pet is added directly, without SavePet's
					// capacity check.
					PetsManagement.AddWonPet(petId, null, new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
			    }), new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
			}, () =>
			{
		
			});
		}
	}

	public void DisbandPet()
	{
		// Closes the panel without any request to add the pet.
		Close();

	}

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString (StringKey.PET_RECEIVED_TITLE);
	}


}
