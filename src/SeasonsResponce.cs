/*
 * Parses a reply's message text into active season records through ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeasonsResponce
{
    public static List<ActiveSeasonRecord> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetSeasonsList(responce.Message);
    }
}
