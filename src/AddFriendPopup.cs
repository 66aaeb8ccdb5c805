/*
 * Popup where the player types a friend tag in the form "name-number". If the text has that form,
 * it is sent as a friend request. Both the outcome and a badly formed tag are reported through
 * MainController confirm popups. Four labels are filled from localization.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AddFriendPopup : BasePanel
{
	[SerializeField]
	TextMeshProUGUI title;
	[SerializeField]
	TextMeshProUGUI description;
	[SerializeField]
	TextMeshProUGUI inputDescription;
	[SerializeField]
	TextMeshProUGUI sendText;
	[SerializeField]
	InputField input;

	public override void OnLocalizationUpdated()
	{
		base.OnLocalizationUpdated();
		title.text = LocalizationProvider.GetString(StringKey.ADD_FRIEND_TITLE);
		description.text = LocalizationProvider.GetString(StringKey.ADD_FRIEND_DESCRIPTION);
		inputDescription.text = LocalizationProvider.GetString(StringKey.ADD_FRIEND_INPUT_DESCRIPTION);
		sendText.text = LocalizationProvider.GetString(StringKey.ADD_FRIEND_SEND);
	}

	public void Send()
	{
		string inputText = input.text;
		// [\S\s] matches any character, so this needs at least one character, a hyphen and then
		// digits. It is anchored only at the start, so text after the digits is allowed.
		Regex regex = new Regex (@"^[\S\s0-9]+-[0-9]+", RegexOptions.IgnoreCase);
		Match match = regex.Match(inputText);
		if (match.Success)
		{
			// The split is at every hyphen. For "Bob-1234", split[0] is "Bob" and split[1] is
			// "1234".
			string[] split = inputText.Split(new char[] { '-' });
			FriendsManagement.AddFriend(split[0] ,split[1], delegate
			{
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_DESCRIPTION),false);
            }, delegate(RawResponce rawError)
			{ 
                // Error code 16 shows the duplicate-request message. Every other error code shows
                // the tag-not-found message.
                if(rawError.ErrorCode == 16)
                {
                    Profile.AccountError.Error error = Profile.AccountError.GetCustomError(Profile.AccountError.ErrorType.DuplicateFriendRequest);
                    MainController.Instance.ShowConfirmPopup(error.header, error.body, false);
                }
                else
                    MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_NOT_FOUND_TAG_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_NOT_FOUND_TAG_DESCRIPTION), false);
            });
			// The popup closes as soon as the request is sent, without waiting for either
			// callback. The callbacks show their own popups.
			Close();
			return;
        }
        // When the input does not match, a failure popup is shown and this popup stays open.
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_FAIL_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_FAIL_DESCRIPTION),false);
    }
}
