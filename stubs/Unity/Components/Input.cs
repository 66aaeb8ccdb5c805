// Stands in for UnityEngine.Input (mouse, keys, scroll axis), fed by the device stand-in through the internal setters; the mouse stands in for the finger, so there are no touches.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Vector3 s_mousePosition;
		static bool s_mouse, s_mouseWentDown, s_mouseWentUp, s_mouseDownNow, s_mouseUpNow;
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysWentDown = new HashSet<KeyCode>(), s_keysDownNow = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static int s_latchedFrame = -1;

		static Input() { StandIn.Host.Resetting += Reset; }

		// Edges set between frames show in the next frame only, as Unity's per-frame Down/Up.
		static void Latch()
		{
			if (s_latchedFrame == Time.frameCount) return;
			s_latchedFrame = Time.frameCount;
			s_mouseDownNow = s_mouseWentDown; s_mouseUpNow = s_mouseWentUp;
			s_mouseWentDown = s_mouseWentUp = false;
			s_keysDownNow.Clear(); s_keysDownNow.UnionWith(s_keysWentDown); s_keysWentDown.Clear();
		}

		internal static void SetMouse(Vector2 position, bool down)
		{
			Latch();
			s_mousePosition = new Vector3(position.x, position.y, 0f);
			if (down != s_mouse) { if (down) s_mouseWentDown = true; else s_mouseWentUp = true; }
			s_mouse = down;
		}

		internal static void SetKey(KeyCode key, bool down)
		{
			Latch();
			if (down && s_keys.Add(key)) s_keysWentDown.Add(key);
			if (!down) s_keys.Remove(key);
		}

		internal static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }

		static void Reset()
		{
			s_mouse = s_mouseWentDown = s_mouseWentUp = s_mouseDownNow = s_mouseUpNow = false;
			s_keys.Clear(); s_keysWentDown.Clear(); s_keysDownNow.Clear();
			s_axes.Clear(); s_mousePosition = Vector3.zero; s_latchedFrame = -1;
		}

		public static Vector3 mousePosition { get { return s_mousePosition; } }

		/// <summary>
		/// Only button 0 is ever down here; Unity also reports the right (1) and middle (2) mouse
		/// buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { Latch(); return button == 0 && (s_mouse || s_mouseDownNow); }

		public static bool GetMouseButtonDown(int button) { Latch(); return button == 0 && s_mouseDownNow; }

		public static bool GetMouseButtonUp(int button) { Latch(); return button == 0 && s_mouseUpNow; }

		public static bool GetKeyDown(KeyCode key) { Latch(); return s_keysDownNow.Contains(key); }

		public static float GetAxisRaw(string axisName)
		{
			float v;
			// An axis never set gives 0 here; Unity throws an ArgumentException for a name its
			// Input Manager does not define.
			return s_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static int touchCount { get { return 0; } }
	}

	public enum KeyCode { None = 0, Escape = 27, Space = 32 }
}
