/*
 * Builds the reward summary for one chapter from the beasts that SettingsProvider lists under it.
 * Init gathers each beast's gold reward and pet reward keys. It adds one gold item to the grid
 * showing the gold range, then one item for each pet key. Init must be called each time the panel
 * is filled, because it only adds items. OnLocalizationUpdated sets the panel's fixed texts
 * separately.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChapterRewardPanel : BasePanel {
	[SerializeField]
	protected GridLayoutGroup gridLayout;
	[SerializeField]
	protected TextMeshProUGUI title;
	[SerializeField]
	private TextMeshProUGUI descriptionText;

	/// <summary>
	/// Written by Init and read only inside Init to look up the chapter's beasts.
	/// </summary>
	private int chaper;

	public void Init(int chapter) {
		chaper = chapter;
		var golds = new List<int>();
		var xps = new List<int>();
		var pets = new List<int>();
		// Each beast adds its gold reward and every key of its petRewards to the lists, so a beast
		// with no pet rewards adds only gold.
		foreach (Beast item in SettingsProvider.Instance.Beasts[chaper].Values) {
			golds.Add(item.GoldRevard);
			xps.Add(item.XpRevard);
			if (item.petRewards.Count > 0) {
				foreach (var petitem in item.petRewards) {
					pets.Add(petitem.Key);
				}
			}
		}

		// Starting from the integer extremes, the scan keeps the smallest and largest gold
		// rewards; gold rewards 50, 120 and 80 give g_min 50 and g_max 120. With no beasts, both
		// keep their starting values and are formatted as they are.
		int g_min = int.MaxValue;
		int g_max = int.MinValue;
		foreach (int item in golds) {
			if (item < g_min) {
				g_min = item;
			}
			if (item > g_max) {
				g_max = item;
			}
		}
		// The gold entry is created first, so it comes before the pet entries in the grid; its
		// last Init argument is false, while pet entries pass true.
		GameObject prefabItem = ResourcesManager.GetUIPrefab("ChapterRewardItem");
		GameObject item_ = Instantiate(prefabItem);
		item_.transform.SetParent(gridLayout.transform, false);
		ChapterRewardItem beh = item_.GetComponent<ChapterRewardItem>();
		beh.Init(
			ResourcesManager.GetSprite("Buttons/HUD_IconGold"),
			LocalizationProvider.GetString(StringKey.REWARD_GOLD_TITLE),
			string.Format(LocalizationProvider.GetString(StringKey.REWARD_GOLD_DATA), g_min, g_max), false);

		// Each key occurrence creates its own item, so a pet key listed by two beasts appears
		// twice. A key missing from SettingsProvider's Pets still creates an item, with a null
		// image and empty texts.
		foreach (int item in pets) {
			Sprite petImage = null;
			string petName = string.Empty;
			string petLevel = string.Empty;
			if (SettingsProvider.Instance.Pets.ContainsKey(item)) {
				petImage = SettingsProvider.Instance.Pets[item].ImageBig;
				petName = SettingsProvider.Instance.Pets[item].Name;
				petLevel = string.Format(LocalizationProvider.GetString(StringKey.REWARD_PET_DATA),
					SettingsProvider.Instance.Pets[item].Level);
			}
			prefabItem = ResourcesManager.GetUIPrefab("ChapterRewardItem");
			item_ = Instantiate(prefabItem);
			item_.transform.SetParent(gridLayout.transform, false);
			beh = item_.GetComponent<ChapterRewardItem>();
			beh.Init(petImage, petName, petLevel, true);

		}


	}

	/// <summary>
	/// Refreshes only the title and description; the reward items keep the texts they were given in
	/// Init.
	/// </summary>
	public override void OnLocalizationUpdated() {
		title.text = LocalizationProvider.GetString(StringKey.CHAPTER_REWARD_TITLE);
		descriptionText.text = LocalizationProvider.GetString(StringKey.CHAPTER_REWARD_DESCRIPTION);
	}

}
