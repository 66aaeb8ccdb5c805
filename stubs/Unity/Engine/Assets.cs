// Stands in for UnityEngine.Resources and TextAsset (blank prefabs named after their class, placeholder assets, text files under Resources/), and for the serializer: filling fresh objects' fields, Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.CompilerServices;
using StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string m_text;

		internal TextAsset(string text) { m_text = text; }

		public string text { get { return m_text; } }

		public override string ToString() { return m_text; }
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
		static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };

		internal static void Reset() { s_cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			Type type = systemTypeInstance;
			Object o;
			if (s_cache.TryGetValue((path, type), out o) && o) return o;
			o = LoadNew(path, type);
			s_cache[(path, type)] = o;
			return o;
		}

		static Object LoadNew(string path, Type type)
		{
			string last = path.Substring(path.LastIndexOf('/') + 1);
			if (type == typeof(GameObject)) return Host.BlankPrefab(last);
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Load<GameObject>(path);
				return prefab != null ? prefab.GetComponent(type) : null;
			}
			if (type == typeof(Object)) return Load<GameObject>(path) ?? (Object)Load<TextAsset>(path);
			if (type == typeof(TextAsset))
			{
				string baseName = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				foreach (string ext in s_textExtensions)
					if (File.Exists(baseName + ext)) return new TextAsset(File.ReadAllText(baseName + ext)) { name = last };
				return null;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			Object blank = (Object)Host.NewInstance(type);
			blank.name = last;
			return blank;
		}
	}
}

namespace StandIn
{
	using UnityEngine;
	using Object = UnityEngine.Object;

	public static partial class Host
	{
		static readonly Assembly s_engine = typeof(Object).Assembly;
		static readonly object s_skip = new object();
		static Dictionary<string, Type> s_types;
		static readonly List<Type> s_filling = new List<Type>();
		static int s_typesFrom;

		// The component class of that simple (or full) name, the game's own before the engine's; null if none.
		internal static Type FindComponentType(string name)
		{
			Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
			if (s_types == null || s_typesFrom != asms.Length)
			{
				s_types = new Dictionary<string, Type>();
				s_typesFrom = asms.Length;
				foreach (Assembly a in asms.OrderBy(a => a == s_engine))
				{
					if (a != s_engine && !a.GetReferencedAssemblies().Any(n => n.Name == s_engine.GetName().Name)) continue;
					if (AssemblyLoadContext.GetLoadContext(a) != AssemblyLoadContext.GetLoadContext(s_engine)) continue;
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
					foreach (Type t in types)
					{
						if (t.IsAbstract || t.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(t)) continue;
						if (!s_types.ContainsKey(t.Name)) s_types[t.Name] = t;
						if (t.FullName != t.Name && !s_types.ContainsKey(t.FullName)) s_types[t.FullName] = t;
					}
				}
			}
			Type r;
			return s_types.TryGetValue(name, out r) ? r : null;
		}

		// A prefab asset: a GameObject (not in any scene, so it gets no messages) carrying the component of that class, its fields filled.
		internal static GameObject BlankPrefab(string className)
		{
			Type type = FindComponentType(className);
			if (type == null) return null;
			GameObject go = new GameObject(className, true, null, AssetScene);
			Component c = AddComponent(go, type);
			Fill(c);
			return go;
		}

		static GameObject Child(GameObject host, string name, bool rect)
		{
			return new GameObject(name, rect || host.m_transform is RectTransform, host.m_transform, 0);
		}

		static bool IsGameType(Type t) { return t.Assembly != s_engine; }

		// Fields Unity serializes: public or [SerializeField], instance, not [NonSerialized], not readonly.
		static bool Serialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			Stack<Type> chain = new Stack<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Push(t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(f)) yield return f;
		}

		static IEnumerable<FieldInfo> Fields(Type type, bool gameOnly)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool game = IsGameType(t);
				if (gameOnly && !game) yield break;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (game ? Serialized(f) : !f.IsNotSerialized) yield return f;
			}
		}

		// Classes whose instances Unity serializes by value: the engine's own, and [Serializable] ones outside the .NET libraries.
		static bool SerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && !t.ContainsGenericParameters
				&& (t.Assembly == s_engine || (t.IsSerializable && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System")));
		}

		internal static object NewInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		/// <summary>Fills the component's null serialized fields as Unity's deserializer leaves a blank prefab: a blank object of
		/// the field's type (components, GameObjects, Transforms on child objects named after the field, filled in turn to a
		/// small depth, but a field of a class being filled up the chain left null; placeholder assets), "" for strings, empty arrays and lists, new [Serializable] class instances.</summary>
		public static void Fill(Component c) { Fill(c, 6); }

		static readonly ConditionalWeakTable<Component, object> s_filled = new ConditionalWeakTable<Component, object>();

		// Each component is filled once: a scene's build may fill one itself and then set its fields as the scene file does.
		static void Fill(Component c, int depth)
		{
			if (!IsGameType(c.GetType()) || s_filled.TryGetValue(c, out _)) return;
			s_filled.Add(c, null);
			s_suspendAwake++;
			s_filling.Add(c.GetType());
			try { FillFields(c, c.GetType(), c.m_gameObject, depth, 0); }
			finally { s_suspendAwake--; s_filling.Clear(); }
			if (s_suspendAwake == 0) ActivateTree(c.m_gameObject);
		}

		static void FillFields(object target, Type type, GameObject host, int depth, int nest)
		{
			foreach (FieldInfo f in Fields(type, true).ToArray())
			{
				// A field hidden from the inspector can't be set in a prefab: it keeps its default.
				if (f.GetValue(target) != null || f.IsDefined(typeof(HideInInspector), false)) continue;
				object v = Blank(f.FieldType, f.Name, host, depth, nest);
				if (v != null) f.SetValue(target, v);
			}
		}

		static bool SerializableType(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || SerializableClass(t) || (t.IsValueType && (t.Assembly == s_engine || t.IsSerializable));
		}

		const int BlankElements = 6;

		static object Blank(Type ft, string name, GameObject host, int depth, int nest)
		{
			if (ft == typeof(string)) return "";
			if (ft.IsArray || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)))
			{
				Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
				if ((ft.IsArray && ft.GetArrayRank() != 1) || !SerializableType(et)) return null;
				// A prefab's list of objects holds a few blank ones; a list of values is empty.
				int n = typeof(Object).IsAssignableFrom(et) && !et.IsAbstract && et != typeof(Object) ? BlankElements : 0;
				// Elements that stay null (objects of a class being filled up the chain) are left out, as a list of references would hold none.
				List<object> elements = new List<object>();
				for (int i = 0; i < n; i++)
				{
					object e = Blank(et, name + i, host, depth, nest);
					if (e != null) elements.Add(e);
				}
				IList list = ft.IsArray ? Array.CreateInstance(et, elements.Count) : (IList)Activator.CreateInstance(ft);
				for (int i = 0; i < elements.Count; i++)
				{
					if (ft.IsArray) list[i] = elements[i]; else list.Add(elements[i]);
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(ft))
			{
				if (ft.IsAbstract || ft.ContainsGenericParameters || ft == typeof(Object)) return null;
				if (ft == typeof(GameObject)) return host != null ? Child(host, name, false) : null;
				if (typeof(Component).IsAssignableFrom(ft))
				{
					// A field of a class being filled up the chain (e.g. a pet's enemy pet) refers to another object in Unity: left null.
					if (host == null || s_filling.Any(t => ft.IsAssignableFrom(t))) return null;
					GameObject child = Child(host, name, ft == typeof(RectTransform));
					if (typeof(Transform).IsAssignableFrom(ft)) return child.m_transform;
					Component c = AddComponent(child, ft);
					if (depth > 0 && IsGameType(ft))
					{
						s_filling.Add(ft);
						FillFields(c, ft, child, depth - 1, 0);
						s_filling.RemoveAt(s_filling.Count - 1);
					}
					return c;
				}
				Object asset = (Object)NewInstance(ft);
				asset.name = name;
				return asset;
			}
			if (SerializableClass(ft) && nest < 7)
			{
				object o = NewInstance(ft);
				if (IsGameType(ft)) FillFields(o, ft, host, depth, nest + 1);
				return o;
			}
			return null;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
			if (src == null)
			{
				Object copy = (Object)NewInstance(original.GetType());
				CopyFields(original, copy, original.GetType(), map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root;
			s_suspendAwake++;
			try
			{
				root = CloneTree(src, parent, map, pairs);
				root.name = src.name + "(Clone)";
				foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
				Transform t = root.m_transform;
				if (position.HasValue)
				{
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else if (parent == null || worldStays)
				{
					t.position = src.m_transform.position;
					t.rotation = src.m_transform.rotation;
				}
			}
			finally { s_suspendAwake--; }
			if (s_suspendAwake == 0) ActivateTree(root);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			Transform st = src.m_transform;
			GameObject go = new GameObject(src.name, st is RectTransform, parent, parent != null ? 0 : ActiveSceneHandle);
			go.m_activeSelf = src.m_activeSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			Transform t = go.m_transform;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (st is RectTransform sr)
			{
				RectTransform r = (RectTransform)t;
				r.m_anchorMin = sr.m_anchorMin;
				r.m_anchorMax = sr.m_anchorMax;
				r.m_pivot = sr.m_pivot;
				r.m_sizeDelta = sr.m_sizeDelta;
			}
			map[src] = go;
			map[st] = t;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component nc = Construct(c.GetType(), go);
				go.m_components.Add(nc);
				s_components.Add(nc);
				map[c] = nc;
				pairs.Add(new KeyValuePair<Component, Component>(c, nc));
				if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
			}
			foreach (Transform child in st.m_children) CloneTree(child.m_gameObject, t, map, pairs);
			return go;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int nest)
		{
			foreach (FieldInfo f in Fields(type, false))
			{
				object v = CopyValue(f.GetValue(src), map, nest);
				if (v != s_skip) f.SetValue(dst, v);
			}
		}

		// The value as Unity's serializer copies it: references into the copied hierarchy remapped, other objects shared,
		// [Serializable] classes, arrays and lists copied, delegates and other classes left to the constructor.
		static object CopyValue(object v, Dictionary<object, object> map, int nest)
		{
			if (v == null) return null;
			if (v is Object o) { object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (v is Array a)
			{
				Type et = t.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(et) || a.Rank != 1) return s_skip;
				Array r = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map, nest); r.SetValue(e == s_skip ? null : e, i); }
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return s_skip;
				IList r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) { object c = CopyValue(e, map, nest); r.Add(c == s_skip ? null : c); }
				return r;
			}
			if (!SerializableClass(t) || nest >= 7) return s_skip;
			object n = NewInstance(t);
			CopyFields(v, n, t, map, nest + 1);
			return n;
		}
	}
}
