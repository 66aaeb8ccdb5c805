/// <summary>
/// Fetches leaderboard data. The request carries no parameters.
/// </summary>
public class LeaderboardsManagement
{
	public static void GetLogs(Callbacks.LeaderboardsCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		// An empty JSON object is sent because the request takes no filters.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.Leaderboards, "{}",
			responceOk => 
			{
				var data = LeaderboardResopnce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke(data);
			},
			responceFail => 
			{
				if (calbackFail != null) calbackFail.Invoke(responceFail);
			});
	}
}
