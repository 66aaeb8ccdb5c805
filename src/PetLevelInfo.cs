/*
 * Holds the XP needed and the price for one pet level and builds it from JSON. Parse uses 0 when
 * requiredXp is missing. If parsing throws, it logs the error and returns zero XP with a default
 * Cash.
 */
using UnityEngine;
using LitJson;

[System.Serializable]
public class PetLevelInfo
{
	public int requiredXp;
	public Cash cost;

	public PetLevelInfo(int requiredXp, Cash cost)
	{
		this.requiredXp = requiredXp;
		this.cost = cost;
	}

	public static PetLevelInfo Parse(JsonData level)
	{
		try
		{
			var xp = level["requiredXp"] != null ? (int)level["requiredXp"] : 0;
			var price = Cash.Parse(level["price"]);
			return new PetLevelInfo(xp, price);
		}
		catch(System.Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}
		return new PetLevelInfo(0, new Cash());
	}
}
