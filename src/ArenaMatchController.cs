/*
 * Turns a JSON match description into an ArenaMatch with both sides' pet and battle packs plus
 * details about the opponent. It also keeps at most one ArenaMatchMaker in a static field.
 * CreateMatch or Retry installs a maker, Searching reports whether one is held, StopSearch passes
 * a stop request to it, and Destroy drops it so that Searching turns false again.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;

public class ArenaMatch
{
    public string entryId;
    public ArenaMatchData myData = new ArenaMatchData();
    public ArenaMatchData hisData = new ArenaMatchData();

    public int OpponentCityLevel { get; set; }
    public int OpponentRating { get; set; }
    public string OpponentName { get; set; }
    public string OpponentAccountId { get; set; }

    /// <summary>
    /// A null value falls back to an empty string for ids and names and to 0 for level and rating.
    /// If a whole group such as "pets" is null, that side keeps the ArenaMatchData defaults. If
    /// only its "my" or "his" entry is null, that side's value is set to null instead.
    /// </summary>
    public static ArenaMatch Parse(JsonData data)
    {
        ArenaMatch match = new ArenaMatch();
        match.entryId = data["entryId"] != null ? (string)data["entryId"] : string.Empty;

        if (data["pets"] != null)
        {
            match.myData.pet = data["pets"]["my"] != null ? Pet.Parse(data["pets"]["my"]) : null;
            match.hisData.pet = data["pets"]["his"] != null ? Pet.Parse(data["pets"]["his"]) : null;
        }

        if (data["battlepacks"] != null)
        {
            match.myData.battlepacks = data["battlepacks"]["my"] != null ? BattlePack.Parse(data["battlepacks"]["my"]) : null;
            match.hisData.battlepacks = data["battlepacks"]["his"] != null ? BattlePack.Parse(data["battlepacks"]["his"]) : null;
        }

        if (data["opponent"] != null)
        {
            match.OpponentCityLevel = data["opponent"]["cityLevel"] != null ? (int)data["opponent"]["cityLevel"] : 0;
            match.OpponentRating = data["opponent"]["rating"] != null ? (int)data["opponent"]["rating"] : 0;
            match.OpponentName = data["opponent"]["name"] != null ? (string)data["opponent"]["name"] : string.Empty;
            match.OpponentAccountId = data["opponent"]["id"] != null ? (string)data["opponent"]["id"] : string.Empty;
        }
        return match;
    }
}

public class ArenaMatchController
{
    /// <summary>
    /// The only maker shared by every static member; CreateMatch and Retry replace it rather than
    /// queue another.
    /// </summary>
    static ArenaMatchMaker arenaMatchMaker;

    #region Properties
    public static bool Searching
    {
        get
        {
            if (arenaMatchMaker != null)
                return true;
            else
                return false;
        }
    }
    #endregion

    /// <summary>
    /// Any maker already held is discarded, so starting a new search abandons the previous one from
    /// this controller's point of view.
    /// </summary>
    public static void CreateMatch(List<Pet> pets, List<int> battlePacks, bool isAutoFight, string accountId, Action searchAction = null)
    {
        arenaMatchMaker = new ArenaMatchMaker(pets, battlePacks, isAutoFight, accountId);
        if (searchAction != null)
            arenaMatchMaker.AddSearchAction(searchAction);
    }

    public static void Retry(ArenaMatchMaker maker)
    {
        arenaMatchMaker = maker;
    }

    /// <summary>
    /// When no maker is held, the action is never passed on, so the caller gets no callback.
    /// </summary>
    public static void StopSearch(Action action)
    {
        if (Searching)
        {
            arenaMatchMaker.OnStopSearch(action);
        }
    }

    public static void Destroy()
    {
        arenaMatchMaker = null;
    }
}

public class ArenaMatchData
{
    public Pet pet = new Pet(string.Empty, 0, string.Empty, 0);
    public BattlePack battlepacks = new BattlePack();
}
