/*
 * Sends analytics events to the GameAnalytics REST API v2 from one scene object. Awake registers
 * the component as the static Instance and loads the stored session number. Start posts an init
 * request and builds strTail, a shared JSON fragment of user, device and session fields that every
 * event body ends with. The static New* methods forward to per-category Send*Internal methods;
 * each writes a one-element JSON array, signs it with GenerateHmac and posts it through the
 * WaitForRequest coroutine. Focus and pause callbacks close the session with a session_end event
 * and open a new one on return.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Profile;
using UnityEngine;

public class MyGAWrapper : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key that keeps the session counter across restarts; Awake reads it and
    /// OnApplicationFocus writes it when focus is lost.
    /// </summary>
    private const string PREFS_KEY = "GA_SESSION_NUMBER";
    /// <summary>
    /// Both URL templates have the game key as their only placeholder, filled in with
    /// String.Format.
    /// </summary>
    private const string URL_INIT = "http://api.gameanalytics.com/v2/{0}/init";
    private const string URL_EVENTS = "http://api.gameanalytics.com/v2/{0}/events";

    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public enum GAProgressionType
    {
        Start = 1,
        Fail = 2,
        Complete = 3
    }

    /// <summary>
    /// Set at the end of Start; StopSession subtracts it from the current time to get the session
    /// length.
    /// </summary>
    private DateTime startSessionTime;

    /// <summary>
    /// Set in the Inspector; only the staging pair is read, through gameKey and secretKey below.
    /// </summary>
    public string gameKeyStaging = string.Empty;
    public string secretKeyStaging = string.Empty;
    public string gameKeyDev = string.Empty;
    public string secretKeyDev = string.Empty;

    /// <summary>
    /// JSON fragment that begins with a comma and is appended after an event's own fields, just
    /// before the closing brace. It stays empty until Start gets past its key checks, so events
    /// sent before that carry only their own fields.
    /// </summary>
    private string strTail = string.Empty;

    /// <summary>
    /// Start checks this and secretKey for null or empty and skips the whole session setup if
    /// either is missing.
    /// </summary>
    private string gameKey
    {
        get{ return gameKeyStaging;}
    }

    private string secretKey
    {
        get{ return secretKeyStaging; }
    }

    /// <summary>
    /// Assigned in Awake and read by the static New* methods, so with several instances the last
    /// one to wake receives every event.
    /// </summary>
    public static MyGAWrapper Instance = null;

    /// <summary>
    /// Each static entry point logs an error and drops the event when no instance has woken yet,
    /// instead of throwing. The float value is always forwarded, so design events sent from here
    /// always include a value field, 0 by default.
    /// </summary>
    public static void NewDesignEvent(string eventName, float value = 0)
    {
        if (Instance == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "no MyGAWrapper gameobject on scene");
            return;
        }
        Instance.SendDesignedEventInternal(eventName, value);

    }

    public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
    {
        if (Instance == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "no MyGAWrapper gameobject on scene");
            return;
        }

        Instance.SendResourceEventInternal(flowType, currency, amount, itemType, itemId);
    }

    public static void NewProgressionEvent(GAProgressionType progressionType, string eventName)
    {
        if (Instance == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "no MyGAWrapper gameobject on scene");
            return;
        }

        Instance.SendProgressionEventInternal(progressionType, eventName);
    }

    public static void NewErrorEvent(string log)
    {
        if (Instance == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "no MyGAWrapper gameobject on scene");
            return;
        }

        Instance.SendErrorEventInternal(log);
    }

    public static void NewBusinessEvent(string packageName, int priceInCents, string currency, int transactionNumber)
    {
        if (Instance == null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "no MyGAWrapper gameobject on scene");
            return;
        }

        Instance.SendBusinessEventInternal(packageName, priceInCents, currency, transactionNumber);
    }

    private string Platform
    {
        get { return "android"; }
    }

    private string OsVersion
    {
        get { return "android 4"; }
    }

    /// <summary>
    /// Lowercased and cut to at most 10 characters: "Model Name ABCD" (15 characters) becomes
    /// "model name".
    /// </summary>
    private string DeviceModel
    {
        get
        {
            // Shorter strings are returned whole, because Substring(0, 10) would throw on them.
            if (SystemInfo.deviceModel.Length < 10)
            {
                return SystemInfo.deviceModel.ToLower();
            }
            return SystemInfo.deviceModel.Substring(0, 10).ToLower();
        }
    }


    /// <summary>
    /// Defaults to 1 and is replaced in Awake by the stored counter, which OnApplicationFocus
    /// raises each time focus is lost.
    /// </summary>
    private int sessionId = 1;

    private void Awake()
    {
        Instance = this;
        sessionId = PlayerPrefs.GetInt(PREFS_KEY, 1);
    }

    /// <summary>
    /// Runs on first enable and again from OnApplicationPause and OnApplicationFocus on resume, so
    /// each resume sends a new init request and builds a new tail with a new session_id GUID.
    /// </summary>
    private void Start()
    {
        if (string.IsNullOrEmpty(gameKey))
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "Not setted game key");
            return;
        }

        if (string.IsNullOrEmpty(secretKey))
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "Not setted secretKey");

            return;
        }

        UTF8Encoding encoding = new UTF8Encoding();

        // The HMAC is computed over this exact string, so the body must not change after signing
        // or the Authorization header would no longer match it.
        string jsonString =
            "{\"platform\":\"" + Platform + "\", \"os_version\":\"" + OsVersion
            + "\", \"sdk_version\":\"rest api v2\"}";

        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_INIT, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);

        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        // The init response is not read; WaitForRequest only logs errors.
        StartCoroutine(WaitForRequest(url, data, headers));

        // Until a login fires AccountLogedIn, events carry a fixed user_id. client_ts and the
        // connection type are captured once here, not per event.
        strTail = ",\"v\":2" +
            ",\"user_id\":\"" + "00000000-0000-0000-0000-000000000000" + "\"" + ",\"client_ts\":" +
            TimeUtil.Now.ToFileTimeUtc() +
            ",\"sdk_version\":\"rest api v2\"" + ",\"platform\":\"" + Platform + "\"" + ",\"os_version\":\"" + OsVersion +
            "\"" + ",\"manufacturer\":\"" + DeviceModel + "\"" + ",\"device\":\"" + DeviceModel + "\"" +
            ",\"session_id\":\"" + Guid.NewGuid().ToString() + "\"" + ",\"connection_type\":\"" +
            GetConnectionType(Application.internetReachability) + "\"" + ",\"session_num\":" + sessionId;

        startSessionTime = DateTime.Now;

        // StopSession removes this handler; it is added again each time Start gets past the key
        // checks.
        Account.Instance.AccountLogedIn += AccountLogedIn;


    }

    /// <summary>
    /// Maps Unity reachability to the connection_type strings; any value outside the three listed
    /// cases is reported as offline.
    /// </summary>
    private string GetConnectionType(NetworkReachability recheability)
    {
        switch (recheability)
        {
            case NetworkReachability.NotReachable:
                return "offline";

            case NetworkReachability.ReachableViaCarrierDataNetwork:
                return "wwan";

            case NetworkReachability.ReachableViaLocalAreaNetwork:
                return "wifi";

            default:
                return "offline";
        }
    }

    /// <summary>
    /// Rebuilds the whole tail with the account id, the profile's Google and Facebook names and the
    /// client build, plus a new session_id GUID, so every event after login carries these fields.
    /// </summary>
    private void AccountLogedIn()
    {
        strTail = ",\"v\":2" +
            ",\"user_id\":\"" + Account.Instance.ID + "\"" + ",\"client_ts\":" +
            TimeUtil.Now.ToFileTimeUtc() +
            ",\"sdk_version\":\"rest api v2\"" + ",\"platform\":\"" + Platform + "\"" + ",\"os_version\":\"" + OsVersion +
            "\"" + ",\"manufacturer\":\"" + DeviceModel + "\"" + ",\"device\":\"" + DeviceModel + "\"" +
            ",\"session_id\":\"" + Guid.NewGuid().ToString() + "\"" + ",\"connection_type\":\"" +
            GetConnectionType(Application.internetReachability) + "\"" + ",\"googleplus_id\":\"" +
            ProfileManager.GetCurrentProfile().GoogleName + "\"" + ",\"facebook_id\":\"" +
            ProfileManager.GetCurrentProfile().FbName + "\"" + ",\"build\":\"" + PublicVariables.ClientVersion + "\"" +
            ",\"session_num\":" + sessionId;
    }

    /// <summary>
    /// Pausing closes the session; resuming reruns Awake and Start to reload the session number,
    /// resend init and rebuild the tail.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            StopSession();
        }
        else
        {
            Awake();
            Start();
        }
    }

    /// <summary>
    /// Unsubscribes first, so a login after the session closes does not rewrite the tail. Length is
    /// whole seconds since startSessionTime, truncated by the int cast: 125.7 seconds elapsed is
    /// sent as 125.
    /// </summary>
    private void StopSession()
    {
        Account.Instance.AccountLogedIn -= AccountLogedIn;
        UTF8Encoding encoding = new UTF8Encoding();
        string jsonString = "[{\"category\":\"session_end\",\"length\":" +
                                (int)(DateTime.Now - startSessionTime).TotalSeconds + strTail + "}]";
        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);

        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }

    /// <summary>
    /// The request is made only after the admin check, since WWW starts sending when constructed. A
    /// null profile counts as non-admin.
    /// </summary>
    private System.Collections.IEnumerator WaitForRequest(string url, byte[] data, Dictionary<string, string> headers)
    {
        // StartCoroutine runs this body up to the first yield at once, so the admin check uses the
        // profile current at send time. It covers init, session_end and every event category
        // alike.
        if (ProfileManager.GetCurrentProfile() != null && ProfileManager.GetCurrentProfile().IsAdmin)
        {
            Logger.Log(LogMode.Warning, LoggerLogType.GA, "User is admin. do not send GA events");
            yield break;
        }
        WWW www = new WWW(url, data, headers);
        yield return www;
        if (www.error != null)
        {
            Logger.Log(LogMode.Error, LoggerLogType.GA, "WWW Error: " + www.text);
        }
    }


    /// <summary>
    /// Returns the Base64 HMAC-SHA256 of the UTF-8 JSON, keyed by the UTF-8 secret. The result
    /// becomes the Authorization header, so callers sign the same string whose bytes they send.
    /// </summary>
    private string GenerateHmac(string json, string secretKey)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        var bytesMessage = encoding.GetBytes(json);
        var bytesSecret = encoding.GetBytes(secretKey);

        using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(bytesSecret))
        {
            var hash = hmacsha256.ComputeHash(bytesMessage);
            return Convert.ToBase64String(hash);
        }
    }


    #region SDKForAPIv2

    /// <summary>
    /// The value is formatted with the invariant culture, so 1.5 is written as 1.5 and not 1,5
    /// under a comma-decimal locale, which would make the body invalid JSON.
    /// </summary>
    private void SendDesignedEventInternal(string eventName, float? value = null)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        string jsonString = string.Empty;
        if (value != null)
        {
            jsonString = "[{\"category\":\"design\",\"event_id\":\"" + eventName +
                             "\",\"value\":" + value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + strTail + "}]";
        }
        else
        {
            jsonString = "[{\"category\":\"design\",\"event_id\":\"" + eventName + "\"" + strTail + "}]";
        }

        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);
        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }

    private void SendResourceEventInternal(GAResourceFlowType flowType, string currency, float amount,
                                                   string itemType, string itemId)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        // The event id joins four parts with colons, starting with the enum name: Source, "gold",
        // "shop", "sword" gives Source:gold:shop:sword.
        string jsonString = "[{\"category\":\"resource\",\"event_id\":\"" + flowType.ToString() + ":" + currency + ":" +
                             itemType + ":" + itemId + "\"" + ",\"amount\":" + amount + strTail + "}]";
        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);

        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }

    private void SendProgressionEventInternal(GAProgressionType progressionType, string eventName)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        // Progression ids also start with the enum name: Complete with "level1" gives
        // Complete:level1.
        string jsonString = "[{\"category\":\"progression\",\"event_id\":\"" + progressionType.ToString() +
                             ":" + eventName + "\"" + strTail + "}]";
        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);
        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }

    private void SendErrorEventInternal(string log)
    {
        // Unlike the other events, the message goes through LitJson's ToJson, which quotes and
        // escapes it, so free text with quotes or line breaks stays a valid JSON string. This body
        // is also logged at Error level rather than Normal.
        UTF8Encoding encoding = new UTF8Encoding();

        //severity: Debug, Info, Warning, Error, Critical
        //severity - просто всегда Error

        string jsonString = "[{\"category\":\"error\",\"severity\":\"error\",\"message\":" +
                             LitJson.JsonMapper.ToJson(log) + strTail + "}]"; //message - json-строка с текстом ошибки

        Logger.Log(LogMode.Error, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);
        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }

    /// <summary>
    /// The amount is the integer price in cents, written without quotes; the package name and
    /// currency are placed inside quotes as given.
    /// </summary>
    private void SendBusinessEventInternal(string packageName, int priceInCents, string currency, int transactionNumber)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        string jsonString = "[{\"category\":\"business\",\"event_id\":\"" + packageName +
                            "\",\"amount\":" + priceInCents +
                            ",\"currency\":\"" + currency
                            + "\",\"transaction_num\":" + transactionNumber + strTail + "}]";
        Logger.Log(LogMode.Normal, LoggerLogType.GA, jsonString);
        var data = encoding.GetBytes(jsonString);
        string url = String.Format(URL_EVENTS, gameKey);
        string authorization = GenerateHmac(jsonString, secretKey);
        Dictionary<string, string> headers = new Dictionary<string, string>
                                             {
                                                 {"Content-Type", "application/json"},
                                                 {"Authorization", authorization},
                                                 {"Content-Length", data.Length.ToString()}
                                             };
        StartCoroutine(WaitForRequest(url, data, headers));
    }


    /// <summary>
    /// Losing focus ends the session and saves the raised counter, so the next Awake loads the
    /// higher number; regaining focus reruns only Start and keeps the current sessionId.
    /// </summary>
    private void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus)
        {
            StopSession();
            // Pre-increment: a counter of 3 is stored as 4, and 4 also becomes the in-memory
            // value.
            PlayerPrefs.SetInt(PREFS_KEY,++sessionId);
        }
        else
        {
            Start();
        }
    }

    #endregion
}
