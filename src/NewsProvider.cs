/*
 * Keeps one cached list of displayable news articles, fetched from the user panel's news endpoint
 * and refreshed on request once it is over ten minutes old. ProvideAllNews either returns the
 * cache or starts ILoadNews as a coroutine on MainController. ILoadNews downloads, filters, sorts,
 * counts articles not in the previous list, replaces the cache and saves the IDs to PlayerPrefs.
 * Saved IDs are reloaded as placeholder articles when the instance is created, so new-article
 * counts carry across restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class NewsProvider
{
    private const int RELOAD_INTERVAL_IN_MINUTES = 10;
    private const string SAVED_IDS = "SAVED_IDS";
    private static NewsProvider _instance;
    /// <summary>
    /// Starts at DateTime.MinValue, so the age check passes on the first ProvideAllNews call even
    /// when placeholders were restored.
    /// </summary>
    private DateTime lastReloadedTime;

    private List<NewsArticle> records = new List<NewsArticle>();

    private NewsProvider()
    {
        // Restored placeholders make records non-empty, which lets the first download count new
        // articles instead of reporting zero.
        if (PlayerPrefs.HasKey(SAVED_IDS))
        {
            var savedIds = JsonMapper.ToObject<List<string>>(PlayerPrefs.GetString(SAVED_IDS));
            foreach (string id in savedIds)
            {
                records.Add(new NewsArticle(id));
            }
        }
    }

    public static NewsProvider Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NewsProvider();
            }
            return _instance;
        }
    }

    public void ProvideAllNews(Callbacks.NewsListCallback responce, Action<int> newNews = null)
    {
        if (records.Count == 0 || (TimeUtil.Now - lastReloadedTime).TotalMinutes > RELOAD_INTERVAL_IN_MINUTES)
        {
            MainController.Instance.StartCoroutine(ILoadNews(responce, newNews));
        }
        else
        {
            if (responce != null)
            {
                responce(records);
            }
        }
    }

    IEnumerator ILoadNews(Callbacks.NewsListCallback responce, Action<int> newNews)
    {
        List<NewsArticle> result = new List<NewsArticle>();
        int newsAmount = 0;
        WWW www = new WWW(ConnectionSettings.UserPanel + "/news");
        while (!www.isDone)
        {
            yield return www;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                JsonData parsed = JsonMapper.ToObject(www.text);
                foreach (JsonData article in parsed["news"].List)
                {
                    bool display = article["display"] != null ? (bool) article["display"] : false;
                    if (display)
                    {
                        result.Add(NewsArticle.Parse(article));
                    }
                }
                // Comparing news2 to news1 orders articles newest first.
                result.Sort((NewsArticle news1, NewsArticle news2) => news2.Date.CompareTo(news1.Date));

                // Each fetched article matching a previous ID lowers the count; previous IDs {a,
                // b} and fetched {a, b, c} give 3 - 2 = 1 new article. With no previous records
                // the count stays 0.
                if (records.Count > 0)
                {
                    newsAmount = result.Count;
                    foreach (NewsArticle newArticle in result)
                    {
                        foreach (NewsArticle oldArticle in records)
                        {
                            if (newArticle.ID == oldArticle.ID)
                            {
                                newsAmount--;
                            }
                        }
                    }
                }

                records = result;
                lastReloadedTime = TimeUtil.Now;
                // An empty result leaves the previously saved IDs in PlayerPrefs untouched.
                if (records.Count > 0)
                {
                    var savedIds = new List<string>();
                    foreach (NewsArticle article in records)
                    {
                        savedIds.Add(article.ID);
                    }
                    PlayerPrefs.SetString(SAVED_IDS, JsonMapper.ToJson(savedIds));
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogMode.Error, LoggerLogType.News, e.ToString());
            }
        }
        // Callbacks run on failure too: after a download error they receive an empty list and a
        // count of 0.
        if (responce != null)
        {
            responce(result);
        }
        if (newNews != null)
            newNews(newsAmount);
    }
}
