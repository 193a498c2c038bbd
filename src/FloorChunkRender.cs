/*
 * Builds and keeps up to date the meshes for one square chunk of a tiled floor: a land mesh with
 * one quad per land or tunnel layer, separate water and marsh meshes, and vertical wall faces with
 * top and bottom fringe strips wherever the corner heights of neighbouring layers differ. Draw
 * fills the land mesh in one pass. AddFloorTileLayer and RemoveFloorTileLayer splice single quads
 * in and out. CustomUpdate applies queued per-layer changes, chosen by each layer's refresh flags,
 * to mesh data read back from the land mesh and to the chunk's own lists. The positions of quads
 * and walls are kept in dictionaries on the owning FloorRender, keyed by chunk uid plus layer uid
 * times 100000, so every removal shifts the stored indices of everything after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FloorChunkRender : BaseMonoBehaviour
{
	/// <summary>
	/// Mesh filters whose meshes Awake takes one by one; the land, wall, fringe, water and marsh
	/// meshes are each edited through these and through the matching colliders below.
	/// </summary>
	public MeshFilter landMeshFilter;

	public MeshFilter wallMeshFilter;

	public MeshFilter wallTopFringeMeshFilter;

	public MeshFilter wallBottomFringeMeshFilter;

	public MeshFilter waterMeshFilter;

	public MeshFilter waterMarshMeshFilter;

	public MeshRenderer waterMeshRnd;

	public Material gameWaterMat;

	public Material mapEditorWaterMat;

	/// <summary>
	/// Init gives each collider its matching mesh. After an edit, the code sets sharedMesh to null
	/// and then back so the collider takes up the changed geometry.
	/// </summary>
	[Header("Colliders")]
	public MeshCollider landCollider;

	public MeshCollider wallCollider;

	public MeshCollider waterCollider;

	public MeshCollider waterMarshCollider;

	/// <summary>
	/// Owning FloorRender; it holds the shared dictionaries that map chunk-plus-layer keys to quad
	/// and wall positions in this chunk's meshes and in other chunks' meshes.
	/// </summary>
	private FloorRender floor;

	/// <summary>
	/// Chunk id used as the low part of every dictionary key (uid + layer uid * 100000), so keys
	/// stay distinct only while chunk uids stay below 100000.
	/// </summary>
	public int uid;

	/// <summary>
	/// World size of one tile edge; corner x and z are the tile coordinate times this value, plus 0
	/// or 1.
	/// </summary>
	private float tileSize = 1f;

	/// <summary>
	/// Chunk size in tiles and the first world tile this chunk covers on each axis; Draw walks
	/// local coordinates from 0 (or -1) up to width (or width + 1), adding the offset to get world
	/// tiles.
	/// </summary>
	private int width;

	private int xOffset;

	private int height;

	private int yOffset;

	/// <summary>
	/// Set for a chunk at the far edge of the floor on that axis, so Draw adds no seam row past it.
	/// </summary>
	private bool isLastX;

	private bool isLastY;

	private const int FRINGE_ROWS = 4;

	private const int FRINGE_TOTAL_ROWS = 16;

	public const int LAND_NORMAL_ANGLE = 180;

	/// <summary>
	/// Per-instance meshes taken from the filters in Awake. The land mesh is both the render data
	/// and the source that CustomUpdate, AddFloorTileLayer and RemoveFloorTileLayer read back
	/// before editing.
	/// </summary>
	private Mesh landMesh;

	private Mesh waterMesh;

	private Mesh waterMarshMesh;

	private Mesh wallMesh;

	private Mesh wallTopFringeMesh;

	private Mesh wallBottomFringeMesh;

	/// <summary>
	/// Neighbour steps in the order the wall checks in CustomUpdate expect: index 0 is +y (wall
	/// side 0), 1 is -y (side 1), 2 is +x (side 2) and 3 is -x (side 3).
	/// </summary>
	private static List<FloorIntVector2> dirs = new List<FloorIntVector2>
	{
		new FloorIntVector2(0, 1),
		new FloorIntVector2(0, -1),
		new FloorIntVector2(1, 0),
		new FloorIntVector2(-1, 0)
	};

	/// <summary>
	/// False until Draw runs. CustomUpdate draws on its first call, and DrawWall does nothing
	/// unless this chunk has drawn, so walls are built only on top of a filled land mesh.
	/// </summary>
	private bool hasDrawn;

	/// <summary>
	/// Layer renders waiting for CustomUpdate. Because this is a set, a layer queued twice before
	/// an update is processed once. It is cleared at the end of each CustomUpdate that finds
	/// entries.
	/// </summary>
	private HashSet<FloorTileLayerRender> dirtyTileLayerRenderHash = new HashSet<FloorTileLayerRender>();

	/// <summary>
	/// Water quads live in these parallel lists, with four entries per quad in the vertex-sized
	/// lists and six in waterMeshTris. Each water layer render stores its own start in
	/// waterVertIndex and waterTriIndex, and -1 means it has no quad yet.
	/// </summary>
	private List<Vector3> waterMeshVerts = new List<Vector3>();

	private List<Color32> waterMeshColours = new List<Color32>();

	private List<Vector2> waterMeshUVs = new List<Vector2>();

	private List<Vector2> waterMeshUV3s = new List<Vector2>();

	private List<Vector2> waterMeshUV4s = new List<Vector2>();

	private List<Vector2> waterMeshUV5s = new List<Vector2>();

	private List<int> waterMeshTris = new List<int>();

	/// <summary>
	/// Marsh quads use the same layout as water and are tracked by waterMarshVertIndex and
	/// waterMarshTriIndex on each render.
	/// </summary>
	private List<Vector3> waterMarshMeshVerts = new List<Vector3>();

	private List<Color32> waterMarshMeshColours = new List<Color32>();

	private List<Vector2> waterMarshMeshUVs = new List<Vector2>();

	private List<Vector2> waterMarshMeshUV3s = new List<Vector2>();

	private List<Vector2> waterMarshMeshUV4s = new List<Vector2>();

	private List<Vector2> waterMarshMeshUV5s = new List<Vector2>();

	private List<int> waterMarshMeshTris = new List<int>();

	/// <summary>
	/// Wall lists hold six vertices and six triangle entries per wall face, with no shared
	/// vertices, so slot n covers entries n*6 to n*6+5 in every wall list.
	/// </summary>
	private List<Vector3> wallMeshVerts = new List<Vector3>();

	private List<Color32> wallMeshColours = new List<Color32>();

	private List<Vector2> wallMeshUVs = new List<Vector2>();

	private List<int> wallMeshTris = new List<int>();

	/// <summary>
	/// Top and bottom fringe lists use the same six-per-face layout. Each has its own slot numbers,
	/// stored in the FloorRender fringe dictionaries.
	/// </summary>
	private List<Vector3> wallTopFringeMeshVerts = new List<Vector3>();

	private List<Color32> wallTopFringeMeshColours = new List<Color32>();

	private List<Vector2> wallTopFringeMeshUVs = new List<Vector2>();

	private List<int> wallTopFringeMeshTris = new List<int>();

	private List<Vector3> wallBottomFringeMeshVerts = new List<Vector3>();

	private List<Color32> wallBottomFringeMeshColours = new List<Color32>();

	private List<Vector2> wallBottomFringeMeshUVs = new List<Vector2>();

	private List<int> wallBottomFringeMeshTris = new List<int>();

	/// <summary>
	/// Every layer render this chunk knows of; removals walk it to find other layers whose stored
	/// indices must shift down.
	/// </summary>
	private List<FloorTileLayerRender> tileLayerRenders = new List<FloorTileLayerRender>();

	public enum FloorDisplayMode
	{
		NORMAL,
		CONTOUR
	}

	/// <summary>
	/// Reading MeshFilter.mesh gives each filter its own mesh instance, so edits here do not reach
	/// other objects that share the asset mesh. The counter tracks how many chunk renders have been
	/// created.
	/// </summary>
	private void Awake()
	{
		landMesh = landMeshFilter.mesh;
		wallMesh = wallMeshFilter.mesh;
		wallTopFringeMesh = wallTopFringeMeshFilter.mesh;
		wallBottomFringeMesh = wallBottomFringeMeshFilter.mesh;
		waterMesh = waterMeshFilter.mesh;
		waterMarshMesh = waterMarshMeshFilter.mesh;
		Game.debugFloorChunkRenderCreation++;
	}

	/// <summary>
	/// Counts finalised chunk renders. The finaliser runs at garbage collection time, not when the
	/// game object is destroyed.
	/// </summary>
	~FloorChunkRender()
	{
		Game.debugFloorChunkRenderRemoved++;
	}

	/// <summary>
	/// Must run after Awake, because it hands the meshes fetched there to the colliders. The chunk
	/// is square: chunkSize sets both width and height.
	/// </summary>
	public void Init(FloorRender floor, FloorData floorData, int uid, int chunkSize, int xOffset, int yOffset, bool isLastX, bool isLastY)
	{
		this.floor = floor;
		this.uid = uid;
		width = chunkSize;
		height = chunkSize;
		this.xOffset = xOffset;
		this.yOffset = yOffset;
		this.isLastX = isLastX;
		this.isLastY = isLastY;
		landCollider.sharedMesh = landMesh;
		wallCollider.sharedMesh = wallMesh;
		waterCollider.sharedMesh = waterMesh;
		waterMarshCollider.sharedMesh = waterMarshMesh;
		// The water renderer gets the map editor material only in MAP_EDITOR mode; every other
		// mode uses the game material.
		waterMeshRnd.sharedMaterial = ((Game.instance.mode != Game.Mode.MAP_EDITOR) ? gameWaterMat : mapEditorWaterMat);
	}

	/// <summary>
	/// Returns the live list rather than a copy, so removal code can walk another chunk's layers
	/// and adjust their stored indices.
	/// </summary>
	private List<FloorTileLayerRender> GetTileLayerRenders()
	{
		return tileLayerRenders;
	}

	/// <summary>
	/// Builds the whole land mesh from scratch, with one quad per land or tunnel layer of every
	/// tile in range, written into fresh arrays and handed to the mesh at the end. Water and marsh
	/// layers are refreshed and flagged but get no land quad. Each quad's start vertex and triangle
	/// index are stored in the FloorRender dictionaries so later edits can find it. It runs once,
	/// through the hasDrawn check in CustomUpdate; tileLayerRenders is appended to, not cleared.
	/// </summary>
	public void Draw()
	{
		int vertCount = 0;
		int triCount = 0;
		int maxX = width;
		int maxY = height;
		int minX = 0;
		int minY = 0;
		// With seam fixing on, the range grows by one tile on each inner side so that the border
		// row of a neighbouring chunk is drawn here too. Example: chunkSize 16, xOffset 16 and not
		// the last chunk gives minX -1 and maxX 17, which is 18 columns. A chunk at offset 0 gets
		// no column at -1, and the last chunk gets no column at width.
		if (FloorRender.isFixSeams)
		{
			maxX = width + ((!isLastX) ? 1 : 0);
			maxY = height + ((!isLastY) ? 1 : 0);
			minX = ((xOffset != 0) ? (-1) : 0);
			minY = ((yOffset != 0) ? (-1) : 0);
		}
		// Arrays are sized for one quad per tile position, with 4 vertices and 6 triangle indices
		// each. The 18 by 18 range above gives 324 tiles, 1296 vertices and 1944 indices. Slots
		// left unused when layers are skipped stay zero, giving zero-area triangles on vertex 0.
		int tileCount = (maxX - minX) * (maxY - minY);
		Vector3[] verts = new Vector3[tileCount * 4];
		Color32[] colours = new Color32[tileCount * 4];
		Vector2[] baseUVs = new Vector2[tileCount * 4];
		Vector2[] terrainUVs = new Vector2[tileCount * 4];
		Vector2[] overlayUVs = new Vector2[tileCount * 4];
		Vector2[] ownerHighlightUVs = new Vector2[tileCount * 4];
		Vector2[] ownerColourUVs = new Vector2[tileCount * 4];
		int[] tris = new int[tileCount * 6];
		FloorData floorData = Game.instance.floorData;
		for (int localX = minX; localX < maxX; localX++)
		{
			for (int localY = minY; localY < maxY; localY++)
			{
				int x = xOffset + localX;
				int y = yOffset + localY;
				// Every layer of the tile is considered, so a tile with several drawn land or
				// tunnel layers gets several quads.
				foreach (FloorTileLayer layer in floorData.GetFloorTile(x, y).layers)
				{
					// Seam tiles outside the chunk (local -1, width or height) contribute only
					// LAND layers; their other layers are drawn by the neighbouring chunk.
					if ((localX == -1 || localX == width || localY == -1 || localY == height) && layer.type != FloorTileLayer.Type.LAND)
					{
						continue;
					}
					FloorTileLayerRender floorTileLayerRender;
					// Layers with no render object in the FloorRender are skipped entirely and are
					// not added to tileLayerRenders.
					if (!floor.TryGetFloorTileLayerRender(layer, out floorTileLayerRender))
					{
						continue;
					}
					// Added before the validity check, so layers that are not drawn are still
					// listed and still take part in index fix-ups during removals.
					tileLayerRenders.Add(floorTileLayerRender);
					if (!FloorRender.IsValidDraw(floorTileLayerRender.tileLayer))
					{
						continue;
					}
					// Refresh and the terrain flag come before the water/marsh split, so water and
					// marsh layers are flagged too, even though their quads are built in
					// CustomUpdate.
					floorTileLayerRender.RefreshFloor();
					floorTileLayerRender.refreshTypes |= FloorTileLayerRender.RefreshTypes.TERRAIN;
					if (floorTileLayerRender.tileLayer.type == FloorTileLayer.Type.WATER || floorTileLayerRender.tileLayer.type == FloorTileLayer.Type.MARSH)
					{
						continue;
					}
					// Example: chunk uid 12 and layer uid 345 give key 34500012. The starts are
					// stored before the quad is written, so they equal the current counts.
					int key = this.uid + layer.uid * 100000;
					floor.chunkRenderFloorTileLayerRenderVertIndicesDict[key] = vertCount;
					floor.chunkRenderFloorTileLayerRenderTriIndicesDict[key] = triCount;
					// The log fires once vertCount reaches the array length, which can only happen
					// when more quads are written than there are tile positions. It prints both
					// numbers and the layer before the writes below.
					if (vertCount >= verts.Length)
					{
						Debug.LogFormat("[TUNNEL BUG] 3A mVerts.Length: {0}, count: {1}", verts.Length, vertCount);
						Debug.LogFormat("[TUNNEL BUG] 3B OOPS: {0}, UID: {1}", floorTileLayerRender.tileLayer, this.uid);
					}
					float[] yOffsets;
					// A stored per-corner offset for this chunk and layer is added to the layer
					// height before scaling. Corners follow one layout everywhere: 0 at (x, y+1),
					// 1 at (x+1, y+1), 2 at (x, y) and 3 at (x+1, y), with tile y stored in world
					// z.
					if (floor.chunkRenderFloorTileLayerRenderYOffsetsDict.TryGetValue(this.uid + floorTileLayerRender.tileLayer.uid * 100000, out yOffsets))
					{
						verts[vertCount] = new Vector3(0f + tileSize * x, (floorTileLayerRender.tileLayer.renderUpperHeightData[0] + yOffsets[0]) * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
						verts[vertCount + 1] = new Vector3(1f + tileSize * x, (floorTileLayerRender.tileLayer.renderUpperHeightData[1] + yOffsets[1]) * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
						verts[vertCount + 2] = new Vector3(0f + tileSize * x, (floorTileLayerRender.tileLayer.renderUpperHeightData[2] + yOffsets[2]) * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
						verts[vertCount + 3] = new Vector3(1f + tileSize * x, (floorTileLayerRender.tileLayer.renderUpperHeightData[3] + yOffsets[3]) * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
					}
					else
					{
						verts[vertCount] = new Vector3(0f + tileSize * x, floorTileLayerRender.tileLayer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
						verts[vertCount + 1] = new Vector3(1f + tileSize * x, floorTileLayerRender.tileLayer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
						verts[vertCount + 2] = new Vector3(0f + tileSize * x, floorTileLayerRender.tileLayer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
						verts[vertCount + 3] = new Vector3(1f + tileSize * x, floorTileLayerRender.tileLayer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
					}
					// Each Pop call fills this quad's four entries in its array, starting at
					// vertCount.
					floorTileLayerRender.PopColour(ref colours, vertCount, true);
					floorTileLayerRender.PopBaseUVs(ref baseUVs, vertCount);
					floorTileLayerRender.PopTerrainUVs(ref terrainUVs, vertCount);
					floorTileLayerRender.PopOverlayUVs(ref overlayUVs, vertCount);
					floorTileLayerRender.PopOwnerHighlightUVs(ref ownerHighlightUVs, vertCount);
					floorTileLayerRender.PopOwnerColourUVs(ref ownerColourUVs, vertCount);
					// Two triangles, (0,1,2) and (2,1,3) relative to the quad start, share the
					// diagonal from corner 1 to corner 2. Every quad added in this class uses the
					// same winding.
					tris[triCount] = vertCount;
					tris[triCount + 1] = vertCount + 1;
					tris[triCount + 2] = vertCount + 2;
					tris[triCount + 3] = vertCount + 2;
					tris[triCount + 4] = vertCount + 1;
					tris[triCount + 5] = vertCount + 3;
					vertCount += 4;
					triCount += 6;
				}
			}
		}
		// Vertices go in first so that the UV and colour arrays set next match the new vertex
		// count.
		landMesh.vertices = verts;
		landMesh.uv = baseUVs;
		landMesh.uv2 = terrainUVs;
		landMesh.uv3 = overlayUVs;
		landMesh.uv4 = ownerHighlightUVs;
		landMesh.uv5 = ownerColourUVs;
		landMesh.SetTriangles(tris, 0);
		landMesh.colors32 = colours;
		// Normals come from NormalSolver with a 180 degree threshold; CustomUpdate makes the same
		// call after moving land vertices.
		NormalSolver.RecalculateNormals(landMesh, ref verts, 180f);
		landMesh.RecalculateBounds();
		hasDrawn = true;
	}

	/// <summary>
	/// Registers a layer render with this chunk and queues it as dirty. For a drawn land or tunnel
	/// layer, it also appends the layer's quad to the end of the land mesh: all channels are copied
	/// out, four vertices and six indices are added, and everything is written back. The terrain,
	/// floor and fog flags set here make the next CustomUpdate rewrite the quad in place and build
	/// its walls. Water and marsh layers return after being flagged, and their quads are created by
	/// CustomUpdate.
	/// </summary>
	public void AddFloorTileLayer(FloorTileLayerRender tileLayerRender)
	{
		tileLayerRenders.Add(tileLayerRender);
		tileLayerRender.RegisterFloorChunk(this);
		dirtyTileLayerRenderHash.Add(tileLayerRender);
		// Layers that are not drawn stay registered and queued but get no flags and no quad.
		if (!FloorRender.IsValidDraw(tileLayerRender.tileLayer))
		{
			return;
		}
		tileLayerRender.refreshTypes |= FloorTileLayerRender.RefreshTypes.TERRAIN;
		tileLayerRender.refreshTypes |= FloorTileLayerRender.RefreshTypes.FLOOR;
		tileLayerRender.refreshTypes |= FloorTileLayerRender.RefreshTypes.FOG_OF_WAR;
		int x = tileLayerRender.tileLayer.coord.x;
		int y = tileLayerRender.tileLayer.coord.y;
		// The corners are computed before the water/marsh return; for those types they go unused.
		Vector3 corner0 = new Vector3(0f + tileSize * x, tileLayerRender.tileLayer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
		Vector3 corner1 = new Vector3(1f + tileSize * x, tileLayerRender.tileLayer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * y);
		Vector3 corner2 = new Vector3(0f + tileSize * x, tileLayerRender.tileLayer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
		Vector3 corner3 = new Vector3(1f + tileSize * x, tileLayerRender.tileLayer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * y);
		if (tileLayerRender.tileLayer.type == FloorTileLayer.Type.WATER || tileLayerRender.tileLayer.type == FloorTileLayer.Type.MARSH)
		{
			return;
		}
		// All channels are copied out so the new quad can be appended at the end, which means a
		// full copy of the mesh data on every call.
		List<Vector3> verts = new List<Vector3>(landMesh.vertices);
		List<Vector2> baseUVs = new List<Vector2>(landMesh.uv);
		List<Vector2> terrainUVs = new List<Vector2>(landMesh.uv2);
		List<Vector2> overlayUVs = new List<Vector2>(landMesh.uv3);
		List<Vector2> ownerHighlightUVs = new List<Vector2>(landMesh.uv4);
		List<Vector2> ownerColourUVs = new List<Vector2>(landMesh.uv5);
		List<Color32> colours = new List<Color32>(landMesh.colors32);
		List<int> tris = new List<int>(landMesh.GetTriangles(0));
		int key = this.uid + tileLayerRender.tileLayer.uid * 100000;
		// The quad starts at the current vertex count, so no other quad's stored index changes.
		// Example: 40 vertices and 60 indices before the call put the quad at vertices 40 to 43
		// and indices 60 to 65.
		floor.chunkRenderFloorTileLayerRenderVertIndicesDict[key] = verts.Count;
		floor.chunkRenderFloorTileLayerRenderTriIndicesDict[key] = tris.Count;
		verts.Add(corner0);
		verts.Add(corner1);
		verts.Add(corner2);
		verts.Add(corner3);
		// Index -1 is passed for a quad being appended, in step with the four vertices just added.
		// Here RefreshFloor runs after the Pop calls, whereas Draw runs it before them.
		tileLayerRender.PopColour(ref colours, -1);
		tileLayerRender.PopBaseUVs(ref baseUVs, -1);
		tileLayerRender.PopTerrainUVs(ref terrainUVs, -1);
		tileLayerRender.PopOverlayUVs(ref overlayUVs, -1);
		tileLayerRender.PopOwnerHighlightUVs(ref ownerHighlightUVs, -1);
		tileLayerRender.PopOwnerColourUVs(ref ownerColourUVs, -1);
		tileLayerRender.RefreshFloor();
		// Reads back the start just stored under the same key, so it equals the vertex count
		// before the append.
		int vertIndex = floor.chunkRenderFloorTileLayerRenderVertIndicesDict[this.uid + tileLayerRender.tileLayer.uid * 100000];
		tris.Add(vertIndex);
		tris.Add(vertIndex + 1);
		tris.Add(vertIndex + 2);
		tris.Add(vertIndex + 2);
		tris.Add(vertIndex + 1);
		tris.Add(vertIndex + 3);
		landMesh.SetVertices(verts);
		landMesh.SetUVs(0, baseUVs);
		landMesh.SetUVs(1, terrainUVs);
		landMesh.SetUVs(2, overlayUVs);
		landMesh.SetUVs(3, ownerHighlightUVs);
		landMesh.SetUVs(4, ownerColourUVs);
		landMesh.SetColors(colours);
		// The false argument skips the bounds calculation inside SetTriangles; RecalculateBounds
		// runs explicitly below.
		landMesh.SetTriangles(tris, 0, false);
		landMesh.RecalculateNormals();
		landMesh.RecalculateBounds();
		// Setting sharedMesh to null and then back makes the collider take up the changed land
		// mesh.
		landCollider.sharedMesh = null;
		landCollider.sharedMesh = landMesh;
	}

	/// <summary>
	/// Takes a layer render out of this chunk and deletes its geometry. A water or marsh layer
	/// loses its quad from this chunk's lists. Any other type loses its walls in each chunk that
	/// holds it, and its land quad in this chunk. Each deletion shifts later entries down by 4
	/// (quads) or 6 (walls), so the code subtracts that amount from later triangle indices and from
	/// the stored starts of every other layer placed after it.
	/// </summary>
	public void RemoveFloorTileLayer(FloorTileLayerRender tileLayerRender)
	{
		tileLayerRenders.Remove(tileLayerRender);
		dirtyTileLayerRenderHash.Remove(tileLayerRender);
		switch (tileLayerRender.tileLayer.type)
		{
		case FloorTileLayer.Type.WATER:
		{
			// Four RemoveAt calls at the same index delete the quad's four consecutive entries,
			// because each removal shifts the next entry into that position.
			int waterVertIndex = tileLayerRender.waterVertIndex;
			int remaining = 4;
			while (remaining-- > 0)
			{
				waterMeshVerts.RemoveAt(waterVertIndex);
				waterMeshColours.RemoveAt(waterVertIndex);
				waterMeshUVs.RemoveAt(waterVertIndex);
				waterMeshUV3s.RemoveAt(waterVertIndex);
				waterMeshUV4s.RemoveAt(waterVertIndex);
				waterMeshUV5s.RemoveAt(waterVertIndex);
			}
			remaining = 6;
			while (remaining-- > 0)
			{
				waterMeshTris.RemoveAt(tileLayerRender.waterTriIndex);
			}
			// Triangle entries after the six removed ones point to vertices that have all moved
			// down by four. Example: quads at vertices 0, 4 and 8 with triangles at 0, 6 and 12;
			// removing the middle quad leaves the last one at vertices 4 to 7 and indices 6 to 11.
			for (int j = tileLayerRender.waterTriIndex; j < waterMeshTris.Count; j++)
			{
				waterMeshTris[j] -= 4;
			}
			// Start indices of other water layers after the removed quad are shifted in every
			// chunk that holds this layer, not only in this one.
			foreach (FloorChunkRender chunkRender in tileLayerRender.floorChunkRenders)
			{
				List<FloorTileLayerRender> chunkTileLayerRenders = chunkRender.GetTileLayerRenders();
				int count = chunkTileLayerRenders.Count;
				for (int l = 0; l < count; l++)
				{
					FloorTileLayerRender floorTileLayerRender = chunkTileLayerRenders[l];
					// Only indices past the removed quad move; -1 marks a layer with no water quad
					// and is left alone.
					if (floorTileLayerRender.waterVertIndex > -1 && floorTileLayerRender.waterVertIndex > tileLayerRender.waterVertIndex)
					{
						floorTileLayerRender.waterVertIndex -= 4;
					}
					if (floorTileLayerRender.waterTriIndex > -1 && floorTileLayerRender.waterTriIndex > tileLayerRender.waterTriIndex)
					{
						floorTileLayerRender.waterTriIndex -= 6;
					}
				}
			}
			// Clear comes first so the vertex count can shrink without clashing with the old
			// triangle list.
			waterMesh.Clear();
			waterMesh.SetVertices(waterMeshVerts);
			waterMesh.SetColors(waterMeshColours);
			// Water channel layout: base UVs in 0, owner colour in 1, overlay in 2 and owner
			// highlight in 3. The land mesh instead puts terrain UVs in 1 and owner colour in 4.
			waterMesh.SetUVs(0, waterMeshUVs);
			waterMesh.SetUVs(2, waterMeshUV3s);
			waterMesh.SetUVs(3, waterMeshUV4s);
			waterMesh.SetUVs(1, waterMeshUV5s);
			waterMesh.SetTriangles(waterMeshTris, 0, false);
			waterMesh.RecalculateNormals();
			waterMesh.RecalculateBounds();
			waterCollider.sharedMesh = null;
			waterCollider.sharedMesh = waterMesh;
			break;
		}
		// Same steps as the water case, applied to the marsh lists and the waterMarsh indices.
		case FloorTileLayer.Type.MARSH:
		{
			int waterMarshVertIndex = tileLayerRender.waterMarshVertIndex;
			int remaining = 4;
			while (remaining-- > 0)
			{
				waterMarshMeshVerts.RemoveAt(waterMarshVertIndex);
				waterMarshMeshColours.RemoveAt(waterMarshVertIndex);
				waterMarshMeshUVs.RemoveAt(waterMarshVertIndex);
				waterMarshMeshUV3s.RemoveAt(waterMarshVertIndex);
				waterMarshMeshUV4s.RemoveAt(waterMarshVertIndex);
				waterMarshMeshUV5s.RemoveAt(waterMarshVertIndex);
			}
			remaining = 6;
			while (remaining-- > 0)
			{
				waterMarshMeshTris.RemoveAt(tileLayerRender.waterMarshTriIndex);
			}
			for (int m = tileLayerRender.waterMarshTriIndex; m < waterMarshMeshTris.Count; m++)
			{
				waterMarshMeshTris[m] -= 4;
			}
			foreach (FloorChunkRender chunkRender in tileLayerRender.floorChunkRenders)
			{
				List<FloorTileLayerRender> chunkTileLayerRenders = chunkRender.GetTileLayerRenders();
				int count = chunkTileLayerRenders.Count;
				for (int n = 0; n < count; n++)
				{
					FloorTileLayerRender floorTileLayerRender = chunkTileLayerRenders[n];
					if (floorTileLayerRender.waterMarshVertIndex > -1 && floorTileLayerRender.waterMarshVertIndex > tileLayerRender.waterMarshVertIndex)
					{
						floorTileLayerRender.waterMarshVertIndex -= 4;
					}
					if (floorTileLayerRender.waterMarshTriIndex > -1 && floorTileLayerRender.waterMarshTriIndex > tileLayerRender.waterMarshTriIndex)
					{
						floorTileLayerRender.waterMarshTriIndex -= 6;
					}
				}
			}
			waterMarshMesh.Clear();
			waterMarshMesh.SetVertices(waterMarshMeshVerts);
			waterMarshMesh.SetColors(waterMarshMeshColours);
			waterMarshMesh.SetUVs(0, waterMarshMeshUVs);
			waterMarshMesh.SetUVs(2, waterMarshMeshUV3s);
			waterMarshMesh.SetUVs(3, waterMarshMeshUV4s);
			waterMarshMesh.SetUVs(1, waterMarshMeshUV5s);
			waterMarshMesh.SetTriangles(waterMarshMeshTris, 0, false);
			waterMarshMesh.RecalculateNormals();
			waterMarshMesh.RecalculateBounds();
			waterMarshCollider.sharedMesh = null;
			waterMarshCollider.sharedMesh = waterMarshMesh;
			break;
		}
		default:
		{
			// Walls for this layer can sit in several chunks. For each chunk, every side whose
			// slot is above -1 is removed through RemoveWall on that chunk's lists.
			foreach (FloorChunkRender floorChunkRender in tileLayerRender.floorChunkRenders)
			{
				int[] wallIndices;
				if (!floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(floorChunkRender.uid + tileLayerRender.tileLayer.uid * 100000, out wallIndices))
				{
					continue;
				}
				if (wallIndices[0] > -1)
				{
					RemoveWall(tileLayerRender, floorChunkRender, 0);
				}
				if (wallIndices[1] > -1)
				{
					RemoveWall(tileLayerRender, floorChunkRender, 1);
				}
				if (wallIndices[2] > -1)
				{
					RemoveWall(tileLayerRender, floorChunkRender, 2);
				}
				if (wallIndices[3] > -1)
				{
					RemoveWall(tileLayerRender, floorChunkRender, 3);
				}
			}
			wallMesh.SetTriangles(wallMeshTris, 0, false);
			wallMesh.SetVertices(wallMeshVerts);
			wallMesh.SetUVs(0, wallMeshUVs);
			wallMesh.SetColors(wallMeshColours);
			wallMesh.RecalculateNormals();
			wallMesh.RecalculateBounds();
			// The wall collider gets the mesh back only while walls remain; otherwise it is left
			// with no mesh.
			wallCollider.sharedMesh = null;
			if (wallMeshVerts.Count > 0)
			{
				wallCollider.sharedMesh = wallMesh;
			}
			wallTopFringeMesh.SetTriangles(wallTopFringeMeshTris, 0, false);
			wallTopFringeMesh.SetVertices(wallTopFringeMeshVerts);
			wallTopFringeMesh.SetUVs(0, wallTopFringeMeshUVs);
			wallTopFringeMesh.SetColors(wallTopFringeMeshColours);
			wallTopFringeMesh.RecalculateNormals();
			wallTopFringeMesh.RecalculateBounds();
			wallBottomFringeMesh.SetTriangles(wallBottomFringeMeshTris, 0, false);
			wallBottomFringeMesh.SetVertices(wallBottomFringeMeshVerts);
			wallBottomFringeMesh.SetUVs(0, wallBottomFringeMeshUVs);
			wallBottomFringeMesh.SetColors(wallBottomFringeMeshColours);
			wallBottomFringeMesh.RecalculateNormals();
			wallBottomFringeMesh.RecalculateBounds();
			// Removing the land quad needs the layer's key in both index dictionaries, since a
			// missing key throws. The mesh channels are copied out, and four vertex entries and
			// six indices are removed at the stored positions.
			List<Vector3> verts = new List<Vector3>(landMesh.vertices);
			List<Vector2> baseUVs = new List<Vector2>(landMesh.uv);
			List<Vector2> terrainUVs = new List<Vector2>(landMesh.uv2);
			List<Vector2> overlayUVs = new List<Vector2>(landMesh.uv3);
			List<Vector2> ownerHighlightUVs = new List<Vector2>(landMesh.uv4);
			List<Vector2> ownerColourUVs = new List<Vector2>(landMesh.uv5);
			List<Color32> colours = new List<Color32>(landMesh.colors32);
			List<int> tris = new List<int>(landMesh.triangles);
			int key = this.uid + tileLayerRender.tileLayer.uid * 100000;
			int vertIndex = floor.chunkRenderFloorTileLayerRenderVertIndicesDict[key];
			int triIndex = floor.chunkRenderFloorTileLayerRenderTriIndicesDict[key];
			int remaining = 4;
			while (remaining-- > 0)
			{
				verts.RemoveAt(vertIndex);
				colours.RemoveAt(vertIndex);
				baseUVs.RemoveAt(vertIndex);
				terrainUVs.RemoveAt(vertIndex);
				overlayUVs.RemoveAt(vertIndex);
				ownerHighlightUVs.RemoveAt(vertIndex);
				ownerColourUVs.RemoveAt(vertIndex);
			}
			remaining = 6;
			while (remaining-- > 0)
			{
				tris.RemoveAt(triIndex);
			}
			// Same shift as for water: every index after the six removed ones drops by 4.
			for (int i = triIndex; i < tris.Count; i++)
			{
				tris[i] -= 4;
			}
			// Layers listed in this chunk whose quad starts after the removed one move down by 4
			// vertices and 6 indices. The removed layer was already taken off tileLayerRenders, so
			// its own entries are not touched and stay in the dictionaries.
			foreach (FloorTileLayerRender otherRender in tileLayerRenders)
			{
				int otherKey = this.uid + otherRender.tileLayer.uid * 100000;
				int otherVertIndex;
				if (floor.chunkRenderFloorTileLayerRenderVertIndicesDict.TryGetValue(otherKey, out otherVertIndex) && otherVertIndex > vertIndex)
				{
					floor.chunkRenderFloorTileLayerRenderVertIndicesDict[otherKey] = otherVertIndex - 4;
					floor.chunkRenderFloorTileLayerRenderTriIndicesDict[otherKey] -= 6;
				}
			}
			landMesh.SetTriangles(tris, 0, false);
			landMesh.SetVertices(verts);
			landMesh.SetUVs(0, baseUVs);
			landMesh.SetUVs(1, terrainUVs);
			landMesh.SetUVs(2, overlayUVs);
			landMesh.SetUVs(3, ownerHighlightUVs);
			landMesh.SetUVs(4, ownerColourUVs);
			landMesh.SetColors(colours);
			landMesh.RecalculateNormals();
			landMesh.RecalculateBounds();
			landCollider.sharedMesh = null;
			landCollider.sharedMesh = landMesh;
			break;
		}
		}
	}

	/// <summary>
	/// Applies all queued layer changes to this chunk in one pass. On its first call it draws the
	/// land mesh. It then reads the land mesh into shared scratch lists and updates quad positions,
	/// walls, UVs and colours for each layer according to its refresh flags. Only the mesh channels
	/// whose flags were seen are written back. Wall and fringe meshes are rebuilt for every chunk
	/// whose walls changed, and water or marsh meshes when any of their layers did. With isDebug
	/// set, timings are logged.
	/// </summary>
	public void CustomUpdate(bool isDebug = false)
	{
		float updateStartTime = Time.realtimeSinceStartup;
		// The first call builds the full land mesh before any queued edits are applied, so the
		// stored quad indices read below already exist.
		if (!hasDrawn)
		{
			float drawStartTime = Time.realtimeSinceStartup;
			Draw();
			if (isDebug)
			{
				Debug.LogFormat("TOOK - FloorChunkRender.Draw() : {0}", Time.realtimeSinceStartup - drawStartTime);
			}
			if (isDebug)
			{
				Debug.LogFormat("TOOK - dirtyTileLayerRenders : {0}", dirtyTileLayerRenderHash.Count);
			}
		}
		// With nothing queued, no mesh is touched.
		if (dirtyTileLayerRenderHash.Count <= 0)
		{
			return;
		}
		// The scratch lists come from ReusableData and are shared, so each one is cleared here
		// before being filled from the land mesh.
		ReusableData.tempVertices.Clear();
		landMesh.GetVertices(ReusableData.tempVertices);
		List<Vector3> tempVertices = ReusableData.tempVertices;
		ReusableData.tempTriangleList1.Clear();
		List<int> tempTriangleList = ReusableData.tempTriangleList1;
		landMesh.GetTriangles(tempTriangleList, 0);
		ReusableData.tempUVs.Clear();
		ReusableData.tempUV2s.Clear();
		ReusableData.tempUV3s.Clear();
		ReusableData.tempUV4s.Clear();
		ReusableData.tempUV5s.Clear();
		ReusableData.tempColors.Clear();
		landMesh.GetUVs(0, ReusableData.tempUVs);
		List<Vector2> tempUVs = ReusableData.tempUVs;
		landMesh.GetUVs(1, ReusableData.tempUV2s);
		List<Vector2> tempUV2s = ReusableData.tempUV2s;
		landMesh.GetUVs(2, ReusableData.tempUV3s);
		List<Vector2> tempUV3s = ReusableData.tempUV3s;
		landMesh.GetUVs(3, ReusableData.tempUV4s);
		List<Vector2> tempUV4s = ReusableData.tempUV4s;
		landMesh.GetUVs(4, ReusableData.tempUV5s);
		List<Vector2> tempUV5s = ReusableData.tempUV5s;
		landMesh.GetColors(ReusableData.tempColors);
		List<Color32> tempColors = ReusableData.tempColors;
		// Flags gathered across all dirty layers decide which mesh channels are written back after
		// the loop.
		bool floorChanged = false;
		bool terrainChanged = false;
		bool fogChanged = false;
		bool waterChanged = false;
		bool marshChanged = false;
		// Collects every chunk whose wall or fringe lists changed, so each one has its wall meshes
		// rebuilt once at the end, even when several layers touched it.
		HashSet<FloorChunkRender> tempFloorChunkRenderHash = ReusableData.tempFloorChunkRenderHash;
		tempFloorChunkRenderHash.Clear();
		foreach (FloorTileLayerRender dirtyTileLayerRender in dirtyTileLayerRenderHash)
		{
			// Fog or owner changes update opacity first. For water and marsh layers this alone
			// marks their mesh for rebuild, even when the layer is then skipped as not drawn.
			if ((dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.FOG_OF_WAR) == FloorTileLayerRender.RefreshTypes.FOG_OF_WAR || (dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.OWNER) == FloorTileLayerRender.RefreshTypes.OWNER)
			{
				dirtyTileLayerRender.UpdateOpacity();
				if (dirtyTileLayerRender.tileLayer.type == FloorTileLayer.Type.WATER)
				{
					waterChanged = true;
				}
				else if (dirtyTileLayerRender.tileLayer.type == FloorTileLayer.Type.MARSH)
				{
					marshChanged = true;
				}
			}
			if (!FloorRender.IsValidDraw(dirtyTileLayerRender.tileLayer))
			{
				continue;
			}
			// Terrain or fog changes recompute the layer's four corners; CheckOccupierHeightChange
			// runs before the corners are read.
			if ((dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.TERRAIN) == FloorTileLayerRender.RefreshTypes.TERRAIN || (dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.FOG_OF_WAR) == FloorTileLayerRender.RefreshTypes.FOG_OF_WAR)
			{
				terrainChanged = true;
				dirtyTileLayerRender.CheckOccupierHeightChange();
				Vector3 corner0 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
				Vector3 corner1 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
				Vector3 corner2 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
				Vector3 corner3 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
				switch (dirtyTileLayerRender.tileLayer.type)
				{
				case FloorTileLayer.Type.LAND:
				case FloorTileLayer.Type.TUNNEL:
				{
					// Land and tunnel quads are moved in place in the scratch vertex list, using
					// the same optional per-corner offset as Draw. The key must exist in the
					// vertex index dictionary, which holds only for layers with a land quad in
					// this chunk.
					float[] yOffsets;
					if (floor.chunkRenderFloorTileLayerRenderYOffsetsDict.TryGetValue(uid + dirtyTileLayerRender.tileLayer.uid * 100000, out yOffsets))
					{
						corner0 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] + yOffsets[0]) * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner1 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, (dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] + yOffsets[1]) * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner2 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, (dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] + yOffsets[2]) * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner3 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, (dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] + yOffsets[3]) * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
					}
					else
					{
						corner0 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner1 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner2 = new Vector3(0f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
						corner3 = new Vector3(1f + tileSize * dirtyTileLayerRender.tileLayer.coord.x, dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * dirtyTileLayerRender.tileLayer.coord.y);
					}
					int key = this.uid + dirtyTileLayerRender.tileLayer.uid * 100000;
					int vertIndex = floor.chunkRenderFloorTileLayerRenderVertIndicesDict[key];
					tempVertices[vertIndex] = corner0;
					tempVertices[vertIndex + 1] = corner1;
					tempVertices[vertIndex + 2] = corner2;
					tempVertices[vertIndex + 3] = corner3;
					// Each of the four neighbours is compared edge to edge. For dirIndex 0 (+y),
					// this layer's corners 0 and 1 face the neighbour's corners 2 and 3. If either
					// of ours is higher, this layer gets wall side 0; otherwise any side-0 wall is
					// removed. If either is lower, the neighbour gets wall side 1 facing back;
					// otherwise its side-1 wall is removed. When the edge heights cross, both
					// tests pass and both walls are drawn.
					for (int dirIndex = 0; dirIndex < 4; dirIndex++)
					{
						FloorIntVector2 neighbourCoord = dirtyTileLayerRender.tileLayer.coord.Add(dirs[dirIndex]);
						FloorTile floorTile = Game.instance.floorData.GetFloorTile(neighbourCoord);
						// A missing neighbour tile, such as one off the floor, gets no wall
						// checks.
						if (floorTile == null)
						{
							continue;
						}
						// Every drawn land or tunnel layer of the neighbour tile is compared, from
						// the top layer down; water and marsh layers never produce walls.
						for (int layerIndex = floorTile.layers.Count - 1; layerIndex >= 0; layerIndex--)
						{
							FloorTileLayer floorTileLayer = floorTile.layers[layerIndex];
							if (!FloorRender.IsValidDraw(floorTileLayer) || floorTileLayer.type == FloorTileLayer.Type.WATER || floorTileLayer.type == FloorTileLayer.Type.MARSH)
							{
								continue;
							}
							// Example: our corners 0 and 1 at 5 and 5 against the neighbour's
							// corners 2 and 3 at 3 and 3. The first test draws wall 0 from height
							// 5 down to 3, and the second finds nothing lower, so any side-1 wall
							// on the neighbour is removed.
							if (dirIndex == 0)
							{
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] > floorTileLayer.renderUpperHeightData[2] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] > floorTileLayer.renderUpperHeightData[3])
								{
									DrawWall(dirtyTileLayerRender, floorTileLayer, 0);
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + dirtyTileLayerRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[0] > -1)
										{
											RemoveWall(dirtyTileLayerRender, chunkRender, 0);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
								// The neighbour's render is used without a null check, so every
								// drawn neighbour layer needs a render in the FloorRender.
								FloorTileLayerRender neighbourRender = floor.GetFloorTileLayerRender(floorTileLayer);
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] < floorTileLayer.renderUpperHeightData[2] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] < floorTileLayer.renderUpperHeightData[3])
								{
									DrawWall(neighbourRender, dirtyTileLayerRender.tileLayer, 1);
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + neighbourRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[1] > -1)
										{
											RemoveWall(neighbourRender, chunkRender, 1);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
							}
							else if (dirIndex == 1)
							{
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] > floorTileLayer.renderUpperHeightData[0] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] > floorTileLayer.renderUpperHeightData[1])
								{
									DrawWall(dirtyTileLayerRender, floorTileLayer, 1);
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + dirtyTileLayerRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[1] > -1)
										{
											RemoveWall(dirtyTileLayerRender, chunkRender, 1);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
								FloorTileLayerRender neighbourRender = floor.GetFloorTileLayerRender(floorTileLayer);
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] < floorTileLayer.renderUpperHeightData[0] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] < floorTileLayer.renderUpperHeightData[1])
								{
									DrawWall(neighbourRender, dirtyTileLayerRender.tileLayer, 0);
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + neighbourRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[0] > -1)
										{
											RemoveWall(neighbourRender, chunkRender, 0);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
							}
							else if (dirIndex == 2)
							{
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] > floorTileLayer.renderUpperHeightData[0] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] > floorTileLayer.renderUpperHeightData[2])
								{
									DrawWall(dirtyTileLayerRender, floorTileLayer, 2);
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + dirtyTileLayerRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[2] > -1)
										{
											RemoveWall(dirtyTileLayerRender, chunkRender, 2);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
								FloorTileLayerRender neighbourRender = floor.GetFloorTileLayerRender(floorTileLayer);
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] < floorTileLayer.renderUpperHeightData[0] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] < floorTileLayer.renderUpperHeightData[2])
								{
									DrawWall(neighbourRender, dirtyTileLayerRender.tileLayer, 3);
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + neighbourRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[3] > -1)
										{
											RemoveWall(neighbourRender, chunkRender, 3);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
							}
							else
							{
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] > floorTileLayer.renderUpperHeightData[1] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] > floorTileLayer.renderUpperHeightData[3])
								{
									DrawWall(dirtyTileLayerRender, floorTileLayer, 3);
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in dirtyTileLayerRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + dirtyTileLayerRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[3] > -1)
										{
											RemoveWall(dirtyTileLayerRender, chunkRender, 3);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
								FloorTileLayerRender neighbourRender = floor.GetFloorTileLayerRender(floorTileLayer);
								if (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] < floorTileLayer.renderUpperHeightData[1] || dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] < floorTileLayer.renderUpperHeightData[3])
								{
									DrawWall(neighbourRender, dirtyTileLayerRender.tileLayer, 2);
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										tempFloorChunkRenderHash.Add(chunkRender);
									}
								}
								else
								{
									foreach (FloorChunkRender chunkRender in neighbourRender.floorChunkRenders)
									{
										int[] wallIndices;
										if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(chunkRender.uid + neighbourRender.tileLayer.uid * 100000, out wallIndices) && wallIndices[2] > -1)
										{
											RemoveWall(neighbourRender, chunkRender, 2);
											tempFloorChunkRenderHash.Add(chunkRender);
										}
									}
								}
							}
						}
					}
					break;
				}
				// A water layer with no quad yet (waterVertIndex -1) gets one appended with its
				// corners 0.2 height units below the layer top, before scaling. Later updates
				// place the corners at the full scaled top minus 0.02 world units, plus any
				// sub-heights. Example with scale S and height 10: the new quad sits at 9.8 * S
				// and the updated quad at 10 * S - 0.02.
				case FloorTileLayer.Type.WATER:
					waterChanged = true;
					if (dirtyTileLayerRender.waterVertIndex == -1)
					{
						corner0.y = (dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] - 0.2f) * FloorTileLayerRender.HEIGHT_SCALE;
						corner1.y = (dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] - 0.2f) * FloorTileLayerRender.HEIGHT_SCALE;
						corner2.y = (dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] - 0.2f) * FloorTileLayerRender.HEIGHT_SCALE;
						corner3.y = (dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] - 0.2f) * FloorTileLayerRender.HEIGHT_SCALE;
						// The new quad's starts are the current list counts, stored on the render
						// so that removals can find and shift them.
						int newWaterVertIndex = dirtyTileLayerRender.waterVertIndex = waterMeshVerts.Count;
						dirtyTileLayerRender.waterTriIndex = waterMeshTris.Count;
						waterMeshVerts.Add(corner0);
						waterMeshVerts.Add(corner1);
						waterMeshVerts.Add(corner2);
						waterMeshVerts.Add(corner3);
						dirtyTileLayerRender.PopBaseUVs(ref waterMeshUVs, -1);
						dirtyTileLayerRender.PopOverlayUVs(ref waterMeshUV3s, -1);
						dirtyTileLayerRender.PopOwnerHighlightUVs(ref waterMeshUV4s, -1);
						dirtyTileLayerRender.PopOwnerColourUVs(ref waterMeshUV5s, -1);
						dirtyTileLayerRender.PopColour(ref waterMeshColours, -1);
						waterMeshTris.Add(newWaterVertIndex);
						waterMeshTris.Add(newWaterVertIndex + 1);
						waterMeshTris.Add(newWaterVertIndex + 2);
						waterMeshTris.Add(newWaterVertIndex + 2);
						waterMeshTris.Add(newWaterVertIndex + 1);
						waterMeshTris.Add(newWaterVertIndex + 3);
					}
					else
					{
						corner0.y += -0.020000001f;
						corner1.y += -0.020000001f;
						corner2.y += -0.020000001f;
						corner3.y += -0.020000001f;
						// Sub-heights, when present, move each corner separately and are scaled
						// like the main heights.
						if (dirtyTileLayerRender.tileLayer.subHeightData != null)
						{
							corner0.y += dirtyTileLayerRender.tileLayer.subHeightData.subHeights[0] * FloorTileLayerRender.HEIGHT_SCALE;
							corner1.y += dirtyTileLayerRender.tileLayer.subHeightData.subHeights[1] * FloorTileLayerRender.HEIGHT_SCALE;
							corner2.y += dirtyTileLayerRender.tileLayer.subHeightData.subHeights[2] * FloorTileLayerRender.HEIGHT_SCALE;
							corner3.y += dirtyTileLayerRender.tileLayer.subHeightData.subHeights[3] * FloorTileLayerRender.HEIGHT_SCALE;
						}
						waterMeshVerts[dirtyTileLayerRender.waterVertIndex] = corner0;
						waterMeshVerts[dirtyTileLayerRender.waterVertIndex + 1] = corner1;
						waterMeshVerts[dirtyTileLayerRender.waterVertIndex + 2] = corner2;
						waterMeshVerts[dirtyTileLayerRender.waterVertIndex + 3] = corner3;
					}
					break;
				// Marsh quads sit at the full layer height both when appended and when updated;
				// the append branch recomputes the same values the corners already hold.
				case FloorTileLayer.Type.MARSH:
					marshChanged = true;
					if (dirtyTileLayerRender.waterMarshVertIndex == -1)
					{
						corner0.y = dirtyTileLayerRender.tileLayer.renderUpperHeightData[0] * FloorTileLayerRender.HEIGHT_SCALE;
						corner1.y = dirtyTileLayerRender.tileLayer.renderUpperHeightData[1] * FloorTileLayerRender.HEIGHT_SCALE;
						corner2.y = dirtyTileLayerRender.tileLayer.renderUpperHeightData[2] * FloorTileLayerRender.HEIGHT_SCALE;
						corner3.y = dirtyTileLayerRender.tileLayer.renderUpperHeightData[3] * FloorTileLayerRender.HEIGHT_SCALE;
						int newMarshVertIndex = dirtyTileLayerRender.waterMarshVertIndex = waterMarshMeshVerts.Count;
						dirtyTileLayerRender.waterMarshTriIndex = waterMarshMeshTris.Count;
						waterMarshMeshVerts.Add(corner0);
						waterMarshMeshVerts.Add(corner1);
						waterMarshMeshVerts.Add(corner2);
						waterMarshMeshVerts.Add(corner3);
						dirtyTileLayerRender.PopBaseUVs(ref waterMarshMeshUVs, -1);
						dirtyTileLayerRender.PopOverlayUVs(ref waterMarshMeshUV3s, -1);
						dirtyTileLayerRender.PopOwnerHighlightUVs(ref waterMarshMeshUV4s, -1);
						dirtyTileLayerRender.PopOwnerColourUVs(ref waterMarshMeshUV5s, -1);
						dirtyTileLayerRender.PopColour(ref waterMarshMeshColours, -1);
						waterMarshMeshTris.Add(newMarshVertIndex);
						waterMarshMeshTris.Add(newMarshVertIndex + 1);
						waterMarshMeshTris.Add(newMarshVertIndex + 2);
						waterMarshMeshTris.Add(newMarshVertIndex + 2);
						waterMarshMeshTris.Add(newMarshVertIndex + 1);
						waterMarshMeshTris.Add(newMarshVertIndex + 3);
					}
					else
					{
						waterMarshMeshVerts[dirtyTileLayerRender.waterMarshVertIndex] = corner0;
						waterMarshMeshVerts[dirtyTileLayerRender.waterMarshVertIndex + 1] = corner1;
						waterMarshMeshVerts[dirtyTileLayerRender.waterMarshVertIndex + 2] = corner2;
						waterMarshMeshVerts[dirtyTileLayerRender.waterMarshVertIndex + 3] = corner3;
					}
					break;
				}
			}
			// Floor or owner changes refresh the layer's texture data and rewrite its UVs and
			// colours in place at the quad's start: into the scratch lists for land, or into this
			// chunk's lists for water and marsh. For water and marsh this needs the quad to exist
			// already, which the terrain step above ensures when a terrain or fog flag is also
			// set.
			if ((dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.FLOOR) == FloorTileLayerRender.RefreshTypes.FLOOR || (dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.OWNER) == FloorTileLayerRender.RefreshTypes.OWNER)
			{
				floorChanged = true;
				switch (dirtyTileLayerRender.tileLayer.type)
				{
				case FloorTileLayer.Type.LAND:
				case FloorTileLayer.Type.TUNNEL:
				{
					int landVertIndex = floor.chunkRenderFloorTileLayerRenderVertIndicesDict[uid + dirtyTileLayerRender.tileLayer.uid * 100000];
					dirtyTileLayerRender.RefreshFloor();
					dirtyTileLayerRender.PopBaseUVs(ref tempUVs, landVertIndex);
					dirtyTileLayerRender.PopTerrainUVs(ref tempUV2s, landVertIndex);
					dirtyTileLayerRender.PopOverlayUVs(ref tempUV3s, landVertIndex);
					dirtyTileLayerRender.PopOwnerHighlightUVs(ref tempUV4s, landVertIndex);
					dirtyTileLayerRender.PopOwnerColourUVs(ref tempUV5s, landVertIndex);
					dirtyTileLayerRender.PopColour(ref tempColors, landVertIndex);
					break;
				}
				case FloorTileLayer.Type.WATER:
				{
					int waterVertIndex = dirtyTileLayerRender.waterVertIndex;
					dirtyTileLayerRender.RefreshFloor();
					waterChanged = true;
					dirtyTileLayerRender.PopBaseUVs(ref waterMeshUVs, waterVertIndex);
					dirtyTileLayerRender.PopOverlayUVs(ref waterMeshUV3s, waterVertIndex);
					dirtyTileLayerRender.PopOwnerHighlightUVs(ref waterMeshUV4s, waterVertIndex);
					dirtyTileLayerRender.PopOwnerColourUVs(ref waterMeshUV5s, waterVertIndex);
					dirtyTileLayerRender.PopColour(ref waterMeshColours, waterVertIndex);
					break;
				}
				case FloorTileLayer.Type.MARSH:
				{
					int waterMarshVertIndex = dirtyTileLayerRender.waterMarshVertIndex;
					dirtyTileLayerRender.RefreshFloor();
					marshChanged = true;
					dirtyTileLayerRender.PopBaseUVs(ref waterMarshMeshUVs, waterMarshVertIndex);
					dirtyTileLayerRender.PopOverlayUVs(ref waterMarshMeshUV3s, waterMarshVertIndex);
					dirtyTileLayerRender.PopOwnerHighlightUVs(ref waterMarshMeshUV4s, waterMarshVertIndex);
					dirtyTileLayerRender.PopOwnerColourUVs(ref waterMarshMeshUV5s, waterMarshVertIndex);
					dirtyTileLayerRender.PopColour(ref waterMarshMeshColours, waterMarshVertIndex);
					break;
				}
				}
			}
			// Fog of war rewrites only base UVs and colours.
			if ((dirtyTileLayerRender.refreshTypes & FloorTileLayerRender.RefreshTypes.FOG_OF_WAR) == FloorTileLayerRender.RefreshTypes.FOG_OF_WAR)
			{
				switch (dirtyTileLayerRender.tileLayer.type)
				{
				case FloorTileLayer.Type.LAND:
				case FloorTileLayer.Type.TUNNEL:
				{
					fogChanged = true;
					int landVertIndex = floor.chunkRenderFloorTileLayerRenderVertIndicesDict[uid + dirtyTileLayerRender.tileLayer.uid * 100000];
					dirtyTileLayerRender.PopBaseUVs(ref tempUVs, landVertIndex);
					dirtyTileLayerRender.PopColour(ref tempColors, landVertIndex);
					break;
				}
				case FloorTileLayer.Type.WATER:
				{
					waterChanged = true;
					int waterVertIndex = dirtyTileLayerRender.waterVertIndex;
					dirtyTileLayerRender.PopBaseUVs(ref waterMeshUVs, waterVertIndex);
					dirtyTileLayerRender.PopColour(ref waterMeshColours, waterVertIndex);
					break;
				}
				case FloorTileLayer.Type.MARSH:
				{
					marshChanged = true;
					int waterMarshVertIndex = dirtyTileLayerRender.waterMarshVertIndex;
					dirtyTileLayerRender.PopBaseUVs(ref waterMarshMeshUVs, waterMarshVertIndex);
					dirtyTileLayerRender.PopColour(ref waterMarshMeshColours, waterMarshVertIndex);
					break;
				}
				}
			}
			// Adds the CLEAR flag once the layer has been processed.
			dirtyTileLayerRender.refreshTypes |= FloorTileLayerRender.RefreshTypes.CLEAR;
		}
		float postMarkTime = Time.realtimeSinceStartup;
		// Only channels touched in the loop are written back. Vertices go back only after terrain
		// changes, and the triangle list only after floor changes.
		if (terrainChanged)
		{
			landMesh.SetVertices(tempVertices);
		}
		if (floorChanged)
		{
			landMesh.SetTriangles(tempTriangleList, 0, false);
		}
		// Any floor or fog change writes all five UV channels and the colours, even if only one
		// layer changed.
		if (floorChanged | fogChanged)
		{
			landMesh.SetUVs(0, tempUVs);
			landMesh.SetUVs(1, tempUV2s);
			landMesh.SetUVs(2, tempUV3s);
			landMesh.SetUVs(3, tempUV4s);
			landMesh.SetUVs(4, tempUV5s);
			landMesh.SetColors(tempColors);
		}
		if (terrainChanged)
		{
			NormalSolver.RecalculateNormals(landMesh, ref tempVertices, 180f);
			landMesh.RecalculateBounds();
		}
		// The queue is emptied only after every change has been written into the land mesh.
		dirtyTileLayerRenderHash.Clear();
		// Rebuilds the wall and fringe meshes of every chunk collected above, including other
		// chunks when a changed wall belongs to a layer that spans them. Each mesh is cleared
		// first, so lists of a different length can be assigned without clashing with the old
		// triangles.
		foreach (FloorChunkRender chunkRender in tempFloorChunkRenderHash)
		{
			chunkRender.wallMesh.Clear();
			chunkRender.wallMesh.SetVertices(chunkRender.wallMeshVerts);
			chunkRender.wallMesh.SetUVs(0, chunkRender.wallMeshUVs);
			chunkRender.wallMesh.SetTriangles(chunkRender.wallMeshTris, 0, false);
			chunkRender.wallMesh.SetColors(chunkRender.wallMeshColours);
			chunkRender.wallMesh.RecalculateNormals();
			chunkRender.wallMesh.RecalculateBounds();
			chunkRender.wallCollider.sharedMesh = null;
			if (chunkRender.wallMeshVerts.Count > 0)
			{
				chunkRender.wallCollider.sharedMesh = chunkRender.wallMesh;
			}
			chunkRender.wallTopFringeMesh.Clear();
			chunkRender.wallTopFringeMesh.SetVertices(chunkRender.wallTopFringeMeshVerts);
			chunkRender.wallTopFringeMesh.SetUVs(0, chunkRender.wallTopFringeMeshUVs);
			chunkRender.wallTopFringeMesh.SetTriangles(chunkRender.wallTopFringeMeshTris, 0, false);
			chunkRender.wallTopFringeMesh.SetColors(chunkRender.wallTopFringeMeshColours);
			chunkRender.wallTopFringeMesh.RecalculateNormals();
			chunkRender.wallTopFringeMesh.RecalculateBounds();
			chunkRender.wallBottomFringeMesh.Clear();
			chunkRender.wallBottomFringeMesh.SetVertices(chunkRender.wallBottomFringeMeshVerts);
			chunkRender.wallBottomFringeMesh.SetUVs(0, chunkRender.wallBottomFringeMeshUVs);
			chunkRender.wallBottomFringeMesh.SetTriangles(chunkRender.wallBottomFringeMeshTris, 0, false);
			chunkRender.wallBottomFringeMesh.SetColors(chunkRender.wallBottomFringeMeshColours);
			chunkRender.wallBottomFringeMesh.RecalculateNormals();
			chunkRender.wallBottomFringeMesh.RecalculateBounds();
		}
		// Water and marsh meshes are rebuilt whole from their lists, with the same channel layout
		// as in RemoveFloorTileLayer.
		if (waterChanged)
		{
			waterMesh.Clear();
			waterMesh.SetVertices(waterMeshVerts);
			waterMesh.SetColors(waterMeshColours);
			waterMesh.SetUVs(0, waterMeshUVs);
			waterMesh.SetUVs(2, waterMeshUV3s);
			waterMesh.SetUVs(3, waterMeshUV4s);
			waterMesh.SetUVs(1, waterMeshUV5s);
			waterMesh.SetTriangles(waterMeshTris, 0, false);
			waterMesh.RecalculateNormals();
			waterMesh.RecalculateBounds();
			waterCollider.sharedMesh = null;
			waterCollider.sharedMesh = waterMesh;
		}
		if (marshChanged)
		{
			waterMarshMesh.Clear();
			waterMarshMesh.SetVertices(waterMarshMeshVerts);
			waterMarshMesh.SetColors(waterMarshMeshColours);
			waterMarshMesh.SetUVs(0, waterMarshMeshUVs);
			waterMarshMesh.SetUVs(2, waterMarshMeshUV3s);
			waterMarshMesh.SetUVs(3, waterMarshMeshUV4s);
			waterMarshMesh.SetUVs(1, waterMarshMeshUV5s);
			waterMarshMesh.SetTriangles(waterMarshMeshTris, 0, false);
			waterMarshMesh.RecalculateNormals();
			waterMarshMesh.RecalculateBounds();
			waterMarshCollider.sharedMesh = null;
			waterMarshCollider.sharedMesh = waterMarshMesh;
		}
		// The land collider is refreshed only when vertices moved; UV and colour changes do not
		// affect collision.
		if (terrainChanged)
		{
			UpdateLandColliders();
		}
		if (isDebug)
		{
			Debug.LogFormat("TOOK - CustomUpdate() postMark TOOK : {0}", Time.realtimeSinceStartup - postMarkTime);
		}
		if (isDebug)
		{
			Debug.LogFormat("TOOK - CustomUpdate() ALL TOOK : {0}", Time.realtimeSinceStartup - updateStartTime);
		}
	}

	/// <summary>
	/// Clearing and then reassigning the shared mesh makes the collider take up the land mesh's
	/// current vertices.
	/// </summary>
	public void UpdateLandColliders()
	{
		landCollider.sharedMesh = null;
		landCollider.sharedMesh = landMesh;
	}

	/// <summary>
	/// Queues a layer render for the next CustomUpdate; what gets rewritten depends on the layer's
	/// refresh flags when that update runs.
	/// </summary>
	public void AddChangedFloorTileLayerRender(FloorTileLayerRender floorTileLayerRender)
	{
		dirtyTileLayerRenderHash.Add(floorTileLayerRender);
	}

	/// <summary>
	/// Appends one wall face, with its top and bottom fringe strips, on one side of a layer's tile,
	/// in every chunk that holds the layer and has drawn. Any wall already on that side in a chunk
	/// is removed first, so redrawing replaces the wall rather than duplicating it. Slot numbers
	/// for the three lists are stored under the chunk-plus-layer key. The face runs from the
	/// layer's top edge down to the higher of its own lower height and the neighbour's top at each
	/// corner.
	/// </summary>
	private void DrawWall(FloorTileLayerRender tileLayerRender, FloorTileLayer neighbourLayer, int wallIndex, bool isDebug = false)
	{
		// Returns when this chunk, the one running the update, has not drawn, even if other chunks
		// holding the layer have.
		if (!hasDrawn)
		{
			return;
		}
		// Layers sitting directly above a tunnel get no walls.
		if (tileLayerRender.tileLayer.layerBelow != null && tileLayerRender.tileLayer.layerBelow.type == FloorTileLayer.Type.TUNNEL)
		{
			return;
		}
		FloorIntVector2 coord = tileLayerRender.tileLayer.coord;
		foreach (FloorChunkRender floorChunkRender in tileLayerRender.floorChunkRenders)
		{
			if (!floorChunkRender.hasDrawn)
			{
				continue;
			}
			float startTime = Time.realtimeSinceStartup;
			int key = floorChunkRender.uid + tileLayerRender.tileLayer.uid * 100000;
			if (floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(key, out var wallIndices))
			{
				if (wallIndices[wallIndex] > -1)
				{
					RemoveWall(tileLayerRender, floorChunkRender, wallIndex);
				}
			}
			else
			{
				// For the first wall of this chunk and layer, all three slot arrays start at -1 on
				// each of the four sides.
				wallIndices = (floor.chunkRenderFloorTileLayerRenderWallIndicesDict[key] = new int[4] { -1, -1, -1, -1 });
				floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[key] = new int[4] { -1, -1, -1, -1 };
				floor.chunkRenderFloorTileLayerRenderBottomFringeIndicesDict[key] = new int[4] { -1, -1, -1, -1 };
			}
			// Each face has six vertices, so the slot is the vertex count divided by six; this is
			// integer division, so FloorToInt changes nothing. Example: 18 wall vertices already
			// present give slot 3, and the new face takes vertices 18 to 23.
			int wallSlot = (wallIndices[wallIndex] = Mathf.FloorToInt(floorChunkRender.wallMeshVerts.Count / 6));
			floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[key][wallIndex] = Mathf.FloorToInt(floorChunkRender.wallTopFringeMeshVerts.Count / 6);
			floor.chunkRenderFloorTileLayerRenderBottomFringeIndicesDict[key][wallIndex] = Mathf.FloorToInt(floorChunkRender.wallBottomFringeMeshVerts.Count / 6);
			// The sum of the tile coordinates picks one of four fringe rows below, so adjacent
			// tiles get different rows.
			int variation = coord.x + coord.y;
			float wallU = 0f;
			float wallV = 0f;
			float fringeRowOffset = 0.75f;
			// Terrain picks the wall texture column and the fringe row. Below water, the column is
			// 0 and the row offset is 0.75. Otherwise the column is 0.5 by default, 0.75 for rock
			// or snow and 0 for sand, and the row offset is 0 for fertile, 0.25 for snow and 0.75
			// for anything else.
			if (!tileLayerRender.tileLayer.IsBelowWater())
			{
				wallU = 0.5f;
				if (tileLayerRender.tileLayer.fullTerrainCategory == TerrainCategory.Rock || tileLayerRender.tileLayer.fullTerrainCategory == TerrainCategory.Snow)
				{
					wallU = 0.75f;
				}
				else if (tileLayerRender.tileLayer.fullTerrainCategory == TerrainCategory.Sand)
				{
					wallU = 0f;
				}
				if (tileLayerRender.tileLayer.fullTerrainCategory == TerrainCategory.Fertile)
				{
					fringeRowOffset = 0f;
				}
				else if (tileLayerRender.tileLayer.fullTerrainCategory == TerrainCategory.Snow)
				{
					fringeRowOffset = 0.25f;
				}
			}
			// Wall columns are a quarter of the texture wide and inset by 0.001 at each side,
			// keeping samples inside the column. Only the u of the four corner UVs is used below.
			// V comes from world height times 0.25, so the texture repeats every four world units
			// of height.
			float wallTileWidth = 0.25f;
			float wallTileHeight = 1f;
			float wallUVScale = 0.25f;
			Vector2 wallUVTopLeft = new Vector2(wallU + 0.001f, (wallV + wallTileHeight) * wallUVScale);
			Vector2 wallUVTopRight = new Vector2(wallU + wallTileWidth - 0.001f, (wallV + wallTileHeight) * wallUVScale);
			Vector2 wallUVBottomLeft = new Vector2(wallU + 0.001f, wallV * wallUVScale);
			Vector2 wallUVBottomRight = new Vector2(wallU + wallTileWidth - 0.001f, wallV * wallUVScale);
			// Fringe V is the row offset plus (x + y) mod 4 sixteenths; each row is 1/16 tall and
			// inset by 0.001. Example: fertile (offset 0) at x 5, y 2 gives 7 mod 4 = 3, or
			// 0.1875, so V runs from 0.751 to 0.8115. Fringe U spans 0 to 0.5.
			float fringeVariation = variation % 4 / 16f;
			float fringeLeftU = 0f;
			float fringeRightU = 0.5f;
			float fringeRowHeight = 0.0625f;
			float fringeTopV = 1f - fringeRowOffset - fringeVariation;
			float fringeBottomV = 1f - fringeRowOffset - fringeRowHeight - fringeVariation;
			fringeTopV -= 0.001f;
			fringeBottomV += 0.001f;
			int upperA = 0;
			int upperB = 0;
			int lowerB = 0;
			int lowerA = 0;
			// Upper heights come from this layer's corners along the chosen side. Each lower
			// height is the higher of this layer's lower height and the neighbour's facing corner,
			// capped at the upper height. Example: upper 5, own lower 0 and neighbour 3 give lower
			// 3; with the neighbour at 7 the lower height is capped to 5, making a zero-height
			// face.
			switch (wallIndex)
			{
			case 0:
				upperA = tileLayerRender.tileLayer.renderUpperHeightData[0];
				upperB = tileLayerRender.tileLayer.renderUpperHeightData[1];
				lowerB = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[1], neighbourLayer.renderUpperHeightData[3]);
				lowerB = Mathf.Min(lowerB, upperB);
				lowerA = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[0], neighbourLayer.renderUpperHeightData[2]);
				lowerA = Mathf.Min(lowerA, upperA);
				// Two triangles with six unshared vertices, (upperB, upperA, lowerB) and (lowerB,
				// upperA, lowerA), all on the tile's +y edge.
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				// The top fringe hangs 0.1 below the top edge and leans 0.05 outward. The bottom
				// fringe rises 0.1 above the bottom edge and leans 0.02 outward.
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y + 0.05f));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y + 0.05f));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y + 0.05f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y + 0.02f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y + 0.02f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y + 0.02f));
				break;
			// The -y edge uses corners 3 and 2 on top against neighbour corners 1 and 0, with
			// faces on the tile's low z edge.
			case 1:
				upperA = tileLayerRender.tileLayer.renderUpperHeightData[3];
				upperB = tileLayerRender.tileLayer.renderUpperHeightData[2];
				lowerB = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[2], neighbourLayer.renderUpperHeightData[0]);
				lowerB = Mathf.Min(lowerB, upperB);
				lowerA = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[3], neighbourLayer.renderUpperHeightData[1]);
				lowerA = Mathf.Min(lowerA, upperA);
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y - 0.05f));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y - 0.05f));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y - 0.05f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y - 0.02f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y - 0.02f));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y - 0.02f));
				break;
			// The +x edge uses corners 3 and 1 against neighbour corners 2 and 0; on this side the
			// top fringe leans out only 0.02.
			case 2:
				upperA = tileLayerRender.tileLayer.renderUpperHeightData[3];
				upperB = tileLayerRender.tileLayer.renderUpperHeightData[1];
				lowerB = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[1], neighbourLayer.renderUpperHeightData[0]);
				lowerB = Mathf.Min(lowerB, upperB);
				lowerA = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[3], neighbourLayer.renderUpperHeightData[2]);
				lowerA = Mathf.Min(lowerA, upperA);
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(1f + tileSize * coord.x + 0.02f, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y));
				break;
			// The -x edge uses corners 0 and 2 against neighbour corners 1 and 3, with faces on
			// the tile's low x edge.
			case 3:
				upperA = tileLayerRender.tileLayer.renderUpperHeightData[0];
				upperB = tileLayerRender.tileLayer.renderUpperHeightData[2];
				lowerB = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[2], neighbourLayer.renderUpperHeightData[3]);
				lowerB = Mathf.Min(lowerB, upperB);
				lowerA = Mathf.Max(tileLayerRender.tileLayer.lowerHeightData[0], neighbourLayer.renderUpperHeightData[1]);
				lowerA = Mathf.Min(lowerA, upperA);
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopLeft.x, upperA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomLeft.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVTopRight.x, upperB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallMeshUVs.Add(new Vector2(wallUVBottomRight.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE * wallUVScale));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.05f, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.05f, upperA * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 1f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, upperB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallTopFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.05f, upperB * FloorTileLayerRender.HEIGHT_SCALE - 0.1f, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerB * FloorTileLayerRender.HEIGHT_SCALE, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.02f, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.02f, lowerB * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 0f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x, lowerA * FloorTileLayerRender.HEIGHT_SCALE, 1f + tileSize * coord.y));
				floorChunkRender.wallBottomFringeMeshVerts.Add(new Vector3(0f + tileSize * coord.x - 0.02f, lowerA * FloorTileLayerRender.HEIGHT_SCALE + 0.1f, 1f + tileSize * coord.y));
				break;
			}
			// Fringe UVs are the same for all four sides; the bottom strip uses them mirrored.
			if (wallIndex >= 0 && wallIndex <= 3)
			{
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeTopV));
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeRightU, fringeTopV));
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeBottomV));
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeBottomV));
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeRightU, fringeTopV));
				floorChunkRender.wallTopFringeMeshUVs.Add(new Vector2(fringeRightU, fringeBottomV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeRightU, fringeBottomV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeBottomV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeRightU, fringeTopV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeRightU, fringeTopV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeBottomV));
				floorChunkRender.wallBottomFringeMeshUVs.Add(new Vector2(fringeLeftU, fringeTopV));
			}
			// The wall face and the top fringe share the layer's colour; the bottom fringe is
			// white.
			Color32 colour = tileLayerRender.GetColour(false);
			floorChunkRender.wallMeshColours.Add(colour);
			floorChunkRender.wallMeshColours.Add(colour);
			floorChunkRender.wallMeshColours.Add(colour);
			floorChunkRender.wallMeshColours.Add(colour);
			floorChunkRender.wallMeshColours.Add(colour);
			floorChunkRender.wallMeshColours.Add(colour);
			// Triangle indices count through the six new vertices, so they stay valid only while
			// every earlier face keeps exactly six entries per list.
			floorChunkRender.wallMeshTris.Add(wallSlot * 6);
			floorChunkRender.wallMeshTris.Add(wallSlot * 6 + 1);
			floorChunkRender.wallMeshTris.Add(wallSlot * 6 + 2);
			floorChunkRender.wallMeshTris.Add(wallSlot * 6 + 3);
			floorChunkRender.wallMeshTris.Add(wallSlot * 6 + 4);
			floorChunkRender.wallMeshTris.Add(wallSlot * 6 + 5);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			floorChunkRender.wallTopFringeMeshColours.Add(colour);
			// The top fringe's triangle start is the slot stored above times six.
			int topFringeTriStart = floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[floorChunkRender.uid + tileLayerRender.tileLayer.uid * 100000][wallIndex] * 6;
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart);
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart + 1);
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart + 2);
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart + 3);
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart + 4);
			floorChunkRender.wallTopFringeMeshTris.Add(topFringeTriStart + 5);
			int bottomFringeTriStart = floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[floorChunkRender.uid + tileLayerRender.tileLayer.uid * 100000][wallIndex] * 6;
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart);
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart + 1);
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart + 2);
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart + 3);
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart + 4);
			floorChunkRender.wallBottomFringeMeshTris.Add(bottomFringeTriStart + 5);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			floorChunkRender.wallBottomFringeMeshColours.Add(Color.white);
			if (isDebug)
			{
				Debug.Log("__DrawlWall debug took:" + (Time.realtimeSinceStartup - startTime));
			}
		}
	}

	/// <summary>
	/// Deletes one wall face and its two fringe strips from a chunk's lists, given the layer and
	/// the side. The key must already be in the wall dictionary. A slot of -1 means there is no
	/// wall, and the method returns at once. After the deletion, later triangle indices drop by 6,
	/// every other slot in this chunk above the removed one drops by 1, and the removed side's
	/// slots are set to -1.
	/// </summary>
	private void RemoveWall(FloorTileLayerRender tileLayerRender, FloorChunkRender floorChunk, int wallIndex)
	{
		int key = floorChunk.uid + tileLayerRender.tileLayer.uid * 100000;
		int wallSlot = floor.chunkRenderFloorTileLayerRenderWallIndicesDict[key][wallIndex];
		if (wallSlot == -1)
		{
			return;
		}
		int topFringeSlot = floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[key][wallIndex];
		int bottomFringeSlot = floor.chunkRenderFloorTileLayerRenderBottomFringeIndicesDict[key][wallIndex];
		int remaining = 6;
		// Six RemoveAt calls at the same position delete the face's six consecutive entries in
		// each of the twelve lists.
		while (remaining-- > 0)
		{
			floorChunk.wallMeshVerts.RemoveAt(wallSlot * 6);
			floorChunk.wallMeshColours.RemoveAt(wallSlot * 6);
			floorChunk.wallMeshUVs.RemoveAt(wallSlot * 6);
			floorChunk.wallMeshTris.RemoveAt(wallSlot * 6);
			floorChunk.wallTopFringeMeshVerts.RemoveAt(topFringeSlot * 6);
			floorChunk.wallTopFringeMeshColours.RemoveAt(topFringeSlot * 6);
			floorChunk.wallTopFringeMeshUVs.RemoveAt(topFringeSlot * 6);
			floorChunk.wallTopFringeMeshTris.RemoveAt(topFringeSlot * 6);
			floorChunk.wallBottomFringeMeshVerts.RemoveAt(bottomFringeSlot * 6);
			floorChunk.wallBottomFringeMeshColours.RemoveAt(bottomFringeSlot * 6);
			floorChunk.wallBottomFringeMeshUVs.RemoveAt(bottomFringeSlot * 6);
			floorChunk.wallBottomFringeMeshTris.RemoveAt(bottomFringeSlot * 6);
		}
		// Example: faces in slots 0, 1 and 2; removing slot 1 moves slot 2's triangle indices from
		// 12 to 17 down to 6 to 11.
		int count = floorChunk.wallMeshTris.Count;
		for (int i = wallSlot * 6; i < count; i++)
		{
			floorChunk.wallMeshTris[i] -= 6;
		}
		count = floorChunk.wallTopFringeMeshTris.Count;
		for (int j = topFringeSlot * 6; j < count; j++)
		{
			floorChunk.wallTopFringeMeshTris[j] -= 6;
		}
		count = floorChunk.wallBottomFringeMeshTris.Count;
		for (int k = bottomFringeSlot * 6; k < count; k++)
		{
			floorChunk.wallBottomFringeMeshTris[k] -= 6;
		}
		// Walks this chunk's layer renders to shift their stored slots. The removed side itself is
		// skipped, because it is reset to -1 below.
		List<FloorTileLayerRender> chunkTileLayerRenders = floorChunk.GetTileLayerRenders();
		count = chunkTileLayerRenders.Count;
		for (int l = 0; l < count; l++)
		{
			FloorTileLayerRender floorTileLayerRender = chunkTileLayerRenders[l];
			floor.chunkRenderFloorTileLayerRenderWallIndicesDict.TryGetValue(floorChunk.uid + floorTileLayerRender.tileLayer.uid * 100000, out var wallIndices);
			floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict.TryGetValue(floorChunk.uid + floorTileLayerRender.tileLayer.uid * 100000, out var topFringeIndices);
			floor.chunkRenderFloorTileLayerRenderBottomFringeIndicesDict.TryGetValue(floorChunk.uid + floorTileLayerRender.tileLayer.uid * 100000, out var bottomFringeIndices);
			for (int side = 0; side < 4; side++)
			{
				if (floorTileLayerRender == tileLayerRender && side == wallIndex)
				{
					continue;
				}
				// The fringe arrays are read whenever the wall array is present; DrawWall creates
				// all three together.
				if (wallIndices != null)
				{
					int index = wallIndices[side];
					// Only slots past the removed one move, and -1 stays as it is. Example: with
					// slot 1 removed, a slot of 2 becomes 1 and a slot of 0 is kept.
					if (index > -1 && index > wallSlot)
					{
						wallIndices[side]--;
					}
					index = topFringeIndices[side];
					if (index > -1 && index > topFringeSlot)
					{
						topFringeIndices[side]--;
					}
					index = bottomFringeIndices[side];
					if (index > -1 && index > bottomFringeSlot)
					{
						bottomFringeIndices[side]--;
					}
				}
			}
		}
		floor.chunkRenderFloorTileLayerRenderWallIndicesDict[floorChunk.uid + tileLayerRender.tileLayer.uid * 100000][wallIndex] = -1;
		floor.chunkRenderFloorTileLayerRenderTopFringeIndicesDict[floorChunk.uid + tileLayerRender.tileLayer.uid * 100000][wallIndex] = -1;
		floor.chunkRenderFloorTileLayerRenderBottomFringeIndicesDict[floorChunk.uid + tileLayerRender.tileLayer.uid * 100000][wallIndex] = -1;
	}

	public void ChangeDisplayMode(FloorDisplayMode mode)
	{
	}

	/// <summary>
	/// For uid 12 this gives FloorChunkRender[12].
	/// </summary>
	public override string ToString()
	{
		return "FloorChunkRender[" + uid + "]";
	}
}
