/*
 * Shows one incoming friend request with the sender's name, city level and division badge, plus
 * localized accept and decline labels. Init stores the request and two callbacks. Accept and
 * Decline hand this item back to its owner, which can read Request to act on it. MoreInfo opens
 * the sender's player details.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendRequestItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI playerName;
	[SerializeField]
	private TextMeshProUGUI acceptText;
	[SerializeField]
	private TextMeshProUGUI declineText;
	[SerializeField]
	private TextMeshProUGUI levelText;
	[SerializeField]
	private TextMeshProUGUI referralText;
	[SerializeField]
	private Image rank;
	private FriendRequest request;
	private Action<FriendRequestItem> onAccept;
	private Action<FriendRequestItem> onDecline;

	public FriendRequest Request
	{
		get
		{
			return request;
		}
	}
    
    public void Init(FriendRequest request, Action<FriendRequestItem> onAccept, Action<FriendRequestItem> onDecline)
    {
        this.request = request;
        this.onAccept = onAccept;
        this.onDecline = onDecline;
		
		// The referral label appears only when the sender was invited by this player.
		this.referralText.gameObject.SetActive(request.FromInviterId == Account.Instance.ID);
		this.playerName.text = request.FromCompetName;
		this.levelText.text = request.FromCityLevel.ToString();
		this.rank.overrideSprite = GetDivisionImage(request.FromRating);
		this.acceptText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_ACCEPT);
		this.declineText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_DECLINE);
		referralText.text = LocalizationProvider.GetString(StringKey.FRIEND_REFERRAL);
	}

	/// <summary>
	/// The callbacks are null-checked, so an item set up without handlers ignores the buttons.
	/// </summary>
	public void Accept()
	{
		if (onAccept != null)
			onAccept(this);
	}

	public void Decline()
	{
		if (onDecline != null)
			onDecline(this);
	}

	public void MoreInfo()
	{
		// The details record uses rank and rating 0 and a final flag of false.
		ScreenController.Instance.Show<PlayerDetailsPanel>(true).Init(new LeaderboardRecord(0, request.FromAccountId, request.FromCompetName, request.FromNameTag, string.Empty, 0, false), 0, 0);
    }
    
	private Sprite GetDivisionImage(int rating)
	{
		// Returns null when the rating's division id has no settings entry, leaving the rank image
		// without an override sprite.
		int divId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(rating);
		if(!SettingsProvider.Instance.RatingDivisions.ContainsKey(divId))
		{
			return null;
		}
        return SettingsProvider.Instance.RatingDivisions[divId].Image;
	}
}
