/// <summary>
/// BattleAbility.State gives InProcessReserching for an ability whose requirements are met and
/// NotAvalible otherwise; the library reads these as Unlocked and Locked. The first-declared names
/// are the ones ToString gives for the ABILITY_STATE_ keys.
/// </summary>
public enum AbilityState
{
	Researched,
	Researching,
	InProcessReserching,
	NotAvalible,
	Unlocked = InProcessReserching,
	Locked = NotAvalible
}
