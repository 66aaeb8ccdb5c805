/*
 * A waiting popup for arena opponent search and friend fights. PrepareSenderToFriendFight and
 * PrepareReciverToFriendFight store the pet and the other player's account id in friendPet and
 * accountId, then send a chat message through FriendsManagement. StartFriendFight and OnStopSearch
 * later read those two fields, so one of the Prepare methods must run first on the friend path.
 * StartSearch goes straight to ArenaMatchController and leaves the stored fields alone.
 * OnStopSearch chooses how to cancel from the subscription state, the search state and the
 * Account.Instance.SearchFriendFight flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SearchOpponentPopup : BasePanel
{
    [SerializeField]
    private Button stopSearch;

    [SerializeField]
    private TextMeshProUGUI title;

    [SerializeField]
    private TextMeshProUGUI arenaDescription;

    [SerializeField]
    private TextMeshProUGUI stopSearchLabel;

    private Pet friendPet;
    private string accountId;

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
    }

    public void PrepareReciverToFriendFight(Pet petForBattle, string senderId, bool autofight, bool useBattlePacks)
    {
        friendPet = petForBattle;
        accountId = senderId;

        title.text = LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_TITLE);
        stopSearchLabel.text = LocalizationProvider.GetString(StringKey.CANCEL);
        // The receiver confirms with a StartBattle status. Only when that send succeeds does
        // StartFriendFight build the match from the fields just set; on error no match is created.
        FriendsManagement.SentChatMessage(new FightRequestStatusMessage(senderId, FightRequestStatusMessage.FightStatusType.StartBattle), () =>
        {
            StartFriendFight();
        }, MainController.Instance.RequestErrorHappened);
    }

    public void PrepareSenderToFriendFight(Pet petForBattle, bool autofight, Friend friend, bool useBattelePacks)
    {
        friendPet = petForBattle;
        accountId = friend.AccountId;

        title.text = LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_TITLE);
        stopSearchLabel.text = LocalizationProvider.GetString(StringKey.CANCEL);
        // The request carries the chosen pet's settings id, level and name, along with the local
        // player's rating and level.
        FriendsManagement.SentChatMessage(new FightRequestMessage(friend.AccountId, friend.CompetName, 0, false, petForBattle.SettingsID, petForBattle.Level, petForBattle.Name, Account.Instance.Info.rating, Account.Instance.Level), () =>
        {
            // Setting this flag makes OnStopSearch send a cancel message to the friend instead of
            // stopping an arena search.
            Account.Instance.SearchFriendFight = true;
        }, (RawResponce raw) =>
        {
            // Any failure to deliver the request is shown as the friend being offline, after this
            // popup closes.
            Close();
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_OFFLINE_HEADER), LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_OFFLINE_DESCRIPTION), true);
        });

    }

    public void StartSearch(System.Collections.Generic.List<Pet> pets, System.Collections.Generic.List<int> battlePacks, bool isAutoFight, string accountId)
    {
        ArenaMatchController.CreateMatch(pets, battlePacks, isAutoFight, accountId);
    }

    public void StartFriendFight()
    {
        // A friend fight uses just the one stored pet, an empty battle pack list and autofight set
        // to false.
        ArenaMatchController.CreateMatch(new System.Collections.Generic.List<Pet>() { friendPet }, new System.Collections.Generic.List<int>(), false, accountId);
    }

    public void OnStopSearch()
    {
        // A running search while a subscription is active takes precedence over the friend flag,
        // so it is stopped through the arena controller.
        if(Account.Instance.IsSubscribeActive && ArenaMatchController.Searching)
        {
            ArenaMatchController.StopSearch(Close);
            return;
        }

        if (Account.Instance.SearchFriendFight)
        {
            // The flag is cleared only after the cancel message is delivered. If the send fails,
            // the popup stays open and the flag stays set, so another press tries again.
            FriendsManagement.SentChatMessage(new FightRequestStatusMessage(accountId, FightRequestStatusMessage.FightStatusType.CanceledFightBySender), () =>
            {
                Close();
                Account.Instance.SearchFriendFight = false;
            }, (RawResponce error) =>
            {
                MainController.Instance.RequestErrorHappened(error);
            });
        }
        else
        {
            ArenaMatchController.StopSearch(Close);
        }
        
    }

    /// <summary>
    /// The override is empty, so the base input-button close does not run. The popup is dismissed
    /// through OnStopSearch or the request callbacks instead.
    /// </summary>
    public override void CloseByInputButton()
    {
        
    }

    public override void OnLocalizationUpdated()
    {
        // All three texts depend on IsSubscribeActive. If this runs after a Prepare method, the
        // friend challenge title and cancel label are overwritten.
        arenaDescription.text = Account.Instance.IsSubscribeActive ? 
            LocalizationProvider.GetString(StringKey.SUBSCRIBE_WAITING_DESCRIPTION) :
            LocalizationProvider.GetString(StringKey.SEARCH_ENEMY_POPUP_DESCRIPTION);

        title.text = Account.Instance.IsSubscribeActive ? 
            LocalizationProvider.GetString(StringKey.SUBSCRIBE_WAITING_TITLE) :
            LocalizationProvider.GetString(StringKey.SEARCH_OPPONENT_POPUP_TITLE);

        stopSearchLabel.text = Account.Instance.IsSubscribeActive ? LocalizationProvider.GetString(StringKey.SUBSCRIBE_BATTLE_CONFIGURATION_REFUSE) :
            LocalizationProvider.GetString(StringKey.SEARCH_OPPONENT_STOP_SEARCH);
    }
}
