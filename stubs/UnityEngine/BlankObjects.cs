// Stand-in for the engine's scene and prefab data (not a Unity type): the repository holds no scenes or prefabs, so a
// scene root or a missing prefab is built as a blank object of the asked component whose inspector references are
// filled with blank objects of their declared types (a child per reference, a few elements per array of references or of engine values such as curves; an
// abstract type gets its one concrete subtype),
// as the engine would have deserialised them from a scene or prefab. Singletons (classes with a static field of
// their own type) are not created for a reference: it points at the one built alongside, if any, else stays null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class BlankObjects
	{
		const int MaxDepth = 6;
		// The prefab's own count is not known: an array of references gets a few elements, enough for the fixed rows the
		// UI code indexes (e.g. five rating stars).
		const int ArrayLength = 5;

		/// <summary>Prefab data the start knows: how many elements an inspector array of this element type holds (e.g. one
		/// row per item of the game's own list); other arrays get <see cref="ArrayLength"/>.</summary>
		public static readonly Dictionary<Type, int> ArrayLengths = new Dictionary<Type, int>();

		/// <summary>Prefab data the start knows: components whose object starts inactive in its prefab or scene (e.g. a panel
		/// that its Init activates once it has what its OnEnable reads); other blank objects start active.</summary>
		public static readonly HashSet<Type> StartInactive = new HashSet<Type>();

		/// <summary>Builds the root objects of a scene, one per component type, wires their references and activates them.</summary>
		public static Component[] BuildScene(params Type[] rootTypes) => BuildScene(null, rootTypes);

		/// <summary>Builds the scene; <paramref name="sceneData"/> sets the roots' inspector data (as the scene file holds
		/// it) before they wake.</summary>
		public static Component[] BuildScene(Action<Component[]> sceneData, params Type[] rootTypes)
		{
			var roots = new Component[rootTypes.Length];
			var built = new List<Component>();
			for (int i = 0; i < rootTypes.Length; i++)
			{
				var go = new GameObject(rootTypes[i].Name) { m_IsBlank = true };
				go.SetActive(false);
				roots[i] = go.AddComponent(rootTypes[i]);
				built.Add(roots[i]);
			}
			foreach (Component c in roots) Fill(c, built, new List<Component>(), 0);
			sceneData?.Invoke(roots);
			foreach (Component c in roots) c.gameObject.SetActive(true);
			return roots;
		}

		/// <summary>Fills the inspector references of a blank prefab's component.</summary>
		internal static void FillPrefab(Component c) => Fill(c, new List<Component> { c }, new List<Component>(), 0);

		static void Fill(Component c, List<Component> built, List<Component> path, int depth)
		{
			path.Add(c);
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					Type ft = f.FieldType;
					if (ft.IsArray && ((f.GetValue(c) as Array)?.Length ?? 0) == 0)
					{
						object one = Reference(ft.GetElementType(), f.Name, c, built, path, depth);
						if (one == null) continue;
						if (!ArrayLengths.TryGetValue(ft.GetElementType(), out int length)) length = ArrayLength;
						Array a = Array.CreateInstance(ft.GetElementType(), length);
						a.SetValue(one, 0);
						for (int n = 1; n < length; n++) a.SetValue(Reference(ft.GetElementType(), f.Name, c, built, path, depth), n);
						f.SetValue(c, a);
					}
					else if (typeof(Object).IsAssignableFrom(ft) && (f.GetValue(c) as Object) == null)
					{
						object r = Reference(ft, f.Name, c, built, path, depth);
						if (r != null) f.SetValue(c, r);
					}
				}
			path.RemoveAt(path.Count - 1);
		}

		static object Reference(Type type, string name, Component owner, List<Component> built, List<Component> path, int depth)
		{
			for (int i = path.Count - 1; i >= 0; i--)
				if (type.IsInstanceOfType(path[i])) return path[i];
			if (IsSingleton(type))
			{
				foreach (Component b in built) if (type.IsInstanceOfType(b)) return b;
				return null;
			}
			if (type == typeof(GameObject)) return Child(owner, name).gameObject;
			// An engine value kept in the inspector (an AnimationCurve, a Gradient) comes blank.
			if (!typeof(Object).IsAssignableFrom(type) && type.Assembly == typeof(Object).Assembly && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			// A blank clip is a placeholder as a new clip is: no name and no length, so a render that tells its clips apart by
			// name (e.g. a process-once production clip) finds none of them set.
			if (type == typeof(AnimationClip)) return new AnimationClip();
			if (!typeof(Component).IsAssignableFrom(type))
				return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) ? Resources.Load(name, type) : null;
			if (type.IsAbstract) type = OnlyConcrete(type);
			if (type == null || type.ContainsGenericParameters || depth >= MaxDepth) return null;
			Transform child = Child(owner, name);
			if (type == typeof(Transform)) return child;
			Component c = child.gameObject.AddComponent(type);
			// A UI element (one that needs a UI transform) sits under a UI transform in a prefab, so its parent gets one too.
			if (c.transform is RectTransform && !(owner.transform is RectTransform)) owner.gameObject.AddComponent(typeof(RectTransform));
			if (StartInactive.Contains(type)) child.gameObject.SetActive(false);
			// An Animation's default clip is an inspector reference too.
			if (c is Animation anim) anim.clip = new AnimationClip();
			built.Add(c);
			Fill(c, built, path, depth + 1);
			return c;
		}

		/// <summary>An abstract reference (e.g. TMP_Text) holds the one concrete type its library derives from it, if just one.</summary>
		static Type OnlyConcrete(Type type)
		{
			Type found = null;
			foreach (Type t in type.Assembly.GetTypes())
				if (!t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t))
				{
					if (found != null) return null;
					found = t;
				}
			return found;
		}

		static Transform Child(Component owner, string name)
		{
			// A reference named as a prefab stands for an asset (active, outside every scene, copied by Instantiate), not a live child.
			bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
			var go = new GameObject(name, true, null, owner.gameObject.m_IsAsset || prefab) { m_IsBlank = true };
			if (!prefab) go.transform.SetParent(owner.transform, false);
			return go.transform;
		}

		static bool IsSingleton(Type type)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.FieldType == type && (f.Name == "instance" || f.Name == "Instance" || f.Name == "_instance")) return true;
			return false;
		}
	}
}
