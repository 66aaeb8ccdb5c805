/// <summary>
/// Saved with the profile as a number.
/// </summary>
public enum LastLoginMethod
{
	Token,
	Email,
	Facebook,
	Google
}
