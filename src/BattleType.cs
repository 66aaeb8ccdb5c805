/// <summary>
/// None (0) while no battle runs. Arena is the name one panel uses for the arena fight that another
/// calls Standart.
/// </summary>
public enum BattleType
{
	None,
	Standart,
	JoiningArena,
	Raid,
	Beast,
	Tutorial,
	Fake,
	Arena = Standart
}
