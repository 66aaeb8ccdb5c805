/*
 * Tells a player that the opponent is ready in battle setup: the sender builds it with an empty
 * body, Parse keeps only the sender's id and name, and OnReceived records the readiness.
 */
using System;
using LitJson;

public class ReadyForSubscribeMatchMessage : BaseMessage
{
    #region implemented abstract members of BaseMessage

    public ReadyForSubscribeMatchMessage ()
    {
    }

    public ReadyForSubscribeMatchMessage(string accountId, string name)
    {
        senderId = accountId;
        senderName = name;
        Type = MessageType.ReadyForSubscribeMatch;
        body = String.Empty;
    }

    public override BaseMessage Parse (JsonData jtoken)
    {
        try
        {
            senderId = jtoken ["from"] ["id"] != null ? (string)jtoken ["from"] ["id"] : string.Empty;
            senderName = jtoken ["from"] ["name"] != null ? (string)jtoken ["from"] ["name"] : string.Empty;

            return this;
        } catch (Exception ex)
        {
            Logger.Log (LogMode.Error, LoggerLogType.Parsing, ex);
        }

        return null;
    }

    public override void OnReceived ()
    {
        // The configuration popup is told at once only when it is on top, but
        // Account.Instance.OpponentReady is set in every case, whether or not the popup is
        // showing.
        if (ScreenController.Instance.GetTop() as BattleConfigurationPopup != null)
        {
            ScreenController.Instance
                .GetPanel<BattleConfigurationPopup>()
                .OpponentReady();           
        }
        Account.Instance.OpponentReady = true;    
    }

    #endregion
}
