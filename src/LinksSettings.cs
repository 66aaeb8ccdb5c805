/*
 * Holds six link strings from the settings JSON, each starting as an empty string. Parse builds a
 * fresh instance from a JSON object.
 */
using LitJson;

/// <summary>
/// Web addresses from the settings; contactUs gets the account id appended by its caller.
/// </summary>
public class LinksSettings
{
	public string rate_Url = string.Empty;
	public string update_Url = string.Empty;
	public string notMarketApplication_Url = string.Empty;
	public string sendFeedback = string.Empty;
	public string contactUs = string.Empty;
	public string checkNews = string.Empty;

	public static LinksSettings Parse(JsonData jLinks)
	{
		var links = new LinksSettings();
		// Every field follows this pattern: a null value under its key keeps the empty-string
		// default, and any other value is cast to string.
		links.rate_Url = jLinks["rate_Url"] != null ? (string)jLinks["rate_Url"] : links.rate_Url;
		links.update_Url = jLinks["update_Url"] != null ? (string)jLinks["update_Url"] : links.update_Url;
		links.notMarketApplication_Url = jLinks["notMarketApplication_Url"] != null ? (string)jLinks["notMarketApplication_Url"] : links.notMarketApplication_Url;
		links.sendFeedback = jLinks["sendFeedback"] != null ? (string)jLinks["sendFeedback"] : links.sendFeedback;
		links.contactUs = jLinks["contactUs"] != null ? (string)jLinks["contactUs"] : links.contactUs;
		links.checkNews = jLinks["checkNews"] != null ? (string)jLinks["checkNews"] : links.checkNews;
		return links;
	}
}
