/// <summary>
/// Whether an effect is shown before or after the round popup.
/// </summary>
public enum ShowEffectAt
{
	BeforeRoundPopup,
	AfterRoundPopup
}
