// Stands in for the Google Sign-In plug-in (namespace Google): a sign-in that cannot complete here; no token is made.
using System;
using System.Threading.Tasks;

namespace Google
{
	public class GoogleSignInUser
	{
		public string IdToken { get; private set; }
		public string DisplayName { get; private set; }
	}

	public class GoogleSignIn
	{
		public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

		public Task<GoogleSignInUser> SignIn()
		{
			return Task.FromException<GoogleSignInUser>(new InvalidOperationException("Google sign-in is not available on this device"));
		}
	}
}
