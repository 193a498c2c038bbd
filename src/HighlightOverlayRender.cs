using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws one group of tinted overlay tiles into a single mesh. Each tile is a quad, and its artwork
/// is chosen from the atlas by which neighbouring tiles in the same group are also highlighted.
/// </summary>
public class HighlightOverlayRender : BaseMonoBehaviour
{
	public GameObject meshChunk;

	public int id { get; private set; }

	private Mesh landMesh;

	private bool hasDrawn = false;

	/// <summary>
	/// Holds every coordinate in the group being drawn, so neighbour and corner lookups are set
	/// membership tests. It is rebuilt in full before any tile is drawn.
	/// </summary>
	private HashSet<FloorIntVector2> coordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

	/// <summary>
	/// Base lift above the terrain, so the overlay does not z-fight with the ground.
	/// </summary>
	private const float Y_OFFSET = 0.04f;

	/// <summary>
	/// Extra lift per depth step, so stacked groups sort by depth. Depth 3 gives 0.04 + 3 * 0.002 =
	/// 0.046.
	/// </summary>
	private const float Y_OFFSET_INC = 0.002f;

	private float yOffset = 0f;


    public void Init(int id)
    {
        this.id = id;

        // Draw recomputes this from the group's depth, so the id only sets the offset until the
        // first Draw.
        yOffset = Y_OFFSET + (id * Y_OFFSET_INC);
    }

    public void SetId(int id)
    {
        this.id = id;
    }

    public void Clear()
	{
		// Only touches the mesh once something has been drawn. Before the first Draw, landMesh may
		// still be null.
		if (hasDrawn)
		{
			landMesh.Clear();
			hasDrawn = false;
		}
	}

	private Mesh GetMesh()
	{
		if (landMesh == null)
		{
			// Cached on first use so the MeshFilter lookup runs once per renderer.
			landMesh = meshChunk.GetComponent<MeshFilter>().mesh;
		}
		return landMesh;
	}

    public void Draw(HighlightOverlayGroup highlightOverlayGroup)
    {
        // The depth lift goes on the transform, not on the vertices. yOffset is zeroed straight
        // after, so the vertex heights below add nothing extra.
        yOffset = Y_OFFSET + (highlightOverlayGroup.depth * Y_OFFSET_INC);

        transform.position = new Vector3(0, yOffset, 0);
        yOffset = 0f;

        // Clears the old mesh before rebuilding, so tiles from the previous group do not linger.
        Clear();
        Draw(highlightOverlayGroup.layerEntries);
    }

    private void Draw(List<HighlightOverlayGroupLayerEntry> layerEntries)
	{
		// All coordinates must be in the set before the first tile's neighbours are checked.
		// Otherwise edge artwork would depend on entry order.
		coordHash.Clear();
		foreach (HighlightOverlayGroupLayerEntry layerEntry in layerEntries)
		{
			coordHash.Add(layerEntry.layer.coord);
		}
		// These are shared scratch lists, cleared before use. Their contents are only valid until
		// the next user of ReusableData overwrites them.
		List<Vector3> tempVertices = ReusableData.tempVertices;
		tempVertices.Clear();
		List<Color32> tempColors = ReusableData.tempColors;
		tempColors.Clear();
		List<Vector2> tempUVs = ReusableData.tempUVs;
		tempUVs.Clear();
		List<int> tempTriangleList = ReusableData.tempTriangleList1;
		tempTriangleList.Clear();
		Mesh mesh = GetMesh();
		// Index of the first vertex of the current quad. It grows by 4 per tile.
		int num = 0;
		foreach (HighlightOverlayGroupLayerEntry layerEntry2 in layerEntries)
		{
			FloorTileLayer layer = layerEntry2.layer;
            // Vertex order is top-left, top-right, bottom-left, bottom-right, where top means
            // coord.y + 1. The triangle indices and the UV orderings in SetBaseUVs assume this
            // order. Heights are clamped to sea level so overlays sit on the water surface rather
            // than the seabed, then scaled by 0.1 into world units.
            tempVertices.Add(new Vector3(layer.coord.x + 0, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[0]) + yOffset) * 0.1f, layer.coord.y + 1));
            tempVertices.Add(new Vector3(layer.coord.x + 1, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[1]) + yOffset) * 0.1f, layer.coord.y + 1));
            tempVertices.Add(new Vector3(layer.coord.x + 0, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[2]) + yOffset) * 0.1f, layer.coord.y + 0));
            tempVertices.Add(new Vector3(layer.coord.x + 1, (Mathf.Max(FloorData.seaLevel, layer.renderUpperHeightData[3]) + yOffset) * 0.1f, layer.coord.y + 0));
            Color32 color2;
			switch (layerEntry2.overlayTypeId)
			{
			case TerrainOverlayTypeId.BuildInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildFishTarget:
			case TerrainOverlayTypeId.BuildFishIconTarget:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_TARGET;
				break;
			case TerrainOverlayTypeId.BuildFishInvalid:
			case TerrainOverlayTypeId.BuildFishIconInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_INVALID;
				break;
			case TerrainOverlayTypeId.BuildFishMatch:
			case TerrainOverlayTypeId.BuildFishIconMatch:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_MATCH;
				break;
			case TerrainOverlayTypeId.BuildStartFlag:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_START;
				break;
			case TerrainOverlayTypeId.BuildInvalidFlag:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValidFlag:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_VALID;
				break;
			case TerrainOverlayTypeId.BuildCompleteFlag:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_FLAG_COMPLETE;
				break;
			case TerrainOverlayTypeId.BuildInvalidPath:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValidPath:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_VALID;
				break;
			case TerrainOverlayTypeId.BuildStartPath:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_START;
				break;
			case TerrainOverlayTypeId.BuildCompletePath:
			case TerrainOverlayTypeId.BuildValidTrack:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_PATH_COMPLETE;
				break;
			case TerrainOverlayTypeId.SelectTrack:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SELECT_TRACK;
				break;
			case TerrainOverlayTypeId.TrackSelected:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TRACK_SELECTED;
				break;
			case TerrainOverlayTypeId.BuildInvalidEntrance:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_ENTRANCE_INVALID;
				break;
			case TerrainOverlayTypeId.BuildValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.BuildValidEntrance:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_ENTRANCE_VALID;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrent:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentEmpty:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT_EMPTY;
				break;
			case TerrainOverlayTypeId.PriorityLayerAdd:
			case TerrainOverlayTypeId.PriorityLayerAddIcon:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD;
				break;
			case TerrainOverlayTypeId.PriorityLayerAddIconEmpty:
			case TerrainOverlayTypeId.PriorityLayerAddEmpty:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD_EMPTY;
				break;
			case TerrainOverlayTypeId.PriorityLayerRemove:
			case TerrainOverlayTypeId.PriorityLayerRemoveIcon:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_REMOVE;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentIconPlantTree:
			case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTree:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT;
				break;
			case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTreeEmpty:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_CURRENT_EMPTY;
				break;
			case TerrainOverlayTypeId.TerritoryGain:
			case TerrainOverlayTypeId.TerritoryGainIcon:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TERRITORY_GAIN;
				break;
			case TerrainOverlayTypeId.AvailableMilitaryCoord:
			case TerrainOverlayTypeId.AvailableMilitaryCoordIcon:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_AVAILABLE_MILITARY_COORD;
				break;
			case TerrainOverlayTypeId.BuildingMountainMineIconInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildingMountainMineIconTarget:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MOUNTAIN_MINE;
				break;
			case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconMatch:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_ADD;
				break;
			case TerrainOverlayTypeId.SculptSideEastValid:
			case TerrainOverlayTypeId.SculptSideNorthValid:
			case TerrainOverlayTypeId.SculptSideWestValid:
			case TerrainOverlayTypeId.SculptSideSouthValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SCULPT_VALID;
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
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_SCULPT_INVALID;
				break;
			case TerrainOverlayTypeId.FishAdd:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_ADD;
				break;
			case TerrainOverlayTypeId.FishRemove:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_REMOVE;
				break;
			case TerrainOverlayTypeId.GeneralInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_GENERAL_INVALID;
				break;
			case TerrainOverlayTypeId.PriorityLayerInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PRIORITY_INVALID;
				break;
			case TerrainOverlayTypeId.ProximityBoost:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST;
				break;
			case TerrainOverlayTypeId.ProximityLimitValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST;
				break;
			case TerrainOverlayTypeId.ProximityLimitInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.ProximityBoostTargetEntity:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PROXIMITY_BOOST_TARGET_ENTITY;
				break;
			case TerrainOverlayTypeId.PlaceValidWaypoint:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_PLACE_VALID_WAYPOINT;
				break;
			case TerrainOverlayTypeId.MilitaryRangeSoloOwner:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MILITARY_SOLO_OWNER;
				break;
			case TerrainOverlayTypeId.MilitaryRangeJointOwner:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MILITARY_JOINT_OWNER;
				break;
			case TerrainOverlayTypeId.MapEditorFishAll:
			case TerrainOverlayTypeId.MapEditorFishIcon:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_FISH_TARGET;
				break;
			case TerrainOverlayTypeId.StructureExisting:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_STRUCTURE_EXISTING;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceAddValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceAddInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_VALID;
				break;
			case TerrainOverlayTypeId.MapEditorNaturalResourceRemoveInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_MAP_EDITOR_NATURAL_RESOURCE_REMOVE_INVALID;
				break;
			case TerrainOverlayTypeId.MapEditorHeadquartersMarkerFloor:
				// The only type whose tint comes from the entry itself rather than from the shared
				// colour table.
				color2 = layerEntry2.color;
				break;
			case TerrainOverlayTypeId.BuildTrainTunnelStartLayerValid:
			case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerValid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_VALID;
				break;
			case TerrainOverlayTypeId.BuildTrainTunnelStartLayerInvalid:
			case TerrainOverlayTypeId.BuildTrainTunnelMiddleLayerInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			case TerrainOverlayTypeId.TileOccupiedByTree:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_TILE_OCCUPIED_BY_TREE;
				break;
			case TerrainOverlayTypeId.BuildOtherPlayerIconInvalid:
				color2 = ResourceSingleton<GameColours>.Instance.HIGHLIGHT_BUILD_INVALID;
				break;
			// Types with no entry here are drawn untinted.
			default:
				color2 = Color.white;
				break;
			}
			// One colour per vertex, so it is added four times to keep the colour list aligned
			// with the vertex list.
			tempColors.Add(color2);
			tempColors.Add(color2);
			tempColors.Add(color2);
			tempColors.Add(color2);
			// Must add exactly four UVs, one per vertex above, or every later tile's UVs shift.
			SetBaseUVs(layer, layerEntry2.overlayTypeId, layerEntry2.rotation, coordHash, tempUVs);
			// Two triangles per quad: (0,1,2) and (2,1,3) over the vertex order above. Changing
			// either triple flips the face's winding.
			tempTriangleList.Add(num);
			tempTriangleList.Add(num + 1);
			tempTriangleList.Add(num + 2);
			tempTriangleList.Add(num + 2);
			tempTriangleList.Add(num + 1);
			tempTriangleList.Add(num + 3);
			num += 4;
		}
		// Vertices go in before triangles, because the mesh checks triangle indices against the
		// vertex count it already holds.
		mesh.SetVertices(tempVertices);
		mesh.SetUVs(0, tempUVs);
		mesh.SetTriangles(tempTriangleList, 0);
		mesh.SetColors(tempColors);
		hasDrawn = true;
	}

	/// <summary>
	/// Picks the atlas cell for one tile and appends its four UVs in the same corner order as the
	/// vertices. num4 is the edge shape; num3 is a quarter-turn count from 0 to 3.
	/// </summary>
	private void SetBaseUVs(FloorTileLayer layer, TerrainOverlayTypeId overlayTypeId, int rotation, HashSet<FloorIntVector2> coordHash, List<Vector2> uv)
	{
		// Size of one 128-pixel atlas cell in UV units. On a 4096-wide atlas, 128 / 4096 =
		// 0.03125.
		float num = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
		float num2 = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;
		int num3 = 0;
		int num4 = 0;
		int[] tempDirArr = ReusableData.tempDirArr1;
		// Each of the four entries is zero when that side's neighbour is not highlighted.
		layer.GetNeighbours(coordHash, ref tempDirArr);
		// Edge shape by missing sides: 6 = none highlighted (standalone); 3 = three missing (end);
		// 4 = opposite pair 0/2 or 1/3 missing (straight); 2 = adjacent pair missing (full
		// corner); 1 = one missing (side); 0 = all present. num3 turns the shared artwork to face
		// the missing side or sides.
		if (tempDirArr[0] == 0)
		{
			if (tempDirArr[1] == 0)
			{
				if (tempDirArr[2] == 0)
				{
					if (tempDirArr[3] == 0)
					{
						num4 = 6;
						num3 = 0;
					}
					else
					{
						num4 = 3;
						num3 = 2;
					}
				}
				else if (tempDirArr[3] == 0)
				{
					num4 = 3;
					num3 = 3;
				}
				else
				{
					num4 = 2;
					num3 = 2;
				}
			}
			else if (tempDirArr[2] == 0)
			{
				if (tempDirArr[3] == 0)
				{
					num4 = 3;
					num3 = 0;
				}
				else
				{
					num4 = 4;
					num3 = 1;
				}
			}
			else if (tempDirArr[3] == 0)
			{
				num4 = 2;
				num3 = 3;
			}
			else
			{
				num4 = 1;
				num3 = 3;
			}
		}
		else if (tempDirArr[1] == 0)
		{
			if (tempDirArr[2] == 0)
			{
				if (tempDirArr[3] == 0)
				{
					num4 = 3;
					num3 = 1;
				}
				else
				{
					num4 = 2;
					num3 = 1;
				}
			}
			else if (tempDirArr[3] == 0)
			{
				num4 = 4;
				num3 = 0;
			}
			else
			{
				num4 = 1;
				num3 = 2;
			}
		}
		else if (tempDirArr[2] == 0)
		{
			if (tempDirArr[3] == 0)
			{
				num4 = 2;
				num3 = 0;
			}
			else
			{
				num4 = 1;
				num3 = 1;
			}
		}
		else if (tempDirArr[3] == 0)
		{
			num4 = 1;
			num3 = 0;
		}
		// Only a tile surrounded on all four sides checks diagonals. One missing diagonal gives
		// the inner-corner shape 5, turned toward that corner. With none missing, num4 stays 0
		// (the empty interior).
		if (num4 == 0)
		{
			layer.GetCorners(coordHash, ref tempDirArr);
			if (tempDirArr[0] == 0)
			{
				num4 = 5;
				num3 = 3;
			}
			else if (tempDirArr[1] == 0)
			{
				num4 = 5;
				num3 = 2;
			}
			else if (tempDirArr[2] == 0)
			{
				num4 = 5;
				num3 = 0;
			}
			else if (tempDirArr[3] == 0)
			{
				num4 = 5;
				num3 = 1;
			}
		}
		// Starts white. Only the invalid-entrance case tints the artwork here. The quad tint
		// itself comes from the vertex colours.
		TerrainOverlayInstance terrainOverlayInstance = new TerrainOverlayInstance
		{
			col = Color.white
		};
		// Area-style types map the edge shape 0 to 6 onto their own artwork family. Icon types use
		// a single piece and set num3 to 0 so they stay upright. Sculpt sides and corners set a
		// fixed turn to face the edited side. Types not listed keep overlayId 0 and fall back to
		// the empty atlas cell.
		switch (overlayTypeId)
		{
		case TerrainOverlayTypeId.TerritoryGain:
			terrainOverlayInstance.overlayId = num4 switch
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
			terrainOverlayInstance.overlayId = num4 switch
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
		case TerrainOverlayTypeId.ProximityBoostTargetEntity:
			terrainOverlayInstance.overlayId = num4 switch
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
			num3 = 0;
			break;
		case TerrainOverlayTypeId.AvailableMilitaryCoordIcon:
		case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconInvalid:
		case TerrainOverlayTypeId.BuildMilitaryCoreCoordIconMatch:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Military;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.BuildingMountainMineTarget:
			terrainOverlayInstance.overlayId = TerrainOverlayId.ValidGround;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.BuildingMountainMineInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.InvalidFromSide;
			break;
		case TerrainOverlayTypeId.BuildingMountainMineIconTarget:
		case TerrainOverlayTypeId.BuildingMountainMineIconInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Mining;
			num3 = 0;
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
			terrainOverlayInstance.overlayId = num4 switch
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
			terrainOverlayInstance.overlayId = num4 switch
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
			terrainOverlayInstance.overlayId = TerrainOverlayId.AreaThickStandalone;
			break;
		case TerrainOverlayTypeId.BuildFishIconTarget:
		case TerrainOverlayTypeId.BuildFishIconInvalid:
		case TerrainOverlayTypeId.BuildFishIconMatch:
		case TerrainOverlayTypeId.MapEditorFishIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Fish;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.BuildInvalidWater:
			terrainOverlayInstance.overlayId = num4 switch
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
			terrainOverlayInstance.overlayId = num4 switch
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
			terrainOverlayInstance.overlayId = num4 switch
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
			num3 = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerAddIconEmpty:
			terrainOverlayInstance.overlayId = TerrainOverlayId.AddEmpty;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerRemoveIcon:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Remove;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconPlantTree:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Tree;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTree:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Tree;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.PriorityLayerCurrentIconChopTreeEmpty:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TreeEmpty;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.BuildingInvalidFertile:
			terrainOverlayInstance.overlayId = TerrainOverlayId.InvalidFertile;
			break;
		case TerrainOverlayTypeId.BuildingFullWaterIconInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.Water;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.SculptSideWestInvalid:
		case TerrainOverlayTypeId.SculptSideWestValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.SculptSideEastInvalid:
		case TerrainOverlayTypeId.SculptSideEastValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			num3 = 2;
			break;
		case TerrainOverlayTypeId.SculptSideNorthInvalid:
		case TerrainOverlayTypeId.SculptSideNorthValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			num3 = 1;
			break;
		case TerrainOverlayTypeId.SculptSideSouthInvalid:
		case TerrainOverlayTypeId.SculptSideSouthValid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileSide;
			num3 = 3;
			break;
		case TerrainOverlayTypeId.SculptWhole:
		case TerrainOverlayTypeId.SculptWholeInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileWhole;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.SculptCornerTL:
		case TerrainOverlayTypeId.SculptCornerTLInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			num3 = 0;
			break;
		case TerrainOverlayTypeId.SculptCornerTR:
		case TerrainOverlayTypeId.SculptCornerTRInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			num3 = 1;
			break;
		case TerrainOverlayTypeId.SculptCornerBL:
		case TerrainOverlayTypeId.SculptCornerBLInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			num3 = 3;
			break;
		case TerrainOverlayTypeId.SculptCornerBR:
		case TerrainOverlayTypeId.SculptCornerBRInvalid:
			terrainOverlayInstance.overlayId = TerrainOverlayId.TileCorner;
			num3 = 2;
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
		Rect emptyCoordRect = ResourceSingleton<GlobalAssetManager>.Instance.emptyCoordRect;
		float num5 = emptyCoordRect.x;
		float num6 = emptyCoordRect.y;
		// Unknown or unset artwork keeps the empty cell's coordinates, so the tile still gets four
		// valid UVs.
		if (terrainOverlayInstance.overlayId != 0 && ResourceSingleton<GlobalAssetManager>.Instance.terrainOverlayFloorCoordDict.TryGetValue(terrainOverlayInstance.overlayId, out var value))
		{
			num5 = value.rect.x;
			num6 = value.rect.y;
			// Padded cells have an 8-pixel border, so the origin moves inward by 8 / 4096 ≈
			// 0.00195 on each axis. This assumes a 4096-pixel atlas, whatever the sizes used
			// above.
			if (value.isPadded)
			{
				float num7 = 8f;
				num5 += num7 / 4096f;
				num6 += num7 / 4096f;
			}
		}
		// A rotation of -1 means "use the computed turn". Any other value overrides both the
		// neighbour-derived and the per-type turn.
		if (rotation != -1)
		{
			num3 = rotation;
		}
		// item to item4 are the cell's top-left, top-right, bottom-left and bottom-right corners,
		// matching the vertex order.
		Vector2 item = new Vector2(num5, num6 + num2);
		Vector2 item2 = new Vector2(num5 + num, num6 + num2);
		Vector2 item3 = new Vector2(num5, num6);
		Vector2 item4 = new Vector2(num5 + num, num6);
		// Each case gives the same cell turned a further quarter. Case 0 is unrotated. Case 1 maps
		// top-left to the cell's bottom-left, and so on around the quad. Cases 3 and 2 continue
		// the cycle.
		switch (num3)
		{
		case 0:
			uv.Add(item);
			uv.Add(item2);
			uv.Add(item3);
			uv.Add(item4);
			break;
		case 3:
			uv.Add(item2);
			uv.Add(item4);
			uv.Add(item);
			uv.Add(item3);
			break;
		case 1:
			uv.Add(item3);
			uv.Add(item);
			uv.Add(item4);
			uv.Add(item2);
			break;
		case 2:
			uv.Add(item4);
			uv.Add(item3);
			uv.Add(item2);
			uv.Add(item);
			break;
		}
	}
}
