using Google;
using Profile;

/// <summary>
/// Signs in to Google and hands the id token on to the account: a sign-in or a link, as asked.
/// </summary>
public class GooglePlusController {

	private GooglePlusController() {

	}
	private static GooglePlusController _instance;
	public static GooglePlusController Instance {
		get {
			if (_instance == null) {
				_instance = new GooglePlusController();
			}
			return _instance;
		}
	}

	public void Login(SocialState state) {
		GoogleSignIn.DefaultInstance.SignIn().ContinueWith(task => {
			DoOnMainThread.ExecuteOnMainThread.Enqueue(() => {
				if (task.IsFaulted || task.IsCanceled) {
					Logger.Log(LogMode.Warning, LoggerLogType.Account, "google login failed", task.Exception);
					MainController.Instance.ShowConfirmPopup("Google connect", "Google sign-in failed", false);
					return;
				}
				if (state == SocialState.SignIn) {
					Account.Instance.LoginWithGooglePlus(task.Result.IdToken);
				} else {
					Account.Instance.LinkAccountWithGooglePlus(task.Result.IdToken, task.Result.DisplayName);
				}
			});
		});
	}
}
