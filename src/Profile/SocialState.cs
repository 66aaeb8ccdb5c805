namespace Profile
{
	/// <summary>
	/// Whether a social sign-in logs in with that account or links it to the current one.
	/// </summary>
	public enum SocialState
	{
		SignIn,
		Link
	}
}
