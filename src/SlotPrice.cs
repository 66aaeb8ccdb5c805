/*
 * Builds slot pricing coefficients from a JSON response body and keeps the defaults for any value
 * it cannot read.
 */
using System;
using LitJson;

[Serializable]
public class SlotPrice
{
	public int baseCoef = 50;
	public int growthCoef = 10;
	
	public static SlotPrice Parse (string responceBody)
	{
		SlotPrice slotPrice = new SlotPrice();
		try 
		{
			JsonData json = JsonMapper.ToObject(responceBody);
            slotPrice.baseCoef = json["base"] != null ? (int)json["base"] : slotPrice.baseCoef;
            slotPrice.growthCoef = json["growth"] != null ? (int)json["growth"] : slotPrice.growthCoef;

        }
        catch (Exception e) 
		{
			// Any value set before the error is kept, and the rest stay at their defaults.
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, e);
		}
		return slotPrice;
	}
}
