using UnityEngine;

/// <summary>
/// Inviting friends: shows the player's name#tag for friends to enter as their inviter, shares an
/// invitation, and shows who invited the player (or offers to enter that).
/// </summary>
public class InviteFriendsPopup : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI description;

	[SerializeField]
	private TMPro.TextMeshProUGUI myNameAndTag;

	[SerializeField]
	private TMPro.TextMeshProUGUI inviter;

	[SerializeField]
	private GameObject enterInviterButton;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public override void OnLocalizationUpdated()
	{
		description.text = LocalizationProvider.GetString(StringKey.REFERRAL_INVITE_PANEL_DESCRIPTION);
	}

	public override void Show()
	{
		base.Show();
		myNameAndTag.text = Account.Instance.NameAndTag;
		UpdateReferral();
	}

	public void UpdateReferral()
	{
		bool hasInviter = !string.IsNullOrEmpty(Account.Instance.InviterId);
		inviter.text = hasInviter ? LocalizationProvider.GetString(StringKey.FRIEND_REFERRAL) + ": " + Account.Instance.InviterNameAndTag : string.Empty;
		enterInviterButton.SetActive(!hasInviter);
	}

	public void OnShare()
	{
		ShareController.Instance.Share(Account.Instance.NameAndTag);
	}

	public void OnEnterInviter()
	{
		ScreenController.Instance.Show<EnterReferralIdPopup>(false);
	}
}
