/*
 * Holds one news item and presents it through the inbox item interface. Parse builds an instance
 * from a LitJson object, filling missing fields with empty strings or the current time. The
 * preview and relative age are recomputed from Body and Date at each read.
 */
using System;
using LitJson;
using UnityEngine;

public class NewsArticle : IInboxItem
{
    public NewsArticle(string id, string title, string body, DateTime date, string ImageURL, string SmallImageURL)
    {
        this.ID = id;
        this.Title = title;
        this.Body = body;
        this.Date = date;
        this.ImageURL = ImageURL;
        this.SmallImageURL = SmallImageURL;
    }

    /// <summary>
    /// Builds a placeholder carrying only the ID; the other properties keep their defaults, so Body
    /// is null and Date is DateTime.MinValue.
    /// </summary>
    public NewsArticle(string id)
    {
        this.ID = id;
    }

    public string ID { get; set; }

    public string Title { get; set; }

    public string Body { get; set; }

    public DateTime Date { get; set; }

    public string ImageURL { get; set; }

    public string SmallImageURL {get; set;}

    public string BodyShort
    {
        get
        {
            // Bodies under 100 characters come back whole; a body of exactly 100 characters is
            // still cut at 100 and gets "..." appended.
            if (this.Body.Length < 100) return this.Body;
            return this.Body.Substring(0, 100) + "...";
        }
    }

    public string TimeAgoPablished
    {
        get { return TimeUtil.StringTimeFromTimeSpanShort(TimeUtil.Now - this.Date); }
    }

    #region IInboxItem

    public InboxItem.InboxItemType Type
    {
        get { return InboxItem.InboxItemType.News; }
    }

    public String DateCreated
    {
        get
        {
            return this.TimeAgoPablished;
        }
    }

    public static NewsArticle Parse(JsonData jArticle)
    {
        string id = jArticle["id"] != null ? (string) jArticle["id"] : string.Empty;
        string title = jArticle["title"] != null ? (string) jArticle["title"] : string.Empty;
        string body = jArticle["body"] != null ? (string) jArticle["body"] : string.Empty;
        // The time string is parsed and converted to the local zone, and a malformed string makes
        // DateTime.Parse throw out of Parse to its caller.
        DateTime date = jArticle["time"] != null ? TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse((string) jArticle["time"])) : TimeUtil.Now;
        string ImageURL = jArticle["ImageURL"] != null ? (string) jArticle["ImageURL"] : string.Empty;
        string SmallImageURL = jArticle["SmallImageURL"] != null ? (string) jArticle["SmallImageURL"] : string.Empty;
        NewsArticle newsArticle = new NewsArticle(id, title, body, date, ImageURL, SmallImageURL);
        return newsArticle;
    }

    public string GetCaption()
    {
        return Title;
    }

    public string GetDescription()
    {
        return Body;
    }

    public string GetDescriptionShort()
    {
        return BodyShort;
    }
    #endregion
}
