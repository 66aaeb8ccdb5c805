/*
 * Runs the tutorial's settings popup: it fills its labels from localization and turns button
 * presses into skipping the tutorial, opening the login popup or quitting the application.
 */
using TMPro;
using UnityEngine;

public class TutorialSettingsPanel : BasePanel
{
    [SerializeField] private TextMeshProUGUI skip;
    [SerializeField] private TextMeshProUGUI logIn;
    [SerializeField] private TextMeshProUGUI resume;
    [SerializeField] private TextMeshProUGUI quit;
    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] GameObject quitButton;

    protected override void Awake()
    {
        base.Awake();
        // Marks the panel as a popup and blocks closing it through input, so it stays open until a
        // button acts.
        _isPopup = true;
        blockInputClose = true;
    }

    /// <summary>
    /// Called again whenever the language changes, so labels are reassigned each time rather than
    /// only once.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        skip.text = LocalizationProvider.GetString(StringKey.TUTORIAL_SETTINGS_SKIP);
        logIn.text = LocalizationProvider.GetString(StringKey.TUTORIAL_SETTINGS_LOGIN);
        resume.text = LocalizationProvider.GetString(StringKey.TUTORIAL_SETTINGS_RESUME);

        title.text = LocalizationProvider.GetString(StringKey.TUTORIAL_SETTINGS_TITLE);
        quit.text = LocalizationProvider.GetString(StringKey.TUTORIAL_SETTINGS_QUIT);
    }

    public void OnSkip()
    {
        TutorialManager.Instance.OnSkip();
    }

    public void OnLogin()
    {
        ScreenController.Instance.Show<LoginPopup>(true).Init();
    }

    public void OnQuitButton()
    {
        // Unity ignores this call when running in the editor.
        Application.Quit();
    }
}
