// Stands in for the game server: keeps the players in memory and answers the client's TCP requests and HTTP calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
	/// <summary>
	/// One handler per request code: it gets the session and the request body, and returns the reply.
	/// </summary>
	public delegate Reply Handler(Session session, JsonNode body);

	public class Reply
	{
		public short Error;
		public string Body;

		public Reply(string body, short error = 0)
		{
			Body = body;
			Error = error;
		}

		public static Reply Ok(JsonNode body) { return new Reply(body.ToJsonString()); }
		public static Reply Fail(short error, string message) { return new Reply(message, error); }
	}

	public class GameServer
	{
		public int HttpPort { get; private set; }
		public int TcpPort { get; private set; }

		/// <summary>
		/// When not 0, every sign-in and sign-up is answered with this error code
		/// (Errors.Maintenance, Ban, UnsupportedClientVersion, BusyAccount ...).
		/// </summary>
		public short SignInError;

		/// <summary>
		/// Client versions that the connection json lists; PublicVariables.ClientVersion (characters 1-4
		/// of Application.version, "v1.00" by default) must be one.
		/// </summary>
		public List<string> SupportedVersions = new List<string> { "1.00" };

		/// <summary>
		/// Names of the accounts that sign in as admins (the cheats, the tutorial's skip); none unless set.
		/// </summary>
		public List<string> Admins = new List<string>();

		public readonly Settings Settings;
		public readonly object Lock = new object();
		public readonly List<Player> Players = new List<Player>();
		public readonly List<Session> Sessions = new List<Session>();
		public readonly List<string> Logs = new List<string>();
		public readonly Dictionary<Code, Handler> Handlers = new Dictionary<Code, Handler>();
		public readonly List<FriendRequest> FriendRequests = new List<FriendRequest>();
		public readonly List<ArenaEntry> Arena = new List<ArenaEntry>();
		/// <summary>
		/// Each rating division's jackpot pool ({"coins", "diamonds", "peds"}) by division id; none at start.
		/// </summary>
		public readonly Dictionary<int, JsonObject> Jackpots = new Dictionary<int, JsonObject>();
		/// <summary>
		/// The store receipt tokens already credited.
		/// </summary>
		public readonly HashSet<string> Receipts = new HashSet<string>();
		public TimeSpan SeasonLength = TimeSpan.FromDays(7);
		public Season Season;

		private TcpListener tcp;
		private HttpFront http;
		private volatile bool stopped;

		private GameServer()
		{
			Settings = Settings.Load();
			AccountHandlers.Register(this);
			PetHandlers.Register(this);
			BusinessHandlers.Register(this);
			FriendHandlers.Register(this);
			ShopHandlers.Register(this);
			QuestHandlers.Register(this);
			LibraryHandlers.Register(this);
			SettingsHandlers.Register(this);
			ArenaHandlers.Register(this);
			FightHandlers.Register(this);
			CityHandlers.Register(this);
		}

		public static GameServer Start(int httpPort, int tcpPort)
		{
			var server = new GameServer();
			server.tcp = new TcpListener(IPAddress.Loopback, tcpPort);
			server.tcp.Start();
			server.TcpPort = ((IPEndPoint)server.tcp.LocalEndpoint).Port;
			server.http = new HttpFront(server, httpPort);
			server.HttpPort = server.http.Port;
			new Thread(server.AcceptLoop) { IsBackground = true, Name = "tcp accept" }.Start();
			return server;
		}

		public void Stop()
		{
			stopped = true;
			tcp.Stop();
			http.Stop();
			lock (Lock)
			{
				foreach (Session session in Sessions.ToArray())
				{
					session.Close();
				}
			}
		}

		private void AcceptLoop()
		{
			while (!stopped)
			{
				TcpClient client;
				try
				{
					client = tcp.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				var session = new Session(this, client);
				lock (Lock)
				{
					Sessions.Add(session);
				}
				session.Start();
			}
		}

		/// <summary>
		/// Runs under Lock. Settings first: a client whose settings version differs gets errorCode 1
		/// and the settings, then re-sends the request (a ping never gets them: the client's queue is
		/// empty then).
		/// </summary>
		public Reply Handle(Session session, Code code, int settingsVersion, string body)
		{
			BusinessHandlers.UpdateSeason(this);
			if (code != Code.Ping && settingsVersion != Settings.Version)
			{
				return new Reply(Settings.Text, 1);
			}
			Handler handler;
			if (!Handlers.TryGetValue(code, out handler))
			{
				return Reply.Fail(Errors.ServerFail, "the server stand-in does not answer " + code);
			}
			JsonNode json = string.IsNullOrEmpty(body) ? new JsonObject() : JsonNode.Parse(body);
			return handler(session, json);
		}

		public Player FindPlayer(Func<Player, bool> match)
		{
			foreach (Player player in Players)
			{
				if (match(player))
				{
					return player;
				}
			}
			return null;
		}
	}
}
