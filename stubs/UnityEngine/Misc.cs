// Stand-in for UnityEngine's physics, audio, profiler, analytics and UI-space helpers (engine not rebuilt): a raycast hits
// the triangles of active mesh colliders and the boxes of box colliders on the masked layers (other colliders are not hit), no sound, no sampling;
// Analytics sends nothing.
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray.origin, ray.direction, out hitInfo, maxDistance, DefaultRaycastLayers);
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Cast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Cast(origin, direction, out hitInfo, maxDistance, layerMask);
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Cast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);

		// The nearest triangle of an active, enabled mesh collider (or face of a box collider) on a masked layer, tested in the collider's local space.
		static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			direction = direction.normalized;
			float best = maxDistance;
			bool hit = false;
			foreach (GameObject go in EngineLoop.AllGameObjects())
			{
				if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					if (c is BoxCollider bc && bc.enabled)
					{
						Transform bt = bc.transform;
						Vector3 bo = bt.InverseTransformPoint(origin);
						Vector3 bd = bt.InverseTransformPoint(origin + direction) - bo;
						// A ray starting outside the box: it enters at bu.
						if (!Slab(new Bounds(bc.center, bc.size), 0f, bo, bd, out float bu, out _, out int axis) || bu <= 0f) continue;
						Vector3 bp = bt.TransformPoint(bo + bd * bu);
						float bdist = Vector3.Distance(origin, bp);
						if (bdist > best) continue;
						best = bdist;
						hit = true;
						Vector3 bn = Vector3.zero;
						bn[axis] = bd[axis] > 0f ? -1f : 1f;
						hitInfo = new RaycastHit { point = bp, distance = bdist, collider = bc, normal = (bt.rotation * bn).normalized };
						continue;
					}
					if (!(c is MeshCollider mc) || !mc.enabled || mc.sharedMesh == null) continue;
					Transform t = mc.transform;
					Vector3 o = t.InverseTransformPoint(origin);
					Vector3 d = t.InverseTransformPoint(origin + direction) - o;
					Vector3[] v = mc.sharedMesh.m_Vertices;
					if (!Slab(BoundsOf(v), 0.01f, o, d, out _, out float far, out _) || far < 0f) continue;
					foreach (int[] tris in mc.sharedMesh.m_Triangles)
						for (int i = 0; i + 2 < tris.Length; i += 3)
						{
							if (!IntersectTriangle(o, d, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]], out float u)) continue;
							Vector3 p = t.TransformPoint(o + d * u);
							float dist = Vector3.Distance(origin, p);
							if (dist > best) continue;
							best = dist;
							hit = true;
							Vector3 n = Vector3.Cross(v[tris[i + 1]] - v[tris[i]], v[tris[i + 2]] - v[tris[i]]);
							hitInfo = new RaycastHit { point = p, distance = dist, collider = mc, normal = (t.rotation * n).normalized };
						}
				}
			}
			return hit;
		}

		// Vertex bounds, kept per vertex array (a mesh gets a new array whenever its vertices are set).
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Vector3[], object> s_Bounds = new System.Runtime.CompilerServices.ConditionalWeakTable<Vector3[], object>();
		static Bounds BoundsOf(Vector3[] v)
		{
			if (s_Bounds.TryGetValue(v, out object b)) return (Bounds)b;
			var bounds = new Bounds(v.Length > 0 ? v[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 p in v) bounds.Encapsulate(p);
			s_Bounds.AddOrUpdate(v, bounds);
			return bounds;
		}

		// Slab test of the line through o along d against the box widened by widen on each side: near and far are the ray
		// parameters where the line enters and leaves it, axis the axis of the face it enters by.
		static bool Slab(Bounds b, float widen, Vector3 o, Vector3 d, out float near, out float far, out int axis)
		{
			near = float.NegativeInfinity;
			far = float.PositiveInfinity;
			axis = 1;
			for (int i = 0; i < 3; i++)
			{
				float lo = b.min[i] - widen, hi = b.max[i] + widen;
				if (Mathf.Abs(d[i]) < 1e-9f) { if (o[i] < lo || o[i] > hi) return false; continue; }
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > near) { near = t1; axis = i; }
				far = Mathf.Min(far, t2);
				if (near > far) return false;
			}
			return true;
		}

		// Möller-Trumbore, both faces; u is the ray parameter of the hit.
		static bool IntersectTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float u)
		{
			u = 0f;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 p = Vector3.Cross(d, e2);
			float det = Vector3.Dot(e1, p);
			if (Mathf.Abs(det) < 1e-9f) return false;
			float inv = 1f / det;
			Vector3 s = o - a;
			float x = Vector3.Dot(s, p) * inv;
			if (x < 0f || x > 1f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float y = Vector3.Dot(d, q) * inv;
			if (y < 0f || x + y > 1f) return false;
			u = Vector3.Dot(e2, q) * inv;
			return u >= 0f;
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}

	public static class RectTransformUtility
	{
		// Screen point to the rectangle's local plane (screen-space overlay: the camera is not needed).
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 l = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
			localPoint = new Vector2(l.x, l.y);
			return true;
		}
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }

	public static class Analytics
	{
		/// <summary>Nothing is sent.</summary>
		public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.AnalyticsDisabled;
	}
}
