// Stand-in machinery (the part of the Unity player that runs scripts): object registry, messages, coroutines, Invoke, Destroy, the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static partial class Host
	{
		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
		}

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Component> s_components = new List<Component>();
		static List<Component> s_pendingStart = new List<Component>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_timedDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
		static int s_suspendAwake;
		static bool s_endOfFrame;

		/// <summary>Set by Application.Quit; ends Run.</summary>
		public static volatile bool QuitRequested;
		/// <summary>The last address that the game opened in the device's browser (Application.OpenURL); null if none.</summary>
		public static string OpenedUrl;

		/// <summary>Application.version.</summary>
		public static string Version = "v1.00";

		/// <summary>The class of each prefab whose name is not its class's name (prefab name to class name), as the start gives them.</summary>
		public static readonly System.Collections.Generic.Dictionary<string, string> PrefabClasses = new System.Collections.Generic.Dictionary<string, string>();

		/// <summary>Called with (level, text) for every Debug log line (levels Log, Warning, Error, Exception), e.g. for tests to watch.</summary>
		public static Action<string, string> Logged;

		/// <summary>Raised by Reset, so the other stand-in parts clear their statics too.</summary>
		public static event Action Resetting;

		/// <summary>The live GameObjects (scene objects, not prefab assets), in creation order.</summary>
		internal static IEnumerable<GameObject> AllObjects { get { return s_objects.Where(go => !go.m_destroyed).ToArray(); } }

		/// <summary>The root GameObjects of all loaded scenes.</summary>
		public static GameObject[] Roots { get { return s_objects.Where(go => !go.m_destroyed && go.m_transform.m_parent == null).ToArray(); } }

		static Host() { ResetState(); }

		// ---- objects ----

		internal static void Register(GameObject go)
		{
			if (!IsAsset(go)) s_objects.Add(go);
		}

		internal static bool IsAsset(GameObject go) { return go.m_transform.root.m_gameObject.m_scene == AssetScene; }

		internal static Component Construct(Type type, GameObject go)
		{
			GameObject prev = GameObject.s_constructing;
			GameObject.s_constructing = go;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_gameObject = go;
				c.m_messages = FrameMessagesOf(type);
				return c;
			}
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { GameObject.s_constructing = prev; }
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform)) return go.m_transform;
			if (type == typeof(RectTransform) || typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas)) ToRect(go);
			if (type == typeof(RectTransform)) return go.m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			Component c = Construct(type, go);
			go.m_components.Add(c);
			s_components.Add(c);
			if (s_suspendAwake == 0 && !IsAsset(go) && go.activeInHierarchy) Activate(c);
			return c;
		}

		// Gives the object a RectTransform in place of its Transform (as Unity does when a UI component is added).
		static RectTransform ToRect(GameObject go)
		{
			Transform old = go.m_transform;
			if (old is RectTransform r) return r;
			RectTransform rt = (RectTransform)Construct(typeof(RectTransform), go);
			rt.m_localPosition = old.m_localPosition;
			rt.m_localRotation = old.m_localRotation;
			rt.m_localScale = old.m_localScale;
			Transform parent = old.m_parent;
			if (parent != null)
			{
				int i = parent.m_children.IndexOf(old);
				parent.m_children[i] = rt;
				rt.m_parent = parent;
			}
			foreach (Transform child in old.m_children) child.m_parent = rt;
			rt.m_children.AddRange(old.m_children);
			go.m_components[0] = rt;
			go.m_transform = rt;
			old.m_destroyed = true;
			return rt;
		}

		internal static T[] Collect<T>(GameObject go, bool children, bool includeInactive)
		{
			List<T> r = new List<T>();
			Collect(go, children, includeInactive, r, true);
			return r.ToArray();
		}

		static void Collect<T>(GameObject go, bool children, bool includeInactive, List<T> r, bool top)
		{
			if (!top && !includeInactive && !go.activeInHierarchy) return;
			if (top && children && !includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components)
				if (c is T t && !c.m_destroyed) r.Add(t);
			if (!children) return;
			foreach (Transform child in go.m_transform.m_children)
				Collect(child.m_gameObject, true, includeInactive, r, false);
		}

		// ---- messages ----

		static MethodInfo FindMethod(Type type, string name, int args)
		{
			(Type, string, int) key = (type, name, args);
			MethodInfo m;
			lock (s_methods)
			{
				if (s_methods.TryGetValue(key, out m)) return m;
				for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters) { m = mi; break; }
				s_methods[key] = m;
			}
			return m;
		}

		/// <summary>Calls the message method of that name (with the given arguments) on the component, as Unity does; exceptions are logged.</summary>
		internal static object Message(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), name, args.Length);
			if (m == null) return null;
			try { return m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		internal static object CallByName(MonoBehaviour c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if (m == null) { Debug.LogError("Trying to call method " + c.GetType().Name + "." + name + " which does not exist"); return null; }
			return m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		/// <summary>Sends a message (e.g. OnApplicationPause, true) to every active component that has it.</summary>
		public static void SendToAll(string name, params object[] args)
		{
			foreach (Component c in s_components.ToArray())
				if (!c.m_destroyed && c.m_gameObject.activeInHierarchy && FindMethod(c.GetType(), name, args.Length) != null) Message(c, name, args);
		}

		static bool Enabled(Component c) { return !(c is Behaviour b) || b.enabled; }

		// Awake (once), then OnEnable when enabled: a component whose object is active in the hierarchy.
		static void Activate(Component c)
		{
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Message(c, "Awake");
			}
			if (!c.m_destroyed && Enabled(c) && !c.m_onEnableCalled && c.m_gameObject.activeInHierarchy)
			{
				c.m_onEnableCalled = true;
				if (!c.m_started) s_pendingStart.Add(c);
				Message(c, "OnEnable");
			}
		}

		static void Deactivate(Component c)
		{
			if (!c.m_onEnableCalled) return;
			c.m_onEnableCalled = false;
			Message(c, "OnDisable");
		}

		static void Subtree(GameObject go, List<GameObject> r)
		{
			r.Add(go);
			foreach (Transform child in go.m_transform.m_children)
				if (child.m_gameObject.m_activeSelf) Subtree(child.m_gameObject, r);
		}

		/// <summary>Awake and OnEnable on the components of an object and its active children, as when it becomes active.</summary>
		internal static void ActivateTree(GameObject root)
		{
			if (IsAsset(root) || !root.activeInHierarchy) return;
			List<GameObject> list = new List<GameObject>();
			Subtree(root, list);
			foreach (GameObject go in list)
				foreach (Component c in go.m_components.ToArray())
					if (!c.m_destroyed && go.activeInHierarchy && (c.m_awoken || s_suspendAwake == 0)) Activate(c);
		}

		internal static void ActiveChanged(GameObject root, bool active)
		{
			if (IsAsset(root)) return;
			if (active) { ActivateTree(root); return; }
			List<GameObject> list = new List<GameObject>();
			Subtree(root, list);
			foreach (GameObject go in list)
				foreach (Component c in go.m_components.ToArray())
				{
					Deactivate(c);
					if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
				}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_destroyed || b.m_gameObject == null || IsAsset(b.m_gameObject) || !b.m_awoken || !b.m_gameObject.activeInHierarchy) return;
			if (b.enabled) Activate(b);
			else Deactivate(b);
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (t > 0f) s_timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			else if (!s_pendingDestroy.Contains(obj)) s_pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				List<GameObject> list = new List<GameObject>();
				AllBelow(go, list);
				if (go.activeInHierarchy)
					foreach (GameObject g in list)
						if (g.activeInHierarchy)
							foreach (Component c in g.m_components.ToArray()) Deactivate(c);
				foreach (GameObject g in list)
					foreach (Component c in g.m_components.ToArray())
						if (c.m_awoken && !c.m_destroyed) Message(c, "OnDestroy");
				if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
				foreach (GameObject g in list)
				{
					foreach (Component c in g.m_components) Forget(c);
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
				if (comp.m_gameObject.activeInHierarchy) Deactivate(comp);
				if (comp.m_awoken) Message(comp, "OnDestroy");
				comp.m_gameObject.m_components.Remove(comp);
				Forget(comp);
				return;
			}
			obj.m_destroyed = true;
		}

		static void AllBelow(GameObject go, List<GameObject> r)
		{
			r.Add(go);
			foreach (Transform child in go.m_transform.m_children) AllBelow(child.m_gameObject, r);
		}

		static void Forget(Component c)
		{
			c.m_destroyed = true;
			s_components.Remove(c);
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb, co => true);
				s_invokes.RemoveAll(i => i.owner == mb);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
			co.m_stack.Push(routine);
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (co.m_owner == (object)owner && which(co)) Finish(co);
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
		}

		// Runs the coroutine up to its next yield and notes what it waits for.
		static void Step(Coroutine co)
		{
			while (!co.m_done)
			{
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.m_done) return;
				if (!moved)
				{
					co.m_stack.Pop();
					if (co.m_stack.Count == 0) { Finish(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
				co.m_wait = y;
				co.m_resumeFrame = Time.frameCount + 1;
				if (y is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_Seconds;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			object w = co.m_wait;
			if (w is WaitForEndOfFrame) return s_endOfFrame;
			if (s_endOfFrame) return false;
			if (w is Coroutine other) return other.m_done;
			if (w is AsyncOperation op) return op.isDone;
			if (Time.frameCount < co.m_resumeFrame) return false;
			if (w is WaitForSeconds) return Time.time >= co.m_resumeTime;
			return true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray())
				if (!co.m_done && Ready(co)) Step(co);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_invokes.RemoveAll(i => i.owner == (object)owner && i.method == method);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(i) || Time.time < i.time) continue;
				s_invokes.Remove(i);
				if (i.owner.m_destroyed) continue;
				try { CallByName(i.owner, i.method); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		// ---- the frame ----

		// The per-frame messages a class has (looked up once per class).
		internal sealed class FrameMessages
		{
			public MethodInfo fixedUpdate, update, lateUpdate;
		}

		static readonly Dictionary<Type, FrameMessages> s_frameMessages = new Dictionary<Type, FrameMessages>();

		static FrameMessages FrameMessagesOf(Type t)
		{
			FrameMessages m;
			if (!s_frameMessages.TryGetValue(t, out m))
				s_frameMessages[t] = m = new FrameMessages { fixedUpdate = FindMethod(t, "FixedUpdate", 0), update = FindMethod(t, "Update", 0), lateUpdate = FindMethod(t, "LateUpdate", 0) };
			return m;
		}

		static void Each(Func<FrameMessages, MethodInfo> which)
		{
			foreach (Component c in s_components.ToArray())
			{
				MethodInfo m = which(c.m_messages);
				if (m == null || c.m_destroyed || !c.m_started || !Enabled(c) || !c.m_gameObject.activeInHierarchy) continue;
				try { m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		static void RunStarts()
		{
			while (s_pendingStart.Count > 0)
			{
				List<Component> list = s_pendingStart;
				s_pendingStart = new List<Component>();
				foreach (Component c in list)
				{
					if (c.m_destroyed || c.m_started || !Enabled(c) || !c.m_gameObject.activeInHierarchy) continue;
					c.m_started = true;
					// The return value is dropped, so an IEnumerator Start only creates its
					// iterator and never runs its body; Unity runs such a Start as a coroutine.
					Message(c, "Start");
				}
			}
		}

		/// <summary>Runs one frame: scene loads, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, Destroy.</summary>
		public static void Frame()
		{
			Time.BeginFrame();
			RunSceneLoads();
			RunStarts();
			// FixedUpdate runs exactly once per frame here, whereas Unity runs it on a fixed
			// timestep, zero or several times per frame.
			Each(m => m.fixedUpdate);
			RunStarts();
			Each(m => m.update);
			RunCoroutines();
			RunInvokes();
			RunStarts();
			Each(m => m.lateUpdate);
			s_endOfFrame = true;
			try { RunCoroutines(); }
			finally { s_endOfFrame = false; }
			foreach (KeyValuePair<Object, float> d in s_timedDestroy.ToArray())
				if (Time.time >= d.Value) { s_timedDestroy.Remove(d); ScheduleDestroy(d.Key, 0f); }
			while (s_pendingDestroy.Count > 0)
			{
				Object[] list = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in list) if (!o.m_destroyed) DestroyNow(o);
			}
		}

		/// <summary>Runs frames, as fast as they go, until cond holds or the time (real seconds) is up; returns cond.</summary>
		public static bool RunUntil(Func<bool> cond, double timeoutSeconds)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!cond())
			{
				if (sw.Elapsed.TotalSeconds >= timeoutSeconds || QuitRequested) return cond();
				Frame();
				Thread.Yield();
			}
			return true;
		}

		/// <summary>Runs frames until Application.Quit; perFrame (e.g. the device's commands) runs before each. Throttled to
		/// Application.targetFrameRate (60 when unset) unless throttle is false.</summary>
		public static void Run(Action perFrame = null, bool throttle = true)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!QuitRequested)
			{
				double start = sw.Elapsed.TotalMilliseconds;
				perFrame?.Invoke();
				if (QuitRequested) break;
				Frame();
				if (!throttle) { Thread.Yield(); continue; }
				// A targetFrameRate of -1 or 0 gives 60 frames per second here, where Unity's
				// default depends on the platform.
				double frame = 1000.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
				double rest = frame - (sw.Elapsed.TotalMilliseconds - start);
				if (rest > 0) Thread.Sleep((int)rest);
			}
		}

		/// <summary>Destroys every object and scene and clears the engine statics (time, prefs, caches), for the next test.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Roots) { try { DestroyNow(go); } catch (Exception e) { Debug.LogException(e); } }
			ResetState();
			Resetting?.Invoke();
		}

		static void ResetState()
		{
			s_objects.Clear();
			s_components.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_pendingDestroy.Clear();
			s_timedDestroy.Clear();
			s_suspendAwake = 0;
			QuitRequested = false;
			Application.targetFrameRate = -1;
			Time.Reset();
			UnityEngine.Random.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			ResetScenes();
		}
	}
}
