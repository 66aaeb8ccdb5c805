using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fits the cells of the GridLayoutGroup on the same object to the width of its rect, keeping the
/// cells' aspect and the number of columns that fit at the original size.
/// </summary>
public class GridLayoutScreenFitter : MonoBehaviour
{
	public void AdjustToWidth()
	{
		GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
		float width = ((RectTransform)transform).rect.width - grid.padding.left - grid.padding.right;
		int columns = Mathf.Max(1, Mathf.FloorToInt((width + grid.spacing.x) / (grid.cellSize.x + grid.spacing.x)));
		float cellWidth = (width - grid.spacing.x * (columns - 1)) / columns;
		grid.cellSize = new Vector2(cellWidth, grid.cellSize.y * cellWidth / grid.cellSize.x);
	}
}
