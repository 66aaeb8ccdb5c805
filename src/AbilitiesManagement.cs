/*
 * Sends ability research, cancel and speed-up requests to the server through the shared
 * ConnectionManager instance, each with a small JSON body built by string formatting. On success,
 * each call replaces Account.Instance.Info with the parsed response and then invokes the optional
 * success callback. On failure, it parses the error payload and hands it to the optional failure
 * callback. All three pass false and ServerRequestType.Default as the trailing arguments.
 */
using Callbacks;

public static class AbilitiesManagement
{
	public static void ResearchAbility(int abilityId, EmptyCallback calbackOk, RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(
			ServerRequestsCodes.ResearchAbility,
			string.Format("{{\"abilityId\":{0}}}", abilityId),
			responceOk =>
			{
				// Account info is replaced before the callback runs, so the callback already sees
				// the updated state.
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null)
				{
					calbackOk();
				}
			},
			responceFail =>
			{
				if (calbackFail != null)
				{
					calbackFail(ErrorResponce.GetData(responceFail));
				}
			},
			false,
			ServerRequestType.Default
			);
	}

	public static void CancelAbility(int abilityId, EmptyCallback calbackOk, RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(
			ServerRequestsCodes.CancelAbility,
			string.Format("{{\"abilityId\":{0}}}", abilityId),
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null)
				{
					calbackOk();
				}
			},
			responceFail =>
			{
				if (calbackFail != null)
				{
					calbackFail(ErrorResponce.GetData(responceFail));
				}
			},
			false,
			ServerRequestType.Default
			);
	}

	/// <summary>
	/// timeLeft is sent as "clientTimeLeft" next to the ability id; it is formatted as a plain
	/// long, with no unit conversion.
	/// </summary>
	public static void SpeedUpAbility(int abilityId, long timeLeft, EmptyCallback calbackOk, RawRespoceCallback calbackFail)
	{
		ConnectionManager.Instance.SendMessageToServer(
			ServerRequestsCodes.SpeedUpAbility,
			string.Format("{{\"abilityId\":{0}, \"clientTimeLeft\":{1}}}", abilityId, timeLeft),
			responceOk =>
			{
				Account.Instance.Info = AccountResponce.GetData(responceOk);
				if (calbackOk != null)
				{
					calbackOk();
				}
			},
			responceFail =>
			{
				if (calbackFail != null)
				{
					calbackFail(ErrorResponce.GetData(responceFail));
				}
			},
			false,
			ServerRequestType.Default
		);
	}
}
