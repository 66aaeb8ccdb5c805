using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An ability of the library: icon, name and research state; tapping selects it.
/// </summary>
public class LibraryItem : MonoBehaviour
{
	[SerializeField]
	private Image image;

	[SerializeField]
	private TMPro.TextMeshProUGUI nameText;

	[SerializeField]
	private TMPro.TextMeshProUGUI stateText;

	[SerializeField]
	private GameObject selection;

	public Action<LibraryItem> Click;

	private int metaId;

	public BattleAbility BattleAbility { get; private set; }

	public bool Selected
	{
		set { selection.SetActive(value); }
	}

	public void Init(int metaId)
	{
		this.metaId = metaId;
		Refresh();
	}

	/// <summary>
	/// Shows the highest level of the ability that the player has (or the first one).
	/// </summary>
	public void Refresh()
	{
		Dictionary<int, BattleAbility> levels = SettingsProvider.Instance.AbilitiesByMetaByLevel[metaId];
		BattleAbility = null;
		foreach (BattleAbility ability in levels.Values)
		{
			if (BattleAbility == null || ability.Level < BattleAbility.Level)
				BattleAbility = ability;
		}
		foreach (BattleAbility ability in levels.Values)
		{
			if (ability.Level > BattleAbility.Level && Account.Instance.AbilityList.ContainsKey(ability.AbilityId))
				BattleAbility = ability;
		}
		image.overrideSprite = BattleAbility.Image;
		nameText.text = BattleAbility.Name;
		stateText.text = LocalizationProvider.GetString(StringKey.ABILITY_STATE_.ToString() + BattleAbility.State);
	}

	public void OnClick()
	{
		if (Click != null)
			Click(this);
	}
}
