using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Popup that lets the user pick one item from a list.
/// </summary>
public class ChoosePopup : BasePanel {
	[SerializeField]
	private Transform parent;
	[SerializeField]
	private TextMeshProUGUI title;


	protected override void Awake() {
		base.Awake();
		_isPopup = true;
	}

	private List<ChooseItemUIBehaviour> items = new List<ChooseItemUIBehaviour>();

	/// <summary>
	/// The popup is reused: each call removes the items of the last opening, with their actions,
	/// and adds the new ones under parent; the item whose Title equals currentItem starts active,
	/// and none if no title matches.
	/// </summary>
	public void Init(List<ChooseItemTemplate> templates, string currentItem, string title) {
		GameObject itemPrefab = ResourcesManager.GetUIPrefab("ChooseItem");
		items.ForEach(old => Destroy(old.gameObject));
		items.Clear();
		for (int i = 0; i < templates.Count; i++) {
			GameObject item = Instantiate(itemPrefab);
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
			item.transform.SetParent(parent, false);
			ChooseItemUIBehaviour beh = item.GetComponent<ChooseItemUIBehaviour>();
			items.Add(beh.Init(templates[i], SelectAction));
		}
		ChooseItemUIBehaviour current = items.FirstOrDefault(r => r.Title == currentItem);
		if (current != null) {
			current.Active(true);
		}
		this.title.text = title;
	}

	/// <summary>
	/// Keeps exactly one item active: the clicked one is turned on and every other one off.
	/// </summary>
	private void SelectAction(ChooseItemUIBehaviour behaviour) {
		behaviour.Active(true);
		items.Where(r => r != behaviour).ToList().ForEach(r => {
			r.Active(false);
		});
	}
}
