/*
 * Decodes a city reply, given as a RawResponce or as message text, into its building list paired
 * with account info, using ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityResponce
{
    public static KeyValuePair<List<Building>, AccountInfo> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetBuildingsFromServerResponce(responce.Message);
    }

    public static KeyValuePair<List<Building>, AccountInfo> GetData(string responce)
    {
        return ServerResponceDeserializing.GetBuildingsFromServerResponce(responce);
    }
}
