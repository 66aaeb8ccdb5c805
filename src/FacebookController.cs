/*
 * A lazily created single instance drives the Facebook login. Acivate first waits for the SDK to
 * initialise, then asks for the profile and friends permissions, and then reads the user's name
 * before handing the token and name to Account. GetFriendList loads friends through
 * FriendsManagement and stores them in FriendsProvider before calling back.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Profile;

/// <summary>
/// Signs in to Facebook and hands the token on to the account: a sign-in or a link, as asked.
/// The Facebook friend list is loaded through the server with the profile's stored token.
/// </summary>
public class FacebookController {

	private FacebookController() {

	}
	private static FacebookController _instance;
	public static FacebookController Instance {
		get {
			if (_instance == null) {
				_instance = new FacebookController();
			}
			return _instance;
		}
	}

	public void Acivate(SocialState state, Action onComplete) {
		if (!FB.IsInitialized) {
			// If the SDK is not ready, the Init callback re-enters Acivate with the same
			// arguments, so the login starts once it is.
			FB.Init(() => Acivate(state, onComplete));
			return;
		}
		FB.LogInWithReadPermissions(new List<string> { "public_profile", "user_friends" }, result => {
			// A cancel or an error shows a popup and returns without calling onComplete.
			if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
				Logger.Log(LogMode.Warning, LoggerLogType.Account, "facebook login: " + (result.Error ?? "cancelled"));
				MainController.Instance.ShowConfirmPopup("Facebook connect", result.Error ?? "Cancelled", false);
				return;
			}
			string token = result.AccessToken.TokenString;
			FB.API("/me?fields=name", HttpMethod.GET, me => {
				// A missing name becomes an empty string, and the token is still passed on.
				string name = me.ResultDictionary != null && me.ResultDictionary.ContainsKey("name") ? (string)me.ResultDictionary["name"] : string.Empty;
				if (state == SocialState.SignIn) {
					Account.Instance.LoginWithFacebook(token, name);
				} else {
					// Only the link path receives onComplete.
					Account.Instance.LinkAccountWithFacebook(token, name, onComplete);
				}
			});
		});
	}

	public void GetFriendList(Callbacks.FriendsCallback onOk, Callbacks.EmptyCallback onCancel, Callbacks.EmptyCallback onError) {
		FriendsManagement.GetFacebookFriends(ProfileManager.GetCurrentProfile().FbToken, friends => {
			FriendsProvider.Instance.UpdateFriendList(FriendType.Facebook, friends);
			if (onOk != null)
				onOk(friends);
		}, () => {
			if (onError != null)
				onError();
		});
	}
}
