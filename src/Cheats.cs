using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Shows a panel with different developer tools, like, god mode, or reloading client's settings.
/// </summary>
public class Cheats : BasePanel {
	/// <summary>
	/// Text with the current version of the settings file.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI settingsVersion;
	/// <summary>
	/// Text with the current version of the localizations file.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI localizationVersion;
	/// <summary>
	/// Text that specifies which connection is being used.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI connectTo;
	/// <summary>
	/// Text for the reload localization option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI reloadLocalization;
	/// <summary>
	/// Text for the reload settings option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI reloadSettings;
	/// <summary>
	/// Text for the god mode option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI useGodMode;
	/// <summary>
	/// Text for toggling hud buttons option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI showHUDButtonsLabel;
	/// <summary>
	/// Text for toggling fps option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI showFPSOnHudLabel;
	/// <summary>
	/// Text for toggling pet buttons option.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI showPetButtonsLabel;
	/// <summary>
	/// Text for toggling shadowmap.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI shadowToogleLabel;

	/// <summary>
	/// Toggle for toggling hud buttons option.
	/// </summary>
	[SerializeField]
	private Toggle toggle;

	/// <summary>
	/// Toggle for connecting to a local PC.
	/// </summary>
	[SerializeField]
	private Toggle connectToLocalPC;

	/// <summary>
	/// Toggle for shadowmap.
	/// </summary>
	[SerializeField]
	private Toggle shadowToggle;

	/// <summary>
	/// Toggle for FPS.
	/// </summary>
	[SerializeField]
	private Toggle fpsToggle;

	/// <summary>
	/// Toggle for petButtonsToggle.
	/// </summary>
	[SerializeField]
	private Toggle petButtonsToggle;

	/// <summary>
	/// Button to close the panel.
	/// </summary>
	[SerializeField]
	private Button customCloseButton;
	/// <summary>
	/// Button to close the panel.
	/// </summary>
	[SerializeField]
	private Button customBackButton;

	/// <summary>
	/// Marks the panel as a popup, set after base.Awake so it is not overwritten by the base setup.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		_isPopup = true;
	}

	public override void Show() {
		base.Show();
		RefreshUI();
	}

	/// <summary>
	/// Saves profiles on every close so toggle changes persist even when a handler did not save.
	/// </summary>
	public override void Close() {
		base.Close();
		Profile.ProfileManager.SaveProfiles();
	}

	/// <summary>
	/// In battle settings the buttons' inspector listeners are replaced: close closes this popup
	/// and the three settings panels under it, back closes only this one.
	/// </summary>
	public void Init(bool isBattleSettings) {
		if (isBattleSettings) {
			customCloseButton.onClick = new Button.ButtonClickedEvent();
			customCloseButton.onClick.AddListener(() => {
				Close();
				ScreenController.Instance.GetPanel<HelpAndSupportPopup>().Close();
				ScreenController.Instance.GetPanel<SettingsPanel>().Close();
				ScreenController.Instance.GetPanel<BattleSettingsPopup>().Close();
			});


			customBackButton.onClick = new Button.ButtonClickedEvent();
			customBackButton.onClick.AddListener(() => {
				Close();
			});
		}
	}

	/// <summary>
	/// Toggles are set from the saved profile; setting isOn may fire their change handlers, which
	/// write the same values back.
	/// </summary>
	private void RefreshUI() {
		settingsVersion.text =
			string.Format(LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SETTINGS_VERSION), 
				SettingsProvider.Instance.SettingsVersion);
		localizationVersion.text =
			string.Format(LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_LOCALIZATION_VERSION), 
				LocalizationProvider.Instance.currentVersion);
		connectTo.text = "Connect to " + ConnectionSettings.ConnectionName;
		toggle.isOn = Profile.ProfileManager.GetCurrentProfile().localSettings.hud;
		fpsToggle.isOn = Profile.ProfileManager.GetCurrentProfile().localSettings.fps;
		petButtonsToggle.isOn = Profile.ProfileManager.GetCurrentProfile().localSettings.petButtons;
		// Stored as 1 or 0 under CONNECT_TO_LOCAL_PC; any other value reads as off.
		connectToLocalPC.isOn = PlayerPrefs.GetInt("CONNECT_TO_LOCAL_PC", 0) == 1;
	}

	public override void OnLocalizationUpdated() {
		settingsVersion.text =
			string.Format(LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SETTINGS_VERSION),
				SettingsProvider.Instance.SettingsVersion);
		localizationVersion.text =
			string.Format(LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_LOCALIZATION_VERSION),
				LocalizationProvider.Instance.currentVersion);
		reloadLocalization.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_RELOAD_LOCALIZATION);
		reloadSettings.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_RELOAD_SETTINGS);
		useGodMode.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_USE_GOD_MODE);
		showHUDButtonsLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SHOW_HUD_BUTTONS);
		showFPSOnHudLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SHOW_FPS);
		showPetButtonsLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_PET_BUTTONS);
		shadowToogleLabel.text = LocalizationProvider.GetString(StringKey.SETTINGS_PANEL_SHADOW);
	}

	/// <summary>
	/// Calls the <see cref="CityBuilderManagement.UseGodMode" /> method for setting all of the user's resources to the maximun available possible.
	/// </summary>
	public void UseGodMode() {
		// On success the HUD is refreshed and client data is replaced with arena and raid unlocked
		// and TutorialState -100.
		CityBuilderManagement.UseGodMode(() => {
			ScreenController.Instance.GetPanel<HUDPanel>().OnCityLoaded();
			Account.Instance.SetClientData(new ClientData {
				ArenaUnlocked = true,
				RaidUnlocked = true,
				TutorialState = -100,
			});
		}, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// Call the server requests for updating the user's data.
	/// </summary>
	public void ReloadSettings() {
		// Errors pass a null handler, so a failure leaves the UI as it was.
		UserManagement.AccountPreview(RefreshUI, null);
	}

	/// <summary>
	/// Reloads the localization data.
	/// </summary>
	public void ReloadLocalization() {
		// The handler is added after Load starts; if Load finishes synchronously the event may
		// already have fired and the UI will not refresh.
		LocalizationProvider.Load(this, null);
		LocalizationProvider.SettingsUpdated += LocalizationReloaded;
	}

	/// <summary>
	/// Unsubscribes first so one reload refreshes the UI once and repeated reloads do not stack
	/// handlers.
	/// </summary>
	private void LocalizationReloaded() {
		LocalizationProvider.SettingsUpdated -= LocalizationReloaded;
		RefreshUI();
	}

	/// <summary>
	/// Called when the HUD buttons toogle is clicked.
	/// </summary>
	public void OnShowHudButtonsToggle() {
		Profile.ProfileManager.GetCurrentProfile().localSettings.hud = toggle.isOn;
		// The HUD rebuilds its buttons from the profile, so the value is written before
		// InitButtons.
		ScreenController.Instance.GetPanel<HUDPanel>().InitButtons();
		Profile.ProfileManager.SaveProfiles();
	}

	/// <summary>
	/// Called when the FPS toogle is clicked.
	/// </summary>
	public void OnShowFPSToggle() {
		Profile.ProfileManager.GetCurrentProfile().localSettings.fps = fpsToggle.isOn;
		HUDFPS.Instance.SetActive(fpsToggle.isOn);
		Profile.ProfileManager.SaveProfiles();
	}

	/// <summary>
	/// Called when the pet buttons toogle is clicked.
	/// </summary>
	public void OnShowPetButtonsToggle() {
		Profile.ProfileManager.GetCurrentProfile().localSettings.petButtons = petButtonsToggle.isOn;
		Profile.ProfileManager.SaveProfiles();
	}

	/// <summary>
	/// Called when the connecting Local PC control is clicked.
	/// </summary>
	public void OnConnectToLocalPC() {
		// Saved to PlayerPrefs; the connection label and connection change only where this key is
		// read.
		PlayerPrefs.SetInt("CONNECT_TO_LOCAL_PC", connectToLocalPC.isOn ? 1 : 0);
	}
}
