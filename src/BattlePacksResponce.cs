/*
 * Decodes a reply's message text into the battle pack shop, keyed by string, through
 * ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattlePacksResponce
{
    public static Dictionary<string, BattlePack> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetBattlePackShopFromServerResponce(responce.Message);
    }
}
