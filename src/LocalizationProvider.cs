using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's texts by key in each language, read from Resources/Localization/&lt;language&gt;.
/// A key missing in the current language falls back to English, then to an empty string.
/// </summary>
public class LocalizationProvider
{
	public enum LanguageKey
	{
		EN,
		UA
	}

	public static LocalizationProvider Instance = new LocalizationProvider();

	/// <summary>
	/// Raised when the texts are loaded or the language changes.
	/// </summary>
	public static event Action SettingsUpdated;

	public int currentVersion;

	private readonly Dictionary<LanguageKey, Dictionary<string, string>> texts = new Dictionary<LanguageKey, Dictionary<string, string>>();

	private static LanguageKey currentLanguage = LanguageKey.EN;

	/// <summary>
	/// Setting it stores the language in the current profile and refreshes every text.
	/// </summary>
	public static LanguageKey CurrentLanguage
	{
		get { return currentLanguage; }
		set
		{
			currentLanguage = value;
			Profile.ProfileManager.Language = value;
			RaiseUpdated();
		}
	}

	public static string KeyToName(LanguageKey key)
	{
		switch (key)
		{
			case LanguageKey.UA:
				return "Українська";
			default:
				return "English";
		}
	}

	/// <summary>
	/// Back to English without touching the profile (used when there is none, or on logout).
	/// </summary>
	public static void SetDefaultLanguage()
	{
		currentLanguage = LanguageKey.EN;
		RaiseUpdated();
	}

	/// <summary>
	/// Reads the texts of every language on the host's next frame, then raises SettingsUpdated and
	/// calls onLoaded.
	/// </summary>
	public static void Load(MonoBehaviour host, Action onLoaded)
	{
		host.StartCoroutine(Instance.LoadTexts(onLoaded));
	}

	private IEnumerator LoadTexts(Action onLoaded)
	{
		yield return null;
		foreach (LanguageKey language in (LanguageKey[])Enum.GetValues(typeof(LanguageKey)))
		{
			TextAsset asset = Resources.Load<TextAsset>("Localization/" + language);
			if (asset == null)
			{
				Logger.Log(LogMode.Error, LoggerLogType.Settings, "no localization for ", language);
				continue;
			}
			JsonData json = JsonMapper.ToObject(asset.text);
			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (KeyValuePair<string, JsonData> item in json["strings"])
			{
				strings[item.Key] = (string)item.Value;
			}
			texts[language] = strings;
			if (language == LanguageKey.EN)
				currentVersion = (int)json["version"];
		}
		RaiseUpdated();
		if (onLoaded != null)
			onLoaded();
	}

	public static string GetString(StringKey key)
	{
		return GetString(key.ToString());
	}

	public static string GetString(StringKey key, params object[] args)
	{
		return string.Format(GetString(key.ToString()), args);
	}

	public static string GetString(string key)
	{
		string text;
		Dictionary<string, string> strings;
		if (Instance.texts.TryGetValue(currentLanguage, out strings) && strings.TryGetValue(key, out text))
			return text;
		if (Instance.texts.TryGetValue(LanguageKey.EN, out strings) && strings.TryGetValue(key, out text))
			return text;
		return string.Empty;
	}

	private static void RaiseUpdated()
	{
		if (SettingsUpdated != null)
			SettingsUpdated();
	}
}
