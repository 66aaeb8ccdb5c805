// Stands in for the server's game settings: the same settings file that the client ships under src/Resources.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	public class Settings
	{
		/// <summary>
		/// The one place that names the settings file (linked from src/Resources into the output).
		/// </summary>
		public const string FILE = "Resources/Settings/settings.json";

		/// <summary>
		/// The file's text, sent as is with errorCode 1 to a client whose settings are outdated.
		/// </summary>
		public string Text;
		public int Version;
		public JsonNode Data;

		public static Settings Load()
		{
			var settings = new Settings();
			string path = Path.Combine(AppContext.BaseDirectory, FILE);
			settings.Text = File.Exists(path) ? File.ReadAllText(path) : "{\"version\":1}";
			settings.Data = JsonNode.Parse(settings.Text);
			settings.Version = (int)settings.Data["version"];
			return settings;
		}
	}
}
