// Stands in for UnityEngine.SystemInfo, Handheld, Network/NetworkPlayer and AndroidJavaObject on a desktop machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "StandIn Device"; } }

		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }

		// Kept in the data folder, so a second client with its own folder is another device.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device-id");
				if (File.Exists(path)) return File.ReadAllText(path).Trim();
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Path.GetFullPath(Application.persistentDataPath)));
				string id = Convert.ToHexString(hash).ToLowerInvariant();
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(path, id);
				return id;
			}
		}
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public sealed class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return true; }
	}

	public sealed class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public struct NetworkPlayer
	{
		public string ipAddress { get { return "127.0.0.1"; } }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }

		public void Dispose() { }
	}
}
