/*
 * Handles a friend's fight challenge: the sender fills the long constructor and ToJson packs the
 * battle and pet fields into a JSON string kept in body, while on arrival Parse unpacks it and
 * OnReceived either opens FriendChallangePopup or replies at once. OnOk lets the receiver pick a
 * pet and OnCancel declines. Every reply goes back to senderId as a FightRequestStatusMessage
 * through FriendsManagement.SentChatMessage.
 */
using System;
using LitJson;
using UnityEngine;

public class FightRequestMessage : BaseMessage
{
    #region implemented abstract members of BaseMessage

    /// <summary>
    /// Builds an outgoing challenge; PetLevel describes the challenger's pet and later sets the
    /// receiver's level window in OnOk.
    /// </summary>
    public FightRequestMessage (string fromId, string fromName, int battlepackId, bool useAi, int petId, int petLevel, string petName, int rating, int rank)
    {
        senderId = fromId;
        senderName = fromName;
        BattlepackId = battlepackId;
        UseAI = useAi;
        PetId = petId;
        PetLevel = petLevel;
        PetName = petName;
        Rating = rating;
        Rank = rank;
        IsNew = IsNew;
        Type = MessageType.FightRequestMessage;
    }

    public FightRequestMessage ()
    {
        IsNew = true;
        Type = MessageType.FightRequestMessage;
    }

    public int BattlepackId { get; set; }

    public bool UseAI { get; set; }

    public int PetId { get; set; }

    public int PetLevel { get; set; }

    public string PetName { get; set; }

    public int Rating { get; set; }

    public int Rank { get; set; }

    public override BaseMessage Parse (JsonData jtoken)
    {
        try
        {
            // Sender identity comes from the envelope's from object, while body is a second JSON
            // document held as a string, so it is parsed again below with JsonMapper.
            senderId = jtoken ["from"] ["id"] != null ? (string)jtoken ["from"] ["id"] : string.Empty;
            senderName = jtoken ["from"] ["name"] != null ? (string)jtoken ["from"] ["name"] : string.Empty;

            string body = jtoken ["body"] != null ? (string)jtoken ["body"] : string.Empty;

            if (!string.IsNullOrEmpty (body))
            {
                JsonData jBody = JsonMapper.ToObject (body);

                // Key names match the fields ToJson writes, so a message round-trips; a null value
                // falls back to 0, false or an empty string, and an empty body skips this block
                // entirely.
                BattlepackId = jBody ["BattlepackId"] != null ? (int)jBody ["BattlepackId"] : 0;
                UseAI = jBody ["UseAI"] != null ? (bool)jBody ["UseAI"] : false;
                PetId = jBody ["PetId"] != null ? (int)jBody ["PetId"] : 0;
                PetLevel = jBody ["PetLevel"] != null ? (int)jBody ["PetLevel"] : 0;
                PetName = jBody ["PetName"] != null ? (string)jBody ["PetName"] : string.Empty;
                Rating = jBody ["Rating"] != null ? (int)jBody ["Rating"] : 0;
                Rank = jBody ["Rank"] != null ? (int)jBody ["Rank"] : 0;
            }

            return this;
        } catch (Exception ex)
        {
            // Any failure, such as a JSON value of the wrong type for a cast, is logged and the
            // caller gets null rather than this partly filled message.
            Logger.Log (LogMode.Error, LoggerLogType.Parsing, ex);
        }

        return null;
    }

    public override String ToJson ()
    {
        // Unity's JsonUtility serializes public fields, hence the nested field-only type; the text
        // is stored in body before base.ToJson builds the envelope around it.
        body = JsonUtility.ToJson(new FriendBodyMessageJsonRequest()
        {
            UseAI = this.UseAI,
            BattlepackId = this.BattlepackId,
            PetId = this.PetId,
            PetLevel = this.PetLevel,
            PetName = this.PetName,
            Rating = this.Rating,
            Rank = this.Rank
        }).ToString();

        return base.ToJson();
    }

    private class FriendBodyMessageJsonRequest
    {
        public bool UseAI;
        public int BattlepackId;
        public int PetId;
        public int PetLevel;
        public string PetName;
        public int Rating;
        public int Rank;
    }

    public override void OnOk()
    {
        base.OnOk();
        // Offers pets in a window centred on the challenger's pet level: if PetLevel is 10 and the
        // delta for level 10 is 2, the range is 8 to 12. The chosen pet goes to
        // SearchOpponentPopup with senderId, and closing the picker runs OnCancel.
        SelectPet(PetLevel - SettingsProvider.Instance.ArenaSettings.GetLevelDeltaForPetLevel(PetLevel), PetLevel + SettingsProvider.Instance.ArenaSettings.GetLevelDeltaForPetLevel(PetLevel), true,
        (Pet selectedPet) =>
        {
            var popup = ScreenController.Instance.Show<SearchOpponentPopup>(false);
            popup.PrepareReciverToFriendFight(selectedPet, senderId, false, false);
        })
        .AddCloseAction(OnCancel);
    }

    public override void OnCancel()
    {
        base.OnCancel();

        // Tells the challenger the receiver declined; success needs no action and a failed send is
        // only logged.
        FriendsManagement.SentChatMessage(new FightRequestStatusMessage(senderId,
                   FightRequestStatusMessage.FightStatusType.CanceledFightByReceiver),
                () =>
        {
        },
                (RawResponce raw) =>
        {
            Debug.Log("enemy is offline");
        }
        );
    }

    private PetSelectionPanel SelectPet (int minLevel, 
                                                 int maxLevel, 
                                                 bool friendsFight, 
                                                 Callbacks.PetCallback callback)
    {
        var confirmPopup = ScreenController.Instance.Show<PetSelectionPanel>(true);
        confirmPopup.ProvidePetInRangeOfLevels(minLevel,
                                               maxLevel,
                                               friendsFight,
                                               callback);

        return confirmPopup;
    }

    public override void OnReceived ()
    {
        // Outside a battle the request is declined automatically when the player is already
        // looking for a friend fight, is searching the arena, or has not unlocked the arena;
        // otherwise a challenge popup already on top is cancelled and replaced by one for this
        // request.
        if (BattleController.Instance.fight == null)
        {
            if (Account.Instance.SearchFriendFight)
            {
                OnCancel();
                return;
            }
            if (ArenaMatchController.Searching)
            {
                OnCancel();
                return;
            }
            if (!Account.Instance.ClientData.ArenaUnlocked)
            {
                OnCancel();
                return;
            }
            var panel = ScreenController.Instance.GetTop() as FriendChallangePopup;
            if (panel != null)
            {
                panel.OnCancel();
            }

            ScreenController.Instance.Show<FriendChallangePopup>(false).Init(this);
        }
        else
        {
            MainController.Instance.StartCoroutine(SentChatMessage());
        }
    }

    System.Collections.IEnumerator SentChatMessage()
    {
        // During a battle the reply is InFightNow, sent half a second later from a coroutine run
        // on MainController; the challenger's FightRequestStatusMessage then closes its search
        // popup.
        yield return new WaitForSeconds(0.5f);
        FriendsManagement.SentChatMessage(new FightRequestStatusMessage(this.senderId,
                                                                        FightRequestStatusMessage.FightStatusType.InFightNow),
                                          null,
                                          (RawResponce raw) =>
        {
            Debug.Log("player is in fight");
        }
        );
    }

    #endregion
}
