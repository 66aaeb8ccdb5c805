/*
 * Keeps per-account chat histories in one static dictionary that is filled lazily. It stores only
 * text messages and, after each store, passes the whole dictionary and the new message to
 * onFriendMessageAdded.
 */
using LitJson;
using System;
using System.Collections.Generic;

public static class ChatHistory
{
	public static Action<Dictionary<string, ChatHistoryItem>, BaseMessage> onFriendMessageAdded;
	static Dictionary<string, ChatHistoryItem> chatHistory =  new Dictionary<string, ChatHistoryItem>();

	public static ChatHistoryItem GetHistoryByAccountId (string accountId)
	{
		if(!chatHistory.ContainsKey(accountId))
		{
            chatHistory.Add (accountId, new ChatHistoryItem ());			
		}

		return chatHistory [accountId];
	}

	public static void Add(string accountid, BaseMessage message)
	{
		if(message.Type == BaseMessage.MessageType.TextMessage)
		{
			GetHistoryByAccountId(accountid).AddMessage(message);

            if (onFriendMessageAdded != null)
            {
				onFriendMessageAdded(chatHistory, message);
            }
		}	
	}
}
