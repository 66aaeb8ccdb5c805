/*
 * Parses a reply's message text into a list of purchase records through
 * ServerResponceDeserializing.
 */
using UnityEngine;
using System.Collections.Generic;

public class PurchasesResponce
{
    public static List<PurchaseRecord> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetPurchasesList(responce.Message);
    }
}
