// Stands in for the analytics plug-ins (GoogleAnalyticsV3, the AppsFlyer entry AppsFlyerStarter): nothing is sent, each call is logged.

public class GoogleAnalyticsV3
{
	public static readonly GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		UnityEngine.Debug.Log(string.Format("GoogleAnalyticsV3.LogEvent {0} {1} {2} {3}", eventCategory, eventAction, eventLabel, value));
	}

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		UnityEngine.Debug.Log(string.Format("GoogleAnalyticsV3.LogTransaction {0} {1} {2} {3} {4} {5}", transID, affiliation, revenue, tax, shipping, currencyCode));
	}
}

public class AppsFlyerStarter
{
	public static void SendMoneyPayed(int priceInCents)
	{
		UnityEngine.Debug.Log("AppsFlyerStarter.SendMoneyPayed " + priceInCents);
	}
}
