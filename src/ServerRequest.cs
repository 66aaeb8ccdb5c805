/*
 * Describes one server call: its code, body, callbacks, type and timeout. It also packs the call
 * into the binary frame that is sent.
 */
using System;
using System.Text;
using UnityEngine;

public class ServerRequest {
    private const byte HEADER_KEY = 12;
    private const int HEADER_KEY_LENGHT = 1;
    public ServerRequestsCodes requestCode;
    public int timeout;
    public Action<RawResponce> callbackOk;
    public Action<RawResponce> callbackError;
    public ServerRequestType type;
    private readonly string body;

    public ServerRequest(ServerRequestsCodes requestCode, string body, Action<RawResponce> callbackOk, Action<RawResponce> callbackError, ServerRequestType type = ServerRequestType.Default) {
        this.requestCode = requestCode;
        this.body = body;
        this.callbackOk = callbackOk;
        this.callbackError = callbackError;
        this.type = type;
        // The timeout depends on the type, with a long one for Friends and the value 11 for
        // Default and any other type.
        switch (type) {
            case ServerRequestType.PinPong:
                timeout = 5;
                break;
            case ServerRequestType.Friends:
                timeout = 120; 
                break;
            case ServerRequestType.Purchase:
                timeout = 5;
                break;
            default:
                timeout = 11;
                break;
        }
    }

    /// <summary>
    /// Only Default requests ask for the cover to be shown.
    /// </summary>
    public bool ShowCover {
        get {
            return type == ServerRequestType.Default;
        }
    }

    /// <summary>
    /// Frame layout: the header byte, then the Int16 request code, then the settings version, then
    /// the body length as an int, then the UTF-8 body. BitConverter writes these in the machine's
    /// byte order. Each Array.Copy offset is the sum of the lengths written before it.
    /// </summary>
    public byte[] Request {
        get {
            byte[] reqeustCodeBytes = BitConverter.GetBytes((Int16)requestCode);
            byte[] songVersion = BitConverter.GetBytes(SettingsProvider.Instance.SettingsVersion);
            byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            byte[] bodyLengthBytes = BitConverter.GetBytes(bodyBytes.Length);
            int length = (int)(1 + reqeustCodeBytes.Length +
                               songVersion.Length + bodyLengthBytes.Length + bodyBytes.Length);
            var request = new byte[length];

            request [0] = HEADER_KEY;
            Array.Copy(reqeustCodeBytes, 0, request, HEADER_KEY_LENGHT, reqeustCodeBytes.Length);
            Array.Copy(songVersion, 0, request, HEADER_KEY_LENGHT + reqeustCodeBytes.Length,  songVersion.Length);
            Array.Copy(bodyLengthBytes, 0, request, HEADER_KEY_LENGHT + reqeustCodeBytes.Length + songVersion.Length, bodyLengthBytes.Length);
            Array.Copy(bodyBytes, 0, request, HEADER_KEY_LENGHT + reqeustCodeBytes.Length + songVersion.Length + bodyLengthBytes.Length, bodyBytes.Length);

            return request;
        }
    }

    /// <summary>
    /// Joins the request code's enum name and the body with " : ".
    /// </summary>
    public string Message {
        get {
            return requestCode + " : " + body;
        }
    }
}
