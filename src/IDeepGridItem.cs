/// <summary>
/// An item of a DeepGrid, told when the grid selects it.
/// </summary>
public interface IDeepGridItem
{
	void OnSelected();
}
