/*
 * Init empties the grid and fills it with one clickable image per pack of the chosen kind, and
 * each click leads to Buy for that pack. The tab handlers call Init again with their kind. Buy
 * sends money packs straight to the store purchaser. Other packs are priced at the moment of the
 * click, checked against the account's cash, and bought on the server only after the player
 * confirms.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shop of gold, diamond and money packs, one tab per kind. Gold and diamond packs are paid
/// in game currency on the server; money packs go through the store.
/// </summary>
public class CashShopPanel : BasePanel
{
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.CASH_SHOP_PANEL_TITLE);
	}

	public void Init(PackType type)
	{
		// Going from the last child down keeps the indices valid while DestroyImmediate removes
		// each child at once.
		for (int i = grid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.transform.GetChild(i).gameObject);
		foreach (CashPack pack in Packs(type).Values)
		{
			CashPack item = pack;
			ImageItem image = Instantiate(ResourcesManager.GetUIPrefab("Image")).GetComponent<ImageItem>();
			image.transform.SetParent(grid.transform, false);
			// Money packs show their store cost string, and the other packs show the in-game price
			// computed now.
			image.InitAll(pack.Image, pack.Name + "\n" + (pack.type == PackType.MONEY ? pack.Cost : Price(pack).ToString()));
			image.Clicked += () => Buy(item);
		}
	}

	/// <summary>
	/// A gold pack's gold is its share (rewardValue, in percent) of what the vault holds, priced in diamonds.
	/// </summary>
	private static Cash Price(CashPack pack)
	{
		// The price follows the current vault size: maxGold 10000 with rewardValue 25 asks for
		// 2500 gold's worth. The multiplication comes before the division by 100.
		if (pack.type == PackType.GOLD)
			return Cash.PriceForVaultGold(Account.Instance.Info.maxGold * pack.rewardValue / 100);
		return pack.price;
	}

	private static void OnPurchaseFailed(string error)
	{
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PAYMENT_FAILED_HEADER),
			LocalizationProvider.GetString(StringKey.PAYMENT_FAILED_DESCRIPTION));
	}

	public void OnGoldTab()
	{
		Init(PackType.GOLD);
	}

	public void OnDiamondsTab()
	{
		Init(PackType.DIAMONDS);
	}

	public void OnMoneyTab()
	{
		Init(PackType.MONEY);
	}

	private static Dictionary<int, CashPack> Packs(PackType type)
	{
		switch (type)
		{
			case PackType.GOLD:
				return SettingsProvider.Instance.GoldPacksSettings;
			case PackType.DIAMONDS:
				return SettingsProvider.Instance.DiamondPacksSettings;
			// MONEY and any other kind fall through to the money packs.
			default:
				return SettingsProvider.Instance.MoneyPacksSettings;
		}
	}

	private void Buy(CashPack pack)
	{
		if (pack.type == PackType.MONEY)
		{
			// Removing the handler before adding it keeps it subscribed only once, however many
			// money packs are bought.
			MainController.Instance.Purchaser.ErrorHappened -= OnPurchaseFailed;
			MainController.Instance.Purchaser.ErrorHappened += OnPurchaseFailed;
			MainController.Instance.Purchaser.ProcessBuyPack(pack.MarketId, Account.Instance.ID);
			return;
		}
		Cash price = Price(pack);
		// If the player can't afford the pack, a popup offers the cash shop for that price
		// instead.
		if (price > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(price);
			return;
		}
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.CASH_SHOP_POPUP_CONFIRM_BUY_TITLE),
			string.Format(LocalizationProvider.GetString(StringKey.CASH_SHOP_POPUP_CONFIRM_BUY_DESCRIPTION), pack.Name, price.ToString()),
			() =>
			{
				// The confirm action has no success callback, and pressing No does nothing.
				if (pack.type == PackType.GOLD)
					BusinessManagement.BuyGoldPack(pack.id, null, MainController.Instance.RequestErrorHappened);
				else
					BusinessManagement.BuyDiamondsPack(pack.id, null, MainController.Instance.RequestErrorHappened);
			},
			LocalizationProvider.GetString(StringKey.POPUP_YES), () => { }, LocalizationProvider.GetString(StringKey.POPUP_NO));
	}
}
