/*
 * Sends quest actions to the server with request bodies built by string concatenation instead of
 * JsonParser. Ids are wrapped in quotes, numbers are appended as text, and the pet list is joined
 * by ListToString. Each success handler replaces Account.Instance.Info with the parsed account
 * before calling calbackOk. Each failure handler first runs the response through
 * ErrorResponce.GetData and passes that result, not the raw response, to calbackFail. Null
 * callbacks are skipped.
 */
using System.Collections.Generic;
using System.Text;

public class QuestsManagement
{
	/// <summary>
	/// Sends the empty object "{}" and reads the reply only as an account record.
	/// </summary>
	public static void GenerateQuests(Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GenerateQuests, "{}",
			responceOk => 
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			}, 
			responceFail => 
			{
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}

	/// <summary>
	/// Joins items as quoted, comma-separated text without brackets. For ["a","b"] the loop builds
	/// "a","b", with a trailing comma that is then dropped. An empty list returns an empty string,
	/// so the request carries petIds: []. A null list throws in the foreach before anything is
	/// sent.
	/// </summary>
	private static string ListToString(List<string> list)
	{
		var sb = new StringBuilder();
		foreach (var item in list)
		{
			sb.Append("\"").Append(item).Append("\"").Append(",");
		}
		// This guard is needed because removing a character from an empty builder would throw
		// ArgumentOutOfRangeException.
		if (sb.Length > 0)
		{
			sb.Remove(sb.Length - 1, 1);
		}
		return sb.ToString();
	}
	
	public static void StartQuest(string id, List<string> pets, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{

		// The square brackets are added here because ListToString returns only the inner items.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartQuest, "{\"questId\": \"" + id + "\", \"petIds\": [" + ListToString(pets) + "]}",
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			},
			responceFail =>
			{
				// Failure responses pass through ErrorResponce.GetData here too, unlike in the pet
				// and friend calls.
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}

	public static void CancelQuest(string id, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CancelQuest, "{\"questId\": \"" + id + "\"}",
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			},
			responceFail =>
			{
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}

	public static void CompleteQuest(string id, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CompleteQuest, "{\"questId\": \"" + id + "\"}",
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			},
			responceFail =>
			{
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}

	public static void RemoveQuest(string id, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RemoveQuest, "{\"questId\": \"" + id + "\"}",
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			},
			responceFail =>
			{
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}
	
	/// <summary>
	/// For id q1 and timeLeft 90, the body is {"questId": "q1", "clientTimeLeft":90}, with timeLeft
	/// appended as its decimal text.
	/// </summary>
	public static void SpeedUpQuest(string id,long timeLeft, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SpeedUpQuest, 
			"{\"questId\": \"" + id + "\", \"clientTimeLeft\":" + timeLeft + "}",
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null) calbackOk.Invoke();
			},
			responceFail =>
			{
				if (calbackFail != null) calbackFail.Invoke(ErrorResponce.GetData(responceFail));
			});
	}
}
