// Host API of the headless engine stand-in (not a Unity type): the start drives the frames through it.
// Order: EngineLoop.Init(dataPath, persistentDataPath, streamingAssetsPath) -> RunInitializeOnLoadMethods(assemblies)
// -> RegisterScene(name, builder) for each scene -> SceneManager.LoadScene(first) -> Frame() repeatedly until quitRequested.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<Component> s_Behaviours = new List<Component>();
		static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
		static readonly List<MethodInfo> s_AfterSceneLoad = new List<MethodInfo>();

		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested { get; internal set; }
		/// <summary>Frames run so far.</summary>
		public static int frameCount => Time.s_FrameCount;

		/// <summary>Sets the folders that Application reports (persistentDataPath also holds PlayerPrefs).</summary>
		public static void Init(string dataPath, string persistentDataPath, string streamingAssetsPath)
		{
			Application.s_DataPath = dataPath;
			Application.s_PersistentDataPath = persistentDataPath;
			Application.s_StreamingAssetsPath = streamingAssetsPath;
			System.IO.Directory.CreateDirectory(persistentDataPath);
		}

		/// <summary>Calls every static [RuntimeInitializeOnLoadMethod] once: the BeforeSceneLoad ones (and earlier) now,
		/// the AfterSceneLoad ones (the default) after the first scene has loaded.</summary>
		public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
		{
			var methods = new List<(MethodInfo m, RuntimeInitializeLoadType t)>();
			foreach (Assembly a in assemblies)
				foreach (Type type in a.GetTypes())
					foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (attr != null && !m.ContainsGenericParameters && m.GetParameters().Length == 0) methods.Add((m, attr.loadType));
					}
			foreach (var (m, t) in methods.OrderBy(x => LoadOrder(x.t)))
			{
				if (t == RuntimeInitializeLoadType.AfterSceneLoad) s_AfterSceneLoad.Add(m);
				else Call(m);
			}
			if (SceneManager.s_FirstSceneLoaded) RunAfterSceneLoad();
		}
		static int LoadOrder(RuntimeInitializeLoadType t) => t switch
		{
			RuntimeInitializeLoadType.SubsystemRegistration => 0,
			RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
			RuntimeInitializeLoadType.BeforeSplashScreen => 2,
			RuntimeInitializeLoadType.BeforeSceneLoad => 3,
			_ => 4,
		};
		static void Call(MethodInfo m)
		{
			try { m.Invoke(null, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
		}
		internal static void RunAfterSceneLoad()
		{
			foreach (MethodInfo m in s_AfterSceneLoad) Call(m);
			s_AfterSceneLoad.Clear();
		}

		/// <summary>Registers the builder of a scene: it creates the scene's root objects when the scene is loaded.</summary>
		public static void RegisterScene(string name, Action build) => SceneManager.s_Builders[name] = build;

		/// <summary>Sets a key as held (true) or released (false) for Input; Down/Up hold for the next frame.</summary>
		public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);

		/// <summary>One frame: pending scene loads, Start, Update, coroutines, LateUpdate, destroys, then time advances.</summary>
		public static void Frame()
		{
			SceneManager.ProcessPending();
			foreach (Component c in s_Behaviours.ToArray())
				if (!c.m_Started && IsLive(c)) { c.m_Started = true; StartMessage(c); }
			foreach (Component c in s_Behaviours.ToArray())
				if (c.m_Started && IsLive(c)) Messages.Send(c, Messages.Kind.Update);
			Coroutines.Run();
			foreach (Component c in s_Behaviours.ToArray())
				if (c.m_Started && IsLive(c)) Messages.Send(c, Messages.Kind.LateUpdate);
			ProcessDestroys(false);
			ScreenCapture.EndFrame();
			Input.EndFrame();
			Time.EndFrame();
		}

		/// <summary>Sends OnApplicationQuit to every live behaviour and saves PlayerPrefs (call once when the run ends).</summary>
		public static void Quit()
		{
			foreach (Component c in s_Behaviours.ToArray()) if (!c.m_Destroyed) Messages.Send(c, Messages.Kind.OnApplicationQuit);
			PlayerPrefs.Save();
		}

		/// <summary>Sends OnApplicationFocus(focus) to every active behaviour.</summary>
		public static void Focus(bool focus)
		{
			foreach (Component c in s_Behaviours.ToArray()) if (IsLive(c)) Messages.Send(c, Messages.Kind.OnApplicationFocus, focus);
		}

		static bool IsLive(Component c) => !c.m_Destroyed && c is Behaviour b && b.isActiveAndEnabled;

		static void StartMessage(Component c)
		{
			object r = Messages.Send(c, Messages.Kind.Start);
			if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && !mb.m_Destroyed) mb.StartCoroutine(e);
		}

		internal static void Register(GameObject go) => s_GameObjects.Add(go);
		internal static void Register(Component c) { if (c is MonoBehaviour) s_Behaviours.Add(c); }

		internal static IEnumerable<GameObject> AllGameObjects()
		{
			foreach (GameObject go in s_GameObjects.ToArray()) if (!go.m_Destroyed) yield return go;
		}
		internal static List<GameObject> RootObjects(int scene)
		{
			var l = new List<GameObject>();
			foreach (GameObject go in s_GameObjects) if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && go.m_Scene == scene) l.Add(go);
			return l;
		}
		internal static int RootIndex(Transform t) => RootObjects(t.m_GameObject.m_Scene).IndexOf(t.m_GameObject);

		internal static void QueueDestroy(Object obj, float t)
		{
			if (obj.m_DestroyQueued) return;
			if (t <= 0f) obj.m_DestroyQueued = true;
			s_Destroys.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			switch (obj)
			{
				case GameObject go: Lifecycle.DestroyGameObject(go); break;
				case Component c: Lifecycle.DestroyComponent(c); break;
				default:
					if (!obj.m_Destroyed) { Messages.Send(obj, Messages.Kind.OnDisable); Messages.Send(obj, Messages.Kind.OnDestroy); }
					obj.m_Destroyed = true;
					break;
			}
			Sweep();
		}

		static void ProcessDestroys(bool all)
		{
			int guard = 0;
			while (s_Destroys.Count > 0 && guard++ < 64)
			{
				var due = s_Destroys.Where(d => all || d.time <= Time.time).ToList();
				if (due.Count == 0) break;
				foreach (var d in due) s_Destroys.Remove(d);
				foreach (var d in due) if (!d.obj.m_Destroyed) DestroyNow(d.obj);
			}
		}

		static void Sweep()
		{
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(c => c.m_Destroyed);
		}
	}
}
