/*
 * Listens for new friend chat messages while enabled. On each one it recounts unread messages
 * across every chat to update the HUD badge, and outside a fight it shows a notification panel for
 * the latest message.
 */
using UnityEngine;
using System.Collections;

public class NotificationController: MonoBehaviour
{
    private void OnEnable()
    {
        ChatHistory.onFriendMessageAdded += CheckNewMessage;
    }

    private void OnDisable()
    {
        ChatHistory.onFriendMessageAdded -= CheckNewMessage;
    }

	private void CheckNewMessage(System.Collections.Generic.Dictionary<string, ChatHistoryItem> chatHistory, BaseMessage lastMessage)
    {
        StartCoroutine(ProccesMessage(chatHistory, lastMessage));
	}

	private IEnumerator ProccesMessage(System.Collections.Generic.Dictionary<string, ChatHistoryItem> history, BaseMessage lastMessage, float delay = 0)
	{
        // Messages sent by the local account change neither the badge nor the panel.
        if(lastMessage.senderId == Account.Instance.ID)
            yield break;
		yield return new WaitForSeconds(delay);
		int count = 0;
		foreach (var pair in history)
		{
			int i = 0;
			while (i < pair.Value.GetMessages.Count)
			{
				if (pair.Value.GetMessages[i].IsNew)
					count++;
				i++;
			}
		}
		var panel = ScreenController.Instance.GetExistPanel<HUDPanel>();
        if(panel != null)
            panel.GlobalNotification.Amount = count == 0 ? string.Empty : count.ToString();
        if (BattleController.Instance.fight == null)
			ScreenController.Instance.Show<NotificationPanel>(false).Init(lastMessage);
	}
}
