/// <summary>
/// Parsing gives Opponent or Self; Current is another name for Self, the casting pet.
/// </summary>
public enum BattleEffectApplyTo
{
	Opponent,
	Self,
	Current = Self
}
