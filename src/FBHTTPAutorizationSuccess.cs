/// <summary>
/// Facebook's answer to a device-login poll once the user has allowed the login.
/// </summary>
public class FBHTTPAutorizationSuccess
{
	public string access_token;
	public int expires_in;
}
