/*
 * Holds one friend's profile as read from a server JSON object, with a copy constructor for
 * duplicating an entry.
 */
using UnityEngine;

public class Friend
{
    /// <summary>
    /// Copies every property except InviterId and Avatar, which stay null in the copy.
    /// </summary>
    public Friend(Friend friend)
    {
        AccountId = friend.AccountId;
        FacebookName = friend.FacebookName;
        CompetName = friend.CompetName;
        AvatarString = friend.AvatarString;
        Rating = friend.Rating;
        IsOnline = friend.IsOnline;
        Country = friend.Country;
        NameTag = friend.NameTag;
    }

    /// <summary>
    /// Only CompetName and Rating get values here; the other strings start as null until Parse or
    /// the caller sets them.
    /// </summary>
    public Friend()
    {
        CompetName = string.Empty;
        Rating = 0;
    }

	#region Properties
	public string AccountId { get; set; }

	public string FacebookName { get; set; }

	public string CompetName { get; set; }

	public string NameTag { get; set; }

    public string AvatarString { get; set; }

    public int Rating { get; set; }

	public bool IsOnline { get; set; }

    public string Country { get; set; }

    public string InviterId { get; set; }

	public Texture2D Avatar { get; set; }
	#endregion

    #region Static Methods
	public static Friend Parse(LitJson.JsonData jToken)
	{
		// On a parse failure the fields read before the exception are kept and this partly filled
		// friend is still returned, never null.
		Friend friend = new Friend();

		try
		{
			friend.AccountId = jToken["accountId"] != null ? (string)jToken["accountId"] : string.Empty;
			friend.FacebookName = jToken["facebookName"] != null ? (string)jToken["facebookName"] : string.Empty;
			friend.NameTag = jToken["nameTag"] != null ? (string)jToken["nameTag"] : string.Empty;
			friend.CompetName = jToken["competName"] != null ? (string)jToken["competName"] : string.Empty;
            friend.AvatarString = jToken["avatar"] != null ? (string)jToken["avatar"] : string.Empty;
			friend.Rating = jToken["rating"] != null ? (int)jToken["rating"] : 0;
			friend.IsOnline = jToken["online"] != null ? (bool)jToken["online"] : false;
			// A missing country falls back to "UA" rather than an empty string.
			friend.Country = jToken["countryIso"] != null ? (string)jToken["countryIso"] : "UA";
            friend.InviterId = jToken["inviter"] != null ? (string)jToken["inviter"] : string.Empty;
		} catch (System.Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}

		return friend;
	}
    #endregion
}
