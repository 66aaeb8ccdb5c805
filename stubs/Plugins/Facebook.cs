// Stands in for the Facebook SDK (Facebook.Unity): it initializes, but a log-in cannot complete here and no token is made.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public class AccessToken
	{
		public string TokenString { get; private set; }
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult { }

	public sealed class FB
	{
		class Result : ILoginResult, IGraphResult
		{
			public string Error { get; set; }
			public bool Cancelled { get { return false; } }
			public IDictionary<string, object> ResultDictionary { get { return null; } }
			public AccessToken AccessToken { get { return null; } }
		}

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return false; } }

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			UnityEngine.Debug.Log("FB.LogInWithReadPermissions: " + string.Join(",", permissions ?? new string[0]));
			if (callback != null)
				callback(new Result { Error = "Facebook log-in is not available on this device" });
		}

		/// <summary>
		/// Every Graph query fails at once here, unlike the SDK, which sends it to the Graph API.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
		{
			if (callback != null)
				callback(new Result { Error = "Facebook is not logged in" });
		}

		/// <summary>
		/// Does nothing here; the SDK's LogOut clears the current access token.
		/// </summary>
		public static void LogOut() { }
	}
}
