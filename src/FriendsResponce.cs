/*
 * Reads either the friend list or the pending friend requests out of a reply's message text, each
 * through its own ServerResponceDeserializing parser.
 */
using UnityEngine;
using System.Collections.Generic;

public class FriendsResponce
{
    public static List<Friend> GetData(RawResponce responce)
    {
        return ServerResponceDeserializing.GetFriendList(responce.Message);
    }

    public static List<FriendRequest> GetFriendRequests(RawResponce responce)
    {
        return ServerResponceDeserializing.GetFriendRequests(responce.Message);
    }
}
