/// <summary>
/// An entry of the inbox: a news article or a purchase record.
/// </summary>
public interface IInboxItem
{
	InboxItem.InboxItemType Type { get; }

	string DateCreated { get; }

	string GetCaption();

	string GetDescription();

	string GetDescriptionShort();
}
