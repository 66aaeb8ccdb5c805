// Stands in for the game's server machines: starts the HTTP front and the TCP game server on this machine.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServerStandIn
{
	public static class Program
	{
		/// <summary>
		/// Server [httpPort] [tcpPort] [--block errorCode] [--season-seconds N] [--versions v1,v2] [--admins name1,name2]; ports default to GAME_HTTP_PORT /
		/// GAME_TCP_PORT, else 8080 and 7777.
		/// </summary>
		public static void Main(string[] args)
		{
			int httpPort = args.Length > 0 && !args[0].StartsWith("--") ? int.Parse(args[0]) : EnvPort("GAME_HTTP_PORT", 8080);
			int tcpPort = args.Length > 1 && !args[1].StartsWith("--") ? int.Parse(args[1]) : EnvPort("GAME_TCP_PORT", 7777);
			GameServer server = GameServer.Start(httpPort, tcpPort);
			int block = Array.IndexOf(args, "--block");
			if (block >= 0)
			{
				server.SignInError = short.Parse(args[block + 1]);
			}
			int season = Array.IndexOf(args, "--season-seconds");
			if (season >= 0)
			{
				server.SeasonLength = TimeSpan.FromSeconds(int.Parse(args[season + 1]));
			}
			int versions = Array.IndexOf(args, "--versions");
			if (versions >= 0)
			{
				server.SupportedVersions = new List<string>(args[versions + 1].Split(','));
			}
			int admins = Array.IndexOf(args, "--admins");
			if (admins >= 0)
			{
				server.Admins = new List<string>(args[admins + 1].Split(','));
			}
			Console.WriteLine("game server: http://127.0.0.1:{0} (set http_proxy to it), tcp 127.0.0.1:{1}", server.HttpPort, server.TcpPort);
			Console.Out.Flush();
			Thread.Sleep(Timeout.Infinite);
		}

		private static int EnvPort(string name, int fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : int.Parse(value);
		}
	}
}
