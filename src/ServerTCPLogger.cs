using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends a support report (what happened, the battle log, the client log) to the logs address
/// that the connection json names, as a JSON POST.
/// </summary>
public static class ServerTCPLogger
{
	public static void SendDataToServer(string header, string body, string log, int errorCode = -1)
	{
		if (ConnectionSettings.Record == null || string.IsNullOrEmpty(ConnectionSettings.Record.serverAddressLogs))
		{
			return;
		}
		var report = new Dictionary<string, object>();
		report.Add("header", header);
		report.Add("body", body);
		report.Add("log", log);
		report.Add("errorCode", errorCode);
		report.Add("accountId", Account.Instance.ID);
		report.Add("clientVersion", PublicVariables.ClientVersion);
		var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
		new WWW(ConnectionSettings.Record.serverAddressLogs, Encoding.UTF8.GetBytes(JsonParser.Encode(report)), headers);
	}
}
