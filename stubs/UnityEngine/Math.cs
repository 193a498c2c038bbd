// Stand-in for UnityEngine's value types and maths (engine not rebuilt): Vector2/3/4, Quaternion, Rect, Bounds, Ray, Plane and Mathf do the real arithmetic.
using System;

namespace UnityEngine
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		/// <summary>
		/// Any index other than 0 reads or writes y here, where Unity throws an
		/// IndexOutOfRangeException for an index outside 0 and 1.
		/// </summary>
		public float this[int i] { get => i == 0 ? x : y; set { if (i == 0) x = value; else y = value; } }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 one => new Vector2(1, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y);
		public float sqrMagnitude => x * x + y * y;
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public void Normalize() { this = normalized; }
		public void Set(float nx, float ny) { x = nx; y = ny; }
		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
		public static float Angle(Vector2 from, Vector2 to)
		{
			float den = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			return den < 1e-15f ? 0f : MathF.Acos(Mathf.Clamp(Dot(from, to) / den, -1f, 1f)) * Mathf.Rad2Deg;
		}
		public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.x / b.x, a.y / b.y);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public bool Equals(Vector2 o) => x == o.x && y == o.y;
		public override bool Equals(object o) => o is Vector2 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y);
		public override string ToString() => $"({x:F2}, {y:F2})";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }
		/// <summary>
		/// Any index other than 0 and 1 reads or writes z here, where Unity throws an
		/// IndexOutOfRangeException for an index outside 0 to 2.
		/// </summary>
		public float this[int i] { get => i == 0 ? x : i == 1 ? y : z; set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; } }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public float sqrMagnitude => x * x + y * y + z * z;
		public Vector3 normalized => Normalize(this);
		public void Normalize() { this = Normalize(this); }
		public void Set(float nx, float ny, float nz) { x = nx; y = ny; z = nz; }
		public static Vector3 Normalize(Vector3 v) { float m = v.magnitude; return m > 1e-5f ? v / m : zero; }
		public static float Magnitude(Vector3 v) => v.magnitude;
		public static float SqrMagnitude(Vector3 v) => v.sqrMagnitude;
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
		public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		public static float Angle(Vector3 from, Vector3 to)
		{
			float den = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (den < 1e-15f) return 0f;
			return MathF.Acos(Mathf.Clamp(Dot(from, to) / den, -1f, 1f)) * Mathf.Rad2Deg;
		}
		// Spherical interpolation of direction and linear interpolation of length.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < 1e-6f || mb < 1e-6f) return LerpUnclamped(a, b, t);
			Vector3 na = a / ma, nb = b / mb;
			float dot = Mathf.Clamp(Dot(na, nb), -1f, 1f);
			float theta = MathF.Acos(dot) * t;
			Vector3 rel = nb - na * dot;
			if (rel.sqrMagnitude < 1e-12f)
			{
				if (dot > 0) return LerpUnclamped(a, b, t);
				rel = Cross(na, MathF.Abs(na.x) < 0.9f ? right : up);
			}
			rel = rel.normalized;
			return (na * MathF.Cos(theta) + rel * MathF.Sin(theta)) * (ma + (mb - ma) * t);
		}
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public bool Equals(Vector3 o) => x == o.x && y == o.y && z == o.z;
		public override bool Equals(object o) => o is Vector3 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
	}

	public struct Vector4 : IEquatable<Vector4>
	{
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		/// <summary>
		/// Equality here is exact on all four components, unlike Unity's Vector4 ==, which treats
		/// vectors whose difference has a squared length under about 1e-10 as equal, as Vector2 and
		/// Vector3 do above.
		/// </summary>
		public static bool operator ==(Vector4 a, Vector4 b) => a.Equals(b);
		public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
		public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
		public static Vector4 operator *(Vector4 a, float d) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
		public static bool operator !=(Vector4 a, Vector4 b) => !a.Equals(b);
		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);
		public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
		public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0, 0);
		public static implicit operator Vector2(Vector4 v) => new Vector2(v.x, v.y);
		public bool Equals(Vector4 o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Vector4 v && Equals(v);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
	}

	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		// Unity order: rotate around z, then x, then y (degrees).
		public static Quaternion Euler(float ex, float ey, float ez)
		{
			float hx = ex * Mathf.Deg2Rad * 0.5f, hy = ey * Mathf.Deg2Rad * 0.5f, hz = ez * Mathf.Deg2Rad * 0.5f;
			Quaternion qx = new Quaternion(MathF.Sin(hx), 0, 0, MathF.Cos(hx));
			Quaternion qy = new Quaternion(0, MathF.Sin(hy), 0, MathF.Cos(hy));
			Quaternion qz = new Quaternion(0, 0, MathF.Sin(hz), MathF.Cos(hz));
			return qy * qx * qz;
		}
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

		public Vector3 eulerAngles
		{
			get
			{
				// Inverse of Euler(): R = Ry * Rx * Rz.
				float sinx = 2f * (w * x - y * z);
				float ex = MathF.Abs(sinx) >= 1f ? MathF.CopySign(MathF.PI / 2f, sinx) : MathF.Asin(sinx);
				float ey, ez;
				if (MathF.Abs(sinx) < 0.9999f)
				{
					ey = MathF.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
					ez = MathF.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				}
				else
				{
					ey = MathF.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
					ez = 0f;
				}
				return new Vector3(Norm360(ex * Mathf.Rad2Deg), Norm360(ey * Mathf.Rad2Deg), Norm360(ez * Mathf.Rad2Deg));
			}
			set { this = Euler(value); }
		}
		static float Norm360(float a) { a %= 360f; if (a < 0) a += 360f; return a; }

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			axis = axis.normalized;
			float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(h));
		}
		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity silently here; Unity also gives identity but logs a
			// message that the look rotation viewing vector is zero.
			if (f.sqrMagnitude < 1e-12f) return identity;
			Vector3 r = Vector3.Cross(up, f);
			if (r.sqrMagnitude < 1e-12f) r = Vector3.Cross(MathF.Abs(f.y) < 0.999f ? Vector3.up : Vector3.right, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			// rotation matrix columns r, u, f
			float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
			float tr = m00 + m11 + m22;
			Quaternion q;
			if (tr > 0f) { float s = MathF.Sqrt(tr + 1f) * 2f; q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s); }
			else if (m00 > m11 && m00 > m22) { float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f; q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
			else if (m11 > m22) { float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f; q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s); }
			else { float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f; q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s); }
			return Normalize(q);
		}
		public static Quaternion Normalize(Quaternion q)
		{
			float m = MathF.Sqrt(Dot(q, q));
			return m < 1e-8f ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return n < 1e-12f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}
		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float d = Dot(a, b);
			if (d < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
			if (d > 0.9995f) return LerpUnclamped(a, b, t);
			float th = MathF.Acos(d), s = MathF.Sin(th);
			float wa = MathF.Sin((1f - t) * th) / s, wb = MathF.Sin(t * th) / s;
			return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
		public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public bool Equals(Quaternion o) => x == o.x && y == o.y && z == o.z && w == o.w;
		public override bool Equals(object o) => o is Quaternion q && Equals(q);
		public override int GetHashCode() => HashCode.Combine(x, y, z, w);
		public override string ToString() => $"({x:F5}, {y:F5}, {z:F5}, {w:F5})";
	}

	public struct Rect : IEquatable<Rect>
	{
		float m_X, m_Y, m_W, m_H;
		public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public static Rect zero => new Rect(0, 0, 0, 0);
		public float x { get => m_X; set => m_X = value; }
		public float y { get => m_Y; set => m_Y = value; }
		public float width { get => m_W; set => m_W = value; }
		public float height { get => m_H; set => m_H = value; }
		public Vector2 position { get => new Vector2(m_X, m_Y); set { m_X = value.x; m_Y = value.y; } }
		public Vector2 size { get => new Vector2(m_W, m_H); set { m_W = value.x; m_H = value.y; } }
		public Vector2 center { get => new Vector2(m_X + m_W / 2f, m_Y + m_H / 2f); set { m_X = value.x - m_W / 2f; m_Y = value.y - m_H / 2f; } }
		public Vector2 min => new Vector2(xMin, yMin);
		public Vector2 max => new Vector2(xMax, yMax);
		public float xMin { get => MathF.Min(m_X, m_X + m_W); set { float xm = xMax; m_X = value; m_W = xm - m_X; } }
		public float yMin { get => MathF.Min(m_Y, m_Y + m_H); set { float ym = yMax; m_Y = value; m_H = ym - m_Y; } }
		public float xMax { get => MathF.Max(m_X, m_X + m_W); set => m_W = value - m_X; }
		public float yMax { get => MathF.Max(m_Y, m_Y + m_H); set => m_H = value - m_Y; }
		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public bool Contains(Vector3 p) => Contains((Vector2)p);
		public static bool operator ==(Rect a, Rect b) => a.Equals(b);
		public static bool operator !=(Rect a, Rect b) => !a.Equals(b);
		public bool Equals(Rect o) => m_X == o.m_X && m_Y == o.m_Y && m_W == o.m_W && m_H == o.m_H;
		public override bool Equals(object o) => o is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(m_X, m_Y, m_W, m_H);
		public override string ToString() => $"(x:{m_X:F2}, y:{m_Y:F2}, width:{m_W:F2}, height:{m_H:F2})";
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
		public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
		public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
		public Vector3 max { get => center + extents; set => SetMinMax(min, value); }
		public void SetMinMax(Vector3 mn, Vector3 mx) { extents = (mx - mn) * 0.5f; center = mn + extents; }
		public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
		public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
		public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.y >= a.y && p.z >= a.z && p.x <= b.x && p.y <= b.y && p.z <= b.z; }
		public override string ToString() => $"Center: {center}, Extents: {extents}";
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
		public override string ToString() => $"Origin: {m_Origin}, Dir: {m_Direction}";
	}

	public struct Plane
	{
		Vector3 m_Normal; float m_Distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
		public Vector3 normal { get => m_Normal; set => m_Normal = value; }
		public float distance { get => m_Distance; set => m_Distance = value; }
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			// A ray counts as parallel when the dot product is under 1e-6, a wider cut than
			// Unity's Mathf.Approximately test against 0, so nearly parallel rays that Unity would
			// hit at a large distance miss here.
			if (MathF.Abs(vdot) < 1e-6f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public static class Mathf
	{
		public const float PI = MathF.PI;
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Rad2Deg = 180f / MathF.PI;
		public static float Abs(float f) => MathF.Abs(f);
		public static int Abs(int v) => Math.Abs(v);
		public static float Sqrt(float f) => MathF.Sqrt(f);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Tan(float f) => MathF.Tan(f);
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Min(params float[] v) { float m = v.Length > 0 ? v[0] : 0f; foreach (float f in v) if (f < m) m = f; return m; }
		public static float Max(params float[] v) { float m = v.Length > 0 ? v[0] : 0f; foreach (float f in v) if (f > m) m = f; return m; }
		public static int Min(params int[] v) { int m = v.Length > 0 ? v[0] : 0; foreach (int f in v) if (f < m) m = f; return m; }
		public static int Max(params int[] v) { int m = v.Length > 0 ? v[0] : 0; foreach (int f in v) if (f > m) m = f; return m; }
		public static float Floor(float f) => MathF.Floor(f);
		public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
		public static int FloorToInt(float f) => (int)MathF.Floor(f);
		public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
		public static int RoundToInt(float f) => (int)MathF.Round(f, MidpointRounding.ToEven);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		public static float DeltaAngle(float current, float target) { float d = Repeat(target - current, 360f); if (d > 180f) d -= 360f; return d; }
		public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);
		public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = -2f * t * t * t + 3f * t * t; return to * t + from * (1f - t); }
		public static bool Approximately(float a, float b) => MathF.Abs(b - a) < MathF.Max(1E-06f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);

		// Improved Perlin gradient noise over a fixed permutation, scaled into 0..1.
		public static float PerlinNoise(float x, float y)
		{
			int xi = (int)MathF.Floor(x) & 255, yi = (int)MathF.Floor(y) & 255;
			float xf = x - MathF.Floor(x), yf = y - MathF.Floor(y);
			float u = Fade(xf), v = Fade(yf);
			int aa = P[P[xi] + yi], ab = P[P[xi] + yi + 1], ba = P[P[xi + 1] + yi], bb = P[P[xi + 1] + yi + 1];
			float x1 = LerpUnclamped(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
			float x2 = LerpUnclamped(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
			// At whole-number coordinates every gradient term is 0, so this returns exactly 0.5;
			// Unity's own PerlinNoise gives other values for the same input and may go slightly
			// below 0 or above 1, while this result is clamped to 0..1.
			return Clamp01((LerpUnclamped(x1, x2, v) + 1f) * 0.5f);
		}
		static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);
		static float Grad(int hash, float x, float y)
		{
			switch (hash & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
		static readonly int[] P = BuildPermutation();
		static int[] BuildPermutation()
		{
			// A fixed shuffle of 0..255 (deterministic), doubled to avoid index wrapping.
			int[] p = new int[256];
			for (int i = 0; i < 256; i++) p[i] = i;
			uint s = 0x9E3779B9u;
			for (int i = 255; i > 0; i--)
			{
				s ^= s << 13; s ^= s >> 17; s ^= s << 5;
				int j = (int)(s % (uint)(i + 1));
				(p[i], p[j]) = (p[j], p[i]);
			}
			int[] d = new int[512];
			for (int i = 0; i < 512; i++) d[i] = p[i & 255];
			return d;
		}
	}

	// Seedable generator: xorshift128 seeded from the int seed, so a sequence depends only on its seed.
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static Random() { InitState(Environment.TickCount); }
		public static void InitState(int seed)
		{
			uint s = (uint)seed;
			s0 = s;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}
		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}
		public static float value => (Next() & 0x7FFFFFu) / 8388607f;
		public static int Range(int min, int max)
		{
			if (min >= max) return min;
			return min + (int)(Next() % (uint)((long)max - min));
		}
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
