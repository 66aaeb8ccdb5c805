namespace TORTELIX.Utils
{
	/// <summary>
	/// The area a log line comes from; its name is written in front of the line.
	/// </summary>
	public enum LoggerLogType
	{
		None,
		Account,
		Battle,
		BattleFlow,
		AbilityCasting,
		Synergy,
		Building,
		Network,
		Parsing,
		Settings,
		Purcasing,
		GA,
		News,
		UI
	}
}
