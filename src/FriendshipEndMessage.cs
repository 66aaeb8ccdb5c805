/*
 * Reacts to a friend ending the friendship: Parse keeps only the sender's id, and OnReceived drops
 * that account from the Compet friend list and rebuilds FriendsPanel only when it is the top
 * screen.
 */
using System;
using LitJson;

public class FriendshipEndMessage : BaseMessage
{
    public FriendshipEndMessage ()
    {
        Type = MessageType.FriendshipEnd;
    }

    public override BaseMessage Parse (JsonData jtoken)
    {
        try
        {
            senderId = jtoken ["from"] ["id"] != null ? (string)jtoken ["from"] ["id"] : string.Empty;

            return this;
        } catch (Exception ex)
        {
            Logger.Log (LogMode.Error, LoggerLogType.Parsing, ex);
        }

        return null;
    }

    public override void OnReceived()
    {
        FriendsProvider.Instance.RemoveById(FriendType.Compet, senderId);
        if (ScreenController.Instance.GetTop() as FriendsPanel != null)
        {
            ScreenController.Instance.GetPanel<FriendsPanel>().Init();
        }
    }
}
