/*
 * Wraps account requests to the server. Each method encodes its parameters as JSON and sends them
 * through ConnectionManager.Instance.SendMessageToServer with a request code, then handles the
 * reply in a success lambda and a failure lambda. On success most methods replace
 * Account.Instance.Info with the account the server returned, while link and unlink calls update
 * the current profile instead, and then the caller's callback runs. On failure the raw reply goes
 * through ErrorResponce.GetData to the failure callback. Each callback is skipped when null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public static class UserManagement
{
	#region DataClases
	/// <summary>
	/// These request bodies are serialized with Unity's JsonUtility, which uses the public field
	/// names as JSON keys, so renaming a field changes what the server receives.
	/// </summary>
	class GetAccountByAccountId
	{
		public string accountId;
	}

	class GetAccountByFacebookId
	{
		public string facebookId;
	}

	/// <summary>
	/// The zero initializer is overwritten by SetAccountRankingPoints before serialization.
	/// </summary>
	class RatingRequest
	{
		public int rating = 0;
	}
	#endregion

	/// <summary>
	/// Creates a new account under the given name. The request also carries the client version and
	/// the device, OS and platform strings, the same fields every sign-in sends.
	/// </summary>
	public static void SignUp(string name, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
	{
		var parameters = new Dictionary<string, string> ();
		parameters.Add("name", name);
		parameters.Add("clientVersion", PublicVariables.ClientVersion);
		parameters.Add("device", DeviceInfo.Device());
		parameters.Add("os", DeviceInfo.OS());
		parameters.Add("platform", DeviceInfo.Platform());
		                                  
		String parametersString = JsonParser.Encode(parameters);
		// The account info is stored before calbackOk runs, so the callback can already read the
		// new account from Account.Instance. Only the sign-up and sign-in calls pass the two
		// trailing arguments; the other requests use SendMessageToServer's defaults.
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignUp, parametersString, (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);

			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		}, true, ServerRequestType.Default);
	}

	/// <summary>
	/// Signs in with a token instead of a name; the reply is stored the same way as in SignUp.
	/// </summary>
	public static void SignInWithToken(string token, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){	
		var parameters = new Dictionary<string, string> ();
		parameters.Add("token", token);
		parameters.Add("clientVersion", PublicVariables.ClientVersion);
		parameters.Add("device", DeviceInfo.Device());
		parameters.Add("os", DeviceInfo.OS());
		parameters.Add("platform", DeviceInfo.Platform());

		String parametersString = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignInWithToken, parametersString, (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		}, true, ServerRequestType.Default);
	}

	/// <summary>
	/// Besides storing the account, a successful email sign-in links the email on the current
	/// profile.
	/// </summary>
	public static void SignInWithEmail(string email, string password, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){	
		var parameters = new Dictionary<string, string> ();
		parameters.Add("email", email);
		parameters.Add("password", password);
		parameters.Add("clientVersion", PublicVariables.ClientVersion);
		parameters.Add("device", DeviceInfo.Device());
		parameters.Add("os", DeviceInfo.OS());
		parameters.Add("platform", DeviceInfo.Platform());
		
		String parametersString = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignInWithEmail, parametersString, (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
            Profile.ProfileManager.GetCurrentProfile().LinkEmail(email);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		}, true, ServerRequestType.Default);
	}

	public static void SignInWithFB(string accessToken, string name, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){	
		var parameters = new Dictionary<string, string> ();
		parameters.Add("accessToken", accessToken);
		parameters.Add("clientVersion", PublicVariables.ClientVersion);
		parameters.Add("device", DeviceInfo.Device());
		parameters.Add("os", DeviceInfo.OS());
		parameters.Add("platform", DeviceInfo.Platform());
		
		String parametersString = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignInWithFacebook, parametersString, (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
            
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		}, true, ServerRequestType.Default);
	}


    /// <summary>
    /// An object-valued dictionary is used so that useIosSettings is encoded as a JSON boolean
    /// false rather than as text; the other fields match the other sign-ins.
    /// </summary>
    public static void SignInWithGPlus(string idToken, string name, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){
        var parameters = new Dictionary<string, object>();
        parameters.Add("idToken", idToken);
        parameters.Add("clientVersion", PublicVariables.ClientVersion);
        parameters.Add("device", DeviceInfo.Device());
        parameters.Add("os", DeviceInfo.OS());
        parameters.Add("platform", DeviceInfo.Platform());
        parameters.Add("useIosSettings", false);

        String parametersString = JsonParser.Encode(parameters);
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignInWithGoogle, parametersString, (RawResponce responceOk) =>
        {
            Account.Instance.Info = AccountResponce.GetData(responceOk);

            if (calbackOk != null)
            {
                calbackOk();
            }
        }, (RawResponce responceFail) =>
        {
            if (calbackFail != null)
            {
                calbackFail(ErrorResponce.GetData(responceFail));
            }
        }, true, ServerRequestType.Default);
    }
	

	

	/// <summary>
	/// Attaches email and password credentials to the signed-in account. On success only the local
	/// profile is updated, and Account.Instance.Info is left unchanged.
	/// </summary>
	public static void LinkEmail(string email, string password, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){	
		var parameters = new Dictionary<string, string> ();
		parameters.Add("email", email);
		parameters.Add("password", password);
		
		String parametersString = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.LinkEmail, parametersString, (RawResponce responceOk)=>{
            Profile.ProfileManager.GetCurrentProfile().LinkEmail(email);

			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// On success the token and the given name are stored on the current profile.
	/// </summary>
	public static void LinkFB(string accessToken, string name, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){	
		var parameters = new Dictionary<string, string> ();
		parameters.Add("accessToken", accessToken);
		
		String parametersString = JsonParser.Encode(parameters);
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.LinkFacebook, parametersString, (RawResponce responceOk)=>{
            Profile.ProfileManager.GetCurrentProfile().LinkFacebookToken(accessToken, name);

			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

    /// <summary>
    /// Sends an empty JSON object because the request takes no parameters; the profile's Facebook
    /// token is cleared only after the server confirms.
    /// </summary>
    public static void UnLinkFB(Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UnLinkFacebook, "{}", (RawResponce responceOk) =>
        {
            Profile.ProfileManager.GetCurrentProfile().UnlinkFacebookToken();

            if (calbackOk != null)
            {
                calbackOk();
            }
        }, (RawResponce responceFail) =>
        {
            if (calbackFail != null)
            {
                calbackFail(ErrorResponce.GetData(responceFail));
            }
        });
    }


    /// <summary>
    /// Works like LinkFB but for a Google id token, and again sends useIosSettings as a boolean.
    /// </summary>
    public static void LinkGPlus(string idToken, string name, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail){
        var parameters = new Dictionary<string, object>();
        parameters.Add("idToken", idToken);
        parameters.Add("useIosSettings", false);

        String parametersString = JsonParser.Encode(parameters);
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.LinkGoogle, parametersString, (RawResponce responceOk) =>
        {
            Profile.ProfileManager.GetCurrentProfile().LinkGooglePlusToken(idToken, name);

            if (calbackOk != null)
            {
                calbackOk();
            }
        }, (RawResponce responceFail) =>
        {
            if (calbackFail != null)
            {
                calbackFail(ErrorResponce.GetData(responceFail));
            }
        });
    }

    /// <summary>
    /// Works like UnLinkFB; the local Google link is removed only on success.
    /// </summary>
    public static void UnLinkGPlus(Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UnLinkGoogle, "{}", (RawResponce responceOk) =>
        {
            Profile.ProfileManager.GetCurrentProfile().UnLinkGooglePlus();

            if (calbackOk != null)
            {
                calbackOk();
            }
        }, (RawResponce responceFail) =>
        {
            if (calbackFail != null)
            {
                calbackFail(ErrorResponce.GetData(responceFail));
            }
        });
    }
	
	/// <summary>
	/// Sends client data to the server as a JSON string nested under "data".
	/// </summary>
	public static void SetClientData(ClientData clientData, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail){
		string clientDataString = JsonParser.Encode(clientData);
		// Wrapping the text in backslashes and then deleting every backslash removes all backslash
		// characters from the encoded text, both the two just added and any that Encode produced.
		clientDataString = string.Format ("\\{0}\\", clientDataString);
		clientDataString = clientDataString.Replace ("\\", string.Empty);

        var jobject = new Dictionary<string, object>();
        jobject.Add("data", clientDataString);
        // The text is stored as a string value and the object is encoded again, so the server gets
        // the client data as a JSON string inside {"data": ...}, not as a nested object.
        clientDataString = JsonParser.Encode(jobject);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetClientData, clientDataString, (RawResponce responceOk) =>{
			if(callbackOk != null){
				callbackOk();
			}
		}, (RawResponce responceFail) =>{
			if(callbackFail != null){
				callbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// Signs out on the server. This method clears no local account or profile state.
	/// </summary>
	public static void Logout(Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SignOut, "{}", (RawResponce responceOk)=>{
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// Refreshes Account.Instance.Info from the server's view of the signed-in account; both
	/// callbacks default to null.
	/// </summary>
	public static void AccountPreview(Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetCurrentAccount, "{}", (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// Looks up another account by id. The short data goes only to the callback, and
	/// Account.Instance is not touched.
	/// </summary>
	public static void GetAnyAccountPreview(string accountId, Callbacks.AccountInfoCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.AnyAccountInfo, 
		                                               JsonUtility.ToJson(new GetAccountByAccountId() { accountId = accountId }).ToString(), 
		                                               (RawResponce responceOk)=>{
			var account = AccountResponce.GetShortData(responceOk);
			
			if(calbackOk != null){
				calbackOk(account);
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// The same lookup as GetAnyAccountPreview, keyed by Facebook id.
	/// </summary>
	public static void GetAnyAccountPreviewByFacebookId(string facebookId, Callbacks.AccountInfoCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.FacebookAnyAccountInfo,
		                                               JsonUtility.ToJson(new GetAccountByFacebookId() { facebookId = facebookId }).ToString(),
		                                               (RawResponce responceOk)=>{
			var account = AccountResponce.GetShortData(responceOk);
			
			if(calbackOk != null){
				calbackOk(account);
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});

	}

	/// <summary>
	/// Sets the account's rating on the server; the reply carries the updated account, which
	/// replaces Account.Instance.Info.
	/// </summary>
	public static void SetAccountRankingPoints(int rating, Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetRating,
		                                               JsonUtility.ToJson(new RatingRequest { rating = rating }).ToString(), 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// This request and the slot, restore and tutorial requests below send an empty body. The
	/// server applies the change and returns the whole account, which replaces the local copy
	/// before the callback runs.
	/// </summary>
	public static void BuyExtraPetSlots(Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyPetSlot,
		                                               "{}", 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	public static void BuyExtraBeastsSlots(Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyBeastFightSlot,
		                                               "{}", 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	public static void RestoreBeastFights(Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.RestoreBeastFights,
		                                               "{}", 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	public static void TutorialEndAchievement(Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.TutorialAchievement,
		                                               "{}", 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// The achievement id is sent as text under "achievementId", and the returned account replaces
	/// the local one.
	/// </summary>
	public static void ClaimAchievementReward(string achievemntId, Callbacks.EmptyCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		var parameters = new Dictionary<string, string> ();
		parameters.Add("achievementId", achievemntId);
		String parametersString = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ClaimAchievementReward,
		                                               parametersString, 
		                                               (RawResponce responceOk)=>{
			Account.Instance.Info = AccountResponce.GetData(responceOk);
			
			if(calbackOk != null){
				calbackOk();
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}

	/// <summary>
	/// Asks the server for selected account fields, here only InvitedFriendsCount, and passes the
	/// value to the callback as text.
	/// </summary>
	public static void GetInvitedFriendCount(Callbacks.StringCallback calbackOk = null, Callbacks.RawRespoceCallback calbackFail = null){
		var fields = new List<string>();
		fields.Add("InvitedFriendsCount");
		var parameters = new Dictionary<string, object> ();
		parameters.Add("fields", fields);
		string parametersString = JsonParser.Encode(parameters);

		ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetInvitedFriendCount,
		                                               parametersString, 
		                                               (RawResponce responceOk)=>{
			var dataToken = JsonParser.Decode(responceOk.Message);
			// The callback gets an empty string when the reply has no "data", "0" when "data" has
			// no count, and otherwise the count cast to a string.
			string res = string.Empty;
			if(dataToken["data"]!=null){
				res = (dataToken["data"]["InvitedFriendsCount"]!=null)?(string)dataToken["data"]["InvitedFriendsCount"]:"0";
			}
			if(calbackOk != null){
				calbackOk(res);
			}
		}, (RawResponce responceFail)=>{
			if(calbackFail != null){
				calbackFail(ErrorResponce.GetData(responceFail));
			}
		});
	}
}
