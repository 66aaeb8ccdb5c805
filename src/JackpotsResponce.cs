/*
 * Turns a reply's message text into jackpot records through ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class JackpotsResponce 
{
    public static List<JackpotRecord> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetJackpotList(responce.Message);
    }
}
