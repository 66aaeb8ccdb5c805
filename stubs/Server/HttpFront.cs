// Stands in for the game's web side (admin-prod.example): the connection json, the user panel (news, password restore) and the support-log sink.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
	/// <summary>
	/// A small HTTP/1.1 server; it takes the proxy form of a request too (an absolute URI in the
	/// request line), since the client reaches http://admin-prod.example through http_proxy.
	/// </summary>
	public class HttpFront
	{
		public const string HOST = "http://admin-prod.example";
		public const string USER_PANEL = HOST + "/user";
		public const string LOGS = HOST + "/api/v1/logs";

		public readonly int Port;
		private readonly GameServer server;
		private readonly TcpListener listener;

		public HttpFront(GameServer server, int port)
		{
			this.server = server;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(AcceptLoop) { IsBackground = true, Name = "http accept" }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "http" }.Start();
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					string[] requestLine = ReadLine(stream).Split(' ');
					int length = 0;
					string line;
					while ((line = ReadLine(stream)) != string.Empty)
					{
						if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						{
							length = int.Parse(line.Substring(15).Trim());
						}
					}
					byte[] body = new byte[length];
					for (int read = 0; read < length;)
					{
						int n = stream.Read(body, read, length - read);
						if (n == 0) break;
						read += n;
					}
					string target = requestLine[1];
					string path = Uri.UnescapeDataString(target.StartsWith("http") ? new Uri(target).AbsolutePath : target.Split('?')[0]);
					int status = 200;
					string answer = Route(requestLine[0], path, Encoding.UTF8.GetString(body), ref status);
					byte[] answerBytes = Encoding.UTF8.GetBytes(answer);
					string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
						status, status == 200 ? "OK" : "Not Found", answerBytes.Length);
					byte[] headBytes = Encoding.ASCII.GetBytes(head);
					stream.Write(headBytes, 0, headBytes.Length);
					stream.Write(answerBytes, 0, answerBytes.Length);
				}
				catch (Exception)
				{
				}
			}
		}

		private string Route(string method, string path, string body, ref int status)
		{
			if (path == "/api/v1/connection/json")
			{
				var versions = new JsonArray();
				foreach (string version in server.SupportedVersions)
				{
					versions.Add(version);
				}
				var prod = new JsonObject
				{
					["tcp"] = new JsonArray("127.0.0.1:" + server.TcpPort),
					["serverAddressLogs"] = LOGS,
					["facebookRedirect"] = null,
					["userPanel"] = USER_PANEL
				};
				return new JsonObject { ["supportedVersions"] = versions, ["servers"] = new JsonObject { ["prod"] = prod } }.ToJsonString();
			}
			if (path == "/user/news")
			{
				lock (server.Lock)
				{
					return BusinessHandlers.News(server).ToJsonString();
				}
			}
			if (path.StartsWith("/user/beginRestorePassword/"))
			{
				string email = path.Substring("/user/beginRestorePassword/".Length);
				lock (server.Lock)
				{
					if (server.FindPlayer(p => p.Email != string.Empty && p.Email == email) != null)
					{
						return "{}";
					}
				}
			}
			if (method == "POST" && path == "/api/v1/logs")
			{
				lock (server.Lock)
				{
					server.Logs.Add(body);
				}
				return "{}";
			}
			status = 404;
			return "{}";
		}

		private static string ReadLine(Stream stream)
		{
			var line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != -1 && b != '\n')
			{
				if (b != '\r') line.Append((char)b);
			}
			return line.ToString();
		}
	}
}
