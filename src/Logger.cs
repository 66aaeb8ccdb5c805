using System.Text;
using UnityEngine;

namespace TORTELIX.Utils
{
	/// <summary>
	/// Writes each line to the Unity console and keeps the latest lines as text, which the support
	/// and error reports send along (LogInStr).
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// Only the last this many characters are kept, so a long session does not grow the text
		/// without end.
		/// </summary>
		private const int MaxKeptLength = 30000;

		private static readonly StringBuilder log = new StringBuilder();

		public static string LogInStr
		{
			get { return log.ToString(); }
		}

		/// <summary>
		/// The parts are joined with nothing between them, e.g. (effect.id, " skipped").
		/// </summary>
		public static void Log(LogMode mode, LoggerLogType type, params object[] parts)
		{
			var line = new StringBuilder();
			line.Append('[').Append(mode).Append("][").Append(type).Append("] ");
			foreach (var part in parts)
				line.Append(part);
			string text = line.ToString();

			switch (mode)
			{
				case LogMode.Warning:
					Debug.LogWarning(text);
					break;
				case LogMode.Error:
					Debug.LogError(text);
					break;
				default:
					Debug.Log(text);
					break;
			}

			log.AppendLine(text);
			if (log.Length > MaxKeptLength)
				log.Remove(0, log.Length - MaxKeptLength);
		}
	}
}
