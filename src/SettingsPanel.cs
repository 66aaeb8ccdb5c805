/*
 * Shows the game settings: two sliders write sound levels straight into the profile, and buttons
 * open language, graphics, notification, help, account-link and log-sending screens, reset
 * progress or quit. Show reloads the slider values and the current language name each time it
 * opens. Init is the battle variant: it sets which of the back and close buttons appear, makes
 * closing also close BattleSettingsPopup, hides logout and marks the panel as battle settings for
 * the help and link popups.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI captionLabel;
    [SerializeField]
    private TextMeshProUGUI languageLabel;
    [SerializeField]
    private TextMeshProUGUI currentLanguage;
    [SerializeField]
    private TextMeshProUGUI musicLabel;
    [SerializeField]
    private TextMeshProUGUI soundLabel;
    [SerializeField]
    private TextMeshProUGUI linkAccountLabel;
    [SerializeField]
    private TextMeshProUGUI helpAndSupportLabel;
    [SerializeField]
    private TextMeshProUGUI logoutLabel;
    [SerializeField]
    private TextMeshProUGUI quitLabel;
    [SerializeField]
    private TextMeshProUGUI graphicsSettingsLabel;
    [SerializeField]
    private TextMeshProUGUI notifications;

    [SerializeField]
    private Slider playeSound;
    [SerializeField]
    private Slider playeEnviromentSound;

    [SerializeField]
    private GameObject backButtonGO;
    [SerializeField]
    private GameObject closeButtonGO;
    [SerializeField]
    private GameObject logoutButton;
    [SerializeField]
    private GameObject quitButton;
    [SerializeField]
    private GameObject notificationSettingsButton;
    [SerializeField]
    private GameObject graphicsSettingsButton;

    /// <summary>
    /// Set only by Init; the help and link-account popups receive it.
    /// </summary>
    private bool isBattleSettings;

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
    }

    public void Init(bool showBackButton, bool showCloseButton)
    {
        backButtonGO.SetActive(showBackButton);
        closeButtonGO.SetActive(showCloseButton);
        AddCloseActions(() => { ScreenController.Instance.GetPanel<BattleSettingsPopup>().Close(); });
        logoutButton.SetActive(false);
        isBattleSettings = true;
    }

    public override void Show()
    {
        base.Show();
        RefreshUI();
    }

    private void RefreshUI()
    {
        // Slider values come from the profile and go back to it as floats, so the sliders show the
        // stored levels on each Show.
        playeSound.value = Profile.ProfileManager.PlaySounds;
        playeEnviromentSound.value = Profile.ProfileManager.PlayEnviromentSounds;
        currentLanguage.text = LocalizationProvider.KeyToName(LocalizationProvider.CurrentLanguage);
    }

    public override void OnLocalizationUpdated()
    {
        // When captionLabel is missing, no label is set at all.
        if (captionLabel == null)
        {
            return;
        }
        captionLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_captionLabel);
        languageLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_languageLabel);
        musicLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_MUSIC);
        soundLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SOUNDS);
        linkAccountLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_LINK_ACCOUNT);
        helpAndSupportLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_HELP_AND_SUPPORT);
        logoutLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_LOGOUT);
        quitLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_QUIT);
        graphicsSettingsLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_GRAPHICS_SETTINGS);
        notifications.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_NOTIFICATIONS);
    }

    public void ResetProgress()
    {
        // The panel closes before the confirmation opens, which is why cancelling shows it again.
        Close();
        MainController.Instance.ShowConfirmPopup(
            LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_POPUP_RESET_TITLE),
            Profile.ProfileManager.GetCurrentProfile().IsAccountLinked ? LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_POPUP_RESET_DESCRIPTION) : LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_POPUP_RESET_DESCRIPTION_NOT_LINKED),
            () =>
            {
                // On confirm, walking pets go when their manager exists, then all screens close,
                // the account logs out and city, friends and leaderboards are reset, before the
                // HUD waits for a city and the start popup opens.
                if (WalkingPetsManager.Instance != null)
                {
                    WalkingPetsManager.Instance.DestroyAllpets();
                }
                ScreenController.Instance.CloseAll();
                HUDFPS.Instance.SetActive(false);
                Account.Instance.Logout();
                City.Instance.ResetProgress();
                FriendsProvider.Instance.ClearFriends();
                LeaderboardsProvider.Instance.Clear();
                ScreenController.Instance.GetPanel<HUDPanel>().WaitForCity();
                ScreenController.Instance.Show<StartPopup>(true);
            },
            () =>
            {
                ScreenController.Instance.Show<SettingsPanel>(true);
            });
    }

    /// <summary>
    /// Each slider change is written to the profile at once; there is no separate apply step.
    /// </summary>
    public void OnPlaySoundsUpdated()
    {
        Profile.ProfileManager.PlaySounds = playeSound.value;
    }

    public void OnPlayMusicUpdated()
    {
        Profile.ProfileManager.PlayEnviromentSounds = playeEnviromentSound.value;
    }

    public void OnGraphicsSettings()
    {
        ScreenController.Instance.Show<GraphicsSettingsPanel>(true);
    }
    
    public void OnNotifications()
    {
        ScreenController.Instance.Show<NotificationSettingsPanel>(true);
    }

    public void ChoseLanguage()
    {
        var items = new System.Collections.Generic.List<ChooseItemTemplate>();
        // One choice per LanguageKey value, labelled with that language's display name.
        foreach (var item in (LocalizationProvider.LanguageKey[])System.Enum.GetValues(typeof(LocalizationProvider.LanguageKey)))
        {
            string language = LocalizationProvider.KeyToName(item);
            // The local copy gives each closure its own key, so picking an entry sets the language
            // it shows.
            LocalizationProvider.LanguageKey key = item;
            items.Add(new ChooseItemTemplate(language, () => {
                LocalizationProvider.CurrentLanguage = key;
            }));
        }
        var choosePopup = ScreenController.Instance.Show<ChoosePopup>(true);
        choosePopup.Init(items, LocalizationProvider.KeyToName(LocalizationProvider.CurrentLanguage), LocalizationProvider.GetString(StringKey.LANGUAGE_HEADER));
    }

    public void HelpAndSupport()
    {
         var helpAndSupportPopup = ScreenController.Instance.Show<HelpAndSupportPopup>(true);
         helpAndSupportPopup.Init(isBattleSettings);
    }

    public void LinkAccount()
    {
        var linkAccountPopup = ScreenController.Instance.Show<LinkAccountPopup>(true);
        linkAccountPopup.Init(isBattleSettings);
    }
    
    public void SendLogs()
    {
        // The text the player enters is sent as the header, together with the battle log and the
        // logger's text; the Close action is empty.
        MainController.Instance.ShowInputPopup(LocalizationProvider.GetString(StringKey.SEND_LOGS_HEADER),
            LocalizationProvider.GetString(StringKey.SEND_LOGS_DESCRIPTION), 
            (string header)=> {ServerTCPLogger.SendDataToServer(header, BattleController.Instance.Log, Logger.LogInStr, -1);},
            "Send", 
            ()=> {}, 
            "Close", 
            false,
            string.Empty);
    }

    public void OnQuitButton()
    {
        // Confirm quits the application; cancel runs an empty action.
        MainController.Instance.ShowConfirmPopup(
            LocalizationProvider.GetString(StringKey.QUIT_POPUP_TITLE),
            LocalizationProvider.GetString(StringKey.QUIT_POPUP_DESCRIPTION),
            ()=> {Application.Quit(); },
            ()=> {});
    }
}
