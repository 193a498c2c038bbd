// Stand-in for UnityEngine's Object.Instantiate (engine not rebuilt): copies a GameObject hierarchy or an asset.
// Components get the serialised fields of the original (public or [SerializeField]; every field of the stand-ins),
// lists and [Serializable] classes copied, references into the copied hierarchy remapped to the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly s_Stubs = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject || original is Component)
			{
				GameObject src = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				GameObject copy = CopyTree(src, map);
				copy.name = src.name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component oc && !(pair.Key is Transform)) CopyFields(oc, (Component)pair.Value, map);
				Transform t = copy.m_Transform;
				if ((object)parent != null) t.SetParent(parent, worldPositionStays && position == null);
				if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
				if (src.m_ActiveSelf) copy.SetActive(true);
				return map[original];
			}
			Object clone = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, clone, new Dictionary<Object, Object> { [original] = clone });
			clone.name = original.name + "(Clone)";
			Messages.Send(clone, Messages.Kind.Awake);
			Messages.Send(clone, Messages.Kind.OnEnable);
			return clone;
		}

		// Builds the copy inactive (the root is switched on by the caller), so Awake runs once the tree is complete.
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false, src.m_Transform is RectTransform ? new[] { typeof(RectTransform) } : null);
			go.m_ActiveSelf = false;
			go.layer = src.layer; go.tag = src.tag; go.m_IsBlank = src.m_IsBlank;
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			CopyFields(src.m_Transform, go.m_Transform, map);
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				InitSerialisedFields(nc);
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				EngineLoop.Register(nc);
				map[c] = nc;
			}
			foreach (Transform ch in src.m_Transform.m_Children)
			{
				GameObject cc = CopyTree(ch.m_GameObject, map);
				cc.m_ActiveSelf = ch.m_GameObject.m_ActiveSelf;
				cc.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		static FieldInfo[] FieldsOf(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
			var l = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool serialised = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					if (t.Assembly == s_Stubs || serialised && !f.IsInitOnly && Serialisable(f.FieldType, 0)) l.Add(f);
				}
			fields = l.ToArray();
			s_Fields[type] = fields;
			return fields;
		}

		// As the engine's serialiser does for a new object: serialised fields left null get an empty value
		// (string "", empty array or list, a new [Serializable] object); references to engine objects stay null.
		internal static void InitSerialisedFields(object o, int depth = 0)
		{
			foreach (FieldInfo f in FieldsOf(o.GetType()))
			{
				if (f.DeclaringType.Assembly == s_Stubs || f.GetValue(o) != null) continue;
				object v = Empty(f.FieldType, depth);
				if (v != null) f.SetValue(o, v);
			}
		}

		static object Empty(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsValueType || typeof(Object).IsAssignableFrom(t) || depth > 6) return null;
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			object n = Activator.CreateInstance(t, true);
			if (!typeof(Events.UnityEventBase).IsAssignableFrom(t) && t.Assembly != s_Stubs) InitSerialisedFields(n, depth + 1);
			return n;
		}

		// What the engine would serialise: plain values, engine objects, arrays and lists of them, [Serializable] classes.
		static bool Serialisable(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
			if (t.IsArray) return depth == 0 && Serialisable(t.GetElementType(), 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && Serialisable(t.GetGenericArguments()[0], 1);
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (FieldInfo f in FieldsOf(from.GetType()))
			{
				if (f.IsInitOnly && f.FieldType.IsValueType) continue;
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				// A null field stays null in the copy, while Unity's serialiser gives a null
				// serialised string, array, list or [Serializable] class field an empty value, as
				// InitSerialisedFields does for new objects.
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object c) ? c : o;
				case string _: return v;
				case Delegate _: return null;
				case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
			}
			Type type = v.GetType();
			if (type.IsValueType || depth > 8) return v;
			if (v is Array a)
			{
				var na = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var nl = (IList)Activator.CreateInstance(type, src.Count);
				foreach (object e in src) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				// The copy takes the value's runtime type, so a derived object held in a
				// base-typed field stays derived; Unity serialises such a field by its declared
				// type unless it is marked [SerializeReference].
				object n = Activator.CreateInstance(type, true);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}
	}
}
