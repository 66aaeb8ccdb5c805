/*
 * Extracts the shop payload string from a reply's message text through
 * ServerResponceDeserializing.
 */
using UnityEngine;

public class PEDsShopResponce
{
    public static string GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetPEDsShopPayload(responce.Message);
    }
}
