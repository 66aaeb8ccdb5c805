/*
 * Lists one chapter item for each entry in SettingsProvider's Beasts, locking any chapter past the
 * account's last opened one. Show rebuilds, orders and scrolls the list, while FixedUpdate keeps
 * the fight counter, timer and buy button current. A chapter click opens BeastSelectPanel with the
 * close action from AddCustomCloseAction, and CustomClose and CloseByInputButton run the same
 * action first. When no fights are left, buying attempts goes through a confirm popup, a cash
 * check and a server request that logs one analytics event pair for each currency spent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Callbacks;

/// <summary>
/// Displays the available chapters for selection and ways to navigate between them.
/// </summary>
public class ChapterSelectPanel : BasePanel {
	/// <summary>
	/// Layout that will arrange the chapters.
	/// </summary>
	[SerializeField]
	protected GridLayoutGroup gridLayout;
	/// <summary>
	/// Title of the panel.
	/// </summary>
	[SerializeField]
	protected TextMeshProUGUI title;
	/// <summary>
	/// Text that displays the number of failed fights that the user can try in the beasts.
	/// </summary>
	[SerializeField]
	protected TextMeshProUGUI beastsLimitation;
	/// <summary>
	/// Text that displays when the next beast attempt is available.
	/// </summary>
	[SerializeField]
	protected TextMeshProUGUI nextBeastFightAvaible;
	/// <summary>
	/// Button that shows a panel with the rewards for completing all of the beasts of the chapter.
	/// </summary>
	[SerializeField]
	protected Button infoButton;
	/// <summary>
	/// Scroll view that holds the chapters.
	/// </summary>
	[SerializeField]
	protected ScrollRect scrollRect;
	/// <summary>
	/// Parent of the chapter items to snap which chapter is visible on the <see cref="ChapterSelectPanel.scrollRect"></see>.
	/// </summary>
	[SerializeField]
	protected RectTransform contentPanel;

	/// <summary>
	/// Button for purchasing additional attempts.
	/// </summary>
	[SerializeField]
	protected GameObject buyNewAttempts;

	/// <summary>
	/// Null until AddCustomCloseAction sets it; when null, closing runs nothing extra.
	/// </summary>
	private Action closeAction;

	/// <summary>
	/// Filled by Show and sorted by ascending chapter there.
	/// </summary>
	private List<ChapterItem> chapters = new List<ChapterItem>();

	/// <summary>
	/// Only hides these controls; nothing here shows them again, and FixedUpdate keeps writing
	/// their texts.
	/// </summary>
	public void TutorialMode() {
		infoButton.gameObject.SetActive(false);
		beastsLimitation.gameObject.SetActive(false);
		nextBeastFightAvaible.gameObject.SetActive(false);
	}

	/// <summary>
	/// Linear search; returns null before the first Show or when no chapter 0 exists.
	/// </summary>
	public ChapterItem FirstChapter {
		get {
			foreach (var item in chapters) {
				if (item.Chapter == 0) {
					return item;
				}
			}
			return null;
		}
	}

	public override void Show() {
		base.Show();
		// The panel is reused: its last opening's items go, so the locks follow the account now.
		foreach (var old in chapters)
			DestroyImmediate(old.gameObject);
		chapters.Clear();
		// The purchase button appears only at zero fights left or fewer.
		buyNewAttempts.SetActive(Account.Instance.Info.BeastFightsLeft < 1);
		foreach (var item in SettingsProvider.Instance.Beasts) {
			GameObject prefab = ResourcesManager.GetUIPrefab("ChapterItem");
			GameObject item_ = Instantiate(prefab);
			item_.transform.SetParent(gridLayout.transform, false);
			ChapterItem beh = item_.GetComponent<ChapterItem>();
			int chapter = item.Key;
			

			// If lastChapterOpenned is 2, chapters 0 to 2 are open and chapter 3 is locked.
			bool locked = Account.Instance.Info.lastChapterOpenned < chapter;
			item_.name = string.Format( LocalizationProvider.GetString(StringKey.BEAST_CHAPTER), chapter);
			beh.Click += ChapterClick;
			beh.Init(item.Key, locked);
			chapters.Add(beh);
		}
		// The list is sorted by chapter, then each item is moved to the end of the grid in turn,
		// so the grid's children end up in ascending order whatever order Beasts was enumerated
		// in.
		chapters.Sort((a, b) => a.Chapter.CompareTo(b.Chapter));
		foreach(var item in chapters) {
			item.transform.SetAsLastSibling();
		}

		beastsLimitation.text = $"{Account.Instance.Info.BeastFightsLeft}/{Account.Instance.Info.MaxBeastFights}";

		// Walks down from the highest chapter and snaps to the first unlocked one, which is the
		// highest unlocked chapter; if every chapter is locked, no snap happens.
		for (int i = chapters.Count - 1; i >= 0; i--) {
			if (!chapters[i].IsLocked) {
				SnapTo(chapters[i].transform as RectTransform);
				break;
			}
		}

	}

	public void AddCustomCloseAction(Action closeAction) {
		this.closeAction = closeAction;
	}

	/// <summary>
	/// Polled every physics step, so changes to the account are shown without reopening the panel.
	/// </summary>
	private void FixedUpdate() {
		beastsLimitation.text = $"{Account.Instance.Info.BeastFightsLeft}/{Account.Instance.Info.MaxBeastFights}";
		nextBeastFightAvaible.text = Account.Instance.Info.TimeToNextAvaibleBeastFight;
		buyNewAttempts.SetActive(Account.Instance.Info.BeastFightsLeft < 1);
	}

	public void ChapterClick(ChapterItem chapterItem) {
		ScreenController.Instance.Show<BeastSelectPanel>(true).Init(chapterItem.Chapter, closeAction);
	}

	/// <summary>
	/// Forcing a canvas update first makes the layout place freshly created items before their
	/// positions are read. Content placed at (0,0) with the target at (0,-600) in the scroll view's
	/// space gives an anchoredPosition of (0,600).
	/// </summary>
	public void SnapTo(RectTransform target) {
		Canvas.ForceUpdateCanvases();

		contentPanel.anchoredPosition =
			(Vector2)scrollRect.transform.InverseTransformPoint(contentPanel.position) -
			(Vector2)scrollRect.transform.InverseTransformPoint(target.position);
	}

	public override void OnLocalizationUpdated() {
		title.text = LocalizationProvider.GetString(StringKey.BEAST_PANEL_CHAPTER_HEADER);
	}

	public void OnBuyNewAttempts() {
		// Does nothing while fights remain. The price sets only its second Cash component: 5 max
		// fights times a coefficient of 10 gives 50.
		if (Account.Instance.Info.BeastFightsLeft < 1) {
			ScreenController.Instance.GetPanel<HUDPanel>().ShowBackground = false;
			var price = new Cash(0,
				Account.Instance.Info.MaxBeastFights * SettingsProvider.Instance.FightSettings.fightRestoreCoefficient, 0);
			MainController.Instance.ShowConfirmPopup(
				LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_POPUP_HEADER),
				LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_POPUP_DESCRIPTION, 
				Account.Instance.Info.JustTimeToNextAvaibleBeastFight),
				() => {
					// If the account can't cover the price, the cash shop opens with
					// OnBuyExtraBeastFightSlosts as its callback.
					if (price > Account.Instance.Cash) {
						MainController.Instance.ShowPopupToOpenCashShop(price, OnBuyExtraBeastFightSlosts);
					} else {
						// Analytics are logged only after the server call succeeds, one design and
						// one resource event for each currency above zero; failures go to
						// RequestErrorHappened.
						UserManagement.RestoreBeastFights(() => {
							if (price.Gold > 0) {
								MyGAWrapper.NewDesignEvent("GOLD_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level, price.Gold);
								MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", price.Gold,
									"restore beast fights",
									string.Empty);
							}

							if (price.Diamonds > 0) {
								MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level,
									price.Diamonds);
								MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", price.Diamonds,
									"restore beast fights",
									string.Empty);
							}

							if (price.PED > 0) {
								MyGAWrapper.NewDesignEvent("PEDS_SPEND:RESTR_BST_FGHTS:" + Account.Instance.Level, price.PED);
								MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", price.PED,
									"restore beast fights",
									string.Empty);
							}
						}, MainController.Instance.RequestErrorHappened);
					}
				}, price.ToString(),
				() => { }, LocalizationProvider.GetString(StringKey.CLOSE),
				false);
		}
	}

	public void OnBuyExtraBeastFightSlosts() {
		// With a daily maximum of 3 and 3 slots already bought, only the information popup is
		// shown and the purchase stops.
		if (Account.Instance.Info.extraBeastSlots >= SettingsProvider.Instance.FightSettings.maxBeastsFightsPerDay) {
			MainController.Instance.ShowConfirmPopup(
				LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_MAXIMUN_EXTRA_SLOTS_BOUGHT_TITLE),
				LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_MAXIMUN_EXTRA_SLOTS_BOUGHT_DESCRIPTION),
				false);
			return;
		}
		// The price depends on how many extra slots were already bought.
		var price = VeterinarianSettings.GetPriceForNextExtraSlot(Account.Instance.Info.extraBeastSlots);
		MainController.Instance.ShowConfirmPopup(
			LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_EXTRA_SLOTS_BOUGHT_TITLE),
			LocalizationProvider.GetString(StringKey.BEAST_LIMITATION_EXTRA_SLOTS_BOUGHT_DESCRIPTION),
			() => {
				if (price > Account.Instance.Cash) {
					MainController.Instance.ShowPopupToOpenCashShop(price, OnBuyExtraBeastFightSlosts);
				} else {
					UserManagement.BuyExtraBeastsSlots(() => {
						if (price.Gold > 0) {
							MyGAWrapper.NewDesignEvent("GOLD_SPEND:BUY_EXT_BEAST:" + Account.Instance.Level, price.Gold);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", price.Gold,
								"buy exta beast fight",
								string.Empty);
						}

						if (price.Diamonds > 0) {
							MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:BUY_EXT_BEAST:" + Account.Instance.Level,
								price.Diamonds);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", price.Diamonds,
								"buy exta beast fight",
								string.Empty);
						}

						if (price.PED > 0) {
							MyGAWrapper.NewDesignEvent("PEDS_SPEND:BUY_EXT_BEAST:" + Account.Instance.Level, price.PED);
							MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", price.PED,
								"buy exta beast fight",
								string.Empty);
						}
						// Updates the counter right away instead of waiting for the next
						// FixedUpdate.
						beastsLimitation.text = $"{Account.Instance.Info.BeastFightsLeft}/{Account.Instance.Info.MaxBeastFights}";
					}, MainController.Instance.RequestErrorHappened);
				}
			}, price.ToString(), (Action)null, string.Empty, false);
	}

	/// <summary>
	/// The close action runs before closing; back closes only this panel, otherwise CloseAll is
	/// used.
	/// </summary>
	public void CustomClose(bool back) {
		if (closeAction != null) {
			closeAction();
		}
		if (back) {
			Close();
		} else {
			CloseAll();
		}
	}

	public override void CloseByInputButton() {
		if (closeAction != null) {
			closeAction();
		}
		base.CloseByInputButton();
	}
}
