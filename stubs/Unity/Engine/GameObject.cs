// Stands in for UnityEngine.GameObject: components, active state, tag/layer, Find.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal int m_scene;
		string m_tag = "Untagged";

		[ThreadStatic] internal static GameObject s_constructing;

		public GameObject() : this(null) { }

		public GameObject(string name) : this(name ?? "New Game Object", false, null, Host.ActiveSceneHandle) { }

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		// An object made by the stand-in (a prefab's, a filled field's, a clone's): under parent, or a root of that scene.
		internal GameObject(string name, bool rect, Transform parent, int scene)
		{
			this.name = name;
			m_scene = scene;
			m_transform = (Transform)Host.Construct(rect ? typeof(RectTransform) : typeof(Transform), this);
			m_components.Add(m_transform);
			if (parent != null) m_transform.SetParentRaw(parent);
			Host.Register(this);
		}

		public Transform transform { get { return m_transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is stored; Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted here, while Unity rejects a tag not defined in the project's tag
		/// list.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }

		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.gameObject.m_activeSelf) return false;
				return !m_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool parentActive = m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy;
			m_activeSelf = value;
			if (parentActive) Host.ActiveChanged(this, value);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType) { return Host.AddComponent(this, componentType); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}

		public T[] GetComponents<T>() { return Host.Collect<T>(this, false, false); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = Host.Collect<T>(this, true, includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return Host.Collect<T>(this, true, false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Host.Collect<T>(this, true, includeInactive); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null && !(c is Object o && !o)) return c;
			}
			return default(T);
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Host.AllObjects)
			{
				if (go.m_transform.m_parent != null || go.name != parts[0] || !go.activeInHierarchy) continue;
				Transform t = go.m_transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
				if (t == null) continue;
				if (parts.Length == 1 || t.gameObject.activeInHierarchy) return t.gameObject;
			}
			if (parts.Length == 1)
				foreach (GameObject go in Host.AllObjects)
					if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

	}
}
