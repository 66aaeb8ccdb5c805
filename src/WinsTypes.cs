/// <summary>
/// Kinds of wins: arena wins, raid wins and beasts defeated.
/// </summary>
public enum WinsTypes
{
	Arenas,
	Raids,
	BeastsDefeated
}
