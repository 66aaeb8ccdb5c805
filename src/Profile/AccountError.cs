/*
 * Maps each account error type to a localized header and body for display. The static constructor
 * fills one shared dictionary once and reads every string through LocalizationProvider at that
 * moment. The texts therefore stay in the language that was active when the class was first used.
 * errorType is shared static state read by GetError, so it must be set before GetError is read;
 * GetCustomError takes the type as an argument instead.
 */
using System.Collections.Generic;

namespace Profile
{
	public static class AccountError
	{
		/// <summary>
		/// The values are explicit and not contiguous, so an integer cast to ErrorType, such as 7,
		/// may name no member.
		/// </summary>
		public enum ErrorType
		{
			None						= 0,
			LoginEmailError				= 1,
			LoginFacebookError			= 2,
			LoginGoogleError			= 3,
			LinkEmailError				= 4,
			LinkFacebookError			= 5,
			LinkGoogleError				= 6,
			BusyAccountError			= 9,
			InRaid						= 10,
			UnsupportedClientVersion	= 11,
			Maintenance					= 12,
			Ban							= 13,
			Raided						= 14,
			DuplicateFriendRequest		= 16,
			DisconnectedByserver		= 18
		}

		public class Error
		{
			public Error (string header, string body)
			{
				this.header = header;
				this.body = body;	
			}

			public string header
			{
				get;
				set;
			}

			public string body
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Starts at None, whose entry holds the generic server-issue message.
		/// </summary>
		public static ErrorType errorType = ErrorType.None;

		public static Error GetError
		{
			get
			{
				// Indexes directly, so a value with no entry throws KeyNotFoundException, whereas
				// GetCustomError falls back to the None entry.
				return errors [errorType];
			}
		}

		public static Error GetCustomError (ErrorType type)
		{
			if (errors.ContainsKey (type))
			{
				return errors [type];
			}
			else
			{
				return errors [ErrorType.None];
			}
		}

		private static Dictionary< ErrorType, Error > errors;
		/// <summary>
		/// Add throws on a repeated key, which would make the type fail to initialize, so each
		/// ErrorType may be added only once. The provider names are passed as format arguments into
		/// shared localized templates.
		/// </summary>
		static AccountError ()
		{
			errors = new Dictionary<ErrorType, Error> ();

			errors.Add (ErrorType.LoginEmailError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_LOGIN_EMAIL), LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_EMAIL)));
			errors.Add (ErrorType.LoginFacebookError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_NOT_EXIST), string.Format (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_LOGIN), "Facebook")));
			errors.Add (ErrorType.LoginGoogleError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_NOT_EXIST), string.Format (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_LOGIN), "Google")));

			errors.Add (ErrorType.LinkEmailError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_FAILED_LINK), string.Format (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_LINK), "Email")));
			errors.Add (ErrorType.LinkFacebookError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_FAILED_LINK), string.Format (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_LINK), "Facebook")));
			errors.Add (ErrorType.LinkGoogleError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_FAILED_LINK), string.Format (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_LINK), "Google")));

			errors.Add (ErrorType.BusyAccountError, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_BUSY), LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_BUSY)));
			errors.Add (ErrorType.None, new Error (LocalizationProvider.GetString (StringKey.SERVER_HEADER_ISSUES), LocalizationProvider.GetString (StringKey.SERVER_ISSUES)));
			errors.Add (ErrorType.InRaid, new Error (LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_HEADER_IN_RAID), LocalizationProvider.GetString (StringKey.ACCOUNT_ERROR_IN_RAID)));
			errors.Add (ErrorType.UnsupportedClientVersion, new Error (LocalizationProvider.GetString (StringKey.UNSUPPORTED_CLIENT_VERSION_HEADER), LocalizationProvider.GetString (StringKey.UNSUPPORTED_CLIENT_VERSION_DESCRIPTION)));

			errors.Add (ErrorType.Maintenance, new Error (LocalizationProvider.GetString (StringKey.MAINTENANCE_HEADER), LocalizationProvider.GetString (StringKey.MAINTENANCE_DESCRIPTION)));
			errors.Add (ErrorType.Ban, new Error (LocalizationProvider.GetString (StringKey.BAN_HEADER), LocalizationProvider.GetString (StringKey.BAN_DESCRIPTION)));
			errors.Add (ErrorType.Raided, new Error (LocalizationProvider.GetString (StringKey.RAIDED_TITLE), LocalizationProvider.GetString (StringKey.RAIDED_DESCRIPTION)));
			errors.Add (ErrorType.DuplicateFriendRequest, new Error (LocalizationProvider.GetString (StringKey.FRIEND_REQUEST_DUPLICATE_TITLE), LocalizationProvider.GetString (StringKey.FRIEND_REQUEST_DUPLICATE_DESCRIPTION)));
			errors.Add (ErrorType.DisconnectedByserver, new Error (LocalizationProvider.GetString (StringKey.DISCONNECTED_BY_SERVER_TITLE), LocalizationProvider.GetString (StringKey.DISCONNECTED_BY_SERVER_DESCRIPTION)));
		}
	}
}
