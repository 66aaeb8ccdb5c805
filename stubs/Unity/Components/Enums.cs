// Stands in for UnityEngine's small enums: TextAnchor, RenderMode.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
}
