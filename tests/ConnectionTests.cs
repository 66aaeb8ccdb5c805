/*
 * Checks Connection against a real loopback socket whose server end the test writes to directly.
 * Frame builds raw reply bytes, Open connects a fresh Connection, and ReadFor pumps ReadData until
 * a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The game's TCP connection: reply frames as the server writes them, whatever way the network cuts them.
public class ConnectionTests
{
	static byte[] Frame(short code, short error, string body)
	{
		byte[] text = Encoding.UTF8.GetBytes(body);
		// Layout: 0x0C, code and error as shorts, body length as an int, then UTF-8 body; Frame(5,
		// 0, "{\"a\":1}") is 9 header bytes plus 7 body bytes.
		return new byte[] { 0x0C }.Concat(BitConverter.GetBytes(code)).Concat(BitConverter.GetBytes(error)).Concat(BitConverter.GetBytes(text.Length)).Concat(text).ToArray();
	}

	// Connects a Connection to a local listener and hands back the server's end.
	static Socket Open(Connection connection)
	{
		// Port 0 lets the system pick a free port, which the record then names.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		ConnectionSettings.Record = new ConnectionRecord(new List<string> { "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port }, "test", "", "", "");
		connection.Connect();
		Socket server = listener.AcceptSocket();
		listener.Stop();
		return server;
	}

	static void ReadFor(Connection connection, Func<bool> done)
	{
		// At most 200 polls 5 ms apart; a condition never true runs all of them.
		for (int i = 0; i < 200 && !done(); i++)
		{
			connection.ReadData();
			Thread.Sleep(5);
		}
	}

	[Fact]
	public void SplitAndJoinedFramesEachReachTheReadActionsInOrder()
	{
		Connection connection = new Connection();
		List<RawResponce> got = new List<RawResponce>();
		connection.AddReadAction(got.Add);
		using (Socket server = Open(connection))
		{
			byte[] first = Frame(5, 0, "{\"a\":1}"), second = Frame(7, 1, "{\"version\":2}");
			// Only 4 of the 9 header bytes, so nothing may be delivered yet.
			server.Send(first.Take(4).ToArray());
			ReadFor(connection, () => false);
			Assert.Empty(got);
			// The first frame's rest and the whole second frame arrive in one send.
			server.Send(first.Skip(4).Concat(second).ToArray());
			ReadFor(connection, () => got.Count == 2);
		}
		Assert.Equal(new short[] { 5, 7 }, got.Select(r => r.MessageCode));
		Assert.Equal("{\"version\":2}", got[1].Message);
		Assert.True(got[1].SettingsNeedToBeUpdated);
	}

	[Fact]
	public void ABrokenFrameOrAClosedSocketStopsTheConnection()
	{
		// Run twice: bytes that aren't a frame, then a closed server end.
		foreach (bool garbage in new[] { true, false })
		{
			Connection connection = new Connection();
			bool stopped = false;
			connection.OnConnectionForceStopped += () => stopped = true;
			using (Socket server = Open(connection))
			{
				if (garbage)
					server.Send(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
				else
					server.Close();
				ReadFor(connection, () => stopped);
			}
			Assert.True(stopped);
			Assert.False(connection.IsConnected);
		}
	}
}
