/*
 * Takes a code typed as name, hyphen and digits, and sends it as a referral. A code equal to the
 * player's own name and tag is refused. On success, an open invite-friends panel refreshes its
 * referral. The confirmation's OK then adds the same name and tag as a friend, unless a Compet
 * friend already has them, and closes this popup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class EnterReferralIdPopup : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI titleText;
	[SerializeField]
	private TMPro.TextMeshProUGUI descriptionText;
    [SerializeField]
    private TMPro.TextMeshProUGUI inputDescriptionText;
    [SerializeField]
    private TMPro.TextMeshProUGUI noteText;
	[SerializeField]
	private TMPro.TextMeshProUGUI enterButtonText;
	[SerializeField]
	private TMPro.TextMeshProUGUI skipButtonText;
	[SerializeField]
	private InputField input;

	static Callbacks.RawRespoceCallback aho;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public override void OnLocalizationUpdated()
	{
		titleText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_TITLE);
		descriptionText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_DESCRIPTION);
        inputDescriptionText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_INPUT_DESCRIPTION);
        noteText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_NOTE_TEXT);
        enterButtonText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_ENTER_TEXT);
		skipButtonText.text = LocalizationProvider.GetString(StringKey.REFERRAL_PANEL_SKIP_TEXT);
	}

	public void Enter()
	{
		string inputName = input.text;

		// [\S\s] matches any character, so this needs at least one character, a hyphen and at
		// least one digit at the start; text after the digits is not checked. Example: Bob-123
		// matches, Bob does not.
		Regex regex = new Regex(@"^[\S\s0-9]+-[0-9]+", RegexOptions.IgnoreCase);
		Match match = regex.Match(inputName);
		if (match.Success)
		{
			// For Bob-123 this gives Bob and 123, sent as name and tag.
			string[] nameTag = inputName.Split('-');

			if (Account.Instance.NameAndTag == inputName)
			{
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_MY_FAIL_TITLE), LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_MY_FAIL_DESCRIPTION));
				return;
			}

			FriendsManagement.AddReferral(nameTag[0], nameTag[1], 
			()=>
			{
				if (ScreenController.Instance.HasPanel<InviteFriendsPopup>())
				{
					ScreenController.Instance.GetPanel<InviteFriendsPopup>().UpdateReferral();
				}
				
				MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_TITLE), LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_DESCRIPTION), ()=>
				{
					// Skips the friend request when a Compet friend already has this name and tag.
					List<Friend> compets = FriendsProvider.Instance.GetFriends(FriendType.Compet);
					if (compets != null)
					{
						foreach (Friend cmp in compets)
						{
							if (cmp.CompetName == nameTag[0] && cmp.NameTag == nameTag[1])
							{
								Close();
								return;
							}
						}
					}

					// The friend request's result is not awaited; the popup closes at once.
					FriendsManagement.AddFriend(nameTag[0], nameTag[1], ()=> {}, null);
					Close();
				}, (Action)null);

			},
			rawError => MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_FAIL_TITLE), LocalizationProvider.GetString(StringKey.REFERRAL_ADDED_FAIL_DESCRIPTION)));
		}
		else
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_FAIL_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_FAIL_DESCRIPTION));
		}
	}
}
