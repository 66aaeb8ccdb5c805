/*
 * A single-instance MonoBehaviour that owns one Connection, sends requests one at a time from a
 * FIFO queue, and routes each incoming RawResponce either to the callbacks of the request at the
 * head of the queue or to listeners registered per request code. Only the head request is on the
 * wire; ProcessResponse dequeues it and sends the next, so each request waits for a reply or a
 * timeout. Coroutines poll for data every frame, send a ping every few seconds while the queue is
 * empty, and treat a missed pong or an expired request as a lost connection. Reconnect clears the
 * queue and retries every three seconds, and after a delay shows a popup to reload connection
 * settings or quit. CreateConnection must run before the other calls, because it builds the
 * connection and the queue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Collections;
using Callbacks;

public class ConnectionManager : MonoBehaviour
{
	const string END_OF_LINE = "\r\n";
    const string PING_MESSAGE = "{}";

    static ConnectionManager instance = null;
    public static ConnectionManager Instance
    {
        get{return instance;}
    }
    /// <summary>
    /// Listeners for replies that do not match the head request, keyed by code. A code may hold
    /// several callbacks, which are called in the order they were registered.
    /// </summary>
    Dictionary<ServerRequestsCodes, List<StringCallback>> anyTimeResponceListeners = new Dictionary<ServerRequestsCodes, List<StringCallback>>();
    Connection mainConnection;

    /// <summary>
    /// Callbacks of the request currently on the wire. RunNewServerRequest sets them and
    /// ProcessResponse uses them.
    /// </summary>
    Action<RawResponce> calbackOk;
    Action<RawResponce> calbackError;
    /// <summary>
    /// Deadline for the head request. Once TimeUtil.Now passes it while the queue is not empty,
    /// ReadData injects a timeout error.
    /// </summary>
    DateTime requestFinishedAt = TimeUtil.Now;

    /// <summary>
    /// The head is the request in flight. It is dequeued only after its reply, an error or a
    /// timeout. The queue is null until CreateConnection runs.
    /// </summary>
    Queue<ServerRequest> requestQueue;

    BasePanel reconnectPopup = null;
    bool reconnectInProcess = false;

    string error = null;

    GUIStyle style = new GUIStyle();

    int recconectTryes = 0;

    void Awake()
    {
        // A second instance destroys its own GameObject, so Instance keeps pointing at the first
        // one.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        style.fontSize = 30;
        style.normal.textColor = Color.white;
    }

    /// <summary>
    /// Builds a fresh connection, hooks ProcessResponse to its reads and RestoreConnection to
    /// forced stops, and registers the ping listener. The coroutines and the first Connect are
    /// queued for the main thread, because StartCoroutine must be called there.
    /// </summary>
    public void CreateConnection()
    {
        mainConnection = new Connection();
        mainConnection.AddReadAction(ProcessResponse);
        mainConnection.OnConnectionForceStopped += RestoreConnection;
        requestQueue = new Queue<ServerRequest>();

        // MinValue means no pong has arrived yet, and EPingPongTimeoutChecker skips its check in
        // that case.
        lastPingPongResponceReceived = DateTime.MinValue;

        RegisterAnytimeResponce(ServerRequestsCodes.Ping, PingPongResponceReceiver);

        DoOnMainThread.ExecuteOnMainThread.Enqueue(() =>
                {
                    StartCoroutine(EPingPongCaller(3f));
                    StartCoroutine(EPingPongTimeoutChecker(5f));
                    Connect();
                });
    }

    /// <summary>
    /// Detaches the handlers, stops the reader, and drops queued requests and every anytime
    /// listener, the ping listener included. CreateConnection has to run again before the manager
    /// is reused.
    /// </summary>
    public void StopConnection()
    {
        mainConnection.RemoveReadAction(ProcessResponse);
        mainConnection.OnConnectionForceStopped -= RestoreConnection;
        requestQueue = new Queue<ServerRequest>();
        if (reader != null)
        {
            StopCoroutine(reader);
        }
        mainConnection.Disconnect();
        ClearQueue();
        anyTimeResponceListeners.Clear();
    }

    public void ClearQueue()
    {
        Logger.Log(LogMode.Normal, LoggerLogType.Network, "clear message queue");
        if (requestQueue != null)
            requestQueue.Clear();
    }

    public void ProcessNext()
    {
        ProcessNextRequest();
    }

    public bool ConnectionEstablished
    {
        get {
            return mainConnection != null && mainConnection.IsConnected;
        }
    }



    public void RestoreConnection()
    {
        // Ignores the forced stop if the connection is still up, a pong came within the last 5
        // seconds and a ping has been sent. Otherwise it starts a reconnect.
        if (mainConnection.IsConnected && lastPingPongResponceReceived.AddSeconds(5) > DateTime.Now && lastPingPongResponceSend > DateTime.MinValue)
        {
            return;
        }
        StartReconnectProcessIfNoStarted();
    }

    /// <summary>
    /// Lets a caller drop the head request without waiting for its reply, but only when the head's
    /// code matches. Returns whether it did so.
    /// </summary>
    public bool ProcessNextIfTopRequestIsThis(ServerRequestsCodes requestCode)
    {
        if (requestQueue != null && requestQueue.Count > 0)
        {
            if (requestQueue.Peek().requestCode == requestCode)
            {
                ProcessNextRequest();
                return true;
            }
        }

        return false;
    }

    public void SendMessageToServer
    (ServerRequestsCodes requestCode, string body, Action<RawResponce> callbackOk, Action<RawResponce> callbackError, bool asFirst = false, ServerRequestType type = ServerRequestType.None)
    {
        // When not connected, the request is dropped rather than queued, and a reconnect starts.
        if (!ConnectionEstablished)
        {
            Debug.Log("not connected");
            StartReconnectProcessIfNoStarted();
            return;
        }
        // asFirst rebuilds the queue with the new request in front of all the others and sends it
        // at once, even if the old head is still waiting for its reply.
        if (asFirst && requestQueue.Count > 0)
        {
            Debug.LogError("waiting for responce for" + requestQueue.Peek().requestCode);
            ServerRequest[] array = requestQueue.ToArray();
            requestQueue.Clear();
            requestQueue.Enqueue(new ServerRequest(requestCode, body, callbackOk, callbackError, type));
            foreach (ServerRequest request in array)
            {
                requestQueue.Enqueue(request);
            }
            RunNewServerRequest(requestQueue.Peek());
            return;
        }

        requestQueue.Enqueue(new ServerRequest(requestCode, body, callbackOk, callbackError, type));
        // A request is sent only when it becomes the head; the others wait for ProcessNextRequest.
        // Example: with queue [A], sending B gives a count of 2, so B waits until A's reply
        // dequeues A.
        if (requestQueue.Count == 1)
        {
            RunNewServerRequest(requestQueue.Peek());
        }
    }

    /// <summary>
    /// Updated on each send. It starts at MaxValue until the first send.
    /// </summary>
    DateTime lastServerMessageSendAt = DateTime.MaxValue;
    /// <summary>
    /// Stops reading, disconnects and empties the queue, then raises ConnectionLost. Unlike
    /// StopConnection, it keeps the handlers and the listeners.
    /// </summary>
    public void ClearConnection()
    {
        
        if (reader != null)
        {
            StopCoroutine(reader);
        }
        mainConnection.Disconnect();
        ClearQueue();
        if (ConnectionLost != null)
        {
            ConnectionLost();
        }
    }


    /// <summary>
    /// Skips the queue and the callbacks. Pings use it, and their replies reach the anytime ping
    /// listener.
    /// </summary>
    public void SendStraightMessageToServer(byte[] message)
    {

        lastServerMessageSendAt = DateTime.Now;

        mainConnection.SendData(message);
    }

    /// <summary>
    /// On failure, shows a no-internet notice and brings up the reconnect popup at once. On
    /// success, starts the read loop, closes any reconnect popup, clears pending requests and
    /// raises Connected.
    /// </summary>
    public void Connect()
    {
        mainConnection.Connect();
        if (!ConnectionEstablished)
        {
            InformPopup.ShowPopup(LocalizationProvider.GetString(StringKey.CONNECTION_POPUP_NO_INTERNET_CONNECTION), 4f);
            StartCoroutine(ShowReconnectPopupInTime(0));
            return;
        }

        reader = StartCoroutine(ReadData());
        if (reconnectPopup != null)
        {
            reconnectPopup.Close();
        }

        reconnectPopup = null;
        reconnectInProcess = false;
        requestQueue.Clear();
        if (Connected != null)
        {
            Connected.Invoke();
        }

    }

    public Action ConnectionLost;
    public Action Connected;


    /// <summary>
    /// Adds the callback to the code's list unless it is already there. A duplicate is written over
    /// itself, so the list never holds it twice.
    /// </summary>
    public void RegisterAnytimeResponce(ServerRequestsCodes code, StringCallback delegateToRegister)
    {
        if (anyTimeResponceListeners.ContainsKey(code))
        {
            if (!anyTimeResponceListeners[code].Contains(delegateToRegister))
            {
                anyTimeResponceListeners[code].Add(delegateToRegister);
            }
            else
            {
                for (int i = 0; i < anyTimeResponceListeners[code].Count; ++i)
                {
                    if (anyTimeResponceListeners[code][i] == delegateToRegister)
                    {
                        Logger.Log(LogMode.Normal,LoggerLogType.Network, "Same delegate to register, override!");
                        anyTimeResponceListeners[code][i] = delegateToRegister;
                    }
                }
            }
        }
        else
        {
            anyTimeResponceListeners.Add(code, new List<StringCallback> { delegateToRegister });
        }
    }

    public void UnRegisterAnytimeResponce(ServerRequestsCodes code, StringCallback delegateToRegister)
    {
        if (anyTimeResponceListeners.ContainsKey(code))
        {
            anyTimeResponceListeners[code].Remove(delegateToRegister);
        }
    }

    public void RemoveRegisteredAnytimeResponce(ServerRequestsCodes code)
    {
        if (anyTimeResponceListeners.ContainsKey(code))
        {
            anyTimeResponceListeners.Remove(code);
        }
    }

    /// <summary>
    /// Calls each non-null listener for the reply's code with the decoded message. Pings are left
    /// out of the log.
    /// </summary>
    private void ProcessAnytimeResponce(RawResponce responce)
    {
        if (responce.MessageCodeCasted != ServerRequestsCodes.Ping)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.Network, "any time respoce callback received ", responce.MessageCodeCasted, ":", responce.Message);
        }
        if (anyTimeResponceListeners.ContainsKey(responce.MessageCodeCasted))
        {
            for (int i = 0; i < anyTimeResponceListeners[responce.MessageCodeCasted].Count; ++i)
            {
                if (anyTimeResponceListeners[responce.MessageCodeCasted][i] != null)
                {
                    anyTimeResponceListeners[responce.MessageCodeCasted][i].Invoke(responce.Message);
                }
            }
        }
     
    }
    Coroutine reader = null;

    bool settingsUpdated = false;

    private void StartReconnectProcessIfNoStarted()
    {
        // reconnectInProcess stops parallel Reconnect coroutines. It is cleared when a connection
        // succeeds or when the popup's retry runs.
        if (reconnectInProcess) return;

        reconnectInProcess = true;
        StartCoroutine(Reconnect());
    }

    /// <summary>
    /// Tries to connect every 3 seconds until connected, or until the reconnect popup appears after
    /// 5 seconds. On success it restarts the reader and raises Connected, then waits one more
    /// interval before the loop ends.
    /// </summary>
    IEnumerator Reconnect()
    {
        ClearConnection();
        InformPopup.ShowPopup(LocalizationProvider.GetString(StringKey.CONNECTION_POPUP_RECCONECTING), 0);
        StartCoroutine(ShowReconnectPopupInTime(5));

        while (!mainConnection.IsConnected && reconnectPopup == null)
        {
            mainConnection.Connect();
            if (mainConnection.IsConnected)
            {
                reconnectInProcess = false;
                reader = StartCoroutine(ReadData());

                if (Connected != null)
                {
                    Connected.Invoke();
                }
                
            }
            yield return new WaitForSeconds(3.0f);
        }
    }


    /// <summary>
    /// Sends the request bytes and makes its callbacks current. The deadline is now plus
    /// request.timeout seconds; for example, a timeout of 10 sent at second 100 expires after
    /// second 110.
    /// </summary>
    private void RunNewServerRequest(ServerRequest request)
    {
        lastServerMessageSendAt = DateTime.Now;
        if (request.ShowCover)
        {
            InformPopup.ShowPopup(LocalizationProvider.GetString(StringKey.CONNECTION_POPUP_WAITING_FOR_SERVER_RESPONCE), 4f);
        }
        Logger.Log(LogMode.Normal, LoggerLogType.Network, "request :", request.Message);
        mainConnection.SendData(request.Request);
        calbackOk = request.callbackOk;
        calbackError = request.callbackError;
        requestFinishedAt = TimeUtil.Now.AddSeconds(request.timeout);
    }

    /// <summary>
    /// Polls the connection once per frame, and the reads reach ProcessResponse. Leaving the loop
    /// on disconnect also starts a reconnect.
    /// </summary>
    private IEnumerator ReadData()
    {
        while (mainConnection.IsConnected)
        {
            mainConnection.ReadData();

            if (requestQueue.Count > 0 && requestFinishedAt < TimeUtil.Now)
            {
                 Logger.Log(LogMode.Normal,LoggerLogType.Network, "recconect from ReadData");
                // Error code 1000 is above 1, so HasError holds: the head's error callback runs,
                // the head is dequeued, and then a reconnect begins.
                ProcessResponse(new RawResponce(1000, 1000, Encoding.ASCII.GetBytes("Stop request because of connection time out")));
                StartReconnectProcessIfNoStarted();
            }
            yield return new WaitForEndOfFrame();
        }
        StartReconnectProcessIfNoStarted();
    }


    /// <summary>
    /// After time seconds, if still disconnected, replaces the status popup with a confirm popup
    /// offering reconnect or quit. Reconnect reloads the connection JSON. Its first callback
    /// applies the settings for the current server and restarts reconnecting, the second shows an
    /// update-or-quit prompt, and the third only restarts reconnecting.
    /// </summary>
    private IEnumerator ShowReconnectPopupInTime(int time)
    {
        yield return new WaitForSeconds(time);
        if (!mainConnection.IsConnected)
        {
            InformPopup.ClosePopup();

            if (reconnectPopup != null)
            {
                reconnectPopup.Close();
            }

            reconnectPopup = MainController.Instance.ShowConfirmPopup(
                    LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_TITLE),
                    LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_DESCRIPTION),
                    delegate()
                    {
                        Loader.LoadConnectionJson(this, delegate(Dictionary<string, ConnectionRecord> listOfConnectionParsed)
                                {
                            ConnectionSettings.ProcessConnectionSettings(listOfConnectionParsed[ConnectionSettings.ServerName], ConnectionSettings.ServerName);
                            Logger.Log(LogMode.Normal, LoggerLogType.Network, "recconect from ShowReconnectPopupInTime");

                            if (reconnectPopup != null)
                            {
                                reconnectPopup.Close();
                            }

                            reconnectPopup = null;
                            // Clearing the flag first lets StartReconnectProcessIfNoStarted launch
                            // a new Reconnect.
                            reconnectInProcess = false;
                            StartReconnectProcessIfNoStarted();
                                }, delegate()
                        {
                            MainController.Instance.ShowConfirmPopup(
                                "Compet Update",
                                "A new version of Compet is available for download.",
                                delegate()
                                {
                                    Application.OpenURL(SettingsProvider.Instance.LinksSettings.update_Url);
                                    Application.Quit();
                                },
                                "Update",
                                delegate()
                                {
                                    Application.Quit();
                                },
                                "Quit",
                                false);
                        }, delegate()
                        {
                            Logger.Log(LogMode.Normal, LoggerLogType.Network, "recconect from ShowReconnectPopupInTime");

                            if (reconnectPopup != null)
                            {
                                reconnectPopup.Close();
                            }

                            reconnectPopup = null;
                            reconnectInProcess = false;
                            StartReconnectProcessIfNoStarted();
                                });
                    },
                    LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_BUTTON_RECCONECT),
                    delegate()
                    {
                        Application.Quit();
                    },
                    LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_BUTTON_QUIT),
                    false);
    
        }
    }

    /// <summary>
    /// Handles one reply. An error (code above 1) closes the status popup and calls the head's
    /// error callback. Code 1 reloads settings. Any other reply whose code matches the head goes to
    /// the ok callback, and the rest go to anytime listeners. Exceptions from callbacks are logged,
    /// so the queue still advances.
    /// </summary>
    private void ProcessResponse(RawResponce responce)
    {
        if (responce.HasError)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.Network, responce.ErrorAsString);
        } else if (responce.MessageCodeCasted != ServerRequestsCodes.Ping)
        {
            Logger.Log(LogMode.Normal, LoggerLogType.Network, "responce : ", responce.MessageCodeCasted, " : ", responce.Message);
        }
        try
        {
            if (responce.HasError)
            {
                InformPopup.ClosePopup();
                if (calbackError != null && requestQueue.Count > 0)
                {
                    calbackError(responce);
                }
            }
            else if (responce.SettingsNeedToBeUpdated)
            {
                SettingsProvider.Instance.ParseSettings(responce);
                settingsUpdated = true;
            } else
            {
                if (calbackOk != null
                    && requestQueue.Count > 0
                    && requestQueue.Peek().requestCode == responce.MessageCodeCasted)
                {
                    InformPopup.ClosePopup();
                    calbackOk(responce);
                }
                else
                {
                    ProcessAnytimeResponce(responce);
                    // Anytime replies do not use up the head request. This flag skips the dequeue
                    // below and is reset for the next call.
                    anytimeRequestReceived = true;
                }

                if (recconectTryes > 0)
                {
                    recconectTryes = 0;
                }

            }
        }
        catch (Exception e)
        {
            Logger.Log(LogMode.Warning, LoggerLogType.Network, e);
        }
        if (!anytimeRequestReceived)
        {
            if (!settingsUpdated)
            {
                ProcessNextRequest();
            } else
            {
                // After a settings update the head is sent again instead of being dequeued.
                if (requestQueue.Count > 0)
                    RunNewServerRequest(requestQueue.Peek());
                settingsUpdated = false;
            }
        } else
        {
            anytimeRequestReceived = false;
        }
    }

    /// <summary>
    /// Drops the head, whether answered or abandoned, and sends the next request if there is one.
    /// Does nothing on an empty queue.
    /// </summary>
    private void ProcessNextRequest()
    {
        if (requestQueue.Count > 0)
        {
            requestQueue.Dequeue();
            if (requestQueue.Count > 0)
            {
                RunNewServerRequest(requestQueue.Peek());
            }
        }
    }

    bool anytimeRequestReceived = false;

    byte[] pingPongRequest;
    /// <summary>
    /// Half the round trip of the last ping, in milliseconds.
    /// </summary>
    double pingTime = 0;
    DateTime lastPingPongResponceSend;
    DateTime lastPingPongResponceReceived;

    /// <summary>
    /// Caller for ping pong
    /// </summary>
    IEnumerator EPingPongCaller(float timeBetweenCalls)
    {
        // Every 0.2 s it sends a ping once timeBetweenCalls seconds have passed since the last
        // one, but only while connected and idle. A busy queue or a disconnect resets the send
        // time to MinValue, so the next idle check pings at once.
        pingPongRequest = new ServerRequest(ServerRequestsCodes.Ping, "{\"id\": 1}", null, null, ServerRequestType.PinPong).Request;
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            if (!mainConnection.IsConnected)
            {
                lastPingPongResponceSend = DateTime.MinValue;
                continue;
            }

            if (requestQueue.Count > 0)
            {
                lastPingPongResponceSend = DateTime.MinValue;
                continue;
            }


            if (lastPingPongResponceSend.AddSeconds(timeBetweenCalls) > DateTime.Now)
            {
                continue;
            }

            lastPingPongResponceSend = DateTime.Now;
            SendStraightMessageToServer(pingPongRequest);

        }
    }

    private void PingPongResponceReceiver(string pingPongResponce)
    {
        lastPingPongResponceReceived = DateTime.Now;
        // Example: a ping sent at 0 ms and a pong at 80 ms give a pingTime of 40.
        pingTime = (lastPingPongResponceReceived - lastPingPongResponceSend).TotalMilliseconds / 2;
    }


    IEnumerator EPingPongTimeoutChecker(float pingPongTimeout)
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);

            if (!mainConnection.IsConnected)
            {
                lastPingPongResponceReceived = DateTime.MinValue;
                continue;
            }

            if (requestQueue.Count > 0)
            {
                lastPingPongResponceReceived = DateTime.MinValue;
                continue;
            }

            if (lastPingPongResponceReceived == DateTime.MinValue)
            {
                continue;
            }

            if (lastPingPongResponceReceived.AddSeconds(pingPongTimeout) < DateTime.Now && lastPingPongResponceSend > DateTime.MinValue)
            {
                Logger.Log(LogMode.Error, LoggerLogType.Network, "ping pong timeout");
                ProcessResponse(new RawResponce(1000, 1000, Encoding.ASCII.GetBytes("Stop request because of connection time out")));
                StartReconnectProcessIfNoStarted();
            }
        }
    }
}
