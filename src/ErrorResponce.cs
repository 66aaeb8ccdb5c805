/*
 * Returns the reply unchanged, so error handlers get the raw code and body.
 */
using UnityEngine;

public class ErrorResponce
{
    public static RawResponce GetData(RawResponce responce)
    {
        return responce;
    }
}
