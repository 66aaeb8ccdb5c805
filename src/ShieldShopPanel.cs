/*
 * Lists every shield pack from the settings as a clickable image and buys one after a cash check
 * and a confirmation. A successful purchase closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shields on sale: each keeps raiders away for its duration.
/// </summary>
public class ShieldShopPanel : BasePanel
{
	[SerializeField]
	private GridLayoutGroup grid;

	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.SHIELDS_SHOP_PANEL_TITLE);
	}

	public override void Show()
	{
		base.Show();
		// Children are destroyed backwards and at once, so reopening the panel does not stack old
		// images under the new ones.
		for (int i = grid.transform.childCount - 1; i >= 0; i--)
			DestroyImmediate(grid.transform.GetChild(i).gameObject);
		foreach (ShieldPack pack in SettingsProvider.Instance.ShieldPacksSettings.Values)
		{
			ShieldPack item = pack;
			ImageItem image = Instantiate(ResourcesManager.GetUIPrefab("Image")).GetComponent<ImageItem>();
			image.transform.SetParent(grid.transform, false);
			image.InitAll(pack.Image, pack.Name + "\n" + pack.price.ToString());
			image.Clicked += () => Buy(item);
		}
	}

	private void Buy(ShieldPack pack)
	{
		// With too little cash, the cash shop is offered for the price instead of a confirmation.
		// The server call runs only on yes, and its errors go to the shared handler.
		if (pack.price > Account.Instance.Cash)
		{
			MainController.Instance.ShowPopupToOpenCashShop(pack.price);
			return;
		}
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.SHIELD_SHOP_POPUP_CONFIRM_BUY_TITLE),
			string.Format(LocalizationProvider.GetString(StringKey.SHIELD_SHOP_POPUP_CONFIRM_BUY_DESCRIPTION), pack.Name, pack.price.ToString()),
			() => BusinessManagement.BuyShield(pack.id, Close, MainController.Instance.RequestErrorHappened),
			LocalizationProvider.GetString(StringKey.POPUP_YES), () => { }, LocalizationProvider.GetString(StringKey.POPUP_NO));
	}
}
