// Stand-in for UnityEngine's Mesh (engine not rebuilt): keeps vertices, triangles per sub-mesh, colours and uv channels; draws nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Color[] m_Colors = new Color[0];
		internal readonly List<int[]> m_Triangles = new List<int[]> { new int[0] };
		readonly Vector4[][] m_UVs = new Vector4[8][];
		Bounds m_Bounds;

		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
		public int subMeshCount
		{
			get => m_Triangles.Count;
			set { while (m_Triangles.Count < value) m_Triangles.Add(new int[0]); if (value >= 1 && m_Triangles.Count > value) m_Triangles.RemoveRange(value, m_Triangles.Count - value); }
		}
		public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
		public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
		public int[] triangles
		{
			get => m_Triangles.SelectMany(t => t).ToArray();
			// Unlike Unity, which recalculates the bounds whenever this array is assigned, this
			// setter leaves the bounds as they were. It also skips Unity's check that every index
			// points at an existing vertex.
			set { m_Triangles.Clear(); m_Triangles.Add((int[])(value ?? new int[0]).Clone()); }
		}
		public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
		public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value); }
		public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value); }
		public Vector2[] uv4 { get => GetUV2(3); set => SetUV2(3, value); }
		public Vector2[] uv5 { get => GetUV2(4); set => SetUV2(4, value); }
		Vector2[] GetUV2(int ch) => (m_UVs[ch] ?? new Vector4[0]).Select(v => (Vector2)v).ToArray();
		void SetUV2(int ch, Vector2[] v) => m_UVs[ch] = (v ?? new Vector2[0]).Select(x => (Vector4)x).ToArray();

		public void Clear() => Clear(true);
		/// <summary>
		/// The keepVertexLayout argument is ignored, so both overloads empty exactly the same data.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Colors = new Color[0];
			m_Triangles.Clear(); m_Triangles.Add(new int[0]);
			for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = null;
		}
		public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
		public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(m_Vertices); }
		public void SetColors(List<Color> inColors) => m_Colors = inColors.ToArray();
		public void SetColors(List<Color32> inColors) => m_Colors = inColors.Select(c => (Color)c).ToArray();
		public void GetColors(List<Color> into) { into.Clear(); into.AddRange(m_Colors); }
		public void GetColors(List<Color32> into) { into.Clear(); into.AddRange(m_Colors.Select(c => (Color32)c)); }
		public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.Select(v => (Vector4)v).ToArray();
		public void SetUVs(int channel, List<Vector3> uvs) => m_UVs[channel] = uvs.Select(v => (Vector4)v).ToArray();
		public void SetUVs(int channel, List<Vector4> uvs) => m_UVs[channel] = uvs.ToArray();
		public void GetUVs(int channel, List<Vector2> into) { into.Clear(); if (m_UVs[channel] != null) into.AddRange(m_UVs[channel].Select(v => (Vector2)v)); }
		public void GetUVs(int channel, List<Vector3> into) { into.Clear(); if (m_UVs[channel] != null) into.AddRange(m_UVs[channel].Select(v => (Vector3)v)); }
		public void GetUVs(int channel, List<Vector4> into) { into.Clear(); if (m_UVs[channel] != null) into.AddRange(m_UVs[channel]); }
		public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris, submesh, true);
		public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); m_Triangles[submesh] = tris.ToArray(); if (calculateBounds) RecalculateBounds(); }
		/// <summary>
		/// Unlike Unity, whose int-array SetTriangles recalculates the bounds by default, this
		/// overload never calls RecalculateBounds and does not check that the indices are in range.
		/// </summary>
		public void SetTriangles(int[] tris, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); m_Triangles[submesh] = (int[])tris.Clone(); }
		public int[] GetTriangles(int submesh) => (int[])m_Triangles[submesh].Clone();
		public void GetTriangles(List<int> into, int submesh) { into.Clear(); into.AddRange(m_Triangles[submesh]); }
		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
			m_Bounds = b;
		}
		// Face normals averaged per vertex.
		public void RecalculateNormals()
		{
			var n = new Vector3[m_Vertices.Length];
			foreach (int[] tris in m_Triangles)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
					Vector3 f = Vector3.Cross(b - a, c - a);
					n[tris[i]] += f; n[tris[i + 1]] += f; n[tris[i + 2]] += f;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}
}
