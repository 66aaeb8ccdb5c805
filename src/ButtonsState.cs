/// <summary>
/// States of the buttons: none, a turn of either side, or a debuff.
/// </summary>
public enum ButtonsState
{
	None,
	PlayerTurn,
	EnemyTurn,
	StunDebuff,
	SleepDebuff
}
