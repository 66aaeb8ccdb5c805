/*
 * Parses a reply's message text into a list of fight logs through ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class FightLogResponce
{
    public static List<FightLog> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.ParseFightLogs(responce.Message);
    }
}
