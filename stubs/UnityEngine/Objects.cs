// Stand-in for UnityEngine's object model (engine not rebuilt): Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject. Keeps the real hierarchy, activation, component lookup, messages, Destroy and Instantiate (a copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId = 1;
		[NonSerialized] string m_Name = "";
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal bool m_DestroyQueued;
		[NonSerialized] readonly int m_InstanceId = s_NextId++;

		public string name
		{
			get => this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
			set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value ?? ""; }
		}
		public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
		public override int GetHashCode() => m_InstanceId;

		static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;
		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (IsNull(go)) return;
			if ((object)go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_Scene = SceneManager.DontDestroyOnLoadHandle;
		}

		/// <summary>
		/// Only components are searched, here and in the Type overload below. Asking for GameObject
		/// or a ScriptableObject type therefore gives an empty array, while Unity also returns
		/// loaded objects of those types.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components) if (c is T t && !c.m_Destroyed) list.Add(t);
			}
			return list.ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object { var all = FindObjectsOfType<T>(); return all.Length > 0 ? all[0] : null; }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) list.Add(c);
			}
			return list.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);
		public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, null, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);

		// The memberwise copy used by Instantiate.
		internal Object CloneShallow() => (Object)MemberwiseClone();
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		[NonSerialized] internal int m_Scene;
		[NonSerialized] internal bool m_IsAsset;
		// Built blank for missing scene or prefab data: the components the data would hold are added blank when asked for.
		[NonSerialized] internal bool m_IsBlank;
		/// <summary>
		/// Any int is accepted here, while Unity's layer setter logs an error for values outside 0
		/// to 31.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string is accepted and later compared as it stands. Unity's tag setter instead
		/// throws for a tag that is not defined.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true, null) { }
		public GameObject(string name, params Type[] components) : this(name, true, components) { }
		internal GameObject(string name, bool active, Type[] components, bool asset = false)
		{
			this.name = name;
			m_ActiveSelf = active;
			m_IsAsset = asset;
			m_Scene = SceneManager.CreationSceneHandle;
			bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!asset) EngineLoop.Register(this);
			if (components != null)
				foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		// A prefab asset: outside every scene, never active in a hierarchy, copied by Instantiate.
		internal static GameObject CreateAsset(string name) => new GameObject(name, true, null, true);

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy
		{
			get
			{
					Transform t = m_Transform;
				for (; (object)t.m_Parent != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return t.m_GameObject.m_ActiveSelf && !t.m_GameObject.m_IsAsset && !m_Destroyed;
			}
		}
		public Scene scene
		{
			get
			{
				Transform t = m_Transform;
				while ((object)t.m_Parent != null) t = t.m_Parent;
				return SceneManager.SceneFromHandle(t.m_GameObject.m_Scene);
			}
		}
		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			var before = new List<(GameObject, bool)>();
			Lifecycle.CollectActivity(m_Transform, before);
			m_ActiveSelf = value;
			Lifecycle.ApplyActivityChanges(before);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform))
			{
				if (m_Transform is RectTransform) return m_Transform;
				return Lifecycle.SwapToRectTransform(this);
			}
			if (type == typeof(Transform)) return m_Transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (need != null && GetComponent(need) == null) AddComponent(need);
			Component c = (Component)Activator.CreateInstance(type, true);
			Cloner.InitSerialisedFields(c);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (!m_IsAsset) EngineLoop.Register(c);
			if (activeInHierarchy) Lifecycle.Activate(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components) if (c is T t) return t;
			return m_IsBlank ? (T)(object)BlankComponent(typeof(T)) : default;
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return m_IsBlank ? BlankComponent(type) : null;
		}
		Component BlankComponent(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || m_Destroyed) return null;
			// Filled before it wakes, as the data would be.
			bool active = m_ActiveSelf;
			m_ActiveSelf = false;
			Component c = AddComponent(type);
			BlankObjects.FillPrefab(c);
			m_ActiveSelf = active;
			if (activeInHierarchy) Lifecycle.Activate(c);
			return c;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); foreach (Component c in m_Components) if (c is T t) results.Add(t); }
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => Lifecycle.FindInChildren<T>(m_Transform, includeInactive);
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Lifecycle.CollectInChildren(m_Transform, includeInactive, results); }
		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy) continue;
				T r = t.m_GameObject.GetComponent<T>();
				if (r != null) return r;
			}
			return default;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.activeInHierarchy)
					foreach (Component c in t.m_GameObject.m_Components) if (c is T x) l.Add(x);
			return l.ToArray();
		}

		/// <summary>
		/// Only the whole name is matched. Unity's Find also reads a name containing '/' as a path
		/// down the hierarchy, which this stub does not.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineLoop.AllGameObjects()) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		[NonSerialized] internal bool m_Awoken, m_Started, m_EnabledCalled;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.m_Transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public bool CompareTag(string t) => m_GameObject.tag == t;
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if ((object)m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy) return;
				if (value) Lifecycle.Activate(this); else Lifecycle.Deactivate(this);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && m_EnabledCalled && (object)m_GameObject != null && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
		public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, routine); }
		public void StopAllCoroutines() => Coroutines.StopAll(this);
		public void Invoke(string methodName, float time) => StartCoroutine(Coroutines.InvokeLater(this, methodName, time));
		public static void print(object message) => Debug.Log(message);
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Cloner.InitSerialisedFields(so);
			so.name = "";
			Messages.Send(so, Messages.Kind.Awake);
			Messages.Send(so, Messages.Kind.OnEnable);
			return so;
		}
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
	}

	// Engine messages found by reflection (public or private, on the type or its bases below the engine types).
	internal static class Messages
	{
		internal enum Kind { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnApplicationFocus, Count }
		static readonly Dictionary<Type, MethodInfo[]> s_Cache = new Dictionary<Type, MethodInfo[]>();

		internal static MethodInfo Get(Type type, Kind kind)
		{
			if (!s_Cache.TryGetValue(type, out MethodInfo[] methods))
			{
				methods = new MethodInfo[(int)Kind.Count];
				for (int k = 0; k < (int)Kind.Count; k++)
				{
					string name = ((Kind)k).ToString();
					Type[] args = (Kind)k == Kind.OnApplicationFocus ? new[] { typeof(bool) } : Type.EmptyTypes;
					for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
					{
						MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
						if (m != null) { methods[k] = m; break; }
					}
				}
				s_Cache[type] = methods;
			}
			return methods[(int)kind];
		}

		internal static bool Has(Object target, Kind kind) => Get(target.GetType(), kind) != null;

		// Calls the message; exceptions are logged, as the engine does, and do not stop the frame.
		internal static object Send(Object target, Kind kind, object arg = null)
		{
			if (!(target is MonoBehaviour) && !(target is ScriptableObject)) return null;
			MethodInfo m = Get(target.GetType(), kind);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, kind == Kind.OnApplicationFocus ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
				return null;
			}
		}
	}

	// Activation and destruction through the hierarchy.
	internal static class Lifecycle
	{
		internal static void CollectActivity(Transform root, List<(GameObject, bool)> into)
		{
			into.Add((root.m_GameObject, root.m_GameObject.activeInHierarchy));
			foreach (Transform c in root.m_Children) CollectActivity(c, into);
		}

		internal static void ApplyActivityChanges(List<(GameObject go, bool was)> before)
		{
			foreach (var (go, was) in before)
			{
				if (go.m_Destroyed) continue;
				bool now = go.activeInHierarchy;
				if (now == was) continue;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c.m_Destroyed || !go.activeInHierarchy && now) continue;
					if (now) Activate(c); else Deactivate(c);
				}
				if (!now) foreach (Component c in go.m_Components) if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			}
		}

		// Awake once, then OnEnable when enabled.
		internal static void Activate(Component c)
		{
			if (SceneManager.Building) return;
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Messages.Send(c, Messages.Kind.Awake);
				if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy) return;
			}
			if (c is Behaviour b && b.m_Enabled && !b.m_EnabledCalled)
			{
				b.m_EnabledCalled = true;
				Messages.Send(c, Messages.Kind.OnEnable);
			}
		}

		internal static void Deactivate(Component c)
		{
			if (c is Behaviour b && b.m_EnabledCalled)
			{
				b.m_EnabledCalled = false;
				Messages.Send(c, Messages.Kind.OnDisable);
			}
		}

		internal static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			Deactivate(c);
			if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
			if (c.m_Awoken) Messages.Send(c, Messages.Kind.OnDestroy);
			c.m_Destroyed = true;
			c.m_GameObject?.m_Components.Remove(c);
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed) return;
			var all = new List<GameObject>();
			void Collect(Transform t) { all.Add(t.m_GameObject); foreach (Transform ch in t.m_Children) Collect(ch); }
			Collect(go.m_Transform);
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray()) { Deactivate(c); if (c is MonoBehaviour mb) Coroutines.StopAll(mb); }
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray()) if (c.m_Awoken && !c.m_Destroyed) Messages.Send(c, Messages.Kind.OnDestroy);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components) c.m_Destroyed = true;
				g.m_Destroyed = true;
			}
			Transform p = go.m_Transform.m_Parent;
			if ((object)p != null) p.m_Children.Remove(go.m_Transform);
			go.m_Transform.m_Parent = null;
		}

		internal static RectTransform SwapToRectTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			var rt = new RectTransform { m_GameObject = go, m_Parent = old.m_Parent, m_Awoken = true };
			rt.m_LocalPosition = old.m_LocalPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
			rt.m_Children.AddRange(old.m_Children);
			foreach (Transform ch in rt.m_Children) ch.m_Parent = rt;
			if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			go.m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		internal static T FindInChildren<T>(Transform t, bool includeInactive)
		{
			if (!includeInactive && !t.m_GameObject.activeInHierarchy) return default;
			// A search finds the components there are: a blank object adds none for it (its callers look for one that may be missing).
			foreach (Component own in t.m_GameObject.m_Components) if (own is T found) return found;
			foreach (Transform c in t.m_Children)
			{
				T r = FindInChildren<T>(c, includeInactive);
				if (r != null) return r;
			}
			return default;
		}

		internal static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> into)
		{
			if (!includeInactive && !t.m_GameObject.activeInHierarchy) return;
			foreach (Component c in t.m_GameObject.m_Components) if (c is T x) into.Add(x);
			foreach (Transform c in t.m_Children) CollectInChildren(c, includeInactive, into);
		}
	}
}
