// Stands in for UnityEngine.Input (mouse, keys, touches, axes), fed by the device stand-in through the internal setters.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Vector3 s_mousePosition;
		static bool s_mouse, s_mouseWentDown, s_mouseWentUp, s_mouseDownNow, s_mouseUpNow;
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysWentDown = new HashSet<KeyCode>(), s_keysWentUp = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysDownNow = new HashSet<KeyCode>(), s_keysUpNow = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Touch[] s_touches = new Touch[0];
		static int s_latchedFrame = -1;

		// Edges set between frames show in the next frame only, as Unity's per-frame Down/Up.
		static void Latch()
		{
			if (s_latchedFrame == Time.frameCount) return;
			s_latchedFrame = Time.frameCount;
			s_mouseDownNow = s_mouseWentDown; s_mouseUpNow = s_mouseWentUp;
			s_mouseWentDown = s_mouseWentUp = false;
			s_keysDownNow.Clear(); s_keysDownNow.UnionWith(s_keysWentDown); s_keysWentDown.Clear();
			s_keysUpNow.Clear(); s_keysUpNow.UnionWith(s_keysWentUp); s_keysWentUp.Clear();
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
			if (!down && s_keys.Remove(key)) s_keysWentUp.Add(key);
		}

		internal static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }

		internal static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }

		internal static void Reset()
		{
			s_mouse = s_mouseWentDown = s_mouseWentUp = s_mouseDownNow = s_mouseUpNow = false;
			s_keys.Clear(); s_keysWentDown.Clear(); s_keysWentUp.Clear(); s_keysDownNow.Clear(); s_keysUpNow.Clear();
			s_axes.Clear(); s_touches = new Touch[0]; s_mousePosition = Vector3.zero; s_latchedFrame = -1;
		}

		public static Vector3 mousePosition { get { return s_mousePosition; } }

		public static bool GetMouseButton(int button) { Latch(); return button == 0 && (s_mouse || s_mouseDownNow); }

		public static bool GetMouseButtonDown(int button) { Latch(); return button == 0 && s_mouseDownNow; }

		public static bool GetMouseButtonUp(int button) { Latch(); return button == 0 && s_mouseUpNow; }

		public static bool GetKey(KeyCode key) { Latch(); return s_keys.Contains(key) || s_keysDownNow.Contains(key); }

		public static bool GetKeyDown(KeyCode key) { Latch(); return s_keysDownNow.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { Latch(); return s_keysUpNow.Contains(key); }

		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		public static float GetAxisRaw(string axisName)
		{
			float v;
			return s_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool multiTouchEnabled { get; set; } = true;

		public static int touchCount { get { return s_touches.Length; } }

		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

		public static Touch GetTouch(int index) { return s_touches[index]; }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
