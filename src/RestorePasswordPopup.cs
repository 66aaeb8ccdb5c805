/*
 * Sends a password-restore request for the entered email address. Send normalises and checks the
 * address. The SendCommand coroutine then requests a URL built from the user panel address, a
 * command and the email. It reports success or failure in a popup, and closing that popup also
 * closes this one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.Collections;

public class RestorePasswordPopup : BasePanel
{

    [SerializeField]
    private TextMeshProUGUI descriptionText;

    [SerializeField]
    private TextMeshProUGUI sendText;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private InputField email;    

    private readonly string SEND_COMMAND = "beginRestorePassword";
    
    public override void OnLocalizationUpdated()
    {
        base.OnLocalizationUpdated();

        descriptionText.text = LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_DESCRIPTION);

        title.text = LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_TITLE);

        sendText.text = LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_SEND);
    }

    public void Send()
    {
        string emailText = email.text.ToLower();

        emailText = emailText.Replace(" ", string.Empty);
        
        Regex validEmailRegex = new Regex(@"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$", RegexOptions.IgnoreCase);
        Match validEmailMatch = validEmailRegex.Match(emailText);

            
        // An address that does not match the pattern leaves the panel open with an error popup,
        // and nothing is sent.
        if (!validEmailMatch.Success){

            MainController.Instance.ShowConfirmPopup("Invalid email", "Please enter valid email.", false);
            return;
        }

        StartCoroutine(SendCommand(emailText));
    }

    public IEnumerator SendCommand(string email)
    {
        string url = string.Format("{0}/{1}/{2}", ConnectionSettings.UserPanel, SEND_COMMAND, email);

        WWW www = new WWW(url);

        yield return www;

        // Any request error, not only a bad address, shows the invalid-email message. In both
        // outcomes this panel closes when the popup closes.
        if (string.IsNullOrEmpty(www.error))
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_SUCCES_TITLE),
                string.Format(LocalizationProvider.GetString(StringKey.FORGOT_PASSWORD_SUCCES_DESCRIPTION), email), false).AddCloseActions(Close);
        }
        else {
            MainController.Instance.ShowConfirmPopup("Invalid email", "Please enter valid email.",
                               false).AddCloseActions(Close);
        }
    }
}
