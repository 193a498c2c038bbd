/*
 * Holds one vertical layer of a map tile, such as land, water, bridge or tunnel. The layer stores
 * four corner heights: corner 0 is shared with the WEST and NORTH tiles, 1 with NORTH and EAST, 2
 * with SOUTH and WEST, and 3 with EAST and SOUTH. It also stores a two-terrain split, its
 * occupiers, its road and path links, and links to passable neighbouring layers. Height edits go
 * into renderUpperHeightData, are clamped and verified, and ConfirmUpperHeights copies them into
 * upperHeightData; OnChanged then recomputes slopes, water state and neighbour links and passes
 * the change to the floor renderer. RefreshLandRoute merges committed, drawing and pending route
 * directions into a tile shape and rotation. After Deserialise, OnPostDeserialise resolves
 * references, Init1 computes derived state and Init2 marks the layer ready, and
 * VerifyUpperHeightData clamps nothing before Init2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;

/// <summary>
/// Derives from Priority_Queue's FastPriorityQueueNode, so a layer can be queued directly in a
/// FastPriorityQueue. GetNeighbours(List), GetPathNeighbours and GetCostToNeighbour supply
/// successors and a per-step cost, and Serialise/Deserialise satisfy ISerialisable.
/// </summary>
public class FloorTileLayer : FastPriorityQueueNode, ISerialisable
{
	public static int testCount = 0;

	public const int HEIGHT_CHUNK = 1;
	public const int MAX_SOFT_OCCUPIERS = 5;

	[Flags]
	public enum Type
	{
		AIR,
		LAND,
		WATER,
		PIER,
		BRIDGE,
		ICE,
		MARSH,
		ROAD_BRIDGE,
		ROAD_BRIDGE_CONSTRUCTION,
		TUNNEL,
		_NONE = 255,
	}

	/// <summary>
	/// CalculateLandNeighbours links two layers only when their ConnectableType values are equal;
	/// SetType derives this value from the layer type.
	/// </summary>
	public enum ConnectableType
	{
		GROUND,
		WATER,
		UNPASSABLE,
	}

	/// <summary>
	/// Controls how AddOccupier files an entity. HARD and SEMI_HARD both take the single occupier
	/// slot, and SEMI_HARD is also listed in semiHardOccupiers. SOFT and ENVIRONMENT only join
	/// their own lists.
	/// </summary>
	public enum OccupierType
	{
		HARD,
		SOFT,
		ENVIRONMENT,
		SEMI_HARD,
	}

	public enum LandRouteSetType
	{
		ADD_ROAD,
		ADD_PATH,
		DEPREC_UPGRADE1,
		DEPREC_UPGRADE,
		ROAD_IMPROVER_ROAD,
		ROAD_IMPROVER_PATH,
		ADD_PIER,
	}

	/// <summary>
	/// Set through SetType so that connectableType stays in step; writing this field directly skips
	/// that mapping.
	/// </summary>
	public Type type;
	public ConnectableType connectableType;
	/// <summary>
	/// Tile shape and facing chosen by RefreshLandRoute from the current road and path directions;
	/// a pending removal leaves both unchanged.
	/// </summary>
	public RoadPathNeighbourStatus landRouteNeighbourStatus = RoadPathNeighbourStatus.BLANK;
	public FloorDirection landRouteNeighbourRotation = FloorDirection.NORTH;
	/// <summary>
	/// When the two terrains differ, the segment ids are border ids 0–15 around the tile outline
	/// marking where the split meets the edge. Corners 0, 1, 3 and 2 sit at ids 0, 4, 8 and 12; see
	/// ParseBorder and GetEstimatedHeightAtBorderId.
	/// </summary>
	public TerrainId terrainType1;
	public int terrainType1SegmentId;
	public TerrainId terrainType2;
	public int terrainType2SegmentId;

	/// <summary>
	/// Derived in SetTerrainCategory from the floor's terrain dictionary. fullTerrainCategory is
	/// _NONE when a split layer passes neither segment test, and mostTerrainCategory is only
	/// written when both halves share a category.
	/// </summary>
	public TerrainCategory terrainCategory1 = TerrainCategory._NONE;
	public TerrainCategory terrainCategory2 = TerrainCategory._NONE;
	public TerrainCategory fullTerrainCategory = TerrainCategory._NONE;
	public TerrainCategory mostTerrainCategory = TerrainCategory._NONE;

	public enum NeighbourStatus
	{
		BLANK,
		STRAIGHT,
		CROSS,
		TURN,
		START,
		T,
		END,
		STRAIGHT_DIAG,
		START_DIAG,
		END_DIAG,
		TURN_STRAIGHT_DIAG_45_RIGHT,
		TURN_STRAIGHT_DIAG_45_LEFT,
		TURN_DIAG_STRAIGHT_45_LEFT,
		TURN_DIAG_STRAIGHT_45_RIGHT,
		TURN_STRAIGHT_STRAIGHT_90_RIGHT,
		TURN_STRAIGHT_STRAIGHT_90_LEFT,
		CORNER_DIAG
	};
	public NeighbourStatus neighbourStatus;
	public FloorDirection neighbourRotation;

	/// <summary>
	/// Written by SetTerrainOffsets and ClearTerrainOffsets; the x offset is already mirrored when
	/// terrainTileFlipped is set.
	/// </summary>
	public bool terrainTileFlipped = false;
	public int terrainTileOffsetX = 0;
	public int terrainTileOffsetY = 0;
	public int terrainTileOffsetRotation = 0;

	/// <summary>
	/// Copied from the parent tile by SetParentTile; the uid and every neighbour direction offset
	/// are computed from it.
	/// </summary>
	public FloorIntVector2 coord = new FloorIntVector2(0, 0);

	public enum DetailType
	{
		_None = 0,

		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Blocks)]
		SandShells1 = 1,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Stones)]
		SandStones = 2,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Stones)]
		SandStarfish1 = 3,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Blocks)]
		SandShells2 = 4,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Stones)]
		SandStarfish2 = 5,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Sand, detailGroup = DetailTypeGroup.Blocks)]
		SandSmallStones = 6,

		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassFlowers1 = 17,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassFlowers2 = 18,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassFlowers3 = 19,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassTufts1 = 20,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassTufts2 = 21,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassTufts3 = 22,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassFlowersTuft = 23,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassStones1 = 24,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks1 = 25,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		GrassStones2 = 26,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks2 = 27,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks3 = 28,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks4 = 29,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks5 = 30,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Stones)]
		GrassBlocks6 = 31,

		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		MeadowFlowers1 = 33,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		MeadowFlowers2 = 34,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		MeadowFlowers3 = 35,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		MeadowFlowers4 = 36,
		[InEditor(BuildingType.Type.INVALID_OR_ALL, TerrainCategory.Fertile, detailGroup = DetailTypeGroup.Blocks)]
		MeadowFlowers5 = 37,

		_Empty = 255, //Using 255 signifies no decoration
	}

	public enum DetailTypeGroup
	{
		GrassFlowers,
		MeadowFlowers,
		Blocks,
		Stones
	};

	public DetailType floorDetailTypeId = DetailType._Empty;
	/// <summary>
	/// Random rotations chosen by SetDetail fall in 0–2; explicit values are stored as given.
	/// </summary>
	public byte floorDecorationRotation = 0;

	/// <summary>
	/// id is the layer's index within its tile and is saved as a single byte; uid packs coord and
	/// id as shown in the constructor.
	/// </summary>
	public int id;
	public int uid;

	//layer stack height
	public int lowHeight { get; private set; }

	//layer stack height
	public int topHeight { get; private set; }

	/// <summary>
	/// Number of corners at topHeight, from 1 to 4. CalculateTerrain treats a single corner
	/// touching the next boundary as not crossing it.
	/// </summary>
	public int topHeightCount { get; private set; }

	/// <summary>
	/// Recomputed in CalculateSlopeAndHeights from corners 1 and 2 (see there). It is used for
	/// neighbour slopes, water-link checks and the leeway to the layer below.
	/// </summary>
	public int avgUpperHeight { get; private set; }

	public int avgLowerHeight { get; private set; }

	/// <summary>
	/// Four-corner mean of upper heights minus four-corner mean of lower heights. SetLayerBelow
	/// uses it as the leeway when nothing lies below.
	/// </summary>
	public int avgLayerHeight { get; private set; }

	public Flag flag { get; private set; }

	/// <summary>
	/// The single hard occupier, or the most recent semi-hard one; Can* checks, sculpting and route
	/// placement read this slot.
	/// </summary>
	public Entity occupier { get; private set; }

	public List<Entity> semiHardOccupiers = new List<Entity>();
	public List<Entity> environmentOccupiers = new List<Entity>();
	public List<Entity> softOccupiers = new List<Entity>();

	public Entity tempOccupier { get; private set; }

	public Entity preparedOccupier { get; private set; }

	//tile this layer belongs to
	public FloorTile parentTile { get; private set; }

	/// <summary>
	/// Created on first GetRef call and reused afterwards, so callers share one FloorTileLayerRef
	/// per layer.
	/// </summary>
	FloorTileLayerRef myRef;

	public int[] origHeightData = new int[4]; //height backup when initialised
	public int[] upperHeightData = new int[4]; //upper height points, including water
	/// <summary>
	/// Working copy edited by sculpting, previews and resets; ConfirmUpperHeights copies it into
	/// upperHeightData, and derived heights follow the committed copy.
	/// </summary>
	public int[] renderUpperHeightData = new int[4]; //upper height points, including water
	public int[] lowerHeightData = new int[4]; //lower height points

	/// <summary>
	/// Snapshot of renderUpperHeightData taken by StoreCurrentHeight. isStoredEmpty tells whether a
	/// snapshot is held, so the first snapshot survives repeated temp edits until ClearStoredHeight
	/// or ResetFromStoredHeight.
	/// </summary>
	public int[] storedHeightData = new int[4];
	public int storedTopHeight;
	public int storedLowHeight;

	bool isStoredEmpty = true;

	/// <summary>
	/// Recomputed by SetLayerAbove; CanPlaceLandRoute requires at least
	/// FloorData.unitHeightLeewayNeeded.
	/// </summary>
	public int upperHeightLeeway = int.MaxValue;//amount of height until layer above
	/// <summary>
	/// Recomputed by SetLayerBelow and saved as a single byte by Serialise.
	/// </summary>
	public int lowerHeightLeeway = byte.MaxValue;//amount of height until layer below

	/// <summary>
	/// Height taken above the surface by an occupier. SetHeightOccupation keeps it at 0 or more,
	/// Serialise writes it as a byte, and a loaded 255 is read back as 0.
	/// </summary>
	public int heightOccupation = 0;

	/// <summary>
	/// Cached answer returned by IsBelowWater. It is refreshed by UpdateIsBelowWater during
	/// non-temp terrain OnChanged calls, by ExternalSetBelowWater and by loading.
	/// </summary>
	bool isBelowWater;

	/// <summary>
	/// SetLayerAbove and SetLayerBelow assign these and also recompute the leeway fields; assigning
	/// the fields directly does not.
	/// </summary>
	public FloorTileLayer layerAbove;
	public FloorTileLayer layerBelow;

	/// <summary>
	/// From CalculateSlopeAndHeights: slopeNS is the north-edge mean minus the south-edge mean,
	/// slopeWE is the west-edge mean minus the east-edge mean, and maxSlope is topHeight minus
	/// lowHeight.
	/// </summary>
	public float slopeNS;
	public float slopeWE;
	public float maxSlope;

	/// <summary>
	/// Cached semiHardOccupiers.Count, refreshed whenever this class changes that list.
	/// RemoveOccupier skips its scan while the cache is 0.
	/// </summary>
	int semiHardOccupierCount;

	/// <summary>
	/// Committed route type. _INTERNAL marks building ground or an internal link; HasAnyLandRoutes,
	/// RefreshSpeedMultiplier and GetPathNeighbours treat it as no real route.
	/// </summary>
	public LandRouteID landRouteTypeId = LandRouteID._None;
	/// <summary>
	/// Type shown while a route is being drawn; GetHighestLandRouteTypeId lets it override the
	/// committed type.
	/// </summary>
	public LandRouteID drawingLandRouteTypeId = LandRouteID._None;
	public LandRouteID waypointedLandRouteTypeId = LandRouteID._None;
	/// <summary>
	/// Summary of preparedLandRoutes computed by UpdatePrepared. _Removal means a pending clear is
	/// in force.
	/// </summary>
	public LandRouteID preparedLandRouteTypeId = LandRouteID._None;
	/// <summary>
	/// Movement speed factor kept by RefreshSpeedMultiplier, reset to 1 when ClearAllLandRoutes
	/// empties the links.
	/// </summary>
	public float speedMultiplier = 1f;
	public HashSet<FloorIntVector2> drawingLandRouteDirections;
	/// <summary>
	/// LandRoute entities running over this layer. Older saves store them as uids in ppRoadUIds,
	/// which OnPostDeserialise resolves.
	/// </summary>
	public List<LandRoute> roads = new List<LandRoute>();
	int[] ppRoadUIds = new int[0];
	/// <summary>
	/// Committed link directions, each an offset to an edge-adjacent tile such as (1,0). The set is
	/// null when there are none, and callers test for null first.
	/// </summary>
	public HashSet<FloorIntVector2> pathDirectionHash;
	/// <summary>
	/// Scratch list rebuilt on every RefreshLandRoute from committed, drawing and prepared
	/// directions.
	/// </summary>
	List<FloorIntVector2> pathNeighbourDirections;

	//list of neighbouring layers, these points in same/different tiles
	List<FloorTileLayer> neighbourTileLayers = new List<FloorTileLayer>();

	//height difference to a neighbour from a layer
	public Dictionary<FloorTileLayer, int> neighboursTileLayerSlopes = new Dictionary<FloorTileLayer, int>();

	/// <summary>
	/// Mirrors accessibilityData.isPassable when set through SetIsPassable; ClearAccessibility
	/// resets it to true.
	/// </summary>
	public bool isPassable = true;

	/// <summary>
	/// Optional attachments, all written by Serialise. The reserved, accessibility, sub-height and
	/// land-route kinds also get a typed field through AssignDataComponent; other kinds, such as
	/// bridge data, are found with GetDataComponent.
	/// </summary>
	List<FloorTileLayerDataComponent> dataComponents = new List<FloorTileLayerDataComponent>();
	public ReservedOccupierData reservedOccupierData;
	public FloorTileLayerAccessibilityData accessibilityData;
	public FloorTileLayerSubHeightData subHeightData;
	public FloorTileLayerLandRouteData landRouteData;

	/// <summary>
	/// Set by Deserialise when an older map-editor save carried inline route data;
	/// OnPostDeserialise then adds a land-route component.
	/// </summary>
	bool hasLoadedOldLandRouteData = false;

	/// <summary>
	/// A pending route edit tied to a command uid. Add links dir with landRouteTypeId, Remove drops
	/// dir, and Clear drops every direction. RefreshLandRoute applies the entries in list order on
	/// top of the committed links.
	/// </summary>
	public class PreparedLandRoute
	{
		public enum Type
		{
			Add,
			Remove,
			Clear
		}

		public Type type;
		public LandRouteID landRouteTypeId = LandRouteID._None;
		public FloorIntVector2 dir = new FloorIntVector2();
		public int cmdUId = 0;
	}
	/// <summary>
	/// Created lazily by the Add* methods; the Remove* methods and UpdatePrepared expect the list
	/// to exist.
	/// </summary>
	public List<PreparedLandRoute> preparedLandRoutes;

	/// <summary>
	/// Ambience weights. Trees add to the forest factor, and OnPostDeserialise and
	/// SetShorelineInfluence fill the shoreline factor, with deep sea as 1 minus shoreline on
	/// water.
	/// </summary>
	public float ambienceForestFactor = 0f;
	public float ambienceShorelineFactor = 0f;
	public float ambienceDeepSeaFactor = 0f;

	//after creation of layer, errors in layer are checked, must be checked before using
	bool hasInit = false;

	//use caution with this, may cause layer corruption if set to true and not changed back
	public static bool isChangedLocked = false;

	public float[] sculptHeightAdjust = new float[] { -1, -1, -1, -1 };

	public enum RoadPathNeighbourStatus
	{
		BLANK,
		ROAD_STANDALONE,
		ROAD_STRAIGHT,
		ROAD_CROSS,
		ROAD_TURN,
		ROAD_START,
		ROAD_T,
		PATH_STANDALONE,
		PATH_STRAIGHT,
		PATH_CROSS,
		PATH_TURN,
		PATH_START,
		PATH_T,
		ROAD_STRAIGHT_W,
		ROAD_STRAIGHT_WE,
		ROAD_TURN_N,
		ROAD_TURN_W,
		ROAD_TURN_NW,
		ROAD_START_W,
		ROAD_START_N,
		ROAD_START_E,
		ROAD_START_NW,
		ROAD_START_NE,
		ROAD_START_WE,
		ROAD_START_NWE,
		ROAD_T_N
	};

	public int tempHeightOffsetAdjust;
	public bool tempIsBypassVerify;

	/// <summary>
	/// Bumped by the parameterless constructor and the finalizer. The other constructor chains
	/// through this(), so every instance is counted.
	/// </summary>
	public static int constructorCount = 0;
	public static int destructorCount = 0;

	public FloorTileLayer()
	{
		constructorCount++;
	}
	~FloorTileLayer()
	{
		destructorCount++;
	}

	/// <summary>
	/// uid is x + y*1000 + id*1000000; coord (12, 34) with layer id 2 gives 12 + 34000 + 2000000 =
	/// 2034012, and values stay distinct only while x and y are below 1000. SetParentTile runs
	/// first so coord matches the tile.
	/// </summary>
	public FloorTileLayer(FloorTile parentTile, int layerId, Type type) : this()
	{
		SetParentTile(parentTile);

		id = layerId;
		uid = parentTile.coord.x + parentTile.coord.y * 1000 + id * 1000 * 1000;
		SetType(type);
	}

	public void SetParentTile(FloorTile parentTile)
	{
		this.parentTile = parentTile;
		this.coord = parentTile.coord;
	}

	/// <summary>
	/// Ground connection covers land, pier, bridge, ice and both road-bridge types; water connects
	/// as WATER, and every other type, including marsh and tunnel, becomes UNPASSABLE.
	/// </summary>
	public void SetType(Type type)
	{
		this.type = type;

		switch (type) {
		case Type.LAND:
		case Type.PIER:
		case Type.BRIDGE:
		case Type.ICE:
		case Type.ROAD_BRIDGE:
		case Type.ROAD_BRIDGE_CONSTRUCTION:
			connectableType = ConnectableType.GROUND;
			break;
		case Type.WATER:
			connectableType = ConnectableType.WATER;
			break;
		default:
			connectableType = ConnectableType.UNPASSABLE;
			break;
		}
	}

	/// <summary>
	/// Completes a load. It rebuilds the uid, lets each data component attach to this layer,
	/// re-derives terrain categories, resolves saved road uids and seeds shoreline and deep-sea
	/// ambience. Because it reads other tiles through Game.instance.floorData and AudioManager,
	/// those must already be loaded.
	/// </summary>
	public void OnPostDeserialise()
	{
		//setup variables
		uid = coord.x + coord.y * 1000 + id * 1000 * 1000;

		//data components:
		for (int i = dataComponents.Count; i-- > 0;) {
			// Components are visited from the last to the first; each receives this layer.
			dataComponents[i].OnPostDeserialise(this);
		}

		SetTerrainCategory();

		// ppRoadUIds is only filled by the older route block in Deserialise. A uid that no longer
		// resolves is logged and skipped, so roads never gets null entries from this step.
		for (int i = 0, n = ppRoadUIds.Length; i < n; i++) {
			LandRoute road = Game.instance.GetEntityByUId<LandRoute>(ppRoadUIds[i]);
			if (road != null) {
				roads.Add(road);
			}
			if (road == null) {
				Debug.Log("FTL no road:" + ToString());
			}
		}

		// Recomputes the water flag when either the current or the scenario bundle is older than
		// the format that saves it; this reads layerAbove and layerBelow, which must already be
		// set.
		if (Game.instance.currentBundleVersion < 260 || Game.instance.scenarioBundleVersion < 260)
			UpdateIsBelowWater();

		// A top water layer starts with deep-sea ambience equal to 1 minus its shoreline factor;
		// SetShorelineInfluence keeps the two in step afterwards.
		if (type == FloorTileLayer.Type.WATER && layerAbove == null)
			ambienceDeepSeaFactor = 1f - ambienceShorelineFactor;

		// A partly flooded land layer (below water but not fully) is a shoreline: the tile's top
		// water layer gets full shoreline influence and nearby tiles get a falloff.
		if (type == FloorTileLayer.Type.LAND) {
			float maxDist = AudioManager.instance.shorelineInfluenceRadius;
			int maxDistInt = Mathf.FloorToInt(maxDist);
			if (IsBelowWater() && !IsFullyBelowWater()) {
				parentTile.GetTopWaterLayer().ambienceShorelineFactor = 1f;
				// Scans a square of side 2*floor(radius)+1 and keeps tiles inside the circle. For
				// a radius of 4.0, a tile at distance 2 gets 1 - 2/4 = 0.5 on every layer, and
				// SetShorelineInfluence keeps the largest value offered by any shoreline.
				for (int dx = -maxDistInt; dx <= maxDistInt; dx++) {
					for (int dy = -maxDistInt; dy <= maxDistInt; dy++) {
						FloorIntVector2 adjacent = new FloorIntVector2(coord.x + dx, coord.y + dy);
						float dist = FloorIntVector2.Distance(coord, adjacent);
						if (dist < maxDist) {
							float relDist = 1f - (dist / maxDist);
							FloorTile tile = Game.instance.floorData.GetFloorTile(adjacent);
							if (tile != null) {
								foreach (FloorTileLayer layer in tile.layers) {
									layer.SetShorelineInfluence(relDist);
								}
							}
						}
					}
				}
			}
		}

		// Ensures landRouteData exists for layers whose route fields came from the older inline
		// block.
		if (hasLoadedOldLandRouteData) {
			CreateDataComponent(new FloorTileLayerLandRouteData());
		}
	}

	/// <summary>
	/// First init pass. It derives categories, then slopes and heights, then neighbour links; the
	/// links compare committed edge heights with adjacent tiles, so those tiles' heights must be
	/// loaded.
	/// </summary>
	public void Init1()
	{
		SetTerrainCategory();
		//init calcs
		CalculateSlopeAndHeights();
		CalculateNeighbours();
	}
	/// <summary>
	/// Marks the layer ready; before this, VerifyUpperHeightData leaves render heights unchanged.
	/// </summary>
	public void Init2()
	{
		hasInit = true;
	}

	/// <summary>
	/// Looks both terrain ids up in the floor's terrain dictionary, and an id missing from it
	/// leaves that category unchanged. Matching categories fill both fullTerrainCategory and
	/// mostTerrainCategory; a split layer only gets fullTerrainCategory, and only when a segment
	/// test below passes.
	/// </summary>
	void SetTerrainCategory()
	{
		TerrainDataInfo tdi;
		if (Game.instance.floorData.terrainDict.TryGetValue(terrainType1, out tdi))
			terrainCategory1 = tdi.terrainCategory;

		if (Game.instance.floorData.terrainDict.TryGetValue(terrainType2, out tdi))
			terrainCategory2 = tdi.terrainCategory;

		if (terrainCategory1 == terrainCategory2) {
			fullTerrainCategory = mostTerrainCategory = terrainCategory1;
		} else {
			fullTerrainCategory = TerrainCategory._NONE;

			// Segment ids 0–2 are shifted by 16 so a split that wraps past border id 0 measures
			// short. For example, segments 0 and 2 become 16 and 18, tempAbsDiff is 2, hasSeg0Mid
			// holds, and since 18 >= 16 category 1 is chosen. When neither test passes,
			// fullTerrainCategory stays _NONE.
			int adjustSegment0 = terrainType1SegmentId <= 2 ? terrainType1SegmentId + 16 : terrainType1SegmentId;
			int adjustSegment1 = terrainType2SegmentId <= 2 ? terrainType2SegmentId + 16 : terrainType2SegmentId;
			int tempAbsDiff = Mathf.Abs(adjustSegment0 - adjustSegment1);
			int absDiff = Mathf.Abs(terrainType1SegmentId - terrainType2SegmentId);
			bool hasSeg0Mid = (tempAbsDiff <= 2 || (tempAbsDiff == 4 && adjustSegment0 % 4 == 0));
			bool hasSeg1Mid = (absDiff <= 2 || (absDiff == 4 && adjustSegment0 % 4 == 0));
			if (hasSeg0Mid) {
				fullTerrainCategory = (adjustSegment1 >= adjustSegment0) ? terrainCategory1 : terrainCategory2;
			} else if (hasSeg1Mid) {
				fullTerrainCategory = (adjustSegment1 <= adjustSegment0) ? terrainCategory1 : terrainCategory2;
			}
		}
	}

	/// <summary>
	/// With isOnCreation, the flag also becomes the hard occupier and the route shape is refreshed;
	/// otherwise only the field is set.
	/// </summary>
	public void SetFlag(Flag flag, bool isOnCreation)
	{
		this.flag = flag;
		if (isOnCreation) {
			AddOccupier(flag, OccupierType.HARD);
			RefreshLandRoute();
		}
	}

	/// <summary>
	/// Clears the field and removes whatever entity holds the hard slot, with all of
	/// RemoveOccupier's side effects.
	/// </summary>
	public void UnsetFlag()
	{
		flag = null;
		RemoveOccupier();
	}

	/// <summary>
	/// Adds to a running total, so a contribution is undone by passing its negative.
	/// </summary>
	public void AdjustTreeInfluence(float val)
	{
		ambienceForestFactor += val;
	}

	/// <summary>
	/// Keeps the largest shoreline value offered, so overlapping shores never lower it; for water,
	/// the deep-sea factor is recomputed as 1 minus that value.
	/// </summary>
	public void SetShorelineInfluence(float val)
	{
		if (val > ambienceShorelineFactor) {
			ambienceShorelineFactor = val;
			if (type == Type.WATER)
				ambienceDeepSeaFactor = 1f - ambienceShorelineFactor;
		}
	}

	public void SetTempOccupier(Entity tempOccupier)
	{
		this.tempOccupier = tempOccupier;
	}

	public void SetPreparedOccupier(Entity preparedOccupier)
	{
		this.preparedOccupier = preparedOccupier;
	}

	public void UnsetPreparedOccupier()
	{
		preparedOccupier = null;
	}

	bool isOccupierPreparedDestroyed = false;
	public void SetPreparedOccupierDestroyed()
	{
		isOccupierPreparedDestroyed = true;
	}

	public void UnsetPreparedOccupierDestroyed()
	{
		isOccupierPreparedDestroyed = false;
	}

	/// <summary>
	/// Any building occupier first marks the ground as an _INTERNAL route. HARD replaces the single
	/// slot and, unless restoring a save (isOnPostDes), destroys environment occupiers and drops
	/// any reservation. SEMI_HARD also takes the slot and joins semiHardOccupiers. SOFT and
	/// ENVIRONMENT only append, with no duplicate check.
	/// </summary>
	public void AddOccupier(Entity entity, OccupierType type, bool isOnPostDes = false)
	{
		if (entity.type == EntityInfo.Type.BUILDING)
			landRouteTypeId = LandRouteID._INTERNAL;
		
		switch (type) {
		case OccupierType.HARD:
			occupier = entity;
			if (!isOnPostDes) {
				ClearEnvironmentOccupiers();

				if (reservedOccupierData != null) {
					dataComponents.Remove(reservedOccupierData);
				}
				reservedOccupierData = null;
			}
			break;
		case OccupierType.SOFT:
			softOccupiers.Add(entity);
			break;
		case OccupierType.ENVIRONMENT:
			environmentOccupiers.Add(entity);
			break;
		case OccupierType.SEMI_HARD:
			occupier = entity;
			semiHardOccupiers.Add(entity);
			// The cached count lets RemoveOccupier skip scanning while no semi-hard occupiers
			// remain.
			semiHardOccupierCount = semiHardOccupiers.Count;
			break;
		}
	}

	/// <summary>
	/// Destroys occupiers whose entity type is in allowedTypesHash; flora also needs its category
	/// in allowedFloraCategoriesHash. Semi-hard entries go first, then the hard slot (read after
	/// that loop), then environment occupiers if flora and rocks are both allowed, and finally
	/// routes, via an unforced ClearAllLandRoutes.
	/// </summary>
	public void ClearAllOccupiers(HashSet<EntityInfo.Type> allowedTypesHash, HashSet<Flora.Category> allowedFloraCategoriesHash)
	{
		for (int i = semiHardOccupiers.Count; i-- > 0;) {
			// Re-checks the index in case the list shrank while an entity was being destroyed.
			if (i < semiHardOccupiers.Count) {
				Entity entity = semiHardOccupiers[i];
				if (allowedTypesHash.Contains(entity.type)) {
					if (entity.type == EntityInfo.Type.FLORA) {
						if (allowedFloraCategoriesHash.Contains(entity.GetInfo<FloraInfo>().category))
							Game.instance.DestroyEntity(entity);
					} else {
						Game.instance.DestroyEntity(entity);
					}
				}
			}
		}
		
		if (occupier != null) {
			if (allowedTypesHash.Contains(occupier.type)) {
				if (occupier.type == EntityInfo.Type.FLORA) {
					if (allowedFloraCategoriesHash.Contains(occupier.GetInfo<FloraInfo>().category))
						Game.instance.DestroyEntity(occupier);
				} else {
					Game.instance.DestroyEntity(occupier);
				}
			}
		}
		if (allowedTypesHash.Contains(EntityInfo.Type.FLORA) && allowedFloraCategoriesHash.Contains(Flora.Category.Rock)) {
			ClearEnvironmentOccupiers();
		}

		ClearAllLandRoutes();
	}

	/// <summary>
	/// With a road, drops each stored direction whose linked neighbour lacks the same first road,
	/// so roads must hold at least one entry here. Removals are collected first because the set
	/// cannot change during enumeration. Without a road, only the route id is reset to _None and
	/// the directions remain.
	/// </summary>
	public void ClearAllPaths()
	{
		if (pathDirectionHash == null || pathDirectionHash.Count == 0)
			return;
		
		if (landRouteTypeId.IsRoad()) {
			int roadUId = roads[0].uid;
			var removeList = new List<FloorIntVector2>();
			foreach (var neighbourDirection in pathDirectionHash) {
				bool shouldRemoveNeighbour = true;
				// A stored path direction that no longer resolves to a linked neighbour is removed.
				var neighbourLayer = GetNeighbour(neighbourDirection);
				if (neighbourLayer != null && neighbourLayer.landRouteTypeId.IsRoad()) {
					if (neighbourLayer.roads.Count > 0) {
						if (neighbourLayer.roads[0].uid == roadUId) {
							shouldRemoveNeighbour = false;
						}
					}
				}
				if (shouldRemoveNeighbour) {
					removeList.Add(neighbourDirection);
				}
			}
			foreach (var removeNeighbour in removeList) {
				pathDirectionHash.Remove(removeNeighbour);
			}
		} else {
			landRouteTypeId = LandRouteID._None;
		}

		RefreshLandRoute();
	}

	/// <summary>
	/// Removes one committed direction. Unless forced, any non-flag occupier blocks the change.
	/// Removing the last direction nulls the set and resets the route to _None, and the shape is
	/// refreshed whenever a set existed.
	/// </summary>
	public void ClearPath(FloorIntVector2 pathDirection, bool isForce = false)
	{
		if (!isForce && occupier != null) {
			if (occupier.type != EntityInfo.Type.FLAG)
				return;
		}

		if (pathDirectionHash != null) {
			pathDirectionHash.Remove(pathDirection);
            if (pathDirectionHash.Count == 0) {
                pathDirectionHash = null;
                landRouteTypeId = LandRouteID._None;
            }
			RefreshLandRoute();
		}
	}

	/// <summary>
	/// Unless forced, runs only with no occupier or a track occupier. For each direction, the
	/// neighbour is the linked layer or, failing that, the tile's top layer; a missing layer drops
	/// the direction. A same-owner neighbour keeps the link if it is an owned building entered from
	/// here or carries roads[0]; otherwise the link is dropped unless this layer holds a flag. A
	/// different owner always loses the link, and dropped links are also cleared on the neighbour's
	/// side.
	/// </summary>
	public void ClearAllLandRoutes(bool isForce = false)
	{
		if (!isForce && occupier != null) {
			if (occupier.type != EntityInfo.Type.TRACK)
				return;
		}

		// Shared scratch list. The nested ClearPath calls reach RefreshLandRoute, which uses
		// tempDirList1 and tempDirList2, so this list survives the loop; removals wait until
		// enumeration ends.
		List<FloorIntVector2> removeList = ReusableData.tempDirList3;
		removeList.Clear();
		// -1 stands for no road when this layer carries none.
		int roadUId = -1;
		if (roads.Count > 0)
			roadUId = roads[0].uid;
		
		if (pathDirectionHash != null) {
            foreach (var neighbourDirection in pathDirectionHash) {
                var neighbourLayer = GetNeighbour(neighbourDirection);
                if (neighbourLayer == null) {
                    neighbourLayer = Game.instance.floorData.GetTopLayer(coord + neighbourDirection);
                }
                if (neighbourLayer != null) {
        			if (neighbourLayer.parentTile.owner == parentTile.owner) {
        				Building building;
        				if (neighbourLayer.HasOccupier(out building)) {
        					if (building.ownerData.owner == parentTile.owner) {
        						if (building.occupierData.IsEntranceLayer(this)) {
        							continue;
        						}
        					}
        				}

        				if (neighbourLayer.roads.Count > 0) {
        					if (neighbourLayer.roads.Exists(_r => _r.uid == roadUId)) {
        						continue;
        					}
        				}

        				bool shouldRemoveNeighbour = true;
        				if (occupier != null) {
        					if (occupier.type == EntityInfo.Type.FLAG) {
        						shouldRemoveNeighbour = false;
        					}
        				}
        				if (shouldRemoveNeighbour) {
        					removeList.Add(neighbourDirection);
                            neighbourLayer.ClearPath(FloorIntVector2.Reverse(neighbourDirection), isForce);
        				}
        			} else {
        				removeList.Add(neighbourDirection);
                        neighbourLayer.ClearPath(FloorIntVector2.Reverse(neighbourDirection), isForce);
        			}
        		} else {
        			removeList.Add(neighbourDirection);
        		}
        	}
        }

		for (int i = removeList.Count; i-- > 0;) {
			pathDirectionHash.Remove(removeList[i]);
		}

		// With every link gone, the route and speed are reset. If links remain but no road entity
		// does, the id becomes GetEquivalentPath's result, or _None for _INTERNAL; a _None result
		// leaves the id as it was.
		if (pathDirectionHash != null && pathDirectionHash.Count == 0) {
			pathDirectionHash = null;
			landRouteTypeId = LandRouteID._None;
			speedMultiplier = 1f;
		} else if (roads.Count == 0) {
			LandRouteID equivValue = landRouteTypeId.GetEquivalentPath();
			//"_INTERNAL" represents an internal territory path connection. If it isn't connected to a road, it just has no path.
			if (equivValue == LandRouteID._INTERNAL) {
				landRouteTypeId = LandRouteID._None;
			}
			else if (equivValue != LandRouteID._None) {
				landRouteTypeId = equivValue;
			}
		}

		RefreshLandRoute();
	}

	/// <summary>
	/// Removes whatever holds the hard slot. With an empty slot it still marks the layer passable
	/// and leaves routes alone.
	/// </summary>
	public void RemoveOccupier()
	{
		RemoveOccupier(occupier);
	}

	/// <summary>
	/// Marks the layer passable first, which creates accessibility data if missing. For the hard
	/// occupier it empties the slot, tells the owner's AI the layer is free, clears routes unless
	/// the leaver is a track, and drops accessibility data and height occupation. Any other entity
	/// is removed from the soft and environment lists. Matching semi-hard entries are removed in
	/// every case.
	/// </summary>
	public void RemoveOccupier(Entity entity)
	{
		SetIsPassable(true);

		if (entity != null) {
			if (entity == occupier) {
				occupier = null;

				if (parentTile.owner != null && parentTile.owner.ai != null) {
					parentTile.owner.ai.OnFreedFloorTileLayer(this);
				}

				if (entity.type != EntityInfo.Type.TRACK) {
					if (landRouteTypeId != LandRouteID._None) {
						ClearAllLandRoutes();
					}
				}

				ClearAccessibility();
				ClearHeightOccupation();
			} else {
				RemoveSoftOccupier(entity);
				RemoveEnvironmentOccupier(entity);
			}
		}

		if (semiHardOccupierCount > 0) {
			for (int i = semiHardOccupiers.Count; i-- > 0;) {
				if (semiHardOccupiers[i] == entity) {
					semiHardOccupiers.RemoveAt(i);
				}
			}
			semiHardOccupierCount = semiHardOccupiers.Count;
		}
	}

	/// <summary>
	/// List.Remove drops only the first matching entry.
	/// </summary>
	public void RemoveSoftOccupier(Entity entity)
	{
		softOccupiers.Remove(entity);
	}

	public void RemoveEnvironmentOccupier(Entity entity)
	{
		environmentOccupiers.Remove(entity);
	}

	/// <summary>
	/// Walks from the end so indices stay valid if destruction unlinks entries, then empties the
	/// list regardless.
	/// </summary>
	public void ClearEnvironmentOccupiers()
	{
		for (int i = environmentOccupiers.Count; i-- > 0;) {
			Game.instance.DestroyEntity(environmentOccupiers[i]);
		}
		environmentOccupiers.Clear();
	}

	/// <summary>
	/// Sends each environment occupier a visibility event with 1 for visible and 0 for hidden.
	/// </summary>
	public void SetEnvironmentOccupierVisibility(bool isVisible)
	{
		for (int i = environmentOccupiers.Count; i-- > 0;) {
			environmentOccupiers[i].AddEvent(EntityEvent.Type.EntityToggleVisibility, isVisible ? 1 : 0);
		}
	}

	/// <summary>
	/// Records the entity type and type id that will occupy this layer and the reserving entity's
	/// uid. A later HARD AddOccupier or Unreserve removes the record.
	/// </summary>
	public void ReserveForFutureOccupier(EntityInfo.Type entityType, byte entityTypeId, Entity sourceEntity)
	{
		CreateDataComponent(new ReservedOccupierData() {
			entityType = entityType,
			entityTypeId = entityTypeId,
			sourceEntityUId = sourceEntity.uid
		});
	}

	public bool IsReservedBy()
	{
		return reservedOccupierData != null;
	}

	/// <summary>
	/// Compares the reserving entity by uid, not by reference.
	/// </summary>
	public bool IsReservedBy(Entity sourceEntity)
	{
		return reservedOccupierData != null && reservedOccupierData.sourceEntityUId == sourceEntity.uid;
	}

	public void Unreserve()
	{
		if (reservedOccupierData != null) {
			RemoveDataComponent(reservedOccupierData);
		}
	}

	public bool IsOccupied()
	{
		return occupier != null;
	}

	/// <summary>
	/// Counts soft occupiers as well as the hard slot; environment and semi-hard lists are not
	/// consulted.
	/// </summary>
	public bool IsOccupiedIncSoft()
	{
		return occupier != null || softOccupiers.Count > 0;
	}

	/// <summary>
	/// Returns false with a default out value when the slot is empty or holds another type;
	/// semi-hard entries are seen only if one sits in the slot.
	/// </summary>
	public bool HasOccupier<T>(out T matchOccupier) where T : Entity
	{
		matchOccupier = default(T);

		if (occupier == null)
			return false;

		if (occupier is T) {
			matchOccupier = (T)occupier;
			return true;
		}
		return false;
	}

    /// <summary>
    /// Returns the first soft occupier of type T in list order.
    /// </summary>
    public bool TryGetSoftOccupier<T>(out T matchOccupier) where T : Entity
    {
        matchOccupier = default(T);

        if (softOccupiers.Count == 0)
            return false;

        foreach (Entity occupant in softOccupiers) {
            if (occupant is T) {
                matchOccupier = (T)occupant;
                return true;
            }
        }
        return false;
    }

	public bool HasSoftOccupier(Entity matchOccupier)
	{
		foreach (Entity occupant in softOccupiers) {
			if (occupant == matchOccupier) {
				return true;
			}
		}
		return false;
	}

	public bool HasOccupier(EntityInfo.Type type)
	{
		if (occupier == null)
			return false;

		if (occupier.type == type) {
			return true;
		}
		return false;
	}

	public bool HasOccupier(NaturalResourceID natResID)
	{
		if (occupier == null)
			return false;

		if (occupier.type == EntityInfo.Type.NATURAL_RESOURCE && ((NaturalResource)occupier).typeId == natResID) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Compares only the first environment occupier, so a match later in the list is not found.
	/// </summary>
	public bool HasEnvironmentOccupier(EntityInfo.Type type)
	{
		if (environmentOccupiers.Count == 0)
			return false;

		if (environmentOccupiers[0].type == type) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Checks every entry, scanning from the end.
	/// </summary>
	public bool HasEnvironmentOccupier(FloraID floraTypeId)
	{
		if (environmentOccupiers.Count == 0)
			return false;

		for (int i = environmentOccupiers.Count; i-- > 0;) {
			if (environmentOccupiers[i].type == EntityInfo.Type.FLORA && ((Flora)environmentOccupiers[i]).typeId == floraTypeId) {
				return true;
			}
		}
		return false;
	}

	public bool HasEnvironmentOccupier(WaterContentID waterContentTypeId)
	{
		if (environmentOccupiers.Count == 0)
			return false;

		for (int i = environmentOccupiers.Count; i-- > 0;) {
			if (environmentOccupiers[i].type == EntityInfo.Type.WATER_CONTENT && ((WaterContent)environmentOccupiers[i]).typeId == waterContentTypeId) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the last WATER_CONTENT entry in list order, because the scan starts from the end.
	/// </summary>
	public bool TryGetEnvironmentOccupier(out WaterContent resultEntity)
	{
		resultEntity = null;
		if (environmentOccupiers.Count == 0)
			return false;

		for (int i = environmentOccupiers.Count; i-- > 0;) {
			if (environmentOccupiers[i].type == EntityInfo.Type.WATER_CONTENT) {
				resultEntity = environmentOccupiers[i] as WaterContent;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the last environment occupier in list order that is also in the given set.
	/// </summary>
	public bool HasEnvironmentOccupier(HashSet<Entity> matchEntityHash, out Entity resultEntity)
	{
		resultEntity = null;
		if (environmentOccupiers.Count == 0)
			return false;

		for (int i = environmentOccupiers.Count; i-- > 0;) {
			if (matchEntityHash.Contains(environmentOccupiers[i])) {
				resultEntity = environmentOccupiers[i];
				return true;
			}
		}
		return false;
	}

	public bool IsUnoccupied()
	{
	    return !IsOccupied();
	}

	/// <summary>
	/// Sets the offset, rotation and mirroring of this layer's terrain tile; a flip mirrors x, so
	/// offset (2, 1) flipped is stored as (-2, 1). A water-content environment occupier takes
	/// priority and returns without a redraw. Otherwise presetOccupier, or else the current
	/// occupier, picks the rule: a destroyed building zeroes offsets but keeps the old rotation, a
	/// natural resource keeps rotation with zero offset, and flora changes only the flip. With no
	/// occupier, only the flip changes and nothing is redrawn.
	/// </summary>
	public void SetTerrainOffsets(FloorIntVector2 offset, int rotation = 0, bool isFlipped = false, bool isTemp = false, Entity presetOccupier = null)
	{
		terrainTileFlipped = isFlipped;

		if (environmentOccupiers.Count > 0 && environmentOccupiers[0].type == EntityInfo.Type.WATER_CONTENT) {
			terrainTileOffsetRotation = rotation;
			if (isFlipped)
				offset.x = -offset.x;
			terrainTileOffsetX = offset.x;
			terrainTileOffsetY = offset.y;
			return;
		}
		if (occupier != null || presetOccupier != null) {
			Entity entity = presetOccupier != null ? presetOccupier : occupier;
			switch (entity.type) {
			case EntityInfo.Type.BUILDING:
				if (((Building)entity).state == Building.State.DESTROYED) {
					terrainTileOffsetX = 0;
					terrainTileOffsetY = 0;
				} else {
					terrainTileOffsetRotation = rotation;
					if (isFlipped)
						offset.x = -offset.x;
					terrainTileOffsetX = offset.x;
					terrainTileOffsetY = offset.y;
				}
				break;
			case EntityInfo.Type.TRACK:
				terrainTileOffsetRotation = rotation;
				if (isFlipped)
					offset.x = -offset.x;
				terrainTileOffsetX = offset.x;
				terrainTileOffsetY = offset.y;
				break;
			case EntityInfo.Type.NATURAL_RESOURCE:
				terrainTileOffsetRotation = rotation;
				terrainTileOffsetX = 0;
				terrainTileOffsetY = 0;
				break;
			case EntityInfo.Type.STRUCTURE:
				terrainTileOffsetRotation = rotation;
				if (isFlipped)
					offset.x = -offset.x;
				terrainTileOffsetX = offset.x;
				terrainTileOffsetY = offset.y;
				break;
			case EntityInfo.Type.WATER_CONTENT:
				terrainTileOffsetRotation = rotation;
				if (isFlipped)
					offset.x = -offset.x;
				terrainTileOffsetX = offset.x;
				terrainTileOffsetY = offset.y;
				break;
			case EntityInfo.Type.FLORA:
				//no offset
				break;
			}

			OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, isTemp);
		}
	}

	/// <summary>
	/// Keeps rotation and flip; only the offsets are zeroed before the floor redraw.
	/// </summary>
	public void ClearTerrainOffsets(bool isTemp = false)
	{
		terrainTileOffsetX = 0;
		terrainTileOffsetY = 0;

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, isTemp);
	}

	/// <summary>
	/// Snapshots render heights plus current low and top heights, only when no snapshot is held
	/// unless forced. Repeated temp edits therefore all restore to the state before the first one.
	/// </summary>
	public void StoreCurrentHeight(bool isForce = false)
	{
		if (isStoredEmpty || isForce) {
			storedHeightData[0] = renderUpperHeightData[0];
			storedHeightData[1] = renderUpperHeightData[1];
			storedHeightData[2] = renderUpperHeightData[2];
			storedHeightData[3] = renderUpperHeightData[3];
			isStoredEmpty = false;

			storedLowHeight = lowHeight;
			storedTopHeight = topHeight;
		}
	}

	/// <summary>
	/// Restores render heights but keeps the snapshot, so the next temp edit still starts from it.
	/// The non-temp refresh recomputes derived heights from upperHeightData.
	/// </summary>
	public void SetToStoredHeight()
	{
		if (isStoredEmpty)
			return;

		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = storedHeightData[i];
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
	}

    /// <summary>
    /// Restores render heights, discards the snapshot and redraws as temp, so derived heights and
    /// neighbour links are not recalculated.
    /// </summary>
    public void ResetFromStoredHeight()
    {
        if (isStoredEmpty)
            return;

        for (int i = 0; i < 4; i++) {
            renderUpperHeightData[i] = storedHeightData[i];
        }
        ClearStoredHeight();

        OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, true);
    }

    public void ClearStoredHeight()
	{
		isStoredEmpty = true;
	}

	/// <summary>
	/// Discards uncommitted render edits by copying the committed heights back, redrawn as temp.
	/// </summary>
	public void ResetToBase()
	{
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = upperHeightData[i];
		}
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, true);
	}

	/// <summary>
	/// Sides 0–3 map to NORTH, EAST, WEST and SOUTH. When this layer is free or holds a tree, and
	/// the land layer on that side has the same non-null owner, the two shared corners are copied
	/// from the neighbour and all render heights are committed. The corner pairs are matched
	/// crosswise: this side's index 0 takes the neighbour's index 1.
	/// </summary>
	public bool TryResetSideAndConfirm(int sideIndex)
	{
        Debug.Log("__TRY RESET [" + coord + "] sideIndex:" + sideIndex);
		if (IsUnoccupied() || occupier is Tree) {
			FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;
			if (sideIndex == 0) {
				dir = FloorIntVector2.NORTH;
			} else if (sideIndex == 1) {
				dir = FloorIntVector2.EAST;
			} else if (sideIndex == 2) {
				dir = FloorIntVector2.WEST;
			} else if (sideIndex == 3) {
				dir = FloorIntVector2.SOUTH;
			}

			var neighbourLayer = Game.instance.floorData.GetLandLayer(coord + dir);
			if (neighbourLayer != null && neighbourLayer.parentTile.owner != null && neighbourLayer.parentTile.owner == parentTile.owner) {
				int[] corners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbourLayer.coord - coord);
				int[] neighbourCorners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(coord - neighbourLayer.coord);

				renderUpperHeightData[corners[0]] = neighbourLayer.upperHeightData[neighbourCorners[1]];
				renderUpperHeightData[corners[1]] = neighbourLayer.upperHeightData[neighbourCorners[0]];

				ConfirmUpperHeights();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Commits render heights even when the reset is refused.
	/// </summary>
	public void TryResetFull()
	{
		TryResetToOriginalHeights();
		ConfirmUpperHeights();
	}

	/// <summary>
	/// Only a free layer with no land route, drawn or pending included, returns to origHeightData;
	/// render and committed heights both change without a refresh.
	/// </summary>
	public bool TryResetToOriginalHeights()
	{
		if (IsUnoccupied() && !HasAnyLandRoutes()) {
			ResetToOriginalHeights();
			return true;
		}
		return false;
	}

    /// <summary>
    /// For each corner, collects the current heights of shared neighbour corners that cannot move
    /// to this corner's original height. If any exist, the corner is set to the lowest of them;
    /// otherwise it returns to its original value. Each SetCornerHeight call also spreads to
    /// neighbours that allow it, and the pooled collections are released at the end.
    /// </summary>
    public void TryResetToOriginalHeightOrNeighbours()
    {
        var tempLayerCorners = ReusableData.GetLayerCornerList();
        var heightHash = ReusableData.GetIntHash();

        for (int i = 0; i < 4; i++) {
            heightHash.Clear();
            int origValue = origHeightData[i];
            GetCornerLayers(i, ref tempLayerCorners);
            foreach (var layerCorner in tempLayerCorners) {
                if (!layerCorner.layer.CanAdjustCornerHeight(parentTile.owner, layerCorner.cornerIndex, origValue)) {
                    heightHash.Add(layerCorner.layer.upperHeightData[layerCorner.cornerIndex]);
                }
            }
            if (heightHash.Count > 0) {
                int lowestValue = Int32.MaxValue;
                foreach (var height in heightHash) {
                    if (height < lowestValue) {
                        lowestValue = height;
                    }
                }
                SetCornerHeight(parentTile.owner, i, lowestValue, false, false, true);
            } else {
                SetCornerHeight(parentTile.owner, i, origValue, false, false, true);
            }
        }

        ReusableData.Release(tempLayerCorners);
        ReusableData.Release(heightHash);
    }

    /// <summary>
    /// Lists the land layers of the three other tiles sharing a corner, each paired with that
    /// corner's index there. For corner 0 these are the WEST tile's corner 1, the NORTH_WEST tile's
    /// corner 3 and the NORTH tile's corner 2. Missing layers are skipped, so the list may hold
    /// fewer than three.
    /// </summary>
    void GetCornerLayers(int cornerId, ref List<FloorTileLayerCorner> layerCorners)
    {
        layerCorners.Clear();
        FloorTileLayer layer = null;
        switch (cornerId) {
            case 0:
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.WEST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 1)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.NORTH_WEST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 3)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.NORTH);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 2)); }
                break;
            case 1:
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.NORTH);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 3)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.NORTH_EAST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 2)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.EAST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 0)); }
                break;
            case 2:
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.SOUTH);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 0)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.SOUTH_WEST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 1)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.WEST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 3)); }
                break;
            case 3:
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.EAST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 2)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.SOUTH_EAST);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 0)); }
                layer = Game.instance.floorData.GetLandLayer(coord + FloorIntVector2.SOUTH);
                if (layer != null) { layerCorners.Add(new FloorTileLayerCorner(layer, 1)); }
                break;
        }
    }

	/// <summary>
	/// Runs only for a free layer with no routes that is not above a tunnel. For each edge-adjacent
	/// land layer that is not in validBaseLayersHash, not owned by another player and not above a
	/// tunnel, the neighbour must first accept this layer's edge heights. A free or flora-holding
	/// neighbour without routes is then bent to match this layer's shared edge; otherwise this
	/// layer bends to match the neighbour. Layers changed by propagation are committed and their
	/// tiles re-sorted.
	/// </summary>
	public void TryReset2(HashSet<FloorTileLayer> validBaseLayersHash)
	{
		if (!IsUnoccupied() || HasAnyLandRoutes())
			return;

		if (layerBelow != null && layerBelow.type == FloorTileLayer.Type.TUNNEL)
			return;
		
		List<FloorTileLayer> tempNeighbourLayers = ReusableData.GetLayerList();
		GetNonConnectedTopLandNeighbours(tempNeighbourLayers);

        // Corner indices of this layer already matched to a neighbour that has routes; later
        // neighbours skip those shared corners.
        var adjustLayerHash = new HashSet<int>();

        foreach (var adjustLayer in tempNeighbourLayers) {
			if (validBaseLayersHash.Contains(adjustLayer))
				continue;
			
			if (adjustLayer.parentTile.owner != null && adjustLayer.parentTile.owner != parentTile.owner)
				continue;

			if (adjustLayer.layerBelow != null && adjustLayer.layerBelow.type == FloorTileLayer.Type.TUNNEL)
				continue;
			
			int[] corners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(adjustLayer.coord - coord);
			int[] neighbourCorners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(coord - adjustLayer.coord);

			bool hasValidHeight = true;
			for (int i = 0; i < neighbourCorners.Length; i++) {
				int corner = neighbourCorners[i];
				// The neighbour's corner at position i is checked against this layer's corner at
				// the other position, matching the crosswise pairing used below.
				if (!adjustLayer.CanAdjustCornerHeight(parentTile.owner, corner, upperHeightData[corners[i == 0 ? 1 : 0]])) {
					hasValidHeight = false;
					break;
				}
			}
			if (!hasValidHeight)
				continue;

            List<FloorTileLayer> validLayers = ReusableData.GetLayerList();

			if ((adjustLayer.IsUnoccupied() || adjustLayer.occupier.type == EntityInfo.Type.FLORA) && !adjustLayer.HasAnyLandRoutes()) {
				bool isAdjust = false;
				if (!adjustLayerHash.Contains(corners[0])) {
					adjustLayer.SetCornerHeight(parentTile.owner, neighbourCorners[1], upperHeightData[corners[0]], false, true, ref validLayers, validBaseLayersHash);
					isAdjust = true;
				}
				if (!adjustLayerHash.Contains(corners[1])) {
					adjustLayer.SetCornerHeight(parentTile.owner, neighbourCorners[0], upperHeightData[corners[1]], false, true, ref validLayers, validBaseLayersHash);
					isAdjust = true;
				}
				if (isAdjust) {
					adjustLayer.ConfirmUpperHeights();
				}
			} else {
                bool isAdjust2 = false;
                if (!adjustLayerHash.Contains(corners[0])) {
					SetCornerHeight(parentTile.owner, corners[0], adjustLayer.upperHeightData[neighbourCorners[1]], false, true, ref validLayers, validBaseLayersHash);
					isAdjust2 = true;
				}
				if (!adjustLayerHash.Contains(corners[1])) {
					SetCornerHeight(parentTile.owner, corners[1], adjustLayer.upperHeightData[neighbourCorners[0]], false, true, ref validLayers, validBaseLayersHash);
					isAdjust2 = true;
				}
				if (isAdjust2) {
					ConfirmUpperHeights();
				}
			}

			foreach (var validLayer in validLayers) {
				validLayer.ConfirmUpperHeights();
				validLayer.parentTile.SortLayers();
			}
			ReusableData.Release(validLayers);

            if (adjustLayer.HasAnyLandRoutes()) {
                adjustLayerHash.Add(corners[0]);
                adjustLayerHash.Add(corners[1]);
            }
		}
		ReusableData.Release(tempNeighbourLayers);
	}


	/// <summary>
	/// Makes the committed heights the baseline for VerifyUpperHeightData, DoesNeedResetting and
	/// the original-height resets.
	/// </summary>
	public void SetOriginalHeights()
	{
		for (int i = 0; i < 4; i++) {
			origHeightData[i] = upperHeightData[i];
		}
	}

	/// <summary>
	/// Writes origHeightData into both committed and render heights without a refresh; TryResetFull
	/// commits and redraws afterwards.
	/// </summary>
	public void ResetToOriginalHeights()
	{
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = upperHeightData[i] = origHeightData[i];
		}
	}

	/// <summary>
	/// Creates the sub-height component on first use and gives all four corners the same float
	/// value.
	/// </summary>
	public void SetSubHeights(float subHeight)
	{
        if (subHeightData == null) {
            CreateDataComponent(new FloorTileLayerSubHeightData());
        }
		for (int i = 0; i < 4; i++) {
			subHeightData.subHeights[i] = subHeight;
		}
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
	}

	/// <summary>
	/// A missing component is ignored, and the terrain is still redrawn.
	/// </summary>
	public void ClearSubHeights()
	{
        RemoveDataComponent(subHeightData);
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
	}

	/// <summary>
	/// Creates accessibility data if needed; the flag is kept both there and in isPassable.
	/// </summary>
	public void SetIsPassable(bool isPassable)
    {
        if (accessibilityData == null) {
            CreateDataComponent(new FloorTileLayerAccessibilityData());
        }
		accessibilityData.isPassable = isPassable;
		this.isPassable = isPassable;
	}

	public void ClearAccessibility()
	{
        if (accessibilityData != null) {
            RemoveDataComponent(accessibilityData);
        }
		isPassable = true;
	}

	/// <summary>
	/// A ban takes effect at the next CalculateNeighbours, which refuses a link when either side
	/// bans the shared direction.
	/// </summary>
	public void AddBannedNeighbourDirection(FloorIntVector2 direction)
	{
        if (accessibilityData == null) {
            CreateDataComponent(new FloorTileLayerAccessibilityData());
        }
		accessibilityData.bannedNeighbourDirectionHash.Add(direction);
	}

	public bool HasBannedNeighbourDirection(FloorIntVector2 direction)
	{
		if (accessibilityData == null)
			return false;
		return accessibilityData.bannedNeighbourDirectionHash.Contains(direction);
	}

	public void RemoveBannedNeighbourDirection(FloorIntVector2 direction)
	{
        if (accessibilityData == null)
            return;
        accessibilityData.bannedNeighbourDirectionHash.Remove(direction);
	}

	/// <summary>
	/// Water and marsh link through CalculateWaterNeighbours (eight directions, no height test);
	/// every other type uses CalculateLandNeighbours (four directions, matching edges).
	/// </summary>
	public void CalculateNeighbours()
	{
		if (type == FloorTileLayer.Type.WATER || type == FloorTileLayer.Type.MARSH) {
			CalculateWaterNeighbours();
		} else {
			CalculateLandNeighbours();
		}
	}

	/// <summary>
	/// Unlinks from every old neighbour, then stops early, leaving no links, when the tile's land
	/// layer holds flora reaching sea level. Otherwise, same-type layers in all eight directions
	/// qualify when nothing or only a bridge type lies above them. Links are made on both sides,
	/// and no slope entry is added for them.
	/// </summary>
	void CalculateWaterNeighbours()
	{
		if (neighbourTileLayers != null) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				neighbourTileLayers[i].RemoveNeighbour(this);
			}
			neighbourTileLayers.Clear();
		}

		var landLayer = parentTile.GetLandLayer();
		if (landLayer.occupier != null) {
			if (landLayer.occupier.type == EntityInfo.Type.FLORA) {
				// Compares land surface plus occupied height with sea level; a land layer
				// averaging seaLevel - 1 with flora occupation 2 blocks all water links.
				if (landLayer.avgUpperHeight + landLayer.heightOccupation >= FloorData.seaLevel) {
					return;
				}
			}
		}

		var tempAllNeighboursDict = ReusableData.tempAllNeighboursDict;
		tempAllNeighboursDict.Clear();
		foreach (FloorIntVector2 ns in FloorIntVector2.GetAllDirections()) {
			FloorTileLayer tempLayer = Game.instance.floorData.GetFloorTileLayerByType(coord + ns, type);
			if (tempLayer != null) {
				if (tempLayer.layerAbove == null || tempLayer.layerAbove.type == Type.BRIDGE || tempLayer.layerAbove.type == Type.ROAD_BRIDGE || tempLayer.layerAbove.type == Type.ROAD_BRIDGE_CONSTRUCTION) {
					tempAllNeighboursDict[ns] = tempLayer;
				}
			}
		}

		foreach (FloorIntVector2 ns in FloorIntVector2.GetAllDirections()) {
			FloorTileLayer neighbourLayer;
			if (tempAllNeighboursDict.TryGetValue(ns, out neighbourLayer)) {
				// A diagonal also needs both orthogonal steps to qualify with nothing at all above
				// them; for (1,1), both (0,1) and (1,0) must.
				if (ns.x != 0 && ns.y != 0) {
					FloorIntVector2 subDir = ns;
					FloorTileLayer tempLayer;
					subDir.x = 0;
					if (!tempAllNeighboursDict.TryGetValue(subDir, out tempLayer) || tempLayer.layerAbove != null) {
						continue;
					}
					subDir = ns;
					subDir.y = 0;
					if (!tempAllNeighboursDict.TryGetValue(subDir, out tempLayer) || tempLayer.layerAbove != null) {
						continue;
					}
				}
				neighbourTileLayers.Add(neighbourLayer);
				neighbourLayer.AddWaterNeighbour(this);
			}
		}
	}

	/// <summary>
	/// Unlinks from old neighbours, clears links and slopes, then tests every layer of the four
	/// edge-adjacent tiles. A layer links when its connectableType matches, neither side bans the
	/// shared direction, and both shared edge corners have exactly equal committed heights; for the
	/// west tile, its corners 1 and 3 must equal this layer's corners 0 and 2. Links are added on
	/// both sides, with the slope stored as neighbour average minus own average.
	/// </summary>
	void CalculateLandNeighbours()
	{
		if (neighbourTileLayers != null) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				neighbourTileLayers[i].RemoveNeighbour(this);
			}
		}
		neighbourTileLayers.Clear();
		neighboursTileLayerSlopes.Clear();

		bool isLoggingAnything = false;

		for (int i = 0; i < 4; i++) {
			FloorIntVector2 dir = FloorIntVector2.GetDirections()[i];

			FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(coord + dir);
			if (neighbourTile != null) {
				for (int j = 0, n2 = neighbourTile.layers.Count; j < n2; j++) {
					var checkLayer = neighbourTile.layers[j];
					if (connectableType == checkLayer.connectableType) {
						if (dir.x == -1 && dir.y == 0) {
							if (!HasBannedNeighbourDirection(FloorIntVector2.WEST) && !checkLayer.HasBannedNeighbourDirection(FloorIntVector2.EAST)) {
								if (checkLayer.upperHeightData[1] == upperHeightData[0] && checkLayer.upperHeightData[3] == upperHeightData[2]) {
									if (isLoggingAnything)
										Debug.Log("#NEIGHBOUR# - ADD LEFT NEIGHBOUR!");
									checkLayer.AddNeighbour(this);
									neighbourTileLayers.Add(checkLayer);
									neighboursTileLayerSlopes.Add(checkLayer, checkLayer.avgUpperHeight - avgUpperHeight);
								}
							}
						} else if (dir.x == 1 && dir.y == 0) {
							if (isLoggingAnything)
								Debug.Log("#NEIGHBOUR# --RIGHT CHECK-- dir:" + dir + 
								          (accessibilityData != null ? ", bannedNeighbourDirections[" + ArrayExtensions.PrintInlineList(accessibilityData.bannedNeighbourDirectionHash) : "[no accessDir]") +
								          (checkLayer.accessibilityData != null ? ".Contains(FloorIntVector2.WEST):" + checkLayer.accessibilityData.bannedNeighbourDirectionHash.Contains(FloorIntVector2.WEST) : "[neighbour not banned south]"));
							if (!HasBannedNeighbourDirection(FloorIntVector2.EAST) && !checkLayer.HasBannedNeighbourDirection(FloorIntVector2.WEST)) {
								if (checkLayer.upperHeightData[0] == upperHeightData[1] && checkLayer.upperHeightData[2] == upperHeightData[3]) {
									if (isLoggingAnything)
										Debug.Log("#NEIGHBOUR# - ADD RIGHT NEIGHBOUR!");
									checkLayer.AddNeighbour(this);
									neighbourTileLayers.Add(checkLayer);
									neighboursTileLayerSlopes.Add(checkLayer, checkLayer.avgUpperHeight - avgUpperHeight);
								}
							}
						} else if (dir.x == 0 && dir.y == -1) {
							if (!HasBannedNeighbourDirection(FloorIntVector2.SOUTH) && !checkLayer.HasBannedNeighbourDirection(FloorIntVector2.NORTH)) {
								if (checkLayer.upperHeightData[0] == upperHeightData[2] && checkLayer.upperHeightData[1] == upperHeightData[3]) {
									if (isLoggingAnything)
										Debug.Log("#NEIGHBOUR# - ADD BACK NEIGHBOUR!");
									checkLayer.AddNeighbour(this);
									neighbourTileLayers.Add(checkLayer);
									neighboursTileLayerSlopes.Add(checkLayer, checkLayer.avgUpperHeight - avgUpperHeight);
								}
							}
						} else if (dir.x == 0 && dir.y == 1) {
							if (!HasBannedNeighbourDirection(FloorIntVector2.NORTH)) {
								if (!checkLayer.HasBannedNeighbourDirection(FloorIntVector2.SOUTH)) {
									if (checkLayer.upperHeightData[2] == upperHeightData[0] && checkLayer.upperHeightData[3] == upperHeightData[1]) {
										if (isLoggingAnything)
											Debug.Log("#NEIGHBOUR# - ADD FORWARD NEIGHBOUR!");
										checkLayer.AddNeighbour(this);
										neighbourTileLayers.Add(checkLayer);
										neighboursTileLayerSlopes.Add(checkLayer, checkLayer.avgUpperHeight - avgUpperHeight);
									}
								}
							}
						}
					}
				}
			}
		}

		if (isLoggingAnything) {
			Debug.Log("#NEIGHBOUR# - FINISHED! coord:" + coord + ", neighbourLayers:" + ArrayExtensions.PrintInlineList(neighbourTileLayers));
		}

		SortNeighbours();
	}

	/// <summary>
	/// Logs the link list before and after sorting.
	/// </summary>
	public void ForceSortNeighbours()
	{
		Debug.Log("PRE[" + coord + "] - neighbours:" + ArrayExtensions.PrintInlineList(neighbourTileLayers));
		SortNeighbours();
		Debug.Log("POST[" + coord + "] - neighbours:" + ArrayExtensions.PrintInlineList(neighbourTileLayers));
	}

	/// <summary>
	/// Orders by coord uid descending, then layer id descending, so the order does not depend on
	/// when links were made; GetNeighbour and the other lookups return the first match in this
	/// order.
	/// </summary>
	void SortNeighbours()
	{
		neighbourTileLayers.Sort(delegate (FloorTileLayer n1, FloorTileLayer n2) {
			if (n1.coord.uid > n2.coord.uid)
				return -1;
			if (n1.coord.uid < n2.coord.uid)
				return 1;
			if (n1.id > n2.id)
				return -1;
			if (n1.id < n2.id)
				return 1;
			return 0;
		});
	}

	/// <summary>
	/// For each linked building neighbour that uses this layer as an entrance, creates a dirt path
	/// between this layer and the building layer if the building's owner may start a path here.
	/// </summary>
	public void RecheckForSecondaryBuildingEntrances()
	{
		Building building;

		for (int i = neighbourTileLayers.Count; i-- > 0;) {
			var neighbourLayer = neighbourTileLayers[i];
			if (neighbourLayer.HasOccupier(out building) && building.occupierData.IsEntranceLayer(this)) {
				if (Game.instance.floorData.IsValidPathStartLayer(building.ownerData.owner, this, TerritoryOwnershipRequirementType.PlayerOwned, ref ReusableData.tempFloorTileLayerLandRoutePlacementError)) {
                    Game.instance.CreatePath(LandRouteID.DIRT_PATH, new List<FloorTileLayer> { this, neighbourLayer }, building.ownerData.owner, TerritoryOwnershipRequirementType.PlayerOwned, true);
                }
			}
		}
	}

	/// <summary>
	/// Requires dry, unoccupied land owned by the player.
	/// </summary>
	public bool CanStartBridge(Player player)
	{
		if (type != FloorTileLayer.Type.LAND)
			return false;
		if (IsBelowWater())
			return false;
		if (occupier != null)
			return false;
		if (parentTile.owner != player)
			return false;
		return true;
	}

	/// <summary>
	/// Accepts land of a valid category that is free or already holds a tree, owned by the player,
	/// and carrying no land route, drawn or pending included.
	/// </summary>
	public bool CanSetForTreePlanting(HashSet<TerrainCategory> validTerrrainCategoryHash, Player player)
	{
		if (IsLandTerrainCategory(validTerrrainCategoryHash)) {
			if (occupier == null || occupier is Tree) {
				if (parentTile.owner == player) {
					return !HasAnyLandRoutes();
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Adds to CanPlantTree the requirement that no reservation is held.
	/// </summary>
	public bool CanReserveForPlantingTree(HashSet<TerrainCategory> validTerrrainCategoryHash, Player player, int heightLeewayNeeded)
	{
		return CanPlantTree(validTerrrainCategoryHash, player, heightLeewayNeeded) && reservedOccupierData == null && occupier == null;
	}

	/// <summary>
	/// With a layer above, heightOccupation must be -1 or at least heightLeewayNeeded; with nothing
	/// above, height is not limited.
	/// </summary>
	public bool CanPlantTree(HashSet<TerrainCategory> validTerrrainCategoryHash, Player player, int heightLeewayNeeded)
	{
		return IsLandTerrainCategory(validTerrrainCategoryHash) && occupier == null && parentTile.owner == player && !HasAnyLandRoutes() && (layerAbove == null || (heightOccupation == -1 || heightLeewayNeeded <= heightOccupation));
	}

	public bool CanReserveForImprovement(Player player, LandRouteID landRouteTypeId)
	{
		return reservedOccupierData == null;
	}

	/// <summary>
	/// An upgrade is allowed only when the new type sorts after the current one in LandRouteID
	/// order, roads against roads and paths against paths.
	/// </summary>
	public bool CanImproveLandRoute(Player player, LandRouteID upgradeRoadTypeId, LandRouteID upgradePathTypeId)
	{
		return parentTile.owner == player && ((landRouteTypeId.IsRoad() && landRouteTypeId < upgradeRoadTypeId) || (landRouteTypeId.IsPath() && landRouteTypeId < upgradePathTypeId));
	}

	/// <summary>
	/// Checks run in a fixed order, and the first failure decides error.type. The order is: a
	/// blocking occupier (flags, road bridge segments and tracks are allowed), a pending build
	/// command, water, too little headroom, a road bridge under construction, then any non-ground
	/// layer. That last case is reported as BelowWater for water and InvalidLayerType otherwise.
	/// </summary>
	public bool CanPlaceLandRoute(ref FloorTileLayerLandRoutePlacementError error)
	{
		if (occupier != null) {
			if (occupier.type != EntityInfo.Type.FLAG && occupier.type != EntityInfo.Type.ROAD_BRIDGE_SEGMENT && occupier.type != EntityInfo.Type.TRACK) {
				error.type = FloorTileLayerLandRoutePlacementError.Type.Occupied;
				error.entity = occupier;
				return false;
			}
		}
		if (IsPreparedOccupied()) {
			error.type = FloorTileLayerLandRoutePlacementError.Type.Occupied;
			return false;
		}
		if (IsBelowWater()) {
			error.type = FloorTileLayerLandRoutePlacementError.Type.BelowWater;
			return false;
		}
		if (upperHeightLeeway < FloorData.unitHeightLeewayNeeded) {
			error.type = FloorTileLayerLandRoutePlacementError.Type.NoRoom;
			return false;
		}
		if (type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION) {
			error.type = FloorTileLayerLandRoutePlacementError.Type.RoadBridgeUnderConstruction;
			error.layer = this;
			return false;
		}
		if (connectableType != ConnectableType.GROUND) {
			if (type == Type.WATER) {
				error.type = FloorTileLayerLandRoutePlacementError.Type.BelowWater;
			} else {
				error.type = FloorTileLayerLandRoutePlacementError.Type.InvalidLayerType;
				error.layer = this;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// A flag already standing here always accepts a path end, even where a new route could not be
	/// placed.
	/// </summary>
	public bool CanEndPath(ref FloorTileLayerLandRoutePlacementError error)
	{
		if (flag != null)
			return true;

		return CanPlaceLandRoute(ref error);
	}

	/// <summary>
	/// Only land or tunnel layers with an empty occupier slot.
	/// </summary>
	public bool CanPlaceTrack()
	{
		return (type == Type.LAND || type == Type.TUNNEL) && occupier == null;
	}

	/// <summary>
	/// Writes into a shared feedback object, so the reason for a refusal is discarded.
	/// </summary>
	public bool CanSetToHeight(int cornerIndex = -1, int cornerHeight = -1, bool isGodMode = false)
	{
		return CanSetToHeight(cornerIndex, cornerHeight, isGodMode, ref ReusableData.tempFeedback);
	}

	/// <summary>
	/// Only land can be sculpted, and god mode then skips every other test; a non-flag occupier
	/// blocks. For corner 0–3, the two edge directions touching it are collected, for example (0,1)
	/// and (-1,0) for corner 0. When this layer has routes, a linked building on those sides owned
	/// by this layer's flag blocks. A linked road-bridge layer on those sides always blocks, and
	/// cornerIndex -1 skips these direction checks.
	/// </summary>
	public bool CanSetToHeight(int cornerIndex, int cornerHeight, bool isGodMode, ref InteractionFeedback interactionFeedback)
	{
		if (type != FloorTileLayer.Type.LAND) {
			interactionFeedback.type = InteractionFeedback.Type.CanOnlySculptLand;
			return false;
		}

		if (isGodMode)
			return true;

		if (occupier != null) {
			if (occupier.type != EntityInfo.Type.FLAG) {
				interactionFeedback.type = InteractionFeedback.Type.TileOccupied;
				interactionFeedback.targetEntity = occupier;
				return false;
			}
		}

		List<FloorIntVector2> tempDirs = ReusableData.tempFTLDirList3;
		tempDirs.Clear();
		if (cornerIndex == 0) {
			tempDirs.Add(new FloorIntVector2(0, 1));
			tempDirs.Add(new FloorIntVector2(-1, 0));
		} else if (cornerIndex == 1) {
			tempDirs.Add(new FloorIntVector2(0, 1));
			tempDirs.Add(new FloorIntVector2(1, 0));
		} else if (cornerIndex == 2) {
			tempDirs.Add(new FloorIntVector2(0, -1));
			tempDirs.Add(new FloorIntVector2(-1, 0));
		} else if (cornerIndex == 3) {
			tempDirs.Add(new FloorIntVector2(0, -1));
			tempDirs.Add(new FloorIntVector2(1, 0));
		}

		if (HasAnyLandRoutes() && cornerIndex > -1) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				ReusableData.tempCheckLayer = neighbourTileLayers[i];
				FloorIntVector2 diff = ReusableData.tempCheckLayer.coord - coord;
				if (tempDirs.Exists(_dir => _dir == diff)) {
					if (ReusableData.tempCheckLayer.occupier != null) {
						if (ReusableData.tempCheckLayer.occupier.type == EntityInfo.Type.BUILDING) {
							Flag flag = this.flag;
							if (flag != null) {
								if (flag.ownerBuildingsHash.Contains((Building)ReusableData.tempCheckLayer.occupier)) {
									interactionFeedback.type = InteractionFeedback.Type.SculptingWouldBreakPath;
									return false;
								}
							}
						}
					}
				}
			}
		}

		if (HasAnyLandRoutes()) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				ReusableData.tempCheckLayer = neighbourTileLayers[i];
			}
		}

		for (int i = tempDirs.Count; i-- > 0;) {
			FloorTileLayer checkNeighbour = GetNeighbour(tempDirs[i]);
			if (checkNeighbour != null) {
				if (checkNeighbour.type == Type.ROAD_BRIDGE || checkNeighbour.type == Type.ROAD_BRIDGE_CONSTRUCTION) {
					interactionFeedback.type = InteractionFeedback.Type.NeighbourOccupiedByRockface;
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Public entry to the terrain derivation below.
	/// </summary>
	public void InitTerrain()
	{
		CalculateTerrain();
	}

	/// <summary>
	/// Scans Game.instance.floorData.layerHeightBoundaries from the last entry back to the first,
	/// stopping at one whose height is at or below lowHeight. If that is the last entry, or
	/// topHeight stays below the next boundary (or touches it with one corner), the whole layer
	/// takes that terrain. Otherwise terrain 2 is the lower boundary's, terrain 1 the upper
	/// boundary's, and ParseBorder places the split. With no boundary low enough, the terrain stays
	/// None.
	/// </summary>
	void CalculateTerrain()
	{
		terrainType1 = terrainType2 = TerrainId.None;

		terrainType1SegmentId = terrainType2SegmentId = (int)terrainType1;

		var boundaries = Game.instance.floorData.layerHeightBoundaries;

		int lowHeight = this.lowHeight;
		int topHeight = this.topHeight;

		for (int i = boundaries.Count; i-- > 0;) {
			if (lowHeight >= boundaries[i].height) {
				if (i == boundaries.Count - 1 || (lowHeight >= boundaries[i].height && (topHeight < boundaries[i + 1].height || (topHeight == boundaries[i + 1].height && topHeightCount == 1)))) {
					terrainType1 = terrainType2 = boundaries[i].terrainId;
					terrainType1SegmentId = terrainType2SegmentId = (int)terrainType1;
					break;
				} else {
					terrainType2 = boundaries[i].terrainId;
					terrainType1 = boundaries[i + 1].terrainId;
					ParseBorder(boundaries[i + 1].height, topHeight == boundaries[i + 1].height);
					break;
				}
			}
		}
		SetTerrainCategory();
	}

	/// <summary>
	/// Finds two border ids where height borderMark meets the tile outline and stores them as the
	/// segment ids. Edges run 0→1→3→2→0, and edge i covers ids 4i to 4i+4. The strict comparisons
	/// keep the crossing fraction strictly between 0 and 1, so both rounding branches yield 1, and
	/// a crossing on edge i always adds 4i+2, that edge's midpoint.
	/// </summary>
	void ParseBorder(int borderMark, bool isUpper)
	{
		ReusableData.tempIntList.Clear();
		var hasEarlyOut = ReusableData.tempIntList;
		int[] borders0 = { 0, 1, 3, 2 };
		int[] borders1 = { 1, 3, 2, 0 };
		for (int i = 0; i < 4; i++) {
			if (upperHeightData[borders0[i]] < borderMark && upperHeightData[borders1[i]] > borderMark) {
				float crossingFraction = (borderMark - (float)upperHeightData[borders1[i]]) / (upperHeightData[borders0[i]] - upperHeightData[borders1[i]]);
				if (crossingFraction > 0.5f) {
					hasEarlyOut.Add(Mathf.FloorToInt(2 * crossingFraction) * 2 + i * 4);
				} else {
					hasEarlyOut.Add(Mathf.CeilToInt(2 * crossingFraction) * 2 + i * 4);
				}
			} else if (upperHeightData[borders0[i]] > borderMark && upperHeightData[borders1[i]] < borderMark) {
				float crossingFraction = (borderMark - (float)upperHeightData[borders0[i]]) / (upperHeightData[borders1[i]] - upperHeightData[borders0[i]]);
				if (crossingFraction > 0.5f) {
					hasEarlyOut.Add(Mathf.FloorToInt(2 * crossingFraction) * 2 + i * 4);
				} else {
					hasEarlyOut.Add(Mathf.CeilToInt(2 * crossingFraction) * 2 + i * 4);
				}
			}
		}
		// When no edge crosses and the top touches the mark, fixed id pairs come from which three
		// corners share a height, then from which edge lies exactly on the mark; up to four ids
		// can be added and only the first two are used.
		if (isUpper && hasEarlyOut.Count == 0) {
			if (upperHeightData[0] == upperHeightData[3] && upperHeightData[0] == upperHeightData[2]) {
				hasEarlyOut.Add(0);
				hasEarlyOut.Add(8);
			} else if (upperHeightData[0] == upperHeightData[1] && upperHeightData[0] == upperHeightData[2]) {
				hasEarlyOut.Add(4);
				hasEarlyOut.Add(12);
			} else if (upperHeightData[0] == upperHeightData[1] && upperHeightData[0] == upperHeightData[3]) {
				hasEarlyOut.Add(8);
				hasEarlyOut.Add(0);
			} else if (upperHeightData[1] == upperHeightData[3] && upperHeightData[1] == upperHeightData[2]) {
				hasEarlyOut.Add(12);
				hasEarlyOut.Add(4);
			}
			if (upperHeightData[2] == upperHeightData[3] && upperHeightData[2] == borderMark) {
				hasEarlyOut.Add(12);
				hasEarlyOut.Add(8);
			} else if (upperHeightData[3] == upperHeightData[1] && upperHeightData[3] == borderMark) {
				hasEarlyOut.Add(8);
				hasEarlyOut.Add(4);
			} else if (upperHeightData[1] == upperHeightData[0] && upperHeightData[1] == borderMark) {
				hasEarlyOut.Add(4);
				hasEarlyOut.Add(0);
			} else if (upperHeightData[0] == upperHeightData[2] && upperHeightData[0] == borderMark) {
				hasEarlyOut.Add(0);
				hasEarlyOut.Add(12);
			}
		}

		// Corners lying exactly on the mark, as border ids, complete the pair: two of them when no
		// edge crossed, or one when a single edge crossed.
		var temp = ReusableData.tempInt2List;
		temp.Clear();
		for (int i = 0; i < 4; i++) {
			if (upperHeightData[i] == borderMark) {
				temp.Add(ConvertLocalCornerToBorderId(i));
			}
		}

		if (hasEarlyOut.Count == 0) {
			if (temp.Count == 2) {
				foreach (var addItem in temp) {
					hasEarlyOut.Add(addItem);
				}
			}
		} else if (hasEarlyOut.Count == 1) {
			if (temp.Count == 1) {
				hasEarlyOut.Add(temp[0]);
			}
		}

		// Orders the pair by sampling the outline midway between them. With corners {2,2,6,6} and
		// mark 4, edges 1 and 3 cross, giving 6 and 14; the midpoint id 10 estimates 6, which is
		// above 4, so segment 1 becomes 14 and segment 2 becomes 6.
		if (hasEarlyOut.Count >= 2) {
			terrainType1SegmentId = hasEarlyOut[0];
			terrainType2SegmentId = hasEarlyOut[1];

			if (terrainType1SegmentId < terrainType2SegmentId) {
				int tempS1 = Mathf.RoundToInt(terrainType1SegmentId + ((terrainType2SegmentId - terrainType1SegmentId) / 2f));
				if (GetEstimatedHeightAtBorderId(tempS1) > borderMark) {
					IntExt.Swap(ref terrainType1SegmentId, ref terrainType2SegmentId);
				}
			} else {
				int tempS2 = Mathf.RoundToInt(terrainType2SegmentId + ((terrainType1SegmentId - terrainType2SegmentId) / 2f));
				if (GetEstimatedHeightAtBorderId(tempS2) < borderMark) {
					IntExt.Swap(ref terrainType1SegmentId, ref terrainType2SegmentId);
				}
			}

			// Folds any id of 16 or more back into 0–15.
			if (terrainType1SegmentId >= 16) {
				terrainType1SegmentId -= 16;
			}
			if (terrainType2SegmentId >= 16) {
				terrainType2SegmentId -= 16;
			}
		}
	}

	/// <summary>
	/// Linear height along the outline, with ids 0, 4, 8 and 12 at corners 0, 1, 3 and 2. For
	/// example, id 6 with corner 1 at 2 and corner 3 at 6 gives 2 + 4*(2/4) = 4; ids of 16 or more
	/// return 0.
	/// </summary>
	float GetEstimatedHeightAtBorderId(int borderId)
	{
		if (borderId == 0)
			return upperHeightData[0];
		if (borderId == 4)
			return upperHeightData[1];
		if (borderId == 8)
			return upperHeightData[3];
		if (borderId == 12)
			return upperHeightData[2];

		if (borderId < 4)
			return upperHeightData[0] + ((upperHeightData[1] - upperHeightData[0]) * (borderId / 4f));
		if (borderId < 8)
			return upperHeightData[1] + ((upperHeightData[3] - upperHeightData[1]) * ((borderId - 4) / 4f));
		if (borderId < 12)
			return upperHeightData[3] + ((upperHeightData[2] - upperHeightData[3]) * ((borderId - 8) / 4f));
		if (borderId < 16)
			return upperHeightData[2] + ((upperHeightData[0] - upperHeightData[2]) * ((borderId - 12) / 4f));
		return 0f;
	}

	/// <summary>
	/// Corner 2 maps to 12 and corner 3 to 8, following the clockwise outline 0, 1, 3, 2; unknown
	/// ids return 0.
	/// </summary>
	int ConvertLocalCornerToBorderId(int id)
	{
		if (id == 0)
			return 0;
		if (id == 1)
			return 4;
		if (id == 2)
			return 12;
		if (id == 3)
			return 8;
		return 0;
	}

	public void SetTerrain(TerrainId terrainType1)
	{
		SetTerrain(terrainType1, terrainType1, 0, 0);
	}

	/// <summary>
	/// Matching terrains always reset both segments to 0, whatever was passed; differing terrains
	/// take the given border ids. Categories are re-derived before the redraw.
	/// </summary>
	public void SetTerrain(TerrainId terrainType1, TerrainId terrainType2, int segment1Id = 0, int segment2Id = 0)
	{
		this.terrainType1 = terrainType1;
		this.terrainType2 = terrainType2;
		if (terrainType1 == terrainType2) {
			terrainType1SegmentId = terrainType2SegmentId = 0;
		} else {
            terrainType1SegmentId = segment1Id;
            terrainType2SegmentId = segment2Id;
		}
		SetTerrainCategory();

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	/// <summary>
	/// Moves the split line without touching terrains or categories.
	/// </summary>
	public void SetTerrain(int segment1Id, int segment2Id)
    {
		terrainType1SegmentId = segment1Id;
		terrainType2SegmentId = segment2Id;

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	/// <summary>
	/// Swapping the ids swaps which side of the split each terrain covers.
	/// </summary>
	public void SwitchTerrainSegments()
	{
		int temp = terrainType1SegmentId;
		terrainType1SegmentId = terrainType2SegmentId;
		terrainType2SegmentId = temp;

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	/// <summary>
	/// Cycles through the edge midpoints 2, 6, 10 and 14; any other value jumps to 2.
	/// </summary>
	public void ChangeTerrainSegment1()
	{
		if (terrainType1SegmentId == 2) {
			terrainType1SegmentId = 6;
		} else if (terrainType1SegmentId == 6) {
			terrainType1SegmentId = 10;
		} else if (terrainType1SegmentId == 10) {
			terrainType1SegmentId = 14;
		} else {
			terrainType1SegmentId = 2;
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	/// <summary>
	/// Same cycle as ChangeTerrainSegment1, applied to the second segment.
	/// </summary>
	public void ChangeTerrainSegment2()
	{
		if (terrainType2SegmentId == 2) {
			terrainType2SegmentId = 6;
		} else if (terrainType2SegmentId == 6) {
			terrainType2SegmentId = 10;
		} else if (terrainType2SegmentId == 10) {
			terrainType2SegmentId = 14;
		} else {
			terrainType2SegmentId = 2;
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	public void ResetTerrainSegment()
	{
        terrainType1SegmentId = terrainType2SegmentId = 0;

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	/// <summary>
	/// A rotation of -1 picks a random one; Unity's int Random.Range excludes its upper bound, so
	/// the result is 0, 1 or 2. Other values are cast to a byte as given.
	/// </summary>
	public void SetDetail(FloorTileLayer.DetailType detailType, int rotation = -1)
	{
		floorDetailTypeId = detailType;
		if (rotation == -1) {
			floorDecorationRotation = (byte)UnityEngine.Random.Range(0, 3);
		} else {
			floorDecorationRotation = (byte)rotation;
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	public void ClearDetail()
	{
		floorDetailTypeId = DetailType._Empty;
		OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
	}

	public FloorTileLayerRef GetRef()
	{
		if (myRef == null) {
			myRef = new FloorTileLayerRef(coord, id);
		}
		return myRef;
	}

	/// <summary>
	/// Called by a layer linking to this one. Duplicates are skipped, the slope is stored from this
	/// layer's view, and the list is re-sorted on every call.
	/// </summary>
	public void AddNeighbour(FloorTileLayer neighbourLayer)
	{
		if (neighbourTileLayers == null) {
			neighbourTileLayers = new List<FloorTileLayer>();
		}
		if (!neighbourTileLayers.Contains(neighbourLayer)) {
			neighbourTileLayers.Add(neighbourLayer);
			neighboursTileLayerSlopes[neighbourLayer] = neighbourLayer.avgUpperHeight - avgUpperHeight;
		}
		SortNeighbours();
	}

	/// <summary>
	/// Water variant of AddNeighbour; no slope entry is stored.
	/// </summary>
	public void AddWaterNeighbour(FloorTileLayer neighbourLayer)
	{
		if (neighbourTileLayers == null) {
			neighbourTileLayers = new List<FloorTileLayer>();
		}
		if (!neighbourTileLayers.Contains(neighbourLayer)) {
			neighbourTileLayers.Add(neighbourLayer);
		}
		SortNeighbours();
	}

	/// <summary>
	/// Offset is the neighbour's coord minus this coord, for example (1,0) for the east tile.
	/// </summary>
	public bool HasNeighbour(FloorIntVector2 checkDir)
	{
		for (int i = neighbourTileLayers.Count; i-- > 0;) {
			if (neighbourTileLayers[i].coord - coord == checkDir)
				return true;
		}
		return false;
	}

	public bool HasNeighbour(FloorTileLayer otherLayer)
	{
		for (int i = neighbourTileLayers.Count; i-- > 0;) {
			if (neighbourTileLayers[i] == otherLayer)
				return true;
		}
		return false;
	}

	public void RemoveNeighbour(FloorTileLayer neighbourLayer)
	{
		if (neighbourTileLayers == null) {
			return;
		}
		neighbourTileLayers.Remove(neighbourLayer);
	}

	/// <summary>
	/// Leeway is the gap from this layer's topHeight to the lowest point of the layer above; a
	/// layer above with lowHeight 20 over a top of 14 gives 6. A negative gap, or no layer, gives
	/// int.MaxValue - topHeight.
	/// </summary>
	public void SetLayerAbove(FloorTileLayer layer)
	{
		layerAbove = layer;

		if (layerAbove != null && layerAbove.lowHeight - topHeight >= 0) {
			upperHeightLeeway = layerAbove.lowHeight - topHeight;
		} else {
			upperHeightLeeway = int.MaxValue - topHeight;
		}
	}

	/// <summary>
	/// Leeway is this layer's avgUpperHeight minus the layer below's top plus its occupation;
	/// avgUpperHeight 12 over a top of 8 with occupation 2 gives 2. With nothing below, it is this
	/// layer's own thickness.
	/// </summary>
	public void SetLayerBelow(FloorTileLayer layer)
	{
		layerBelow = layer;
		if (layerBelow != null) {
			lowerHeightLeeway = avgUpperHeight - (layerBelow.topHeight + layerBelow.heightOccupation);
		} else {
			lowerHeightLeeway = avgLayerHeight;
		}
	}

	public void ResetAboveBelowLayers()
	{
		SetLayerAbove(null);
		SetLayerBelow(null);
	}

	/// <summary>
	/// Derives slopes, averages and extremes from committed upperHeightData, not render heights;
	/// avgLayerHeight uses the plain four-corner means.
	/// </summary>
	void CalculateSlopeAndHeights()
	{
		float slopeLeft = (upperHeightData[0] + upperHeightData[2]) / 2f;
		float slopeRight = (upperHeightData[1] + upperHeightData[3]) / 2f;
		slopeWE = slopeLeft - slopeRight;

		float slopeUp = (upperHeightData[0] + upperHeightData[1]) / 2f;
		float slopeDown = (upperHeightData[2] + upperHeightData[3]) / 2f;
		slopeNS = slopeUp - slopeDown;

		avgUpperHeight = Mathf.RoundToInt((upperHeightData[0] + upperHeightData[1] + upperHeightData[2] + upperHeightData[3]) / 4f);
		avgLowerHeight = Mathf.RoundToInt((lowerHeightData[0] + lowerHeightData[1] + lowerHeightData[2] + lowerHeightData[3]) / 4f);
		avgLayerHeight = avgUpperHeight - avgLowerHeight;


		// avgUpperHeight is then replaced by u3 + (u2-u3)/2 + (u1-u3)/2, which reduces to the mean
		// of corners 1 and 2, rounded. Corners {4,6,2,8} have a four-corner mean of 5 but end with
		// avgUpperHeight 4.
		float slopeDiffNS = (upperHeightData[2] - upperHeightData[3]) * 0.5f;
		float slopeDiffWE = (upperHeightData[1] - upperHeightData[3]) * 0.5f;
		avgUpperHeight = Mathf.RoundToInt(upperHeightData[3] + slopeDiffNS + slopeDiffWE);

		lowHeight = upperHeightData[0];
		if (upperHeightData[1] < lowHeight) {
			lowHeight = upperHeightData[1];
		}
		if (upperHeightData[2] < lowHeight) {
			lowHeight = upperHeightData[2];
		}
		if (upperHeightData[3] < lowHeight) {
			lowHeight = upperHeightData[3];
		}

		topHeight = upperHeightData[0];
		if (upperHeightData[1] > topHeight) {
			topHeight = upperHeightData[1];
		}
		if (upperHeightData[2] > topHeight) {
			topHeight = upperHeightData[2];
		}
		if (upperHeightData[3] > topHeight) {
			topHeight = upperHeightData[3];
		}

		// A flat tile counts 4 corners at the top height.
		topHeightCount = 0;
		if (upperHeightData[0] == topHeight)
			topHeightCount++;
		if (upperHeightData[1] == topHeight)
			topHeightCount++;
		if (upperHeightData[2] == topHeight)
			topHeightCount++;
		if (upperHeightData[3] == topHeight)
			topHeightCount++;

		maxSlope = topHeight - lowHeight;
	}

	public string OutputHeightData()
	{
		return upperHeightData[0] + "," + upperHeightData[1] + "," + upperHeightData[2] + "," + upperHeightData[3];
	}

	//TERRAIN LAYERS
	public bool IsBelowSeaLevel()
	{
		// True when any corner is strictly below sea level; IsFullyBelowSeaLevel needs all four.
		if (upperHeightData[0] < FloorData.seaLevel || upperHeightData[1] < FloorData.seaLevel || upperHeightData[2] < FloorData.seaLevel || upperHeightData[3] < FloorData.seaLevel) {
			return true;
		}
		return false;
	}

	public bool IsBelowOrEqualSeaLevel()
	{
		if (upperHeightData[0] <= FloorData.seaLevel || upperHeightData[1] <= FloorData.seaLevel || upperHeightData[2] <= FloorData.seaLevel || upperHeightData[3] <= FloorData.seaLevel) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// A layer counts as below water when water or marsh lies directly above it, or when water or
	/// marsh directly below rises above its lowest corner. It reads lowHeight, so OnChanged
	/// recalculates heights first.
	/// </summary>
	void UpdateIsBelowWater()
	{
		isBelowWater = (((layerAbove != null && layerAbove.type == Type.WATER) || (layerBelow != null && layerBelow.type == Type.WATER && lowHeight < layerBelow.topHeight)) || ((layerAbove != null && layerAbove.type == Type.MARSH) || (layerBelow != null && layerBelow.type == Type.MARSH && lowHeight < layerBelow.topHeight)));
	}

	/// <summary>
	/// Same rule as UpdateIsBelowWater, for callers outside this class.
	/// </summary>
	public void ExternalSetBelowWater()
	{
		isBelowWater = (((layerAbove != null && layerAbove.type == Type.WATER) || (layerBelow != null && layerBelow.type == Type.WATER && lowHeight < layerBelow.topHeight)) || ((layerAbove != null && layerAbove.type == Type.MARSH) || (layerBelow != null && layerBelow.type == Type.MARSH && lowHeight < layerBelow.topHeight)));
	}

	public bool IsBelowWater()
	{
		return isBelowWater;
	}

	/// <summary>
	/// Like the water part of the below-water rule, but the water must stand above sea level, and
	/// marsh does not count.
	/// </summary>
	public bool IsBelowFreshWater()
	{
		return (layerAbove != null && layerAbove.type == Type.WATER && layerAbove.topHeight > FloorData.seaLevel) || (layerBelow != null && layerBelow.type == Type.WATER && lowHeight < layerBelow.topHeight && layerBelow.topHeight > FloorData.seaLevel);
	}

	/// <summary>
	/// Only a water or marsh layer directly above counts, so a partly flooded layer is below water
	/// but not fully.
	/// </summary>
	public bool IsFullyBelowWater()
	{
		return (layerAbove != null && layerAbove.type == Type.WATER) || (layerAbove != null && layerAbove.type == Type.MARSH);
	}

	public bool IsFullyBelowSeaLevel()
	{
		return upperHeightData[0] < FloorData.seaLevel && upperHeightData[1] < FloorData.seaLevel && upperHeightData[2] < FloorData.seaLevel && upperHeightData[3] < FloorData.seaLevel;
	}

	/// <summary>
	/// Reads origHeightData, so sculpting does not change the answer.
	/// </summary>
	public bool IsOrigBelowSeaLevel()
	{
		return origHeightData[0] < FloorData.seaLevel && origHeightData[1] < FloorData.seaLevel && origHeightData[2] < FloorData.seaLevel && origHeightData[3] < FloorData.seaLevel;
	}

	public bool IsFlat()
	{
		return upperHeightData[0] == upperHeightData[1] && upperHeightData[0] == upperHeightData[2] && upperHeightData[0] == upperHeightData[3];
	}

	/// <summary>
	/// Adds 0.5 for each half whose category is snow, giving 0, 0.5 or 1.
	/// </summary>
	public float GetSnowFactor()
	{
		float snowValue = 0f;
		if (terrainCategory1 == TerrainCategory.Snow)
			snowValue += 0.5f;
		if (terrainCategory2 == TerrainCategory.Snow)
			snowValue += 0.5f;
		return snowValue;
	}

	/// <summary>
	/// Needs dry land whose fullTerrainCategory is Fertile; a split layer whose full category is
	/// _NONE does not qualify.
	/// </summary>
	public bool IsFertile()
	{
		if (type != Type.LAND)
			return false;

		if (IsBelowWater())
			return false;

		return fullTerrainCategory == TerrainCategory.Fertile;
	}

	/// <summary>
	/// Accepts the full category, or, when that is not listed, both halves listed; halves Fertile
	/// and Sand pass only if both are in the set.
	/// </summary>
	public bool IsLandTerrainCategory(HashSet<TerrainCategory> validTerrrainCategoryHash)
	{
		if (type != FloorTileLayer.Type.LAND)
			return false;

		if (IsBelowWater())
			return false;

		if (!validTerrrainCategoryHash.Contains(fullTerrainCategory)) {
			if (!validTerrrainCategoryHash.Contains(terrainCategory1) || !validTerrrainCategoryHash.Contains(terrainCategory2)) {
				return false;
			}
		}
		return true;
	}

	public bool CanSculpt()
	{
		string msg = "";
		return CanSculpt(ref msg);
	}

	/// <summary>
	/// The first failing test sets the message; a tree does not block, but any other occupier or
	/// land route does.
	/// </summary>
	public bool CanSculpt(ref string errorMessage)
	{
		if (type != FloorTileLayer.Type.LAND) {
			errorMessage = "Tile isn't land.";
			return false;
		}

		if (IsFullyBelowSeaLevel()) {
			errorMessage = "Tile is below water (0).";
			return false;
		}

		if (IsFullyBelowWater()) {
			errorMessage = "Tile is below water (1).";
			return false;
		}

		if (occupier != null && !(occupier is Tree)) {
			errorMessage = "Tile is occupied.";
			return false;
		}

		if (HasAnyLandRoutes()) {
			errorMessage = "Tile is occupied by road or path.";
			return false;
		}

		if (IsOrigBelowSeaLevel()) {
			errorMessage = "Tile is below water (2).";
			return false;
		}

		return true;
	}

	/// <summary>
	/// True when any render corner differs from its original height.
	/// </summary>
	public bool DoesNeedResetting()
	{
		for (int i = 0; i < 4; i++) {
			if (renderUpperHeightData[i] != origHeightData[i])
				return true;
		}
		return false;
	}

	public bool CanGodBlockSculpt()
	{
		string msg = "";
		return CanGodBlockSculpt(ref msg);
	}

	public bool CanGodBlockSculpt(ref string errorMessage)
	{
		if (type != FloorTileLayer.Type.LAND) {
			errorMessage = "Tile isn't land";
			return false;
		}

		return true;
	}

	public bool CanBreakNeighbour(int cornerIndex)
	{
		switch (cornerIndex) {
		case 0:
			break;
		case 1:
			break;
		case 2:
			break;
		case 3:
			break;
		}
		return true;
	}

	/// <summary>
	/// Sets render and original heights but not committed ones; only clamping follows, with no
	/// refresh.
	/// </summary>
	public void SetOriginalTileHeight(int[] newHeightData)
	{
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = origHeightData[i] = newHeightData[i];
		}
		OnHeightChangedBoundaryCheck();
	}

	/// <summary>
	/// Render heights only, clamped; nothing is committed or redrawn.
	/// </summary>
	public void SetTileHeight(int[] newHeightData)
	{
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = newHeightData[i];
		}
		OnHeightChangedBoundaryCheck();
	}

	/// <summary>
	/// Sets all four corners and commits without a nested refresh, then redraws once and re-sorts
	/// the tile's layers.
	/// </summary>
	public void SetTileHeight(int newHeight)
	{
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = newHeight;
		}
		OnHeightChangedBoundaryCheck();
		ConfirmUpperHeights(shouldTriggerChange: false);
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		parentTile.SortLayers();
	}

    /// <summary>
    /// Lower heights are written directly and are not clamped here.
    /// </summary>
    public void SetLowerTileHeight(int newHeight)
    {
        for (int i = 0; i < 4; i++) {
            lowerHeightData[i] = newHeight;
        }
        OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
    }

	public void SetTileHeight(BuildingBaseOffset.AutoAdjustType adjustMode, int newHeight)
	{
		SetTileHeight(adjustMode, newHeight, false);
	}

	/// <summary>
	/// DEFAULT sets every corner, while ONLY_DOWN and ONLY_UP move a corner only toward newHeight,
	/// so ONLY_DOWN to 5 turns {3,7,6,4} into {3,5,5,4}. FLATTEN ignores newHeight and uses
	/// lowHeight, the lowest committed corner. A temp call snapshots first and does not commit or
	/// recalculate; otherwise heights are verified (unless bypassed) and committed.
	/// </summary>
	public void SetTileHeight(BuildingBaseOffset.AutoAdjustType adjustMode, int newHeight, bool isTemp, bool isBypassVerify = false)
	{
		if (isTemp) {
			StoreCurrentHeight();
		}

		for (int i = 0; i < 4; i++) {
			if (adjustMode == BuildingBaseOffset.AutoAdjustType.DEFAULT) {
				renderUpperHeightData[i] = newHeight;
			} else if (adjustMode == BuildingBaseOffset.AutoAdjustType.ONLY_DOWN) {
				if (newHeight < renderUpperHeightData[i]) {
					renderUpperHeightData[i] = newHeight;
				}
			} else if (adjustMode == BuildingBaseOffset.AutoAdjustType.ONLY_UP) {
				if (newHeight > renderUpperHeightData[i]) {
					renderUpperHeightData[i] = newHeight;
				}
			} else if (adjustMode == BuildingBaseOffset.AutoAdjustType.FLATTEN) {
				renderUpperHeightData[i] = lowHeight;
			}
		}

		OnHeightChangedBoundaryCheck();
		if (!isBypassVerify) {
			VerifyUpperHeightData();
		}
		if (!isTemp) {
			ConfirmUpperHeights(shouldTriggerChange: false);
		}
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, isTemp);
	}

	/// <summary>
	/// Commits the render heights into upperHeightData.
	/// </summary>
	public void ConfirmUpperHeights(bool shouldTriggerChange = true)
	{
		ConfirmUpperHeights(renderUpperHeightData, shouldTriggerChange);
	}

	/// <summary>
	/// Commits all four render corners, as ConfirmUpperHeights does, so the named corner is
	/// confirmed along with the rest.
	/// </summary>
	public void ConfirmUpperHeightsByCorner(int cornerIndex, bool shouldTriggerChange = true)
	{
		ConfirmUpperHeights(renderUpperHeightData, shouldTriggerChange);

		upperHeightData[cornerIndex] = renderUpperHeightData[cornerIndex];
		parentTile.SortLayers();
		if (shouldTriggerChange) {
			OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		}
	}

	/// <summary>
	/// Writes the given heights into both committed and render arrays, then re-sorts the tile's
	/// layers; passing false for shouldTriggerChange lets a caller batch a single redraw.
	/// </summary>
	public void ConfirmUpperHeights(int[] heights, bool shouldTriggerChange)
	{
		for (int i = 0; i < 4; i++) {
			upperHeightData[i] = heights[i];
			renderUpperHeightData[i] = heights[i];
			//in the map editor the confirmed heights become the original heights
			if (Game.instance.mode == Game.Mode.MAP_EDITOR) {
				origHeightData[i] = heights[i];
			}
		}
		parentTile.SortLayers();

		if (shouldTriggerChange) {
			OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		}
	}

	public void InitTileHeights()
    {
		InitTileHeights(renderUpperHeightData);
	}

	/// <summary>
	/// Loads heights into committed and render arrays with no sorting, clamping or refresh.
	/// </summary>
	public void InitTileHeights(int[] heights)
	{
		for (int i = 0; i < 4; i++) {
			upperHeightData[i] = heights[i];
			renderUpperHeightData[i] = heights[i];
		}
	}

	/// <summary>
	/// With neighbours, each corner is set from snapshot plus amount and committed, carrying the
	/// shared corner to neighbouring land layers. Without neighbours, AdjustWholeHeight edits
	/// render heights only. Both paths read storedHeightData, so a snapshot must exist.
	/// </summary>
	public void AdjustWholeHeightFromStored(int amount, bool isDoNeighbours = false, bool isBypassVerify = false, bool isAutoTerrain = false)
	{
		if (isDoNeighbours) {
			for (int i = 0; i < 4; i++) {
				SetCoreCornerHeight(i, storedHeightData[i] + amount, isDoNeighbours, isAutoTerrain);
			}
		} else {
			AdjustWholeHeight(amount, isBypassVerify);
		}
	}

	/// <summary>
	/// Runs only after Init2. A render corner at or below sea level is lifted to seaLevel + 1 if
	/// its original was above sea, otherwise returned to the original; every corner is then held
	/// within maxAdjustFromCoreHeight of its original. With seaLevel 10 and a limit of 3, original
	/// 12 turns render 9 into 11 and render 20 into 15.
	/// </summary>
	void VerifyUpperHeightData()
	{
		if (!hasInit)
			return;
		
		for (int i = 0; i < 4; i++) {
			if (renderUpperHeightData[i] <= FloorData.seaLevel) {
				if (origHeightData[i] > FloorData.seaLevel) {
					renderUpperHeightData[i] = FloorData.seaLevel + 1;
				} else {
					renderUpperHeightData[i] = origHeightData[i];
				}
			}
			if (renderUpperHeightData[i] > origHeightData[i] + FloorData.maxAdjustFromCoreHeight) {
				renderUpperHeightData[i] = origHeightData[i] + FloorData.maxAdjustFromCoreHeight;
			}
			if (renderUpperHeightData[i] < origHeightData[i] - FloorData.maxAdjustFromCoreHeight) {
				renderUpperHeightData[i] = origHeightData[i] - FloorData.maxAdjustFromCoreHeight;
			}
		}
	}

	/// <summary>
	/// Starts from the snapshot and repeats |amount| single steps. Raising lifts every corner below
	/// lowest + 1 up to it; lowering drops every corner above highest - 1 down to it. Corners
	/// {3,5,4,3} raised by 2 become {4,5,4,4}, then {5,5,5,5}; lowered by 1 they become {3,4,4,3}.
	/// The result is clamped, verified unless bypassed and redrawn, but not committed.
	/// </summary>
	void AdjustWholeHeight(int amount, bool isBypassVerify = false)
	{
		//set to what the original height was
		for (int i = 0; i < 4; i++) {
			renderUpperHeightData[i] = storedHeightData[i];
		}

		//are we adding or subtracting?
		{
			for (int i = 0; i < Math.Abs(amount); i++) {
				if (amount > 0) {
                    int lowestCorner = Mathf.Min(renderUpperHeightData[0], renderUpperHeightData[1]);
                    lowestCorner = Mathf.Min(lowestCorner, renderUpperHeightData[2]);
                    lowestCorner = Mathf.Min(lowestCorner, renderUpperHeightData[3]);
					int lowestDivisible = 1 - lowestCorner % 1;
					if (lowestDivisible < 1) {
						lowestDivisible += 1;
					}
					lowestCorner += lowestDivisible;

					for (int c = 0; c < renderUpperHeightData.Length; c++) {
						if (renderUpperHeightData[c] < lowestCorner) {
							renderUpperHeightData[c] = lowestCorner;
						}
					}
				} else {
					int highestCorner = Mathf.Max(renderUpperHeightData[0], renderUpperHeightData[1]);
					highestCorner = Mathf.Max(highestCorner, renderUpperHeightData[2]);
					highestCorner = Mathf.Max(highestCorner, renderUpperHeightData[3]);
					int highestDivisible = highestCorner % 1;
					if (highestDivisible < 1) {
						highestDivisible += 1;
					}
					highestCorner -= highestDivisible;

					for (int c = 0; c < renderUpperHeightData.Length; c++) {
						if (renderUpperHeightData[c] > highestCorner) {
							renderUpperHeightData[c] = highestCorner;
						}
					}
				}
			}
		}

		OnHeightChangedBoundaryCheck();
		if (!isBypassVerify) {
			VerifyUpperHeightData();
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
	}

	/// <summary>
	/// Each SetCoreCornerHeight call commits and redraws its corner (and carries it to neighbours
	/// when asked); the tile is then committed and redrawn once more.
	/// </summary>
	public void Flatten(int height, bool isDoNeighbours = false, bool isAutoTerrain = false)
	{
		int amount = height;
		for (int i = 0; i < 4; i++) {
			SetCoreCornerHeight(i, amount, isDoNeighbours, isAutoTerrain);
		}

		OnHeightChangedBoundaryCheck();
		ConfirmUpperHeights(shouldTriggerChange: false);
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
	}

	/// <summary>
	/// Recursively checks that moving this corner to newHeight is allowed here and on every layer
	/// sharing it. sourceLayer is the layer that started the check, and reaching it again counts as
	/// allowed. usedCornerIndexHash holds corner indices already visited, defaulting to a shared
	/// scratch set, and a repeat returns true; verifyCount stops recursion beyond depth 10 with an
	/// error.
	/// </summary>
	public bool CanAdjustCornerHeight(Player player, int cornerIndex, int newHeight, FloorTileLayer sourceLayer = null, HashSet<int> usedCornerIndexHash = null, int verifyCount = 0, bool isBypassChecks = false)
	{
		if (verifyCount > 10) {
			Debug.LogError("CanAdjustTerrain looped out");
			return false;
		}

		if (sourceLayer == this)
			return true;

		if (sourceLayer == null) {
			sourceLayer = this;
		}

		if (usedCornerIndexHash == null) {
			usedCornerIndexHash = ReusableData.tempCornerIndexHash;
			usedCornerIndexHash.Clear();
		}

        if (usedCornerIndexHash.Contains(cornerIndex))
            return true;

		usedCornerIndexHash.Add(cornerIndex);

		//the first corner checked also verifies the layer itself
		if (usedCornerIndexHash.Count <= 1) {
            // Layers with no owner pass this ownership test.
            if (player != null && parentTile.owner != player && parentTile.owner != null) {
				return false;
			}
			// A dry source cannot reach a layer lying fully under water or marsh.
			if (!sourceLayer.IsFullyBelowWater() && IsFullyBelowWater()) {
				return false;
			}
			// Flags, trees, mountains and animal fields do not block the change.
			if (occupier != null) {
				if (occupier.type != EntityInfo.Type.FLAG && !(occupier is Tree) && !(occupier is Mountain) && !(occupier is AnimalField)) {
					return false;
				}
			}
			if (HasAnyLandRoutes() && newHeight <= FloorData.seaLevel)
				return false;

			// Limits the distance from the original height: original 12 with newHeight 17 differs
			// by 5 and is refused when maxAdjustFromCoreHeight is below 5. isBypassChecks skips
			// only this test.
			int amount = origHeightData[cornerIndex] - newHeight;
			if (!isBypassChecks) {
				if (amount < 0) {
					amount = -amount;
				}
				if (amount > FloorData.maxAdjustFromCoreHeight) {
					return false;
				}
			}
		}

		// Corner 1 is shared with the NORTH neighbour's corner 3 and the EAST neighbour's corner
		// 0. When a neighbour uses this layer as a building or road-bridge entrance, newHeight
		// must already equal its shared corner; each neighbour is then checked recursively.
		if (cornerIndex == 1) {
			FloorTileLayer checkLayer = GetNeighbour(FloorIntVector2.NORTH);
			if (checkLayer != null) {
				if (checkLayer.occupier != null && checkLayer.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer.upperHeightData[3]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer.upperHeightData[3]) {
								return false;
							}
						}
					}
				}
			}
			FloorTileLayer checkLayer2 = GetNeighbour(FloorIntVector2.EAST);
			if (checkLayer2 != null) {
				if (checkLayer2.occupier != null && checkLayer2.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer2.upperHeightData[0]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer2.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer2.upperHeightData[0]) {
								return false;
							}
						}
					}
				}
			}

			if (checkLayer != null && !checkLayer.CanAdjustCornerHeight(player, 3, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
			if (checkLayer2 != null && !checkLayer2.CanAdjustCornerHeight(player, 0, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
		}
		// Corner 3 pairs with EAST corner 2 and SOUTH corner 1, under the same entrance rule.
		if (cornerIndex == 3) {
			FloorTileLayer checkLayer = GetNeighbour(FloorIntVector2.EAST);
			if (checkLayer != null) {
				if (checkLayer.occupier != null && checkLayer.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer.upperHeightData[2]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer.upperHeightData[2]) {
								return false;
							}
						}
					}
				}
			}
			FloorTileLayer checkLayer2 = GetNeighbour(FloorIntVector2.SOUTH);
			if (checkLayer2 != null) {
				if (checkLayer2.occupier != null && checkLayer2.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer2.upperHeightData[1]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer2.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer2.upperHeightData[1]) {
								return false;
							}
						}
					}
				}
			}

			if (checkLayer != null && !checkLayer.CanAdjustCornerHeight(player, 2, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
			if (checkLayer2 != null && !checkLayer2.CanAdjustCornerHeight(player, 1, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
		}
		// Corner 2 pairs with SOUTH corner 0 and WEST corner 3, under the same entrance rule.
		if (cornerIndex == 2) {
			FloorTileLayer checkLayer = GetNeighbour(FloorIntVector2.SOUTH);
			if (checkLayer != null) {
				if (checkLayer.occupier != null && checkLayer.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer.upperHeightData[0]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer.upperHeightData[0]) {
								return false;
							}
						}
					}
				}
			}
			FloorTileLayer checkLayer2 = GetNeighbour(FloorIntVector2.WEST);
			if (checkLayer2 != null) {
				if (checkLayer2.occupier != null && checkLayer2.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer2.upperHeightData[3]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer2.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer2.upperHeightData[3]) {
								return false;
							}
						}
					}
				}
			}

			if (checkLayer != null && !checkLayer.CanAdjustCornerHeight(player, 0, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
			if (checkLayer2 != null && !checkLayer2.CanAdjustCornerHeight(player, 3, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
		}
		// Corner 0 pairs with WEST corner 1 and NORTH corner 2, under the same entrance rule.
		if (cornerIndex == 0) {
			FloorTileLayer checkLayer = GetNeighbour(FloorIntVector2.WEST);
			if (checkLayer != null) {

				if (checkLayer.occupier != null && checkLayer.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer.upperHeightData[1]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer.upperHeightData[1]) {
								return false;
							}
						}
					}
				}
			}
			FloorTileLayer checkLayer2 = GetNeighbour(FloorIntVector2.NORTH);
			if (checkLayer2 != null) {
				if (checkLayer2.occupier != null && checkLayer2.occupier.occupierData.IsEntranceLayer(this)) {
					if (newHeight != checkLayer2.upperHeightData[2]) {
						return false;
					}
				} else {
                    RoadBridgeSegment roadBridgeSegment;
                    if (checkLayer2.TryGetSoftOccupier(out roadBridgeSegment)) {
						if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(this)) {
							if (newHeight != checkLayer2.upperHeightData[2]) {
								return false;
							}
						}
					}
				}
			}

			if (checkLayer != null && !checkLayer.CanAdjustCornerHeight(player, 1, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
			if (checkLayer2 != null && !checkLayer2.CanAdjustCornerHeight(player, 2, newHeight, sourceLayer, usedCornerIndexHash, verifyCount + 1, false))
				return false;
		}

		return true;
	}

    /// <summary>
    /// Adds amount to one render corner and commits it, with no verification or slope limiting.
    /// </summary>
    public void AdjustCoreCornerHeight(int cornerIndex, int amount)
    {
        renderUpperHeightData[cornerIndex] += amount;

        OnHeightChangedBoundaryCheck();
        ConfirmUpperHeights(shouldTriggerChange: false);
        OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
        parentTile.SortLayers();
    }

	/// <summary>
	/// Sets one corner without verification and commits it. With isDoNeighbours, the same height is
	/// written into the shared corner of each neighbouring tile's land layer, one level deep.
	/// isAutoTerrain re-derives the terrain split from the new heights.
	/// </summary>
	public void SetCoreCornerHeight(int cornerIndex, int height, bool isDoNeighbours = false, bool isAutoTerrain = false)
	{
		renderUpperHeightData[cornerIndex] = height;

		OnHeightChangedBoundaryCheck();
		ConfirmUpperHeights(shouldTriggerChange: false);
		if (isDoNeighbours) {
			List<FloorIntVector2Corner> neighbours = ReusableData.GetCornerList();
			switch (cornerIndex) {
			case 0:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 1));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 1), 3));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 2));
				break;
			case 1:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 0));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 1), 2));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 3));
				break;
			case 2:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 3));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, -1), 1));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 0));
				break;
			case 3:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 2));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, -1), 0));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 1));
				break;
			}

			foreach (FloorIntVector2Corner neighbour in neighbours) {
				FloorTile floorTile = Game.instance.floorData.GetFloorTile(neighbour.coord);
				if (floorTile != null) {
					FloorTileLayer tileLayer = floorTile.GetLandLayer();
					tileLayer.SetCoreCornerHeight(neighbour.cornerIndex, height, false, isAutoTerrain);
				}
			}
			ReusableData.Release(neighbours);
		}

		if (isAutoTerrain) {
			CalculateTerrain();
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		parentTile.SortLayers();
	}

	/// <summary>
	/// Starts from the snapshot, taking one if none is held, so repeated calls apply their amounts
	/// to the same base instead of stacking.
	/// </summary>
	public void AdjustCornerHeightFromStored(List<int> cornerIndexes, List<int> amounts, bool isBypassVerify = false, bool isAutoTerrain = false)
    {
		if (isStoredEmpty) {
			StoreCurrentHeight();
		}

        renderUpperHeightData[0] = storedHeightData[0];
		renderUpperHeightData[1] = storedHeightData[1];
		renderUpperHeightData[2] = storedHeightData[2];
		renderUpperHeightData[3] = storedHeightData[3];

        AdjustCornerHeight(cornerIndexes, amounts, isBypassVerify, isAutoTerrain);
    }

	/// <summary>
	/// Single-corner form of the snapshot-based adjustment above.
	/// </summary>
	public void AdjustCornerHeightFromStored(int cornerIndex, int amount, bool isBypassVerify = false, bool isAutoTerrain = false)
	{
		if (isStoredEmpty) {
			StoreCurrentHeight();
		}

		renderUpperHeightData[0] = storedHeightData[0];
		renderUpperHeightData[1] = storedHeightData[1];
		renderUpperHeightData[2] = storedHeightData[2];
		renderUpperHeightData[3] = storedHeightData[3];

		AdjustCornerHeight(cornerIndex, amount, isBypassVerify, isAutoTerrain);
	}

	/// <summary>
	/// Tests whether PostCornerHeightCheck would have to move another corner. The check height is
	/// written into upperHeightData only temporarily, and every exit restores it. Returns true when
	/// an edge-adjacent or diagonal corner differs by more than maxPathSlope.
	/// </summary>
	public bool WouldCornerHeightChangeOtherCorners(int cornerIndex, int checkHeight)
    {
        int oriHeight = upperHeightData[cornerIndex];
        upperHeightData[cornerIndex] = checkHeight;

        int maxSlope = FloorData.maxPathSlope;
        int[] spareCorners = ReusableData.tempTwoIntArr;
        GetAdjacentInternalCorners(cornerIndex, ref spareCorners);

        foreach (int internalCornerIndex in spareCorners) {
            int diff = upperHeightData[cornerIndex] - upperHeightData[internalCornerIndex];
            if (diff > maxSlope) {
                upperHeightData[cornerIndex] = oriHeight;
                return true;
            }
            if (diff < -maxSlope) {
                upperHeightData[cornerIndex] = oriHeight;
                return true;
            }
        }

        int matchingCornerIndex = GetMatchingCorner(cornerIndex);
        int diff2 = upperHeightData[cornerIndex] - upperHeightData[matchingCornerIndex];
        if (diff2 > maxSlope) {
            upperHeightData[cornerIndex] = oriHeight;
            return true;
        }
        if (diff2 < -maxSlope) {
            upperHeightData[cornerIndex] = oriHeight;
            return true;
        }

        upperHeightData[cornerIndex] = oriHeight;
        return false;
    }

	//cornerIndex:[0, 1, 2, 3], amounts should be positive to increase height, negative to decrease it
	public void AdjustCornerHeight(int cornerIndex, int amount, bool isBypassVerify = false, bool isAutoTerrain = false, bool isTemp = false)
	{
		// Wraps the single corner and amount as one-item lists.
		List<int> cIndexes = new List<int>();
		cIndexes.Add(cornerIndex);
		List<int> amounts = new List<int>();
		amounts.Add(amount);

		AdjustCornerHeight(cIndexes, amounts, isBypassVerify, isAutoTerrain, isTemp);
	}

	/// <summary>
	/// Adds each amount to its render corner (the lists are paired by position) and clamps to
	/// 0–255. Unless bypassed, it then keeps corners near their originals and limits slopes around
	/// each changed corner. Nothing is committed, and isTemp redraws without recalculating derived
	/// heights or links.
	/// </summary>
	public void AdjustCornerHeight(List<int> cornerIndexes, List<int> amounts, bool isBypassVerify = false, bool isAutoTerrain = false, bool isTemp = false)
    {
		for (int i = 0; i < cornerIndexes.Count; i++) {
			int cornerIndex = cornerIndexes[i];
			int amount = amounts[i];
			renderUpperHeightData[cornerIndex] += amount;
			if (amount > 0) {
				renderUpperHeightData[cornerIndex] -= renderUpperHeightData[cornerIndex] % 1;
			}
			if (amount < 0) {
				renderUpperHeightData[cornerIndex] += renderUpperHeightData[cornerIndex] % 1;
			}
		}

		OnHeightChangedBoundaryCheck();

		if (!isBypassVerify) {
			VerifyUpperHeightData();
		}
		if (!isBypassVerify) {
			PostCornerHeightCheck(cornerIndexes);
		}

		if (isAutoTerrain) {
			CalculateTerrain();
		}

		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, isTemp);
	}

	/// <summary>
	/// Clamps lower, upper, original and render heights into 0–255; Serialise calls it before
	/// encoding.
	/// </summary>
	void OnHeightChangedBoundaryCheck()
	{
		for (int i = 0; i < 4; i++) {
			if (lowerHeightData[i] < 0) {
				lowerHeightData[i] = 0;
			}
			if (lowerHeightData[i] > byte.MaxValue) {
				lowerHeightData[i] = byte.MaxValue;
			}

			if (upperHeightData[i] < 0) {
				upperHeightData[i] = 0;
			}
			if (upperHeightData[i] > byte.MaxValue) {
				upperHeightData[i] = byte.MaxValue;
			}

			if (origHeightData[i] < 0) {
				origHeightData[i] = 0;
			}
			if (origHeightData[i] > byte.MaxValue) {
				origHeightData[i] = byte.MaxValue;
			}

			if (renderUpperHeightData[i] < 0) {
				renderUpperHeightData[i] = 0;
			}
			if (renderUpperHeightData[i] > byte.MaxValue) {
				renderUpperHeightData[i] = byte.MaxValue;
			}
		}
	}

	/// <summary>
	/// For each changed corner, pulls its two edge-adjacent corners and its diagonal corner to
	/// within maxPathSlope of it. With a limit of 2, raising corner 0 to 9 over corners at 4 moves
	/// corners 1, 2 and 3 to 7. Corners are handled in list order, so a later one can move an
	/// earlier result.
	/// </summary>
	void PostCornerHeightCheck(List<int> cornerIndexes)
	{
		for (int h = 0; h < cornerIndexes.Count; h++) {
			int cornerIndex = cornerIndexes[h];

            int maxSlope = FloorData.maxPathSlope;
            int[] spareCorners = ReusableData.tempTwoIntArr;
            GetAdjacentInternalCorners(cornerIndex, ref spareCorners);

            foreach (int internalCornerIndex in spareCorners) {
				int diff = renderUpperHeightData[cornerIndex] - renderUpperHeightData[internalCornerIndex];
				if (diff > maxSlope) {
					renderUpperHeightData[internalCornerIndex] = renderUpperHeightData[cornerIndex] - maxSlope;
				} else if (diff < -maxSlope) {
					renderUpperHeightData[internalCornerIndex] = renderUpperHeightData[cornerIndex] + maxSlope;
				}
			}

			int matchingCornerIndex = GetMatchingCorner(cornerIndex);
			int diff2 = renderUpperHeightData[cornerIndex] - renderUpperHeightData[matchingCornerIndex];
			if (diff2 > maxSlope) {
				renderUpperHeightData[matchingCornerIndex] = renderUpperHeightData[cornerIndex] - maxSlope;
			} else if (diff2 < -maxSlope) {
				renderUpperHeightData[matchingCornerIndex] = renderUpperHeightData[cornerIndex] + maxSlope;
			}
		}
	}

	/// <summary>
	/// Checks committed heights: an edge difference of maxPathSlope or more, or a diagonal
	/// difference of twice that or more, counts as over.
	/// </summary>
	public bool IsOverMaxSlope()
	{
		for (int h = 0; h < 4; h++) {
			int cornerIndex = h;

            int maxSlope = FloorData.maxPathSlope;
            int[] spareCorners = ReusableData.tempTwoIntArr;
            GetAdjacentInternalCorners(cornerIndex, ref spareCorners);

            foreach (int internalCornerIndex in spareCorners) {
				int diff = upperHeightData[cornerIndex] - upperHeightData[internalCornerIndex];
				if (diff >= maxSlope) {
					return true;
				} else if (diff <= -maxSlope) {
					return true;
				}
			}

			int matchingCornerIndex = GetMatchingCorner(cornerIndex);
			int diff2 = upperHeightData[cornerIndex] - upperHeightData[matchingCornerIndex];
			if (diff2 >= maxSlope * 2) {
				return true;
			} else if (diff2 <= -maxSlope * 2) {
				return true;
			}
		}
		return false;
	}

	//sideIndex:[0, 1, 2, 3], amounts should be positive to increase height, negative to decrease it
	public void AdjustSideHeightFromStored(int sideIndex, int amount, bool isBypassVerify = false)
	{
		// Restores render heights from the snapshot first, so repeated calls do not stack; the
		// snapshot must already exist.
		renderUpperHeightData[0] = storedHeightData[0];
		renderUpperHeightData[1] = storedHeightData[1];
		renderUpperHeightData[2] = storedHeightData[2];
		renderUpperHeightData[3] = storedHeightData[3];

		AdjustSideHeight(sideIndex, amount, isBypassVerify);
	}

	/// <summary>
	/// Sides 0–3 are the corner pairs (0,1), (1,3), (2,0) and (3,2), that is the north, east, west
	/// and south edges; both corners move by the same amount through AdjustCornerHeight.
	/// </summary>
	public void AdjustSideHeight(int sideIndex, int amount, bool isBypassVerify = false)
	{
		if (sideIndex == 0) {
			List<int> cIndexes = new List<int>();
			cIndexes.Add(0);
			cIndexes.Add(1);
			List<int> amounts = new List<int>();
			amounts.Add(amount);
			amounts.Add(amount);
			AdjustCornerHeight(cIndexes, amounts, isBypassVerify);
		} else if (sideIndex == 1) {
			List<int> cIndexes = new List<int>();
			cIndexes.Add(1);
			cIndexes.Add(3);
			List<int> amounts = new List<int>();
			amounts.Add(amount);
			amounts.Add(amount);
			AdjustCornerHeight(cIndexes, amounts, isBypassVerify);
		} else if (sideIndex == 2) {
			List<int> cIndexes = new List<int>();
			cIndexes.Add(2);
			cIndexes.Add(0);
			List<int> amounts = new List<int>();
			amounts.Add(amount);
			amounts.Add(amount);
			AdjustCornerHeight(cIndexes, amounts, isBypassVerify);
		} else if (sideIndex == 3) {
			List<int> cIndexes = new List<int>();
			cIndexes.Add(3);
			cIndexes.Add(2);
			List<int> amounts = new List<int>();
			amounts.Add(amount);
			amounts.Add(amount);
			AdjustCornerHeight(cIndexes, amounts, isBypassVerify);
		}
	}

    /// <summary>
    /// This overload takes isBypassVerify before isDoNeighbours, the reverse of the other
    /// overloads, and forwards each by meaning; the pooled result list is discarded.
    /// </summary>
    public void SetCornerHeight(Player player, int cornerIndex, int newHeight, bool isTemp, bool isBypassVerify, bool isDoNeighbours)
    {
        List<FloorTileLayer> tempChangedLayers = ReusableData.GetLayerList();
        SetCornerHeight(player, cornerIndex, newHeight, isTemp, isDoNeighbours, isBypassVerify, ref tempChangedLayers);
        ReusableData.Release(tempChangedLayers);
    }

	/// <summary>
	/// Never bypasses verification.
	/// </summary>
	public void SetCornerHeight(Player player, int cornerIndex, int newHeight, bool isTemp, bool isDoNeighbours, ref List<FloorTileLayer> resultLayers, HashSet<FloorTileLayer> excludeNeighbours = null)
	{
		SetCornerHeight(player, cornerIndex, newHeight, isTemp, isDoNeighbours, false, ref resultLayers, excludeNeighbours);
	}

    /// <summary>
    /// Snapshots first when temp. The corner is set before AdjustCornerHeight, so the amount passed
    /// is 0 and that call only clamps, verifies, slope-limits and redraws the new value. With
    /// isDoNeighbours, each tile sharing the corner gets the same height on its land layer, except
    /// excluded layers, those failing CanAdjustCornerHeight, and those whose corner lies
    /// maxNeighbourCornerAdjust or more away. Changed layers are appended to resultLayers and are
    /// not spread further.
    /// </summary>
    public void SetCornerHeight(Player player, int cornerIndex, int newHeight, bool isTemp, bool isDoNeighbours, bool isBypassVerify, ref List<FloorTileLayer> resultLayers, HashSet<FloorTileLayer> excludeNeighbours = null)
	{
		if (isTemp) {
			StoreCurrentHeight();
		}

		renderUpperHeightData[cornerIndex] = newHeight;
		AdjustCornerHeight(cornerIndex, newHeight - renderUpperHeightData[cornerIndex], isBypassVerify, false, isTemp);

		List<FloorIntVector2Corner> neighbours = ReusableData.GetCornerList();
		if (isDoNeighbours) {
			switch (cornerIndex) {
			case 0:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 1));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 1), 3));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 2));
				break;
			case 1:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 0));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 1), 2));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, 1), 3));
				break;
			case 2:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, 0), 3));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(-1, -1), 1));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 0));
				break;
			case 3:
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, 0), 2));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(1, -1), 0));
				neighbours.Add(new FloorIntVector2Corner(coord + new FloorIntVector2(0, -1), 1));
				break;
			}
			foreach (FloorIntVector2Corner neighbour in neighbours) {
				FloorTile floorTile = Game.instance.floorData.GetFloorTile(neighbour.coord);
				if (floorTile != null) {
					FloorTileLayer tileLayer = floorTile.GetLandLayer();

					if (excludeNeighbours != null && excludeNeighbours.Contains(tileLayer)) {
						continue; //don't do neighbours that already did a neighbour change
					}
					if (tileLayer.CanAdjustCornerHeight(player, neighbour.cornerIndex, newHeight, null, null, 0, isBypassVerify)) {
						int tempBorderCore = tileLayer.upperHeightData[neighbour.cornerIndex] - newHeight;
						if (tempBorderCore < 0) {
							tempBorderCore = -tempBorderCore;
						}
						if (tempBorderCore < FloorData.maxNeighbourCornerAdjust) {
							tileLayer.SetCornerHeight(player, neighbour.cornerIndex, newHeight, isTemp, isBypassVerify, false);
							resultLayers.Add(tileLayer);
						}
					}
				}
			}
		}

		ReusableData.Release(neighbours);
		OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN, isTemp);
	}

	//used to find where the adjacent corners are, cornerId = [0, 1, 2, 3]
	public static void GetAdjacentInternalCorners(int id, ref int[] resultArr)
	{
		// Corners 0 and 3 share edges with corners 1 and 2; corners 1 and 2 share edges with 0 and
		// 3. resultArr needs at least two slots.
		if (id == 0 || id == 3) {
			resultArr[0] = 1;
			resultArr[1] = 2;
			return;
		}

		resultArr[0] = 0;
		resultArr[1] = 3;
	}

    /// <summary>
    /// Maps a corner to the same point's index in the tile at dir; for WEST (-1,0), corner 0
    /// becomes 1 and corner 2 becomes 3. Corners not on that edge, and non-edge directions, return
    /// 0.
    /// </summary>
    public static int GetNeighbourCorner(FloorIntVector2 dir, int cornerId)
    {
        if (dir.x == -1 && dir.y == 0) {
            if (cornerId == 0) {
                return 1;
            }
            if (cornerId == 2) {
                return 3;
            }
        }
        if (dir.x == 1 && dir.y == 0) {
            if (cornerId == 1) {
                return 0;
            }
            if (cornerId == 3) {
                return 2;
            }
        }
        if (dir.x == 0 && dir.y == -1) {
            if (cornerId == 2) {
                return 0;
            }
            if (cornerId == 3) {
                return 1;
            }
        }
        if (dir.x == 0 && dir.y == 1) {
            if (cornerId == 0) {
                return 2;
            }
            if (cornerId == 1) {
                return 3;
            }
        }
        return 0;
    }

    /// <summary>
    /// Diagonally opposite corner, with 0 and 3 swapping and 1 and 2 swapping; any other id returns
    /// 0.
    /// </summary>
    public static int GetMatchingCorner(int id)
	{
		if (id == 0)
			return 3;
		if (id == 3)
			return 0;
		if (id == 1)
			return 2;
		if (id == 2)
			return 1;
		return 0;
	}

	//stops corner updating and triggering change, special cases only
	public static void LockChange()
	{
		isChangedLocked = true;
	}

	//RE-ENABLES corner updating and triggering change
	public static void UnlockChange()
	{
		isChangedLocked = false;
	}

    /// <summary>
    /// A layer below water loses a tree occupier and any natural resource. Otherwise, if it is not
    /// fully below water, water content on the tile's top water layer is destroyed.
    /// </summary>
    public void VerifyFloraAndFish()
    {
        if (IsBelowWater()) {
            Flora flora;
            if (HasOccupier(out flora)) {
                if (flora is Tree) {
                    Game.instance.DestroyFlora(flora);
                }
            }
            NaturalResource natRes;
            if (HasOccupier(out natRes)) {
                Game.instance.DestroyNaturalResource(natRes);
            }
        } else if (!IsFullyBelowWater()) {
            var topWaterLayer = parentTile.GetTopWaterLayer();
            if (topWaterLayer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT)) {
                for (int i = topWaterLayer.environmentOccupiers.Count; i-- > 0;) {
                    if (topWaterLayer.environmentOccupiers[i] is WaterContent) {
                        Game.instance.DestroyWaterContent((WaterContent)topWaterLayer.environmentOccupiers[i]);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Does nothing while LockChange is active, not even the render notice. A non-temp terrain
	/// change recalculates heights before the water state, which reads lowHeight, and informs the
	/// local player. Any non-temp refresh other than exactly FOG_OF_WAR rebuilds neighbour links,
	/// and the renderer is then told which parts changed.
	/// </summary>
	public void OnChanged(FloorTileLayerRender.RefreshTypes refreshTypes, bool isTemp = false)
	{
		if (isChangedLocked) {
			return;
		}

		if ((refreshTypes & FloorTileLayerRender.RefreshTypes.TERRAIN) == FloorTileLayerRender.RefreshTypes.TERRAIN) {
			if (!isTemp) {
				CalculateSlopeAndHeights();
				UpdateIsBelowWater();

				if (Player.me != null) {
					Player.me.OnFloorTileLayerHeightChanged(this);
				}
			}
		}

		if (refreshTypes != FloorTileLayerRender.RefreshTypes.FOG_OF_WAR) {
			if (!isTemp) {
				CalculateNeighbours();
			}
		}

		GameRender.instance.floorRender.SetFloorTileLayerChanged(this, refreshTypes);
	}

	//a layer is fully above another when all 4 corners are higher
	bool IsFullyAboveOtherLayer(FloorTileLayer otherLayer)
	{
		if (upperHeightData[0] > otherLayer.upperHeightData[0] && upperHeightData[1] > otherLayer.upperHeightData[1] && upperHeightData[2] > otherLayer.upperHeightData[2] && upperHeightData[3] > otherLayer.upperHeightData[3]) {
			return true;
		}
		return false;
	}

    /// <summary>
    /// Registers the road and raises the route type to the road's type when that is higher.
    /// </summary>
    public void AddRoad(LandRoute landRoute)
    {
        roads.Add(landRoute);
        SetLandRoute(landRoute.typeId, LandRouteSetType.ADD_ROAD);
    }

    /// <summary>
    /// Removing the last road runs an unforced ClearAllLandRoutes.
    /// </summary>
    public void RemoveRoad(LandRoute landRoute)
    {
        roads.Remove(landRoute);
        if (roads.Count == 0) {
            ClearAllLandRoutes();
        }
    }

	/// <summary>
	/// Never downgrades within a kind: a road id not above the current road id, or a path id not
	/// above the current path id, is ignored, while switching between road and path always applies.
	/// It then refreshes speed, ensures a land-route component exists and destroys environment
	/// occupiers.
	/// </summary>
	public void SetLandRoute(LandRouteID newLandRouteTypeId, LandRouteSetType setType)
	{
        if (newLandRouteTypeId.IsRoad()) {
            if (landRouteTypeId.IsRoad()) {
                if (newLandRouteTypeId <= landRouteTypeId) {
                    return;
                }
            }
        }
        if (newLandRouteTypeId.IsPath()) {
            if (landRouteTypeId.IsPath()) {
                if (newLandRouteTypeId <= landRouteTypeId) {
                    return;
                }
            }
        }

		landRouteTypeId = newLandRouteTypeId;
		RefreshSpeedMultiplier();
        if (landRouteData == null) {
            CreateDataComponent(new FloorTileLayerLandRouteData());
        }

        ClearEnvironmentOccupiers();
	}

	/// <summary>
	/// The base multiplier is 1; real routes (not _None or _INTERNAL) take the highest current
	/// type's speed plus the owner's route boost.
	/// </summary>
	public void RefreshSpeedMultiplier()
	{
		speedMultiplier = 1f;
		if (landRouteTypeId != LandRouteID._None && landRouteTypeId != LandRouteID._INTERNAL) {
			speedMultiplier = GetHighestLandRouteTypeId().ToInfo().speedMultiplier;
			if (parentTile.owner != null) {
				speedMultiplier += parentTile.owner.GetAllLandRouteBoost();
			}
		}
	}

	/// <summary>
	/// Queues an addition for one command; several can be queued at once and are told apart by
	/// cmdUId.
	/// </summary>
	public void AddAdditionPreparedLandRoute(LandRouteID landRouteTypeId, FloorIntVector2 dir, int cmdUId)
	{
		if (preparedLandRoutes == null) {
			preparedLandRoutes = new List<PreparedLandRoute>();
		}
		preparedLandRoutes.Add(new PreparedLandRoute {
			type = PreparedLandRoute.Type.Add,
			landRouteTypeId = landRouteTypeId,
			dir = dir,
			cmdUId = cmdUId
		});

		UpdatePrepared();
	}

	/// <summary>
	/// Drops every entry of that command, of any kind.
	/// </summary>
	public void RemoveAdditionPreparedLandRoute(int cmdUId)
	{
		preparedLandRoutes.RemoveAll(p => p.cmdUId == cmdUId);
		UpdatePrepared();
	}

	/// <summary>
	/// Queues removal of one direction. With isDoNeighbours, it queues a Clear here and a Remove of
	/// the reverse direction on each same-owner linked neighbour, and those neighbours do not
	/// spread further.
	/// </summary>
	public void AddRemovalPreparedPath(FloorIntVector2 dir, int cmdUId, bool isDoNeighbours)
	{
		if (preparedLandRoutes == null) {
			preparedLandRoutes = new List<PreparedLandRoute>();
		}
		preparedLandRoutes.Add(new PreparedLandRoute {
			type = isDoNeighbours ? PreparedLandRoute.Type.Clear : PreparedLandRoute.Type.Remove,
			dir = dir,
			cmdUId = cmdUId
		});

		if (isDoNeighbours && pathDirectionHash != null) {
			foreach (var neighbourDirection in pathDirectionHash) {
				var neighbourLayer = GetNeighbour(neighbourDirection);
				if (neighbourLayer == null) {
					neighbourLayer = Game.instance.floorData.GetTopLayer(coord + neighbourDirection);
				}
				if (neighbourLayer != null) {
					if (neighbourLayer.parentTile.owner == parentTile.owner) {
						neighbourLayer.AddRemovalPreparedPath(FloorIntVector2.Reverse(neighbourDirection), cmdUId, false);
					}
				}
			}
		}

		UpdatePrepared();
		RefreshLandRoute();
	}

	/// <summary>
	/// Undoes the entries above for one command here and, with isDoNeighbours, on same-owner linked
	/// neighbours.
	/// </summary>
	public void RemoveRemovalPreparedPath(int cmdUId, bool isDoNeighbours)
	{
		preparedLandRoutes.RemoveAll(p => p.cmdUId == cmdUId);

		if (isDoNeighbours && pathDirectionHash != null) {
			foreach (var neighbourDirection in pathDirectionHash) {
				var neighbourLayer = GetNeighbour(neighbourDirection);
				if (neighbourLayer == null) {
					neighbourLayer = Game.instance.floorData.GetTopLayer(coord + neighbourDirection);
				}
				if (neighbourLayer != null) {
					if (neighbourLayer.parentTile.owner == parentTile.owner) {
						neighbourLayer.RemoveRemovalPreparedPath(cmdUId, false);
					}
				}
			}
		}

		UpdatePrepared();
		RefreshLandRoute();
	}

	/// <summary>
	/// Queues clearing the whole route for one command.
	/// </summary>
	public void AddRemovalPreparedLandRoute(int cmdUId)
	{
		if (preparedLandRoutes == null) {
			preparedLandRoutes = new List<PreparedLandRoute>();
		}
		preparedLandRoutes.Add(new PreparedLandRoute {
			type = PreparedLandRoute.Type.Clear,
			cmdUId = cmdUId
		});

		UpdatePrepared();
		RefreshLandRoute();
	}

	public void RemoveRemovalPreparedLandRoute(int cmdUId)
	{
		preparedLandRoutes.RemoveAll(p => p.cmdUId == cmdUId);

		UpdatePrepared();
		RefreshLandRoute();
	}

	/// <summary>
	/// The prepared type is the highest Add type seen, but any Clear sets it to _Removal, which a
	/// later Add replaces only if its id compares higher. Remove entries have no effect, and with
	/// no Add or Clear the type is _None.
	/// </summary>
	void UpdatePrepared()
	{
		int highestValue = -0x01;

		foreach (var route in preparedLandRoutes) {
			if (route.type == PreparedLandRoute.Type.Add) {
				if ((int)route.landRouteTypeId > highestValue) {
					highestValue = (int)route.landRouteTypeId;
				}
			} else if (route.type == PreparedLandRoute.Type.Clear) {
				highestValue = (int)LandRouteID._Removal;
			}
		}
		if (highestValue == -0x01) {
			preparedLandRouteTypeId = LandRouteID._None;
			return;
		}
		preparedLandRouteTypeId = (LandRouteID)highestValue;
	}

	bool HasPreparedLandRoute()
	{
		return preparedLandRouteTypeId != LandRouteID._None;
	}

	/// <summary>
	/// Directions accumulate, while the type is always the one passed most recently.
	/// </summary>
	public void AddDrawingLandRoute(LandRouteID landRouteTypeId, FloorIntVector2 dir)
	{
		drawingLandRouteTypeId = landRouteTypeId;
		if (drawingLandRouteDirections == null) {
			drawingLandRouteDirections = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
		}
		drawingLandRouteDirections.Add(dir);
	}

	/// <summary>
	/// Empties the drawing directions but keeps the set for reuse.
	/// </summary>
	public void RemoveDrawingLandRoute()
	{
		if (drawingLandRouteDirections != null) {
			drawingLandRouteDirections.Clear();
		}
		drawingLandRouteTypeId = LandRouteID._None;
	}

	public bool isDrawHighlight;
	/// <summary>
	/// Redraws as temp, so neighbour links are not recalculated.
	/// </summary>
	public void SetDrawHighlight(bool isDrawHighlight, LandRouteID pathTypeId = LandRouteID._None)
	{
		this.isDrawHighlight = isDrawHighlight;
		this.drawingLandRouteTypeId = isDrawHighlight ? pathTypeId : LandRouteID._None;
		
		RefreshLandRoute(null, true);
	}

	public void SetIsDrawingLandRoute(bool isDrawing, LandRouteID pathTypeId = LandRouteID._None)
	{
		drawingLandRouteTypeId = isDrawing ? pathTypeId : LandRouteID._None;
		
		RefreshLandRoute(null, true);
	}

	public bool IsDrawingLandRoute()
	{
		return drawingLandRouteTypeId != LandRouteID._None;
	}

	/// <summary>
	/// Counts committed routes other than _INTERNAL, routes being drawn and pending additions, but
	/// reports none while a pending removal is in force.
	/// </summary>
	public bool HasAnyLandRoutes()
	{
		return (((landRouteTypeId != LandRouteID._None && landRouteTypeId != LandRouteID._INTERNAL) || (IsDrawingLandRoute() || HasPreparedLandRoute())) && preparedLandRouteTypeId != LandRouteID._Removal);
	}

	public bool IsRoadOrPath()
	{
		return landRouteTypeId.IsRoad() || landRouteTypeId.IsPath();
	}

	/// <summary>
	/// A route being drawn overrides the committed type, even if it is lower.
	/// </summary>
	public LandRouteID GetHighestLandRouteTypeId()
	{
		int highestTypeId = (int)LandRouteID._None;
		if (landRouteTypeId != LandRouteID._None) {
			highestTypeId = (int)landRouteTypeId;
		}
		if (IsDrawingLandRoute()) {
			highestTypeId = (int)drawingLandRouteTypeId;
		}
		return (LandRouteID)highestTypeId;
	}

	/// <summary>
	/// When nothing is being drawn, the last queued entry decides: its type for Add, or _Removal
	/// for Remove and Clear.
	/// </summary>
	public LandRouteID GetPreparedHighestLandRouteTypeId()
	{
		int highestTypeId = (int)LandRouteID._None;
		if (landRouteTypeId != LandRouteID._None) {
			highestTypeId = (int)landRouteTypeId;
		}
		if (IsDrawingLandRoute()) {
			highestTypeId = (int)drawingLandRouteTypeId;
		} else if (HasPreparedLandRoute() && preparedLandRoutes.Count > 0) {
			PreparedLandRoute preparedPath = preparedLandRoutes[preparedLandRoutes.Count - 1];
			if (preparedPath.type == PreparedLandRoute.Type.Add) {
				highestTypeId = (int)preparedPath.landRouteTypeId;
			} else {
				highestTypeId = (int)LandRouteID._Removal;
			}
		}
		if (coord.Is(101, 77)) {
			Debug.LogFormat("[{0}] (LandRouteID)curHighest: {1}", coord, (LandRouteID)highestTypeId);
		}
		return (LandRouteID)highestTypeId;
	}

    public int GetRoadCount()
    {
        return roads.Count;
    }

	/// <summary>
	/// Recomputes the tile shape and rotation. Directions are gathered from committed links, then
	/// drawing directions, then prepared entries in order. When any road type is present,
	/// directions whose walkable neighbour carries the same road move into a road list. The road
	/// branch picks ROAD_* from the road count and leftover path directions, and the path branch
	/// picks PATH_* from the direction count. A pending removal leaves status and rotation as they
	/// were.
	/// </summary>
	public void RefreshLandRoute(FloorTileLayer tempOwnerBuildingEntranceLayer = null, bool isTemp = false)
	{
		bool isLogging = false;

		if (pathNeighbourDirections == null) {
			pathNeighbourDirections = new List<FloorIntVector2>();
		}
		pathNeighbourDirections.Clear();
		List<FloorIntVector2> roadNeighbourDirections = ReusableData.tempDirList1;
		roadNeighbourDirections.Clear();

		if (pathDirectionHash != null) {
			foreach (var neighbourDirection in pathDirectionHash) {
				pathNeighbourDirections.Add(neighbourDirection);
			}
		}
		if (drawingLandRouteDirections != null) {
			foreach (var neighbourDirection in drawingLandRouteDirections) {
				if (!pathNeighbourDirections.Contains(neighbourDirection)) {
					pathNeighbourDirections.Add(neighbourDirection);
				}
			}
		}
		// Applied in queue order: Add appends a direction once, Remove drops it, and Clear empties
		// everything gathered so far.
		if (preparedLandRoutes != null) {
			foreach (var prePath in preparedLandRoutes) {
				if (prePath.type == FloorTileLayer.PreparedLandRoute.Type.Add) {
					if (!pathNeighbourDirections.Contains(prePath.dir)) {
						pathNeighbourDirections.Add(prePath.dir);
					}
				} else if (prePath.type == FloorTileLayer.PreparedLandRoute.Type.Remove) {
					if (pathNeighbourDirections.Contains(prePath.dir)) {
						pathNeighbourDirections.Remove(prePath.dir);
					}
				} else if (prePath.type == FloorTileLayer.PreparedLandRoute.Type.Clear) {
					pathNeighbourDirections.Clear();
				}
			}
		}
        if (coord.Is(101, 77)) {
            Debug.LogFormat("[{2}] preparedLandRouteTypeId: {0}, pathNeighbourDirections: {1}", preparedLandRouteTypeId, pathNeighbourDirections.PrintInlineList(), coord);
        }


		if (isLogging && drawingLandRouteDirections != null) {
			Debug.Log(("[-4]--drawingLandRouteDirections:" + drawingLandRouteDirections.PrintInlineList()));
		}
		if (isLogging && pathDirectionHash != null) {
			Debug.Log(("[-3]--pathDirections:" + pathDirectionHash.PrintInlineList()));
		}
		if (isLogging) {
			Debug.Log(("[-2]--landRouteTypeId:" + landRouteTypeId));
		}
		if (isLogging && pathNeighbourDirections != null) {
			Debug.Log(("[-1]--pathNeighbours:" + pathNeighbourDirections.PrintInlineList()));
		}
		if (landRouteTypeId.IsRoad() || drawingLandRouteTypeId.IsRoad() || preparedLandRouteTypeId.IsRoad()) {
			if (preparedLandRouteTypeId != LandRouteID._Removal) {
				var removeList = ReusableData.tempDirList2;
				removeList.Clear();
				foreach (var neighbourDirection in pathNeighbourDirections) {
					// The neighbour is the top walkable layer at that tile for this height, not
					// the linked neighbour.
					FloorTileLayer neighbourLayer = Game.instance.floorData.GetTopWalkableLayer(coord + neighbourDirection, avgUpperHeight, FloorData.unitHeightLeewayNeeded);
					if (isLogging) {
						Debug.Log("[-1e]-----neighbourDir:" + neighbourDirection + ", neighbour:" + neighbourLayer);
					}
					if (neighbourLayer != null) {
						if (neighbourLayer.landRouteTypeId.IsRoad() || neighbourLayer.drawingLandRouteTypeId.IsRoad() || neighbourLayer.preparedLandRouteTypeId.IsRoad()) {
							if (preparedLandRouteTypeId != LandRouteID._Removal) {
								// Same road means the same drawing road type, the same pending
								// road type, or a shared LandRoute entity.
								bool hasSameRoadNeighbour = (drawingLandRouteTypeId.IsRoad() && drawingLandRouteTypeId == neighbourLayer.drawingLandRouteTypeId || neighbourLayer.preparedLandRouteTypeId.IsRoad() && preparedLandRouteTypeId == neighbourLayer.preparedLandRouteTypeId);
								for (int neighbourRoadIndex = 0; neighbourRoadIndex < neighbourLayer.roads.Count; neighbourRoadIndex++) {
									for (int roadIndex = 0; roadIndex < roads.Count; roadIndex++) {
										if (roads[roadIndex] == neighbourLayer.roads[neighbourRoadIndex]) {
											hasSameRoadNeighbour = true;
											break;
										}
									}
								}
								if (isLogging) {
									Debug.Log(("[-1c]--neighbourDir:" + neighbourDirection));
									Debug.Log(("[-1b]--hasSameRoadNeighbour:" + hasSameRoadNeighbour));
								}
								if (hasSameRoadNeighbour) {
									removeList.Add(neighbourDirection);
									// Stored as the offset to the found layer's coord.
									roadNeighbourDirections.Add(neighbourLayer.coord - coord);
								}
							}
						}
					}
				}
				if (isLogging) {
					Debug.Log(("[-1a]--removeList:" + removeList.PrintInlineList()));
				}
				for (int i = removeList.Count; i-- > 0;) {
					pathNeighbourDirections.Remove(removeList[i]);
				}
			}
		}
		if (isLogging) {
			Debug.Log(("[0]--pathNeighbours:" + (pathNeighbourDirections.PrintInlineList())));
		}
		if (isLogging) {
			Debug.Log(("[1]--pathNeighbours:" + (pathNeighbourDirections.PrintInlineList())));
		}
		if (isLogging) {
			Debug.Log(("[2]--pathNeighbours:" + (pathNeighbourDirections.PrintInlineList()) + ", tempOwnerBuildingLayer:" + tempOwnerBuildingEntranceLayer));
		}
		// An adjacent building entrance given by the caller counts as one more path direction.
		if (tempOwnerBuildingEntranceLayer != null) {
			if (FloorIntVector2.IsAdjacent(tempOwnerBuildingEntranceLayer.coord, coord)) {
				pathNeighbourDirections.Add(tempOwnerBuildingEntranceLayer.coord - coord);
			}
		}
		if (isLogging) {
			Debug.Log(("[3]- FIN -pathNeighbourDirections:" + pathNeighbourDirections.PrintInlineList()));
		}
		if (isLogging) {
			Debug.Log(("[3]-FIN -roadNeighbourDirections:" + roadNeighbourDirections.PrintInlineList()));
		}

		{
			if (landRouteTypeId.IsRoad() || drawingLandRouteTypeId.IsRoad() || preparedLandRouteTypeId.IsRoad()) {
				if (preparedLandRouteTypeId != LandRouteID._Removal) {
					var tempDir = FloorIntVector2.ZERO;
					landRouteNeighbourRotation = FloorDirection.NORTH;
					// Rotation comes from the first road neighbour: a road east (1,0) gives WEST,
					// west gives EAST, (0,-1) gives NORTH and (0,1) gives SOUTH.
					if (roadNeighbourDirections.Count > 0) {
						tempDir = roadNeighbourDirections[0];
						if (tempDir.x == 1 && tempDir.y == 0) {
							landRouteNeighbourRotation = FloorDirection.WEST;
						} else if (tempDir.x == -1 && tempDir.y == 0) {
							landRouteNeighbourRotation = FloorDirection.EAST;
						} else if (tempDir.x == 0 && tempDir.y == -1) {
							landRouteNeighbourRotation = FloorDirection.NORTH;
						} else if (tempDir.x == 0 && tempDir.y == 1) {
							landRouteNeighbourRotation = FloorDirection.SOUTH;
						}
					}
					if (roadNeighbourDirections.Count == 0) {
						landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_STANDALONE;
					} else if (roadNeighbourDirections.Count == 1) {
						if (pathNeighbourDirections.Count == 0) {
							landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START;
						} else if (pathNeighbourDirections.Count == 1) {
							int rotationDiff = FloorIntVector2.GetRotationDifference(tempDir, pathNeighbourDirections[0]);

							if (rotationDiff == 1) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_W;
							} else if (rotationDiff == 2) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_N;
							} else if (rotationDiff == 3) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_E;
							}
						} else if (pathNeighbourDirections.Count == 2) {
							int rotationDiff = FloorIntVector2.GetRotationDifference(tempDir, pathNeighbourDirections[0]);
							int rotationDiff2 = FloorIntVector2.GetRotationDifference(tempDir, pathNeighbourDirections[1]);

							if ((rotationDiff == 1 && rotationDiff2 == 2) || (rotationDiff == 2 && rotationDiff2 == 1)) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_NW;
							} else if ((rotationDiff == 3 && rotationDiff2 == 2) || (rotationDiff == 2 && rotationDiff2 == 3)) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_NE;
							} else if ((rotationDiff == 1 && rotationDiff2 == 3) || (rotationDiff == 3 && rotationDiff2 == 1)) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_WE;
							}
						} else if (pathNeighbourDirections.Count == 3) {
							landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_START_NWE;
						}
					} else if (roadNeighbourDirections.Count == 2) {
						// Opposite road neighbours sum to (0,0), for example (1,0) + (-1,0), and
						// give a straight; others give a turn, for example (1,0) + (0,1) = (1,1),
						// rotated WEST.
						FloorIntVector2 diff = roadNeighbourDirections[1].Add(roadNeighbourDirections[0]);
						if (diff.y == 0 || diff.x == 0) {
							landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_STRAIGHT;
							if (roadNeighbourDirections[0].y != 0) {
								landRouteNeighbourRotation = FloorDirection.NORTH;
							} else {
								landRouteNeighbourRotation = FloorDirection.EAST;
							}
							// One side path on a straight gives ROAD_STRAIGHT_W; the final
							// if-chain fixes rotation from the road axis and whether the path sits
							// at rotation difference 1.
							if (pathNeighbourDirections.Count == 1) {
								int rotationDiff = FloorIntVector2.GetRotationDifference(roadNeighbourDirections[0], pathNeighbourDirections[0]);

								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_STRAIGHT_W;

								//TWO-WAY ROAD
								if (rotationDiff == 1) {
									if (diff.y == 0 && diff.x > 0) {
										landRouteNeighbourRotation = FloorDirection.WEST;
									}
								} else if (rotationDiff == 3) {
									if (landRouteNeighbourRotation == FloorDirection.WEST) {
										landRouteNeighbourRotation = FloorDirection.EAST;
									} else if (landRouteNeighbourRotation == FloorDirection.SOUTH) {
										landRouteNeighbourRotation = FloorDirection.NORTH;
									}
								}
								if (roadNeighbourDirections[0].y == 0) {
									if (roadNeighbourDirections[0].x > 0) {
										landRouteNeighbourRotation = (rotationDiff == 1 ? FloorDirection.WEST : FloorDirection.EAST);
									} else {
										landRouteNeighbourRotation = (rotationDiff == 1 ? FloorDirection.EAST : FloorDirection.WEST);
									}
								} else if (roadNeighbourDirections[0].x == 0) {
									if (roadNeighbourDirections[0].y > 0) {
										landRouteNeighbourRotation = (rotationDiff == 1 ? FloorDirection.SOUTH : FloorDirection.NORTH);
									} else {
										landRouteNeighbourRotation = (rotationDiff == 1 ? FloorDirection.NORTH : FloorDirection.SOUTH);
									}
								}
							} else if (pathNeighbourDirections.Count == 2) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_STRAIGHT_WE;
							}
						} else {
							landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_TURN;
							if (diff.x == 1 && diff.y == 1) {
								landRouteNeighbourRotation = FloorDirection.WEST;
							} else if (diff.x == 1 && diff.y == -1) {
								landRouteNeighbourRotation = FloorDirection.NORTH;
							} else if (diff.x == -1 && diff.y == -1) {
								landRouteNeighbourRotation = FloorDirection.EAST;
							} else if (diff.x == -1 && diff.y == 1) {
								landRouteNeighbourRotation = FloorDirection.SOUTH;
							}

							if (pathNeighbourDirections.Count == 1) {
								int rotationDiff = FloorIntVector2.GetRotationDifference(roadNeighbourDirections[0], pathNeighbourDirections[0]);
								int rotationDiff2 = FloorIntVector2.GetRotationDifference(roadNeighbourDirections[1], pathNeighbourDirections[0]);
								if ((rotationDiff == 2 && rotationDiff2 == 1) || (rotationDiff == 1 && rotationDiff2 == 2)) {
									landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_TURN_W;
								} else if ((rotationDiff == 2 && rotationDiff2 == 3) || (rotationDiff == 3 && rotationDiff2 == 2)) {
									landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_TURN_N;
								}
							} else if (pathNeighbourDirections.Count == 2) {
								landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_TURN_NW;
							}
						}
					} else if (roadNeighbourDirections.Count == 3) {
						// For a T, the single missing direction sets rotation, so missing (-1,0)
						// gives WEST and missing (0,1) gives NORTH.
						List<FloorIntVector2> removeNeighbourDir = ReusableData.tempDirList2;
						removeNeighbourDir.Clear();
						removeNeighbourDir.Add(new FloorIntVector2(0, 1));
						removeNeighbourDir.Add(new FloorIntVector2(0, -1));
						removeNeighbourDir.Add(new FloorIntVector2(1, 0));
						removeNeighbourDir.Add(new FloorIntVector2(-1, 0));

						foreach (var neighbour in roadNeighbourDirections) {
							removeNeighbourDir.RemoveAll(delegate (FloorIntVector2 direction) {
								return direction == neighbour;
							});
						}
						landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_T;
						var tempRot = removeNeighbourDir[0];
						if (tempRot.x == 1 && tempRot.y == 0) {
							landRouteNeighbourRotation = FloorDirection.EAST;
						} else if (tempRot.x == -1 && tempRot.y == 0) {
							landRouteNeighbourRotation = FloorDirection.WEST;
						} else if (tempRot.x == 0 && tempRot.y == -1) {
							landRouteNeighbourRotation = FloorDirection.SOUTH;
						} else if (tempRot.x == 0 && tempRot.y == 1) {
							landRouteNeighbourRotation = FloorDirection.NORTH;
						}

						if (pathNeighbourDirections.Count == 1) {
							landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_T_N;
						}
					} else if (roadNeighbourDirections.Count == 4) {
						landRouteNeighbourStatus = RoadPathNeighbourStatus.ROAD_CROSS;
					}
				}
			} else if (preparedLandRouteTypeId != LandRouteID._Removal) {
				// Path shapes are 0 standalone, 1 start, 2 straight or turn by the same sum test
				// as roads, 3 T by the missing direction, 4 cross, and any larger count BLANK.
				if (pathNeighbourDirections.Count == 0) {
					landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_STANDALONE;
				} else if (pathNeighbourDirections.Count == 1) {
					var tempDir = pathNeighbourDirections[0];
					landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_START;
					if (tempDir.x == 1 && tempDir.y == 0) {
						landRouteNeighbourRotation = FloorDirection.WEST;
					} else if (tempDir.x == -1 && tempDir.y == 0) {
						landRouteNeighbourRotation = FloorDirection.EAST;
					} else if (tempDir.x == 0 && tempDir.y == -1) {
						landRouteNeighbourRotation = FloorDirection.NORTH;
					} else if (tempDir.x == 0 && tempDir.y == 1) {
						landRouteNeighbourRotation = FloorDirection.SOUTH;
					}
				} else if (pathNeighbourDirections.Count == 2) {
					FloorIntVector2 diff = pathNeighbourDirections[1].Add(pathNeighbourDirections[0]);
					if (diff.y == 0 || diff.x == 0) {
						landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_STRAIGHT;
						if (pathNeighbourDirections[0].y != 0) {
							landRouteNeighbourRotation = FloorDirection.NORTH;
						} else {
							landRouteNeighbourRotation = FloorDirection.EAST;
						}
					} else {
						landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_TURN;
						if (diff.x == 1 && diff.y == 1) {
							landRouteNeighbourRotation = FloorDirection.WEST;
						} else if (diff.x == 1 && diff.y == -1) {
							landRouteNeighbourRotation = FloorDirection.NORTH;
						} else if (diff.x == -1 && diff.y == -1) {
							landRouteNeighbourRotation = FloorDirection.EAST;
						} else if (diff.x == -1 && diff.y == 1) {
							landRouteNeighbourRotation = FloorDirection.SOUTH;
						}
					}
				} else if (pathNeighbourDirections.Count == 3) {
					var removeNeighbourDir = ReusableData.tempDirList2;
					removeNeighbourDir.Clear();
					removeNeighbourDir.Add(new FloorIntVector2(0, 1));
					removeNeighbourDir.Add(new FloorIntVector2(0, -1));
					removeNeighbourDir.Add(new FloorIntVector2(1, 0));
					removeNeighbourDir.Add(new FloorIntVector2(-1, 0));
					foreach (var neighbour in pathNeighbourDirections) {
						removeNeighbourDir.RemoveAll(delegate (FloorIntVector2 direction) {
							return direction == neighbour;
						});
					}
					landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_T;
					var tempRot = removeNeighbourDir[0];
					if (tempRot.x == 1 && tempRot.y == 0) {
						landRouteNeighbourRotation = FloorDirection.EAST;
					} else if (tempRot.x == -1 && tempRot.y == 0) {
						landRouteNeighbourRotation = FloorDirection.WEST;
					} else if (tempRot.x == 0 && tempRot.y == -1) {
						landRouteNeighbourRotation = FloorDirection.SOUTH;
					} else if (tempRot.x == 0 && tempRot.y == 1) {
						landRouteNeighbourRotation = FloorDirection.NORTH;
					}
				} else if (pathNeighbourDirections.Count == 4) {
					landRouteNeighbourStatus = RoadPathNeighbourStatus.PATH_CROSS;
				} else {
					landRouteNeighbourStatus = RoadPathNeighbourStatus.BLANK;
				}
			}

			if (isLogging) {
				Debug.Log(("[END]--pathStatus:" + landRouteNeighbourStatus + ", landRouteTypeId:" + landRouteTypeId));
			}

			// A layer without a committed route keeps no height occupation.
			if (landRouteTypeId == LandRouteID._None) {
				ClearHeightOccupation();
			}

			// Road bridge segments standing here are told the route changed.
			if (type == FloorTileLayer.Type.ROAD_BRIDGE) {
				foreach (var occupier in softOccupiers) {
					if (occupier.type == EntityInfo.Type.ROAD_BRIDGE_SEGMENT) {
						occupier.AddEvent(EntityEvent.Type.RoadBridgeLandRouteChange, 0);
					}
				}
			}

			OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR, isTemp);
		}
	}

    /// <summary>
    /// Refused below water, or when the slot holds anything other than this resource type.
    /// </summary>
    public bool CanAddNaturalResource(NaturalResourceID naturalResourceId)
    {
        if (IsBelowWater())
            return false;

        if (occupier != null && !occupier.Is(naturalResourceId))
            return false;
        return true;
    }

    public bool TryAddNaturalResource(NaturalResourceID naturalResourceId)
    {
        if (CanAddNaturalResource(naturalResourceId)) {
            AddNaturalResource(naturalResourceId);
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty slot creates a resource entity, and a matching one grows by one unit; other
    /// occupiers are left untouched.
    /// </summary>
    public void AddNaturalResource(NaturalResourceID naturalResourceId)
    {
        if (occupier == null) {
            Game.instance.CreateNaturalResource(naturalResourceId, this);
        } else if (occupier.Is(naturalResourceId)) {
            ((NaturalResource)occupier).AdjustAmount(1);
        }
    }
    
    /// <summary>
    /// Bridge data has no typed field and is found through GetDataComponent.
    /// </summary>
    public void AddBridge(Bridge bridge)
    {
        FloorTileLayerBridgeData bridgeData = new FloorTileLayerBridgeData();
        CreateDataComponent(bridgeData);
        bridgeData.bridge = bridge;
    }

    public void RemoveBridge()
    {
        RemoveDataComponent(GetDataComponent<FloorTileLayerBridgeData>(FloorTileLayerDataComponent.TypeID.BRIDGE));
    }

    public bool HasBridge(out Bridge bridge)
    {
        bridge = null;
        FloorTileLayerBridgeData data = GetDataComponent<FloorTileLayerBridgeData>(FloorTileLayerDataComponent.TypeID.BRIDGE);
        if (data != null) {
            bridge = data.bridge;
        }
        return (bridge != null);
    }

    /// <summary>
    /// Also listed as a soft occupier; RemoveRoadBridge undoes both.
    /// </summary>
    public void AddRoadBridge(RoadBridge roadBridge)
    {
        FloorTileLayerRoadBridgeData bridgeData = new FloorTileLayerRoadBridgeData();
        CreateDataComponent(bridgeData);
        bridgeData.roadBridge = roadBridge;
        AddOccupier(roadBridge, OccupierType.SOFT);
    }

    /// <summary>
    /// Expects a road-bridge component to be present.
    /// </summary>
    public void RemoveRoadBridge()
    {
        FloorTileLayerRoadBridgeData data = GetDataComponent<FloorTileLayerRoadBridgeData>(FloorTileLayerDataComponent.TypeID.ROAD_BRIDGE);
        RemoveOccupier(data.roadBridge);
        RemoveDataComponent(data);
    }

    public bool HasRoadBridge(out RoadBridge roadBridge)
    {
        roadBridge = null;
        FloorTileLayerRoadBridgeData data = GetDataComponent<FloorTileLayerRoadBridgeData>(FloorTileLayerDataComponent.TypeID.ROAD_BRIDGE);
        if (data != null) {
            roadBridge = data.roadBridge;
        }
        return (roadBridge != null);
    }

	/// <summary>
	/// True when a linked building neighbour that is a harbour or train station uses this layer as
	/// an entrance.
	/// </summary>
	public bool IsEntranceToHarbourOrTrainStation()
	{
		foreach (var neighbourLayer in neighbourTileLayers) {
			Building building;
			if (neighbourLayer.HasOccupier(out building)) {
				if (building.IsHarbour() || building.IsTrainStation()) {
					if (building.occupierData.IsEntranceLayer(this)) {
						return true;
					}
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Takes each edge-adjacent tile's top non-sea layer of the given type, whether linked or not.
    /// </summary>
    public List<FloorTileLayer> GetNonConnectedFreshWaterNeighbours(FloorTileLayer.Type type)
    {
        var layers = new List<FloorTileLayer>();
        foreach (var dir in FloorIntVector2.GetDirections()) {
            FloorTile newTile = Game.instance.floorData.GetFloorTile(coord + dir);
            if (newTile != null) {
                FloorTileLayer foundLayer = newTile.GetTopNonSeaLayer(type);
                if (foundLayer != null) {
                    layers.Add(foundLayer);
                }
            }
        }
        return layers;
    }

	/// <summary>
	/// Appends each edge-adjacent tile's land layer, linked or not, without clearing the caller's
	/// list.
	/// </summary>
	public void GetNonConnectedTopLandNeighbours(List<FloorTileLayer> layers)
	{
        foreach (var dir in FloorIntVector2.GetDirections()) {
            FloorTile newTile = Game.instance.floorData.GetFloorTile(coord + dir);
            if (newTile != null) {
                layers.Add(newTile.GetLandLayer());
            }
        }
	}

	public void GetNonConnectedLandCornerNeighbours(List<FloorTileLayer> layers)
	{
		foreach (var dir in FloorIntVector2.GetCornerDirections()) {
			FloorTile newTile = Game.instance.floorData.GetFloorTile(coord + dir);
			if (newTile != null) {
				layers.Add(newTile.GetLandLayer());
			}
		}
	}

	public List<FloorTileLayer> GetNeighbours()
	{
		return neighbourTileLayers;
	}

	public void GetNeighboursByType(FloorTileLayer.Type type, List<FloorTileLayer> layers)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			FloorTileLayer layer = neighbourTileLayers[i];
			if (layer.type == type) {
				layers.Add(layer);
			}
		}
	}

	public FloorTileLayer GetNeighbourByType(FloorTileLayer.Type type)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			FloorTileLayer layer = neighbourTileLayers[i];
			if (layer.type == type) {
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by offset from this coord among linked neighbours and returns the first in sort
	/// order; returns null when that side has no link.
	/// </summary>
	public FloorTileLayer GetNeighbour(FloorIntVector2 offset)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			FloorTileLayer layer = neighbourTileLayers[i];
			if ((layer.coord - coord).Equals(offset)) {
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// Counts linked neighbours with no occupier and no route of any kind.
	/// </summary>
	public int GetOpenNeighbourCount()
	{
		int openCount = 0;
		foreach (var neighbourLayer in neighbourTileLayers) {
			if (neighbourLayer.IsUnoccupied() && !neighbourLayer.HasAnyLandRoutes()) {
				openCount++;
			}
		}
		return openCount;
	}

	/// <summary>
	/// Writes 1 for each edge direction whose neighbouring coord is in the set and 0 otherwise, in
	/// GetDirections order; ids needs four slots.
	/// </summary>
	public void GetNeighbours(HashSet<FloorIntVector2> coordHash, ref int[] ids)
	{
		List<FloorIntVector2> dirs = FloorIntVector2.GetDirections();
		for (int i = 0; i < 4; i++) {
			if (coordHash.Contains(coord + dirs[i])) {
				ids[i] = 1;
			} else {
				ids[i] = 0;
			}
		}
	}

	/// <summary>
	/// Same as the edge version, using the diagonal corner directions.
	/// </summary>
	public void GetCorners(HashSet<FloorIntVector2> coordHash, ref int[] ids)
	{
		List<FloorIntVector2> dirs = FloorIntVector2.GetCornerDirections();
		for (int i = 0; i < 4; i++) {
			if (coordHash.Contains(coord + dirs[i])) {
				ids[i] = 1;
			} else {
				ids[i] = 0;
			}
		}
	}

	/// <summary>
	/// Writes 1 where the edge-adjacent tile exists and has the same owner (two null owners match)
	/// and 0 elsewhere.
	/// </summary>
	public void GetNeighbourOwners(ref int[] ids)
	{
		List<FloorIntVector2> dirs = FloorIntVector2.GetDirections();
		for (int i = 0; i < 4; i++) {
			FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(coord.x + dirs[i].x, coord.y + dirs[i].y);
			if (neighbourTile == null || neighbourTile.owner != parentTile.owner) {
				ids[i] = 0;
				continue;
			}

			ids[i] = 1;
		}
	}

	public void GetCornerOwners(ref int[] ids)
	{
        List<FloorIntVector2> dirs = FloorIntVector2.GetCornerDirections();
        for (int i = 0; i < 4; i++) {
            FloorTile neighbourTile = Game.instance.floorData.GetFloorTile(coord.x + dirs[i].x, coord.y + dirs[i].y);
            if (neighbourTile == null || neighbourTile.owner != parentTile.owner) {
                ids[i] = 0;
                continue;
            }

            ids[i] = 1;
        }
	}

	/// <summary>
	/// Builds one layer list along a chain of transport connections, appending to resultLayers.
	/// Roads add their layers from the start flag, and sea legs add a harbour route between docking
	/// layers. Tracks add each track's end layer starting from the start station's third track.
	/// Building and building-flag links add a pathfinder route between loading or base layers.
	/// Connections with missing ends are skipped; a final leg runs from the last road's end flag,
	/// or from currentFlag when there are no connections, to destinationBuilding, and adjacent
	/// duplicates are removed.
	/// </summary>
	public static void ConvertTransportConnectionsToLayers(List<TransportConnection> transportConnections, Building destinationBuilding, Flag currentFlag, List<FloorTileLayer> resultLayers)
	{
		int n = transportConnections.Count;

		Flag lastDestinationStartFlag = null;
		FloorTileLayer lastDestinationStartLayer = null;
		FloorTileLayer lastDestinationEndLayer = null;

		int lastWasFlagOrRoadCount = 0;

		List<FloorTileLayer> tempLayers = ReusableData.GetLayerList();
		for (int i = 0; i < n; i++) {
			TransportConnection cur = transportConnections[i];
			if (cur == null)
				continue;
			
			switch (cur.type) {
				case TransportConnection.Type.ROAD:
					var roadConn = cur as RoadConnection;
					Flag startFlag = roadConn.startFlag;
					Flag endFlag = roadConn.endFlag;
					if (startFlag == null || endFlag == null) {
						continue;
					}
					LandRoute shortestPath = startFlag.GetShortestRoadToOtherFlag(endFlag);
					if (startFlag == endFlag || shortestPath == null) {
						continue;
					}
					tempLayers.Clear();
					shortestPath.GetLayers(tempLayers, startFlag);
					// A road following another road skips its first layer, and the last connection
					// drops its final layer; two 4-layer roads therefore give 4 layers, then 2.
					int count = tempLayers.Count;
					int j = 1;
					int j2 = count;
					if (lastWasFlagOrRoadCount == 0) {
						j = 0;
					}
					if (i == n - 1) {
						j2--;
					}
					for (; j < j2; j++) {
						resultLayers.Add(tempLayers[j]);
					}
					lastDestinationStartFlag = endFlag;
					lastWasFlagOrRoadCount++;
					break;
				case TransportConnection.Type.SEA:
                    tempLayers.Clear();
					lastDestinationStartLayer = (cur as SeaConnection).startPort?.pierData?.GetVisualDockingLayer();
                    lastDestinationEndLayer = (cur as SeaConnection).endPort?.pierData?.GetVisualDockingLayer();
                    if (lastDestinationStartLayer == null || lastDestinationEndLayer == null) {
                        continue;
                    }
                    FloorTileLayerPathfinder.CalculateFloorTileLayerHarbourSeaRoute(lastDestinationStartLayer, lastDestinationEndLayer, FloorData.defaultBoatHeight, tempLayers);
					foreach (var layer in tempLayers) {
						resultLayers.Add(layer);
					}
					lastWasFlagOrRoadCount = 0;
					break;
				case TransportConnection.Type.TRACK:
		            tempLayers.Clear();
		            Track startTrack = null;
		            Building endStation = null;
		            TrackConnection trackConn = cur as TrackConnection;
        			ReusableData.tempTracks.Clear();
                    if (trackConn.startStation != null) {
                        trackConn.startStation.trainStationData.GetTracks(ReusableData.tempTracks);
                    }
                    // The start track is index 2 of the station's track list; with fewer than
                    // three tracks the connection is skipped.
                    if (ReusableData.tempTracks != null && ReusableData.tempTracks.Count > 2) {
                        startTrack = ReusableData.tempTracks[2];
                    }
                    endStation = trackConn.endStation;
		            if (startTrack == null || endStation == null) {
		                continue;
		            }
        			ReusableData.tempTracks.Clear();
                    TrackPathfinder.CalculateFloorTileLayerTrackRoute(ReusableData.tempTracks, startTrack, endStation.trainStationData, 2);
        			foreach (var track in ReusableData.tempTracks) {
        			    resultLayers.Add(track.GetEndLayer());
        			}
					lastWasFlagOrRoadCount = 0;
		            break;
				case TransportConnection.Type.BUILDING:
					tempLayers.Clear();
					var buildingConn = cur as BuildingConnection;

					if (CustomEnumExt.IsHarbour(buildingConn.startBuilding.typeId)) {
						lastDestinationStartLayer = buildingConn.startBuilding.pierData.GetVisualPierLoadingLayer();
					} else if (CustomEnumExt.IsTrainStation(buildingConn.startBuilding.typeId)) {
						lastDestinationStartLayer = buildingConn.startBuilding.trainStationData.GetVisualPlatformLoadingLayer(0);
					} else {
						lastDestinationStartLayer = buildingConn.startBuilding.occupierData.mainBaseLayer;
					}
					if (CustomEnumExt.IsHarbour(buildingConn.endBuilding.typeId)) {
						lastDestinationEndLayer = buildingConn.endBuilding.pierData.GetVisualPierLoadingLayer();
					} else if (CustomEnumExt.IsTrainStation(buildingConn.endBuilding.typeId)) {
						lastDestinationEndLayer = buildingConn.endBuilding.trainStationData.GetVisualPlatformLoadingLayer(0);
					} else {
						lastDestinationEndLayer = buildingConn.endBuilding.occupierData.mainBaseLayer;
					}
					if (lastDestinationStartLayer == null || lastDestinationEndLayer == null) {
						continue;
					}
					tempLayers.Clear();
					FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutesNoFlags(tempLayers, lastDestinationStartLayer, lastDestinationEndLayer);
					foreach (var layer in tempLayers) {
						resultLayers.Add(layer);
					}
					lastWasFlagOrRoadCount = 0;
					break;

				case TransportConnection.Type.BUILDING_FLAG:
            		tempLayers.Clear();

            		var tConnBuildingFlag = cur as BuildingFlagConnection;
        			bool hasHarbourOrTrainStation = false;
        			if (tConnBuildingFlag.startFlag != null) {
        				lastDestinationStartLayer = tConnBuildingFlag.startFlag?.occupierData.mainBaseLayer;
        				Building endBuilding = tConnBuildingFlag.GetEndBuilding();
        				lastDestinationEndLayer = null;
        				if (endBuilding != null) {
	        				if (CustomEnumExt.IsHarbour(endBuilding.typeId)) {
	        					lastDestinationEndLayer = endBuilding.pierData.GetVisualPierLoadingLayer();
	        					hasHarbourOrTrainStation = true;
	        				} else if (CustomEnumExt.IsTrainStation(endBuilding.typeId)) {
	        					lastDestinationEndLayer = endBuilding.trainStationData.GetVisualPlatformLoadingLayer(0);
	        					hasHarbourOrTrainStation = true;
	        				} else {
	        					lastDestinationEndLayer = endBuilding.occupierData.mainBaseLayer;
	        				}
	        			}
        			} else if (tConnBuildingFlag.startBuilding != null) {
        				Building startBuilding = tConnBuildingFlag.GetStartBuilding();
        				lastDestinationStartLayer = null;
        				if (startBuilding != null) {
	        				if (CustomEnumExt.IsHarbour(startBuilding.typeId)) {
	        					lastDestinationStartLayer = startBuilding.pierData.GetVisualPierLoadingLayer();
	        					hasHarbourOrTrainStation = true;
	        				} else if (CustomEnumExt.IsTrainStation(startBuilding.typeId)) {
	        					lastDestinationStartLayer = startBuilding.trainStationData.GetVisualPlatformLoadingLayer(0);
	        					hasHarbourOrTrainStation = true;
	        				} else {
	        					lastDestinationStartLayer = startBuilding.occupierData.mainBaseLayer;
	        				}
	        			}
        				lastDestinationEndLayer = tConnBuildingFlag.endFlag?.occupierData.mainBaseLayer;
        			}
        			if (lastDestinationStartLayer != null && lastDestinationEndLayer != null) {
						tempLayers.Clear();
            			FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverPaths(tempLayers, lastDestinationStartLayer, lastDestinationEndLayer);
						// When results already exist and neither end is a harbour or station, the
						// first routed layer is left out.
						bool shouldSkip = (!hasHarbourOrTrainStation && resultLayers.Count > 0);
						foreach (var layer in tempLayers) {
							if (shouldSkip) {
								shouldSkip = false;
							} else {
								resultLayers.Add(layer);
							}
						}
						lastWasFlagOrRoadCount = 0;
        			}
					break;
			}
		}

		if (lastDestinationStartFlag != null && destinationBuilding != null) {
			tempLayers.Clear();
			FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(tempLayers, lastDestinationStartFlag.layer, destinationBuilding.occupierData.mainBaseLayer);
			foreach (var layer in tempLayers) {
				resultLayers.Add(layer);
			}
		} else if (transportConnections.Count == 0 && currentFlag != null && destinationBuilding != null) {
			tempLayers.Clear();
			FloorTileLayerPathfinder.CalculateFloorTileLayerRouteOverLandRoutes(tempLayers, currentFlag.layer, destinationBuilding.occupierData.mainBaseLayer);
			foreach (var layer in tempLayers) {
				resultLayers.Add(layer);
			}
		}
		ReusableData.Release(tempLayers);

		// Walks from the second-to-last index down, removing an entry equal to the one after it,
		// so runs of the same layer collapse to one.
		for (int i = resultLayers.Count - 1; i-- > 0;) {
			if (resultLayers[i] == resultLayers[i + 1]) {
				resultLayers.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Copies the queue in order into a shared scratch list and converts that list.
	/// </summary>
	public static void ConvertQueueToDirections(Queue<FloorTileLayerRef> layerRefs, List<FloorTileLayerDirectionsItem> items)
	{
		var listLayerRefs = ReusableData.tempLayerRefs;
		listLayerRefs.Clear();
		foreach (var r in layerRefs) {
			listLayerRefs.Add(r);
		}
		ConvertListToDirections(listLayerRefs, items);
	}

	/// <summary>
	/// Entry direction is the previous coord minus this coord, and exit is this coord minus the
	/// next; for the run (0,0), (1,0), (2,0), the middle item gets entry (-1,0) and exit (-1,0).
	/// Refs that resolve to no layer are skipped but still set their neighbours' directions.
	/// </summary>
	public static void ConvertListToDirections(List<FloorTileLayerRef> layerRefs, List<FloorTileLayerDirectionsItem> items)
	{
		for (int i = 0, n = layerRefs.Count; i < n; i++) {
			FloorTileLayerRef thisItem = layerRefs[i];
			FloorTileLayerDirectionsItem item = ReusableData.GetFloorTileLayerDirectionsItem();
			item.layer = thisItem.GetLayer();

			if (item.layer != null) {
				//entry
				if (i > 0) {
					item.entryDirs.Add(layerRefs[i - 1].coord - thisItem.coord);
				}
				//exit
				if (i < n - 1) {
					item.exitDirs.Add(thisItem.coord - layerRefs[i + 1].coord);
				}

				items.Add(item);
			}
		}
	}

    /// <summary>
    /// Coordinate version of ConvertListToDirections; items are kept even when no top layer exists
    /// at that coord.
    /// </summary>
    public static void ConvertListToDirections(List<FloorIntVector2> layerCoords, List<FloorTileLayerDirectionsItem> items)
    {
        for (int i = 0, n = layerCoords.Count; i < n; i++) {
            FloorIntVector2 thisItem = layerCoords[i];
            FloorTileLayerDirectionsItem item = ReusableData.GetFloorTileLayerDirectionsItem();
            item.layer = Game.instance.floorData.GetTopLayer(thisItem);

            //entry
            if (i > 0) {
                item.entryDirs.Add(layerCoords[i - 1] - thisItem);
            }
            //exit
            if (i < n - 1) {
                item.exitDirs.Add(thisItem - layerCoords[i + 1]);
            }

            items.Add(item);
        }
    }

    /// <summary>
    /// Null layers are skipped. A direction is added only between layers of the same type, or when
    /// neither is water, so a land-to-water step has no entry or exit direction.
    /// </summary>
    public static void ConvertListToDirections(List<FloorTileLayer> layers, List<FloorTileLayerDirectionsItem> items)
    {
        for (int i = 0, n = layers.Count; i < n; i++) {
            FloorTileLayer thisItem = layers[i];
            if (thisItem != null) {
                FloorTileLayerDirectionsItem item = ReusableData.GetFloorTileLayerDirectionsItem();
                item.layer = thisItem;

                //entry
                if (i > 0) {
                    FloorTileLayer entryItem = layers[i - 1];
                    if (entryItem != null) {
                        if (entryItem.type == thisItem.type || (entryItem.type != FloorTileLayer.Type.WATER && thisItem.type != FloorTileLayer.Type.WATER)) {
                            item.entryDirs.Add(entryItem.coord - thisItem.coord);
                        }
                    }
                }
                //exit
                if (i < n - 1) {
                    FloorTileLayer exitItem = layers[i + 1];
                    if (exitItem != null) {
                        if (exitItem.type == thisItem.type || (exitItem.type != FloorTileLayer.Type.WATER && thisItem.type != FloorTileLayer.Type.WATER)) {
                            item.exitDirs.Add(thisItem.coord - exitItem.coord);
                        }
                    }
                }

                items.Add(item);
            }
        }
    }

	public static void ConvertQueueToDirections(Queue<FloorTileLayerSubLocation> layerSubLocs, List<FloorTileLayerDirectionsItem> items, FloorTileLayer additionalStartLayer = null)
	{
		var listLayerRefs = ReusableData.tempLayerSubLocs;
		listLayerRefs.Clear();
		foreach (var r in layerSubLocs) {
			listLayerRefs.Add(r);
		}
		ConvertListToDirections(listLayerRefs, items, additionalStartLayer);
	}

	/// <summary>
	/// When additionalStartLayer is given, it becomes a first item whose exit points to the first
	/// sub-location; its coord also becomes that location's entry.
	/// </summary>
	public static void ConvertListToDirections(List<FloorTileLayerSubLocation> layerSubLocs, List<FloorTileLayerDirectionsItem> items, FloorTileLayer additionalStartLayer = null)
	{
		if (additionalStartLayer != null) {
			FloorTileLayerDirectionsItem firstItem = ReusableData.GetFloorTileLayerDirectionsItem();
			firstItem.layer = additionalStartLayer;
			if (layerSubLocs.Count > 0) {
				firstItem.exitDirs.Add(additionalStartLayer.coord - layerSubLocs[0].layer.coord);
			}
			items.Add(firstItem);
		}

		for (int i = 0, n = layerSubLocs.Count; i < n; i++) {
			FloorTileLayer thisItem = layerSubLocs[i].layer;
			FloorTileLayerDirectionsItem item = ReusableData.GetFloorTileLayerDirectionsItem();
			item.layer = thisItem;

			//entry
			if (i > 0) {
				item.entryDirs.Add(layerSubLocs[i - 1].layer.coord - thisItem.coord);
			} else if (i == 0 && additionalStartLayer != null) {
				item.entryDirs.Add(additionalStartLayer.coord - thisItem.coord);
			}
			//exit
			if (i < n - 1) {
				item.exitDirs.Add(thisItem.coord - layerSubLocs[i + 1].layer.coord);
			}

			items.Add(item);
		}
	}

	/// <summary>
	/// Negative values are stored as 0.
	/// </summary>
	public void SetHeightOccupation(int newOccupiedHeight)
	{
		heightOccupation = newOccupiedHeight;
		if (heightOccupation < 0) {
			heightOccupation = 0;
		}
	}

	public void ClearHeightOccupation()
	{
		heightOccupation = 0; //0 is an empty int
	}

	HashSet<int> preparedOccupationCommandUIdHash;
	/// <summary>
	/// Records a pending build command holding this layer; IsPreparedOccupied stays true while any
	/// is recorded.
	/// </summary>
	public void AddPreparedOccupationCommandUId(int uid)
	{
		if (preparedOccupationCommandUIdHash == null) {
			preparedOccupationCommandUIdHash = new HashSet<int>();
		}

		preparedOccupationCommandUIdHash.Add(uid);
	}

	/// <summary>
	/// Clears every recorded command, not just one, creating the set if missing.
	/// </summary>
	public void RemovePreparedOccupationCommandUId()
	{
		if (preparedOccupationCommandUIdHash == null) {
			preparedOccupationCommandUIdHash = new HashSet<int>();
		}

		preparedOccupationCommandUIdHash.Clear();
	}

	// if there's a pending command to build on this tile layer and the requirement is we can't build on tile layers with a pending command, then this function can be used
	public bool IsPreparedOccupied()
	{
		return preparedOccupationCommandUIdHash != null && preparedOccupationCommandUIdHash.Count > 0;
	}

	/// <summary>
	/// Summarises coord, type, owner, links, occupiers, heights, terrain and layers above and below
	/// for logging.
	/// </summary>
	public override string ToString()
	{
		string occupierString = ReusableData.FormatString("oc: {0}, sO:{1}, sHO:{2}, eO: {3}", occupier, softOccupiers != null ? ArrayExtensions.PrintInlineUIdList(softOccupiers) : "-", semiHardOccupiers != null ? ArrayExtensions.PrintInlineUIdList(semiHardOccupiers) : "-", environmentOccupiers != null ? ArrayExtensions.PrintInlineUIdList(environmentOccupiers) : "-");
		string heightString = ReusableData.FormatString("tH: {3}, lH: {4}, avgUH: {5}, hOcc: {0}, uHL: {1}, lHL: {2}, slopeWE: {6}, slopeNS: {7}", heightOccupation, upperHeightLeeway, lowerHeightLeeway, topHeight, lowHeight, avgUpperHeight, slopeWE, slopeNS);
		string terrainString = ReusableData.FormatString("{2}[{0}]:{3}[{1}] {4}:{5}, fC:{6}, moC:{7}", terrainType1SegmentId, terrainType2SegmentId, terrainType1, terrainType2, terrainCategory1, terrainCategory2, fullTerrainCategory, mostTerrainCategory);
		string heightDataString = ReusableData.FormatString("uH:{0}, rUH:{1}, lH:{2}, oH: {3}", upperHeightData.PrintInlineList(), renderUpperHeightData.PrintInlineList(), lowerHeightData.PrintInlineList(), origHeightData.PrintInlineList());
		string layerString = ReusableData.FormatString("LayerAbove: {0}, LayerBelow: {1}", layerAbove != null ? layerAbove.GetRef().ToString() : "-", layerBelow != null ? layerBelow.GetRef().ToString() : "-");
		string tileString = ReusableData.FormatString("FTL({0})({1}),own:{2},n:{3}, OC:{4}, hData:{5}, tData:{6}, h:{7}, n: {8}, l:{9}", coord.ToString(), type.ToString(), parentTile.owner != null ? parentTile.owner.ToString() : "-", ArrayExtensions.PrintCoordList(neighbourTileLayers), occupierString, heightString, terrainString, heightDataString, GetNeighbours().PrintRefList(), layerString);

		return tileString;
	}

	//--------------------DATA COMPONENTS SECTION BEGIN
	protected void CreateDataComponent(FloorTileLayerDataComponent newDataComponent)
	{
		// The field and list entry are set before OnCreation runs, so the component is already
		// registered when it initialises.
		AssignDataComponentVariable(newDataComponent);
		newDataComponent.OnCreation(this);
	}

	protected void CreateDataComponents(List<FloorTileLayerDataComponent> newDataComponents)
	{
		for (int d = 0; d < newDataComponents.Count; d++) {
			CreateDataComponent(newDataComponents[d]);
		}
	}

	/// <summary>
	/// Wraps one component in a list for assignment and returns it.
	/// </summary>
	public T AssignDataComponentVariable<T>(T dataComponent) where T : FloorTileLayerDataComponent
	{
		List<FloorTileLayerDataComponent> templist = new List<FloorTileLayerDataComponent>();
		templist.Add(dataComponent);
		AssignDataComponentVariables(templist);
		return dataComponent;
	}

	/// <summary>
	/// Components whose typeId is _None are dropped after assignment and never stored; the rest are
	/// appended, whether loaded or new.
	/// </summary>
	void AssignDataComponentVariables(List<FloorTileLayerDataComponent> newDataComponents)
	{
		for (int i = newDataComponents.Count; i-- > 0;) {
			AssignDataComponent(newDataComponents[i]);
			if (newDataComponents[i].typeId == FloorTileLayerDataComponent.TypeID._None) {
				newDataComponents.RemoveAt(i);
			}
		}
		dataComponents.AddRange(newDataComponents);
	}

	/// <summary>
	/// Returns the first component with that id, cast to T; a mismatched T throws.
	/// </summary>
	public T GetDataComponent<T>(FloorTileLayerDataComponent.TypeID typeId) where T : FloorTileLayerDataComponent
	{
		foreach (var dataComp in dataComponents) {
			if (dataComp.typeId == typeId) {
				return (T)dataComp;
			}
		}
		return null;
	}

	/// <summary>
	/// Only these four ids get a typed field; other kinds live only in dataComponents.
	/// </summary>
	protected virtual void AssignDataComponent(FloorTileLayerDataComponent dataComp)
	{
		switch (dataComp.typeId) {
		case FloorTileLayerDataComponent.TypeID.RESERVED_OCCUPIER:
			reservedOccupierData = (ReservedOccupierData)dataComp;
			break;
		case FloorTileLayerDataComponent.TypeID.ACCESSIBILITY:
			accessibilityData = (FloorTileLayerAccessibilityData)dataComp;
			break;
		case FloorTileLayerDataComponent.TypeID.SUB_HEIGHT:
			subHeightData = (FloorTileLayerSubHeightData)dataComp;
			break;
		case FloorTileLayerDataComponent.TypeID.LAND_ROUTE:
			landRouteData = (FloorTileLayerLandRouteData)dataComp;
			break;
		default:
			break;
		}
	}

	// removal
	void RemoveDataComponent(FloorTileLayerDataComponent doomedDataComp)
	{
		// Calls OnDestroy, clears the matching field and removes the entry.
		if (doomedDataComp == null) {
			return;
		}

		doomedDataComp.OnDestroy();

		switch (doomedDataComp.typeId) {
		case FloorTileLayerDataComponent.TypeID.RESERVED_OCCUPIER:
			reservedOccupierData = null;
			break;
		case FloorTileLayerDataComponent.TypeID.ACCESSIBILITY:
			accessibilityData = null;
			break;
		case FloorTileLayerDataComponent.TypeID.SUB_HEIGHT:
			subHeightData = null;
			break;
		case FloorTileLayerDataComponent.TypeID.LAND_ROUTE:
			landRouteData = null;
			break;
		}

		dataComponents.Remove(doomedDataComp);
	}
	//--------------------DATA COMPONENTS SECTION END

	//FloorTileLayer Serialise
	public int Serialise(byte[] buffer, int offset)
	{
		// Writes id, type, terrains and segment ids (id and segments as single bytes), the twelve
		// clamped heights (lower, upper, original), detail and data components. It then writes
		// isBelowWater, heightOccupation and lowerHeightLeeway as bytes, and the pending command
		// set. Render heights, routes, occupiers and links are not written. Deserialise must read
		// in exactly this order.
		offset = DataEncoder.Encode((byte)id, buffer, offset);

		offset = DataEncoder.Encode(type, buffer, offset);

		offset = DataEncoder.Encode(terrainType1, buffer, offset);
		offset = DataEncoder.Encode((byte)terrainType1SegmentId, buffer, offset);
		offset = DataEncoder.Encode(terrainType2, buffer, offset);
		offset = DataEncoder.Encode((byte)terrainType2SegmentId, buffer, offset);

		// Clamping first keeps every height in 0–255 before encoding.
		OnHeightChangedBoundaryCheck();
		ReusableData.tempMergedHeightDataArr[0] = lowerHeightData[0];
		ReusableData.tempMergedHeightDataArr[1] = lowerHeightData[1];
		ReusableData.tempMergedHeightDataArr[2] = lowerHeightData[2];
		ReusableData.tempMergedHeightDataArr[3] = lowerHeightData[3];
		ReusableData.tempMergedHeightDataArr[4] = upperHeightData[0];
		ReusableData.tempMergedHeightDataArr[5] = upperHeightData[1];
		ReusableData.tempMergedHeightDataArr[6] = upperHeightData[2];
		ReusableData.tempMergedHeightDataArr[7] = upperHeightData[3];
		ReusableData.tempMergedHeightDataArr[8] = origHeightData[0];
		ReusableData.tempMergedHeightDataArr[9] = origHeightData[1];
		ReusableData.tempMergedHeightDataArr[10] = origHeightData[2];
		ReusableData.tempMergedHeightDataArr[11] = origHeightData[3];
		offset = DataEncoder.EncodeFloorTileLayerHeights(ReusableData.tempMergedHeightDataArr, buffer, offset);

		offset = DataEncoder.Encode(floorDetailTypeId, buffer, offset);
		offset = DataEncoder.Encode(floorDecorationRotation, buffer, offset);

		offset = DataEncoder.EncodeExtList(dataComponents, buffer, offset);

		offset = DataEncoder.Encode(isBelowWater, buffer, offset);
		offset = DataEncoder.Encode((byte)heightOccupation, buffer, offset);
		offset = DataEncoder.Encode((byte)lowerHeightLeeway, buffer, offset);

		offset = DataEncoder.Encode(preparedOccupationCommandUIdHash, buffer, offset);

		return offset;
	}

	//FloorTileLayer Deserialise
	public int Deserialise(byte[] buffer, int offset)
	{
		// Mirrors Serialise, reading the trailing fields only from the bundle versions that added
		// them. Render heights are copied from committed heights, and water or marsh lower heights
		// are levelled to corner 0. Derived heights are computed before returning, while links,
		// categories and roads wait for OnPostDeserialise and Init1.
		offset = DataEncoder.DecodeByte(out id, buffer, offset);

		offset = DataEncoder.Decode(out type, buffer, offset);

		offset = DataEncoder.Decode(out terrainType1, buffer, offset);
		offset = DataEncoder.DecodeByte(out terrainType1SegmentId, buffer, offset);
		offset = DataEncoder.Decode(out terrainType2, buffer, offset);
		offset = DataEncoder.DecodeByte(out terrainType2SegmentId, buffer, offset);

		offset = DataEncoder.DecodeFloorTileLayerHeightsUsingRef(ref ReusableData.tempMergedHeightDataArr, buffer, offset);
		lowerHeightData[0] = ReusableData.tempMergedHeightDataArr[0];
		lowerHeightData[1] = ReusableData.tempMergedHeightDataArr[1];
		lowerHeightData[2] = ReusableData.tempMergedHeightDataArr[2];
		lowerHeightData[3] = ReusableData.tempMergedHeightDataArr[3];
		upperHeightData[0] = ReusableData.tempMergedHeightDataArr[4];
		upperHeightData[1] = ReusableData.tempMergedHeightDataArr[5];
		upperHeightData[2] = ReusableData.tempMergedHeightDataArr[6];
		upperHeightData[3] = ReusableData.tempMergedHeightDataArr[7];
		origHeightData[0] = ReusableData.tempMergedHeightDataArr[8];
		origHeightData[1] = ReusableData.tempMergedHeightDataArr[9];
		origHeightData[2] = ReusableData.tempMergedHeightDataArr[10];
		origHeightData[3] = ReusableData.tempMergedHeightDataArr[11];
		Array.Copy(upperHeightData, renderUpperHeightData, 4);

		if (type == FloorTileLayer.Type.WATER || type == FloorTileLayer.Type.MARSH) {
			lowerHeightData[0] = lowerHeightData[1] = lowerHeightData[2] = lowerHeightData[3] = upperHeightData[0]; //water has no lower height
		}

		CalculateSlopeAndHeights();

		offset = DataEncoder.Decode(out floorDetailTypeId, buffer, offset);
		offset = DataEncoder.Decode(out floorDecorationRotation, buffer, offset);

		List<FloorTileLayerDataComponent> newDataComponents;
		offset = DataEncoder.DecodeExtList(out newDataComponents, buffer, offset);
		AssignDataComponentVariables(newDataComponents);

		// Older map-editor saves carried route fields here. They are read into this layer and
		// flagged, so OnPostDeserialise adds a land-route component and resolves the road uids.
		if (Game.instance.mode == Game.Mode.MAP_EDITOR && Game.instance.startMode == Game.StartMode.LOAD && SaveGameManager.currentDeserialiseBundleVersion < 365) {
			offset = DataEncoder.Decode(out landRouteTypeId, buffer, offset);
			if (Game.instance.currentBundleVersion >= 141)
				offset = DataEncoder.Decode(out landRouteNeighbourStatus, buffer, offset);
			if (Game.instance.currentBundleVersion >= 159)
				offset = DataEncoder.Decode(out landRouteNeighbourRotation, buffer, offset);
			pathDirectionHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
			offset = DataEncoder.Decode(out pathDirectionHash, buffer, offset);

			offset = DataEncoder.DecodeEntities(out ppRoadUIds, buffer, offset);

			if (Game.instance.currentBundleVersion >= 223) {
				offset = DataEncoder.Decode(out speedMultiplier, buffer, offset);
			}
			hasLoadedOldLandRouteData = true;
		}

		if (Game.instance.currentBundleVersion >= 260) {
			offset = DataEncoder.Decode(out isBelowWater, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 525) {
            offset = DataEncoder.DecodeByte(out heightOccupation, buffer, offset);
			// A stored 255 is read as no occupation.
			if (heightOccupation == 255) {
				heightOccupation = 0;
			}
        }
        if (Game.instance.currentBundleVersion >= 1326) {
            offset = DataEncoder.DecodeByte(out lowerHeightLeeway, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 1345) {
            offset = DataEncoder.Decode(out preparedOccupationCommandUIdHash, buffer, offset);
        }

		return offset;

	}
	/// <summary>
	/// Manhattan distance in tiles, ignoring layers and heights.
	/// </summary>
	public static int Distance(FloorTileLayer v1, FloorTileLayer v2)
    {
        return Mathf.Abs(v1.coord.x - v2.coord.x) + Mathf.Abs(v1.coord.y - v2.coord.y);
    }

    /// <summary>
    /// Get the difference in height between two layers.
    /// </summary>
    /// <param name="neighbour">Other layer.</param>
    /// <returns>The cost to move to it.</returns>
    public int GetCostToNeighbour(FloorTileLayer neighbour)
	{
		// Returns the stored slope, which is negative for downhill steps, or 0 when none is
		// stored, as for water links.
		int cost = 0;
		neighboursTileLayerSlopes.TryGetValue(neighbour, out cost);
		return cost;
	}

	/// <summary>
	/// Appends every linked neighbour without clearing the list.
	/// </summary>
	public void GetNeighbours(List<FloorTileLayer> ASuccessors)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			ASuccessors.Add(neighbourTileLayers[i]);
		}
	}

    /// <summary>
    /// True when the committed links include dir.
    /// </summary>
    public bool HasPathNeighbour(FloorIntVector2 dir)
    {
        if (pathDirectionHash == null)
            return false;
        foreach (var pd in pathDirectionHash) {
            if (pd == dir) {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Without a committed route (or with only _INTERNAL), every linked neighbour is a successor;
	/// with one, only linked neighbours in a stored direction.
	/// </summary>
	public void GetPathNeighbours(List<FloorTileLayer> ASuccessors)
	{
		if (landRouteTypeId == LandRouteID._None || landRouteTypeId == LandRouteID._INTERNAL) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				ASuccessors.Add(neighbourTileLayers[i]);
			}
		} else {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				var layer = neighbourTileLayers[i];
				if (pathDirectionHash == null) {
					Debug.Log("---pathDirections NULL [" + coord + "]");
				}
				if (pathDirectionHash != null && pathDirectionHash.Contains(layer.coord - coord)) {
					ASuccessors.Add(layer);
				}
			}
		}
	}

	/// <summary>
	/// Like GetPathNeighbours, but with a route it looks up the land layer at each stored direction
	/// directly, so it can return layers that are not linked neighbours. pathDirectionHash must be
	/// set whenever a route exists.
	/// </summary>
	public void GetPathNeighboursHackFix(List<FloorTileLayer> ASuccessors)
	{
		if (landRouteTypeId == LandRouteID._None || landRouteTypeId == LandRouteID._INTERNAL) {
			for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
				ASuccessors.Add(neighbourTileLayers[i]);
			}
		} else {
			foreach (var checkDir in FloorIntVector2.directions) {
				if (pathDirectionHash.Contains(checkDir)) {
					FloorTileLayer layer = Game.instance.floorData.GetLandLayer(this.coord + checkDir);
					if (layer != null) {
						ASuccessors.Add(layer);
					}
				}
			}
		}
	}

	/// <summary>
	/// Linked neighbours where a route could be placed; the placement error goes to a shared
	/// scratch object and is discarded.
	/// </summary>
	public void GetNeighboursForPath(List<FloorTileLayer> ASuccessors)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			FloorTileLayer check = neighbourTileLayers[i];
			if (check.CanPlaceLandRoute(ref ReusableData.tempFloorTileLayerLandRoutePlacementError)) {
				ASuccessors.Add(check);
			}
		}
	}

	/// <summary>
	/// Linked neighbours that are land or tunnel with an empty occupier slot.
	/// </summary>
	public void GetNeighboursForTrack(List<FloorTileLayer> ASuccessors)
	{
		for (int i = 0, n = neighbourTileLayers.Count; i < n; i++) {
			FloorTileLayer check = neighbourTileLayers[i];
			if (check.CanPlaceTrack()) {
				ASuccessors.Add(check);
			}
		}
	}
}
