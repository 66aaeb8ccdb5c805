/*
 * Runs a device-code login against the Graph API in two stages. LogIn fetches a code.
 * GetTockenBasedInHTTPLoginPesponce then polls for a token at the server's interval until it
 * succeeds, the code expires or the tries run out. Every poll reuses the app id that LogIn stored,
 * so LogIn must come first. One flag refuses both calls while polling runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class FacebookHTTPTokenReceiver : MonoBehaviour
{
	private string _appId;

	public static FacebookHTTPTokenReceiver Instance;

	void Awake()
	{
		Instance = this;
	}

	public void LogIn(string appId, string scope, Action<FBHTTPLogInResponce> callback)
	{
		if (autorizationInProcess)
		{
			Debug.LogWarning("autorization is already in process");
			return;
		}

		StartCoroutine(ELogIn(appId, scope, callback));
	}

	IEnumerator ELogIn(string appId, string scope, Action<FBHTTPLogInResponce> callback)
	{
		// Kept for AutorizationRequest, which builds its URL from it.
		_appId = appId;

		string url = string.Format("https://graph.facebook.com/oauth/device?type={0}&client_id={1}&scope={2}", "device_code", _appId, scope);

		WWW www = new WWW(url);

		yield return www;

		// A failed request hands the caller null, not its error body read as a login response.
		var responce = string.IsNullOrEmpty(www.error) ? JsonParser.Decode<FBHTTPLogInResponce>(www.text) : null;

		Debug.Log(www.text);

		if (callback != null)
		{
			callback.Invoke(responce);
		}
	}

	private bool autorizationInProcess;

	public void GetTockenBasedInHTTPLoginPesponce(FBHTTPLogInResponce responce, Action<FBHTTPAutorizationSuccess> tockenReceivedCallback, Action<string> errorCallback)
	{
		if(autorizationInProcess)
		{
			Debug.LogWarning("autorization is already in process");
			return;
		}

		// This flag is cleared on success, on code expiry and when every try has run out.
		autorizationInProcess = true;

		StartCoroutine(EGetTockenBasedInHTTPLoginPesponce(responce, tockenReceivedCallback, errorCallback));
	}

	IEnumerator EGetTockenBasedInHTTPLoginPesponce(FBHTTPLogInResponce responce, Action<FBHTTPAutorizationSuccess> tockenReceivedCallback, Action<string> errorCallback)
	{
		// Integer division sets the try count: an expiry of 420 and an interval of 5 give 84
		// tries, and an interval of zero throws.
		int amountOfTryes = responce.expires_in / responce.interval;

		for (int i = 0; i < amountOfTryes; i++)
		{
			Debug.Log("try to auth " + (amountOfTryes - i) + " left ");

			yield return new WaitForSeconds(responce.interval);

			// Yielding a nested coroutine waits for its request to finish before the next try
			// begins.
			yield return AutorizationRequest(responce, (token) => 
			{
				Debug.LogError("!!!!!!!!!!!!!!! " + token);

				// Pushing the counter to the end lets this pass finish and then ends the loop.
				i = amountOfTryes;
				autorizationInProcess = false;

				if (tockenReceivedCallback != null)
				{
					tockenReceivedCallback.Invoke(token);
				}
			}, error => 
			{
				// Only an expired code stops early; any other error message lets polling go on
				// until the tries run out.
				if(error.error.message.Equals("code_expired"))
				{
					i = amountOfTryes;
					autorizationInProcess = false;

					if(errorCallback != null)
					{
						errorCallback.Invoke(error.error.message);
					}
				}
			});
		}
		// Also reached when the tries run out, in which case neither callback is called.
		autorizationInProcess = false;
	}

	IEnumerator AutorizationRequest(FBHTTPLogInResponce data, Action<FBHTTPAutorizationSuccess> tockenReceivedCallback, Action<FBHTTPAutorizationError> errorCallback)
	{
		string url = string.Format("https://graph.facebook.com/oauth/device?type={0}&client_id={1}&&code={2}", "device_token", _appId, data.code);

		Debug.Log(url);

		WWW www = new WWW(url);

		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			Debug.Log("test = authorization response received");

			var responce = JsonParser.Decode<FBHTTPAutorizationSuccess>(www.text);

			if (tockenReceivedCallback != null)
			{
				tockenReceivedCallback.Invoke(responce);
			}
		}
		else
		{
			Debug.Log(www.error);
			Debug.Log(www.text);

			// The failure body is decoded as an error object, whose nested error message the
			// polling handler reads.
			var responce = JsonParser.Decode<FBHTTPAutorizationError>(www.text);

			if (errorCallback != null)
			{
				errorCallback.Invoke(responce);
			}
		}
	}
}
