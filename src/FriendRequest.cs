/*
 * Describes one friend request between two accounts, filled by Parse from a server JSON object
 * with nested from and to parts. Each missing value becomes an empty string, 0 or a default
 * DateTime.
 */
using System;
using System.Linq;
using LitJson;

public class FriendRequest
{
    public FriendRequest()
    {
        
    }

    public string Id { get; set; }

    public string FromAccountId { get; set; }

    public int FromRating { get; set; }

    public string FromCompetName { get; set; }

	public string FromNameTag { get; set; }

    public int FromCityLevel { get; set; }

    public string FromInviterId { get; set; }

    public string ToAccountId { get; set; }

    public int ToAccountRating { get; set; }

    public string ToCompetName { get; set; }

	public string ToNameTag { get; set; }

    public int ToCityLevel { get; set; }

    public DateTime CreatedAt { get; set; }

	public static FriendRequest Parse(LitJson.JsonData jToken)
	{
		FriendRequest request = new FriendRequest();

		try
		{
			request.Id = jToken["id"] != null ? (string)jToken["id"] : string.Empty;
			// If reading any value throws, the exception is logged below and the request is
			// returned with only the fields set before it.
			request.FromAccountId = jToken["from"]["accountId"] != null ? (string)jToken["from"]["accountId"] : string.Empty;
			request.FromRating = jToken["from"]["rating"] != null ? (int)jToken["from"]["rating"] : 0;
			request.FromCompetName = jToken["from"]["competName"] != null ? (string)jToken["from"]["competName"] : string.Empty;
			request.FromNameTag = jToken["from"]["nameTag"] != null ? (string)jToken["from"]["nameTag"] : string.Empty;
            request.FromCityLevel = jToken["from"]["cityLevel"] != null ? (int)jToken["from"]["cityLevel"] : 0;
            request.FromInviterId = jToken["from"]["inviter"] != null ? (string)jToken["from"]["inviter"] : string.Empty;

			request.ToAccountId = jToken["to"]["accountId"] != null ? (string)jToken["to"]["accountId"] : string.Empty;
			request.ToAccountRating = jToken["to"]["rating"] != null ? (int)jToken["to"]["rating"] : 0;
			request.ToCompetName = jToken["to"]["competName"] != null ? (string)jToken["to"]["competName"] : string.Empty;
			request.ToNameTag = jToken["to"]["nameTag"] != null ? (string)jToken["to"]["nameTag"] : string.Empty;
            request.ToCityLevel = jToken["to"]["cityLevel"] != null ? (int)jToken["to"]["cityLevel"] : 0;
            // DateTime.Parse reads the text by the current culture's rules; an absent value leaves
            // CreatedAt at DateTime.MinValue, which new DateTime() gives.
            request.CreatedAt = jToken["createdAt"] != null ? DateTime.Parse((string)jToken["createdAt"]) : new DateTime();
		}
        catch(Exception ex)
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}

		// Always returns an object, unlike the message types' Parse methods, which return null on
		// failure.
		return request;
	}
}
