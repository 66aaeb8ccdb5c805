/// <summary>
/// A world object that reacts to a tap (buildings, spots, walking pets, gold coins).
/// </summary>
public interface ITouchable
{
	void OnPress(bool isDown);

	TouchType TouchType { get; }
}
