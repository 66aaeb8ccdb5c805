// Stands in for UnityEngine.Application (data folder from GAME_DATA_DIR, version from StandIn.Host.Version, legacy level loading) and its enums.
using System;
using System.IO;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "GameData" : dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string version { get { return Host.Version; } }

		/// <summary>
		/// Fixed at LinuxPlayer here; Unity reports the running platform.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit() { Host.QuitRequested = true; }

		/// <summary>
		/// Only logs and records the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); Host.OpenedUrl = url; }

		public static AsyncOperation LoadLevelAsync(string levelName) { return SceneManager.LoadSceneAsync(levelName); }

		public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
	}
}
