// Stands in for UnityEngine.Debug and UnityException: log lines go to stderr (or the file named by GAME_LOG).
using System;
using System.IO;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}

	public static class Debug
	{
		static readonly object s_lock = new object();
		static TextWriter s_out;

		static void Write(string level, object message)
		{
			string text = message is Exception ? message.ToString() : message == null ? "Null" : message.ToString();
			lock (s_lock)
			{
				if (s_out == null)
				{
					string file = Environment.GetEnvironmentVariable("GAME_LOG");
					s_out = string.IsNullOrEmpty(file) ? Console.Error : TextWriter.Synchronized(new StreamWriter(file, true) { AutoFlush = true });
				}
				s_out.WriteLine("[" + level + "] " + text);
			}
			StandIn.Host.Logged?.Invoke(level, text);
		}

		/// <summary>
		/// Unity's overloads with a context object, and LogFormat, are absent here.
		/// </summary>
		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
	}
}
