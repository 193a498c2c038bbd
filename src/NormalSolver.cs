/*
 * Recomputes mesh normals with a smoothing angle. Corners of all triangles, across every submesh,
 * are grouped by quantized position. Each vertex's normal sums the face normals of its own
 * triangles plus those of coincident corners whose face lies within the angle of its triangle. The
 * list overload reuses static arrays, while the array overload allocates its own. Both share the
 * static dictionary, triangle list and list pool, so calls must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This code is NOT a drop in solution, it requires you apply the unit scale to the vertices for globally accurate normals.
/// </summary>
public static class NormalSolver {
	/// <summary>
	/// Position rounded to 1/100000 units, so nearby points share a key: x=1.000004 gives 100000,
	/// x=1.000006 gives 100001.
	/// </summary>
	private struct VertexKey {
		public readonly long _x;
		public readonly long _y;
		public readonly long _z;
		// Change this if you require a different precision.
		private const int Tolerance = 100000;
		private const long FNV32Init = 0x811c9dc5;
		private const long FNV32Prime = 0x01000193;
		public VertexKey( Vector3 position) {
			_x = ( long )(Mathf.Round( position.x * Tolerance));
			_y = ( long )(Mathf.Round( position.y * Tolerance));
			_z = ( long )(Mathf.Round( position.z * Tolerance));
		}
		public override bool Equals( object obj) {
			VertexKey key = ( VertexKey )obj;
			return _x == key._x && _y == key._y && _z == key._z;
		}
		/// <summary>
		/// Mixes the three quantized coordinates FNV-style and folds the long result to an int.
		/// </summary>
		public override int GetHashCode() {
			long rv = FNV32Init;
			rv ^= _x;
			rv *= FNV32Prime;
			rv ^= _y;
			rv *= FNV32Prime;
			rv ^= _z;
			rv *= FNV32Prime;
			
			return rv.GetHashCode();
		}
	};
	
	/// <summary>
	/// Locates one triangle corner: its submesh, its triangle within that submesh, and its index in
	/// the vertex list.
	/// </summary>
	public struct VertexEntry {
		public int MeshIndex;
		public int TriangleIndex;
		public int VertexIndex;
		
		public VertexEntry( int meshIndex, int triIndex, int vertIndex) {
			MeshIndex = meshIndex;
			TriangleIndex = triIndex;
			VertexIndex = vertIndex;
		}
	};
	
	/// <summary>
	/// The dictionary compares keys through this comparer, so lookups never go through
	/// VertexKey.Equals(object).
	/// </summary>
	private class VertexKeyComparer : IEqualityComparer<VertexKey> {
		public bool Equals( VertexKey x, VertexKey y) {
			return x._x == y._x && x._y == y._y && x._z == y._z;
		}
		public int GetHashCode( VertexKey x) {
			return x.GetHashCode();
		}
		
		
		public static VertexKeyComparer instance = new VertexKeyComparer();
	};
	
	/// <summary>
	/// Resets the five cached per-submesh arrays when the game starts.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void Init() {
		triNormals[0] = new Vector3[0];
		triNormals[1] = new Vector3[0];
		triNormals[2] = new Vector3[0];
		triNormals[3] = new Vector3[0];
		triNormals[4] = new Vector3[0];
	}

	static Dictionary<VertexKey, List<VertexEntry> > dictionary = new Dictionary<VertexKey, List<VertexEntry> >( VertexKeyComparer.instance );
	static List<int> triangles = new List<int>();
	
	// Since you may change the array size many times we can optimize the process of handling normals/triangleNormals.
	
	static Vector3[] normals = new Vector3[0];
	/// <summary>
	/// One face-normal array per submesh, resized on each call of the list overload.
	/// </summary>
	static Vector3[][] triNormals = new Vector3[][]{ new Vector3[0], new Vector3[0], new Vector3[0], new Vector3[0], new Vector3[0] };
	
	public static void RecalculateNormals( Mesh mesh, ref List<Vector3> vertices, float angle) {
		// The angle in degrees becomes a cosine threshold. With 60° the threshold is 0.5, so faces
		// at 90° (dot 0) stay sharp. With 180° it is -1 and every coincident face merges.
		float _angle = Mathf.Cos( angle * Mathf.Deg2Rad);
		
		System.Array.Resize( ref normals, vertices.Count);
		System.Array.Resize( ref triNormals, mesh.subMeshCount);
		
		dictionary.Clear();
		
		for ( int m = 0; m < mesh.subMeshCount; ++m) {
			mesh.GetTriangles( triangles, m);
			int triCount = triangles.Count;
			// One face normal per three indices, e.g. 36 indices give 12 triangles.
			System.Array.Resize( ref triNormals[m], triCount / 3);
			
			for ( int i = 0; i < triCount; i += 3) {
				int index1 = triangles[i];
				int index2 = triangles[i + 1];
				int index3 = triangles[i + 2];
				
				Vector3 side1 = vertices[index2] - vertices[index1];
				Vector3 side2 = vertices[index3] - vertices[index1];
				
				// Direction follows the triangle's winding; Unity's normalized returns zero for a
				// degenerate triangle, which then adds nothing.
				Vector3 normal = Vector3.Cross( side1, side2).normalized;
				int triangleIndex = i / 3;
				triNormals[m][triangleIndex] = normal;
				
				// Put vertices in dictonary list.
				List<VertexEntry> entry;
				// Each corner is filed under its quantized position, getting a pooled list the
				// first time that position is seen.
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index1]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index1]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index1));
				
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index2]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index2]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index2));
				
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index3]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index3]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index3));
			}
		}
		
		// Smooth Normals Topology
		foreach ( List<VertexEntry> vertList in dictionary.Values) {
			int vertCount = vertList.Count;
			
			for ( int i = 0; i < vertCount; ++i) {
				Vector3 normal = new Vector3();
				
				VertexEntry entry1 = vertList[i];
				
				for ( int j = 0; j < vertCount; ++j) {
					VertexEntry entry2 = vertList[j];
					
					// Corners with the same vertex index always contribute, whatever the angle;
					// only distinct vertices at the same position are tested against the
					// threshold.
					if ( entry1.VertexIndex == entry2.VertexIndex) {
						normal += triNormals[entry2.MeshIndex][entry2.TriangleIndex];
					}
					else {
						float dot = Vector3.Dot( triNormals[entry1.MeshIndex][entry1.TriangleIndex], triNormals[entry2.MeshIndex][entry2.TriangleIndex]);
						
						// Both face normals are unit length, so the dot is the cosine of the angle
						// between the faces.
						if ( dot >= _angle) {
							normal += triNormals[entry2.MeshIndex][entry2.TriangleIndex];
						}
					}
				}
				
				normal.Normalize();
				// A vertex index used by several triangles is written once per entry, and the last
				// entry in the list decides the stored normal.
				normals[entry1.VertexIndex] = normal;
			}
			
			// The list goes back to the pool emptied, ready for the next position or call.
			Release( vertList);
		}
		
		mesh.normals = normals;
	}
	
	/// <summary>
	/// Same algorithm, but the normal and face-normal arrays are fresh locals that hide the static
	/// caches.
	/// </summary>
	public static void RecalculateNormals( Mesh mesh, ref Vector3[] vertices, float angle) {
		float _angle = Mathf.Cos( angle * Mathf.Deg2Rad);
		
		Vector3[] normals = new Vector3[vertices.Length];
		
		Vector3[][] triNormals = new Vector3[mesh.subMeshCount][];
		
		dictionary.Clear();
		
		for ( int m = 0; m < mesh.subMeshCount; ++m) {
			mesh.GetTriangles( triangles, m);
			int triCount = triangles.Count;
			triNormals[m] = new Vector3[triCount / 3];
			
			for ( int i = 0; i < triCount; i += 3) {
				int index1 = triangles[i];
				int index2 = triangles[i + 1];
				int index3 = triangles[i + 2];
				
				Vector3 side1 = vertices[index2] - vertices[index1];
				Vector3 side2 = vertices[index3] - vertices[index1];
				
				Vector3 normal = Vector3.Cross( side1, side2).normalized;
				int triangleIndex = i / 3;
				triNormals[m][triangleIndex] = normal;
				
				// Put vertices in dictonary list.
				List<VertexEntry> entry;
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index1]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index1]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index1));
				
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index2]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index2]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index2));
				
				if ( !dictionary.TryGetValue( new VertexKey( vertices[index3]), out entry)) {
					entry = GetVertexEntryList();
					dictionary.Add( new VertexKey( vertices[index3]), entry);
				}
				entry.Add( new VertexEntry( m, triangleIndex, index3));
			}
		}
		
		// Smooth Normals Topology
		foreach ( List<VertexEntry> vertList in dictionary.Values) {
			int vertCount = vertList.Count;
			
			for ( int i = 0; i < vertCount; ++i) {
				Vector3 normal = new Vector3();
				
				VertexEntry entry1 = vertList[i];
				
				for ( int j = 0; j < vertCount; ++j) {
					VertexEntry entry2 = vertList[j];
					
					if ( entry1.VertexIndex == entry2.VertexIndex) {
						normal += triNormals[entry2.MeshIndex][entry2.TriangleIndex];
					}
					else {
						float dot = Vector3.Dot( triNormals[entry1.MeshIndex][entry1.TriangleIndex], triNormals[entry2.MeshIndex][entry2.TriangleIndex]);
						
						if ( dot >= _angle) {
							normal += triNormals[entry2.MeshIndex][entry2.TriangleIndex];
						}
					}
				}
				
				normal = normal.normalized;
				normals[entry1.VertexIndex] = normal;
			}
			
			Release( vertList);
		}
		
		mesh.normals = normals;
	}
	
	// We use a stack to reuse the already allocated lists.
	public static Stack<List<VertexEntry> > tempVertexEntryStack = new Stack<List<VertexEntry> >();
	
	static List<VertexEntry> GetVertexEntryList() {
		if( tempVertexEntryStack.Count > 0) {
			return tempVertexEntryStack.Pop();
		}
		else {
			return new List<VertexEntry>();
		}
	}
	
	static void Release( List<VertexEntry> itemList) {
		itemList.Clear();
		tempVertexEntryStack.Push( itemList);
	}
}
