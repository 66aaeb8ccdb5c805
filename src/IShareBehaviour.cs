/// <summary>
/// The platform's way of sharing a text.
/// </summary>
public interface IShareBehaviour
{
	void ShareText(string text, string accountName);
}
