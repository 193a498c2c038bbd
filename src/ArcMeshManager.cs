/*
 * Builds parabola arcs between two points, keeps one per id, and hides them. CreateParabolaMesh
 * derives a segment count and peak height from the squared distance and samples
 * CalculateParabolaPoint into local points. It then gets a fresh ArcMesh from GetMeshObject,
 * applies the material for the arc type and builds the mesh. Finally it places the object at the
 * start, facing the end, and starts the fade-in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ArcMeshManager : BaseMonoBehaviour
{
	public enum Type
	{
		Range,
		Target
	}

	[Header( "Mesh Material" )]
	public Material rangeWatchtowerMaterial;
	public Material targetWatchtowerMaterial;

	[Header( "Mesh Width" )]
	public float meshWidth = 0.15f;

	[Header( "Mesh Height" )]
	public float heightFactor = 30f;
	public float minHeight    = 1.5f;
	public float maxHeight    = 50f;


	[Header( "Mesh Resolution" )]
	[Tooltip( "The amount of vertexes used to generate the line, x2. Set as a float and rounded down to the nearest int." )]
	public float resolutionPerUnitDistance = 1.5f;

	[Tooltip( "The minimum amount of vertexes used to generate the line, x2." )]
	public int minResolution = 20;
	[Tooltip( "The maximum amount of vertexes used to generate the line, x2." )]
	public int maxResolution = 500;

	[Header( "Tween Time" )]
	public float tweenTime = 0.4f;
	
	public Transform parabolaHolder;

	[Header( "Registered Meshes" )]
	public Dictionary<int, ArcMesh> meshDict = new Dictionary<int, ArcMesh>( );

	public void CreateParabolaMesh( Type type, int meshId, Vector3 startPos, Vector3 endPos )
	{
		// Resolution is the squared distance times resolutionPerUnitDistance, rounded up and
		// clamped to [minResolution, maxResolution]. With the defaults, a distance of 4 gives 16 *
		// 1.5 = 24 segments and a distance of 10 gives 150.
		int resolution = Mathf.Min(
			Mathf.Max(
				Mathf.CeilToInt( Vector3.SqrMagnitude( startPos - endPos ) * resolutionPerUnitDistance ),
				minResolution ),
			maxResolution );
		
		// Peak height is the squared distance over heightFactor, clamped to [minHeight,
		// maxHeight]. A distance of 4 gives 0.53, raised to 1.5; a distance of 10 gives 3.33.
		float height = Mathf.Min( Mathf.Max( Vector3.SqrMagnitude( startPos - endPos ) / heightFactor, minHeight ), maxHeight );
		
		Vector3[] verts = new Vector3[ resolution + 1 ];
		
		for ( int i = 0; i <= resolution; i++ )
		{
			float progress = (float)i / resolution;
			verts[ i ] = CalculateParabolaPoint( startPos, endPos, height, progress );
		}

		ArcMesh arcMesh = GetMeshObject( meshId, parabolaHolder, endPos );
		
		// The material is set first, so the texture scale and reveal that MakeArcMesh sets apply to it.
		switch ( type )
		{
			case Type.Range:
				arcMesh.Material = rangeWatchtowerMaterial;
				break;
			case Type.Target:
				arcMesh.Material = targetWatchtowerMaterial;
				break;
		}
		
		arcMesh.MakeArcMesh( verts, meshWidth, resolution );

		arcMesh.gameObject.SetActive( true );
		arcMesh.transform.position = startPos;
		// LookAt turns local z, which is the ribbon's length axis, toward the end point.
		arcMesh.transform.LookAt( endPos, Vector3.up );
		
		arcMesh.gameObject.layer = LayerMask.NameToLayer( "Default" );

		// The coroutine runs on the arc's own object, which must be active; that is why SetActive
		// is called above.
		arcMesh.StartCoroutine( arcMesh.CoTweenColoursIn( tweenTime ) );
	}

	public void HideAllParabolaMeshes( )
	{
		foreach ( ArcMesh arcMesh in meshDict.Values )
		{
			arcMesh.gameObject.SetActive( false );
		}
	}

	public void HideParabolaMesh( int meshId )
	{
		// Unknown ids are ignored. Hidden arcs stay registered until their id is built again.
		if ( meshDict.ContainsKey( meshId ) )
			meshDict[ meshId ].gameObject.SetActive( false );
	}

	private Vector3 CalculateParabolaPoint( Vector3 startPos, Vector3 endPos, float height, float progress )
	{
		float length = Vector3.Magnitude( endPos - startPos );
		Vector3 ret = new Vector3( progress * length, 0, 0 );
		// move runs from -1 to 1, so 1 - move² is 0 at both ends and 1 at progress 0.5, where y
		// reaches height.
		float move = progress * 2 - 1;
		ret.y += ( -move * move + 1 ) * height;
		return ret;
	}
	
    public ArcMesh GetMeshObject( int meshId, Transform parentTransform, Vector3 targetPosition )
    {
	    if ( meshDict.ContainsKey( meshId ) )
		{
			// Any arc already under this id is destroyed and replaced, so each id maps to at most
			// one object.
			Destroy( meshDict[ meshId ].gameObject );
			meshDict.Remove( meshId );
		}
		
		GameObject parabolaObject = new GameObject( "Parabola_" + meshId );
		// Because of RequireComponent, AddComponent also adds the MeshFilter and MeshRenderer that
		// ArcMesh reads.
		ArcMesh    mm  = parabolaObject.AddComponent< ArcMesh >( );
		parabolaObject.transform.SetParent( parentTransform, false );
		
		meshDict.Add( meshId, mm );
		return mm;
    }
}
