/*
 * Blocking login-error popup whose two buttons change meaning with the account error type. For
 * maintenance they retry or quit, for a ban they contact support or return to the start screen,
 * and for a server disconnect they return to the start screen or quit. The popup stays open until
 * a button acts or a successful login closes it through the account event.
 */
using System;
using TMPro;
using TELVONEX.Localization;
using UnityEngine;

public class BlockLoginPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private TextMeshProUGUI okText;
    [SerializeField]
    private TextMeshProUGUI cancelText;

    [SerializeField]
    private GameObject background;

    private Action onOk;
    private Action onCancel;
    /// <summary>
    /// Sets the base panel's popup and input-close-blocking flags and subscribes Close to the login
    /// event; Close removes that subscription.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
        blockInputClose = true;
        Account.Instance.AccountLogedIn += Close;
    }

    /// <summary>
    /// Error types other than the three handled keep the previous actions and button labels, though
    /// the title and body are still set. The background is shown for maintenance, follows
    /// hideBackground for a ban, and is left unchanged for a server disconnect.
    /// </summary>
    public void Init(Profile.AccountError.ErrorType type, bool hideBackground = false)
    {
        switch (type)
        {
            case Profile.AccountError.ErrorType.Maintenance:
                onOk = () => { Account.Instance.Login(); }; 
                onCancel = () => { Application.Quit(); };
                okText.text = LocalizationProvider.GetString(StringKey.ERROR_TRY_TO_RELOGIN);
                cancelText.text = LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_BUTTON_QUIT);
                background.SetActive(true);
                break;
            case Profile.AccountError.ErrorType.Ban:
                // Opens a mail link with the account ID as its subject.
                onOk = () => { Application.OpenURL("mailto:support@studio.example?subject=" + Account.Instance.ID); };
                onCancel = () => { ScreenController.Instance.CloseAll(); ScreenController.Instance.Show<StartPopup>(true); };
                okText.text = LocalizationProvider.GetString(StringKey.BAN_CONTACT_SUPPORT);
                cancelText.text = LocalizationProvider.GetString(StringKey.BAN_LOGIN_SCREEN);
                background.SetActive(hideBackground);
                break;
            case Profile.AccountError.ErrorType.DisconnectedByserver:
                onOk = () => { ScreenController.Instance.CloseAll(); ScreenController.Instance.Show<StartPopup>(true); };
                onCancel = () => { Application.Quit(); };
                okText.text = LocalizationProvider.GetString(StringKey.DISCONNECTED_BY_SERVER_BUTTON);
                cancelText.text = LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_BUTTON_QUIT);
                break;
        }

        title.text = Profile.AccountError.GetCustomError(type).header;
        description.text = Profile.AccountError.GetCustomError(type).body;
    }

    /// <summary>
    /// Ok and Cancel do nothing if Init has not yet set an action.
    /// </summary>
    public void Ok()
    {
        if (onOk != null)
        {
            onOk();
        }
    }

    public void Cancel()
    {
        if (onCancel != null)
        {
            onCancel();
        }
    }

    /// <summary>
    /// Also runs from the login event itself; removing a handler that is no longer subscribed has
    /// no effect in C#.
    /// </summary>
    public override void Close()
    {
        base.Close();
        Account.Instance.AccountLogedIn -= Close;

    }
}
