/// <summary>
/// Sets a request's timeout and whether it shows the blocking cover.
/// </summary>
public enum ServerRequestType
{
	None,
	Default,
	PinPong,
	Friends,
	Purchase,
	Fight,
	Arena
}
