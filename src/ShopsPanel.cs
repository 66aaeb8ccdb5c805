/*
 * Menu buttons that each open one shop panel through the screen controller. Only the cash shop
 * needs an init call, which opens it on its gold packs.
 */
using UnityEngine;

/// <summary>
/// The shops menu: cash packs, shields, pets and battle packs.
/// </summary>
public class ShopsPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.ITEM_SHOPS_PANEL_TITLE);
	}

	public void OnCashShop()
	{
		ScreenController.Instance.Show<CashShopPanel>(true).Init(PackType.GOLD);
	}

	public void OnShieldShop()
	{
		ScreenController.Instance.Show<ShieldShopPanel>(true);
	}

	public void OnPetShop()
	{
		ScreenController.Instance.Show<PetShopPanel>(true);
	}

	public void OnBattlePacks()
	{
		ScreenController.Instance.Show<PetBattlePackPopup>(true);
	}
}
