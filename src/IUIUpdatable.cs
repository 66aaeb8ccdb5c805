/// <summary>
/// Something whose UI label changes over time (a timer, a counter); ImageItem polls it.
/// </summary>
public interface IUIUpdatable
{
	string GetUpdatableString();
}
