/*
 * Shows another player's profile from a leaderboard entry and lets the user add or remove that
 * player as a friend. Init fills what the leaderboard record already has, hides the pet view and
 * the friend buttons, and requests the account preview; UpdateUI then overwrites rank, tag and
 * division with the server data and adds stats, achievement points, the beast count and the 3D
 * view of the player's highest-level pet. The friend actions read the accountId, name and tag
 * shown on the panel, so they act on whatever Init and UpdateUI left there. OnLocalizationUpdated
 * sets the fixed labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Callbacks;

public class PlayerDetailsPanel : BasePanel
{
    [SerializeField] private RotateDrag3D pet3D;
    [SerializeField] private Text title;
    [SerializeField] private TextMeshProUGUI playerLevel;
    [SerializeField] private Text playerNameText;
    [SerializeField] private Image divisionImage;
    [SerializeField] private TextMeshProUGUI titleDivisionText;
    [SerializeField] private TextMeshProUGUI titleDivisionValue;
    [SerializeField] private TextMeshProUGUI globalRankText;
    [SerializeField] private TextMeshProUGUI globalRankValue;
    [SerializeField] private TextMeshProUGUI rankingPointsText;
    [SerializeField] private TextMeshProUGUI rankingPointsValue;
    [SerializeField] private TextMeshProUGUI arenaWinsText;
    [SerializeField] private TextMeshProUGUI arenaWinsValue;
    [SerializeField] private TextMeshProUGUI raidWinsText;
    [SerializeField] private TextMeshProUGUI raidWinsValue;
    [SerializeField] private TextMeshProUGUI beastDefeatedText;
    [SerializeField] private TextMeshProUGUI beastDefeatedValue;
    [SerializeField] private Slider beastDefeatedSlider;
    [SerializeField] private Text petName;
    [SerializeField] private TextMeshProUGUI petLevel;
    [SerializeField] private TextMeshProUGUI achievementButtonText;
    [SerializeField] private TextMeshProUGUI addAsFriendButtonText;
    [SerializeField] private TextMeshProUGUI removeFriendButtonText;
    [SerializeField] private TextMeshProUGUI achievementPointsText;
    [SerializeField] private GameObject petNameGO;
    [SerializeField] private GameObject petLevelGO;
    [SerializeField] private GameObject achievementButton;
    [SerializeField] private GameObject addAsFriendButton;
    [SerializeField] private GameObject removeFriendButton;
    [SerializeField] private TextMeshProUGUI nameTag;
    [SerializeField] private TextMeshProUGUI nameTagDescription;

    /// <summary>
    /// Set by Init and used by OnRemoveFriend; compared to the local account to choose the
    /// description and which friend button shows.
    /// </summary>
    string accountId;

    public void Init(LeaderboardRecord leaderboardItem, long globalRank, long rankingPoints)
    {
        accountId = leaderboardItem.AccountId;
        // Both buttons are hidden first so a reused panel shows at most the one that fits this
        // player, and neither for the user's own profile.
        addAsFriendButton.SetActive(false);
        removeFriendButton.SetActive(false);
        if (accountId == Account.Instance.ID)
        {
            nameTagDescription.text = LocalizationProvider.GetString(StringKey.FRIEND_TAG_DESCRIPTION_YOUR);
        }
        else
        {
            nameTagDescription.text = LocalizationProvider.GetString(StringKey.FRIEND_TAG_DESCRIPTION_FRIEND);

            if (leaderboardItem.MyFriend)
            {
                removeFriendButton.SetActive(true);
            }
            else
            {
                addAsFriendButton.SetActive(true);
            }
        }

        nameTag.text = leaderboardItem.PlayerTag;
        // The pet view stays hidden until UpdateUI finds a pet.
        pet3D.gameObject.SetActive(false);
        petNameGO.gameObject.SetActive(false);
        petLevelGO.gameObject.SetActive(false);

        // UpdateUI receives the preview and replaces several values set below with server data.
        UserManagement.GetAnyAccountPreview(leaderboardItem.AccountId, new AccountInfoCallback(UpdateUI),
            new RawRespoceCallback(MainController.Instance.RequestErrorHappened));
        title.text = string.Format(LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_TITLE), leaderboardItem.PlayerName);
        playerNameText.text = leaderboardItem.PlayerName;
        // Level is blank until the preview arrives.
        playerLevel.text = string.Empty;
                
        // The division comes from the leaderboard record until UpdateUI replaces it with the
        // account's own.
        RatingDivision ratingDivision = SettingsProvider.Instance.RatingDivisions[leaderboardItem.DivisionId];
        titleDivisionValue.text = ratingDivision.Name;
        divisionImage.overrideSprite = ratingDivision.Image;
        divisionImage.material = ResourcesManager.GetDivisionBadgesUIMaterial();

        globalRankValue.text = globalRank.ToString();
    }

    private void UpdateUI(AccountInfo account)
    {
        globalRankValue.text = account.globalRank.ToString();
        playerLevel.text = account.level.ToString();
        nameTag.text = account.nameTag;

        // divitions
        RatingDivision ratingDivision = account.RatingDivision;
        titleDivisionValue.text = ratingDivision.Name;
        divisionImage.overrideSprite = ratingDivision.Image;
        divisionImage.material = ResourcesManager.GetDivisionBadgesUIMaterial();

        rankingPointsValue.text = account.rating.ToString() + "<sprite=8>";

        // A win type missing from the dictionary is shown as 0.
        arenaWinsValue.text = (account.wins.ContainsKey(WinsTypes.Arenas)) ? account.wins[WinsTypes.Arenas].ToString() : "0";
        raidWinsValue.text = (account.wins.ContainsKey(WinsTypes.Raids)) ? account.wins[WinsTypes.Raids].ToString() : "0";

        int beastsDefeated = (account.wins.ContainsKey(WinsTypes.BeastsDefeated)) ? account.wins[WinsTypes.BeastsDefeated] : 0;
        // The other player's points are shown against the maximum held by the local account.
        achievementPointsText.text = string.Format("{0}/{1}", account.achievementPoints, Account.Instance.MaxAchievementPoints);

        // calculate total beasts
        int beasts = 0;
        // Total beasts is the count over every group in Beasts plus one per rare pet definition;
        // e.g. groups of 4 and 6 and 2 rare pets give 12, the slider maximum.
        foreach (KeyValuePair<int, Dictionary<int, Beast>> pair in SettingsProvider.Instance.Beasts)
        {
            beasts += pair.Value.Count;
        }
        foreach (Pet pet in SettingsProvider.Instance.Pets.Values)
        {
            if (pet.type == PetType.Rare)
            {
                beasts++;
            }
        }
        beastDefeatedValue.text = beastsDefeated + "/" + beasts;
        beastDefeatedSlider.maxValue = beasts;
        beastDefeatedSlider.value = beastsDefeated;
        // largest pet
        Pet largestPet = null;
        // The first pet starts the search and only a strictly higher level replaces it, so ties
        // keep the pet met first in the dictionary.
        foreach (KeyValuePair<string, Pet> pair in account.pets)
        {
            if (largestPet == null)
            {
                largestPet = pair.Value;
            }
            if (pair.Value.Level > largestPet.Level)
            {
                largestPet = pair.Value;
            }
        }
        if (largestPet != null)
        {
            pet3D.gameObject.SetActive(true);
            petNameGO.SetActive(true);
            petLevelGO.SetActive(true);
            petName.text = largestPet.Name;
            petLevel.text = largestPet.Level.ToString();
            pet3D.Init(largestPet.Pet3D, ResourcesManager.GetPetPad(), true);
            pet3D.AddEffect(ResourcesManager.GetRarityParticles(), largestPet.GetPetRarityColor());
            pet3D.Rotation = Vector3.zero;
        }
        else
        {
            // Only the name line shows in this case; the level line and 3D view stay hidden from
            // Init.
            petNameGO.SetActive(true);
            petName.text = "player do not have pet";
        }
    }

    public void OnAddAsFriend()
    {
        // Name and tag are read from the texts on screen, so after UpdateUI the tag is the one
        // from the account preview.
        FriendsManagement.AddFriend(playerNameText.text, nameTag.text, new EmptyCallback(() =>
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_SENT_DESCRIPTION));
        }), new RawRespoceCallback((RawResponce rawError) => 
        {
            // Error code 16 is shown as a duplicate friend request; any other error is shown as
            // the tag not being found.
            if (rawError.ErrorCode == 16)
            {
                var error = Profile.AccountError.GetCustomError(Profile.AccountError.ErrorType.DuplicateFriendRequest);
                MainController.Instance.ShowConfirmPopup(error.header, error.body);
            }
            else
            {
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_NOT_FOUND_TAG_TITLE), LocalizationProvider.GetString(StringKey.FRIEND_ADD_REQUEST_NOT_FOUND_TAG_DESCRIPTION));
            }
        }));
    }

    public void OnRemoveFriend()
    {
        // The confirm text names the player as name-tag; cancelling does nothing.
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_REMOVE_TITLE),
            string.Format(LocalizationProvider.GetString(StringKey.FRIEND_REMOVE_DESCRIPTION),
            playerNameText.text + "-" + nameTag.text), () =>
            {
                FriendsManagement.RemoveFriend(accountId, new FriendsCallback((System.Collections.Generic.List<Friend> friends) =>
                {
                    // The returned list replaces the stored Compet friend list before the panel
                    // closes.
                    FriendsProvider.Instance.UpdateFriendList(FriendType.Compet, friends);
                    Close();
                }), new RawRespoceCallback((RawResponce error) =>
                {
                    MainController.Instance.RequestErrorHappened(error);
                }));
            }, () => { });
    }

    public void OnAchievements()
    {

    }

    public override void OnLocalizationUpdated()
    {
        titleDivisionText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_DIVISION);
        globalRankText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_GLOBAL_RANK);
        rankingPointsText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_RANKING_POINTS);
        arenaWinsText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_ARENA_WINS);
        raidWinsText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_RAID_WINS);
        beastDefeatedText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_BEASTS_DEFEATED);
        achievementButtonText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_BUTTON_ACHIVEMENTS);
        addAsFriendButtonText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_BUTTON_AS_FRIEND);
        removeFriendButtonText.text = LocalizationProvider.GetString(StringKey.PLAYER_PROFILE_BUTTON_REMOVE_FRIEND);
    }
}
