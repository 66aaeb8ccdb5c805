/*
 * Holds one named server entry from the connection JSON: its TCP address strings plus logging,
 * redirect and payment-panel addresses. Records are built either directly or by Parse from a
 * LitJson object.
 */
using System.Collections.Generic;
using LitJson;

public class ConnectionRecord
{
	public List<string> addressesAndPorts;

	public string name;

	public string serverAddressLogs;

	public string fbRedirect;

	public string paymentPanel;

	public ConnectionRecord()
	{
	}

	public ConnectionRecord(List<string> addressesAndPorts, string name, string serverAddressLogs, string fbRedirect, string paymentPanel)
	{
		this.addressesAndPorts = addressesAndPorts;
		this.name = name;
		this.serverAddressLogs = serverAddressLogs;
		this.fbRedirect = fbRedirect;
		this.paymentPanel = paymentPanel;
	}

	public static ConnectionRecord Parse(string name, JsonData jSetting)
	{
		// A null value becomes an empty string. Note that the JSON key userPanel fills the
		// paymentPanel field.
		string facebookRedirect = ((jSetting["facebookRedirect"] == null) ? string.Empty : ((string)jSetting["facebookRedirect"]));
		string logsAddress = ((jSetting["serverAddressLogs"] == null) ? string.Empty : ((string)jSetting["serverAddressLogs"]));
		string userPanel = ((jSetting["userPanel"] == null) ? string.Empty : ((string)jSetting["userPanel"]));
		// The tcp entry is read as an array, and each element is cast to a string and kept in
		// order.
		JsonData tcpData = jSetting["tcp"];
		List<string> addresses = new List<string>(tcpData.Count);
		foreach (JsonData item in tcpData)
		{
			addresses.Add((string)item);
		}
		return new ConnectionRecord(addresses, name, logsAddress, facebookRedirect, userPanel);
	}
}
