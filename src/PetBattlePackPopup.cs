using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's battle packs: tapping one equips it (tapping the equipped one takes it off); the
/// buy cell opens the shop. While subscribing to the arena, tapping a pack stakes it instead and
/// Subscribe starts the search. The custom close action, if set, runs once when the popup closes.
/// </summary>
public class PetBattlePackPopup : BasePanel
{
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	private Action customCloseAction;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.SELECT_BATTLEPACK_PANEL_TITLE);
	}

	public void AddCustomCloseAction(Action closeAction)
	{
		customCloseAction = closeAction;
	}

	public override void Show()
	{
		base.Show();
		Refresh();
	}

	public override void Close()
	{
		Action action = customCloseAction;
		customCloseAction = null;
		base.Close();
		if (action != null)
			action();
	}

	/// <summary>
	/// One cell per kind of pack the player owns (with how many), then the buy cell that opens the
	/// shop.
	/// </summary>
	private void Refresh()
	{
		Clear();
		List<int> shown = new List<int>();
		foreach (BattlePack pack in Account.Instance.BattlePacks.Values)
		{
			if (shown.Contains(pack.bid))
				continue;
			shown.Add(pack.bid);
			BattlePackItem owned = AddItem(pack, true);
			if (Account.Instance.IsSubscribeActive)
			{
				owned.SetLightState(Account.Instance.SubscribedBattlepacks.Contains(pack.bid));
				owned.ClickAction = item => Stake(item);
			}
			else
				owned.ClickAction = item => Equip(item.BattlePack);
		}
		AddItem(null, true).ClickAction = item => BusinessManagement.ShopBattlepacks(ShowShop, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// The packs for sale; tapping one buys it, and the player's packs show again.
	/// </summary>
	private void ShowShop(Dictionary<string, BattlePack> packs)
	{
		Clear();
		foreach (BattlePack pack in packs.Values)
			AddItem(pack, false).ClickAction = item => Buy(item.BattlePack);
	}

	private void Clear()
	{
		for (int i = grid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.transform.GetChild(i).gameObject);
	}

	private BattlePackItem AddItem(BattlePack pack, bool highlight)
	{
		BattlePackItem item = Instantiate(ResourcesManager.GetUIPrefab("BattlePackItem")).GetComponent<BattlePackItem>();
		item.transform.SetParent(grid.transform, false);
		item.Init(pack, highlight);
		return item;
	}

	private void Buy(BattlePack pack)
	{
		if (pack.cost > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(pack.cost);
			return;
		}
		BusinessManagement.BuyBattlepack(pack.bid.ToString(), Refresh, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// Subscribing: a tapped pack is staked in the subscribed search, or no longer.
	/// </summary>
	private void Stake(BattlePackItem item)
	{
		List<int> staked = Account.Instance.SubscribedBattlepacks;
		if (!staked.Remove(item.BattlePack.bid))
			staked.Add(item.BattlePack.bid);
		item.SetLightState(staked.Contains(item.BattlePack.bid));
	}

	/// <summary>
	/// Starts the subscribed search with the subscribed pets and the staked packs.
	/// </summary>
	public void Subscribe()
	{
		if (!Account.Instance.IsSubscribeActive || Account.Instance.SubscribedBattlepacks.Count == 0)
			return;
		ScreenController.Instance.CloseAll();
		ArenaMatchController.CreateMatch(Account.Instance.SubscribedPets, Account.Instance.SubscribedBattlepacks, false, null);
	}

	private void Equip(BattlePack pack)
	{
		if (pack.bid == Account.Instance.Info.equippedBattlepack)
			BusinessManagement.RemoveBattlepack(Refresh, MainController.Instance.RequestErrorHappened);
		else
			BusinessManagement.SetBattlepack(pack.bid, Refresh, MainController.Instance.RequestErrorHappened);
	}
}
