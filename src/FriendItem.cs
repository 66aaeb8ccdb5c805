/*
 * Shows one friend row with avatar, name, division badge, online status and an unread-message
 * badge, and starts player details, chat or a friend fight from it. SetItem must run first,
 * because it stores the friend that every other method reads. It also counts the new messages
 * already in that friend's chat history and subscribes CheckMessage to the history's notification
 * event, so later messages raise NewMessageCount. Each message is counted inside a coroutine, and
 * Chat or ResetNotification clears the count. OnDisable detaches the handler from the same
 * history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendItem : MonoBehaviour
{
    [SerializeField]
    private RawImage picture;
    [SerializeField]
    private TextMeshProUGUI playerName;
    [SerializeField]
    private TextMeshProUGUI status;
    [SerializeField]
    private Image division;
    [SerializeField]
    private NotificationHandler notificationHandler;
    [SerializeField]
    private GameObject frame;
    [SerializeField]
    private TextMeshProUGUI referralText;

    private Friend currentFriend;
    private Action onClick;

    public int NewMessageCount { get; set; }
    public Friend CurrentFriend
    {
        get
        {
            return currentFriend;
        }
    }
    
    public void SetItem(Friend friend)
    {
        currentFriend = friend;
        // The label is first shown when this friend invited the player.
        this.referralText.gameObject.SetActive(friend.AccountId == Account.Instance.InviterId);
        // The second line ORs with the first line's result, so the label is also shown when the
        // player invited this friend. Swapping the two lines would let the first check overwrite
        // the second.
        this.referralText.gameObject.SetActive(this.referralText.gameObject.activeSelf || friend.InviterId == Account.Instance.ID);
        // The closure captures friend and builds a record with rank and rating 0. Its last flag is
        // true only when FacebookName is empty.
        this.onClick = () =>
        {
            ScreenController.Instance.Show<PlayerDetailsPanel>(true).Init(new LeaderboardRecord(0, friend.AccountId, friend.CompetName, friend.NameTag, string.Empty, 0, (friend.FacebookName == string.Empty ? true : false)), 0, 0);
        };

        // With no avatar, the picture's active state is left as it was and the frame is hidden.
        if (friend.Avatar != null)
        {
            this.picture.gameObject.SetActive(true);
            this.picture.texture = friend.Avatar;
        }
        else
            frame.SetActive(false);

		playerName.text = friend.CompetName;
		division.sprite = GetDivisionImage(friend.Rating);

        UpdateStatus();
        // Messages already in the history are counted before subscribing, so the badge starts from
        // the existing new messages.
        foreach (var notification in ChatHistory.GetHistoryByAccountId(currentFriend.AccountId).GetMessages)
        {
            CheckMessage(notification);
        }
        // Removing the handler before adding it leaves one subscription when SetItem runs again on
        // the same history, so one message is not counted twice.
        ChatHistory.GetHistoryByAccountId(currentFriend.AccountId).onNotificationAdded -= CheckMessage;
        ChatHistory.GetHistoryByAccountId(currentFriend.AccountId).onNotificationAdded += CheckMessage;

        referralText.text = LocalizationProvider.GetString(StringKey.FRIEND_REFERRAL);
    }

    public void UpdateStatus()
    {
        if (currentFriend.IsOnline)
        {
            status.text = "Online";
            status.color = Color.white;
        }
        else
        {
            status.text = "Offline";
            status.color = Color.grey;
        }
    }

    private Sprite GetDivisionImage(int rating)
    {
        // Maps the rating to a division id and returns null when the settings have no entry for
        // it, which leaves the badge without a sprite.
        int divId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(rating);
        if(!SettingsProvider.Instance.RatingDivisions.ContainsKey(divId))
        {
            return null;
        }
        return SettingsProvider.Instance.RatingDivisions[divId].Image;
    }

    public void Chat()
    {
        // Any open ChatPanel is closed before a new one is shown for this friend. This item is
        // passed in, and the badge is then cleared.
        var panel = ScreenController.Instance.GetExistPanel<ChatPanel>();
        if (panel != null)
            panel.Close();
        ScreenController.Instance.Show<ChatPanel>(false).Init(ChatHistory.GetHistoryByAccountId(currentFriend.AccountId), this);
        ResetNotification();
    }
    
    public void FightRequest()
    {
        if (Account.Instance.ClientData.ArenaUnlocked)
        {
            // A true result from AbortSubscribeSearchPopup stops the request here. FightRequest
            // passes itself as the argument.
            if (Account.Instance.AbortSubscribeSearchPopup(FightRequest))
                return;
            // Once a pet is chosen, the search popup is prepared to send a fight request to the
            // current friend.
            ScreenController.Instance.Show<PetSelectionPanel>(true).ProvideAvailblePet((p) =>
            {
                var searchPanel = ScreenController.Instance.Show<SearchOpponentPopup>(false);
                searchPanel.PrepareSenderToFriendFight(p, false, currentFriend, false);
            });
        }
        else
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_BATTLE_LOCKED_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_BATTLE_LOCKED_DESCRIPTION), false);
    }

    public void MoreInfo()
    {
		if (onClick != null)
			onClick();
    }

    private void CheckMessage(BaseMessage message)
	{
		StartCoroutine(ProccesMessage(message));
	}

	/// <summary>
	/// CheckMessage never passes a delay, but the yield still moves the count update after
	/// StartCoroutine returns instead of running it inline.
	/// </summary>
	private IEnumerator ProccesMessage(BaseMessage message, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		// Only messages flagged IsNew count. The badge shows the running total, so three new
		// messages give "3".
		if (message.IsNew)
		{
			NewMessageCount++;
            notificationHandler.Amount = NewMessageCount.ToString();
		}
	}

	public void ResetNotification()
	{
        NewMessageCount = 0;
        notificationHandler.Amount = string.Empty;
	}

    private void OnDisable()
    {
        // Uses currentFriend, so the handler is found only if SetItem ran before the item was
        // disabled.
        ChatHistory.GetHistoryByAccountId(currentFriend.AccountId).onNotificationAdded -= CheckMessage;
    }
}
