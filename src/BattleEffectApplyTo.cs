/// <summary>
/// Parsing gives Opponent or Self; self and Current are other names for Self, the casting pet.
/// </summary>
public enum BattleEffectApplyTo
{
	Opponent,
	Self,
	self = Self,
	Current = Self
}
