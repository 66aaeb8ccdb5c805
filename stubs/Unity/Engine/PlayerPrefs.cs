// Stands in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json in the data folder (GAME_DATA_DIR), written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		// key -> [type ("int" or "string"), value]
		static Dictionary<string, string[]> s_prefs;
		static readonly object s_lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string[]> Prefs
		{
			get
			{
				if (s_prefs == null)
				{
					string path = FilePath;
					s_prefs = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) : null;
					s_prefs = s_prefs ?? new Dictionary<string, string[]>();
				}
				return s_prefs;
			}
		}

		internal static void Reset() { lock (s_lock) s_prefs = null; }

		static string Get(string key, string type)
		{
			lock (s_lock)
			{
				string[] v;
				return Prefs.TryGetValue(key, out v) && v[0] == type ? v[1] : null;
			}
		}

		static void Set(string key, string type, string value)
		{
			lock (s_lock)
			{
				Prefs[key] = new[] { type, value };
				// The file is written on every change, unlike Unity, which keeps changes in memory
				// until Save or quit.
				Save();
			}
		}

		public static bool HasKey(string key) { lock (s_lock) return Prefs.ContainsKey(key); }

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "int");
			return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static void DeleteKey(string key)
		{
			lock (s_lock)
			{
				Prefs.Remove(key);
				Save();
			}
		}

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				Prefs.Clear();
				Save();
			}
		}

		public static void Save()
		{
			lock (s_lock)
			{
				string path = FilePath, tmp = path + ".tmp";
				File.WriteAllText(tmp, JsonSerializer.Serialize(Prefs));
				File.Move(tmp, path, true);
			}
		}
	}
}
