// Stands in for UnityEngine.GUI, GUIStyle and GUIStyleState (immediate-mode GUI): nothing is drawn, no button is ever clicked.
namespace UnityEngine
{
	public class GUI
	{
		public static bool Button(Rect position, string text) { return false; }

		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public sealed class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();

		public int fontSize { get; set; }
	}

	public sealed class GUIStyleState
	{
		public Color textColor { get; set; }
	}
}
