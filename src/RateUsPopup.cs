/*
 * Asks the player to rate the app and records the answer under one PlayerPrefs key. Rating or
 * refusing stores the rated marker, while choosing later stores a date showOverDays ahead.
 */
using UnityEngine;
using System;
using TMPro;

public class RateUsPopup : BasePanel
{
    public const string RATE_US_POPUP_STATE = "#@RateUsPopup";              

    public const string ALREADY_RATED = "rated";

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private TextMeshProUGUI okButtonText;

    [SerializeField]
    private TextMeshProUGUI noButtonText;

    [SerializeField]
    private TextMeshProUGUI laterButtonText;

    [SerializeField]
    private float showOverDays = 7f;

    #region Actions

    /// <summary>
    /// The back input is ignored, so the popup closes only through its three buttons.
    /// </summary>
    public override void CloseByInputButton(){}        

    public void OnRate()
    {
        // Opens the rate link from settings before the answer is saved.
        Application.OpenURL(SettingsProvider.Instance.LinksSettings.rate_Url);
        PlayerPrefs.SetString(RATE_US_POPUP_STATE, ALREADY_RATED);
        Close();
    }

    public void OnCancel()
    {
        PlayerPrefs.SetString(RATE_US_POPUP_STATE, ALREADY_RATED);
        Close();
    }

    public void OnLater()
    {
        // Stores the date as DateTime text in the current culture, for example now plus the
        // default 7 days.
        PlayerPrefs.SetString(RATE_US_POPUP_STATE, DateTime.Now.AddDays(showOverDays).ToString());
        Close();
    }
    #endregion

    #region Localization

    public override void OnLocalizationUpdated()
    {
        base.OnLocalizationUpdated();

        title.text = LocalizationProvider.GetString(StringKey.RATE_US_HEADER);
        description.text = LocalizationProvider.GetString(StringKey.RATE_US_DESCRIPTION);
        okButtonText.text = LocalizationProvider.GetString(StringKey.RATE_US_OK_BUTTON);
        laterButtonText.text = LocalizationProvider.GetString(StringKey.RATE_US_LATER_BUTTON);
        noButtonText.text = LocalizationProvider.GetString(StringKey.RATE_US_NO_BUTTON);
    }
    #endregion
}
