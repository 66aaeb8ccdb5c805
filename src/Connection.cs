using System;
using System.Collections.Generic;
using System.Net.Sockets;

/// <summary>
/// TCP client of the game server. Reply frame, little-endian like the request frame:
/// [byte 12][Int16 message code][Int16 error code][Int32 body length][UTF-8 body].
/// ReadData runs on the caller's (main) thread and never blocks; a frame may arrive split across
/// calls, or several in one.
/// </summary>
public class Connection
{
	private const byte HEADER_KEY = 12;
	private const int HEADER_LENGTH = 9;
	private const int CONNECT_TIMEOUT_MS = 3000;

	private TcpClient client;
	private NetworkStream stream;
	private bool connected;
	private byte[] buffer = new byte[8192];
	private int buffered;
	private readonly List<Action<RawResponce>> readActions = new List<Action<RawResponce>>();

	/// <summary>
	/// Raised when the socket drops without Disconnect being called.
	/// </summary>
	public event Action OnConnectionForceStopped;

	public bool IsConnected
	{
		get { return connected && client != null && client.Connected; }
	}

	public void AddReadAction(Action<RawResponce> action)
	{
		readActions.Add(action);
	}

	public void RemoveReadAction(Action<RawResponce> action)
	{
		readActions.Remove(action);
	}

	/// <summary>
	/// Blocks until connected to the first address of the chosen server that answers, or all failed.
	/// </summary>
	public void Connect()
	{
		Disconnect();
		foreach (string address in ConnectionSettings.Record.addressesAndPorts)
		{
			int colon = address.LastIndexOf(':');
			var tcp = new TcpClient();
			try
			{
				if (tcp.ConnectAsync(address.Substring(0, colon), int.Parse(address.Substring(colon + 1))).Wait(CONNECT_TIMEOUT_MS))
				{
					client = tcp;
					client.NoDelay = true;
					stream = client.GetStream();
					connected = true;
					return;
				}
			}
			catch (Exception ex)
			{
				Logger.Log(LogMode.Warning, LoggerLogType.Network, "connect to ", address, " failed: ", ex.Message);
			}
			tcp.Close();
		}
	}

	public void Disconnect()
	{
		connected = false;
		buffered = 0;
		if (client != null)
		{
			client.Close();
		}
		client = null;
		stream = null;
	}

	public void SendData(byte[] data)
	{
		if (stream == null)
		{
			return;
		}
		try
		{
			stream.Write(data, 0, data.Length);
		}
		catch (Exception ex)
		{
			ForceStop(ex);
		}
	}

	public void ReadData()
	{
		if (!IsConnected)
		{
			return;
		}
		try
		{
			while (client.Available > 0)
			{
				if (buffered == buffer.Length)
				{
					Array.Resize(ref buffer, buffer.Length * 2);
				}
				buffered += stream.Read(buffer, buffered, Math.Min(buffer.Length - buffered, client.Available));
			}
			// Readable with nothing to read means the server closed the socket.
			if (client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
			{
				ForceStop(null);
				return;
			}
		}
		catch (Exception ex)
		{
			ForceStop(ex);
			return;
		}

		// A read action may disconnect or reconnect; parsing stops with the socket it began on.
		TcpClient current = client;
		int offset = 0;
		while (connected && client == current && buffered - offset >= HEADER_LENGTH)
		{
			if (buffer[offset] != HEADER_KEY)
			{
				ForceStop(new Exception("bad frame header " + buffer[offset]));
				return;
			}
			short messageCode = BitConverter.ToInt16(buffer, offset + 1);
			short errorCode = BitConverter.ToInt16(buffer, offset + 3);
			int length = BitConverter.ToInt32(buffer, offset + 5);
			if (buffered - offset - HEADER_LENGTH < length)
			{
				break;
			}
			byte[] body = new byte[length];
			Array.Copy(buffer, offset + HEADER_LENGTH, body, 0, length);
			offset += HEADER_LENGTH + length;
			var responce = new RawResponce(errorCode, messageCode, body);
			foreach (var action in readActions.ToArray())
			{
				action(responce);
			}
		}
		if (connected && client == current && offset > 0)
		{
			Array.Copy(buffer, offset, buffer, 0, buffered - offset);
			buffered -= offset;
		}
	}

	private void ForceStop(Exception reason)
	{
		Logger.Log(LogMode.Warning, LoggerLogType.Network, "connection lost ", reason);
		Disconnect();
		if (OnConnectionForceStopped != null)
		{
			OnConnectionForceStopped();
		}
	}
}
