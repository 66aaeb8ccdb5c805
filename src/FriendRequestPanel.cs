/*
 * Shows two tabs in one list: incoming friend requests, each with accept and decline, and friend
 * achievements to invite for and claim. Switching tabs through the Type setter destroys every
 * child under parent, clears both item lists, toggles the tab highlights and headers, and then
 * fills the list. Invites are built at once from the account's stored progress; requests are built
 * once FriendsProvider replies. Accepting, declining and claiming call the server first and change
 * the list only in their callbacks. RequestsCount holds the shown count and rewrites its label
 * whenever it is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Profile;
using TMPro;

public class FriendRequestPanel : BasePanel
{
    private enum FriendPanelType
    { 
        None,
        Request,
        Invite
    }

    /// <summary>
    /// Current tab. It starts as None, so the first Requests or Invite call gets past the same-tab
    /// check and builds the list.
    /// </summary>
    private FriendPanelType type;
    private List<FriendRequestItem> requestItems = new List<FriendRequestItem>();
    private List<GameFriendAchievementItem> achievementsItem = new List<GameFriendAchievementItem>();

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI sendText;
    [SerializeField]
    private TextMeshProUGUI friendRequestText;
    [SerializeField]
    private TextMeshProUGUI noRequests;
    [SerializeField]
    private TextMeshProUGUI requestsButtonText;
    [SerializeField]
    private TextMeshProUGUI inviteButtonText;
    [SerializeField]
    private TextMeshProUGUI invitedText;
    [SerializeField]
    private TextMeshProUGUI sendInviteButtonText;
    [SerializeField]
    private Transform parent;
    [SerializeField]
    private GameObject inviteTop;
    [SerializeField]
    private GameObject requestsTop;
    [SerializeField]
    private GameObject requestsSelected;
    [SerializeField]
    private GameObject inviteSelected;

    /// <summary>
    /// Backing value for RequestsCount. In this class it is assigned only through that property, so
    /// the label always matches it.
    /// </summary>
    private int requestCount;

    private FriendPanelType Type 
    {
        get
        {
            return type;
        }
        set
        {
            // Picking the tab that is already shown does nothing, so its items are kept; Init
            // resets type to None to force a reload.
            if (value == type)
            {
                return;
            }

            type = value;
            requestsSelected.SetActive(type == FriendPanelType.Request);
            inviteSelected.SetActive(type == FriendPanelType.Invite);

            requestsTop.SetActive(type == FriendPanelType.Request);
            inviteTop.SetActive(type == FriendPanelType.Invite);

            // Destroys every child of parent, not only the tracked items, because both tabs share
            // one container. Destroy takes effect at the end of the frame, so enumerating the
            // children while destroying them skips none.
            foreach(Transform oldItem in parent)
            {
                Destroy(oldItem.gameObject);
            }
            requestItems.Clear();
            achievementsItem.Clear();

            if (value == FriendPanelType.Invite)
            {
                noRequests.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_NO_INVITE);
                // Shows a count of zero right away; the callback below overwrites it with the
                // figure from GetInvitedFriendCount, for example 3 invited friends.
                invitedText.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_INVITED), 0);
                InitInvite(Account.Instance.FriendAchievementProgress);

                UserManagement.GetInvitedFriendCount(
                    response =>
                    {
                        invitedText.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_INVITED), response);
                    });
            }
            else
            {
                Debug.Log(Account.Instance.Pets.Count);
                noRequests.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_NO_REQUESTS);
                // requestItems was just cleared, so this shows zero until InitRequests sets
                // RequestsCount from the reply.
                friendRequestText.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_AMOUNT), requestItems.Count);
                FriendsProvider.Instance.ProvideFriendRequests(
                    (friendsRequests) =>
                    {
                        // A reply that comes after the player went to the invite tab is not shown there.
                        if (type == FriendPanelType.Request)
                            InitRequests(friendsRequests);
                    },
                    error =>
                    {
                        MainController.Instance.RequestErrorHappened(error);
                    });
            }
        }
    }

    /// <summary>
    /// Count behind the header label. Both tabs write it; the invite tab stores the number of
    /// friend achievements.
    /// </summary>
    private int RequestsCount
    {
        get
        {
            return requestCount;
        }
        set
        {
            requestCount = value;
            // Every assignment reformats the label, including the decrements after accept or
            // decline: with 4 requests, one decline shows 3.
            friendRequestText.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_AMOUNT), requestCount);
        }
    }

    public void Init()
    {
        // The panel is reused: the tab is set again, so the requests are loaded again.
        type = FriendPanelType.None;
        Requests();
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_TITLE);
        sendText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_SEND);
        // The invite-tab wording for noRequests is set by the Type setter, not here.
        noRequests.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_NO_REQUESTS);
        requestsButtonText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_REQUEST_BUTTON);
        inviteButtonText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_INVITE_BUTTON);
        sendInviteButtonText.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_SEND_INVITE);
    }

    /// <summary>
    /// Replaces the request items with one item per request.
    /// </summary>
    private void InitRequests(List<FriendRequest> items)
    {
        // Removes the items from an earlier reply, so a repeated Refresh does not add duplicates.
        requestItems.ForEach(old => Destroy(old.gameObject));
        requestItems.Clear();
        GameObject prefab = ResourcesManager.GetUIPrefab("FriendReguestItem");
        RequestsCount = items.Count;
        // The empty-state text shows only when the reply has no requests.
        noRequests.gameObject.SetActive(RequestsCount == 0);
        for (int i = 0; i < items.Count; i++)
        {
            GameObject item = Instantiate(prefab);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            // SetParent with worldPositionStays false keeps the local scale and position set just
            // above, instead of adjusting them to preserve world placement.
            item.transform.SetParent(parent, false);
            FriendRequestItem requestItem = item.GetComponent<FriendRequestItem>();
            // Each item passes itself back on accept or decline, which lets those handlers remove
            // exactly that item.
            requestItem.Init(items[i], AcceptFriendRequest, DeclineFriendRequest);
            requestItems.Add(requestItem);
        }
    }

    /// <summary>
    /// Adds items without removing any, relying on the Type setter having already destroyed the old
    /// children and cleared achievementsItem.
    /// </summary>
    private void InitInvite(Dictionary<int, Achievement> achievements)
    {
        RequestsCount = achievements.Count;
        noRequests.gameObject.SetActive(RequestsCount == 0);
        GameObject prefab = ResourcesManager.GetUIPrefab("GameFriendAchievementItem");
        foreach (KeyValuePair<int, Achievement> achievement in achievements)
        {
            GameObject item = Instantiate(prefab);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            item.transform.SetParent(parent, false);
            GameFriendAchievementItem achieveItem = item.GetComponent<GameFriendAchievementItem>();
            // The index passed is the item's position in the list: the first gets 0, the second 1,
            // following the dictionary's enumeration order.
            achieveItem.Init(achievement.Value, ClaimReward, this.achievementsItem.Count);
            this.achievementsItem.Add(achieveItem);
        }
    }

    public void Requests()
    {
        Type = FriendPanelType.Request;
    }

    public void Invite()
    {
        Type = FriendPanelType.Invite;
    }

    public void SendRequest()
    {
        ScreenController.Instance.Show<AddFriendPopup>();
    }

    public void SendInvite()
    {
        ScreenController.Instance.Show<InviteFriendsPopup>();
    }

    /// <summary>
    /// Reloads the requests directly, bypassing the Type setter and its same-tab check.
    /// </summary>
    public void Refresh()
    {
        FriendsProvider.Instance.ProvideFriendRequests(
        (requests) =>
        {
            InitRequests(requests);
        },
        raw =>
        {
            MainController.Instance.RequestErrorHappened(raw);
        });
    }

    private void AcceptFriendRequest(FriendRequestItem item)
    {
        // The item is removed only after the server approves and the player confirms the popup.
        // The returned friends are then passed to UpdateFriendList for the compet type.
        FriendsManagement.ApproveFriendRequest(item.Request.Id,
            friends =>
            {
                MainController.Instance.ShowConfirmPopup(
                    LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_ACCEPT_TITLE),
                    string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REQUESTS_ACCEPT_DESCRIPTION), item.Request.FromCompetName, item.Request.FromNameTag),
                    () =>
                    {
                        FriendsProvider.Instance.UpdateFriendList(FriendType.Compet, friends);
                        // Remove, Destroy and the decrement together keep requestItems, the
                        // children of parent and the count label in step.
                        requestItems.Remove(item);
                        Destroy(item.gameObject);
                        RequestsCount--;
                    });
            }, 
            error =>
            {
                MainController.Instance.RequestErrorHappened(error);
            });
    }

    private void DeclineFriendRequest(FriendRequestItem item)
    {
        // Unlike accept, the item goes as soon as the server replies, with no popup.
        FriendsManagement.DeclineFriendRequest(item.Request.Id,
            friendRequests =>
            {
                requestItems.Remove(item);
                Destroy(item.gameObject);
                RequestsCount--;
            }, 
            error =>
            {
                MainController.Instance.RequestErrorHappened(error);
            });
    }

    private void ClaimReward(GameFriendAchievementItem item)
    {
        // The item's Reward fills the description placeholder. The server claim runs only if the
        // player confirms, and the item is marked claimed only once ClaimAchievementReward calls
        // back.
        string description = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_ACHIEVEMENT_CLAIM_REWARD_DESCRIPTION), item.Reward);
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ACHIEVEMENT_CLAIM_REWARD_TITLE),
            description,
            () =>
            {
                UserManagement.ClaimAchievementReward(item.AchievementId, () =>
                {
                    item.AchiveClaimed();
                });
            });
    }
}
