/*
 * Runs the help-and-support popup: it localizes its labels, shows the cheats entry only for admin
 * profiles, and sends each button to cheats, log sending, feedback, contact or news. Init(true) is
 * used when the popup opens from battle settings; it rewires close and back, and the flag is
 * passed on to the cheats panel. Log sending and contact both send the current log through the
 * analytics wrapper and the TCP logger before going on.
 */
using Profile;
using UnityEngine;
using UnityEngine.UI;

public class HelpAndSupportPopup : BasePanel
{
    [SerializeField]
    GameObject cheats;

	[SerializeField]
	Button customCloseButton;

	[SerializeField]
	Button customBackButton;

    [SerializeField]
    TMPro.TextMeshProUGUI title, cheatsLabel, checkNewsLabel, contactUsLabel, leaveFeedbackLabel, sendLogLabel,
                          cheatsInfoLabel, checkNewsInfoLabel, contactUsInfoLabel, leaveFeedbackInfoLabel, sendLogInfoLabel;

	bool isBattleSettings = false;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_HELP_AND_SUPPORT);
        cheatsLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CHEATS);
        checkNewsLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CHECK_NEWS);
        contactUsLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CONTACT_US);
        leaveFeedbackLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_LEAVE_FEEDBACK);
        sendLogLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_SEND_LOG);
        cheatsInfoLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CHEATS_INFO);
        checkNewsInfoLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CHECK_NEWS_INFO);
        contactUsInfoLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_CONTACT_US_INFO);
        leaveFeedbackInfoLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_LEAVE_FEEDBACK_INFO);
        sendLogInfoLabel.text = LocalizationProvider.GetString(StringKey.HELP_AND_SUPPORT_SEND_LOG_INFO);
    }

    public override void OnPanelShowed()
    {
        base.OnPanelShowed();
        // Checked each time the panel is shown, so the cheats entry follows the profile's current
        // admin flag.
        if (ProfileManager.GetCurrentProfile().IsAdmin) {
            cheats.SetActive(true);
        } else {
            cheats.SetActive(false);
        }
    }

	public void Init(bool isBattleSettings)
	{
		this.isBattleSettings = isBattleSettings;
		if (isBattleSettings) {
			// Assigning a fresh ButtonClickedEvent drops all listeners attached earlier, so close
			// then also shuts the settings and battle-settings panels. With false, both buttons
			// keep their existing listeners.
			customCloseButton.onClick = new Button.ButtonClickedEvent();
			customCloseButton.onClick.AddListener(() =>
				{
					Close();
					ScreenController.Instance.GetPanel<SettingsPanel>().Close();
					ScreenController.Instance.GetPanel<BattleSettingsPopup>().Close();
				});

			customBackButton.onClick = new Button.ButtonClickedEvent();
			customBackButton.onClick.AddListener(() => Close());
		}
	}

	public void Cheats()
    {
        ScreenController.Instance.Show<Cheats>().Init(isBattleSettings);
    }

	public void SendLogs()
	{
		// The text the user types becomes the header. It goes with the game log to analytics and,
		// together with the battle log, to the TCP logger, and then a thank-you popup shows. The
		// account id is passed as the popup's last argument.
		MainController.Instance.ShowInputPopup(
			LocalizationProvider.GetString(StringKey.SEND_LOGS_HEADER),
			LocalizationProvider.GetString(StringKey.SEND_LOGS_DESCRIPTION), (string header) =>
				{
					MyGAWrapper.NewErrorEvent(header + Logger.LogInStr);
					ServerTCPLogger.SendDataToServer(header, BattleController.Instance.Log, Logger.LogInStr);

					MainController.Instance.ShowConfirmPopup(
						LocalizationProvider.GetString(StringKey.SEND_LOGS_HEADER),
						LocalizationProvider.GetString(
							StringKey.SEND_LOGS_THANK_FOR_HELP), true);
				}, LocalizationProvider.GetString(
				StringKey.SEND_LOGS_SEND), null, string.Empty, false, "Account id : " + Account.Instance.ID);
	}

	public void SendFeedback()
	{
		MainController.Instance.ShowConfirmPopup(
			LocalizationProvider.GetString(StringKey.SEND_FEEDBACK_TITLE),
			LocalizationProvider.GetString(StringKey.SEND_FEEDBACK_DESCRIPTION),
			() => Application.OpenURL(SettingsProvider.Instance.LinksSettings.sendFeedback), 
			LocalizationProvider.GetString(StringKey.SEND_FEEDBACK_BUTTON_OK), null, string.Empty, false).AddCloseActions();
	}

	public void ContactUs()
	{
		// The logs are sent tagged "Send by user" before the contact link opens with the account
		// id appended.
		MyGAWrapper.NewErrorEvent("Send by user" + Logger.LogInStr);
		ServerTCPLogger.SendDataToServer("Send by user" , BattleController.Instance.Log, Logger.LogInStr);
		Application.OpenURL(SettingsProvider.Instance.LinksSettings.contactUs + Account.Instance.ID);

	}

	public void CheckNews()
	{
		Application.OpenURL(SettingsProvider.Instance.LinksSettings.checkNews);
	}
}
