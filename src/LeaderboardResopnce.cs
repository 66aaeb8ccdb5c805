/*
 * Parses a reply's message text into leaderboard records grouped by record type, through
 * ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardResopnce 
{
    public static Dictionary<LeaderboardRecordType, List<LeaderboardRecord>> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.ParseLeaderboards(responce.Message);
    }
}
