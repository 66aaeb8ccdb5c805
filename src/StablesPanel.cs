using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's pets in the stables: a card per pet, an empty card per free slot (opens the pet
/// shop), a card for the slots the next stables level adds, and a card to buy one more slot.
/// </summary>
public class StablesPanel : BasePanel
{
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	/// <summary>
	/// Diamonds for the next extra slot: the settings' base plus growth per slot already bought.
	/// </summary>
	public static Cash GetPriceForNextExtraSlot(int extraSlotsOwned)
	{
		SlotPrice extraSlotPrice = SettingsProvider.Instance.ExtraPetSlotPrice;
		return new Cash(0, extraSlotPrice.baseCoef + extraSlotPrice.growthCoef * extraSlotsOwned);
	}

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.HUD_ + "STABLES");
	}

	public override void Show()
	{
		base.Show();
		Refresh();
	}

	private void Refresh()
	{
		for (int i = grid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.transform.GetChild(i).gameObject);

		int level = City.Instance.BaseBuildings.ContainsKey(5) ? City.Instance.BaseBuildings[5].Level : 0;
		int slots = (SettingsProvider.Instance.StablesSettings.ContainsKey(level) ? SettingsProvider.Instance.StablesSettings[level].Key : 0) + Account.Instance.Info.extraPetSlots;
		foreach (Pet pet in Account.Instance.Pets.Values)
		{
			NewCard().Init(pet, PetItemStablesEnum.Normal);
		}
		for (int i = Account.Instance.Pets.Count; i < slots; i++)
		{
			PetItemStables card = NewCard();
			card.InitEmpty();
			card.ClickEmpty += () => ScreenController.Instance.Show<PetShopPanel>(true);
		}
		if (SettingsProvider.Instance.StablesSettings.ContainsKey(level + 1))
			NewCard().InitAvailbeOnNextLevel(level + 1);
		PetItemStables buyCard = NewCard();
		buyCard.InitBuyExtraPetSlot();
		buyCard.ClickEmpty += BuyExtraSlot;
	}

	private PetItemStables NewCard()
	{
		PetItemStables card = Instantiate(ResourcesManager.GetUIPrefab("PetItemStables")).GetComponent<PetItemStables>();
		card.transform.SetParent(grid.transform, false);
		card.Click += OpenPet;
		return card;
	}

	private void OpenPet(PetItemStables card)
	{
		if (card.State == PetItemStablesEnum.Normal)
			ScreenController.Instance.Show<PetDetailsPanel>(true).Init(card.Pet.ID).AddCloseActions(Refresh);
	}

	private void BuyExtraSlot()
	{
		Cash price = GetPriceForNextExtraSlot(Account.Instance.Info.extraPetSlots);
		if (price > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(price, Refresh);
			return;
		}
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.BUY_EXTRA_PETS_POPUP_TITLE),
			string.Format(LocalizationProvider.GetString(StringKey.BUY_EXTRA_PETS_POPUP_DESCRIPTION), price.ToString()),
			() => UserManagement.BuyExtraPetSlots(Refresh, MainController.Instance.RequestErrorHappened),
			LocalizationProvider.GetString(StringKey.POPUP_YES), () => { }, LocalizationProvider.GetString(StringKey.POPUP_NO));
	}
}
