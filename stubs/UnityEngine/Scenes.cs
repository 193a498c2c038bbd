// Stand-in for UnityEngine.SceneManagement (engine not rebuilt): a scene is loaded by the builder that the start registers
// (EngineLoop.RegisterScene); the builder creates the scene's root objects. Loads and unloads happen at the start of the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene : IEquatable<Scene>
	{
		internal readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		public int handle => m_Handle;
		public string name => SceneManager.s_Names.TryGetValue(m_Handle, out string n) ? n : "";
		public bool IsValid() => SceneManager.s_Names.ContainsKey(m_Handle);
		public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
		public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
		public bool Equals(Scene o) => m_Handle == o.m_Handle;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		internal const int DontDestroyOnLoadHandle = -1;
		internal static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		internal static readonly Dictionary<int, string> s_Names = new Dictionary<int, string> { [0] = "", [DontDestroyOnLoadHandle] = "DontDestroyOnLoad" };
		internal static readonly HashSet<int> s_Loaded = new HashSet<int> { 0, DontDestroyOnLoadHandle };
		static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> s_Pending = new List<(string, LoadSceneMode, bool, AsyncOperation)>();
		static int s_NextHandle = 1;
		static int s_Active;
		static int s_Building = int.MinValue;
		internal static bool s_FirstSceneLoaded;

		internal static bool Building => s_Building != int.MinValue;
		internal static int CreationSceneHandle => Building ? s_Building : s_Active;
		internal static Scene SceneFromHandle(int handle) => new Scene(handle);

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, false);
		public static AsyncOperation LoadSceneAsync(string sceneName) => Queue(sceneName, LoadSceneMode.Single, false);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode, false);
		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			if (Find(sceneName) == null) { Debug.LogError($"Scene '{sceneName}' is not loaded and cannot be unloaded."); return null; }
			return Queue(sceneName, LoadSceneMode.Additive, true);
		}

		static int? Find(string name)
		{
			foreach (int h in s_Loaded) if (h > 0 && s_Names[h] == name) return h;
			foreach (var p in s_Pending) if (!p.unload && p.name == name) return 0;
			return null;
		}

		static AsyncOperation Queue(string name, LoadSceneMode mode, bool unload)
		{
			if (!unload && !s_Builders.ContainsKey(name))
			{
				Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation();
			s_Pending.Add((name, mode, unload, op));
			return op;
		}

		internal static void ProcessPending()
		{
			var pending = s_Pending.ToArray();
			s_Pending.Clear();
			// Every queued load and unload finishes in this one pass, so an operation from
			// LoadSceneAsync is complete by the next frame, where in Unity it may take several
			// frames.
			foreach (var p in pending)
			{
				if (p.unload) Unload(p.name);
				else LoadNow(p.name, p.mode, null);
				p.op.Complete();
			}
		}

		static void Unload(string name)
		{
			foreach (int h in new List<int>(s_Loaded))
			{
				if (h <= 0 || s_Names[h] != name) continue;
				foreach (GameObject go in EngineLoop.RootObjects(h)) EngineLoop.DestroyNow(go);
				s_Loaded.Remove(h);
				if (s_Active == h) s_Active = 0;
				return;
			}
		}

		internal static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (!s_Builders.TryGetValue(name, out Action build)) { Debug.LogError($"Scene '{name}' has no builder."); return; }
			if (mode == LoadSceneMode.Single)
				foreach (int h in new List<int>(s_Loaded))
				{
					if (h == DontDestroyOnLoadHandle) continue;
					foreach (GameObject go in EngineLoop.RootObjects(h)) EngineLoop.DestroyNow(go);
					if (h != 0) s_Loaded.Remove(h);
				}
			int handle = s_NextHandle++;
			s_Names[handle] = name;
			s_Loaded.Add(handle);
			if (mode == LoadSceneMode.Single || s_Active == 0) s_Active = handle;
			s_Building = handle;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_Building = int.MinValue; }
			// As in the engine, the scene's objects wake once they all exist.
			foreach (GameObject go in EngineLoop.AllGameObjects())
				if (go.activeInHierarchy) foreach (Component c in go.m_Components.ToArray()) if (!c.m_Destroyed && go.activeInHierarchy) Lifecycle.Activate(c);
			op?.Complete();
			if (!s_FirstSceneLoaded) { s_FirstSceneLoaded = true; EngineLoop.RunAfterSceneLoad(); }
			sceneLoaded?.Invoke(new Scene(handle), mode);
		}
	}
}
