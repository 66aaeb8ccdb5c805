/*
 * Holds one server reply as a message code, an error code and a byte body, and reads meaning from
 * the error code. A code above 1 is an error, exactly 1 asks for a settings reload, and 0 or below
 * is a normal reply. The body comes out either as the error or as the message, never both, and is
 * decoded as UTF-8.
 */
using UnityEngine;
using System.Text;

public class RawResponce 
{
    short messageCode = 0;
    short errorCode = 0;

    byte[] body = null;


    public RawResponce()
    {
    }

    public RawResponce(short errorCode, short messageCode, byte[] message)
    {
        this.errorCode = errorCode;
        this.messageCode = messageCode;
        body = message;
    }
    public short MessageCode
    {
        get
        {
            return messageCode;
        }
    }

    public ServerRequestsCodes MessageCodeCasted
    {
        get
        {
            return (ServerRequestsCodes)messageCode;
        }
    }

    public bool HasError
    {
        get
        {
            return errorCode > 1;
        }
    }


    public bool SettingsNeedToBeUpdated
    {
        get
        {
            return errorCode == 1;
        }
    }

    public short ErrorCode
    {
        get
        {
            return errorCode;
        }
    }

    public byte[] errorBody
    {
        get
        {
            return HasError ? body : null;
        }
    }

    public byte[] rawMessage
    {
        get
        {
            return !HasError ? body : null;
        }
    }

    public string Message
    {
        get
        {
            // An error reply gives an empty string here instead of its decoded body; ErrorAsString
            // returns that body.
            if (HasError) return string.Empty;
            return Encoding.UTF8.GetString(rawMessage, 0, rawMessage.Length);
        }
    }

    public string ErrorAsString
    {
        get
        {
            if (!HasError) return string.Empty;
            return Encoding.UTF8.GetString(errorBody, 0, errorBody.Length);
        }
    }
}
