/*
 * Form for linking an email and password to the account. Link checks, in order, that both password
 * fields match, that the email (lowercased, spaces removed) fits a pattern, and that PasswordError
 * reports no error. The first failure shows a popup and stops. On success it passes the cleaned
 * email and the password to Account and closes without waiting for a result.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;
using Profile;

public class LinkEmailPopup : BasePanel {
	//inputfields
	[SerializeField]
	private InputField email;
	[SerializeField]
	private InputField password;
	[SerializeField]
	private InputField confirmPassword;

	[SerializeField]
	private Button customCloseButton;
	[SerializeField]
	private Button customBackButton;

	[SerializeField]
	private GameObject info;

	[SerializeField]
	private TextMeshProUGUI titleLabel;
	[SerializeField]
	private TextMeshProUGUI inputLabel;
	[SerializeField]
	private TextMeshProUGUI emailLabel;
	[SerializeField]
	private TextMeshProUGUI passwordLabel;
	[SerializeField]
	private TextMeshProUGUI confirmPasswordLabel;
	[SerializeField]
	private TextMeshProUGUI linkLabel;
	[SerializeField]
	private TextMeshProUGUI passwordInfo;


	protected override void Awake() {
		base.Awake();
		_isPopup = true;
		_isUnique = true;
	}
	public override void OnLocalizationUpdated() {
		titleLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_HEADER);
		inputLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_INPUT);
		emailLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_EMAIL);
		passwordLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_PASSWORD);
		confirmPasswordLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_CONFIRM_PASSWORD);
		linkLabel.text = LocalizationProvider.GetString(StringKey.LINK_EMAIL_LINK);

		// Fills the two placeholders of the password hint with the minimum and maximum lengths
		// from settings.
		passwordInfo.text = string.Format(LocalizationProvider.GetString(StringKey.LINK_EMAIL_PASSWORD_INFO), SettingsProvider.Instance.MinPasswordLength, SettingsProvider.Instance.MaxPasswordLength);
	}

	public void Init(bool isBattleSettings) {
		if (isBattleSettings) {
			// Replacing onClick discards earlier listeners. Here close also shuts
			// LinkAccountPopup, settings and battle settings, while back closes only this popup.
			customCloseButton.onClick = new Button.ButtonClickedEvent();
			customCloseButton.onClick.AddListener(() => {
				Close();
				ScreenController.Instance.GetPanel<LinkAccountPopup>().Close();
				ScreenController.Instance.GetPanel<SettingsPanel>().Close();
				ScreenController.Instance.GetPanel<BattleSettingsPopup>().Close();
			});

			customBackButton.onClick = new Button.ButtonClickedEvent();
			customBackButton.onClick.AddListener(() => {
				Close();
			});
		}
	}

	

	public void Link() {
		if (password.text != confirmPassword.text) {
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_BAD_INVALID_PASSWORD), LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_BAD_CONFIRM), false);
			return;
		}

		//check email, remove spaces before
		string formated = email.text.ToLower();
		formated = formated.Replace(" ", string.Empty);

		Regex emailRegex = new Regex("^([0-9a-zA-Z]([-\\.\\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\\w]*[0-9a-zA-Z]\\.)+[a-zA-Z]{2,9})$", RegexOptions.IgnoreCase);
		Match m1 = emailRegex.Match(formated);
		if (!m1.Success) {
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_BAD_INVALID_EMAIL), LocalizationProvider.GetString(StringKey.LINK_ACCOUNT_BAD_INVALID_EMAIL_DESC), false);
			return;
		}

		//check password lenght
		PasswordError.Error error = PasswordError.GetError(password.text);
		if (error != null) {
			MainController.Instance.ShowConfirmPopup(error.header, error.body, false);
			return;
		}

		Account.Instance.LinkAccountWithEmail(formated, password.text);
		Close();
	}

	public void OnInfoButton() {
		info.SetActive(!info.activeInHierarchy);
	}
}
