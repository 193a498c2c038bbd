/*
 * Holds the square grid of floor tiles and answers queries about tiles and their layers, from grid
 * or world coordinates. OnCreation must run first to allocate the grid and the terrain height
 * boundaries. GenerateTerrain then hands the grid to a versioned TerrainGen, and
 * PostGenerateTerrain and OnPostGeneration run per-tile passes over it. Placement works in two
 * phases: CanAdjustHeightForBuilding and CanAdjustHeightForTrack build lists of pooled
 * FloorTileLayerAdjustment records and check them against the static slope limits, while
 * AdjustTerrainForDeployingStructures and AdjustTerrainForDeployingTrack change corner heights
 * between FloorTileLayer.LockChange and UnlockChange. Serialise and Deserialise write the tiles
 * first, then land masses, then height boundaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Most lookups go through GetFloorTile's bounds check and return null for coordinates off the grid
/// instead of throwing; GetFloorTileLayerByRef indexes the array directly and so needs an in-range
/// coordinate.
/// </summary>
public class FloorData : ISerialisable
{

	/// <summary>
	/// These statics are shared by every FloorData instance. InitCodexVariables overwrites them
	/// from the codex terrain info, so code that reads them before that call sees zero. Heights are
	/// integer units in which one unit is 0.1 of world y, as the conversion in
	/// GetFloorTileLayerAtWorldPosition shows.
	/// </summary>
	public static int seaLevel;
	/// <summary>
	/// Starts from the codex value and is replaced by the Clipper boat's height whenever that boat
	/// info exists.
	/// </summary>
	public static int defaultBoatHeight;

	public static int defaultLevel;
	public static int zzz_tempFishingDepth;

	/// <summary>
	/// IsValidPathStartEndLayer rejects a layer whose upperHeightLeeway is below this value with a
	/// NoRoom error.
	/// </summary>
	public static int unitHeightLeewayNeeded;

	public static int maxAdjustFromCoreHeight;
	/// <summary>
	/// In CanAdjustHeightForTrack, a planned neighbour corner that differs from a routed corner by
	/// this amount or more blocks the track.
	/// </summary>
	public static int maxNeighbourCornerAdjust;

	/// <summary>
	/// Slope limits are maximum height differences in height units; in this class maxPathSlope
	/// checks path start and end layers, maxBuildingSlope checks building adjustments and
	/// maxTrackSlope checks track adjustments.
	/// </summary>
	public static int maxPathSlope;
	public static int maxBuildingSlope;
	public static int maxTrackSlope;
	public static int maxRoamSlope;
	public static int maxSheepFieldSlope;
	public static int maxCowFieldSlope;
	public static int maxOrchardFieldSlope;
	public static int maxWheatFieldSlope;
	
	public static float gravityFactor;

	/// <summary>
	/// Indexed as [x, y], where y is the world z axis (GetFloorTileAtWorldPos reads pos.z); valid
	/// ranges are 0..width-1 and 0..height-1.
	/// </summary>
	public FloorTile[,] tiles;
	public int width;
	public int height;

	/// <summary>
	/// Set only by GenerateTerrain, so after a load it is null and PostGenerateTerrain skips entity
	/// generation.
	/// </summary>
	private TerrainGen terrainGen;
	/// <summary>
	/// Scratch slot overwritten by CalculateRequiredCornerHeight and
	/// GetLayerAdjustmentsForBuilding; its value carries no meaning between calls.
	/// </summary>
	private FloorTileLayer tempLayer;

	/// <summary>
	/// Scratch slot reused by each GetFloorTileLayerAtWorldPosition call.
	/// </summary>
	private FloorTile tileCheck;

	/// <summary>
	/// Cleared at the start of each Deserialise and refilled in the order the tiles appear in the
	/// stream.
	/// </summary>
	public List<FloorTile> loadedFloorTiles = new List<FloorTile>();

	public List<FloorLandMass> landMasses = new List<FloorLandMass>();
	
	/// <summary>
	/// Terrain type thresholds by height. OnCreation fills the list only while it is empty, and
	/// Deserialise may replace the whole list instance.
	/// </summary>
	public List<TerrainHeightBoundary> layerHeightBoundaries = new List<TerrainHeightBoundary>();

	/// <summary>
	/// Filled by InitCodexVariables; a later terrain with the same id replaces an earlier one
	/// because the indexer assigns rather than adds.
	/// </summary>
	public Dictionary<TerrainId, TerrainDataInfo> terrainDict = new Dictionary<TerrainId, TerrainDataInfo>(TerrainIdComparer.instance);
	
	private List<FloorTileLayerAdjustment> tempLayerAdjustments = new List<FloorTileLayerAdjustment>();

	/// <summary>
	/// Versions 1 to 20 map to their own generator; any other value, including 0 or a negative
	/// number, falls through to TerrainGen20.
	/// </summary>
	private TerrainGen GetTerrainGen(int version)
	{
		switch (version)
		{
			case 20:
				return new TerrainGen20();
			case 19:
				return new TerrainGen19();
			case 18:
				return new TerrainGen18();
			case 17:
				return new TerrainGen17();
			case 16:
				return new TerrainGen16();
			case 15:
				return new TerrainGen15();
			case 14:
				return new TerrainGen14();
			case 13:
				return new TerrainGen13();
			case 12:
				return new TerrainGen12();
			case 11:
				return new TerrainGen11();
			case 10:
				return new TerrainGen10();
			case 9:
				return new TerrainGen9();
			case 8:
				return new TerrainGen8();
			case 7:
				return new TerrainGen7();
			case 6:
				return new TerrainGen6();
			case 5:
				return new TerrainGen5();
			case 4:
				return new TerrainGen4();
			case 3:
				return new TerrainGen3();
			case 2:
				return new TerrainGen2();
			case 1:
				return new TerrainGen1();
			default:
				return new TerrainGen20();
		}
	}

	/// <summary>
	/// Allocates a terrainSize by terrainSize grid with a fresh tile in every cell, since chunkSize
	/// is 1; calling it again replaces every tile. seaLevel should already hold its codex value,
	/// because the height boundaries built here add it.
	/// </summary>
	public void OnCreation(int terrainSize)
	{
		int chunkSize = 1;
		width = terrainSize;
		height = terrainSize;
		tiles = new FloorTile[width, height];

		for (int i = 0; i < width; i += chunkSize)
		{
			for (int j = 0; j < height; j += chunkSize)
			{
				FloorTile tile = new FloorTile(new FloorIntVector2(i, j));
				tiles[i, j] = tile;
			}
		}

		// Boundaries are built only once; a list already filled by a load or an earlier call is
		// kept unchanged.
		if (layerHeightBoundaries.Count == 0)
		{
			// The null-conditional chain lets this run before the codex or its terrain info is
			// loaded, falling back to the hard-coded list below.
			if (Game.instance.codex?.terrainInfo?.biomes != null
				&& Game.instance.codex.terrainInfo.biomes.Exists(_biome => _biome.biomeId == BiomeId.Default))
			{
				foreach (TerrainHeightBoundary _heightBoundary in Game.instance.codex.terrainInfo.biomes.Find(_biome => _biome.biomeId == BiomeId.Default).terrainHeightBoundaries)
				{
					TerrainHeightBoundary _heightBoundaryyy = _heightBoundary;
					// Boundaries flagged addSeaHeight are stored relative to sea level, e.g. a
					// height of 5 with seaLevel 10 becomes 15.
					if (_heightBoundaryyy.addSeaHeight)
					{
						_heightBoundaryyy.height += seaLevel;
					}
					layerHeightBoundaries.Add(_heightBoundaryyy);
				}
			}
			else
			{
				// Default World Info could not be found, set to default values:
				layerHeightBoundaries.Add(new TerrainHeightBoundary { terrainId = TerrainId.Sand, terrainTileBorderType = TerrainTileBorderType.Default, height = 0 });
				// Only Sand stays absolute; with seaLevel 10 the fallback thresholds are Sand 0,
				// Grass 15, Meadow 35, Rock 60 and Snow 110.
				layerHeightBoundaries.Add(new TerrainHeightBoundary { terrainId = TerrainId.Grass, terrainTileBorderType = TerrainTileBorderType.Default, height = 5 + seaLevel });
				layerHeightBoundaries.Add(new TerrainHeightBoundary { terrainId = TerrainId.Meadow, terrainTileBorderType = TerrainTileBorderType.Default, height = 25 + seaLevel });
				layerHeightBoundaries.Add(new TerrainHeightBoundary { terrainId = TerrainId.Rock, terrainTileBorderType = TerrainTileBorderType.Rocky, height = 50 + seaLevel });
				layerHeightBoundaries.Add(new TerrainHeightBoundary { terrainId = TerrainId.Snow, terrainTileBorderType = TerrainTileBorderType.Rocky, height = 100 + seaLevel });
			}
		}
	}

	/// <summary>
	/// Stores the chosen generator so that PostGenerateTerrain can later ask the same one to place
	/// entities; it works on the grid OnCreation allocated.
	/// </summary>
	public void GenerateTerrain(MapGenerationSettings mapGenerationSettings, Game.Mode gameMode)
	{
		terrainGen = GetTerrainGen(mapGenerationSettings.terrainGenVersion);
		terrainGen.Generate(this, mapGenerationSettings, gameMode);
	}

	/// <summary>
	/// Runs PostGeneration on every tile before any entities are generated, so the entity pass sees
	/// finished tiles; mapGenerationSettings is handed on as given, including null.
	/// </summary>
	public void PostGenerateTerrain(MapGenerationSettings mapGenerationSettings = null)
	{
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				tiles[i, j].PostGeneration();
			}
		}

		if (terrainGen != null)
		{
			terrainGen.GenerateEntities(this, mapGenerationSettings);
		}
	}

	/// <summary>
	/// A separate whole-grid pass, distinct from PostGenerateTerrain, that calls each tile's
	/// OnPostGeneration.
	/// </summary>
	public void OnPostGeneration()
	{
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				tiles[i, j].OnPostGeneration();
			}
		}
	}

	/// <summary>
	/// The static limits and terrain lookup are not part of the serialised data, so they are
	/// reloaded from the codex after every load.
	/// </summary>
	public void OnPostDeserialise()
	{
		InitCodexVariables();

	}

	/// <summary>
	/// Copies codex terrain settings into the shared statics and builds terrainDict; it needs
	/// Game.instance.codex.terrainInfo to be non-null.
	/// </summary>
	public void InitCodexVariables()
	{
		var terrainInfo = Game.instance.codex.terrainInfo;

		seaLevel = terrainInfo.seaLevel;
		unitHeightLeewayNeeded = terrainInfo.unitHeightLeewayNeeded;
		maxAdjustFromCoreHeight = terrainInfo.maxAdjustFromCoreHeight;
		maxNeighbourCornerAdjust = terrainInfo.maxNeighbourCornerAdjust;
		maxPathSlope = terrainInfo.maxPathSlope;
		maxBuildingSlope = terrainInfo.maxBuildingSlope;
		maxTrackSlope = terrainInfo.maxTrackSlope;
		maxRoamSlope = terrainInfo.maxRoamSlope;
		maxSheepFieldSlope = terrainInfo.maxSheepFieldSlope;
		maxCowFieldSlope = terrainInfo.maxCowFieldSlope;
		maxOrchardFieldSlope = terrainInfo.maxOrchardFieldSlope;
		maxWheatFieldSlope = terrainInfo.maxWheatFieldSlope;
		gravityFactor = terrainInfo.gravityFactor;

		foreach (TerrainDataInfo info in terrainInfo.terrains)
		{
			terrainDict[info.terrainId] = info;
		}
		defaultBoatHeight = terrainInfo.defaultBoatHeight;
		// The boat info lookup runs twice: once as the null test and once to read its height.
		if (BoatID.Clipper.ToInfo() != null)
			defaultBoatHeight = BoatID.Clipper.ToInfo().height;
	}

	/// <summary>
	/// Thin wrapper over the dictionary filled by InitCodexVariables; returns false for a terrain
	/// id that was never loaded.
	/// </summary>
	public bool TryGetTerrainInfo(TerrainId terrainId, out TerrainDataInfo terrainDataInfo)
	{
		return terrainDict.TryGetValue(terrainId, out terrainDataInfo);
	}

	public FloorTile GetFloorTile(FloorIntVector2 coord)
	{
		return GetFloorTile(coord.x, coord.y);
	}

	/// <summary>
	/// Returns null instead of throwing when x or y is off the grid.
	/// </summary>
	public FloorTile GetFloorTile(int x, int y)
	{
		if (IsInBounds(x, y))
			return tiles[x, y];

		return null;
	}

	public bool IsInBounds(FloorIntVector2 coord)
	{
		return IsInBounds(coord.x, coord.y);
	}

	public bool IsInBounds(int x, int y)
	{
		// Half-open range: with width 160, x may be 0 to 159 and 160 is out of bounds.
		return !(x < 0 || x >= width || y < 0 || y >= height);
	}

	/// <summary>
	/// This and the following layer getters share one pattern: null for an out-of-range coordinate,
	/// otherwise the tile's own query decides the result, including whether it is null.
	/// </summary>
	public FloorTileLayer GetTopLayer(FloorIntVector2 coord)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetTopLayer();

		return null;
	}

	public FloorTileLayer GetTopCoreLayer(FloorIntVector2 coord)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetTopCoreLayer();

		return null;
	}

	public FloorTileLayer GetTopSolidLayer(FloorIntVector2 coord)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetTopSolidLayer();

		return null;
	}
	
	public FloorTileLayer GetTopWalkableLayer(FloorIntVector2 coord, int matchHeight, int heightLeeway)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetTopWalkableLayer(matchHeight, heightLeeway);

		return null;
	}

	public FloorTileLayer GetLandLayer(FloorIntVector2 coord)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetLandLayer();

		return null;
	}
	
	public FloorTileLayer GetTopWaterLayer(FloorIntVector2 coord)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile != null)
			return tile.GetTopWaterLayer();

		return null;
	}

	/// <summary>
	/// Walks the layer list from index 0 and returns the layer just before the first one whose
	/// lowHeight is below height. If layers[0] is already below, layers[0] itself is returned; if
	/// none is below, the last layer is returned.
	/// </summary>
	public FloorTileLayer GetFloorTileLayerAbove(FloorIntVector2 coord, int height)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile == null)
			return null;

		// Reading layers[0] requires an in-bounds tile to have at least one layer.
		FloorTileLayer prev = tile.layers[0];
		for (int i = 0; i < tile.layers.Count; ++i)
		{
			FloorTileLayer layer = tile.layers[i];
			if (layer.lowHeight < height)
				return prev;

			prev = layer;
		}
		return prev;
	}



	/// <summary>
	/// Delegates to the tile, which decides what below means; only the bounds check happens here.
	/// </summary>
	public FloorTileLayer GetFloorTileLayerBelow(FloorIntVector2 coord, int height)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile == null)
			return null;
		return tile.GetLayerBelow(height);
	}

	public FloorTileLayer GetSolidFloorTileLayerBelow(FloorIntVector2 coord, int height)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile == null)
			return null;
		return tile.GetSolidLayerBelow(height);
	}

	/// <summary>
	/// Searches from the end of the list by layer id and returns null when no layer matches; the
	/// tile is indexed without a bounds check.
	/// </summary>
	public FloorTileLayer GetFloorTileLayerByRef(FloorTileLayerRef layerRef)
	{
		List<FloorTileLayer> layers = tiles[layerRef.coord.x, layerRef.coord.y].layers;
		int count = layers.Count;
		while (count-- > 0)
		{
			FloorTileLayer layer = layers[count];
			if (layer.id == layerRef.layerId)
			{
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// Searches from the last layer backwards, so when several layers share the type, the one with
	/// the highest index is returned.
	/// </summary>
	public FloorTileLayer GetFloorTileLayerByType(FloorIntVector2 coord, FloorTileLayer.Type targetLayerType)
	{
		FloorTile tile = GetFloorTile(coord);
		if (tile == null)
			return null;

		int count = tile.layers.Count;
		while (count-- > 0)
		{
			FloorTileLayer layer = tile.layers[count];
			if (layer.type == targetLayerType)
			{
				return layer;
			}
		}

		return null;
	}

	/// <summary>
	/// Floors x and z, so (3.7, y, 5.2) maps to tile (3, 5); world y plays no part.
	/// </summary>
	public FloorTile GetFloorTileAtWorldPos(Vector3 pos)
	{
		int x = Mathf.FloorToInt(pos.x);
		int y = Mathf.FloorToInt(pos.z);

		return GetFloorTile(x, y);
	}

	/// <summary>
	/// Despite the name, the layer returned is the tile's top solid layer.
	/// </summary>
	public FloorTileLayer GetLandLayerAtWorldPosition(Vector3 pos)
	{
		int x = Mathf.FloorToInt(pos.x);
		int y = Mathf.FloorToInt(pos.z);
		FloorTile tile = GetFloorTile(x, y);
		if (tile == null)
			return null;

		return tile.GetTopSolidLayer();
	}

	public FloorTileLayer GetFloorTileLayerAtWorldPosition(Vector3 pos)
	{
		return GetFloorTileLayerAtWorldPosition(pos, FloorTileLayer.Type.LAND);
	}

	public FloorTileLayer GetFloorTileLayerAtWorldPosition(Vector3 pos, FloorTileLayer.Type layerTypes)
	{
		int x = Mathf.FloorToInt(pos.x);
		int y = Mathf.FloorToInt(pos.z);
		// Converts world y to height units, e.g. y 2.34 becomes 23.4 and rounds to 23.
		int height = Mathf.RoundToInt(pos.y / 0.1f);

		return GetFloorTileLayerAtWorldPosition(x, y, height, layerTypes);
	}

	public FloorTileLayer GetFloorTileLayerAtWorldPosition(FloorIntVector2 coord, int height, FloorTileLayer.Type layerTypes)
	{
		return GetFloorTileLayerAtWorldPosition(coord.x, coord.y, height, layerTypes);
	}

	/// <summary>
	/// Scans from the last layer down and returns the first whose inclusive [lowHeight, topHeight]
	/// range holds height and whose type shares a flag with layerTypes. When nothing matches it
	/// falls back to the last layer, so an in-bounds tile with layers never yields null.
	/// </summary>
	public FloorTileLayer GetFloorTileLayerAtWorldPosition(int x, int y, int height, FloorTileLayer.Type layerTypes)
	{
		tileCheck = GetFloorTile(x, y);
		if (tileCheck == null)
			return null;
		
		int layerCount = tileCheck.layers.Count;

		for (int i = layerCount - 1; i >= 0; --i)
		{
			FloorTileLayer layer = tileCheck.layers[i];
			// layerTypes is a flags mask, so one call can accept several layer types at once.
			if (height >= layer.lowHeight && height <= layer.topHeight && (layerTypes & layer.type) != 0)
			{
				return layer;
			}
		}

		return tileCheck.layers[layerCount - 1];
	}

	/// <summary>
	/// Used for a point on a tile edge: finds the two tiles on either side of it and returns, from
	/// each, the layer found by GetFloorTileLayerAbove at the point's height, choosing the higher
	/// one. Returns null when the point is near a tile corner or one side is off the grid.
	/// </summary>
	public FloorTileLayer GetWallFloorTileLayerAtWorldPosition(Vector3 pos)
	{
		FloorTile neighbourFloorTileA = null;
		FloorTile neighbourFloorTileB = null;

		// A fractional x strictly between 0.01 and 0.99 means the point lies on an edge running
		// along x, so the neighbours sit half a tile above and below in z; e.g. (3.5, y, 7.0)
		// compares tiles (3, 7) and (3, 6).
		if (pos.x % 1 > 0.01f && pos.x % 1 < 0.99f)
		{

			neighbourFloorTileA = GetFloorTile(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z + 0.5f));
			neighbourFloorTileB = GetFloorTile(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.z - 0.5f));

		}
		else if (pos.z % 1 > 0.01f && pos.z % 1 < 0.99f)
		{

			neighbourFloorTileA = GetFloorTile(Mathf.FloorToInt(pos.x + 0.5f), Mathf.FloorToInt(pos.z));
			neighbourFloorTileB = GetFloorTile(Mathf.FloorToInt(pos.x - 0.5f), Mathf.FloorToInt(pos.z));
		}

		if (neighbourFloorTileA == null || neighbourFloorTileB == null)
			return null;

		FloorTileLayer abTileA = GetFloorTileLayerAbove(neighbourFloorTileA.coord, Mathf.RoundToInt(pos.y / 0.1f));

		FloorTileLayer abTileB = GetFloorTileLayerAbove(neighbourFloorTileB.coord, Mathf.RoundToInt(pos.y / 0.1f));

		// Ties in average upper height go to tile B.
		if (abTileA.avgUpperHeight <= abTileB.avgUpperHeight)
		{
			return abTileB;
		}
		else
		{
			return abTileA;
		}
	}

	/// <summary>
	/// Returns only the four edge-sharing neighbours, no diagonals, so a corner tile of the grid
	/// gets 2 and an edge tile gets 3.
	/// </summary>
	public List<FloorTile> GetNeighbouringFloorTiles(FloorTile floorTile)
	{
		List<FloorTile> _neighbours = new List<FloorTile>();

		if (floorTile.coord.x > 0)
		{
			_neighbours.Add(tiles[floorTile.coord.x - 1, floorTile.coord.y]);
		}

		if (floorTile.coord.x < width - 1)
		{
			_neighbours.Add(tiles[floorTile.coord.x + 1, floorTile.coord.y]);
		}

		if (floorTile.coord.y > 0)
		{
			_neighbours.Add(tiles[floorTile.coord.x, floorTile.coord.y - 1]);
		}

		if (floorTile.coord.y < height - 1)
		{
			_neighbours.Add(tiles[floorTile.coord.x, floorTile.coord.y + 1]);
		}

		return _neighbours;
	}

	private List<FloorTile> GetCornerNeighbours(FloorTile entity)
	{
		List<FloorTile> neighbours = new List<FloorTile>();

		if (entity.coord.x > 0)
		{
			neighbours.Add(tiles[entity.coord.x - 1, entity.coord.y]);
		}

		if (entity.coord.x < width - 1)
		{
			neighbours.Add(tiles[entity.coord.x + 1, entity.coord.y]);
		}

		if (entity.coord.y > 0)
		{
			neighbours.Add(tiles[entity.coord.x, entity.coord.y - 1]);
		}

		if (entity.coord.y < height - 1)
		{
			neighbours.Add(tiles[entity.coord.x, entity.coord.y + 1]);
		}

		return neighbours;
	}

	/// <summary>
	/// Picks the tile quadrant by the fractional parts of x and z: 0 is low x/high z, 1 is high
	/// x/high z, 2 is low x/low z, 3 is high x/low z. For example (4.2, y, 6.8) gives 0. A fraction
	/// of exactly 0.5 counts as the high half.
	/// </summary>
	public int GetCornerIndex(Vector3 floorPos)
	{
		if (floorPos.x % 1 < 0.5f)
		{
			if (floorPos.z % 1 < 0.5f)
			{
				return 2;
			}
			else
			{
				return 0;
			}
		}
		else
		{
			if (floorPos.z % 1 < 0.5f)
			{
				return 3;
			}
			else
			{
				return 1;
			}
		}
	}

	/// <summary>
	/// Picks the side nearest the point by comparing distances from the tile centre: 0 is +z, 1 is
	/// +x, 2 is -x, 3 is -z. For (2.9, y, 5.6), dx is 0.4 and dz is 0.1, so the x side wins and the
	/// result is 1.
	/// </summary>
	public int GetSideIndex(Vector3 floorPos)
	{
		float dx = Mathf.Abs(floorPos.x % 1 - 0.5f);
		float dz = Mathf.Abs(floorPos.z % 1 - 0.5f);
		if (dx > dz)
		{
			if (floorPos.x % 1 > 0.5f)
			{
				return 1;
			}
			else
			{
				return 2;
			}
		}
		else
		{
			if (floorPos.z % 1 > 0.5f)
			{
				return 0;
			}
			else
			{
				return 3;
			}
		}
	}
	
	/// <summary>
	/// Reshapes the land under each track base offset: every corner of an unoccupied land layer is
	/// set to height plus that offset's per-corner change. It returns the changed layers and
	/// reports the height used through resultHeight.
	/// </summary>
	public List<FloorTileLayer> AdjustTerrainForDeployingTrack(Player player, FloorTileLayer mainLayer, List<TrackBaseOffset> baseOffsets, FloorIntVector2 rotation, FloorIntVector2 direction, int height, bool isTemp, out int resultHeight)
	{
		List<FloorTileLayer> affectedLayers = new List<FloorTileLayer>();
		int centerTileHeight = 0;
		
		var finalHeight = 0;
		// Corner writes are batched between LockChange and UnlockChange; the confirm and refresh
		// passes run only after the unlock.
		FloorTileLayer.LockChange();
		for (int i = 0; i < baseOffsets.Count; i++)
		{
			TrackBaseOffset baseOffset = baseOffsets[i];
			FloorIntVector2 offset = baseOffset.coord;
			// Offsets are defined for an unrotated track and turned into world offsets here.
			offset.Rotate(rotation.ToRotationInt());
			FloorTile floorTile = GetFloorTile(mainLayer.coord + offset);

			if (floorTile != null)
			{
				var landLayer = floorTile.GetLandLayer();
				if (offset == FloorIntVector2.ZERO)
				{
					centerTileHeight = landLayer.lowHeight;
					if (centerTileHeight % 2 == 1) centerTileHeight--;

					foreach (FloorIntVector2 neighbourOffset in FloorIntVector2.GetDirections())
					{
						var neighbourTile = GetFloorTile(landLayer.coord + neighbourOffset);
						if(neighbourTile != null)
						{
							var neighbourLandLayer = neighbourTile.GetLandLayer();
							if(neighbourLandLayer.occupier != null && neighbourLandLayer.occupier.type == EntityInfo.Type.TRACK)
							{
								if(neighbourOffset.x == -1 && neighbourOffset.y == 0)
								{
									centerTileHeight = neighbourLandLayer.upperHeightData[1];
								}
								else if(neighbourOffset.x == 1 && neighbourOffset.y == 0)
								{
									centerTileHeight = neighbourLandLayer.upperHeightData[0];
								}
								if(neighbourOffset.x == 0 && neighbourOffset.y == -1)
								{
									centerTileHeight = neighbourLandLayer.upperHeightData[0];
								}
								else if(neighbourOffset.x == 0 && neighbourOffset.y == 1)
								{
									centerTileHeight = neighbourLandLayer.upperHeightData[2];
								}
								break;
							}
						}
					}
				}

				finalHeight = height;
				// Occupied layers, and tiles without a land layer, are left untouched and not
				// reported as affected.
				if (landLayer != null && landLayer.occupier == null)
				{
					
					for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
					{
						Debug.Log("--baseOffset.heightChanges:" + baseOffset.heightChanges.PrintInlineList() + ", direction:" + rotation.ToString() + ",int:" + rotation.ToAltRotationInt() + ", k:" + cornerIndex.ToString() + ", new:" + FloorIntVector2.AdvanceCornerIndex(cornerIndex, rotation.ToAltRotationInt()).ToString());
						// heightChanges is indexed by the track's local corners; kk maps each one
						// onto the world corner after reversing the rotation.
						int extraHeight = baseOffset.heightChanges[cornerIndex];
						int kk = FloorIntVector2.AdvanceCornerIndex(cornerIndex, FloorIntVector2.Reverse(rotation).ToAltRotationInt());
						Debug.Log("----advIndex:" + kk + ", extraHeight:" + extraHeight);
						landLayer.SetCornerHeight(player, kk, finalHeight + extraHeight, isTemp, false, false);
					}
					
					affectedLayers.Add(landLayer);
				}
			}
		}
		FloorTileLayer.UnlockChange();

		var affectedLayerCount = affectedLayers.Count;
		// Temporary previews skip ConfirmUpperHeights, so the change is not made permanent, but
		// they are still refreshed below.
		if (!isTemp)
		{
			for (int i = 0; i < affectedLayerCount; ++i)
			{
				affectedLayers[i].ConfirmUpperHeights(true);
			}
		}

		for (int i = 0; i < affectedLayerCount; ++i)
		{
			affectedLayers[i].OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		}


		// Equals height when at least one offset lands on the grid, otherwise 0.
		resultHeight = finalHeight;
		return affectedLayers;
	}

	/// <summary>
	/// Flattens the ground for a building: finds a base height from the flag tile's entrance edge,
	/// applies it to every auto-adjusting base offset, then reconciles it with the heights those
	/// tiles actually received. All affected layers are confirmed (unless isTemp), refreshed and
	/// have their tiles' layers sorted.
	/// </summary>
	public void AdjustTerrainForDeployingStructures(
		Player player, 
		List<BuildingBaseOffset> baseOffsets, 
		bool doesRequireModulus2, 
		FloorIntVector2 buildRotation, 
		FloorTileLayer flagFloorTileLayer, 
		bool isFlipped, 
		bool isTemp, 
		int userHeightChange, 
		out int resultHeight, 
		ref List<FloorTileLayer> resultAffectedLayers)
	{
		Debug.Log("FLoorData.AdjustTerrainForDeployingBuilding()");
		Debug.Log("---------baseOffsets:" + baseOffsets.PrintInlineList());
		Debug.Log("---------isFlipped:" + isFlipped);
		Debug.Log("---------isTemp:" + isTemp);
		
		int i = 0;
		// The flag layer is always the first entry in resultAffectedLayers.
		resultAffectedLayers.Add(flagFloorTileLayer);
		// This local copy shadows the static seaLevel and is replaced by the water surface height
		// when a water-only offset finds water.
		var seaLevel = Game.instance.codex.terrainInfo.seaLevel;
		
		var hasWaterBasedRequirement = false;
		//get minimum tile height needed to meet water-based requirements (eg: building boatyard must be placed on water only tiles)
		for(i = 0; i < baseOffsets.Count; i++)
		{
			var baseOffset = baseOffsets[i];
			if(baseOffset.requirements.Exists((requirement) => requirement.type == Requirement.Type.Terrain_Type && requirement.targetId == (int)Requirement.TerrainType.WATER))
			{
				hasWaterBasedRequirement = true;
				
				FloorIntVector2 offset = flagFloorTileLayer.coord + FloorIntVector2.Rotate(baseOffset.coord, buildRotation);
				var waterLayer = GetTopWaterLayer(offset);
				if (waterLayer != null)
				{
					seaLevel = waterLayer.topHeight;
					break;
				}
			}
		}


		int minHeight = -1;

		//get the preferred entrance midpoint height
		int edgeAH = 0;
		int edgeBH = 0;
		int flagTilePreferredHeight = -1;
		int altFlagTilePreferredHeight = -1;

		int adjacentEdgeA = 0;
		int adjacentEdgeB = 0;

		int buildRotationInt = buildRotation.ToRotationInt();

		// Each rotation picks the two flag-tile corners on the entrance edge, raised by
		// userHeightChange, and the neighbours on either side that share those corners.
		switch (buildRotationInt)
		{
			case 0:

				adjacentEdgeA = flagFloorTileLayer.upperHeightData[0] + userHeightChange;
				adjacentEdgeB = flagFloorTileLayer.upperHeightData[1] + userHeightChange;

				// By default edgeAH names the corner with the larger adjusted height; these
				// indices are only used at the end to set both corners to the final height.
				edgeAH = adjacentEdgeA < adjacentEdgeB ? 1 : 0;
				edgeBH = adjacentEdgeA < adjacentEdgeB ? 0 : 1;

				// A neighbour that cannot move its shared corner to the edge height fixes that
				// height as the preferred one; the alternative side is tried only when the first
				// side is not fixed.
				if (CalculateRequiredCornerHeight(
					flagFloorTileLayer, 
					new FloorIntVector2(-1, 0), 
					1, adjacentEdgeA, 
					ref flagTilePreferredHeight))
				{
					edgeAH = 1;
					edgeBH = 0;
				}
				else if(CalculateRequiredCornerHeight(
					flagFloorTileLayer, 
					new FloorIntVector2(1, 0), 
					0, 
					adjacentEdgeB, 
					ref altFlagTilePreferredHeight))
				{
					edgeAH = 0;
					edgeBH = 1;
				}
				break;
			case 1:
				adjacentEdgeA = flagFloorTileLayer.upperHeightData[1] + userHeightChange;
				adjacentEdgeB = flagFloorTileLayer.upperHeightData[3] + userHeightChange;

				edgeAH = adjacentEdgeA < adjacentEdgeB ? 3 : 1;
				edgeBH = adjacentEdgeA < adjacentEdgeB ? 1 : 3;


				if (CalculateRequiredCornerHeight(
						flagFloorTileLayer,
						new FloorIntVector2(0, 1),
						3, 
						adjacentEdgeA, 
						ref flagTilePreferredHeight))
				{
					edgeAH = 3;
					edgeBH = 1;
				}
				else if(CalculateRequiredCornerHeight(
						flagFloorTileLayer, 
						new FloorIntVector2(0, -1), 
						1, 
						adjacentEdgeB, 
						ref altFlagTilePreferredHeight))
				{
					edgeAH = 1;
					edgeBH = 3;
				}
				break;
			case 2:
				adjacentEdgeA = flagFloorTileLayer.upperHeightData[3] + userHeightChange;
				adjacentEdgeB = flagFloorTileLayer.upperHeightData[2] + userHeightChange;

				edgeAH = adjacentEdgeA < adjacentEdgeB ? 2 : 3;
				edgeBH = adjacentEdgeA < adjacentEdgeB ? 3 : 2;

				if (CalculateRequiredCornerHeight(
						flagFloorTileLayer,
						new FloorIntVector2(1, 0),
						2, adjacentEdgeA, ref flagTilePreferredHeight))
				{
					edgeAH = 2;
					edgeBH = 3;
				}
				else if(CalculateRequiredCornerHeight(
						flagFloorTileLayer,
						new FloorIntVector2(-1, 0),
						3,
						adjacentEdgeB,
						ref altFlagTilePreferredHeight))
				{
					edgeAH = 3;
					edgeBH = 2;
				}
				break;
			case 3:
				adjacentEdgeA = flagFloorTileLayer.upperHeightData[2] + userHeightChange;
				adjacentEdgeB = flagFloorTileLayer.upperHeightData[0] + userHeightChange;

				edgeAH = adjacentEdgeA < adjacentEdgeB ? 0 : 2;
				edgeBH = adjacentEdgeA < adjacentEdgeB ? 2 : 0;

				if (CalculateRequiredCornerHeight(
						flagFloorTileLayer,
						new FloorIntVector2(0, -1),
						0, adjacentEdgeA, ref flagTilePreferredHeight))
				{
					edgeAH = 0;
					edgeBH = 2;
				}
				else if(CalculateRequiredCornerHeight(
						flagFloorTileLayer,
						new FloorIntVector2(0, 1),
						2,
						adjacentEdgeB,
						ref altFlagTilePreferredHeight))
				{
					edgeAH = 2;
					edgeBH = 0;
				}
				break;
		}

		// With no fixed side the base is the lower edge corner, e.g. corners 12 and 15 give 12;
		// otherwise it is the larger preferred height, an unset one being -1.
		if (flagTilePreferredHeight == -1 && altFlagTilePreferredHeight == -1)
		{
			minHeight = Mathf.Min(adjacentEdgeA, adjacentEdgeB);
		}
		else
		{
			minHeight = Mathf.Max(flagTilePreferredHeight, altFlagTilePreferredHeight);
		}
		if (doesRequireModulus2)
		{
			// Buildings needing even heights round odd values down, e.g. 13 becomes 12.
			if (minHeight % 2 == 1) minHeight--;
		}

		resultHeight = minHeight;
		FloorTileLayer.LockChange();

		if (hasWaterBasedRequirement)
		{
			// Water-based buildings ignore the terrain-derived height and sit one unit above the
			// water surface found earlier, or above the codex sea level if none was found.
			resultHeight = minHeight = seaLevel + 1;
		}


		// Track the lowest and highest corner heights the auto-adjusted tiles end up with,
		// starting from the base height itself.
		int safeHeight = minHeight;
		int maxSafeHeight = minHeight;
		var autoAdjustLayers = new List<FloorTileLayer>(); //Layers set to the default auto-adjust type

		for (i = 0; i < baseOffsets.Count; i++)
		{
			var baseOffset = baseOffsets[i];
			
			var baseOffset_copy = baseOffset.coord;
			
			Debug.Log("#AUTO ADJUST# - baseOffset.coord:" + baseOffset.coord.ToString() + ", baseOffset.isAutoAdjust:" + baseOffset.autoAdjustType.ToString());
			if (baseOffset.autoAdjustType != BuildingBaseOffset.AutoAdjustType.NONE)
			{

				var offset = baseOffset_copy;
				// Footprint offsets are mirrored first, then rotated, then shifted one tile
				// against the build direction, matching the layout used by
				// GetLayerAdjustmentsForBuilding.
				if (isFlipped) offset.Flip();

				offset.Rotate(buildRotation.ToRotationInt());
				offset -= buildRotation;

				var floorTile = GetFloorTile(flagFloorTileLayer.coord + offset);
				if (floorTile != null)
				{
					var landLayer = floorTile.GetLandLayer();
					if (landLayer != null && landLayer.occupier == null)
					{
						// Corners on the listed sides are moved first; the loop over all four
						// directions below then sets every corner of the tile to the same target.
						for (int k = 0; k < baseOffset.sidesToAdjust.Count; k++)
						{
							FloorIntVector2 sideToAdjust = baseOffset.sidesToAdjust[k];
							sideToAdjust.Rotate(buildRotation.ToRotationInt());
							ReusableData.tempIntList.Clear();
							sideToAdjust.GetCornersFromDirection(ReusableData.tempIntList);
							foreach (int cornerIndex in ReusableData.tempIntList)
							{
								landLayer.SetCornerHeight(player, cornerIndex, minHeight + baseOffset.heightOffset, isTemp, true, ref resultAffectedLayers, null);
							}

						}

						foreach (FloorIntVector2 baseOffsetDirection in FloorIntVector2.directions)
						{
							FloorIntVector2 diagonalCoord = FloorIntVector2.Rotate(baseOffsetDirection, buildRotation.ToRotationInt());
							ReusableData.tempIntList.Clear();
							diagonalCoord.GetCornersFromDirection(ReusableData.tempIntList);
							foreach (int cornerIndex in ReusableData.tempIntList)
							{
								landLayer.SetCornerHeight(player, cornerIndex, minHeight + baseOffset.heightOffset, isTemp, true, ref resultAffectedLayers, null);
							}
						}

						// The per-offset height offset and bypass flag are stashed on the layer so
						// the re-levelling pass below can reuse them.
						landLayer.SetTileHeight(baseOffset.autoAdjustType, minHeight + baseOffset.heightOffset, isTemp, false);
						landLayer.tempHeightOffsetAdjust = baseOffset.heightOffset;
						landLayer.tempIsBypassVerify = baseOffset.isBypassVerify;

						if (baseOffset.autoAdjustType == BuildingBaseOffset.AutoAdjustType.DEFAULT)
						{
							autoAdjustLayers.Add(landLayer);
						}
						
						// SetCornerHeight and SetTileHeight may not reach the requested height, so
						// the real corner values are read back here.
						for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
						{
							if (landLayer.upperHeightData[cornerIndex] < safeHeight)
							{
								safeHeight = landLayer.upperHeightData[cornerIndex];
							}
							if (landLayer.upperHeightData[cornerIndex] > maxSafeHeight)
							{
								maxSafeHeight = landLayer.upperHeightData[cornerIndex];
							}
						}

						// Blocked neighbour directions are recorded only for a real placement,
						// mirrored and rotated like the offsets, so previews leave routing
						// unchanged.
						if (!isTemp)
						{
							int inaccessbileDirectionsLength = baseOffset.inaccessibleDirections.Count;
							
							while (inaccessbileDirectionsLength-- > 0)
							{
								var _inaccessibleDirection = baseOffset.inaccessibleDirections[inaccessbileDirectionsLength];
								
								if (isFlipped) _inaccessibleDirection.Flip();
								
								landLayer.AddBannedNeighbourDirection(FloorIntVector2.Rotate(_inaccessibleDirection, buildRotation));
							}
						}

						resultAffectedLayers.Add(landLayer);
					}
				}
			}
		}

		// Moves resultHeight toward heights the tiles actually reached, keeping parity for
		// even-height buildings. For example, base 10 with a corner at 9 gives 9, rounded up to
		// 10; base 10 with a corner at 13 gives 13, rounded down to 12. Water-based buildings keep
		// their fixed height.
		if (!hasWaterBasedRequirement)
		{
			if (safeHeight < resultHeight)
			{
				resultHeight = safeHeight;
				if (doesRequireModulus2)
				{
					if (resultHeight % 2 == 1) resultHeight += 1;
				}
			}
			else if (maxSafeHeight > resultHeight)
			{
				resultHeight = maxSafeHeight;
				if (doesRequireModulus2)
				{
					if (resultHeight % 2 == 1) resultHeight -= 1;
				}
			}
			else if(doesRequireModulus2 && resultHeight % 2 == 1)
			{
				resultHeight += 1;
			}
		}


		//Auto-adjust tiles using resultHeight as reference
		var autoAdjustLayersCount = autoAdjustLayers.Count;
		// Default auto-adjust layers are re-levelled to the reconciled height plus their own
		// offset; verification is bypassed for layers flagged so or when even heights are
		// required.
		while (autoAdjustLayersCount-- > 0)
		{
			var autoAdjustLayer = autoAdjustLayers[autoAdjustLayersCount];

			for (int cornerIndex = 0; cornerIndex < 4; cornerIndex++)
			{
				autoAdjustLayer.SetTileHeight(BuildingBaseOffset.AutoAdjustType.DEFAULT, resultHeight + autoAdjustLayer.tempHeightOffsetAdjust, isTemp, autoAdjustLayer.tempIsBypassVerify || doesRequireModulus2);
			}
		}

		// The flag tile's entrance corners are set last so they meet the final building height.
		flagFloorTileLayer.SetCornerHeight(player, edgeAH, resultHeight, isTemp, true, ref resultAffectedLayers);
		flagFloorTileLayer.SetCornerHeight(player, edgeBH, resultHeight, isTemp, true, ref resultAffectedLayers);
		FloorTileLayer.UnlockChange();

		var resultAffectedLayersCount = resultAffectedLayers.Count;

		if (!isTemp)
		{
			for (i = 0; i < resultAffectedLayersCount; ++i)
			{
				resultAffectedLayers[i].ConfirmUpperHeights(true);
			}
		}

		for (i = 0; i < resultAffectedLayersCount; ++i)
		{
			resultAffectedLayers[i].OnChanged(FloorTileLayerRender.RefreshTypes.TERRAIN);
		}

		// Sorting runs after every height change and refresh, so each tile's layer order reflects
		// the new heights.
		for (i = 0; i < resultAffectedLayersCount; ++i)
		{
			resultAffectedLayers[i].parentTile.SortLayers();
		}
	}

	/// <summary>
	/// Returns true, and stores cornerHeight as the preferred height, only when the neighbour in
	/// dir exists and refuses to move the given corner to that height; a missing neighbour returns
	/// false.
	/// </summary>
	private bool CalculateRequiredCornerHeight(FloorTileLayer flagFloorTileLayer, FloorIntVector2 dir, int corner, int cornerHeight, ref int flagTilePreferredHeight)
	{
		tempLayer = flagFloorTileLayer.GetNeighbour(dir);
		if (tempLayer != null)
		{

			if (!tempLayer.CanSetToHeight(corner, cornerHeight, false))
			{
				flagTilePreferredHeight = cornerHeight;
				return true;
			}
		}

		return false;

	}

	

	/// <summary>
	/// Can track be deployed without causing altering the level of any terrain tiles?
	/// </summary>
	public bool CanAdjustHeightForTrack(Player player, TrackInfo trackInfo, int proposedHeight, FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, ref ValidityResult validityResult)
	{
		// Fills validityResult.layerAdjustments with the planned changes, then checks each one;
		// the first failure sets validityResult.type and returns false.
		GetLayerAdjustmentsForTrack(player, validityResult.layerAdjustments, trackInfo, proposedHeight, mainBaseLayer, rotation);

		var adjustmentsCount = validityResult.layerAdjustments.Count;
		while (adjustmentsCount-- > 0)
		{
			var adjustment = validityResult.layerAdjustments[adjustmentsCount];

			// Adjustments flagged to bypass verification are skipped entirely.
			if (!adjustment.isBypassVerify)
			{
				if (adjustment.cornerIndex == -1)
				{
					//regular verification of all corners (as per buildings)
					for (int i = 0; i < 4; i++)
					{
						int steepDelta = 0;
						
						int actualHeight = 0;
						// A non-negative height means one height for the whole tile; otherwise
						// each corner has its own target in heightCorners.
						if (adjustment.height >= 0)
						{
							steepDelta = adjustment.layer.origHeightData[i] - adjustment.height;
							actualHeight = adjustment.height;
						}
						else
						{
							steepDelta = adjustment.layer.origHeightData[i] - adjustment.heightCorners[i];
							actualHeight = adjustment.heightCorners[i];
						}

						// Any corner at or below sea level rejects the track.
						if (actualHeight <= seaLevel)
						{
							validityResult.type = ValidityResultType.Below_Water;
							validityResult.coord = adjustment.layer.coord;
							return false;
						}

						if (steepDelta < 0) steepDelta = -steepDelta;
						// E.g. an original corner of 20 with a target of 14 and maxTrackSlope 4
						// gives a delta of 6, which fails.
						if (steepDelta > maxTrackSlope)
						{
							if (adjustment.height >= 0)
							{
								validityResult.type = ValidityResultType.Track_Too_High;
							}
							else
							{
								validityResult.type = ValidityResultType.Track_Too_Low;
							}

							validityResult.coord = adjustment.layer.coord;
							return false;
						}

						// For tiles carrying roads or paths, every path neighbour must accept the
						// corner change, or the track would break the route.
						if (adjustment.layer.HasAnyLandRoutes())
						{
							
							bool isInvalid = false;

							List<FloorTileLayer> landLayerNeighbours = ReusableData.GetLayerList();
							adjustment.layer.GetPathNeighbours(landLayerNeighbours);
							
							foreach (FloorTileLayer layerNeighbour in landLayerNeighbours)
							{
								FloorIntVector2 diff = layerNeighbour.coord - adjustment.layer.coord;

								var neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(adjustment.cornerIndex, diff);
								
								if (!layerNeighbour.CanAdjustCornerHeight(player, neighbourCornerIndex, adjustment.height))
								{
									validityResult.type = ValidityResultType.Track_Would_Break_Road;
									isInvalid = true;
									break;
								}
							}
							
							ReusableData.Release(landLayerNeighbours);

							if (isInvalid)
							{
								return false;
							}
						}
					}
				}
				else
				{
					// A single-corner adjustment on a routed tile is compared with whole-tile
					// adjustments planned for its path neighbours: too large a height gap, or a
					// corner that cannot move to the neighbour's planned height, rejects the
					// track.
					if (adjustment.layer.HasAnyLandRoutes())
					{
						
						List<FloorTileLayer> landLayerNeighbours = ReusableData.GetLayerList();
						adjustment.layer.GetPathNeighbours(landLayerNeighbours);

						bool hasFound = false;

						foreach (FloorTileLayer layerNeighbour in landLayerNeighbours)
						{
							foreach (FloorTileLayerAdjustment secondAdjustment in validityResult.layerAdjustments)
							{
								if (secondAdjustment.cornerIndex == -1 && secondAdjustment.layer == layerNeighbour)
								{
									FloorIntVector2 diff = secondAdjustment.layer.coord - adjustment.layer.coord;

									var neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(adjustment.cornerIndex, diff);

									if (secondAdjustment.cornerIndex == -1)
									{
										int steepDelta = adjustment.layer.upperHeightData[adjustment.cornerIndex] - secondAdjustment.heightCorners[neighbourCornerIndex];
										if (steepDelta < 0) steepDelta = -steepDelta;
										if (steepDelta >= maxNeighbourCornerAdjust)
										{
											hasFound = true;
											break;
										}
									}

									if (!adjustment.layer.CanAdjustCornerHeight(player, adjustment.cornerIndex, secondAdjustment.heightCorners[neighbourCornerIndex]))
									{
										hasFound = true;
										validityResult.type = ValidityResultType.Track_Would_Break_Road;
										break;
									}
								}
							}

							if (hasFound)
							{
								break;
							}
						}

						ReusableData.Release(landLayerNeighbours);

						if (hasFound)
						{
							// Whichever type was set inside the loop, a failure here is reported
							// as Cannot_Adjust_Tiles with this layer's coordinate.
							validityResult.type = ValidityResultType.Cannot_Adjust_Tiles;
							validityResult.coord = adjustment.layer.coord;
							return false;
						}

					}
				}
			}
		}


		return true;

	}
	
	/// <summary>
	/// Works out the height a building would sit at, records every corner and tile change it needs
	/// in validityResult.layerAdjustments, and returns false when the entrance cannot be matched, a
	/// change would touch a road bridge, or a tile would become too steep.
	/// </summary>
	public bool CanAdjustHeightForBuilding(Player player, 
		BuildingInfo buildingInfo, 
		FloorTileLayer useFloorTileLayer, 
		FloorIntVector2 buildRotation, 
		bool isFlipped,
		int userHeightOffset, 
		List<FloorTileLayerDirections> matchTrackLayerDirs, 
		Building matchBuilding, 
		ref ValidityResult validityResult)
	{
		// The two corner indices on the entrance edge for this rotation.
		int[] _arrEntranceCornerIndexes = FloorIntVector2.GetEntranceCornerIndicesFromRotation(buildRotation);

		int resultHeight;

		int edgeATileAh = -1;
		int edgeBTileBh = -1;
		int edgeATileAl = 0;
		int edgeBTileBl = 0;

		var entranceLayers = ReusableData.GetLayerList();

		// Without custom entrances the flag layer is the only entrance and its entrance corners
		// give the low estimates.
		if (buildingInfo.customEntranceDirections.Count == 0)
		{
			edgeATileAl = useFloorTileLayer.upperHeightData[_arrEntranceCornerIndexes[0]];
			edgeBTileBl = useFloorTileLayer.upperHeightData[_arrEntranceCornerIndexes[1]];
			entranceLayers.Add(useFloorTileLayer);
		}
		else
		{
			foreach (var entranceDirection in buildingInfo.customEntranceDirections)
			{
				// Entries whose coord.x is int.MinValue are skipped.
				if (entranceDirection.coord.x != int.MinValue)
				{
					FloorIntVector2 entranceCoord = entranceDirection.coord + entranceDirection.dir;
					if (isFlipped) entranceCoord.Flip();
					entranceCoord.Rotate(buildRotation.ToRotationInt());

					FloorTile tile = GetFloorTile(useFloorTileLayer.coord + entranceCoord);
					if (tile != null)
					{
						var layer = tile.GetLandLayer();
						entranceLayers.Add(layer);
					}
				}

			}

			// Only the first entrance layer supplies the low estimates.
			if (entranceLayers.Count > 0)
			{
				edgeATileAl = entranceLayers[0].upperHeightData[_arrEntranceCornerIndexes[0]];
				edgeBTileBl = entranceLayers[0].upperHeightData[_arrEntranceCornerIndexes[1]];
			}
		}

		var hasBridgeToCompare = false;
		foreach (var entranceLayer in entranceLayers)
		{
			for (int k = 0; k < 2; k++)
			{
				// k = 0 looks one quarter turn one way and k = 1 the other way (rotation 3, that
				// is -1), so both sides of the entrance are checked.
				var kKey = k == 0 ? 1 : -1;

				var dir = FloorIntVector2.Rotate(buildRotation, kKey > 0 ? kKey : 4 + kKey);
				var neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(_arrEntranceCornerIndexes[k], dir);

				if (entranceLayer != null)
				{
					Building _building;
					// Three cases pin an edge height to an existing corner: a building on the
					// entrance layer that uses the flag layer as its entrance, a building behind
					// the entrance layer that uses it as an entrance, or a road bridge whose
					// entrances include it.
					if (entranceLayer.HasOccupier<Building>(out _building))
					{
						if (_building.occupierData.IsEntranceLayer(useFloorTileLayer))
						{
							if (k == 0)
							{
								edgeATileAh = entranceLayer.upperHeightData[neighbourCornerIndex];
							}
							else
							{
								edgeBTileBh = entranceLayer.upperHeightData[neighbourCornerIndex];
							}
						}
					}

					var neighbourFloorTile = Game.instance.floorData.GetFloorTile(entranceLayer.coord - dir);
					if (neighbourFloorTile != null)
					{
						var neighbourFloorTileLayer = neighbourFloorTile.GetLandLayer();
						if (neighbourFloorTileLayer != null && neighbourFloorTileLayer.HasOccupier<Building>(out _building))
						{
							if (_building.occupierData.IsEntranceLayer(entranceLayer))
							{
								if (k == 0)
								{
									edgeATileAh = entranceLayer.upperHeightData[neighbourCornerIndex];
								}
								else
								{
									edgeBTileBh = entranceLayer.upperHeightData[neighbourCornerIndex];
								}
							}
						}

						FloorTileLayer bridgeLayer;
						if (neighbourFloorTile.TryGetLayer(FloorTileLayer.Type.ROAD_BRIDGE, out bridgeLayer) 
							|| neighbourFloorTile.TryGetLayer(FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION, out bridgeLayer))
						{
							RoadBridgeSegment roadBridgeSegment;
							if (bridgeLayer.TryGetSoftOccupier(out roadBridgeSegment))
							{
								if (roadBridgeSegment.parentRoadBridge.entranceLayers.Contains(entranceLayer))
								{
									if (k == 0)
									{
										edgeATileAh = entranceLayer.upperHeightData[neighbourCornerIndex];
									}
									else
									{
										edgeBTileBh = entranceLayer.upperHeightData[neighbourCornerIndex];
									}

									hasBridgeToCompare = true;
								}
							}

						}
					}



				}
			}
		}

		// With nothing pinned, the lower of the two low estimates is used; otherwise the higher
		// pinned corner, an unset one being -1.
		if (edgeATileAh == -1 && edgeBTileBh == -1)
		{
			resultHeight = Mathf.Min(edgeATileAl, edgeBTileBl);
		}
		else
		{
			resultHeight = Mathf.Max(edgeATileAh, edgeBTileBh);
		}


		if (resultHeight >= 255) userHeightOffset -= 1;


		validityResult.resultHeight = resultHeight;
		validityResult.resultHeight += userHeightOffset;


		// The height is always kept at least one unit above sea level.
		if (validityResult.resultHeight <= seaLevel)
		{
			validityResult.resultHeight = seaLevel + 1;
		}

		if (buildingInfo.doesHeightRequireModulus2)
		{
			if (validityResult.resultHeight % 2 == 1) validityResult.resultHeight += 1;
		}

		if (buildingInfo.doesHeightRequireModulus2)
		{
			// Even-height buildings are rounded up and kept at least four units above sea level;
			// with seaLevel 10, a result of 11 becomes 12 and is then raised to 14.
			if (validityResult.resultHeight < seaLevel + 4) validityResult.resultHeight = seaLevel + 4;
		}

		// resultHeight is reused as an in/out value: -1 unless a bridge pinned the height, and
		// GetLayerAdjustmentsForBuilding may replace it with a height required by the footprint.
		resultHeight = -1;
		if (hasBridgeToCompare)
		{
			resultHeight = validityResult.resultHeight;
		}

		GetLayerAdjustmentsForBuilding(player, validityResult.layerAdjustments, buildingInfo, useFloorTileLayer, buildRotation, isFlipped, matchTrackLayerDirs, matchBuilding, validityResult.resultHeight, ref resultHeight);

		if (resultHeight > -1)
		{
			validityResult.resultHeight = resultHeight;
		}

		// A required height of odd parity cannot be rounded for an even-height building, so
		// placement fails.
		if (buildingInfo.doesHeightRequireModulus2)
		{
			if (validityResult.resultHeight % 2 == 1)
			{
				ReusableData.Release(entranceLayers);
				return false;
			}
		}

		//verify each tile
		var canSetCornerHeightsAtAll = entranceLayers.Count == 0;

		foreach (var entranceLayer in entranceLayers)
		{
			CanSetCornerHeightForBuildingEntrance(
				player,
				entranceLayer,
				_arrEntranceCornerIndexes[0],
				validityResult.resultHeight,
				buildRotation,
				1,
				0, validityResult.layerAdjustments);

			CanSetCornerHeightForBuildingEntrance(
				player,
				entranceLayer,
				_arrEntranceCornerIndexes[1],
				validityResult.resultHeight,
				buildRotation,
				-1,
				0, validityResult.layerAdjustments);

			// Both sides must succeed; && skips the second side when the first fails.
			if (CanSetCornerHeightForBuildingEntrance(
				player,
				entranceLayer,
				_arrEntranceCornerIndexes[0], 
				validityResult.resultHeight, 
				buildRotation, 
				1,
				0, validityResult.layerAdjustments)
				&& CanSetCornerHeightForBuildingEntrance(
					player, 
					entranceLayer, 
					_arrEntranceCornerIndexes[1], 
					validityResult.resultHeight, 
					buildRotation, 
					-1, 
					0,
					validityResult.layerAdjustments))
			{
				canSetCornerHeightsAtAll = true;
			}
		}

		ReusableData.Release(entranceLayers);

		if (!canSetCornerHeightsAtAll)
		{
			Debug.LogFormat("!canSetCornerHeightsAtAll");
			//Can set height at all? (Is it possible to set other level, otherwise creates a wall)
			return false;
		}

		// Every adjustment receives its final target: the building height plus its own offset.
		var lcount = validityResult.layerAdjustments.Count;
		while (lcount-- > 0)
		{
			validityResult.layerAdjustments[lcount].height = validityResult.resultHeight + validityResult.layerAdjustments[lcount].heightOffset;
		}

		lcount = validityResult.layerAdjustments.Count;
		while (lcount-- > 0)
		{
			var adjustment = validityResult.layerAdjustments[lcount];
			// Whole-tile adjustments next to a road bridge or bridge under construction are
			// refused.
			if (adjustment.cornerIndex == -1)
			{
				foreach (var direction in FloorIntVector2.directions)
				{
					var layer = adjustment.layer.GetNeighbour(direction);
					if (layer != null)
					{
						if (layer.type == FloorTileLayer.Type.ROAD_BRIDGE || layer.type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION)
						{
							validityResult.type = ValidityResultType.Cannot_Adjust_Tiles;
							return false;
						}
					}
				}
			}

			// E.g. an original corner of 18 against a target of 12 with maxBuildingSlope 4 is a
			// delta of 6 and fails with Too_Steep.
			if (adjustment.shouldVerifySteepness)
			{
				if (adjustment.cornerIndex == -1)
				{
					//regular verification of all corners (as per buildings)
					for (int j = 0; j < 4; j++)
					{
						int delta = adjustment.layer.origHeightData[j] - adjustment.height;
						if (delta < 0) delta = -delta;
						if (delta > maxBuildingSlope)
						{
							validityResult.type = ValidityResultType.Too_Steep;
							return false;
						}
					}
				}
				else
				{
					int delta = adjustment.layer.origHeightData[adjustment.cornerIndex] - adjustment.height;
					if (delta < 0) delta = -delta;
					if (delta > maxBuildingSlope)
					{
						validityResult.type = ValidityResultType.Too_Steep;
						return false;
					}
				}
			}
		}



		return true;

	}

	/// <summary>
	/// Adds one whole-tile adjustment per footprint tile not requiring water, plus corner
	/// adjustments for listed sides and for neighbours outside the footprint. A footprint
	/// requirement can fix the building height, returned through buildingRequiredHeight.
	/// </summary>
	private void GetLayerAdjustmentsForBuilding(
		Player player,
		List<FloorTileLayerAdjustment> existingLayerAdjustments,
		BuildingInfo buildingInfo,
		FloorTileLayer useFloorTileLayer,
		FloorIntVector2 buildRotation, bool isFlipped,
		List<FloorTileLayerDirections> matchTracks,
		Building matchBuilding,
		int entranceFlagHeight,
		ref int buildingRequiredHeight)
	{
		// The shared hash collects the flag layer and every footprint land layer, so neighbour
		// propagation below skips the building's own tiles.
		ReusableData.tempLayerHash.Clear();
		ReusableData.tempLayerHash.Add(useFloorTileLayer);

		bool hasT = false;

		var useFloorTileLayerCoord = useFloorTileLayer.coord + FloorIntVector2.Reverse(buildRotation);

		var baseOffsetCount = buildingInfo.baseOffsets.Count;

		for (int j = 0; j < baseOffsetCount; j++)
		{
			var baseOffset = buildingInfo.baseOffsets[j];
			FloorIntVector2 baseOffsetC = baseOffset.coord;

			if (isFlipped) baseOffsetC.Flip();

			baseOffsetC.Rotate(buildRotation.ToRotationInt());
			baseOffsetC -= buildRotation;

			var landLayer = GetLandLayer(useFloorTileLayer.coord + baseOffsetC);


			ReusableData.tempLayerHash.Add(landLayer);

			foreach (var require in baseOffset.requirements)
			{
				// A water requirement fixes the height one unit above the water surface on that
				// tile.
				if (require.type == Requirement.Type.Terrain_Type && require.targetId == (int)Requirement.TerrainType.WATER)
				{
					var offset = useFloorTileLayer.coord + FloorIntVector2.Rotate(baseOffset.coord, buildRotation);
					var waterLayer = GetTopWaterLayer(useFloorTileLayer.coord + baseOffsetC);

					if (waterLayer != null)
					{
						hasT = true;
						entranceFlagHeight = buildingRequiredHeight = waterLayer.topHeight + 1;
						break;
					}
				}
				// This requirement fixes the height at the land layer's lowHeight, but never lower
				// than two units above sea level.
				if(require.type == Requirement.Type.Mountain_Mine_Occupier && require.targetId == 255 && landLayer != null)
				{
					hasT = true;
					entranceFlagHeight = buildingRequiredHeight = landLayer.lowHeight;
					if(entranceFlagHeight <= seaLevel)
					{
						entranceFlagHeight = buildingRequiredHeight = seaLevel + 2;
					}
					break;
				}
			}

			// A platform offset on a standard track whose rotation matches one of the requested
			// directions fixes the height two units above that track.
			if (baseOffset.isPlatformTrack)
			{
				if (matchTracks != null)
				{
					foreach (var matchTrack in matchTracks)
					{
						if (landLayer == matchTrack.layer)
						{
							Track _track;
							if (landLayer.HasOccupier<Track>(out _track) && _track.typeId == TrackID.STANDARD && matchTrack.dirHash.Contains(_track.occupierData.rotation))
							{
								hasT = true;
								entranceFlagHeight = buildingRequiredHeight = landLayer.avgUpperHeight + 2;
								break;
							}
						}
					}
				}
			}
		}

		// A building to match takes precedence, since it is applied after every footprint offset.
		if (matchBuilding != null)
		{
			hasT = true;
			entranceFlagHeight = buildingRequiredHeight = matchBuilding.occupierData.mainBaseLayer.avgUpperHeight;
		}

		var checkEntranceLayers = ReusableData.GetLayerList();

		for (int j = 0; j < baseOffsetCount; j++)
		{
			var baseOffset = buildingInfo.baseOffsets[j];

			var hasWaterRequire = false;

			foreach (var require in baseOffset.requirements)
			{
				if (require.type == Requirement.Type.Terrain_Type && require.targetId == (int)Requirement.TerrainType.WATER)
				{
					hasWaterRequire = true;
				}
			}

			if (!hasWaterRequire)
			{
				var baseOffsetC = baseOffset.coord;
				if (isFlipped) baseOffsetC.Flip();

				baseOffsetC.Rotate(buildRotation.ToRotationInt());
				baseOffsetC -= buildRotation;

				var landLayer = GetLandLayer(useFloorTileLayer.coord + baseOffsetC);

				FloorTileLayerAdjustment adjustment = ReusableData.GetLayerAdjustment();
				adjustment.player = player;
				adjustment.layer = landLayer;
				adjustment.isFlipped = isFlipped;
				adjustment.rotation = buildRotation;

				foreach (var inaccessibleDirection in baseOffset.inaccessibleDirections)
				{
					adjustment.inaccessibleDirections.Add(inaccessibleDirection);
				}
				adjustment.autoAdjustType = baseOffset.autoAdjustType;
				// Whole-tile adjustments bypass the per-corner verification; steepness is still
				// checked later unless the tile is fully under water or the offset opts out.
				adjustment.isBypassVerify = true;
				adjustment.heightOffset = baseOffset.heightOffset;
				adjustment.shouldVerifySteepness = !landLayer.IsFullyBelowWater() && !baseOffset.isBypassSteepnessCheck;
				existingLayerAdjustments.Add(adjustment);


				var isCheckTileEntrance = false;

				// Without custom entrances the origin offset is the entrance tile; otherwise any
				// offset equal to a custom entrance's coord plus dir counts.
				if (buildingInfo.customEntranceDirections.Count == 0)
				{
					isCheckTileEntrance = baseOffset.coord.Is(0, 0);
				}
				else
				{
					foreach (var entranceDirection in buildingInfo.customEntranceDirections)
					{
						if (entranceDirection.coord + entranceDirection.dir == baseOffset.coord)
						{
							isCheckTileEntrance = true;
							break;
						}
					}
				}

				if (!hasT)
				{
					if (isCheckTileEntrance)
					{
						checkEntranceLayers.Clear();
						checkEntranceLayers.Add(GetLandLayer(landLayer.coord + FloorIntVector2.Rotate(buildRotation, 1)));
						checkEntranceLayers.Add(GetLandLayer(landLayer.coord + FloorIntVector2.Rotate(buildRotation, 3)));

						var checkEntranceLayersCount = checkEntranceLayers.Count;

						while (checkEntranceLayersCount-- > 0)
						{
							tempLayer = checkEntranceLayers[checkEntranceLayersCount];

							Building building;
							if (tempLayer != null && tempLayer.HasOccupier<Building>(out building))
							{
								// With no height fixed yet, an adjacent building sharing this
								// rotation whose main base layer sits beside the entrance supplies
								// its lowHeight, so the two align.
								if (building.occupierData.mainBaseLayer == tempLayer && building.occupierData.rotation == buildRotation && buildingRequiredHeight == -1)
								{
									buildingRequiredHeight = tempLayer.lowHeight;
								}
							}
						}
					}
				}

				// Neighbour tiles on the listed sides get corner adjustments on the corners facing
				// this tile, if those tiles are unoccupied.
				var sidesToAdjustCount = baseOffset.sidesToAdjust.Count;
				while (sidesToAdjustCount-- > 0)
				{
					var sideToAdjust = baseOffset.sidesToAdjust[sidesToAdjustCount];
					sideToAdjust.Rotate(buildRotation.ToRotationInt());
					var tempLayer = GetLandLayer(landLayer.coord + sideToAdjust);

					if (tempLayer != null && tempLayer.occupier == null)
					{
						ReusableData.tempIntList.Clear();
						sideToAdjust.GetNeighbourCornersFromDirection(ReusableData.tempIntList);
						foreach (int cornerIndex in ReusableData.tempIntList)
						{
							FloorTileLayerAdjustment secondAdjustment = ReusableData.GetLayerAdjustment();
							secondAdjustment.player = player;
							secondAdjustment.layer = tempLayer;
							secondAdjustment.cornerIndex = cornerIndex;
							secondAdjustment.heightOffset = baseOffset.heightOffset;
							secondAdjustment.isDoNeighbours = true;
							secondAdjustment.isBypassVerify = baseOffset.isBypassVerify;
							existingLayerAdjustments.Add(secondAdjustment);
						}
					}
				}

				// For each outside neighbour, both entrance corners are propagated at the entrance
				// flag height; a side's adjustments are kept only if its whole walk succeeds, and
				// otherwise they are returned to the pool.
				if (!baseOffset.isBypassVerify)
				{
					foreach (var direction in FloorIntVector2.directions)
					{
						var dir = FloorIntVector2.Rotate(direction, buildRotation.ToRotationInt());

						var neighbourLayer = GetLandLayer(landLayer.coord + dir);
						if (neighbourLayer != null)
						{
							if (ReusableData.tempLayerHash.Contains(neighbourLayer))
							{
								//skip, ignored
							}
							else
							{
								var neighbourCornerIndexes = FloorIntVector2.GetEntranceCornerIndicesFromRotation(dir);
								ReusableData.tempLayerAdjustments.Clear();
								
								
								if (TrySetCornerHeightsForBuildingAdjustments(
									player,
									ReusableData.tempLayerHash,
									neighbourLayer,
									neighbourCornerIndexes[0],
									entranceFlagHeight,
									dir,
									1,
									0,
									ReusableData.tempLayerAdjustments))
								{
									foreach (var neighbourDatum in ReusableData.tempLayerAdjustments)
									{
										existingLayerAdjustments.Add(neighbourDatum);
									}
								}
								else
								{
									var tempLayerAdjustmentsCount = ReusableData.tempLayerAdjustments.Count;
									while (tempLayerAdjustmentsCount-- > 0)
									{
										ReusableData.tempLayerAdjustments[tempLayerAdjustmentsCount].Release();
									}
								}

								ReusableData.tempLayerAdjustments.Clear();
								
								if (TrySetCornerHeightsForBuildingAdjustments(
										player,
										ReusableData.tempLayerHash,
										neighbourLayer,
										neighbourCornerIndexes[1],
										entranceFlagHeight,										
										dir,
										-1,
										0,
										ReusableData.tempLayerAdjustments))
								{
									foreach (var neighbourDatum in ReusableData.tempLayerAdjustments)
									{
										existingLayerAdjustments.Add(neighbourDatum);
									}
								}
								else
								{
									var tempLayerAdjustmentsCount = ReusableData.tempLayerAdjustments.Count;
									while (tempLayerAdjustmentsCount-- > 0)
									{
										ReusableData.tempLayerAdjustments[tempLayerAdjustmentsCount].Release();
									}
								}
							}
						}
					}
				}
			}
		}
		ReusableData.Release(checkEntranceLayers);
	}

	/// <summary>
	/// Builds the adjustment list for a track: a per-corner target for each unoccupied footprint
	/// tile, plus corner adjustments pulling neighbouring land up to the proposed height.
	/// </summary>
	public void GetLayerAdjustmentsForTrack(Player player, List<FloorTileLayerAdjustment> existingLayerAdjustments, TrackInfo trackInfo, int proposedHeight, FloorTileLayer mainBaseFloorTileLayer, FloorIntVector2 rotation)
	{
		// The flag-free footprint hash stops neighbour propagation from adding adjustments to the
		// track's own tiles.
		ReusableData.tempLayerHash.Clear();
		ReusableData.tempLayerHash.Add(mainBaseFloorTileLayer);

		var mainBaseFloorTileLayerCoord = mainBaseFloorTileLayer.coord;

		for (int j = 0; j < trackInfo.baseOffsets.Count; j++)
		{
			var offset = trackInfo.baseOffsets[j].coord;
			offset.Rotate(rotation.ToRotationInt());
			var floorTileLayer = GetLandLayer(mainBaseFloorTileLayer.coord + offset);
			ReusableData.tempLayerHash.Add(floorTileLayer);
		}

		for (int j = 0; j < trackInfo.baseOffsets.Count; j++)
		{
			TrackBaseOffset baseOffset = trackInfo.baseOffsets[j];
			var offset = baseOffset.coord;

			offset.Rotate(rotation.ToRotationInt());

			var landLayer = GetLandLayer(mainBaseFloorTileLayer.coord + offset);

			FloorTileLayerAdjustment adjustment = ReusableData.GetLayerAdjustment();
			adjustment.player = player;
			adjustment.layer = landLayer;
			adjustment.rotation = rotation;

			adjustment.isBypassVerify = false;

			int[] edgePoints = new int[4];

			if (landLayer != null && landLayer.occupier == null)
			{
				for (int k = 0; k < 4; k++)
				{
					int heightChange = baseOffset.heightChanges[k];

					// Local corner k is mapped to world corner kk by reversing the rotation, the
					// same mapping used by AdjustTerrainForDeployingTrack.
					var kk = FloorIntVector2.AdvanceCornerIndex(k, FloorIntVector2.Reverse(rotation).ToAltRotationInt());

					adjustment.heightCorners[kk] = proposedHeight + heightChange;
				}

				//check all neighbours of landLayer
				foreach (FloorIntVector2 dir in FloorIntVector2.directions)
				{
					var dir2 = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

					var neighbourLayer = GetLandLayer(landLayer.coord + dir2);
					if (neighbourLayer != null)
					{
						// Only neighbours the track stands at or above, and that are not below
						// water, are pulled to match.
						if (proposedHeight >= neighbourLayer.lowHeight && !neighbourLayer.IsBelowWater())
						{
							//to match up with track
							var neighbourCornerIndexes = FloorIntVector2.GetEntranceCornerIndicesFromRotation(dir2);
							ReusableData.tempLayerAdjustments.Clear();
							// Corner adjustments from this walk go straight into
							// existingLayerAdjustments, including those gathered before a walk
							// that ends up returning false.
							if (TrySetCornerHeightsForBuildingAdjustments(
									player,
									ReusableData.tempLayerHash,
									neighbourLayer,
									neighbourCornerIndexes[0],
									proposedHeight,
									dir2,
									1,
									0,
									existingLayerAdjustments))
							{
								foreach (var data in ReusableData.tempLayerAdjustments)
								{
									existingLayerAdjustments.Add(data);
								}
							}

							ReusableData.tempLayerAdjustments.Clear();
							if (TrySetCornerHeightsForBuildingAdjustments(
									player,
									ReusableData.tempLayerHash,
									neighbourLayer,
									neighbourCornerIndexes[1],
									proposedHeight,
									dir2,
									-1,
									0,
									existingLayerAdjustments))
							{

								foreach (var data in ReusableData.tempLayerAdjustments)
								{
									existingLayerAdjustments.Add(data);
								}
							}
						}
					}
				}


				// Only unoccupied footprint tiles get an adjustment in the list.
				existingLayerAdjustments.Add(adjustment);
			}
		}
	}


	/// <summary>
	/// Records an entrance adjustment for the corner, then walks to the neighbour one quarter turn
	/// away and recurses. Each step turns the direction once more, so the walk circles the shared
	/// corner point and visits the other tiles touching it; the corner index is translated so it
	/// names the same point in each tile.
	/// </summary>
	private bool CanSetCornerHeightForBuildingEntrance(Player player, FloorTileLayer layer, int cornerIndex, int requiredHeight, FloorIntVector2 sourceDirection, int rotationDirection, int totalRotationChecks, List<FloorTileLayerAdjustment> layerAdjustments)
	{
		FloorTileLayerAdjustment data = ReusableData.GetLayerAdjustment();
		data.player = player;
		data.layer = layer;
		data.cornerIndex = cornerIndex;
		data.height = requiredHeight;
		data.isEntrance = true;

		// The adjustment is recorded before any check, so it stays in the list even when this call
		// returns false.
		layerAdjustments.Add(data);

		FloorIntVector2 selectedDir = FloorIntVector2.Rotate(sourceDirection, rotationDirection > 0 ? rotationDirection : 4 + rotationDirection);

		FloorTileLayer neighbourLayer = layer.GetNeighbour(selectedDir);

		int neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(cornerIndex, selectedDir);

		// No neighbour, or a neighbour already at the height, needs nothing further.
		if (neighbourLayer == null || neighbourLayer.upperHeightData[neighbourCornerIndex] == requiredHeight)
		{
			return true;
		}

		// An occupied neighbour other than a flag ends the walk; it fails only when that building
		// uses this layer as its entrance.
		if (neighbourLayer.occupier != null)
		{
			if (neighbourLayer.occupier.type != EntityInfo.Type.FLAG)
			{
				if (neighbourLayer.occupier.type == EntityInfo.Type.BUILDING)
				{
					if ((neighbourLayer.occupier as Building).occupierData.IsEntranceLayer(layer))
					{
						return false;
					}
				}

				return true;
			}
		}

		// A flag or empty tile with routes fails if changing its corner would move its other
		// corners too.
		if (neighbourLayer.HasAnyLandRoutes() && neighbourLayer.WouldCornerHeightChangeOtherCorners(neighbourCornerIndex, requiredHeight))
		{
			return false;
		}


		// Recursion stops once totalRotationChecks exceeds 2, so starting from 0 the walk reaches
		// at most three further tiles.
		if (totalRotationChecks <= 2 && !CanSetCornerHeightForBuildingEntrance(player, neighbourLayer, neighbourCornerIndex, requiredHeight, selectedDir, rotationDirection, totalRotationChecks + 1, layerAdjustments))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Walks around a corner point like CanSetCornerHeightForBuildingEntrance, adding an adjustment
	/// for each tile whose corner differs and can move on its own. Invalid tiles are skipped rather
	/// than reported, and every path returns true.
	/// </summary>
	public bool TrySetCornerHeights(Player player, FloorTileLayer fromLayer, FloorTileLayer toLayer, int fromCornerIndex, int toCornerIndex, int requiredHeight, FloorIntVector2 sourceDirection, int rotationDirection, int totalRotationChecks, List<FloorTileLayerAdjustment> layerAdjustments)
	{
		FloorIntVector2 selectedDir = FloorIntVector2.Rotate(sourceDirection, rotationDirection > 0 ? rotationDirection : 4 + rotationDirection);

		int neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(toCornerIndex, selectedDir);

		FloorTileLayer neighbourLayer = GetLandLayer(toLayer.coord + selectedDir);



		// Tiles already at the height, or whose corner cannot move alone, add nothing but the walk
		// continues.
		if (requiredHeight != toLayer.upperHeightData[toCornerIndex] && !toLayer.WouldCornerHeightChangeOtherCorners(toCornerIndex, requiredHeight))
		{
			var isValid = true;

			if (toLayer.occupier != null)
			{
				// A flagged tile is invalid if an adjacent building uses it as an entrance, or if
				// a path neighbour's shared corner would drag its other corners.
				if (toLayer.occupier.type == EntityInfo.Type.FLAG)
				{
					if (neighbourLayer != null && neighbourLayer.occupier != null && neighbourLayer.occupier.type == EntityInfo.Type.BUILDING)
					{
						if ((neighbourLayer.occupier as Building).occupierData.IsEntranceLayer(toLayer))
						{
							isValid = false;
						}
					}
					else if (fromLayer != null && fromLayer.occupier != null && fromLayer.occupier.type == EntityInfo.Type.BUILDING)
					{

						if ((fromLayer.occupier as Building).occupierData.IsEntranceLayer(toLayer))
						{
							isValid = false;
						}
					}

					if (neighbourLayer != null && toLayer.HasPathNeighbour(selectedDir))
					{
						if (neighbourLayer.WouldCornerHeightChangeOtherCorners(neighbourCornerIndex, requiredHeight))
						{
							isValid = false;
						}
					}
					else if (fromLayer != null)
					{
						if (toLayer.HasPathNeighbour(sourceDirection))
						{
							if (fromLayer.WouldCornerHeightChangeOtherCorners(fromCornerIndex, requiredHeight))
							{
								isValid = false;
							}
						}
					}
				}
				else if(toLayer.occupier is not Tree && toLayer.occupier is not Mountain)
				{
					isValid = false;
				}
			}
			else
			{
				// An unoccupied tile with a land route gets the same entrance and path checks as a
				// flagged tile.
				if(toLayer.landRouteTypeId != LandRouteID._None)
				{
					if (neighbourLayer != null && neighbourLayer.occupier != null && neighbourLayer.occupier.type == EntityInfo.Type.BUILDING)
					{
						if ((neighbourLayer.occupier as Building).occupierData.IsEntranceLayer(toLayer))
						{
							isValid = false;
						}
					}
					else if (fromLayer != null && fromLayer.occupier != null && fromLayer.occupier.type == EntityInfo.Type.BUILDING)
					{

						if ((fromLayer.occupier as Building).occupierData.IsEntranceLayer(toLayer))
						{
							isValid = false;
						}
					}

					if (neighbourLayer != null && toLayer.HasPathNeighbour(selectedDir))
					{
						if (neighbourLayer.WouldCornerHeightChangeOtherCorners(neighbourCornerIndex, requiredHeight))
						{
							isValid = false;
						}
					}
					else if (fromLayer != null)
					{
						if (toLayer.HasPathNeighbour(sourceDirection))
						{
							if (fromLayer.WouldCornerHeightChangeOtherCorners(fromCornerIndex, requiredHeight))
							{
								isValid = false;
							}
						}
					}
				}
			}

			if(isValid)
			{
				Debug.Log("______ YEP CORNER ADJUST! - toLayer:" + toLayer.coord + ", toCornerIndex:" + toCornerIndex + ", requiredH:" + requiredHeight);
					FloorTileLayerAdjustment data = ReusableData.GetLayerAdjustment();
				data.player = player;
				data.layer = toLayer;
				data.cornerIndex = toCornerIndex;
				data.height = requiredHeight;
				layerAdjustments.Add(data);
			}
		}

		if (neighbourLayer == null)
		{
			return true;
		}
		else
		{
			if (totalRotationChecks > 2)
			{
				return true;
			}

			return TrySetCornerHeights(player, toLayer, neighbourLayer, toCornerIndex, neighbourCornerIndex, requiredHeight, selectedDir, rotationDirection, totalRotationChecks + 1, layerAdjustments);

		}

	}

	/// <summary>
	/// Same corner walk, but it returns false as soon as any visited tile cannot move the corner
	/// without moving others, and it only records changes outside the building footprint.
	/// </summary>
	private bool TrySetCornerHeightsForBuildingAdjustments(Player player, HashSet<FloorTileLayer> buildingBaseLayerHash, FloorTileLayer layer, int cornerIndex, int requiredHeight, FloorIntVector2 sourceDirection, int rotationDirection, int totalRotationChecks, List<FloorTileLayerAdjustment> layerAdjustments)
	{
		if (layer.WouldCornerHeightChangeOtherCorners(cornerIndex, requiredHeight))
		{
			return false;
		}

		if (!buildingBaseLayerHash.Contains(layer))
		{
			// Only empty, flagged, tree-covered or mountain tiles, excluding natural resource
			// mines, get an adjustment; others are passed over but the walk continues.
			if (layer.occupier == null || layer.occupier.type == EntityInfo.Type.FLAG || layer.occupier is Tree
				|| (layer.occupier is Mountain && !(layer.occupier is MountainNaturalResourceMine)))
			{
				FloorTileLayerAdjustment data = ReusableData.GetLayerAdjustment();
				data.player = player;
				data.layer = layer;
				data.cornerIndex = cornerIndex;
				data.height = requiredHeight;
				data.isEntrance = false;
				layerAdjustments.Add(data);
			}
		}


		FloorIntVector2 selectedDir = FloorIntVector2.Rotate(sourceDirection, rotationDirection > 0 ? rotationDirection : 4 + rotationDirection);


		int neighbourCornerIndex = FloorIntVector2.GetNeighbouringCornerIndexByDirection(cornerIndex, selectedDir);
		FloorTileLayer neighbourLayer = layer.GetNeighbour(selectedDir);
		if (neighbourLayer == null)
		{
			return true;
		}
		// Starting from 0, this allows at most three recursive steps.
		if (totalRotationChecks > 2)
		{
			return true;
		}
		return TrySetCornerHeightsForBuildingAdjustments(player, buildingBaseLayerHash, neighbourLayer, neighbourCornerIndex, requiredHeight, selectedDir, rotationDirection, totalRotationChecks + 1, layerAdjustments);

	}

	/// <summary>
	/// Reports only the result; any error detail goes into a shared scratch error in ReusableData.
	/// </summary>
	public bool IsValidPathWaypoint(FloorTileLayer floorTileLayer)
	{
		return IsValidRoadWaypoint(floorTileLayer, ref ReusableData.tempFloorTileLayerLandRoutePlacementError);
	}
	/// <summary>
	/// A null layer, a bridge layer, a layer already carrying a road, or one refused by
	/// CanPlaceLandRoute is invalid.
	/// </summary>
	public bool IsValidRoadWaypoint(FloorTileLayer floorTileLayer, ref FloorTileLayerLandRoutePlacementError error)
	{
		if (floorTileLayer == null)
			return false;

		if (floorTileLayer.type == FloorTileLayer.Type.BRIDGE)
			return false;

		if (floorTileLayer.roads.Count > 0)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.AlreadyRoad;
			return false;
		}

		if (!floorTileLayer.CanPlaceLandRoute(ref error))
			return false;

		return true;
	}

	/// <summary>
	/// Checks run in order and the first failure sets error.type; a null layer returns false
	/// without setting an error.
	/// </summary>
	public bool IsValidRoadStartLayer(Player player, FloorTileLayer floorTileLayer, ref FloorTileLayerLandRoutePlacementError error)
	{
		//Inherits the WaypointCondition

		if (floorTileLayer == null)
			return false;

		if (floorTileLayer.parentTile.owner != player)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.OutsideTerritory;
			return false;
		}

		// A start needs an existing flag or harbour/train station entrance unless the player has a
		// free road post placement.
		if(!player.hasFreeRoadPostPlacement && floorTileLayer.flag == null && !floorTileLayer.IsEntranceToHarbourOrTrainStation() && !floorTileLayer.IsEntranceToHarbourOrTrainStation())
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.NoExistingRoadPost;
			return false;
		}

		// A road tile may only be started from at its flag.
		if (floorTileLayer.landRouteTypeId.IsRoad() && floorTileLayer.flag == null)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.NotRoadPost;
			return false;
		}

		if(floorTileLayer.occupier != null && floorTileLayer.occupier.type != EntityInfo.Type.FLAG)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.Occupied;
			error.entity = floorTileLayer.occupier;
			return false;
		}

		if(floorTileLayer.IsPreparedOccupied())
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.Occupied;
			return false;
		}

		if (!floorTileLayer.CanPlaceLandRoute(ref error))
			return false;

		return true;
	}

	/// <summary>
	/// An end tile may be an existing road only at its flag; ownership and CanPlaceLandRoute still
	/// apply.
	/// </summary>
	public bool IsValidRoadEndLayer(Player player, FloorTileLayer floorTileLayer, ref FloorTileLayerLandRoutePlacementError error)
	{
		//inherits the WaypointCondition

		if (floorTileLayer == null)
			return false;

		if (floorTileLayer.parentTile.owner != player)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.OutsideTerritory;
			return false;
		}

		if (floorTileLayer.landRouteTypeId.IsRoad() && floorTileLayer.flag == null)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.InvalidRoadComplete;
			return false;
		}

		if (!floorTileLayer.CanPlaceLandRoute(ref error))
			return false;

		return true;
	}

	public bool IsValidPathStartLayer(Player player, FloorTileLayer floorTileLayer, TerritoryOwnershipRequirementType territoryOwnershipRequirementType, ref FloorTileLayerLandRoutePlacementError error)
	{
		//inherits the WaypointCondition

		return IsValidPathStartEndLayer(player, floorTileLayer, territoryOwnershipRequirementType, ref error);
	}

	public bool IsValidPathStartEndLayer(Player player, FloorTileLayer floorTileLayer, TerritoryOwnershipRequirementType territoryOwnershipRequirementType, ref FloorTileLayerLandRoutePlacementError error)
	{
		if (floorTileLayer == null)
			return false;

		// Ownership is checked only when the requirement is PlayerOwned; other requirement types
		// accept any owner.
		if(territoryOwnershipRequirementType == TerritoryOwnershipRequirementType.PlayerOwned)
		{
			if(floorTileLayer.parentTile.owner != player)
			{
				error.type = FloorTileLayerLandRoutePlacementError.Type.OutsideTerritory;
				return false;
			}
		}


		if (floorTileLayer.maxSlope > maxPathSlope)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.TooSteep;
			return false;
		}
		if (floorTileLayer.upperHeightLeeway < unitHeightLeewayNeeded)
		{
			error.type = FloorTileLayerLandRoutePlacementError.Type.NoRoom;
			return false;
		}



		if (!floorTileLayer.CanEndPath(ref error))
			return false;

		return true;
	}

	public bool ValidatePathEndPoint(FloorTileLayer floorTileLayer)
	{
		if (floorTileLayer == null)
			return false;

		return floorTileLayer.CanEndPath(ref ReusableData.tempFloorTileLayerLandRoutePlacementError);
	}

	/// <summary>
	/// Scans a (2·radius+1)-square around coord, e.g. radius 2 covers 25 tiles, clipped to the
	/// grid. Every layer of each tile owned by owner is returned.
	/// </summary>
	public List<FloorTileLayer> GetFloorTileLayersInRadius(FloorIntVector2 coord, int radius, Player owner)
	{
		List<FloorTileLayer> floorTileLayers = new List<FloorTileLayer>();


		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				FloorTile tile = GetFloorTile(coord.x + i, coord.y + j);
				if (tile != null)
				{
					if (tile.owner != owner)
						continue;

					int layerCount = tile.layers.Count;
					for (int k = 0; k < layerCount; k++)
					{
						floorTileLayers.Add(tile.layers[k]);
					}
				}
			}
		}

		return floorTileLayers;
	}

	/// <summary>
	/// Same square scan without an owner filter; an occupier is added once per layer it occupies,
	/// with no de-duplication.
	/// </summary>
	public List<Entity> GetEntitiesInRadius(FloorIntVector2 coord, int radius)
	{
		List<Entity> entities = new List<Entity>();

		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				FloorTile tile = GetFloorTile(coord.x + i, coord.y + j);
				if (tile != null)
				{

					int layerCount = tile.layers.Count;
					for (int k = 0; k < layerCount; k++)
					{
						if (tile.layers[k].occupier != null)
						{
							entities.Add(tile.layers[k].occupier);
						}
					}
				}
			}
		}

		return entities;
	}


	/// <summary>
	/// A layer counts as empty only with no occupier, no reservation and no roads.
	/// </summary>
	public List<FloorTileLayer> FindEmptySpace(List<FloorTileLayer> searchableEntities)
	{
		List<FloorTileLayer> entities = new List<FloorTileLayer>();

		int count = searchableEntities.Count;
		for (int i = 0; i < count; i++)
		{
			FloorTileLayer tile = searchableEntities[i];

			if (tile.occupier == null && tile.reservedOccupierData == null && tile.GetRoadCount() == 0)
			{
				entities.Add(tile);
			}
		}

		return entities;
	}

	public List<FloorTileLayer> FindEmptyFloorTileLayersInRadius(FloorIntVector2 pos, int radius, Player owner)
	{
		return FindEmptySpace(GetFloorTileLayersInRadius(pos, radius, owner));
	}

	/// <summary>
	/// Depth-first flood fill through neighbours occupied by a bridge; the hash stops revisits. The
	/// starting layer is added only if reached again through a neighbour.
	/// </summary>
	public void FindAllBridgeLayers(HashSet<FloorTileLayer> foundLayers, FloorTileLayer currentFloorTileLayer)
	{
		List<FloorTileLayer> neighbourLayer = currentFloorTileLayer.GetNeighbours();

		for (int i = 0; i < neighbourLayer.Count; i++)
		{
			FloorTileLayer nextLayer = neighbourLayer[i];

			if (nextLayer.occupier != null && nextLayer.occupier.type == EntityInfo.Type.BRIDGE && !foundLayers.Contains(nextLayer))
			{
				foundLayers.Add(nextLayer);
				FindAllBridgeLayers(foundLayers, nextLayer);
			}
		}
	}

	//ISerialisable
	public int Serialise(byte[] buffer, int offset)
	{
		// Tiles are gathered in x-major order into a shared reusable list, which is cleared again
		// before returning.
		List<FloorTile> tilesList = ReusableData.floorDataSerialiseFloorTiles; tilesList.Clear();
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				tilesList.Add(tiles[x, y]);
			}
		}

		// The count comes first, then each tile's coordinates and data, so Deserialise can place
		// tiles by coordinate rather than by order.
		offset = DataEncoder.Encode(tilesList.Count, buffer, offset);
		int count = tilesList.Count;
		for (int i = 0; i < count; i++)
		{
			FloorTile tile = tilesList[i];
			offset = DataEncoder.Encode(tile.coord.x, buffer, offset);
			offset = DataEncoder.Encode(tile.coord.y, buffer, offset);
			offset = tilesList[i].Serialise(buffer, offset);
		}

		//Land-mass AFTER floor tile (due to layers being needed first by the Deserialised
		offset = DataEncoder.EncodeList<FloorLandMass>(landMasses, buffer, offset);
		// Land masses and boundaries follow the tiles, matching the order Deserialise reads them.
		offset = DataEncoder.EncodeList<TerrainHeightBoundary>(layerHeightBoundaries, buffer, offset);

		tilesList.Clear();
		return offset;
	}

	/// <summary>
	/// Reads the tiles into the existing grid, so OnCreation must already have allocated it at the
	/// saved size except for old saves handled below.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		int length;
		loadedFloorTiles.Clear();

		offset = DataEncoder.Decode(out length, buffer, offset);

		// For saves with bundle version 856 or lower, the terrain size is inferred from the tile
		// count, e.g. 57600 tiles means 240 by 240, and the grid is allocated here; other counts
		// leave the current grid as is.
		if (Game.instance.currentBundleVersion <= 856)
		{
			if (length == 300 * 300) //terrain size 300
			{
				Game.instance.settings.terrainSize = 300;
				OnCreation(Game.instance.settings.terrainSize);
			}
			else if (length == 240 * 240) //terrain size 240
			{
				Game.instance.settings.terrainSize = 240;
				OnCreation(Game.instance.settings.terrainSize);
			}
			else if (length == 160 * 160) //terrain size 160
			{
				Game.instance.settings.terrainSize = 160;
				OnCreation(Game.instance.settings.terrainSize);
			}

		}

		for (int i = 0; i < length; i++)
		{
			int x = 0;
			int y = 0;
			offset = DataEncoder.Decode(out x, buffer, offset);
			offset = DataEncoder.Decode(out y, buffer, offset);
			// Each tile's stored coordinates pick the grid cell, so the coordinates must lie
			// within the allocated grid.
			offset = tiles[x, y].Deserialise(buffer, offset);
			loadedFloorTiles.Add(tiles[x, y]);
		}

		// Land masses exist only in saves with bundle version 252 or later; older saves keep the
		// current list.
		if (Game.instance.currentBundleVersion >= 252)
		{
			//Land-mass AFTER floor tile (due to layers being needed first by the Deserialised
			offset = DataEncoder.DecodeList<FloorLandMass>(out landMasses, buffer, offset);
		}

		// Height boundaries are read only from bundle version 1121 on and when
		// isWeird1164CustomScenarioBug is false; otherwise the list built by OnCreation stays.
		if (Game.instance.currentBundleVersion >= 1121 && !SaveGameManager.isWeird1164CustomScenarioBug)
		{
			offset = DataEncoder.DecodeList<TerrainHeightBoundary>(out layerHeightBoundaries, buffer, offset);
		}

		return offset;
	}
}
