/// <summary>
/// The kind of a delayed effect: normal, a buff or a debuff.
/// </summary>
public enum DelayedEffectType
{
	Normal,
	Buff,
	Debuff
}
