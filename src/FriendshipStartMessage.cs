using System;
using LitJson;

public class FriendshipStartMessage : BaseMessage
{
    #region implemented abstract members of BaseMessage

    public FriendshipStartMessage ()
    {
        Type = MessageType.FriendshipStart;
    }

    public override BaseMessage Parse (JsonData jtoken)
    {
        // No fields are read from the payload.
        return this;
    }

    /// <summary>
    /// Loads the friend list again, the new friend in it, and rebuilds the friends panel only when
    /// it is the top screen.
    /// </summary>
    public override void OnReceived()
    {
        FriendsProvider.Instance.ProvideCompetFriends(friends =>
        {
            if (ScreenController.Instance.GetTop() as FriendsPanel != null)
            {
                ScreenController.Instance.GetPanel<FriendsPanel>().Init();
            }
        }, null);
    }

    #endregion
}
