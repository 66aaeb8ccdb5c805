/*
 * Opens a server connection, reconnects whenever it is force-stopped, and reads incoming data once
 * a second, while an on-screen button sends a prebuilt ping request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TestConnection : MonoBehaviour
{
	Connection mainConnection;

	void Awake()
	{
		mainConnection = new Connection();
		mainConnection.OnConnectionForceStopped += () =>
		{
			Debug.Log("connection fail");

			mainConnection.Connect();
		};

		mainConnection.Connect();

		pingPongRequest = new ServerRequest(ServerRequestsCodes.Ping, "{\"id\": 1}", null, null, ServerRequestType.PinPong).Request;

		StartCoroutine(ReadData());
	}

	bool down;

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 70, 50, 30), "Click"))
		{
			if (!down)
			{
				mainConnection.SendData(pingPongRequest);
			}
			down = true;
		}
		else
		{
			// Any OnGUI pass without a click resets the flag, so it only blocks a send on
			// back-to-back passes that both report the click.
			down = false;
		}
	}

	private byte[] pingPongRequest;

	IEnumerator ReadData()
	{
		// The loop ends once the connection reports disconnected, and the reconnect handler in
		// Awake does not restart it.
		while (mainConnection.IsConnected)
		{
			mainConnection.ReadData();
			yield return new WaitForSeconds(1);
		}
	}
}
