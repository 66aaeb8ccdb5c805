/*
 * Shows an incoming fight request from a FightRequestMessage: the sender, the pet level, the rank,
 * the pet and division icons and, if the sender is a Facebook friend, their avatar. Accepting or
 * declining closes the popup and then calls the message's OnOk or OnCancel.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendChallangePopup : BasePanel
{
    [SerializeField]
    private TMPro.TextMeshProUGUI friendName;

    [SerializeField]
    private TMPro.TextMeshProUGUI petLevel;

    [SerializeField]
    private TMPro.TextMeshProUGUI rankLevel;

    [SerializeField]
    private TMPro.TextMeshProUGUI description;

    [SerializeField]
    private TMPro.TextMeshProUGUI acceptText;

    [SerializeField]
    private TMPro.TextMeshProUGUI cancelText;

    [SerializeField]
    private TMPro.TextMeshProUGUI title;

    [SerializeField]
    RawImage avatar;

    [SerializeField]
    Image rankIcon;

    [SerializeField]
    Image petIcon;

    private FightRequestMessage baseMessage;

    protected override void Awake()
    {
        base.Awake();
        _isPopup = true;
        // The input button cannot close it; CustomClose routes closing through OnCancel, so the
        // message still gets its decline.
        blockInputClose = true;
    }

    public override void OnLocalizationUpdated()
    {
        // The description is built from the pet level label, so before Init it uses whatever text
        // the label holds.
        description.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_DESCRIPTION), petLevel.text);
        acceptText.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_ACCEPT));
        cancelText.text = string.Format(LocalizationProvider.GetString(StringKey.CANCEL));
        title.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_REQUEST_TITLE));
    }

    public void Init(FightRequestMessage baseMessage)
    {
        this.baseMessage = baseMessage;
        friendName.text = baseMessage.senderName;
        petLevel.text = baseMessage.PetLevel.ToString();
        rankLevel.text = baseMessage.Rank.ToString();
        petIcon.overrideSprite = SettingsProvider.Instance.Pets[baseMessage.PetId].ImageSmall;
        rankIcon.sprite = GetDivisionImage(baseMessage.Rating);
        description.text = string.Format(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_DESCRIPTION), petLevel.text);

        // Null when the sender is not in the Facebook friend list.
        avatar.texture = FriendsProvider.Instance.GetFriendById(baseMessage.senderId, FriendType.Facebook) != null ? FriendsProvider.Instance.GetFriendById(baseMessage.senderId, FriendType.Facebook).Avatar : null;
    }

    /// <summary>
    /// The rating maps to a division id; returns null when the settings hold no division with that
    /// id.
    /// </summary>
    private Sprite GetDivisionImage(int rating)
    {
        int divisionId = LeaderboardsProvider.Instance.GetDivisionIdBasedOnRating(rating);
        if (!SettingsProvider.Instance.RatingDivisions.ContainsKey(divisionId))
        {
            return null;
        }

        return SettingsProvider.Instance.RatingDivisions[divisionId].Image;
    }

    public void OnAccept()
    {
        Close();
        baseMessage.OnOk();
    }

    public void OnCancel()
    {
        Close();
        baseMessage.OnCancel();
    }

    public void CustomClose()
    {
        OnCancel();
    }
}
