/*
 * Battle popup offering give up, settings and resume; the owner passes in what giving up does and
 * whether it is allowed now.
 */
using TMPro;
using TELVONEX.Localization;
using UnityEngine;
using UnityEngine.UI;

public class BattleSettingsPopup : BasePanel
{
    [SerializeField]
    private Button giveUpButton;

    [SerializeField]
    private TextMeshProUGUI giveUpText;
    [SerializeField]
    private TextMeshProUGUI tItleText;
    [SerializeField]
    private TextMeshProUGUI settingsText;
    [SerializeField]
    private TextMeshProUGUI resumeText;

    private Callbacks.EmptyCallback giveUpCallback;

    /// <summary>
    /// The give-up button is clickable only when isGiveUpProcess is true; the callback is stored
    /// for OnGiveUp.
    /// </summary>
    public void Init(Callbacks.EmptyCallback giveUpCallback, bool isGiveUpProcess)
    {
        this.giveUpCallback = giveUpCallback;
        giveUpButton.interactable = isGiveUpProcess;
    }

    /// <summary>
    /// Closes the popup before running the callback, and runs nothing when none was given.
    /// </summary>
    public void OnGiveUp()
    {
        Close();
        if (giveUpCallback != null)
            giveUpCallback();
    }

    public void OnSettings()
    {
        ScreenController.Instance.Show<SettingsPanel>(false).Init(true, true);
    }

    /// <summary>
    /// Refills all four captions from the current language.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        giveUpText.text = LocalizationProvider.GetString(StringKey.BATTLE_PANEL_GIVE_UP);
        tItleText.text = LocalizationProvider.GetString(StringKey.BATTLE_SETTINGS_TITLE);
        settingsText.text = LocalizationProvider.GetString(StringKey.SETTINGS_captionLabel);
        resumeText.text = LocalizationProvider.GetString(StringKey.RESUME);
    }
}
