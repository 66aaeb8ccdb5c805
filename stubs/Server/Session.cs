// Stands in for one client's connection on the game server: reads request frames, writes reply frames.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServerStandIn
{
	/// <summary>
	/// Request frame (src/ServerRequest.cs): [byte 12][Int16 code][Int32 settings version][Int32 body length][UTF-8 body].
	/// Reply frame (src/Connection.cs):      [byte 12][Int16 code][Int16 error code][Int32 body length][UTF-8 body].
	/// All little-endian.
	/// </summary>
	public class Session
	{
		private const byte HEADER_KEY = 12;

		public readonly GameServer Server;
		public Player Player;

		private readonly TcpClient client;
		private readonly NetworkStream stream;
		private readonly object writeLock = new object();

		public Session(GameServer server, TcpClient client)
		{
			Server = server;
			this.client = client;
			client.NoDelay = true;
			stream = client.GetStream();
		}

		public void Start()
		{
			new Thread(ReadLoop) { IsBackground = true, Name = "session" }.Start();
		}

		public void Close()
		{
			client.Close();
		}

		/// <summary>
		/// A message the client did not ask for (an "anytime" reply), e.g. to a friend's session.
		/// </summary>
		public void Push(Code code, string body)
		{
			Send(code, 0, body);
		}

		private void Send(Code code, short error, string body)
		{
			byte[] bodyBytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
			byte[] frame = new byte[9 + bodyBytes.Length];
			frame[0] = HEADER_KEY;
			BitConverter.GetBytes((short)code).CopyTo(frame, 1);
			BitConverter.GetBytes(error).CopyTo(frame, 3);
			BitConverter.GetBytes(bodyBytes.Length).CopyTo(frame, 5);
			bodyBytes.CopyTo(frame, 9);
			lock (writeLock)
			{
				try
				{
					stream.Write(frame, 0, frame.Length);
				}
				catch (Exception)
				{
					Close();
				}
			}
		}

		private void ReadLoop()
		{
			byte[] header = new byte[11];
			try
			{
				while (ReadExactly(header))
				{
					if (header[0] != HEADER_KEY)
					{
						break;
					}
					var code = (Code)BitConverter.ToInt16(header, 1);
					int settingsVersion = BitConverter.ToInt32(header, 3);
					byte[] body = new byte[BitConverter.ToInt32(header, 7)];
					if (!ReadExactly(body))
					{
						break;
					}
					Reply reply;
					lock (Server.Lock)
					{
						try
						{
							reply = Server.Handle(this, code, settingsVersion, Encoding.UTF8.GetString(body));
						}
						catch (Exception ex)
						{
							reply = Reply.Fail(Errors.ServerFail, code + ": " + ex.Message);
						}
					}
					if (reply != null)
					{
						Send(code, reply.Error, reply.Body);
					}
				}
			}
			catch (Exception)
			{
			}
			lock (Server.Lock)
			{
				Server.Sessions.Remove(this);
				if (Player != null && Player.Session == this)
				{
					Player.Session = null;
					Player.LastAction = DateTime.UtcNow;
					// A player who drops off leaves the arena's queue, as leaving it would.
					ArenaHandlers.Leave(Server, Player, true);
				}
			}
			Close();
		}

		private bool ReadExactly(byte[] buffer)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n == 0)
				{
					return false;
				}
				read += n;
			}
			return true;
		}
	}
}
