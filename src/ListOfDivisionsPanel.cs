/*
 * Lists the rating divisions from settings and filters them. Each Show destroys the old items,
 * builds one RankingDivisionItem per division, moves the grid a frame later and refreshes every
 * item once jackpots arrive. OnAll shows every item; OnMY shows only the division matching the
 * player's rating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class ListOfDivisionsPanel : BasePanel {

	[SerializeField]
	private TextMeshProUGUI title;

	[SerializeField]
	protected GridLayoutGroup grid;
	[SerializeField]
	private Scrollbar scroll;
	[SerializeField]
	private TextMeshProUGUI AllButtonText;
	[SerializeField]
	private TextMeshProUGUI MyDivisionButtonText;

	[SerializeField]
	private TextMeshProUGUI divisionText;
	[SerializeField]
	private TextMeshProUGUI titleText;
	[SerializeField]
	private TextMeshProUGUI jackpotText;
	[SerializeField]
	private TextMeshProUGUI seasonReward;
	[SerializeField]
	private TextMeshProUGUI rankingPoints;

	protected List<RankingDivisionItem> divisionsList = new List<RankingDivisionItem>();

	public override void Show() {
		base.Show();

		if (grid.transform.childCount != 0) {
			// Walks backwards because each destroy shifts the child indices. DestroyImmediate
			// removes the children now rather than at frame end, so the old items are gone before
			// the new ones are added.
			for (int i = grid.transform.childCount - 1; i >= 0; i--) {
				DestroyImmediate(grid.transform.GetChild(i).gameObject);
			}

			divisionsList.Clear();
		}

		InitView(SettingsProvider.Instance.RatingDivisions);
		StartCoroutine(StateChanged());

		JackpotProvider.Instance.ProvideJackpots((jackpots) => {
			foreach (RankingDivisionItem item in divisionsList) {
				item.Refresh();
			}
		});
	}

	protected void InitView(Dictionary<int, RatingDivision> divisions) {
		if (divisions.Count <= 0) {
			return;
		}

		foreach (RatingDivision division in divisions.Values) {
			GameObject prefab = ResourcesManager.GetUIPrefab("RankingDivisionItem");
			GameObject obj = (GameObject)Instantiate(prefab);
			obj.transform.SetParent(grid.transform, false);
			RankingDivisionItem divisionItem = obj.GetComponent<RankingDivisionItem>();
			divisionItem.Init(division);
			divisionsList.Add(divisionItem);

			// Each new item moves to the front, so the grid shows divisions in reverse of the
			// dictionary's enumeration order.
			obj.transform.SetAsFirstSibling();
		}
	}

	public IEnumerator StateChanged() {
		// Waits one frame so the layout has set the grid's height, then moves the grid down by
		// half of it.
		yield return null;

		grid.transform.localPosition = new Vector3(0, -((RectTransform)grid.transform).sizeDelta.y / 2, 0);
	}

	public override void OnLocalizationUpdated() {
		title.text = LocalizationProvider.GetString(StringKey.LIST_OF_DIVISIONS_TITLE);
	}

	public void OnAll() {
		foreach (RankingDivisionItem item in divisionsList) {
			item.gameObject.SetActive(true);
		}
	}

	public void OnMY() {
		foreach (RankingDivisionItem item in divisionsList) {
			// The player's division id is recomputed for each item from the current rating.
			item.gameObject.SetActive(item.division.id == LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(Account.Instance.Info.rating));
		}
	}
}
