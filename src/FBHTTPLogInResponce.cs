/// <summary>
/// Facebook's answer to a device login: the code to poll with, the code and address shown to the
/// user, and how long (seconds) and how often to poll.
/// </summary>
public class FBHTTPLogInResponce
{
	public string code;
	public string user_code;
	public string verification_uri;
	public int expires_in;
	public int interval;
}
