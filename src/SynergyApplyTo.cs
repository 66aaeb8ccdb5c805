/// <summary>
/// A synergy's target: none, the player's pet or the enemy's.
/// </summary>
public enum SynergyApplyTo
{
	none,
	PlayerPet,
	EnemyPet
}
