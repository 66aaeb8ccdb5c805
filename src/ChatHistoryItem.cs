using System;
using System.Collections.Generic;

/// <summary>
/// The messages of one chat, oldest first; the listeners hear of each one added.
/// </summary>
public class ChatHistoryItem
{
	public event Action<BaseMessage> onNotificationAdded;

	private readonly List<BaseMessage> messages = new List<BaseMessage>();

	public List<BaseMessage> GetMessages
	{
		get { return messages; }
	}

	public void AddMessage(BaseMessage message)
	{
		messages.Add(message);
		if (onNotificationAdded != null)
			onNotificationAdded(message);
	}
}
