/*
 * Parses a reply's message text into the list of players available for raids, through
 * ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidPlayersResponce
{
    public static List<RaidPlayer> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetAvaibleForRaidPlayersFromServerResponce(responce.Message);
    }
}
