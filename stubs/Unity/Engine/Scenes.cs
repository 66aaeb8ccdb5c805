// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode); the scenes are the ones the start registers with StandIn.Host.RegisterScene.
using System;
using StandIn;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int m_handle;

		public string name { get { return Host.SceneRecordOf(m_handle)?.name; } }
		public bool isLoaded { get { return Host.SceneRecordOf(m_handle) != null; } }
		public bool IsValid() { return m_handle != 0; }
	}

	public class SceneManager
	{
		public static Scene GetSceneByName(string name) { return new Scene { m_handle = Host.LoadedHandle(name) }; }

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.IsValid()) throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
			if (!scene.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
			Host.s_activeScene = scene.m_handle;
			return true;
		}

		public static void LoadScene(string sceneName) { Host.LoadScene(sceneName, -1, LoadSceneMode.Single, false); }

		public static void LoadScene(int sceneBuildIndex) { Host.LoadScene(null, sceneBuildIndex, LoadSceneMode.Single, false); }

		public static void LoadScene(string sceneName, LoadSceneMode mode) { Host.LoadScene(sceneName, -1, mode, false); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return Host.LoadScene(sceneName, -1, LoadSceneMode.Single, true); }

		public static bool UnloadScene(string sceneName) { return Host.UnloadScene(sceneName); }
	}
}

namespace StandIn
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.SceneManagement;

	public static partial class Host
	{
		internal sealed class SceneRecord
		{
			public int handle;
			public string name;
		}

		sealed class SceneEntry
		{
			public string name;
			public int buildIndex;
			public Action build;
		}

		sealed class PendingLoad
		{
			public SceneEntry entry;
			public LoadSceneMode mode;
			public AsyncOperation op;
		}

		internal const int AssetScene = -2, DontDestroyScene = -1;
		static readonly List<SceneEntry> s_registry = new List<SceneEntry>();
		static readonly List<SceneRecord> s_loaded = new List<SceneRecord>();
		static readonly List<PendingLoad> s_pendingLoads = new List<PendingLoad>();
		static int s_nextScene, s_buildScene;
		internal static int s_activeScene;

		internal static int ActiveSceneHandle { get { return s_buildScene != 0 ? s_buildScene : s_activeScene; } }

		/// <summary>Registers a scene: build creates its GameObjects in code (their serialized fields left null are then filled, and Awake/OnEnable run once all are built).</summary>
		public static void RegisterScene(string name, int buildIndex, Action build)
		{
			s_registry.RemoveAll(e => e.name == name);
			s_registry.Add(new SceneEntry { name = name, buildIndex = buildIndex, build = build });
		}

		internal static SceneRecord SceneRecordOf(int handle) { return s_loaded.FirstOrDefault(r => r.handle == handle); }

		internal static int LoadedHandle(string name) { return s_loaded.FirstOrDefault(r => r.name == name)?.handle ?? 0; }

		static void ResetScenes()
		{
			s_registry.Clear();
			s_loaded.Clear();
			s_pendingLoads.Clear();
			s_buildScene = 0;
			s_nextScene = 1;
			s_loaded.Add(new SceneRecord { handle = s_nextScene, name = "" });
			s_activeScene = s_nextScene;
		}

		// Single loads happen at the start of the next frame (async ones over a few frames, waiting for allowSceneActivation);
		// additive ones at once.
		internal static AsyncOperation LoadScene(string name, int buildIndex, LoadSceneMode mode, bool async)
		{
			SceneEntry entry = s_registry.FirstOrDefault(e => name != null ? e.name == name : e.buildIndex == buildIndex);
			if (entry == null)
			{
				Debug.LogError("Scene '" + (name ?? buildIndex.ToString()) + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			AsyncOperation op = async ? new AsyncOperation() : null;
			// Unity completes even a synchronous additive LoadScene in the next frame, so here the
			// new scene's objects exist one frame earlier than they would there.
			if (mode == LoadSceneMode.Additive && !async) LoadNow(entry, mode);
			else s_pendingLoads.Add(new PendingLoad { entry = entry, mode = mode, op = op });
			return op;
		}

		static void RunSceneLoads()
		{
			if (s_pendingLoads.Count == 0) return;
			PendingLoad p = s_pendingLoads[0];
			if (p.op != null)
			{
				p.op.m_progress = Math.Min(0.9f, p.op.m_progress + 0.45f);
				if (p.op.m_progress < 0.9f || !p.op.allowSceneActivation) return;
			}
			s_pendingLoads.RemoveAt(0);
			LoadNow(p.entry, p.mode);
			if (p.op != null)
			{
				p.op.m_progress = 1f;
				p.op.m_isDone = true;
			}
		}

		static void LoadNow(SceneEntry entry, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in Roots)
					if (go.m_scene != DontDestroyScene) DestroyNow(go);
				s_loaded.Clear();
				Time.LevelLoaded();
			}
			SceneRecord rec = new SceneRecord { handle = ++s_nextScene, name = entry.name };
			s_loaded.Add(rec);
			if (mode == LoadSceneMode.Single) s_activeScene = rec.handle;
			int prev = s_buildScene;
			s_buildScene = rec.handle;
			s_suspendAwake++;
			try
			{
				try { entry.build(); }
				catch (Exception e) { Debug.LogException(e); }
				foreach (GameObject go in s_objects.ToArray())
					if (!go.m_destroyed && go.m_transform.root.m_gameObject.m_scene == rec.handle)
						foreach (Component c in go.m_components.ToArray()) Fill(c);
			}
			finally
			{
				s_suspendAwake--;
				s_buildScene = prev;
			}
			foreach (GameObject go in Roots)
				if (go.m_scene == rec.handle) ActivateTree(go);
		}

		internal static bool UnloadScene(string name)
		{
			SceneRecord rec = s_loaded.FirstOrDefault(r => r.name == name);
			if (rec == null) return false;
			if (s_loaded.Count == 1) { Debug.LogError("Unloading the last loaded scene " + name + " is not supported"); return false; }
			foreach (GameObject go in Roots)
				if (go.m_scene == rec.handle) DestroyNow(go);
			s_loaded.Remove(rec);
			if (s_activeScene == rec.handle) s_activeScene = s_loaded[0].handle;
			return true;
		}
	}
}
