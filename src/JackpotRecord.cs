/*
 * Pairs a division id with its jackpot cash. Parse reads a null divisionId as 0 and passes the
 * cash field to Cash.Parse.
 */
using System;
using LitJson;

/// <summary>
/// The jackpot pool of one rating division.
/// </summary>
[Serializable]
public class JackpotRecord
{
	public int divisionId;
	public Cash cash;

	public JackpotRecord(int divisionId, Cash cash)
	{
		this.divisionId = divisionId;
		this.cash = cash;
	}

	public static JackpotRecord Parse(JsonData jJackpot)
	{
		var divID = jJackpot["divisionId"] != null ? (int) jJackpot["divisionId"] : 0;
		var cash = Cash.Parse(jJackpot["cash"]);

		return new JackpotRecord(divID, cash);
	}
}
