/// <summary>
/// Keeps one shared in-memory list of fight logs, filled from the server with arena and raid logs
/// through two asynchronous requests. Init and ProvideLogs both clear the list before requesting,
/// and each success handler appends its results and stamps lastReloadedTime. ProvideLogs returns
/// the cached list unless it is more than a minute old. AddLog puts a new entry at the front.
/// </summary>
public class FightLogProvider
{
    private System.DateTime lastReloadedTime;

    private const int RELOAD_INTERVAL_IN_MINUTES = 1;

    private static FightLogProvider _instance;

    private System.Collections.Generic.List<FightLog> logs = new System.Collections.Generic.List<FightLog>();

    private FightLogProvider()
    {
    }

    /// <summary>
    /// Created on first access; the private constructor leaves this as the only way to obtain an
    /// instance.
    /// </summary>
    public static FightLogProvider Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FightLogProvider();
            }
            return _instance;
        }
    }

    public void Init()
    {
        logs.Clear();
        LogsManagement.GetLogs(FightLogType.Arena, 0, 30,
            delegate (System.Collections.Generic.List<FightLog> serverLogs)
            {
                logs.AddRange(serverLogs);
                this.lastReloadedTime = TimeUtil.Now;
            },
            new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));

        LogsManagement.GetLogs(FightLogType.Raid, 0, 30,
            delegate (System.Collections.Generic.List<FightLog> serverLogs)
            {
                logs.AddRange(serverLogs);
                this.lastReloadedTime = TimeUtil.Now;
            },
            new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
    }

    public void ProvideLogs(Callbacks.LogsCallback responce)
    {
        // lastReloadedTime is set only by success handlers, so before any response it keeps its
        // default and this refetches. At 90 seconds old, 1.5 > 1 triggers a reload.
        if ((TimeUtil.Now - lastReloadedTime).TotalMinutes > RELOAD_INTERVAL_IN_MINUTES)
        {
            logs.Clear();
            LogsManagement.GetLogs(FightLogType.Arena, 0, 30,
                delegate (System.Collections.Generic.List<FightLog> serverLogs)
                {
                    logs.AddRange(serverLogs);
                    this.lastReloadedTime = TimeUtil.Now;
                },
                new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));

            LogsManagement.GetLogs(FightLogType.Raid, 0, 30,
                delegate (System.Collections.Generic.List<FightLog> serverLogs)
                {
                    logs.AddRange(serverLogs);
                    this.lastReloadedTime = TimeUtil.Now;
                    // The callback fires only from the raid handler; arena entries are included
                    // only if that request has already returned.
                    responce(logs);
                },
                new Callbacks.RawRespoceCallback(MainController.Instance.RequestErrorHappened));
        }
        else

        {
            responce(logs);
        }
    }

    public void AddLog(FightLog log)
    {
        // Both branches leave the new log at index 0.
        if (logs.Count > 0)
        {
            logs.Insert(0, log);
        }
        else
        {
            logs.Add(log);
        }
    }
}
