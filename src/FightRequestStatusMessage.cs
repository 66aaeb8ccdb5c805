/*
 * Carries the state of a friend fight challenge between the two players as one enum value. ToJson
 * writes the value's name as the whole body and Parse reads it back ignoring case; OnReceived
 * updates screens for the statuses it knows and falls back to a generic popup for the rest.
 */
using System;
using LitJson;
using UnityEngine;

public class FightRequestStatusMessage : BaseMessage
{

    public enum FightStatusType
    {
        None,
        AcceptedFight,
        CanceledFightBySender,
        CanceledFightByReceiver,
        SelectingPet,
        SelectingBattlepack,
        StartBattle,
        HasNoRequiredPet,
        InFightNow
    };

    /// <summary>
    /// The enum name, not its number, is what travels in body, so renaming a member changes the
    /// text Parse must match.
    /// </summary>
    public FightStatusType fightStatus;

    #region implemented abstract members of BaseMessage

    /// <summary>
    /// Leaves fightStatus at None, the enum's first member, until Parse fills it.
    /// </summary>
    public FightRequestStatusMessage ()
    {
    }

    public FightRequestStatusMessage(string senderId, FightStatusType status)
    {
        this.senderId = senderId;
        this.fightStatus = status;
        Type = MessageType.FightRequestStatusMessage;
    }

    public override BaseMessage Parse (JsonData jtoken)
    {
        try
        {
            senderId = jtoken ["from"] ["id"] != null ? (string)jtoken ["from"] ["id"] : string.Empty;
            senderName = jtoken ["from"] ["name"] != null ? (string)jtoken ["from"] ["name"] : string.Empty;

            string body = jtoken ["body"] != null ? (string)jtoken ["body"] : string.Empty;
            // Enum.Parse throws on an empty or unknown name, so a missing body ends in the catch
            // below with a null result; body "startbattle" still parses to StartBattle because
            // case is ignored.
            fightStatus = (FightStatusType)Enum.Parse(typeof(FightStatusType), body, true);

            return this;
        } catch (Exception ex)
        {
            Logger.Log (LogMode.Error, LoggerLogType.Parsing, ex);
        }

        return null;
    }

    public override String ToJson()
    {
        body = fightStatus.ToString();
        return base.ToJson();
    }

    public override void OnReceived ()
    {
        switch (fightStatus)
        {
            case FightStatusType.CanceledFightBySender:
                // A sender's cancel is ignored while a battle is running; otherwise every screen
                // is closed before the notice is shown.
                if (BattleController.Instance.fight == null)
                {
                    ScreenController.Instance.CloseAll();
                    MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_CANCEL_HEADER),
                                                             LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_CANCEL_DESCRIPTION));
                }
                break;
            case FightStatusType.CanceledFightByReceiver:
                // Clears the flag that FightRequestMessage.OnReceived checks, so this player no
                // longer declines incoming challenges automatically.
                Account.Instance.SearchFriendFight = false;
                ScreenController.Instance.CloseTop();
                MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_CANCEL_HEADER),
                                                         LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_FRIEND_CANCEL_DESCRIPTION));
                break;
            case FightStatusType.StartBattle:
                if (ScreenController.Instance.HasPanel<SearchOpponentPopup>())
                {
                    ScreenController.Instance.GetPanel<SearchOpponentPopup>()
                        .StartFriendFight();
                }
                break;
            case FightStatusType.InFightNow:
                if (ScreenController.Instance.HasPanel<SearchOpponentPopup>())
                {
                    // Acts only while the search popup is present; the top screen is closed and
                    // the busy notice shown.
                    ScreenController.Instance.CloseTop();
                    MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_IN_FIGHT_TITLE),
                                                             LocalizationProvider.GetString(StringKey.FRIEND_CHALLANGE_IN_FIGHT_DESCRIPTION));
                }
                break;
            default:
                // Statuses without their own case, such as AcceptedFight or HasNoRequiredPet, show
                // the raw enum name as both title and text.
                MainController.Instance.ShowConfirmPopup(fightStatus.ToString(), fightStatus.ToString());
                break;
        }
    }

    #endregion
}
