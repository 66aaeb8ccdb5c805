using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's battle packs: tapping one equips it (tapping the equipped one takes it off). The
/// custom close action, if set, runs once when the popup closes.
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

	private void Refresh()
	{
		for (int i = grid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.transform.GetChild(i).gameObject);
		foreach (BattlePack pack in Account.Instance.BattlePacks.Values)
		{
			BattlePack item = pack;
			ImageItem image = Instantiate(ResourcesManager.GetUIPrefab("Image")).GetComponent<ImageItem>();
			image.transform.SetParent(grid.transform, false);
			image.InitAll(pack.Image, pack.Name);
			image.ImageColor = pack.bid == Account.Instance.Info.equippedBattlepack ? Color.white : Color.gray;
			image.Clicked += () => Equip(item);
		}
	}

	private void Equip(BattlePack pack)
	{
		if (pack.bid == Account.Instance.Info.equippedBattlepack)
			BusinessManagement.RemoveBattlepack(Refresh, MainController.Instance.RequestErrorHappened);
		else
			BusinessManagement.SetBattlepack(pack.bid, Refresh, MainController.Instance.RequestErrorHappened);
	}
}
