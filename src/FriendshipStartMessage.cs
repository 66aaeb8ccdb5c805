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

    #endregion
}
