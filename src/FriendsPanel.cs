/*
 * Lists the player's friends in two tabs, compet and Facebook, each with its own cached friend
 * data and item objects in the friends dictionary. Switching tabs hides the old tab's items,
 * updates the tab visuals through the Type setter and shows the new tab's cached items. It then
 * fetches from FriendsProvider or Facebook, unless the provider already holds a list. The private
 * Init(List<Friend>) builds one item per friend other than the player, sorts them and reorders the
 * hierarchy to match. When Facebook is not linked, the tab waits for LinkAccount, which reruns the
 * Facebook tab once linking completes.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using Profile;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Per-tab cache: friends is the last list shown and friendItems holds the items built from it.
/// Both stay null until that tab first loads, which decides whether the loading animation shows.
/// </summary>
public class FriendList
{
    public List<Friend> friends;
    public List<FriendItem> friendItems;
}

public class FriendsPanel : BasePanel
{
    private FriendType friendType;
    private Dictionary<FriendType, FriendList> friends;

    /// <summary>
    /// Callback that LinkAccount runs after linking; only InitFacebookFriendsAfterLink sets it.
    /// </summary>
    private System.Action onActiveComplete;

    [SerializeField]
    private Transform parent;
    [SerializeField]
    private GameObject linkFacebook;
    [SerializeField]
    private GameObject loadingAnimation;
    [SerializeField]
    private GameObject competPanel;

    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private TextMeshProUGUI connectText;
    [SerializeField]
    private TextMeshProUGUI noFriendsText;
    [SerializeField]
    private TextMeshProUGUI requestDescription;
    [SerializeField]
    private NotificationHandler requestsHandler;

    [SerializeField]
    private Image facebookButtonImage;
    [SerializeField]
    private Image competButtonImage;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite pressedSprite;

    private FriendType Type
    {
        get
        {
            return friendType;
        }
        set
        {
            friendType = value;
            competPanel.SetActive(value == FriendType.Compet);
            // Setting the tab always hides the Facebook link prompt; InitFacebookFriendsAfterLink
            // shows it again when the account is unlinked.
            linkFacebook.SetActive(false);
            if (value == FriendType.Compet)
            {
                facebookButtonImage.overrideSprite = normalSprite;
                competButtonImage.overrideSprite = pressedSprite;
                noFriendsText.text = LocalizationProvider.GetString(StringKey.FRIEND_COMPET_NO_FRIENDS);
            }
            else
            {
                competButtonImage.overrideSprite = normalSprite;
                facebookButtonImage.overrideSprite = pressedSprite;
                noFriendsText.text = LocalizationProvider.GetString(StringKey.FRIEND_FACEBOOK_NO_FRIENDS);
            }
        }
    }

    public FriendsPanel()
    {
        // Creates entries for both tab types up front, so friends[FriendType.Compet] and
        // friends[FriendType.Facebook] always find a key.
        friends = new Dictionary<FriendType, FriendList>()
        {
            { FriendType.Compet, new FriendList() },
            { FriendType.Facebook, new FriendList() }
        };
    }

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
    }

    public override void Show()
    {
        base.Show();
    }

    public void Init()
    {
        OnCompetFriends();
    }

    public void OnFacebookFriends()
    {
        // Hides the items of the tab being left before Type changes, since both tabs' items live
        // under the same parent.
        ShowItems(friends[Type].friendItems, false);
        Type = FriendType.Facebook;
        ShowItems(friends[Type].friendItems, true);
        // Loading shows only for a tab that has never received a list; a cached tab shows its old
        // items while new data arrives.
        if (friends[Type].friends == null)
        {
            loadingAnimation.SetActive(true);
        }
        noFriendsText.gameObject.SetActive(false);
        // When unlinked, the link prompt appears instead, and OnFacebookFriends runs again from
        // LinkAccount after linking.
        if (Profile.ProfileManager.GetCurrentProfile().IsFacebookLinked)
        {
            List<Friend> provededFriends = FriendsProvider.Instance.GetFriends(FriendType.Facebook);
            if (provededFriends != null)
            {
                Init(provededFriends);
                return;
            }
            FacebookController.Instance.GetFriendList(
                (friends) =>
                {
                    Init(friends);
                },
                () => //on cancel
                {
                    // Cancelling or an error closes all screens through ScreenController.
                    ScreenController.Instance.CloseAll();
                },
                () => //on error
                {
                    ScreenController.Instance.CloseAll();
                });
        }
        else
        {
            InitFacebookFriendsAfterLink(() =>
            {
                OnFacebookFriends();
            });
        }

    }

    public void OnCompetFriends()
    {
        ShowItems(friends[Type].friendItems, false);
        Type = FriendType.Compet;
        ShowItems(friends[Type].friendItems, true);
        if (friends[Type].friends == null)
        {
            loadingAnimation.SetActive(true);
        }
        noFriendsText.gameObject.SetActive(false);
        FriendsProvider.Instance.ProvideFriendRequests(
        (friendsRequests) =>
        {
            // Badge for pending requests: with 3 requests it shows "3"; with none it is cleared to
            // an empty string.
            requestsHandler.Amount = friendsRequests.Count == 0 ? string.Empty : friendsRequests.Count.ToString();
        });
        // A list that FriendsProvider already holds is used at once, skipping the network call.
        List<Friend> providedFriends = FriendsProvider.Instance.GetFriends(FriendType.Compet);
        if (providedFriends != null)
        {
            Init(providedFriends);
            return;
        }
        FriendsProvider.Instance.ProvideCompetFriends(
            friends =>
            {
                Init(friends);
            },
            error =>
            {
                ScreenController.Instance.CloseAll();
                MainController.Instance.RequestErrorHappened(error);
            });
    }

    private void Init(List<Friend> friends)
    {
        loadingAnimation.SetActive(false);
        linkFacebook.SetActive(false);
        if (friends != null)
        {
            // A list holding only the player counts as no friends; the loop below skips the
            // player, so no items are made.
            if (friends.Count == 1 && friends[0].AccountId == Account.Instance.ID)
            {
                noFriendsText.gameObject.SetActive(true);
            }

            // On a tab's first load there are no items to destroy, and the matching fetch is
            // called again with null callbacks.
            if (this.friends[Type].friendItems == null)
            {
                if (Type == FriendType.Facebook)
                {
                    FacebookController.Instance.GetFriendList(null, null, null);
                }
                else
                {
                    FriendsProvider.Instance.ProvideCompetFriends(null, null);
                }
            }
            else
            {
                // Later loads destroy the previous items before the new ones are built.
                for (int i = 0; i < this.friends[Type].friendItems.Count; i++)
                {
                    Destroy(this.friends[Type].friendItems[i].gameObject);
                }
            }
            // An empty list is still cached with an empty item list, so the tab counts as loaded
            // next time.
            if (friends.Count == 0)
            {
                this.friends[Type].friends = friends;
                this.friends[Type].friendItems = new List<FriendItem>();
                noFriendsText.gameObject.SetActive(true);
                return;
            }
        }

        this.friends[Type].friends = friends;
        this.friends[Type].friendItems = new List<FriendItem>();
        GameObject prefab = ResourcesManager.GetUIPrefab("FriendItem");
        int count = friends.Count;
        for (int i = 0; i < count; i++)
        {
            if (friends[i].AccountId == Account.Instance.ID)
            {
                continue;
            }
            GameObject item = Instantiate(prefab);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;
            item.transform.SetParent(parent, false);
            FriendItem friendItem = item.GetComponent<FriendItem>();
            friendItem.SetItem(friends[i]);
            this.friends[Type].friendItems.Add(friendItem);
        }
        // Compares item2 to item1, so each key sorts descending: online friends first, then more
        // unread messages, then higher rating. For two online friends with no unread messages and
        // ratings 1200 and 900, the 1200 one comes first.
        this.friends[Type].friendItems.Sort((item1, item2) =>
        {
            int result = item2.CurrentFriend.IsOnline.CompareTo(item1.CurrentFriend.IsOnline);
            if (result != 0)
            {
                return result;
            }

            result = item2.NewMessageCount.CompareTo(item1.NewMessageCount);
            if (result != 0)
            {
                return result;
            }
            return item2.CurrentFriend.Rating.CompareTo(item1.CurrentFriend.Rating);
        });
        // Sorting the list does not move the objects, so each item is sent to the end in sorted
        // order to make the display order match.
        foreach (var item in this.friends[Type].friendItems)
        {
            item.transform.SetAsLastSibling();
        }
    }

    private void InitFacebookFriendsAfterLink(Action onComplete)
    {
        // Shows the link prompt instead of the spinner and keeps onComplete for LinkAccount.
        linkFacebook.SetActive(true);
        loadingAnimation.SetActive(false);
        onActiveComplete = onComplete;
    }

    public void LinkAccount()
    {
        FacebookController.Instance.Acivate(SocialState.Link, () =>
        {
            // On completion the spinner returns while the rerun of the Facebook tab fetches the
            // list.
            loadingAnimation.SetActive(true);
            linkFacebook.SetActive(false);
            if (onActiveComplete != null)
            {
                onActiveComplete.Invoke();
            }
        });
    }

    private void ShowItems(List<FriendItem> items, bool state)
    {
        // A tab that never loaded has a null item list, which is skipped.
        if (items == null)
        {
            return;
        }
        foreach (var item in items)
        {
            item.gameObject.SetActive(state);
        }
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.FRIEND_TITLE);
        description.text = LocalizationProvider.GetString(StringKey.FRIEND_CONNECT_FACEBOOK_DESCRIPTION);
        connectText.text = LocalizationProvider.GetString(StringKey.FRIEND_CONNECT_FACEBOOK);
        requestDescription.text = LocalizationProvider.GetString(StringKey.FRIEND_REQUEST_DESCRIPTION);
    }

    public void FriendRequests()
    {
        UserManagement.AccountPreview(() =>
        {
            // The request panel opens only after UserManagement.AccountPreview calls back, and
            // Init reloads its requests each time.
            ScreenController.Instance.Show<FriendRequestPanel>(true).Init();
        });
    }
}
