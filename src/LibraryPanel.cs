/*
 * Builds and runs the ability library screen. It has a grid of library levels whose items are
 * keyed by ability meta id, and a paged detail view (deepGrid) with one card per level of the
 * selected ability. On the first Show it creates one LibraryLevel per library level, waits for the
 * end of the frame, then selects the ability under research or else the first one; later Shows
 * only refresh. Selecting an item loads every level of its meta into the pager, steps to the
 * item's level and updates the rank label and the prev/next buttons. Learn, speed-up and cancel go
 * through confirm or shop popups to the server, and each success calls Reinit.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System.Collections;
using System.Linq;
using UnityEngine.UI;

public class LibraryPanel : BasePanel {
	[SerializeField]
	protected GridLayoutGroup grid;
	[SerializeField]
	protected TextMeshProUGUI levelText;
	[SerializeField]
	protected Transform lineRenderersHolder;
	/// <summary>
	/// Maps MetaId to the first LibraryItem seen for it in InitView; GetTutorialAbility,
	/// ShowSelectedAbility and Reinit all read from it.
	/// </summary>
	protected Dictionary<int, LibraryItem> libraryItems = new Dictionary<int, LibraryItem>();
	protected Transform _gridTr;
	public LineRenderer LineRendererPrefab;

	/// <summary>
	/// Level number to ability for the selected meta, loaded in SelectAbility(LibraryItem);
	/// InitDeepGrid reads keys from 1 upward, and the prev/next buttons test for Level + 1 and
	/// Level - 1.
	/// </summary>
	private Dictionary<int, BattleAbility> seletctedLibraryMetaAllLevels = new Dictionary<int, BattleAbility>();

	[SerializeField]
	private Button prevButton;
	[SerializeField]
	private Button nextButton;
	[SerializeField]
	private DeepGrid deepGrid;
	private LibraryItem seletctedItem;
	private BattleAbility seletctedAbility;

	/// <summary>
	/// Card bound to level 1 by the last InitDeepGrid; both tutorial button properties read it, so
	/// they throw a NullReferenceException until a first selection has run InitDeepGrid.
	/// </summary>
	private LibraryAbilityCard tutorialCard;

	protected override void Awake() {
		base.Awake();
		_gridTr = grid.transform;
	}

	public Button TutorialLearnButton {
		get {
			return tutorialCard.LearnButton;
		}
	}

	public Button TutorialSpeedUpButton {
		get {
			return tutorialCard.SpeedUpButton;
		}
	}

	public override void Show() {
		base.Show();

		// On later Shows the grid already exists, so the selection is picked here first; InitView
		// then takes its Reinit path, which reselects that same item.
		if (_gridTr.childCount > 0) {
			ShowSelectedAbility();
		}
		
		InitView();
	}

	/// <summary>
	/// The key is a MetaId, because libraryItems is keyed that way; a key that is not present
	/// throws KeyNotFoundException.
	/// </summary>
	public LibraryItem GetTutorialAbility(int index) {
		return libraryItems[index];
	}
	
	public void OnSelectNextLevel() { deepGrid.ShowNext(); }

	public void OnSelectPrevLevel() { deepGrid.ShowPrev(); }

	public void SelectAbility(LibraryItem item) {
		if (seletctedItem != null) {
			seletctedItem.Selected = false;
		}

		// The pager is rebuilt only when the meta changes; choosing another level of the same
		// ability keeps the existing cards and only moves the pager.
		if (seletctedAbility == null || seletctedAbility.MetaId != item.BattleAbility.MetaId) {
			seletctedLibraryMetaAllLevels = SettingsProvider.Instance.AbilitiesByMetaByLevel[item.BattleAbility.MetaId];
			InitDeepGrid();
		}



		// Steps the pager forward from where it stands until it reaches index Level - 1. Example: a
		// rank 3 item on index 0 calls ShowNext twice and lands on index 2; on index 1 it calls it once.
		if (item.BattleAbility.Level > 1 && deepGrid.Index < item.BattleAbility.Level - 1) {
			for (int i = deepGrid.Index + 1; i < item.BattleAbility.Level; i++) {
				deepGrid.ShowNext();
			}
		}

		item.Selected = true;
		seletctedItem = item;
		// Resolves to the BattleAbility overload, which stores the ability and sets the rank label
		// and the prev/next buttons.
		SelectAbility(seletctedItem.BattleAbility);
	}

	/// <summary>
	/// Creates one page per level and binds each LibraryAbilityCard to the ability with key i.
	/// Counting starts at 1 and advances only when a card is found. Every child is moved to the
	/// front, so the sibling order ends up reversed. A level key absent from the dictionary makes
	/// the indexer throw.
	/// </summary>
	public void InitDeepGrid() {
		deepGrid.Init(seletctedLibraryMetaAllLevels.Count);
		LibraryAbilityCard abilityCard = null;
		int i = 1;
		foreach (RectTransform tr in deepGrid.activeChildren) {
			abilityCard = tr.gameObject.GetComponent<LibraryAbilityCard>();
			if (abilityCard != null) {
				if (i == 1) {
					tutorialCard = abilityCard;
				}
				abilityCard.Init(seletctedLibraryMetaAllLevels[i++], this);
			}
			tr.SetAsFirstSibling();
		}
	}

	public void ReinitDeepGrid() {
		LibraryAbilityCard abilityCard = null;
		foreach (RectTransform tr in deepGrid.activeChildren) {
			abilityCard = tr.gameObject.GetComponent<LibraryAbilityCard>();
			if (abilityCard != null) {
				abilityCard.Refresh();
			}
		}
	}

	public void SelectAbility(BattleAbility itemAbility) {
		seletctedAbility = itemAbility;

		levelText.text = LocalizationProvider.GetString(StringKey.LIBRARY_RANK_TITLE) + seletctedAbility.Level;
		// Example: with levels 1 to 3 loaded and Level 1 selected, next is enabled and prev
		// disabled; at Level 3 it is the reverse, and at Level 2 both are enabled.
		nextButton.interactable = seletctedLibraryMetaAllLevels.ContainsKey(seletctedAbility.Level + 1);

		prevButton.interactable = seletctedLibraryMetaAllLevels.ContainsKey(seletctedAbility.Level - 1);
	}

	public void CancelAbility(BattleAbility ability) {
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.LIBRARY_CANCEL_LEARNING_ABILITY_TITLE),
				string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_CANCEL_LEARNING_ABILITY), ability.Name),
					() => {
						EnviromentSoundProvider.Instance.OnLibraryAbortResearch();
						// Reinit runs only after the server accepts the cancel; errors go to
						// RequestErrorHappened. The second button's action does nothing, so the
						// popup just closes.
						AbilitiesManagement.CancelAbility(ability.AbilityId, () => { Reinit(); }, MainController.Instance.RequestErrorHappened);
					},
					LocalizationProvider.GetString(StringKey.ABORT),
					() => { return; },
					LocalizationProvider.GetString(StringKey.CLOSE),
					false);
    }

    public void SpeedUpAbility(BattleAbility ability) {
      if (ability.IsCompleted) {
        Logger.Log(LogMode.Error, LoggerLogType.UI, "trying to speedup already researched ability");
        return;
      }
      // The cost is the cash value of the seconds left on the account's entry for this ability,
      // using the library coefficients. If that exceeds the balance, the shop popup opens and,
      // through its callback, runs this method again with the same ability.
      if (TimeUtil.TimeToCash(Account.Instance.AbilityList[ability.AbilityId].SecondsLeft, TimeToCashCoefs.Library) > Account.Instance.Cash) {
        MainController.Instance.ShowPopupToOpenCashShop(TimeUtil.TimeToCash(Account.Instance.AbilityList[ability.AbilityId].SecondsLeft, TimeToCashCoefs.Library), () => { SpeedUpAbility(ability); });
      }
      else {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.SPEED_UP),
              LocalizationProvider.GetString(StringKey.LIBRARY_SPEEDUP_RESEARCHING_ABILITY),
              () => {
                EnviromentSoundProvider.Instance.OnPursacheDiamond();
                // Recomputed when the player confirms, so the diamonds logged below reflect the
                // seconds left at that moment rather than when the popup opened.
                var speedUpPrice = TimeUtil.TimeToCash(Account.Instance.AbilityList[ability.AbilityId].SecondsLeft, TimeToCashCoefs.Library);
                AbilitiesManagement.SpeedUpAbility(ability.AbilityId, ability.SecondsLeft,
                    () => {
                        MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Abilities speedup:" + ability.AbilityId, speedUpPrice.Diamonds);
                        MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", speedUpPrice.Diamonds, "Abilities speedup", ability.AbilityId.ToString());
                        Reinit();
                        // Reinit reselects seletctedItem; this call then sets seletctedAbility,
                        // the rank label and the buttons from the sped-up ability.
                        SelectAbility(ability);
                    }, MainController.Instance.RequestErrorHappened);
              }, TimeUtil.TimeToCash(Account.Instance.AbilityList[ability.AbilityId].SecondsLeft, TimeToCashCoefs.Library).ToString(),
              null, string.Empty, false);
      }
    }

    /// <summary>
    /// Checks run in this order, and each failure shows a popup and stops. The first is too little
    /// cash, which opens the shop and retries. Next come unmet requirements, shown as the text
    /// returned by GetAbilityRequerements. Last, any other ability already in research blocks this
    /// one.
    /// </summary>
    public void LearnAbility(BattleAbility ability) {
      if (ability.ReserchCost > Account.Instance.Cash) {
        MainController.Instance.ShowPopupToOpenCashShop(ability.ReserchCost, () => { LearnAbility(ability); });
        return;
      }
      string requerements = Account.Instance.GetAbilityRequerements(ability.AbilityId);
      if (!string.IsNullOrEmpty(requerements)) {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.REQUIREMENTS_NEEDED), requerements, false);
        return;
      }
      if (Account.Instance.AbilityInProcess() != 0) {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.LIBRARY_ABILITY_IN_PROCESS),
              LocalizationProvider.GetString(StringKey.LIBRARY_SPEEDUP_ABILITY_IN_PROCESS), false);
        return;
      }
      EnviromentSoundProvider.Instance.OnPursacheGold();
      EnviromentSoundProvider.Instance.OnLibraryStartResearch();
      AbilitiesManagement.ResearchAbility(ability.AbilityId,
                 () => {
                   // Gold spend is always logged; diamonds and PED are logged only when that part
                   // of the cost is above zero.
                   MyGAWrapper.NewDesignEvent("GOLD_SPEND:Abilities research:" + ability.AbilityId, ability.ReserchCost.Gold);
                   MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", ability.ReserchCost.Gold, "Abilities research", ability.AbilityId.ToString());
                   if (ability.ReserchCost.Diamonds > 0) {
                     MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Abilities research:" + ability.AbilityId, ability.ReserchCost.Diamonds);
                     MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", ability.ReserchCost.Diamonds, "Abilities research", ability.AbilityId.ToString());
                   }
                   if (ability.ReserchCost.PED > 0) {
                     MyGAWrapper.NewDesignEvent("PEDS_SPEND:Abilities research:" + ability.AbilityId, ability.ReserchCost.PED);
                     MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", ability.ReserchCost.PED, "Abilities research", ability.AbilityId.ToString());
                   }
                   Reinit();
                 }, MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// The grid is built only once: while it has children this just refreshes. Level keys are
    /// sorted so levels are added in ascending order, and when several items share a MetaId only
    /// the first one found is kept.
    /// </summary>
    protected void InitView() {
		if (_gridTr.childCount > 0) {
			Reinit();
			return;
		}

		List<int> _sortedKeysLevel = new List<int>();

		foreach (int i in SettingsProvider.Instance.LibraryLevels.Keys) {
			_sortedKeysLevel.Add(i);
		}

		_sortedKeysLevel.Sort();

		foreach (int i in _sortedKeysLevel) {
			GameObject prefab = ResourcesManager.GetUIPrefab("LibraryLevel");
			GameObject obj = (GameObject)Instantiate(prefab);
			obj.transform.SetParent(_gridTr, false);
			LibraryLevel level = obj.GetComponent<LibraryLevel>();
			List<LibraryItem> listItems = level.Init(i);
			level.SelectAbility += SelectAbility;

			foreach (LibraryItem l in listItems) {
				if (!libraryItems.ContainsKey(l.BattleAbility.MetaId)) {
					libraryItems.Add(l.BattleAbility.MetaId, l);
				}
			}
		}

		// Positioning and selection wait for the end of the frame, after the layout has sized the
		// grid.
		StartCoroutine(IEWaitForPosition(ShowSelectedAbility));
	}

	private void ShowSelectedAbility() {
		// Prefers the first item whose ability is not completed, otherwise the first item; First
		// throws if libraryItems is empty.
		var currentlyResearching = libraryItems.Values.FirstOrDefault(a => { return !a.BattleAbility.IsCompleted; });
		if (currentlyResearching != null) {
			SelectAbility(currentlyResearching);
		} else {
			SelectAbility(libraryItems.Values.First());
		}
	}

	private IEnumerator IEWaitForPosition(Callbacks.EmptyCallback callback) {
		yield return new WaitForEndOfFrame();

		_gridTr.localPosition = new Vector3(((RectTransform)grid.transform).sizeDelta.x / 2, 0, 0);

		lineRenderersHolder.gameObject.GetComponent<Folower>().Init();

		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 1 and 2
	/// form the top edge and this takes its midpoint. InverseTransformVector then applies the
	/// inverse rotation and scale but not the position.
	/// </summary>
	protected Vector3 CenterOfRectTransform(RectTransform tr) {
		Vector3[] corners = new Vector3[4];

		tr.GetWorldCorners(corners);

		Vector3 center = new Vector3((corners[1].x + corners[2].x) / 2, (corners[1].y + corners[2].y) / 2, 0);

		center = tr.InverseTransformVector(center);

		return center;
	}

	/// <summary>
	/// Top-right corner (index 2), converted the same way as in CenterOfRectTransform.
	/// </summary>
	protected Vector3 RightOfRectTransform(RectTransform tr) {
		Vector3[] corners = new Vector3[4];

		tr.GetWorldCorners(corners);

		Vector3 center = new Vector3(corners[2].x, corners[2].y, 0);

		center = tr.InverseTransformVector(center);

		return center;
	}

	/// <summary>
	/// Top-left corner (index 1), converted the same way as in CenterOfRectTransform.
	/// </summary>
	protected Vector3 LeftOfRectTransform(RectTransform tr) {
		Vector3[] corners = new Vector3[4];

		tr.GetWorldCorners(corners);

		Vector3 center = new Vector3(corners[1].x, corners[1].y, 0);

		center = tr.InverseTransformVector(center);

		return center;
	}

	/// <summary>
	/// Refreshes every grid item and pager card, then reselects seletctedItem; the meta is
	/// unchanged, so the pager is not rebuilt. It relies on an item having been selected already.
	/// </summary>
	public void Reinit() {
		foreach (LibraryItem item in libraryItems.Values) {
			item.Refresh();
		}

		ReinitDeepGrid();
		SelectAbility(seletctedItem);
	}
}
