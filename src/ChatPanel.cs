using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The chat with one friend: the messages so far, new ones as they arrive, and a line to send one.
/// </summary>
public class ChatPanel : BasePanel
{
	[SerializeField]
	private TMPro.TextMeshProUGUI friendName;

	[SerializeField]
	private TMPro.TextMeshProUGUI messages;

	[SerializeField]
	private InputField message;

	private ChatHistoryItem history;

	private FriendItem friend;

	protected override void Awake()
	{
		base.Awake();
		_isPopup = true;
	}

	public void Init(ChatHistoryItem history, FriendItem friend)
	{
		this.history = history;
		this.friend = friend;
		friendName.text = friend.CurrentFriend.CompetName;
		messages.text = string.Empty;
		foreach (BaseMessage item in history.GetMessages)
			AddLine(item);
		history.onNotificationAdded += OnMessageAdded;
	}

	public void Send()
	{
		string text = message.text;
		if (string.IsNullOrEmpty(text.Trim()))
			return;
		// An outgoing message carries the friend's id where an incoming one carries the sender's.
		ChatMessage chatMessage = new ChatMessage(friend.CurrentFriend.AccountId, Account.Instance.Name, text, false);
		FriendsManagement.SentChatMessage(chatMessage, () =>
		{
			message.text = string.Empty;
			history.AddMessage(chatMessage);
		}, MainController.Instance.RequestErrorHappened);
	}

	public override void Close()
	{
		if (history != null)
			history.onNotificationAdded -= OnMessageAdded;
		base.Close();
	}

	private void OnMessageAdded(BaseMessage item)
	{
		AddLine(item);
		friend.ResetNotification();
	}

	private void AddLine(BaseMessage item)
	{
		messages.text += item.senderName + ": " + item.GetMessage() + "\n";
	}
}
