// Stands in for UnityEngine.SystemInfo, Handheld, Network/NetworkPlayer and AndroidJavaObject (calls logged) on a desktop machine.
using System;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "StandIn Device"; } }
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

	// The Java side (an Android plug-in's activity) is not here: each call is logged, as the device's log would show it.
	public class AndroidJavaObject : IDisposable
	{
		readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Call(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaObject " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
		}

		public void Dispose() { }
	}
}
