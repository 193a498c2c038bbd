/*
 * Builds a flat ribbon mesh along a list of arc points and fades it in through a material float.
 * MakeArcMesh must run first: it caches the renderer, writes two vertices per arc point, sets the
 * texture tiling and resets _Reveal to 0. After that, CoTweenColoursIn raises _Reveal to 1 over
 * time.
 */
using System.Collections;
using UnityEngine;

[RequireComponent( typeof( MeshFilter ), typeof( MeshRenderer ) )]
public class ArcMesh : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    public Mesh         mesh;
    
    /// <summary>
    /// Write-only, and it looks up the renderer itself, so it can be set before MakeArcMesh has
    /// cached meshRenderer.
    /// </summary>
    public Material Material { set => GetComponent<MeshRenderer>( ).material = value; }

    /// <summary>
    /// arcVerts needs at least resolution + 1 entries. Each point's x is distance along the arc and
    /// becomes local z, its y stays as height, and meshWidth spreads each pair of vertices across
    /// local x.
    /// </summary>
    public void MakeArcMesh( Vector3[] arcVerts, float meshWidth, int resolution, bool receiveShadows = false, bool castShadows = false )
    {
        meshRenderer = GetComponent<MeshRenderer>( );
        mesh         = GetComponent<MeshFilter>( ).mesh;

        Vector3[] vertices  = new Vector3[ ( resolution + 1 ) * 2 ];
        int[]     triangles = new int[resolution * 3 * 2];
        Vector2[] uvs       = new Vector2[vertices.Length];
        Color[]   colors    = new Color[vertices.Length];

        for ( int i = 0; i <= resolution; i++ )
        {
            vertices[ i * 2 ]     = new Vector3( meshWidth * 0.5f, arcVerts[ i ].y, arcVerts[ i ].x );
            vertices[ i * 2 + 1 ] = new Vector3( meshWidth * -0.5f, arcVerts[ i ].y, arcVerts[ i ].x );

            if ( i != resolution )
            {
                // Segment i joins its four vertices into two triangles; for example, i = 0 gives
                // (0, 1, 2) and (2, 1, 3).
                triangles[ i * 6 ]     = i * 2;
                triangles[ i * 6 + 1 ] = triangles[ i * 6 + 4 ] = i * 2 + 1;
                triangles[ i * 6 + 2 ] = triangles[ i * 6 + 3 ] = ( i + 1 ) * 2;
                triangles[ i * 6 + 5 ] = ( i + 1 ) * 2 + 1;
            }

            Color color = new Color( 1f, 1f, 1f, 1f );
            colors[ i * 2 ]     = color;
            colors[ i * 2 + 1 ] = color;

            // Set UV1 mapping
            float vertCount = ( resolution + 1 ) * 2;
            float idx       = i * 2;
            float yCoord    = idx / vertCount;

            uvs[ i * 2 ]     = new Vector2( yCoord, 1f );
            uvs[ i * 2 + 1 ] = new Vector2( yCoord, 0f );
        }

        mesh.vertices  = vertices;
        mesh.triangles = triangles;
        mesh.uv        = uvs;
        mesh.colors    = colors;
        mesh.RecalculateNormals( );

        // Fix the texture scale to match the mesh to exact number of sides
        Vector2 scale = new Vector2( resolution, 1f );
        meshRenderer.material.GetTextureScale( "_MainTex" );
        // Reading Renderer.material gives this renderer its own material instance, so the tiling
        // and _Reveal set here affect only this arc.
        meshRenderer.material.SetTextureScale( "_MainTex", scale );
        meshRenderer.material.SetFloat( "_Reveal", 0f );

        meshRenderer.receiveShadows    = receiveShadows;
        meshRenderer.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    public IEnumerator CoTweenColoursIn( float tweenTime )
    {
        float timeElapsed = 0f;

        while ( timeElapsed < tweenTime )
        {
            float t = timeElapsed / tweenTime;
            meshRenderer.material.SetFloat( "_Reveal", t );
            // Unscaled time keeps the reveal running while the time scale is 0. A tweenTime of 0
            // or less skips the loop and sets 1 at once.
            timeElapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        meshRenderer.material.SetFloat( "_Reveal", 1f );
        yield return null;
    }
}
