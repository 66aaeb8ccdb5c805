/// <summary>
/// Fetches fight log entries of a single type, one page at a time.
/// </summary>
public class LogsManagement
{
	public static void GetLogs(FightLogType type,int drop, int take, Callbacks.LogsCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		// The JSON is built by hand. The enum goes in as its name string, and drop and take go in
		// as unquoted numbers, e.g. {"fightType": "X", "drop": 20, "take": 10}.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.FightLog, "{\"fightType\": \"" + type.ToString() + "\", \"drop\": " + drop + ", \"take\": " + take + "}",
			responceOk => 
			{
				var data = FightLogResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke(data);
			},
			responceFail => 
			{
				if (calbackFail != null) calbackFail.Invoke(responceFail);
			});
	}
}
