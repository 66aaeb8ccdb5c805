/*
 * Popup that shows the account's email, Facebook and Google links and lets the player link or
 * unlink each. OnPanelShowed rebuilds the labels from the current profile, and Refresh calls it
 * again after a verified email is saved. Init can replace the close and back handlers so that
 * closing from battle settings also closes the settings and battle settings panels. Email linking
 * is handed to LinkEmailPopup with the same flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Profile;

public class LinkAccountPopup : BasePanel {

	[SerializeField]
	private Button email;
	[SerializeField]
	private Button facebook;
	[SerializeField]
	private Button gPlus;

	[SerializeField]
	private Button customCloseButton;
	[SerializeField]
	private Button customBackButton;

	[SerializeField]
	private TextMeshProUGUI facebookButtonText;
	[SerializeField]
	private TextMeshProUGUI googleButtonText;
	[SerializeField]
	private TextMeshProUGUI emailButtonText;
	[SerializeField]
	private TextMeshProUGUI emailText;
	[SerializeField]
	private TextMeshProUGUI facebookText;
	[SerializeField]
	private TextMeshProUGUI googleText;
	[SerializeField]
	private TextMeshProUGUI inputLabel;
	[SerializeField]
	private TextMeshProUGUI titleLabel;
	[SerializeField]
	private TextMeshProUGUI notVerifiedText;
	[SerializeField]
	private GameObject refreshButton;

	/// <summary>
	/// Kept from Init so LinkWithEmail can pass the same close behaviour on to LinkEmailPopup.
	/// </summary>
	private bool isBattleSettings;

	public override void OnLocalizationUpdated() {
		titleLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_LINK_ACCOUNT);
		inputLabel.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_INPUT_EMAIL);
		emailButtonText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_EMAIL);

		// Plain text here; OnPanelShowed overwrites it with a coloured status when an email is
		// linked.
		notVerifiedText.text = LocalizationProvider.GetString(StringKey.VARIFICATION_NOT_VARIFICATED);
	}

	protected override void Awake() {
		base.Awake();
		_isPopup = true;
	}
	
	public override void OnPanelShowed () {
		base.OnPanelShowed();

		// When no email is linked only emailText is set; refreshButton, the email button's
		// interactable state and notVerifiedText keep whatever they had before.
		if (ProfileManager.GetCurrentProfile().IsEmailLinked) {
			emailText.text = ProfileManager.GetCurrentProfile().Email;

			notVerifiedText.text = !ProfileManager.GetCurrentProfile().EmailVarificated ?
				 "<color=red>" + LocalizationProvider.GetString(StringKey.VARIFICATION_NOT_VARIFICATED) + "</color>"
					: "<color=green>" + LocalizationProvider.GetString(StringKey.VARIFICATION_VARIFICATED) + "</color>";

			// Once verified there is nothing left to refresh and the email button is disabled;
			// while unverified both stay available.
			refreshButton.SetActive(!ProfileManager.GetCurrentProfile().EmailVarificated);
			email.interactable = !ProfileManager.GetCurrentProfile().EmailVarificated;

		} else {
			emailText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_NOT_LINKED);
		}

		if (ProfileManager.GetCurrentProfile().IsFacebookLinked) {
			facebookText.text = ProfileManager.GetCurrentProfile().FbName;
			// The label matches what LinkWithFacebook will do: disconnect when linked, connect
			// otherwise. The Google labels follow the same rule.
			facebookButtonText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_DISCONNECT);
		} else {
			facebookText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_NOT_LINKED);
			facebookButtonText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_CONNECT);
		}

		if (ProfileManager.GetCurrentProfile().IsGoogleLinked) {
			googleText.text = ProfileManager.GetCurrentProfile().GoogleName;
			googleButtonText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_DISCONNECT);
		} else {
			googleText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_NOT_LINKED);
			googleButtonText.text = LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_PANEL_CONNECT);
		}

		ScreenController.Instance.GetPanel<HUDPanel>().CheckPassedBeast();
	}

	public void Init(bool isBattleSettings) {
		this.isBattleSettings = isBattleSettings;
		if (isBattleSettings) {
			// Assigning a new ButtonClickedEvent drops every earlier listener, including ones set
			// in the editor, so only the handler below runs. Without the flag the buttons keep
			// their existing handlers.
			customCloseButton.onClick = new Button.ButtonClickedEvent();
			customCloseButton.onClick.AddListener(() => {
				Close();
				ScreenController.Instance.GetPanel<SettingsPanel>().Close();
				ScreenController.Instance.GetPanel<BattleSettingsPopup>().Close();
			});

			customBackButton.onClick = new Button.ButtonClickedEvent();
			customBackButton.onClick.AddListener(() => {
				Close();
			});
		}
	}

	public void EnableBackButton() {
		customBackButton.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Show&lt;LinkEmailPopup&gt;(true) returns the panel, which is cast and given the same
	/// battle-settings flag.
	/// </summary>
	public void LinkWithEmail() {
		(ScreenController.Instance.Show<LinkEmailPopup>(true) as LinkEmailPopup).Init(isBattleSettings);
	}

	public void LinkWithFacebook() {
		if (!ProfileManager.GetCurrentProfile().IsFacebookLinked) {
			FacebookController.Instance.Acivate(SocialState.Link, null);
		} else {
			Account.Instance.UnLinkFacebookAccount();
		}
	}

	public void LinkWithGooglePlus() {
		if (!ProfileManager.GetCurrentProfile().IsGoogleLinked) {
			GooglePlusController.Instance.Login(SocialState.Link);
		} else {
			Account.Instance.UnLinkGoogleAccount();
		}
	}

	public void Refresh() {
		// Asks the server for this account's preview, and a non-empty email there counts as
		// verified. The profile is updated and saved only when the player confirms the success
		// popup, after which the panel redraws. Otherwise the failure popup's resend button
		// reopens LinkEmailPopup.
		UserManagement.GetAnyAccountPreview(Account.Instance.ID, (responce) => {
				if (!string.IsNullOrEmpty(responce.email)) {
					MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.VARIFICATION_SUCCES_TITLE),
						LocalizationProvider.GetString(StringKey.VARIFICATION_SUCCES_DESCRIPTION), () => {
							ProfileManager.GetCurrentProfile().EmailVarificated = true;
							ProfileManager.GetCurrentProfile().Email = responce.email;
							ProfileManager.SaveProfiles();
							OnPanelShowed();
						});
				} else {
					MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.VARIFICATION_FAILED_TITLE),
						LocalizationProvider.GetString(StringKey.VARIFICATION_FAILED_DESCRIPTION), () => {
							LinkWithEmail();
						}, LocalizationProvider.GetString(StringKey.VARIFICATION_FAILED_RESEND));
				}
		}, (error) => {
			MainController.Instance.RequestErrorHappened(error);
		});
	}
}
