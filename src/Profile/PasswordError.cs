/*
 * Checks a password against a fixed series of rules and returns the localized Error for the first
 * rule it breaks, or null when it passes them all. The message list is built once, lazily, in a
 * shared instance on the first GetError call. The texts and the length limits quoted in them are
 * fixed at that time, while the length checks read the limits from settings on every call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Profile
{
	public class PasswordError
	{
		public class Error
		{
			public ErrorType type;

			public string header;
			public string body;

			public Error (ErrorType type, string header, string body)
			{
				this.type = type;
				this.header = header;
				this.body = body;
			}
		}

		public enum ErrorType
		{
			Uppercase = 0,
			Number = 1,
			LengthMin = 2,
			LengthMax = 3,
			Latin = 4,
			Empty = 5
		}

		private static PasswordError instance;

		private List< Error > errors;

		public PasswordError ()
		{
			string header = LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_PASSWORD);
			errors = new List<Error>();
			errors.Add(new Error(ErrorType.Uppercase, header, LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_UPPERCASE)));
			errors.Add(new Error(ErrorType.Number, header, LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_NUMBER)));
			errors.Add(new Error(ErrorType.LengthMin, header, string.Format (LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_MINIMUM), SettingsProvider.Instance.MinPasswordLength)));
			errors.Add(new Error(ErrorType.LengthMax, header, string.Format (LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_MAXIMUM), SettingsProvider.Instance.MaxPasswordLength)));
			errors.Add(new Error(ErrorType.Latin, header, LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_LATIN)));
			errors.Add(new Error(ErrorType.Empty, LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_ANY), LocalizationProvider.GetString (StringKey.LINK_ACCOUNT_BAD_NO_PASSWORD)));
		}

		public static Error GetError(string password)
		{
			if (instance == null)
			{
				instance = new PasswordError();
			}
			// Rules run in this order and stop at the first failure: empty, no uppercase, no
			// digit, too long, too short, non-Latin character. E.g. "abc" reports the missing
			// uppercase letter, not its length.
			if (string.IsNullOrEmpty(password))
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.Empty);
			}
			if (!password.Any(r => char.IsUpper(r)))
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.Uppercase);
			}
			if (!password.Any(r => char.IsDigit(r)))
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.Number);
			}
			if (password.Length > SettingsProvider.Instance.MaxPasswordLength)
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.LengthMax);
			}
			if (password.Length < SettingsProvider.Instance.MinPasswordLength)
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.LengthMin);
			}
			// char.IsUpper also accepts non-Latin capitals such as 'É', so a password using them
			// is rejected only here.
			if (password.Any(r => !IsBasicLetter(r)))
			{
				return instance.errors.FirstOrDefault(r => r.type == ErrorType.Latin);
			}

			return null;
		}

		/// <summary>
		/// ASCII letters pass, and so does anything char.IsDigit accepts, which includes decimal
		/// digits from other scripts.
		/// </summary>
		static bool IsBasicLetter (char c) {
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || char.IsDigit (c);
		}
	}
}
