/// <summary>
/// Error codes of server replies (RawResponce.ErrorCode, a short; 0 is success, 1 asks for new
/// settings). Constants, so that they serve as case labels on the short.
/// </summary>
public static class ServerErrorCodes
{
	public const short FightHasEndedOrDidNotExist = 2;
	public const short CanNotProcessMessageInStateOnArena = 3;
	public const short CanNotProcessMessageInStateActive = 4;
	/// <summary>
	/// The player is in a fight; the arena search takes code 5 to mean this.
	/// </summary>
	public const short CanNotProcessMessageInStateInFight = 5;
	public const short ServerFail = 6;
	public const short Maintenance = 12;
	public const short Ban = 13;
	public const short PlayerAlreadyBeingRaided = 14;
	public const short DisconnectedByserver = 18;
}
