using UnityEngine;

/// <summary>
/// Renders the shadows of the static city into a shadow map. The map is redrawn only when the city
/// changes; the argument is how many frames to wait first (a building animation moves the
/// building during the frame it is called in).
/// </summary>
public class ShadowMapCamera : MonoBehaviour
{
	public static ShadowMapCamera Instance;

	private Camera shadowCamera;

	private int framesToRender = -1;

	private void Awake()
	{
		Instance = this;
		shadowCamera = GetComponent<Camera>();
	}

	public void UpdateStaticCameras(int x = 0)
	{
		framesToRender = x;
	}

	private void LateUpdate()
	{
		if (framesToRender < 0)
			return;
		if (framesToRender-- == 0 && shadowCamera != null)
			shadowCamera.Render();
	}
}
