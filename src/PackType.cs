/// <summary>
/// Names are part of the pack localization keys and sprite names.
/// </summary>
public enum PackType
{
	Any,
	GOLD,
	DIAMONDS,
	PEDS,
	MONEY
}
