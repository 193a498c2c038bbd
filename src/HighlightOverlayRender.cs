/*
 * Builds one mesh of tinted, textured quads that lies on the terrain to highlight a group of floor
 * tiles. The public Draw lifts the object by an offset based on the group's depth, clears the
 * previous mesh and rebuilds it. Each layer entry becomes one quad: its corner heights follow the
 * tile, its colour comes from its overlay type, and its UVs come from SetBaseUVs. SetBaseUVs
 * checks which side and diagonal neighbours are also in the group, using the coordHash set filled
 * at the start of each build, to pick an atlas cell and a quarter-turn. The vertex, colour, UV and
 * triangle buffers are taken from ReusableData and cleared before each build.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each instance owns one highlight mesh, and hasDrawn and landMesh track whether that mesh holds
/// geometry.
/// </summary>
public class HighlightOverlayRender : BaseMonoBehaviour
{
	/// <summary>
	/// GetMesh reads this object's MeshFilter, so the object needs one before the first Draw.
	/// </summary>
	public GameObject meshChunk;

	/// <summary>
	/// Set by Init or SetId, and only Init also derives a height offset from it.
	/// </summary>
	public int id { get; private set; }

	/// <summary>
	/// Cached by GetMesh on the first build and null until then.
	/// </summary>
	private Mesh landMesh;

	/// <summary>
	/// True once a build has written the mesh, so Clear can skip a mesh that GetMesh has not
	/// fetched yet.
	/// </summary>
	private bool hasDrawn = false;

	/// <summary>
	/// Holds the coordinates of every entry in the current group and is rebuilt at the start of
	/// each private Draw. Neighbour checks therefore see the whole group, including entries later
	/// in the list.
	/// </summary>
	private HashSet<FloorIntVector2> coordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

	/// <summary>
	/// Base lift above the terrain. Each depth step adds Y_OFFSET_INC, so depth 3 sits at 0.04 + 3
	/// × 0.002 = 0.046, and groups at different depths get different heights.
	/// </summary>
	private const float Y_OFFSET = 0.04f;

	private const float Y_OFFSET_INC = 0.002f;

	/// <summary>
	/// Added to every vertex height before HEIGHT_SCALE in the private Draw. The public Draw moves
	/// the offset onto the transform and sets this field back to 0 before building.
	/// </summary>
	private float yOffset = 0f;


    /// <summary>
    /// Stores the id and derives a lift from it; for example, id 2 gives 0.04 + 2 × 0.002 = 0.044.
    /// The public Draw recomputes the lift from the group depth, so this value holds only until the
    /// next Draw.
    /// </summary>
    public void Init(int id)
    {
        this.id = id;

        yOffset = Y_OFFSET + (id * Y_OFFSET_INC);
    }

    /// <summary>
    /// Changes only id, and yOffset keeps whatever Init or Draw last left in it.
    /// </summary>
    public void SetId(int id)
    {
        this.id = id;
    }

    /// <summary>
    /// Empties the mesh only if a build has run. Before the first build landMesh is still null, so
    /// nothing is touched.
    /// </summary>
    public void Clear()
	{
		if (hasDrawn)
		{
			landMesh.Clear();
			hasDrawn = false;
		}
	}

	/// <summary>
	/// Fetches the MeshFilter's mesh once and reuses it for every later build and Clear.
	/// </summary>
	private Mesh GetMesh()
	{
		if (landMesh == null)
		{
			landMesh = meshChunk.GetComponent<MeshFilter>().mesh;
		}
		return landMesh;
	}

    /// <summary>
    /// Public entry point that places the object by the group's depth and then rebuilds the mesh
    /// from the group's layer entries.
    /// </summary>
    public void Draw(HighlightOverlayGroup highlightOverlayGroup)
    {
        // Depth 5, for example, gives 0.04 + 5 × 0.002 = 0.05.
        yOffset = Y_OFFSET + (highlightOverlayGroup.depth * Y_OFFSET_INC);

        // The lift is applied to the transform's y without HEIGHT_SCALE. The next line zeroes
        // yOffset, so the vertex heights built below are the terrain heights alone.
        transform.position = new Vector3(0, yOffset, 0);
        yOffset = 0f;

        // Clears first so nothing from the previous group remains, and the build below then sets
        // vertices, UVs, triangles and colours afresh.
        Clear();
        Draw(highlightOverlayGroup.layerEntries);
    }

    /// <summary>
    /// Builds one quad per entry with four vertices, four equal colours, four UVs and two
    /// triangles, then uploads all buffers to the mesh in one go. An empty list gives a mesh with
    /// no vertices or triangles, but hasDrawn still becomes true.
    /// </summary>
    private void Draw(List<HighlightOverlayGroupLayerEntry> layerEntries)
	{
		// The first pass fills coordHash with every coordinate so SetBaseUVs can test the
		// neighbours of any entry. A duplicate coordinate is stored once but still produces its
		// own quad in the second loop.
		coordHash.Clear();
		foreach (HighlightOverlayGroupLayerEntry layerEntry in layerEntries)
		{
			coordHash.Add(layerEntry.layer.coord);
		}
		// These lists come from ReusableData and may still hold data from an earlier use, so each
		// one is cleared before the build appends to it.
		List<Vector3> tempVertices = ReusableData.tempVertices;
		tempVertices.Clear();
		List<Color32> tempColors = ReusableData.tempColors;
		tempColors.Clear();
		List<Vector2> tempUVs = ReusableData.tempUVs;
		tempUVs.Clear();
		List<int> tempTriangleList = ReusableData.tempTriangleList1;
		tempTriangleList.Clear();
		Mesh mesh = GetMesh();
		// Index of this quad's first vertex, which grows by 4 per entry, so the n-th entry
		// (counting from 0) uses indices 4n to 4n+3.
		int firstVertexIndex = 0;
		foreach (HighlightOverlayGroupLayerEntry layerEntry in layerEntries)
		{
			FloorTileLayer layer = layerEntry.layer;
            // Corners are appended as top-left (x, y+1), top-right (x+1, y+1), bottom-left (x, y)
            // and bottom-right (x+1, y), taking heights from renderUpperHeightData[0] to [3] in
            // that order. Each height is raised to at least FloorData.seaLevel, so a tile lower
            // than sea level is drawn at sea level, and the sum with yOffset is scaled by
            // HEIGHT_SCALE.
            tempVertices.Add(new Vector3(layer.coord.x + 0, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[0]) + yOffset) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 1));
            tempVertices.Add(new Vector3(layer.coord.x + 1, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[1]) + yOffset) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 1));
            tempVertices.Add(new Vector3(layer.coord.x + 0, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[2]) + yOffset) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 0));
            tempVertices.Add(new Vector3(layer.coord.x + 1, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[3]) + yOffset) * FloorTileLayerRender.HEIGHT_SCALE, layer.coord.y + 0));
            Color32 tileColor;
			// Chooses the tint from the entry's overlay type, and several types share a colour.
			// MapEditorHeadquartersMarkerFloor uses the entry's own colour, and any type without a
			// case is white.
			switch (layerEntry.overlayTypeId)
			{
			case TerrainOverlayTypeId.BuildInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildFishTarget:
			case TerrainOverlayTypeId.BuildFishIconTarget:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_TARGET;
				break;
			case TerrainOverlayTypeId.BuildFishInvalid:
			case TerrainOverlayTypeId.BuildFishIconInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_INVALID;
				break;
			case TerrainOverlayTypeId.BuildFishMatch:
			case TerrainOverlayTypeId.BuildFishIconMatch:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_MATCH;
				break;
			case TerrainOverlayTypeId.BuildStartFlag:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_START;
				break;
			case TerrainOverlayTypeId.BuildInvalidFlag:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValidFlag:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_VALID;
				break;
			case TerrainOverlayTypeId.BuildCompleteFlag:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_COMPLETE;
				break;
			case TerrainOverlayTypeId.BuildInvalidPath:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValidPath:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_VALID;
				break;
			case TerrainOverlayTypeId.BuildStartPath:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_START;
				break;
			case TerrainOverlayTypeId.BuildCompletePath:
			case TerrainOverlayTypeId.BuildValidTrack:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_COMPLETE;
				break;
			case TerrainOverlayTypeId.SelectTrack:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SELECT_TRACK;
				break;
			case TerrainOverlayTypeId.TrackSelected:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TRACK_SELECTED;
				break;
			case TerrainOverlayTypeId.BuildInvalidEntrance:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_ENTRANCE_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.BuildValidEntrance:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_ENTRANCE_VALID;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrent:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentEmpty:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT_EMPTY;
				break;
			case TerrainOverlayTypeId.PriorityLayerAdd:
			case TerrainOverlayTypeId.PriorityLayerAddIcon:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD;
				break;
			case TerrainOverlayTypeId.PriorityLayerAddIconEmpty:
			case TerrainOverlayTypeId.PriorityLayerAddEmpty:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD_EMPTY;
				break;
			case TerrainOverlayTypeId.PriorityLayerRemove:
			case TerrainOverlayTypeId.PriorityLayerRemoveIcon:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_REMOVE;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentIconPlantTree:
			case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTree:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTreeEmpty:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT_EMPTY;
				break;
			case TerrainOverlayTypeId.TerritoryGain:
			case TerrainOverlayTypeId.TerritoryGainIcon:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TERRITORY_GAIN;
				break;
			case TerrainOverlayTypeId.AvailableMilitaryCoord:
			case TerrainOverlayTypeId.AvailableMilitaryCoordIcon:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_AVAILABLE_MILITARY_COORD;
				break;
			case TerrainOverlayTypeId.BuildingMountainMineIconInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildingMountainMineIconTarget:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MOUNTAIN_MINE;
				break;
			case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconMatch:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD;
				break;
			case TerrainOverlayTypeId.SculptSideEastValid:
			case TerrainOverlayTypeId.SculptSideNorthValid:
			case TerrainOverlayTypeId.SculptSideWestValid:
			case TerrainOverlayTypeId.SculptSideSouthValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SCULPT_VALID;
				break;
			case TerrainOverlayTypeId.SculptSideEastInvalid:
			case TerrainOverlayTypeId.SculptSideNorthInvalid:
			case TerrainOverlayTypeId.SculptSideWestInvalid:
			case TerrainOverlayTypeId.SculptSideSouthInvalid:
			case TerrainOverlayTypeId.SculptWholeInvalid:
			case TerrainOverlayTypeId.SculptCornerTLInvalid:
			case TerrainOverlayTypeId.SculptCornerTRInvalid:
			case TerrainOverlayTypeId.SculptCornerBLInvalid:
			case TerrainOverlayTypeId.SculptCornerBRInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SCULPT_INVALID;
				break;
			case TerrainOverlayTypeId.FishAdd:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_ADD;
				break;
			case TerrainOverlayTypeId.FishRemove:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_REMOVE;
				break;
			case TerrainOverlayTypeId.GeneralInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_GENERAL_INVALID;
				break;
			case TerrainOverlayTypeId.PriorityLayerInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_INVALID;
				break;
			case TerrainOverlayTypeId.ProximityBoost:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST;
				break;
			case TerrainOverlayTypeId.ProximityLimitValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST;
				break;
			case TerrainOverlayTypeId.ProximityLimitInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.ProximityBoostTargetEntity:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST_TARGET_ENTITY;
				break;
			case TerrainOverlayTypeId.PlaceValidWaypoint:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PLACE_VALID_WAYPOINT;
				break;
			case TerrainOverlayTypeId.MilitaryRangeSoloOwner:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MILITARY_SOLO_OWNER;
				break;
			case TerrainOverlayTypeId.MilitaryRangeJointOwner:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MILITARY_JOINT_OWNER;
				break;
			case TerrainOverlayTypeId.MapEditorFishAll:
			case TerrainOverlayTypeId.MapEditorFishIcon:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_TARGET;
				break;
			case TerrainOverlayTypeId.StructureExisting:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_STRUCTURE_EXISTING;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceAddValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceAddInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_VALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_INVALID;
				break;
			case TerrainOverlayTypeId.MapEditorHeadquartersMarkerFloor:
				// The only case whose colour comes from the entry rather than from GameColours.
				tileColor = layerEntry.color;
				break;
			case TerrainOverlayTypeId.BuildTrainTunnelStartLayerValid:
			case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerValid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.BuildTrainTunnelStartLayerInvalid:
			case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.TileOccupiedByTree:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TILE_OCCUPIED_BY_TREE;
				break;
			case TerrainOverlayTypeId.BuildOtherPlayerIconInvalid:
				tileColor = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			// Types without a case here, such as BuildInvalidWater and BuildingMountainMineTarget,
			// are tinted white.
			default:
				tileColor = Color.white;
				break;
			}
			// All four corners get the same colour, so the quad is tinted evenly and the texture
			// supplies the shape.
			tempColors.Add(tileColor);
			tempColors.Add(tileColor);
			tempColors.Add(tileColor);
			tempColors.Add(tileColor);
			// Passes coordHash so the chosen atlas piece can depend on which neighbouring
			// coordinates belong to the same group.
			SetBaseUVs(layer, layerEntry.overlayTypeId, layerEntry.rotation, coordHash, tempUVs);
			// The triangles (0,1,2) and (2,1,3) split the quad along the top-right to bottom-left
			// diagonal; for example, the second entry uses 4,5,6 and 6,5,7.
			tempTriangleList.Add(firstVertexIndex);
			tempTriangleList.Add(firstVertexIndex + 1);
			tempTriangleList.Add(firstVertexIndex + 2);
			tempTriangleList.Add(firstVertexIndex + 2);
			tempTriangleList.Add(firstVertexIndex + 1);
			tempTriangleList.Add(firstVertexIndex + 3);
			firstVertexIndex += 4;
		}
		// Vertices are set before triangles because Unity checks that triangle indices fall within
		// the current vertex count.
		mesh.SetVertices(tempVertices);
		mesh.SetUVs(0, tempUVs);
		mesh.SetTriangles(tempTriangleList, 0);
		mesh.SetColors(tempColors);
		// Marks the mesh as holding data so the next Clear empties it.
		hasDrawn = true;
	}

	/// <summary>
	/// Picks the atlas cell for one tile and appends its four UVs in the same corner order as the
	/// vertices. edgeShape is the edge shape; quarterTurns is a quarter-turn count from 0 to 3.
	/// </summary>
	private void SetBaseUVs(FloorTileLayer layer, TerrainOverlayTypeId overlayTypeId, int rotation, HashSet<FloorIntVector2> coordHash, List<Vector2> uv)
	{
		// Each atlas cell is 128 pixels square, so its size in UV units is 128 divided by the
		// atlas size; a 2048-pixel-wide atlas gives 0.0625.
		float cellWidth = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
		float cellHeight = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
		// Both start at 0, the interior case, and only the tests below change them.
		int quarterTurns = 0;
		int edgeShape = 0;
		int[] tempDirArr = ReusableData.tempDirArr1;
		// GetNeighbours writes four slots into the reused array, and a 0 in a slot is treated
		// below as that side's neighbour missing from coordHash.
		layer.GetNeighbours(coordHash, ref tempDirArr);
		// Edge shape by missing sides: 6 = none highlighted (standalone); 3 = three missing (end);
		// 4 = opposite pair 0/2 or 1/3 missing (straight); 2 = adjacent pair missing (full
		// corner); 1 = one missing (side); 0 = all present. quarterTurns turns the shared artwork to face
		// the missing side or sides.
		if (tempDirArr[0] == 0)
		{
			// From here slot 0 is missing and the branches split on slots 1 to 3. For example,
			// [0,1,0,1], with slots 0 and 2 missing, ends at the straight shape 4 with one
			// quarter-turn.
			if (tempDirArr[1] == 0)
			{
				if (tempDirArr[2] == 0)
				{
					if (tempDirArr[3] == 0)
					{
						edgeShape = 6;
						quarterTurns = 0;
					}
					else
					{
						edgeShape = 3;
						quarterTurns = 2;
					}
				}
				else if (tempDirArr[3] == 0)
				{
					edgeShape = 3;
					quarterTurns = 3;
				}
				else
				{
					edgeShape = 2;
					quarterTurns = 2;
				}
			}
			else if (tempDirArr[2] == 0)
			{
				if (tempDirArr[3] == 0)
				{
					edgeShape = 3;
					quarterTurns = 0;
				}
				else
				{
					edgeShape = 4;
					quarterTurns = 1;
				}
			}
			else if (tempDirArr[3] == 0)
			{
				edgeShape = 2;
				quarterTurns = 3;
			}
			else
			{
				edgeShape = 1;
				quarterTurns = 3;
			}
		}
		else if (tempDirArr[1] == 0)
		{
			if (tempDirArr[2] == 0)
			{
				if (tempDirArr[3] == 0)
				{
					edgeShape = 3;
					quarterTurns = 1;
				}
				else
				{
					edgeShape = 2;
					quarterTurns = 1;
				}
			}
			else if (tempDirArr[3] == 0)
			{
				edgeShape = 4;
				quarterTurns = 0;
			}
			else
			{
				edgeShape = 1;
				quarterTurns = 2;
			}
		}
		else if (tempDirArr[2] == 0)
		{
			if (tempDirArr[3] == 0)
			{
				edgeShape = 2;
				quarterTurns = 0;
			}
			else
			{
				edgeShape = 1;
				quarterTurns = 1;
			}
		}
		else if (tempDirArr[3] == 0)
		{
			edgeShape = 1;
			quarterTurns = 0;
		}
		// Only a tile surrounded on all four sides checks diagonals. One missing diagonal gives
		// the inner-corner shape 5, turned toward that corner. With none missing, edgeShape stays 0
		// (the empty interior).
		if (edgeShape == 0)
		{
			// GetCorners overwrites the same array. The side results are no longer needed because
			// reaching this point means all four sides were present.
			layer.GetCorners(coordHash, ref tempDirArr);
			// Diagonals are tested in slot order and the first missing one wins, so with slots 1
			// and 3 both missing only slot 1 sets the turn, to 2.
			if (tempDirArr[0] == 0)
			{
				edgeShape = 5;
				quarterTurns = 3;
			}
			else if (tempDirArr[1] == 0)
			{
				edgeShape = 5;
				quarterTurns = 2;
			}
			else if (tempDirArr[2] == 0)
			{
				edgeShape = 5;
				quarterTurns = 0;
			}
			else if (tempDirArr[3] == 0)
			{
				edgeShape = 5;
				quarterTurns = 1;
			}
		}
		TerrainOverlayInstance terrainOverlayInstance = new TerrainOverlayInstance
		{
			col = Color.white
		};
		// Area-style types map the edge shape 0 to 6 onto their own artwork family. Icon types use
		// a single piece and set quarterTurns to 0 so they stay upright. Sculpt sides and corners set a
		// fixed turn to face the edited side. Types not listed keep overlayId 0 and fall back to
		// the empty atlas cell.
		switch (overlayTypeId)
		{
		case TerrainOverlayTypeId.TerritoryGain:
			// Gives territory artwork for each of the seven edge shapes. The _None arm only
			// catches values outside 0 to 6, which the tests above never produce.
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.TerritoryAddEmpty, 
				1 => TerrainOverlayId.TerritoryAddSide, 
				2 => TerrainOverlayId.TerritoryAddCornerFull, 
				3 => TerrainOverlayId.TerritoryAddEnd, 
				4 => TerrainOverlayId.TerritoryAddStraight, 
				5 => TerrainOverlayId.TerritoryAddCornerEmpty, 
				6 => TerrainOverlayId.TerritoryAddStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.ProximityBoost:
		case TerrainOverlayTypeId.ProximityLimitValid:
		case TerrainOverlayTypeId.ProximityLimitInvalid:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.AreaThinEmpty, 
				1 => TerrainOverlayId.AreaThinSide, 
				2 => TerrainOverlayId.AreaThinCornerFull, 
				3 => TerrainOverlayId.AreaThinEnd, 
				4 => TerrainOverlayId.AreaThinStraight, 
				5 => TerrainOverlayId.AreaThinCornerEmpty, 
				6 => TerrainOverlayId.AreaThinStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		// Uses the same territory artwork family as TerritoryGain.
		case TerrainOverlayTypeId.ProximityBoostTargetEntity:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.TerritoryAddEmpty, 
				1 => TerrainOverlayId.TerritoryAddSide, 
				2 => TerrainOverlayId.TerritoryAddCornerFull, 
				3 => TerrainOverlayId.TerritoryAddEnd, 
				4 => TerrainOverlayId.TerritoryAddStraight, 
				5 => TerrainOverlayId.TerritoryAddCornerEmpty, 
				6 => TerrainOverlayId.TerritoryAddStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.TerritoryGainIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.AddSmall;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.AvailableMilitaryCoordIcon:
		case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconInvalid:
		case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconMatch:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Military;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.BuildingMountainMineTarget:
			terrainOverlayInstance.overlayId = TerrainOverlayId.ValidGround;
			quarterTurns = 0;
			break;
		// InvalidFromSide keeps the quarterTurns from the neighbour tests, so this piece turns
		// with the group's missing sides.
		case TerrainOverlayTypeId.BuildingMountainMineInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.InvalidFromSide;
			break;
		case TerrainOverlayTypeId.BuildingMountainMineIconTarget:
		case TerrainOverlayTypeId.BuildingMountainMineIconInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Mining;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.BuildInvalid:
		case TerrainOverlayTypeId.BuildValid:
		case TerrainOverlayTypeId.BuildValidTrack:
		case TerrainOverlayTypeId.SelectTrack:
		case TerrainOverlayTypeId.TrackSelected:
		case TerrainOverlayTypeId.FishAdd:
		case TerrainOverlayTypeId.FishRemove:
		case TerrainOverlayTypeId.GeneralInvalid:
		case TerrainOverlayTypeId.MapEditorFishAll:
		case TerrainOverlayTypeId.MapEditorNaturalResourceAddValid:
		case TerrainOverlayTypeId.MapEditorNaturalResourceAddInvalid:
		case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveValid:
		case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveInvalid:
		case TerrainOverlayTypeId.TileOccupiedByTree:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.AreaSquareThickEmpty, 
				1 => TerrainOverlayId.AreaSquareThickSide, 
				2 => TerrainOverlayId.AreaSquareThickCornerFull, 
				3 => TerrainOverlayId.AreaSquareThickEnd, 
				4 => TerrainOverlayId.AreaSquareThickStraight, 
				5 => TerrainOverlayId.AreaSquareThickCornerEmpty, 
				6 => TerrainOverlayId.AreaSquareThickStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		// The entrance, flag, waypoint, path and tunnel pieces below keep the quarterTurns from
		// the neighbour tests, so their artwork turns with the group's shape.
		case TerrainOverlayTypeId.BuildInvalidEntrance:
			terrainOverlayInstance.overlayId = TerrainOverlayId.BuildingEntrance;
			terrainOverlayInstance.col = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_ENTRANCE_INVALID;
			break;
		case TerrainOverlayTypeId.BuildValidEntrance:
			terrainOverlayInstance.overlayId = TerrainOverlayId.BuildingEntrance;
			break;
		case TerrainOverlayTypeId.BuildStartFlag:
		case TerrainOverlayTypeId.BuildInvalidFlag:
		case TerrainOverlayTypeId.BuildValidFlag:
		case TerrainOverlayTypeId.BuildCompleteFlag:
			terrainOverlayInstance.overlayId = TerrainOverlayId.RoadPost;
			break;
		case TerrainOverlayTypeId.PlaceValidWaypoint:
			terrainOverlayInstance.overlayId = TerrainOverlayId.RoadWaypoint;
			break;
		case TerrainOverlayTypeId.BuildStartPath:
		case TerrainOverlayTypeId.BuildInvalidPath:
		case TerrainOverlayTypeId.BuildValidPath:
		case TerrainOverlayTypeId.BuildCompletePath:
			terrainOverlayInstance.overlayId = TerrainOverlayId.PathEndPoint;
			break;
		case TerrainOverlayTypeId.BuildFishTarget:
		case TerrainOverlayTypeId.BuildFishMatch:
		case TerrainOverlayTypeId.StructureExisting:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.AreaThinEmpty, 
				1 => TerrainOverlayId.AreaThinSide, 
				2 => TerrainOverlayId.AreaThinCornerFull, 
				3 => TerrainOverlayId.AreaThinEnd, 
				4 => TerrainOverlayId.AreaThinStraight, 
				5 => TerrainOverlayId.AreaThinCornerEmpty, 
				6 => TerrainOverlayId.AreaThinStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.BuildFishInvalid:
			// Uses a single standalone piece whatever the edge shape, though the quarterTurns from
			// the neighbour tests still applies.
			terrainOverlayInstance.overlayId = TerrainOverlayId.AreaThickStandalone;
			break;
		case TerrainOverlayTypeId.BuildFishIconTarget:
		case TerrainOverlayTypeId.BuildFishIconInvalid:
		case TerrainOverlayTypeId.BuildFishIconMatch:
		case TerrainOverlayTypeId.MapEditorFishIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Fish;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.BuildInvalidWater:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.WaterInvalidEmpty, 
				1 => TerrainOverlayId.WaterInvalidSide, 
				2 => TerrainOverlayId.WaterInvalidCornerFull, 
				3 => TerrainOverlayId.WaterInvalidEnd, 
				4 => TerrainOverlayId.WaterInvalidStraight, 
				5 => TerrainOverlayId.WaterInvalidCornerEmpty, 
				6 => TerrainOverlayId.WaterInvalidStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.BuildInvalidPartialWater:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.WaterPartialInvalidEmpty, 
				1 => TerrainOverlayId.WaterPartialInvalidSide, 
				2 => TerrainOverlayId.WaterPartialInvalidCornerFull, 
				3 => TerrainOverlayId.WaterPartialInvalidEnd, 
				4 => TerrainOverlayId.WaterPartialInvalidStraight, 
				5 => TerrainOverlayId.WaterPartialInvalidCornerEmpty, 
				6 => TerrainOverlayId.WaterPartialInvalidStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.PriorityLayerRemove:
		case TerrainOverlayTypeId.PriorityLayerAdd:
		case TerrainOverlayTypeId.PriorityLayerCurrent:
		case TerrainOverlayTypeId.PriorityLayerInvalid:
		case TerrainOverlayTypeId.MilitaryRangeSoloOwner:
		case TerrainOverlayTypeId.MilitaryRangeJointOwner:
		case TerrainOverlayTypeId.PriorityLayerAddEmpty:
		case TerrainOverlayTypeId.PriorityLayerCurrentEmpty:
		case TerrainOverlayTypeId.MapEditorHeadquartersMarkerFloor:
			terrainOverlayInstance.overlayId = edgeShape switch
			{
				0 => TerrainOverlayId.AreaThinEmpty, 
				1 => TerrainOverlayId.AreaThinSide, 
				2 => TerrainOverlayId.AreaThinCornerFull, 
				3 => TerrainOverlayId.AreaThinEnd, 
				4 => TerrainOverlayId.AreaThinStraight, 
				5 => TerrainOverlayId.AreaThinCornerEmpty, 
				6 => TerrainOverlayId.AreaThinStandalone, 
				_ => TerrainOverlayId._None, 
			};
			break;
		case TerrainOverlayTypeId.PriorityLayerAddIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Add;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerAddIconEmpty:
			terrainOverlayInstance.overlayId = TerrainOverlayId.AddEmpty;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerRemoveIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Remove;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconPlantTree:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Tree;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTree:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Tree;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTreeEmpty:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TreeEmpty;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.BuildingInvalidFertile:
			terrainOverlayInstance.overlayId = TerrainOverlayId.InvalidFertile;
			break;
		case TerrainOverlayTypeId.BuildingFullWaterIconInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Water;
			quarterTurns = 0;
			break;
		// Sculpt sides use one TileSide piece turned per compass side: west 0, north 1, east 2 and
		// south 3.
		case TerrainOverlayTypeId.SculptSideWestInvalid:
		case TerrainOverlayTypeId.SculptSideWestValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.SculptSideEastInvalid:
		case TerrainOverlayTypeId.SculptSideEastValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			quarterTurns = 2;
			break;
		case TerrainOverlayTypeId.SculptSideNorthInvalid:
		case TerrainOverlayTypeId.SculptSideNorthValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			quarterTurns = 1;
			break;
		case TerrainOverlayTypeId.SculptSideSouthInvalid:
		case TerrainOverlayTypeId.SculptSideSouthValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			quarterTurns = 3;
			break;
		case TerrainOverlayTypeId.SculptWhole:
		case TerrainOverlayTypeId.SculptWholeInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileWhole;
			quarterTurns = 0;
			break;
		// Sculpt corners follow the same scheme with TileCorner: TL 0, TR 1, BR 2 and BL 3.
		case TerrainOverlayTypeId.SculptCornerTL:
		case TerrainOverlayTypeId.SculptCornerTLInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			quarterTurns = 0;
			break;
		case TerrainOverlayTypeId.SculptCornerTR:
		case TerrainOverlayTypeId.SculptCornerTRInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			quarterTurns = 1;
			break;
		case TerrainOverlayTypeId.SculptCornerBL:
		case TerrainOverlayTypeId.SculptCornerBLInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			quarterTurns = 3;
			break;
		case TerrainOverlayTypeId.SculptCornerBR:
		case TerrainOverlayTypeId.SculptCornerBRInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			quarterTurns = 2;
			break;
		case TerrainOverlayTypeId.BuildTrainTunnelStartLayerValid:
		case TerrainOverlayTypeId.BuildTrainTunnelStartLayerInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TunnelStartEnd;
			break;
		case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerValid:
		case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TunnelMiddle;
			break;
		case TerrainOverlayTypeId.BuildOtherPlayerIconInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.OtherPlayer;
			break;
		}
		// The empty cell's origin is the fallback when the type has no overlayId or the atlas
		// dictionary has no entry for it.
		Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
		float cellX = emptyCoordRect.x;
		float cellY = emptyCoordRect.y;
		// Only the entry's x and y are taken, and the cell size still comes from cellWidth and
		// cellHeight.
		if (terrainOverlayInstance.overlayId != 0 && ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(terrainOverlayInstance.overlayId, out var value))
		{
			cellX = value.rect.x;
			cellY = value.rect.y;
			// Padded entries move the origin inward by 8/4096 = 0.001953125 on both axes, and the
			// cell size stays the same.
			if (value.isPadded)
			{
				float padding = 8f;
				cellX += padding / 4096f;
				cellY += padding / 4096f;
			}
		}
		// A rotation other than -1 on the entry replaces every turn chosen above, including the 0
		// that icon types set.
		if (rotation != -1)
		{
			quarterTurns = rotation;
		}
		// topLeft to bottomRight are the cell's top-left, top-right, bottom-left and bottom-right corners,
		// matching the vertex order.
		Vector2 topLeft = new Vector2(cellX, cellY + cellHeight);
		Vector2 topRight = new Vector2(cellX + cellWidth, cellY + cellHeight);
		Vector2 bottomLeft = new Vector2(cellX, cellY);
		Vector2 bottomRight = new Vector2(cellX + cellWidth, cellY);
		// Each case lists the UV given to the top-left, top-right, bottom-left and bottom-right
		// vertex in turn. Case 0 maps every corner to itself, and case 1 gives the top-left vertex
		// the cell's bottom-left corner, a quarter turn. Case 2 makes a half turn, and case 3 is
		// the inverse of case 1.
		switch (quarterTurns)
		{
		case 0:
			uv.Add(topLeft);
			uv.Add(topRight);
			uv.Add(bottomLeft);
			uv.Add(bottomRight);
			break;
		case 3:
			uv.Add(topRight);
			uv.Add(bottomRight);
			uv.Add(topLeft);
			uv.Add(bottomLeft);
			break;
		case 1:
			uv.Add(bottomLeft);
			uv.Add(topLeft);
			uv.Add(bottomRight);
			uv.Add(topRight);
			break;
		case 2:
			uv.Add(bottomRight);
			uv.Add(bottomLeft);
			uv.Add(topRight);
			uv.Add(topLeft);
			break;
		}
	}
}
