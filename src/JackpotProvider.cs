/*
 * Holds the jackpot records fetched through BusinessManagement in one lazily created instance.
 * Init empties the list and starts a fetch. Each reply replaces the whole list and is then handed
 * to the callback, if one was given.
 */
using System.Collections.Generic;

/// <summary>
/// Keeps the jackpot pools of the rating divisions, loaded after login.
/// </summary>
public class JackpotProvider {

	private List<JackpotRecord> jackpots = new List<JackpotRecord>();

	private JackpotProvider() {

	}
	private static JackpotProvider _instance;
	public static JackpotProvider Instance {
		get {
			if (_instance == null) {
				_instance = new JackpotProvider();
			}
			return _instance;
		}
	}

	public void Init() {
		jackpots.Clear();
		ProvideJackpots(null);
	}

	public void ProvideJackpots(Callbacks.JackpotListCallback responce) {
		BusinessManagement.GetJackpotLists(records => {
			jackpots = records;
			if (responce != null)
				responce(jackpots);
		}, MainController.Instance.RequestErrorHappened);
	}

	public Cash ProvideJackpotsForDivision(int divisionId) {
		foreach (var record in jackpots) {
			if (record.divisionId == divisionId)
				return record.cash;
		}
		// With no record for the id, including before the first reply arrives, a fresh Cash comes
		// back rather than null.
		return new Cash();
	}
}
