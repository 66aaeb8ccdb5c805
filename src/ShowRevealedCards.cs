using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the opponent's abilities revealed this turn, each at its position, then goes on with the
/// turn: after a short look, or at once when the player taps on.
/// </summary>
public class ShowRevealedCards : BasePanel
{
	[SerializeField]
	private Image[] cards;

	[SerializeField]
	private TMPro.TextMeshProUGUI[] names;

	[SerializeField]
	private float showTime = 2f;

	private Action onShown;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
		blockInputClose = true;
	}

	/// <summary>
	/// Each pair is an ability id and the card position it is shown at.
	/// </summary>
	public void Init(List<KeyValuePair<int, int>> revealedAbilities, Action onShown)
	{
		this.onShown = onShown;
		for (int i = 0; i < cards.Length; i++)
		{
			cards[i].gameObject.SetActive(false);
			names[i].text = string.Empty;
		}
		foreach (KeyValuePair<int, int> revealed in revealedAbilities)
		{
			if (revealed.Value < 0 || revealed.Value >= cards.Length || !SettingsProvider.Instance.Abilities.ContainsKey(revealed.Key))
				continue;
			BattleAbility ability = SettingsProvider.Instance.Abilities[revealed.Key];
			cards[revealed.Value].gameObject.SetActive(true);
			cards[revealed.Value].overrideSprite = ability.Image;
			names[revealed.Value].text = ability.Name;
		}
		StopAllCoroutines();
		StartCoroutine(GoOnAfter(showTime));
	}

	public void OnContinue()
	{
		StopAllCoroutines();
		GoOn();
	}

	private IEnumerator GoOnAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		GoOn();
	}

	private void GoOn()
	{
		Action action = onShown;
		onShown = null;
		if (action != null)
			action();
	}
}
