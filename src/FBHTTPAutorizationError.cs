/// <summary>
/// Facebook's error answer to a device-login poll, e.g. while the user has not yet allowed it, or
/// "code_expired".
/// </summary>
public class FBHTTPAutorizationError
{
	public FBHTTPError error;

	public class FBHTTPError
	{
		public string message;
	}
}
