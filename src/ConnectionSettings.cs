/// <summary>
/// The server record chosen from the connection json: the TCP addresses that Connection dials, the
/// logs address that ServerTCPLogger posts to, and the user panel's base URL.
/// </summary>
public static class ConnectionSettings
{
	/// <summary>
	/// Key of the chosen record in the connection json; the reconnect looks the record up again by it.
	/// </summary>
	public static string ServerName = string.Empty;

	public static string ConnectionName = string.Empty;

	public static string UserPanel = string.Empty;

	public static ConnectionRecord Record;

	public static void ProcessConnectionSettings(ConnectionRecord record, string name)
	{
		Record = record;
		ServerName = name;
		ConnectionName = name + " " + string.Join(", ", record.addressesAndPorts);
		UserPanel = record.paymentPanel;
	}
}
