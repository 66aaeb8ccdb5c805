/// <summary>
/// Names are sent to the server and read from it ("Arena", "Raid", "Beasts").
/// </summary>
public enum FightLogType
{
	Arena,
	Raid,
	Beasts,
	Pve,
	Attack
}
