/*
 * Maps a reply's message text to a string-to-bool table of raid availability through
 * ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CheckAvaibleForRaidResponce
{
    public static Dictionary<string, bool> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetCheckAvailableForRaidPlayersFromServerResponce(responce.Message);
    }
}
