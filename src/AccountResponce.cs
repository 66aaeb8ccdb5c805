/*
 * Static adapters that turn a server reply, given as a RawResponce or as message text already
 * taken from one, into account data through ServerResponceDeserializing.
 */
using UnityEngine;

public class AccountResponce
{
    public static AccountInfo GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.ReadAccountFromServerResponce(responce.Message);
    }

    public static AccountInfo GetData(string responce)
    {
        return ServerResponceDeserializing.ReadAccountFromServerResponce(responce);
    }

    public static AccountInfo GetShortData(RawResponce responce)
    {
        return ServerResponceDeserializing.ReadShortAccountFromServerResponce(responce.Message);
    }
}
