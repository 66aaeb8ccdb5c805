// Stands in for UnityEngine.Camera, Ray, Canvas, CanvasGroup and RectTransformUtility: perspective/orthographic projection from the camera's transform over the whole screen; nothing is rendered.
namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_origin, m_direction;

		public Ray(Vector3 origin, Vector3 direction) { m_origin = origin; m_direction = direction.normalized; }

		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public RenderTexture targetTexture { get; set; }

		/// <summary>
		/// The whole screen even when targetTexture is set; Unity gives the target texture's pixel
		/// size then, or the camera's viewport rect when that is smaller than the screen.
		/// </summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public static Camera[] allCameras
		{
			get
			{
				return System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);
			}
		}

		// The enabled camera tagged "MainCamera", else the first enabled one.
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				foreach (Camera c in all) if (c.CompareTag("MainCamera")) return c;
				// Falling back to the first enabled camera goes beyond Unity, whose Camera.main
				// gives null when no enabled camera carries the MainCamera tag.
				return all.Length > 0 ? all[0] : null;
			}
		}

		// Half the view's height and width at distance 1 (perspective) or in all (orthographic).
		Vector2 HalfExtent(float depth)
		{
			float h = orthographic ? orthographicSize : depth * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(local.z);
			return new Vector3(0.5f + local.x / (2f * half.x), 0.5f + local.y / (2f * half.y), local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		public void Render() { }

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) return new Ray(near, transform.forward);
			return new Ray(near, near - transform.position);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public int sortingOrder { get; set; }

		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public sealed class RectTransformUtility
	{
		// With no camera (a screen-space overlay canvas) world positions are screen pixels.
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
		}

	}
}
