/// <summary>
/// The gym request whose reply is awaited.
/// </summary>
public enum PetServerResponse
{
	Start,
	Complete,
	Abort,
	SpeedUp
}
