using System.Collections.Generic;
using UnityEngine;
using System;
using System.Collections;
using LitJson;

/// <summary>
/// Runs one arena search: registers server push handlers, schedules a timeout retry, and takes the
/// match through confirm or refuse into a fight.
/// </summary>
public class ArenaMatchMaker
{
    private bool RefusedByPlayer { get; set; }

    private Coroutine restartSearchCoroutine;
    private bool isAutoFight;

    bool opponentFinded;
    Action searchAction;

    private ArenaMatch arenaMatch;
    public ArenaMatch ArenaMatch { get { return arenaMatch; } }

    List<Pet> pets = new List<Pet>();
    List<int> battlePacks = new List<int>();
    string accountId = string.Empty;
    string entryId = string.Empty;

    public ArenaMatchMaker(List<Pet> pets, List<int> battlePacks, bool isAutoFight, string accountId)
    {
        this.pets = pets;
        this.battlePacks = battlePacks;
        this.accountId = accountId;
        this.isAutoFight = isAutoFight;

        FindMatch();
    }

    public void AddSearchAction(Action action)
    {
        searchAction = action;
    }

    /// <summary>
    /// All handlers are removed first so a repeated search never leaves the same callback
    /// registered twice.
    /// </summary>
    void FindMatch()
    {
        ArenaMatchController.Retry(this);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.ConnectToFight, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.ConnectToFight, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartFight);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartAutoFight);

        Debug.Log(accountId);

        // The timeout retry runs for ordinary searches and for searches aimed at a specific
        // account.
        if ((!Account.Instance.IsSubscribeActive || !string.IsNullOrEmpty(accountId)))
            restartSearchCoroutine = MainController.Instance.StartCoroutine(RestartSearchingOpponent());

        MyGAWrapper.NewDesignEvent("BATTLE:SEARCH");

        // An auto-fight listens only for the join push; the manual path also takes fight data as a
        // match found.
        if (isAutoFight)
        {
            ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnectAuto);
            BattleManagement.SearchOponentAutofight(GetPetIds(pets), battlePacks, null, () =>
            {
                Debug.Log("SearchOponentAutofight started");
            }, ProcessError);
        }
        else
        {
            ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnect);
            ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnect);
            if (!string.IsNullOrEmpty(accountId))
            {
                BattleManagement.SearchOponent(GetPetIds(pets), battlePacks, accountId, () =>
                {
                    if (searchAction != null)
                        searchAction();
                    Debug.Log("SearchOponent started");
                    Account.Instance.SearchFriendFight = false;
                }, ProcessError);
            }
            else
            {
                BattleManagement.SearchOponent(GetPetIds(pets), battlePacks, null, () =>
                {
                    if (searchAction != null)
                        searchAction();

                    if (Account.Instance.IsSubscribeActive)
                        UserManagement.AccountPreview();

                    Debug.Log("SearchOponent started");
                    Account.Instance.SearchFriendFight = false;
                }, ProcessError);
            }
        }
    }

    void AsyncArenaConnect(string message)
    {
        // Stops the pending timeout from offering a new search once a match has arrived.
        opponentFinded = true;

        ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.JoinArena);
        ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.ConnectToFight);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnect);

        // Throws if pets is empty; only a null first entry is guarded.
        if (pets[0] != null)
            MyGAWrapper.NewDesignEvent("Arena start:" + Account.Instance.Level + ":" + pets[0].SettingsID + ":" + Account.Instance.Info.equippedBattlepack);

        if (restartSearchCoroutine != null)
        {
            MainController.Instance.StopCoroutine(restartSearchCoroutine);
            restartSearchCoroutine = null;
        }

        // Clear runs after parsing: it removes this handler and the coroutine, and the refuse and
        // start handlers are registered again afterwards.
        arenaMatch = ServerResponceDeserializing.ParseArenaMatch(message);
        Clear();

        MyGAWrapper.NewDesignEvent("BATTLE:STARTED");

        ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartFight);
        ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncArenaRefuse, OnRefuse);

        // Without an active subscribe mode the match is confirmed automatically. Against a named
        // opponent a ready chat message is sent first, and the confirm waits for it.
        if (!Account.Instance.IsSubscribeActive)
        {
            if (string.IsNullOrEmpty(ArenaMatch.OpponentAccountId))
                OnConfirm();
            else
                FriendsManagement.SentChatMessage(new ReadyForSubscribeMatchMessage(ArenaMatch.OpponentAccountId, ArenaMatch.OpponentName),
                () =>
                {
                    OnConfirm();
                },
                (RawResponce raw) =>
                {
                    MainController.Instance.RequestErrorHappened(raw);
                });
        }
        else
        {
            ScreenController.Instance.CloseAll();
            ScreenController.Instance.Show<ArenaOpponentFound>(true).Init(this);
        }
        EnviromentSoundProvider.Instance.OnFoundOpponent();
    }

    /// <summary>
    /// Serves two calls. The first, with entryId still empty, is the match found. After
    /// StartAutoFight registers it for fight data, a later call brings the finished auto-fight
    /// result.
    /// </summary>
    void AsyncArenaConnectAuto(string message)
    {
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.ConnectToFight, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnectAuto);

        // Compared with "" and not null, because entryId starts as string.Empty.
        if (entryId == string.Empty)
        {
            arenaMatch = ServerResponceDeserializing.ParseArenaMatch(message);
            entryId = arenaMatch.entryId;

            ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartAutoFight);
            OnConfirm();
        }
        else
        {
            Clear();

            TurnFightData turnFight = TurnFightResponce.GetData(message);

            var searchPopup = ScreenController.Instance.GetTop() as SearchOpponentPopup;
            if (searchPopup != null)
                searchPopup.Close();

            ScreenController.Instance.Show<AutoBattleEndPopup>(false).Init(turnFight);

            MyGAWrapper.NewDesignEvent("ARENA_RES_AUTO:" + Account.Instance.Info.equippedBattlepack + (turnFight.playerIsWinner ? ":WIN" : ":LOSE") + ":" + Account.Instance.Level);
            MyGAWrapper.NewDesignEvent("ARENA_RES_AUTO:" + (turnFight.playerIsWinner ? "WIN:" : "LOSE:") + Account.Instance.Info.equippedBattlepack + ":" + Account.Instance.Level);
        }
    }

    void StartFight(string message)
    {
        ScreenController.Instance.CloseAll();
        string fightId = ServerResponceDeserializing.ParseFightId(message);
        BattleController.Instance.StartBattle(fightId, BattleType.JoiningArena);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartFight);
        // A started fight ends subscribe mode, so a later stop does not offer a new subscribe
        // search.
        Account.Instance.IsSubscribeActive = false;
        ArenaMatchController.Destroy();
    }

    void OnRefuse(string message)
    {
        string refuserID = ServerResponceDeserializing.ParseRefuseResponce(message);
        // True when the other player refused. Our own refusal closes the search without showing a
        // popup.
        RefusedByPlayer = refuserID != Account.Instance.ID;
        OnStopSearch();
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncArenaRefuse, OnRefuse);
    }

    void StartAutoFight(string message)
    {
        string fightId = ServerResponceDeserializing.ParseFightId(message);
        // The fight id is parsed but not used. Here only the handler swap matters: fight data now
        // goes to the result branch of AsyncArenaConnectAuto.
        ConnectionManager.Instance.RegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartAutoFight);
    }

    IEnumerator RestartSearchingOpponent()
    {
        // Fires at 60% of the server join timeout, so the client leaves the arena before the
        // server times out; with 30 s the wait is 18 s.
        yield return new WaitForSeconds(SettingsProvider.Instance.JoinArenaTimeoutSec * 0.6f);
        if (!opponentFinded)
        {
            BattleManagement.LeaveArena(() =>
            {
                MyGAWrapper.NewDesignEvent("BATTLE:NO_OPPONENT_FOUND");
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.ARENA_SEARCH_NO_OPPONENT_FOUND_TITLE),
                    LocalizationProvider.GetString(StringKey.ARENA_SEARCH_NO_OPPONENT_FOUND_DESCRIPTION), () =>
                    {
                        FindMatch();
                    },
                    LocalizationProvider.GetString(StringKey.POPUP_YES), () =>
                    {
                        Clear();
                        if (ScreenController.Instance.HasPanel<SearchOpponentPopup>())
                            ScreenController.Instance.GetPanel<SearchOpponentPopup>().Close();
                    }, LocalizationProvider.GetString(StringKey.POPUP_NO), false);
            }, ProcessError);
        }
    }

    /// <summary>
    /// Leaves the arena on the server, then clears handlers and drops the controller reference
    /// before any follow-up popup is shown.
    /// </summary>
    public void OnStopSearch(Action leaveAction = null)
    {
        MyGAWrapper.NewDesignEvent("BATTLE:STOP_SEARCH_CLICK");
        BattleManagement.LeaveArena(() =>
        {
            if (leaveAction != null)
                leaveAction();
            Clear();
            ArenaMatchController.Destroy();
            if (Account.Instance.IsSubscribeActive)
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.SUBSCRIBE_OPPONENT_REFUSED_TITLE),
                    LocalizationProvider.GetString(StringKey.SUBSCRIBE_OPPONENT_REFUSED_DESCRIPTION), () =>
                    {
                        // A retry from this popup runs on this maker again, which FindMatch
                        // registers with the controller once more.
                        FindMatch();
                    },
                    LocalizationProvider.GetString(StringKey.POPUP_YES), () =>
                    {
                        Account.Instance.IsSubscribeActive = false;
                        ScreenController.Instance.CloseAll();
                        UserManagement.AccountPreview();
                    }, LocalizationProvider.GetString(StringKey.POPUP_NO), true);
            }
            else if (RefusedByPlayer)
            {
                if (ScreenController.Instance.HasPanel<SearchOpponentPopup>())
                    ScreenController.Instance.GetPanel<SearchOpponentPopup>().Close();
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.ARENA_OPPONENT_REFUSED_TITLE),
                        LocalizationProvider.GetString(StringKey.ARENA_OPPONENT_REFUSED_DESCRIPTION), () =>
                        {
                        }, (Action)null);
            }
        }, ProcessError);
    }

    /// <summary>
    /// Requires arenaMatch, so it must not be called before a match message has been parsed.
    /// </summary>
    public void OnConfirm()
    {
        BattleManagement.ConfirmArenaMatch(arenaMatch.entryId, () =>
        {
            if (Account.Instance.IsSubscribeActive)
                ScreenController.Instance.Show<SearchOpponentPopup>(true);
        }, (RawResponce raw) =>
        {
            MainController.Instance.RequestErrorHappened(raw);
        });
    }

    /// <summary>
    /// Removes every handler this class can register and stops the timeout coroutine. It can be
    /// called repeatedly.
    /// </summary>
    public void Clear()
    {
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.ConnectToFight, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnectAuto);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnectAuto);

        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncFightData, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.ConnectToFight, AsyncArenaConnect);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartFight);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncJoinArena, StartAutoFight);
        ConnectionManager.Instance.UnRegisterAnytimeResponce(ServerRequestsCodes.AsyncArenaRefuse, OnRefuse);

        ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.JoinArena);
        ConnectionManager.Instance.ProcessNextIfTopRequestIsThis(ServerRequestsCodes.ConnectToFight);

        if (restartSearchCoroutine != null)
        {
            MainController.Instance.StopCoroutine(restartSearchCoroutine);
            restartSearchCoroutine = null;
        }
    }

    private List<string> GetPetIds(List<Pet> pets)
    {
        List<string> ids = new List<string>();
        foreach (var pet in pets)
            ids.Add(pet.ID);
        return ids;
    }

    #region Errors
    private void ProcessError(RawResponce errorStr)
    {
        MyGAWrapper.NewDesignEvent("BATTLE:ERROR:" + errorStr.ErrorCode);
        // Error code 5 means the player is already in a fight. That error is only logged, and the
        // search state is left as it is.
        if (errorStr.ErrorCode == 5)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "player in fight already");
            return;
        }

        Clear();
        MainController.Instance.RequestErrorHappened(errorStr);
    }
    #endregion
}
