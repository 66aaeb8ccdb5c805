/*
 * A popup whose fixed texts are refreshed from localization, while Init sets only the amount.
 */
using UnityEngine;

/// <summary>
/// Tells the player that the fight won a jackpot, and how much.
/// </summary>
public class JackpotPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI title;

	[SerializeField]
	private TMPro.TextMeshProUGUI description;

	[SerializeField]
	private TMPro.TextMeshProUGUI amount;

	[SerializeField]
	private TMPro.TextMeshProUGUI button;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public override void OnLocalizationUpdated()
	{
		title.text = LocalizationProvider.GetString(StringKey.JACKPOT_POPUP_TITLE);
		description.text = LocalizationProvider.GetString(StringKey.JACKPOT_POPUP_DESCRIPTION);
		button.text = LocalizationProvider.GetString(StringKey.JACKPOT_POPUP_BUTTON);
	}

	public void Init(Cash jackpot)
	{
		// The amount is the jackpot's Cash string, so it isn't localized.
		amount.text = jackpot.ToString();
	}
}
