/*
 * Login popup offering email, Facebook or Google sign-in and a route to password recovery. Init
 * hides the HUD during the village tutorial and registers a close action that restores it. Email
 * login normalizes and validates the address before handing it and the raw password to Account,
 * while the social buttons pass a sign-in state to their controllers. OnLocalizationUpdated
 * refills every label from the localization table.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class LoginPopup : BasePanel {
    [SerializeField]
    private InputField email;

    [SerializeField]
    private InputField password;

    [SerializeField]
    private Button fbButton;
    [SerializeField]
    private Button gPlusButton;
    
    [SerializeField]
    TMPro.TextMeshProUGUI titleLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI infoLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI loginLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI orLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI emailLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI passwordLabel;
    [SerializeField]
    TMPro.TextMeshProUGUI forgotPasswordLabel;

    protected override void Awake() {
        base.Awake();
        
        _isPopup = true;
    }

    public override void OnLocalizationUpdated() {
            titleLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_LOGIN);
            infoLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_INFO);
            loginLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_LOGIN);
            orLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_OR_LOGIN);
            emailLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_EMAIL);
            passwordLabel.text = LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_PASSWORD);
            forgotPasswordLabel.text = LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_LABEL);
    }

    public void Init() {
        // Outside the village tutorial nothing is hidden and no close action is added.
        if(TutorialManager.Instance.IsTutorialInVillage) {
            var hud = ScreenController.Instance.GetPanel<HUDPanel>().gameObject;
            
            hud.SetActive(false);

            // The closure keeps the HUD object it hid, so closing the popup reactivates that same
            // object.
            AddCloseActions(new Action(() => {
                hud.SetActive(true);
            }));
        }
    }

    public void LogInWithEmail() {
        // Lowercasing and removing every space happen before the check, so the address sent to
        // Account is the normalized one.
        string str = email.text.ToLower();
        str = str.Replace(" ", string.Empty);
        // Requires a local part that starts and ends with a letter or digit, one or more dot-ended
        // domain labels, and a final label of 2 to 9 letters.
        Regex regex = new Regex("^([0-9a-zA-Z]([-\\.\\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,9})$", RegexOptions.IgnoreCase);
        Match match = regex.Match(str);
        // On a mismatch a confirm popup is shown and no login is attempted.
        if (!match.Success) {
            MainController.Instance.ShowConfirmPopup("Invalid email", "Please enter valid email.", false);
            return;
        }
        // The password is passed exactly as typed, without trimming or lowercasing.
        Account.Instance.LoginWithEmail(str, this.password.text);
    }

    public void LoginWithFacebook() {
        FacebookController.Instance.Acivate(Profile.SocialState.SignIn, null);
    }

    public void LoginWithGooglePlus() {
        GooglePlusController.Instance.Login(Profile.SocialState.SignIn);
    }

    public void InfoButton() {
        ScreenController.Instance.Show<RestorePasswordPopup>(false);
    }
}
