/*
 * Shows one pet's full card with its cost on the buy button. On buy it either sends the player to
 * the cash shop, warns that the stables are full, or asks the server for the pet and closes on
 * success. Init must run before OnBuyPressed, because the purchase reads the pet back from
 * petItemFull.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class PetDetailsPopup : BasePanel
{
	#region Inspector Variables
	[SerializeField]
	protected PetItem petItemFull;
	[SerializeField]
	protected Button buyButton;
	[SerializeField]
	protected Button cancelButton;
	[SerializeField]
	protected Text Caption;
	[SerializeField]
	protected TextMeshProUGUI buyButtonLabel;
	#endregion

	#region Public interface
	public void Init(Pet pet) {
		petItemFull.Init(pet);
		buyButtonLabel.text = pet.Cost.ToString();
	}

	public void OnBuyPressed() {
		if (petItemFull.Pet.Cost > Account.Instance.Cash) {
			// The callback re-runs OnBuyPressed, so after a top-up the cash and capacity checks
			// repeat with the new balance.
			MainController.Instance.ShowPopupToOpenCashShop(petItemFull.Pet.Cost, new Callbacks.EmptyCallback(OnBuyPressed));
		} else {
			// Stable capacity comes from the level of BaseBuildings[5] and the extra pet slots.
			if (Account.Instance.Pets.Count >= SettingsProvider.Instance.StablesSettings[City.Instance.BaseBuildings[5].Level].Key + Account.Instance.Info.extraPetSlots) {
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_CONFIRM_TITLE),
					LocalizationProvider.GetString(StringKey.PET_SHOP_BUY_UPGRADE_STABLES_DESCRIPTION));
			} else {
				PetsManagement.BuyPet(petItemFull.Pet.SettingsID, new Callbacks.EmptyCallback(() => {
					Close();
				}), new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
			}
		}
	}
	#endregion

	public override void OnSettingsUpdated()
	{
		// The popup closes first, so the new prices are never bought from this stale card.
		Close();
		MainController.Instance.ShowConfirmPopup("Prices been updated", "new prices / deals for pets");
	}
}
