/*
 * Builds a procedural map for one floor: Perlin-noise heights on a grid of shared tile corners,
 * then land and water masses found by flood fill, then shore rocks and fish, deep-sea content,
 * surface deposits and mountain mines, tree clusters, runestones and player start positions, with
 * the heights finally written back to the floor tiles. Generate runs these stages in a fixed
 * order, and all of them share the tileDatas grid and the landmass and water-mass lists. Later
 * stages read the occupiers, hasRock, hasMountainMine and isFreeReserved flags left by earlier
 * ones, so reordering them changes what can be placed. Randomness comes from Unity's Random seeded
 * with settings.seed, plus an XXHash seeded per landmass. GenerateEntities reads the same fields
 * and must run after Generate to turn the recorded occupiers into game entities.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Map generator that records what goes on each tile in TerrainGenTileData first, and creates real
/// flora, resources and water content only in GenerateEntities.
/// </summary>
public class TerrainGen15 : TerrainGen
{
	// Private

	private TerrainGenTileData[,] tileDatas;
	/// <summary>
	/// Sum of playable tiles over all landmasses from the most recent CalculateLandMasses pass. It
	/// is the range for the weighted landmass pick in GenerateNaturalResources and the base for the
	/// runestone counts.
	/// </summary>
	private int totalPlayableTiles;
	/// <summary>
	/// Sum of all water-mass tiles from the latest pass. Zero makes GenerateSeaFishingLocations
	/// return early.
	/// </summary>
	private int totalWaterTiles;

	/// <summary>
	/// Rock palette chosen by biome in Generate. Every shore rock, mountain rock and mountain mine
	/// takes a random colour from it.
	/// </summary>
	private ColourRange currentColourRange;
	/// <summary>
	/// Reset to 0 on each CalculateLandMasses pass, so landmass ids start at 1. A tile landMassId
	/// of 0 means not yet assigned.
	/// </summary>
	private int currentLandMassId = 0;
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	/// <summary>
	/// Appended to by every CalculateLandMasses pass. Runestone placement draws random tiles from
	/// it.
	/// </summary>
	private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();

	/// <summary>
	/// Not reset in CalculateLandMasses, so water-mass ids from the second pass continue after
	/// those of the first.
	/// </summary>
	private int currentWaterMassId = 0;
	private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
	private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();

	/// <summary>
	/// Holds the surface deposit total per resource first, and is then overwritten with the number
	/// of mountain mines per resource in the second half of GenerateNaturalResources.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Per-resource scale for surface deposit totals, filled from the active spec. Resources
	/// missing from it use 1.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Extra allowance added to the upper bound of the mine count; only STONE and COAL get an
	/// entry.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Per-resource scale for how many units one surface patch may hold. Missing resources are
	/// given 1 before use, so the indexer lookup during drawing always finds a key.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Only GAME mode gets player starting locations.
	/// </summary>
	private Game.Mode gameMode;
	// #NewFloorSize
	private int width;
	private int height;
	private FloorTile[,] floorTiles;
	private MapGenerationSettings settings;
	private int seed;
	/// <summary>
	/// Reseeded with seed + landmass id before each landmass's first rock segment length is drawn,
	/// so that length depends only on the seed and the id.
	/// </summary>
	private XXHash xxHash;

	/// <summary>
	/// Equals 30, so one unit of Perlin input spans 30 tiles for the base layer. The other layers
	/// divide it further or multiply it to get finer or coarser noise.
	/// </summary>
	private double perlinScaleFactor = 30000d / 1000d;

	// Methods

	public void Generate( FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode )
	{
		// All stages read these fields, so they must be set before any stage runs.
		this.settings = settings;

		this.width = floorData.width;
		this.height = floorData.height;
		this.gameMode = gameMode;
		floorTiles = floorData.tiles;
		seed = settings.seed;
		// Every later Random call comes from this seed. The same settings give the same map only
		// as long as the stages and their calls to Random stay in the same order.
		Random.InitState( seed );
		xxHash = new XXHash( settings.seed );

		// terrain height bands


		floorData.layerHeightBoundaries.Clear();
		// Finds the biome entry whose id matches the settings. With no match the boundary list
		// stays empty after the Clear above.
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find( ( BiomeDataInfo _biome ) =>
		{
			return _biome.biomeId == settings.biomeType;
		} );
		if ( biomeDataInfo != null )
		{
			foreach ( TerrainHeightBoundary terrainHeightBoundary in biomeDataInfo.terrainHeightBoundaries )
			{
				// A boundary flagged addSeaHeight is relative to sea level, so FloorData.seaLevel
				// is added to it before it is stored. For example, a height of 5 becomes seaLevel
				// + 5.
				TerrainHeightBoundary clone = terrainHeightBoundary;
				if ( clone.addSeaHeight )
				{
					clone.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add( clone );
			}
		}


		// color schemes
		if ( settings.rockHeightBands.Count > 0 )
		{
			// These are static fields, so the band applies to every TerrainGenTileData. Only the
			// first rock band from the settings is used.
			TerrainGenTileData.mountainMin = settings.rockHeightBands[0].min;
			TerrainGenTileData.mountainMax = settings.rockHeightBands[0].max;
		}
		else
		{
			// Fallback mountain band when the settings define no rock bands.
			TerrainGenTileData.mountainMin = 23;
			TerrainGenTileData.mountainMax = 28;
		}

		// One extra column and row, because the height loop writes the corner at (x, y) for x up
		// to width and y up to height.
		tileDatas = new TerrainGenTileData[width + 1, height + 1];

		// Biomes other than Desert and Snow use the same ROCK_5 palette as Default.
		switch ( settings.biomeType )
		{
			case BiomeId.Default:
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
				break;
			case BiomeId.Desert:
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];
				break;
			case BiomeId.Snow:
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];
				break;
			default:
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
				break;
		}

		// Order matters: rocks and fish mark hasRock and occupiers, deep-sea content avoids
		// occupied tiles, mines avoid rocks and deposits, trees and runestones take what is left,
		// start locations clear space around the HQ, and ConfirmHeights pushes the final corner
		// heights.
		GenerateTerrain();
		DecorateTerrainAndGenerateFish();
		GenerateSeaFishingLocations();
		GenerateNaturalResources();
		GenerateTrees();
		GenerateRunestones();
		GenerateStartingLocations();
		ConfirmHeights();
	}

	private void GenerateTerrain()
	{
		// Defaults for when the active spec has no entry for the chosen water amount. A higher
		// baseHeight raises the whole map, so less of it falls below sea level.
		int baseHeight = 100;
		float heightFactor = 70f;

		var waterAmountTypeSpec = CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict;
		if ( waterAmountTypeSpec != null &&
			waterAmountTypeSpec.TryGetValue( settings.waterAmountType, out var waterSpec ) )
		{
			baseHeight = waterSpec.baseHeight;
			heightFactor = waterSpec.heightRange;
		}
		Debug.LogFormat( "baseHeight: {0}", baseHeight );
		Debug.LogFormat( "heightFactor: {0}", heightFactor );

		// Creates every tile with four empty corner heights before any height is written, because
		// the next loop writes into neighbouring tiles.
		for ( int x = 0; x < width + 1; x++ )
		{
			for ( int y = 0; y < height + 1; y++ )
			{
				tileDatas[x, y] = new TerrainGenTileData() { coord = new FloorIntVector2( x, y ), heightData = new int[4] };
			}
		}
		for ( int x = 0; x < width + 1; x++ )
		{
			for ( int y = 0; y < height + 1; y++ )
			{
				// base
				double pxf = ((seed % 10000) + x) / perlinScaleFactor;
				double pyf = ((seed % 10000) + y) / perlinScaleFactor;
				int h0 = Mathf.FloorToInt( Mathf.PerlinNoise( ( float )pxf, ( float )pyf ) * heightFactor );
				// local
				pxf = ((seed % 11111) + x) / ( perlinScaleFactor * 2.5d );
				pyf = ((seed % 11111) + y) / ( perlinScaleFactor * 2.5d );
				int h1 = Mathf.FloorToInt( ( Mathf.PerlinNoise( ( float )pxf, ( float )pyf ) - 0.5f ) * ( heightFactor * 2f ) );
				// friction (for rough terrains)
				pxf = ((seed % 9999) + x) / ( perlinScaleFactor * 0.4f );
				pyf = ((seed % 9999) + y) / ( perlinScaleFactor * 0.4f );
				float f = Mathf.PerlinNoise( ( float )pxf, ( float )pyf );
				int h2 = Mathf.FloorToInt( ( Mathf.PerlinNoise( ( float )pxf, ( float )pyf ) - 0.5f ) * ( heightFactor * 0.6f ) );
				// combine
				int height = baseHeight + h0 + h2 + h1;
				// Complex algorithm scales the land below and above sea level seperately
				int sea = FloorData.seaLevel;
				// Land above sea level is stretched so that a raw height of sea + 60 maps to 130.
				// For example, sea + 30 gives a ratio of 0.5 and becomes sea + (130 - sea) × 0.5.
				// Heights at or below sea level are left as they are.
				int max = 130;
				int maxLandHeight = 60;
				if ( height > sea )
				{
					float ratio = (height - sea) / ( float )maxLandHeight;
					height = Mathf.FloorToInt( sea + ( max - sea ) * ratio );
				}

				// Peaks above 115 get four times their excess: a height of 120 becomes 120 + 15 =
				// 135, which makes the tall terrain steep.
				if ( height > 115 )
				{
					height += Mathf.FloorToInt( ( height - 115 ) * 3f );
				}

				// Grid vertex (x, y) is corner 2 of tile (x, y), corner 3 of tile (x - 1, y),
				// corner 0 of tile (x, y - 1) and corner 1 of tile (x - 1, y - 1). Writing all
				// four keeps neighbouring tiles' shared corners equal, so no seams appear.
				tileDatas[x, y].heightData[2] = height;
				if ( x > 0 )
				{
					tileDatas[x - 1, y].heightData[3] = height;
				}
				if ( y > 0 )
				{
					tileDatas[x, y - 1].heightData[0] = height;
				}
				if ( x > 0 && y > 0 )
				{
					tileDatas[x - 1, y - 1].heightData[1] = height;
				}
			}
		}

		// The first pass groups tiles into masses so that ProcessLandMassLandGroups can work per
		// landmass. The second pass clears the tile ids and builds the masses again from the
		// resulting heights.
		CalculateLandMasses( 0 );
		ProcessLandMassLandGroups();

		CalculateLandMasses( 1 );

		// SMOOTH for LOW heights
		for ( int x = 1; x < width; x++ )
		{
			// Starts at column 1 and stops before width and height, the same range that
			// CalculateLandMasses covers.
			for ( int y = 0; y < height; y++ )
			{
				tileDatas[x, y].ProcessLowHeight();
			}
		}

		int shoreTileCount = 0;
		foreach ( TerrainGenLandMass landMass in landMasses )
		{
			shoreTileCount += landMass.shoreTiles.Count;
			// Each landmass is finalised only after the last low-height pass over the tiles.
			landMass.Finalise();
		}
	}

	private void DecorateTerrainAndGenerateFish()
	{
		// Fraction of the map under water. For example, 4000 water tiles on a 100 × 100 map give
		// 0.4. It scales the fish amount below.
		float waterRatio = totalWaterTiles / ( float )( width * height );
		// A default-constructed spec is used when the active spec has no entry for the chosen fish
		// amount.
		MapGenerationSpec.FishAmountTypeSpec spec = new MapGenerationSpec.FishAmountTypeSpec(); // #code_null_check
		if ( CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null )
		{
			if ( CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue( settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec ) )
			{
				spec = foundSpec;
			}
		}
		foreach ( TerrainGenLandMass landMass in landMasses )
		{
			// Only landmasses whose shoreline is longer than shoreLimit get shore rocks and rock
			// fish. Mountain tiles further down get rocks on every landmass.
			if ( landMass.shoreTiles.Count > spec.shoreLimit )
			{
				// Shore length times the multiplier, clamped to 1..5. For example, 300 shore tiles
				// × 0.01 gives 3. It scales the lengths of the rock and fish segments.
				int rockFormationSize = Mathf.RoundToInt( landMass.shoreTiles.Count * spec.shoreTileMultiplier );
				if ( rockFormationSize > 5 )
				{
					rockFormationSize = 5;
				}
				if ( rockFormationSize < 1 )
				{
					rockFormationSize = 1;
				}
				int rockFishAmount = Random.Range( spec.fishAllocationMinAmount, spec.fishAllocationMaxAmount );
				// The base amount from Unity's integer Range (maximum excluded) is multiplied by
				// the floored shore-to-water factor. With 300 shore tiles and a ratio of 0.4, 300
				// / 32 = 9.375 floors to 9, so a base of 3 becomes 27. A factor below 1 yields 0
				// fish.
				rockFishAmount = Mathf.FloorToInt( rockFishAmount * Mathf.FloorToInt( landMass.shoreTiles.Count / ( 80f * waterRatio ) ) );
				xxHash.SetSeed( seed + landMass.id );
				// The first rock segment covers 20..30 × rockFormationSize shore tiles; with size
				// 3 that is 60..89.
				int rockSegmentSafetyCount = xxHash.Range( 20 * rockFormationSize, 30 * rockFormationSize );

				int rockFishStartOffset = 0;
				int schoolSize = 0;
				int schoolCount = 0;
				bool isRockFormation = true;
				// Walks the shore list from its end and alternates between rock segments, which
				// mark tiles with rocks, and water segments, where fish schools may be drawn.
				// schoolCount counts the tiles walked in the current segment.
				for ( int i = landMass.shoreTiles.Count; i-- > 0; )
				{
					schoolCount++;
					if ( isRockFormation )
					{
						TerrainGenTileData tileData = landMass.shoreTiles[i];
						tileData.hasRock = true;
						// A rock occupies a 2 × 2 block, so the three neighbours at +x, +y and
						// +x+y are marked too. The extra column and row in tileDatas keep these
						// indices inside the array.
						tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
						tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
						tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
						tileData.AddOccupier(
						 new TerrainGenOccupierFlora()
						 {
							 floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							 offsetZ = Random.Range( -20f, -30f ),
							 subRotation = Random.Range( 0f, 360f ),
							 color = ResourceSingleton<GameColours>.Instance.GetRandomColor( currentColourRange )
						 } );
					}
					else
					{

						// A school is drawn when the step count in this segment reaches the
						// offset. The offset then moves forward by a random step, so one water
						// segment can hold several schools.
						if ( rockFishStartOffset == schoolCount )
						{
							// rockFishAmount is passed by ref, so each school drawn reduces the
							// remaining fish budget for this landmass.
							FloorTileLayerPathfinder.ProcessTerrainGenDrawFish( width, schoolSize, ref rockFishAmount, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH );


							rockFishStartOffset += UnityEngine.Random.Range( spec.shoalStartOffsetMinAmount, spec.shoalStartOffsetMaxAmount );
						}
					}
					rockSegmentSafetyCount--;
					// When the segment counter runs out, the step count resets and the kind of
					// segment flips.
					if ( rockSegmentSafetyCount == 0 )
					{
						schoolCount = 0;
						// toggle back and forth rock and school segments
						isRockFormation = !isRockFormation;
						if ( isRockFormation )
						{
							// Rock segments after the first one are 20..50 × size long, drawn from
							// Unity Random and not from the hash.
							rockSegmentSafetyCount = Random.Range( 20 * rockFormationSize, 50 * rockFormationSize );
						}
						else
						{
							// Water segments are 15..40 × size long. A school size and start
							// offset are drawn only while fish budget remains.
							rockSegmentSafetyCount = Random.Range( 15 * rockFormationSize, 40 * rockFormationSize );
							if ( rockFishAmount > 0 )
							{
								schoolSize = Random.Range( spec.shoalSizeMinAmount, spec.shoalSizeMaxAmount );
								int autoSchoolStartOffsetMin = 6;
								// A school must start at least 6 steps into the segment and end at
								// least 6 before the segment's end or the last shore tile,
								// whichever comes first. For example, a segment of 60 with i = 100
								// gives a maximum of 54; with a multiplier of 0.5 the offset is
								// drawn from 6..29. If there is no room, the school size is set to
								// 0.
								int autoSchoolStartOffsetMax = Mathf.Min( rockSegmentSafetyCount, i ) - 6;
								if ( autoSchoolStartOffsetMin < autoSchoolStartOffsetMax )
								{
									rockFishStartOffset = Random.Range( autoSchoolStartOffsetMin, autoSchoolStartOffsetMin + Mathf.RoundToInt( ( autoSchoolStartOffsetMax - autoSchoolStartOffsetMin ) * spec.shoalStartOffsetMultiplier ) );
								}
								else
								{
									schoolSize = 0;
								}
							}
						}
					}
				}
			}
			// Every mountain tile of each landmass gets a tall rock and marks its 2 × 2 block as
			// rock, whatever the shore length.
			foreach ( TerrainGenTileData tileData in landMass.mountainTiles )
			{
				tileData.hasRock = true;
				tileData.AddOccupier(
						 new TerrainGenOccupierFlora()
						 {
							 floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							 offsetZ = Random.Range( -20f, -30f ),
							 subRotation = Random.Range( 0f, 360f ),
							 color = ResourceSingleton<GameColours>.Instance.GetRandomColor( currentColourRange )
						 } );
				tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
				tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
				tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
			}
		}
	}

	private void GenerateSeaFishingLocations()
	{
		// Deep-sea content is placed only when the codex has an available fishing station
		// building.
		bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists( ( BuildingInfo buildingInfo ) =>
		{
			return buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable;
		} );
		Debug.LogFormat( "hasFishingStation: {0}", hasFishingStation );

		if ( !hasFishingStation )
		{
			return;
		}
		if ( totalWaterTiles == 0 )
		{
			return;
		}
		// get locations
		List<TerrainGenWaterContentSpec> waterContentSpecs = new List<TerrainGenWaterContentSpec>();
		MapGenerationSpec.FishAmountTypeSpec spec = new MapGenerationSpec.FishAmountTypeSpec(); // #code_null_check
		if ( CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null )
		{
			if ( CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue( settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec ) )
			{
				spec = foundSpec;
			}
		}
		// Draws one amount per content type from the spec's min..max, with the maximum excluded
		// because these are integers. No entries means nothing to place.
		if ( spec.deepSeaWaterContentMinMaxDict != null )
		{
			foreach ( KeyValuePair<WaterContentID, MapGenerationIntMinMax> kvp in spec.deepSeaWaterContentMinMaxDict )
			{
				waterContentSpecs.Add( new TerrainGenWaterContentSpec() { waterContentTypeId = kvp.Key, amount = UnityEngine.Random.Range( kvp.Value.min, kvp.Value.max ) } );
			}
		}
		if ( waterContentSpecs.Count == 0 )
		{
			return;
		}
		List<TerrainGenWaterMassWeighting> waterMassWeightings = new List<TerrainGenWaterMassWeighting>();
		foreach ( TerrainGenWaterMass waterMass in waterMasses )
		{
			// Only water masses with at least 10 deep-sea tiles can host content. Each entry's
			// weighting is its deep-sea tile count.
			if ( waterMass.deepSeaTiles.Count >= 10 )
			{
				waterMassWeightings.Add( new TerrainGenWaterMassWeighting() { waterMass = waterMass, weighting = waterMass.deepSeaTiles.Count } );
			}
		}
		if ( waterMassWeightings.Count == 0 )
		{
			return;
		}
		foreach ( TerrainGenWaterContentSpec waterContentSpec in waterContentSpecs )
		{
			WaterContentInfo waterContentInfo = waterContentSpec.waterContentTypeId.ToInfo();
			// At most 30 placement rounds per content type, with up to 30 tile picks in each. Any
			// amount left when the rounds run out is never placed.
			int safetyCount1 = 30;
			while ( waterContentSpec.amount > 0 && safetyCount1-- > 0 )
			{
				// Picks a water mass entry through GetWeightingEntry on the weighted list.
				TerrainGenWaterMassWeighting weightingEntry = waterMassWeightings.GetWeightingEntry();
				int safetyCount2 = 30;
				while ( safetyCount2-- > 0 )
				{
					int index = UnityEngine.Random.Range( 0, weightingEntry.waterMass.deepSeaTiles.Count );
					TerrainGenTileData tileData = weightingEntry.waterMass.deepSeaTiles[index];
					// A candidate must have no occupiers of its own before its surroundings are
					// checked.
					if ( tileData.occupiers == null ||
					tileData.occupiers.Count <= 0 )
					{
						// must be no occupiers of any type within two tile radius
						bool badLocation = false;
						// Rejects the candidate if any tile 2 or 4 steps away in any direction has
						// occupiers. Offsets off the map are skipped by TryGetTileData.
						foreach ( FloorIntVector2 dir in FloorIntVector2.allDirections )
						{
							FloorIntVector2 checkCoord = tileData.coord + ( dir * 2 );
							if ( TryGetTileData( checkCoord, out var checkTileData ) )
							{
								if ( checkTileData.occupiers != null &&
								checkTileData.occupiers.Count > 0 )
								{
									badLocation = true;
									break;
								}
							}

							checkCoord = tileData.coord + ( dir * 4 );
							if ( TryGetTileData( checkCoord, out var checkTileData_1 ) )
							{
								if ( checkTileData_1.occupiers != null &&
								checkTileData_1.occupiers.Count > 0 )
								{
									badLocation = true;
									break;
								}
							}
						}
						if ( !badLocation )
						{
							// random placement rotation
							FloorIntVector2 rotation = FloorIntVector2.directions[UnityEngine.Random.Range( 0, 3 )];
							TerrainGenOccupierWaterContent waterContentOccupier = new TerrainGenOccupierWaterContent() { coord = tileData.coord, rotation = rotation, waterContentTypeId = waterContentSpec.waterContentTypeId };
							bool rotationFound = true;
							// Every rotated footprint offset must land inside width × height,
							// otherwise this pick is dropped and another tile is tried.
							foreach ( WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets )
							{
								FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( baseOffset.coord, rotation.ToRotationInt() );
								FloorIntVector2 checkCoord = tileData.coord + currBaseOffsetCoord;
								if ( checkCoord.x < 0 || checkCoord.x >= width || checkCoord.y < 0 || checkCoord.y >= height )
								{
									// position failed
									rotationFound = false;
									break;
								}
							}

							if ( rotationFound )
							{
								// Places the content on the anchor tile and a sub-occupier on each
								// footprint tile, so later checks for free tiles treat the whole
								// footprint as taken. Then one unit of the amount is used up and
								// the next pick starts a new round.
								tileData.AddOccupier( waterContentOccupier );
								// add occupiers of tiles for base offsets
								foreach ( WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets )
								{
									FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( baseOffset.coord, rotation.ToRotationInt() );
									FloorIntVector2 coord = tileData.coord + currBaseOffsetCoord;
									TerrainGenTileData baseOffsetTileData = tileDatas[coord.x, coord.y];
									baseOffsetTileData.AddOccupier( new TerrainGenOccupierSubOccupier() );
								}
								waterContentSpec.amount--;
								break;
							}
						}
					}
				}
			}
		}
	}

	private void GenerateNaturalResources()
	{
		// min max tuples for amount of resource
		int amountMinBase = 200;
		int amountMaxBase = 350;
		switch ( settings.naturalResourceAmountType )
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				amountMinBase = 100;
				amountMaxBase = 180;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				amountMinBase = 150;
				amountMaxBase = 250;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				amountMinBase = 350;
				amountMaxBase = 500;
				break;
		}
		// With no landmasses there is nowhere to put deposits or mines, so both steps are skipped.
		if ( landMasses.Count == 0 )
		{
			return;
		}
		// Copies both surface multipliers from the active spec. Resources missing from the spec
		// fall back to 1 below.
		if ( CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null )
		{
			foreach ( KeyValuePair<NaturalResourceID, MapGenerationSpec.NaturalResourceSpec> kvp in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict )
			{
				naturalResourceMultiplierDict[kvp.Key] = kvp.Value.surfaceMultiplier;
				naturalResourceSurfaceDensityMultiplierDict[kvp.Key] = kvp.Value.surfaceDensityMultiplier;
			}
		}
		foreach ( NaturalResourceID resourceType in Game.instance.codex.GetNaturalResourceTypeIds() )
		{
			float naturalResourceMultiplier = 1f;
			if ( naturalResourceMultiplierDict.TryGetValue( resourceType, out var spec ) )
			{
				naturalResourceMultiplier = spec;
			}
			if ( !naturalResourceSurfaceDensityMultiplierDict.ContainsKey( resourceType ) )
			{
				naturalResourceSurfaceDensityMultiplierDict[resourceType] = 1f;
			}
			// For example, Few with a multiplier of 1.5 gives Random.Range(150, 270), so 150..269
			// units in total for that resource.
			naturalResourceAmountDict[resourceType] = Random.Range( Mathf.FloorToInt( amountMinBase * naturalResourceMultiplier ), Mathf.FloorToInt( amountMaxBase * naturalResourceMultiplier ) );
		}
		// create random volcanic deposits
		foreach ( var kvp in naturalResourceAmountDict )
		{
			// Deposits are drawn until the total is used up or 100 attempts pass, whichever comes
			// first.
			int currentNaturalResourceAmount = kvp.Value;
			int safetyCount = 100;
			while ( currentNaturalResourceAmount > 0 && safetyCount-- > 0 )
			{
				// Picks a landmass weighted by playable tiles through a running sum. With masses
				// of 50 and 150 tiles and randomLoc 120, the sum reaches 50 and then 200, so the
				// second mass is chosen. Masses with 30 or fewer land tiles are skipped after the
				// pick.
				int randomLoc = Random.Range( 0, totalPlayableTiles );
				TerrainGenLandMass randomLandMass = null;
				int totalCount = 0;
				foreach ( TerrainGenLandMass landMass in landMasses )
				{
					totalCount += landMass.totalPlayableTiles;
					if ( randomLoc < totalCount )
					{
						randomLandMass = landMass;
						break;
					}
				}
				// only on larger landmasses / islands
				if ( randomLandMass != null && randomLandMass.landTiles.Count > 30 )
				{
					// Patch size is 20..79 × the density multiplier, times a size factor of
					// ceil(min(4, land / 200)). For example, 450 land tiles give ceil(2.25) = 3,
					// so 50 becomes 150. The result is then capped at the amount still left.
					int naturalResourceSurfaceAreaAmount = Mathf.FloorToInt( Random.Range( 20, 80 ) * naturalResourceSurfaceDensityMultiplierDict[kvp.Key] );
					int maxNaturalResourceTiles = Mathf.CeilToInt( Mathf.Min( 4f, randomLandMass.landTiles.Count / 200f ) );
					naturalResourceSurfaceAreaAmount *= maxNaturalResourceTiles;
					if ( naturalResourceSurfaceAreaAmount > currentNaturalResourceAmount )
					{
						naturalResourceSurfaceAreaAmount = currentNaturalResourceAmount;
					}
					// can't start in middle of water
					// find valid starting place
					TerrainGenTileData startTileData = null;
					bool validStartLocation = false;
					int safetyCount2 = 20;
					// Up to 20 picks for a start tile with no occupiers that passes
					// IsAllAboveHeight(94) but not IsAllAboveHeight(115).
					while ( !validStartLocation && safetyCount2-- > 0 )
					{
						startTileData = randomLandMass.playableTiles[Random.Range( 0, randomLandMass.playableTiles.Count )];
						if ( startTileData.occupiers == null
						&& startTileData.IsAllAboveHeight( 94 ) && !startTileData.IsAllAboveHeight( 115 ) )
						{
							validStartLocation = true;
						}
					}
					if ( startTileData != null )
					{
						TerrainGenSurfaceNaturalResourceGroup generatedNaturalResources = new TerrainGenSurfaceNaturalResourceGroup();
						generatedNaturalResources.naturalResourceTypeId = kvp.Key;
						generatedNaturalResources.amount = 0;
						generatedNaturalResources.naturalResources = new List<TerrainGenOccupierNaturalResource>();
						// The draw spreads the patch from the start tile and lowers
						// currentNaturalResourceAmount by ref. The group is finalised and added to
						// the landmass only if it got some amount.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources( width, generatedNaturalResources, naturalResourceSurfaceAreaAmount, ref currentNaturalResourceAmount, randomLandMass, tileDatas, startTileData );
						if ( generatedNaturalResources.amount > 0 )
						{
							generatedNaturalResources.Complete();
							randomLandMass.AddNaturalResourceGroup( generatedNaturalResources );
						}
					}
				}
			}
		}

		// mines and derricks
		int minMinesAndDerricks = 0;
		int maxMinesAndDerricks = 0;
		switch ( settings.naturalResourceAmountType )
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minMinesAndDerricks = 1;
				maxMinesAndDerricks = 1;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minMinesAndDerricks = 2;
				maxMinesAndDerricks = 2;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minMinesAndDerricks = 3;
				maxMinesAndDerricks = 4;
				break;
		}
		// STONE and COAL get +1 on the upper bound. Because the integer Range excludes its
		// maximum, Medium for stone gives Range(2, 3), which is always 2, and Plenty gives
		// Range(3, 5), which is 3 or 4.
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;
		foreach ( NaturalResourceID resourceType in Game.instance.codex.GetNaturalResourceTypeIds() )
		{
			naturalResourceExtraMountainMineCountDict.TryGetValue( resourceType, out var extra );
			float multiplier = 1f;
			if ( CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null &&
				CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue( resourceType, out var spec ) )
			{
				multiplier = spec.shaftMultiplier; // #code_null_check
			}
			// naturalResourceAmountDict now means the number of mountain mines per resource,
			// scaled and rounded by the spec's shaftMultiplier.
			naturalResourceAmountDict[resourceType] = Random.Range( Mathf.RoundToInt( minMinesAndDerricks * multiplier ), Mathf.RoundToInt( ( maxMinesAndDerricks + extra ) * multiplier ) );
		}

		FloraInfo mountainMineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		// Six offsets in rows +1 and +2 of the mine's frame, rotated with the mine, where rocks
		// are placed around a placed mine.
		List<FloorIntVector2> mountainMineObstructions = new List<FloorIntVector2>()
			{
				new FloorIntVector2( 0, 1 ),
				new FloorIntVector2( -1, 1 ),
				new FloorIntVector2( 1, 1 ),
				new FloorIntVector2( 0, 2 ),
				new FloorIntVector2( -1, 2 ),
				new FloorIntVector2( 1, 2 ),
			};
		// Thirteen offsets in rows -2 to -4 of the mine's frame that must be dry, rock-free,
		// mine-free and unreserved. After placement they are reserved.
		List<FloorIntVector2> mine2x2_ClearanceCoords = new List<FloorIntVector2>()
		{
			new FloorIntVector2( 0, -2 ),
			new FloorIntVector2( -1, -2 ),
			new FloorIntVector2( -2, -2 ),
			new FloorIntVector2( 1, -2 ),
			new FloorIntVector2( 2, -2 ),
			new FloorIntVector2( 0, -3 ),
			new FloorIntVector2( -2, -3 ),
			new FloorIntVector2( -1, -3 ),
			new FloorIntVector2( 1, -3 ),
			new FloorIntVector2( 2, -3 ),
			new FloorIntVector2( 0, -4 ),
			new FloorIntVector2( -1, -4 ),
			new FloorIntVector2( 1, -4 ),
		};
		// Extra column at x = -3. If it fails, the mirrored column at x = +3 is tried instead.
		List<FloorIntVector2> mine2x2_ClearanceCoordsPlus = new List<FloorIntVector2>()
		{
			new FloorIntVector2( -3, -1 ),
			new FloorIntVector2( -3, -2 ),
			new FloorIntVector2( -3, -3 ),
			new FloorIntVector2( -3, -4 ),
		};
		// Footprint of a tall rock, used to check that each rock placed around a mine has room.
		List<BuildingBaseOffset> mountainRockBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;
		foreach ( var kvp in naturalResourceAmountDict )
		{
			int currentNaturalResourceAmount = kvp.Value;
			int safetyCount = 100;
			while ( currentNaturalResourceAmount > 0 && safetyCount-- > 0 )
			{
				// Unlike surface deposits, mines pick a landmass uniformly. The size needed grows
				// by 60 per shaft mine already there: with 2 mines a mass needs more than 200 land
				// tiles.
				int landMassIndex = Random.Range( 0, landMasses.Count );
				TerrainGenLandMass landMass = landMasses[landMassIndex];
				int minSize = 80;
				if ( landMass.shaftMineDict != null )
				{
					minSize += landMass.shaftMineDict.Count * 60;
				}
				if ( landMass.landTiles.Count > minSize )
				{
					// #MountainMine
					// try to find a valid location
					bool validLocationFound = false;
					int safetyCount2 = 20;
					while ( !validLocationFound && safetyCount2-- > 0 )
					{
						TerrainGenTileData tileData = null;
						FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
						// Half of the picks, and all of them when the mass has no mountains, use a
						// random playable tile (up to 11 tries for one with no occupiers) and a
						// random facing. The rest look for a tile two steps out from a mountain
						// tile.
						if ( Random.Range( 0, 2 ) == 0 || landMass.mountainTiles.Count == 0 )
						{
							int safetyCount3 = 10;
							// find clear slot
							do
							{
								tileData = landMass.playableTiles[Random.Range( 0, landMass.playableTiles.Count )];
								if ( tileData.occupiers == null )
								{
									break;
								}
							} while ( safetyCount3-- > 0 );
							rotation = FloorIntVector2.directions[Random.Range( 0, 3 )];
						}
						else
						{
							// find mountain tile and try for top
							TerrainGenTileData mountainTileData = landMass.mountainTiles[Random.Range( 0, landMass.mountainTiles.Count )];
							// Skips mountain tiles that pass IsAllAboveHeight(113); the continue
							// still uses up one of the 20 tries.
							if ( mountainTileData.IsAllAboveHeight( 113 ) )
							{
								// prevent towering mine
								continue;
							}
							// Takes the first direction whose tile two steps away passes the
							// 93..115 height test and has no rock, and faces the mine along that
							// direction.
							foreach ( FloorIntVector2 dir in FloorIntVector2.directions )
							{
								FloorIntVector2 coord = mountainTileData.coord + ( dir * 2 );
								if ( coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height )
								{
									TerrainGenTileData currTileData = tileDatas[coord.x, coord.y];
									if ( currTileData.IsAllAboveHeight( 93 ) && !currTileData.IsAllAboveHeight( 115 ) && !currTileData.hasRock )
									{
										rotation = dir;
										tileData = tileDatas[coord.x, coord.y];
										break;
									}
								}
							}
						}
						if ( tileData != null )
						{
							// Tries each tile of the 3 × 3 block around the candidate as the mine
							// anchor, from (+1, +1) down to (-1, -1). The first anchor that passes
							// every check is used. An out-of-bounds anchor ends only the inner j
							// loop.
							for ( int i = 1; i >= -1; i-- )
							{
								for ( int j = 1; j >= -1; j-- )
								{
									FloorIntVector2 startCoord = new FloorIntVector2( tileData.coord.x + i, tileData.coord.y + j );
									if ( startCoord.x < 0 || startCoord.y < 0 || startCoord.x >= width || startCoord.y >= height )
									{
										validLocationFound = false;
										break;
									}
									TerrainGenTileData startTileData = tileDatas[startCoord.x, startCoord.y];
									// check rock above
									FloorIntVector2 checkAboveTileCoord = startTileData.coord + ( rotation * 2 );
									if ( checkAboveTileCoord.x < 0 || checkAboveTileCoord.y < 0 || checkAboveTileCoord.x >= width || checkAboveTileCoord.y >= height )
									{
										validLocationFound = false;
										break;
									}
									if ( tileDatas[checkAboveTileCoord.x, checkAboveTileCoord.y].hasRock )
									{
										validLocationFound = false;
										break;
									}

									validLocationFound = true;
									// Each rotated footprint tile must be on the map, have no
									// occupiers, not belong to an earlier mine, not be below sea
									// level and not be reserved.
									foreach ( BuildingBaseOffset baseOffset in mountainMineInfo.baseOffsets )
									{
										FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( baseOffset.coord, rotation.ToRotationInt() );
										FloorIntVector2 checkCoord = startTileData.coord + currBaseOffsetCoord;
										if ( checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height )
										{
											// position failed
											validLocationFound = false;
											break;
										}
										TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];
										if ( checkTileData.occupiers != null )
										{
											validLocationFound = false;
											break;
										}
										// #code_care This is an interim measure, will handle towering better long term
										if ( checkTileData.hasMountainMine )
										{
											validLocationFound = false;
											break;
										}
										if ( checkTileData.IsBelowSeaLevel() )
										{
											validLocationFound = false;
											break;
										}
										if ( checkTileData.isFreeReserved )
										{
											validLocationFound = false;
											break;
										}
									}
									if ( validLocationFound )
									{
										// The clearance band adds a rock check and also requires
										// dry, mine-free, unreserved tiles.
										foreach ( FloorIntVector2 clearanceCoord in mine2x2_ClearanceCoords )
										{
											FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( clearanceCoord, rotation.ToRotationInt() );
											FloorIntVector2 checkCoord = startTileData.coord + currBaseOffsetCoord;
											if ( checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height )
											{
												// position failed
												validLocationFound = false;
												break;
											}
											TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];
											if ( checkTileData.IsBelowSeaLevel() )
											{
												validLocationFound = false;
												break;
											}
											if ( checkTileData.hasRock )
											{
												validLocationFound = false;
												break;
											}
											// #code_care This is an interim measure, will handle towering better long term
											if ( checkTileData.hasMountainMine )
											{
												validLocationFound = false;
												break;
											}
											if ( checkTileData.isFreeReserved )
											{
												validLocationFound = false;
												break;
											}
										}
									}
									// check 2nd outer band
									// only do this if the bare 2x2 passes, otherwise areas won't be used at all
									if ( validLocationFound )
									{
										foreach ( FloorIntVector2 clearanceCoord in mine2x2_ClearanceCoordsPlus )
										{
											FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( clearanceCoord, rotation.ToRotationInt() );
											FloorIntVector2 checkCoord = startTileData.coord + currBaseOffsetCoord;
											if ( checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height )
											{
												// position failed
												validLocationFound = false;
												break;
											}
											TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];
											if ( checkTileData.IsBelowSeaLevel() )
											{
												validLocationFound = false;
												break;
											}
											if ( checkTileData.hasRock )
											{
												validLocationFound = false;
												break;
											}
											// #code_care This is an interim measure, will handle towering better long term
											if ( checkTileData.hasMountainMine )
											{
												validLocationFound = false;
												break;
											}
										}
										if ( !validLocationFound )
										{
											// try going the other way around?
											validLocationFound = true;
											foreach ( FloorIntVector2 clearanceCoord in mine2x2_ClearanceCoordsPlus )
											{
												FloorIntVector2 clearanceCoordX = clearanceCoord;
												clearanceCoordX.x = -clearanceCoordX.x;
												FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( clearanceCoordX, rotation.ToRotationInt() );
												FloorIntVector2 checkCoord = startTileData.coord + currBaseOffsetCoord;
												if ( checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height )
												{
													// position failed
													validLocationFound = false;
													break;
												}
												TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];
												if ( checkTileData.IsBelowSeaLevel() )
												{
													validLocationFound = false;
													break;
												}
												if ( checkTileData.hasRock )
												{
													validLocationFound = false;
													break;
												}
												// #code_care This is an interim measure, will handle towering better long term
												if ( checkTileData.hasMountainMine )
												{
													validLocationFound = false;
													break;
												}
											}
										}
									}
									if ( validLocationFound )
									{
										// Commits the mine: the anchor gets the mine occupier,
										// each footprint tile gets a sub-occupier and
										// hasMountainMine, and the clearance band is reserved so
										// later mines and rocks keep off it.
										startTileData.AddOccupier(
											new TerrainGenOccupierMountainMine() { naturalResourceTypeId = kvp.Key, coord = startTileData.coord, rotation = rotation, color = ResourceSingleton<GameColours>.Instance.GetRandomColor( currentColourRange ) }
										);
										foreach ( BuildingBaseOffset baseOffset in mountainMineInfo.baseOffsets )
										{
											FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( baseOffset.coord, rotation.ToRotationInt() );
											FloorIntVector2 coord = startTileData.coord + currBaseOffsetCoord;
											TerrainGenTileData baseOffsetTileData = tileDatas[coord.x, coord.y];
											baseOffsetTileData.AddOccupier( new TerrainGenOccupierSubOccupier() );
											baseOffsetTileData.hasMountainMine = true;
										}
										foreach ( FloorIntVector2 clearanceCoord in mine2x2_ClearanceCoords )
										{
											FloorIntVector2 currBaseOffsetCoord = FloorIntVector2.Rotate( clearanceCoord, rotation.ToRotationInt() );
											FloorIntVector2 checkCoord = startTileData.coord + currBaseOffsetCoord;
											if ( checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height )
											{
												tileDatas[checkCoord.x, checkCoord.y].isFreeReserved = true;
											}
										}
										currentNaturalResourceAmount--;
										// At each obstruction tile on the map, the tile's
										// occupiers are removed first. A rock is added only if
										// every tile of the rock footprint is on the map,
										// unreserved and free of natural-resource occupiers.
										foreach ( FloorIntVector2 rockOffset in mountainMineObstructions )
										{
											FloorIntVector2 currOffsetCoord = FloorIntVector2.Rotate( rockOffset, rotation.ToRotationInt() );
											FloorIntVector2 coord = startTileData.coord + currOffsetCoord;
											if ( coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height )
											{
												TerrainGenTileData rockTileData = tileDatas[coord.x, coord.y];
												rockTileData.occupiers = null;
												// only add if regular certain distance from any natural resource occupiers
												bool freeOfNaturalResourceOccupiers = true;
												foreach ( BuildingBaseOffset rockBaseOffset in mountainRockBaseOffsets )
												{
													FloorIntVector2 rockBaseCheckCoord = new FloorIntVector2( coord.x + rockBaseOffset.coord.x, coord.y + rockBaseOffset.coord.y );
													if ( tileDatas[rockBaseCheckCoord.x, rockBaseCheckCoord.y].occupiers != null )
													{
														foreach ( var currOccupier in tileDatas[rockBaseCheckCoord.x, rockBaseCheckCoord.y].occupiers )
														{
															if ( currOccupier.typeId == EntityInfo.Type.NATURAL_RESOURCE )
															{
																freeOfNaturalResourceOccupiers = false;
																break;
															}
														}
													}
													if ( rockBaseCheckCoord.x < 0 || rockBaseCheckCoord.y < 0 || rockBaseCheckCoord.x >= width || rockBaseCheckCoord.y >= height )
													{
														freeOfNaturalResourceOccupiers = false;
														break;
													}
													if ( tileDatas[rockBaseCheckCoord.x, rockBaseCheckCoord.y].isFreeReserved )
													{
														freeOfNaturalResourceOccupiers = false;
														break;
													}
												}
												if ( freeOfNaturalResourceOccupiers )
												{
													rockTileData.AddOccupier( new TerrainGenOccupierFlora() { floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = Random.Range( -20f, -30f ), subRotation = Random.Range( 0f, 360f ), color = ResourceSingleton<GameColours>.Instance.GetRandomColor( currentColourRange ) } );
												}
											}
										}
										// Counting the mine on the landmass raises the size that
										// landmass needs before it can take another mine.
										landMass.AddShaftMine( kvp.Key );
										// clear up clearance tiles after placement
										foreach ( FloorIntVector2 clearanceCoord in mine2x2_ClearanceCoords )
										{
											FloorIntVector2 currOffsetCoord = FloorIntVector2.Rotate( clearanceCoord, rotation.ToRotationInt() );
											FloorIntVector2 coord = startTileData.coord + currOffsetCoord;
											TerrainGenTileData rockTileData = tileDatas[coord.x, coord.y];
											rockTileData.occupiers = null;
										}
										// Ends the search over anchors once a mine is placed. The
										// check below then breaks the outer anchor loop as well.
										break;
									}
								}
								if (validLocationFound)
								{
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	private void GenerateTrees()
	{
		// flora amounts
		int totalTrees = 0;
		foreach ( TerrainGenLandMass landMass in landMasses )
		{
			// only on larger landmasses / islands
			if ( landMass.playableTiles.Count > 50 )
			{
				// Tree budget is a fraction of the playable tiles that depends on biome and
				// amount. For example, Default Medium on 400 tiles gives 120. Snow and Desert with
				// an amount type not listed, and biomes other than these three, get 0.
				int treeAmount = 0;
				switch ( settings.biomeType )
				{
					case BiomeId.Snow:
						switch ( settings.treeAmountType )
						{
							case MapGenerationSettings.TreeAmountType.Few:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.10f );
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.40f );
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.70f );
								break;
						}
						break;
					case BiomeId.Desert:
						switch ( settings.treeAmountType )
						{
							case MapGenerationSettings.TreeAmountType.Few:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.02f );
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.10f );
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.30f );
								break;
						}
						break;
					case BiomeId.Default:
						switch ( settings.treeAmountType )
						{
							case MapGenerationSettings.TreeAmountType.Few:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.05f );
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.30f );
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.50f );
								break;
							default:
								treeAmount = Mathf.FloorToInt( landMass.playableTiles.Count * 0.20f );
								break;
						}
						break;
				}
				int totalPlayableTilesInLandMass = landMass.playableTiles.Count;

				// Up to 100 clusters per landmass. Each cluster is centred on a random playable
				// tile with no occupiers.
				int safetyCount = 100;
				while ( treeAmount > 0 && safetyCount-- > 0 )
				{
					TerrainGenTileData tileData = landMass.playableTiles[Random.Range( 0, landMass.playableTiles.Count )];
					if ( tileData.occupiers == null ||                    // empty tile
						 tileData.occupiers.Count == 0 )
					{
						int size;
						float threshhold;
						// The lowest tree height is 91..94 (the integer maximum is excluded).
						// Masses under 300 playable tiles use 94, which keeps trees further up
						// from the shore.
						int minTreeHeight = UnityEngine.Random.Range( 91, 95 );
						if ( totalPlayableTilesInLandMass < 300 )
						{
							minTreeHeight = 94;
						}
						// size sets the cluster radius and threshhold sets its density. Only tiles
						// closer than size / 2 count, so size 10 gives a radius under 5 even
						// though the loop scans ±size.
						switch ( settings.biomeType )
						{
							case BiomeId.Snow:
								size = Random.Range( 8, 30 );
								threshhold = Random.Range( 0.0f, 0.6f ); // go lower to get bigger islands
								break;
                            case BiomeId.Desert:
                                size = Random.Range(4, 8);
                                threshhold = Random.Range(0.4f, 0.9f); // go lower to get bigger islands
                                break;
							default:
								size = Random.Range( 6, 24 );
								threshhold = Random.Range( 0.0f, 0.8f ); // go lower to get bigger islands
								break;
						}
						// The species is cypress by default, with a 40% chance of fir. Snow and
						// Desert override it per tile below.
						FloraID floraId = FloraID.CYPRESS_TREE;
						if ( Random.Range( 0.0f, 1.0f ) < 0.4f )
						{
							floraId = FloraID.FIR_TREE;
						}
						for ( int i = -size; i <= size; i++ )
						{
							for ( int j = -size; j <= size; j++ )
							{
								FloorIntVector2 coord = new FloorIntVector2( tileData.coord.x + i, tileData.coord.y + j );
								if ( FloorIntVector2.Distance( tileData.coord, new FloorIntVector2( tileData.coord.x + i, tileData.coord.y + j ) ) < ( size / 2f ) )
								{
									if ( coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height )
									{
										TerrainGenTileData currTileData = tileDatas[coord.x, coord.y];
										if ( !currTileData.IsBelowSeaLevel() && currTileData.IsAllAboveHeight( minTreeHeight ) && !currTileData.IsAllAboveHeight( 115 ) )
										{
											if ( !currTileData.hasRock )
											{
												// Noise at 6 tiles per unit. Adding safetyCount
												// shifts the pattern for each cluster, and a tile
												// gets a tree when the noise is at or below
												// threshhold, so a higher threshold gives a denser
												// cluster.
												double pxf = ( double )(((seed % 8888) + coord.x + safetyCount) / ( perlinScaleFactor * 0.2f ) );
												double pyf = ( double )(((seed % 8888) + coord.y + safetyCount) / ( perlinScaleFactor * 0.2f ) );
												if ( Mathf.PerlinNoise( (float)pxf, (float)pyf ) <= threshhold )
												{
													switch ( settings.biomeType )
													{
														case BiomeId.Snow:
															floraId = FloraID.FIR_TREE;
															break;
														case BiomeId.Desert:
															floraId = FloraID.PALM_TREE;
															break;
														default:
															// In the default biome a tile that fails
															// IsAllAboveHeight(seaLevel + 4), or any tile on a
															// mass under 160 playable tiles, switches floraId to
															// palm. floraId is not reset per tile, so later
															// tiles in the same cluster stay palm.
															if ( !currTileData.IsAllAboveHeight( FloorData.seaLevel + 4 ) || totalPlayableTilesInLandMass < 160 )
															{
																floraId = FloraID.PALM_TREE;
															}
															break;
													}
													// The budget is checked only between clusters, so
													// the last cluster can take it below zero. treeCount
													// is read later by GenerateStartingLocations, which
													// needs at least 20.
													treeAmount--;
													totalTrees++;
													landMass.treeCount++;
													currTileData.AddOccupier( new TerrainGenOccupierFlora() { floraTypeId = floraId, scale = Random.Range( 0.8f, 1.4f ), subRotation = Random.Range( 0, 360 ), offsetX = Random.Range( -0.4f, 0.4f ), offsetY = Random.Range( -0.4f, 0.4f ), color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree( seed + totalTrees ) } );
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	private void GenerateRunestones()
	{
		if ( landMasses.Count == 0 )
		{
			return;
		}
		if ( settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None )
		{
			return;
		}
		// These defaults are never used: without a spec entry the method returns.
		int smallPerPlayableTiles = 0;
		int largePerPlayableTiles = 5;
		if ( CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null &&
			CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue( settings.runestoneAmountType, out var spec ) ) // #code_null_check
		{
			// Each count is the playable total divided by a random tiles-per-stone value. For
			// example, 6000 / 350 gives 17 small stones.
			int smallPerPlayableTilesTemp = UnityEngine.Random.Range( spec.playableTilesForSmallRunestoneMinAmount, spec.playableTilesForSmallRunestoneMaxAmount );
			int largePerPlayableTilesTemp = UnityEngine.Random.Range( spec.playableTilesForLargeRunestoneMinAmount, spec.playableTilesForLargeRunestoneMaxAmount );
			smallPerPlayableTiles = Mathf.FloorToInt(totalPlayableTiles / ( float )smallPerPlayableTilesTemp );
			largePerPlayableTiles = Mathf.FloorToInt(totalPlayableTiles / ( float )largePerPlayableTilesTemp );
		}
		else
		{
			return;
		}
		FloraInfo flora = FloraID.Small_Runestone.ToInfo();

		// Each stone gets up to 20 picks for an unoccupied playable tile whose whole footprint is
		// on the map. The footprint's occupiers are removed before the stone is added.
		while ( smallPerPlayableTiles-- > 0 )
		{
			// find spot
			int safetyCount = 20;
			while ( safetyCount-- > 0 )
			{
				TerrainGenTileData tileData = allPlayableTiles[Random.Range( 0, allPlayableTiles.Count )];
				if ( tileData.occupiers == null )
				{
					bool badLocation = false;
					foreach ( BuildingBaseOffset baseOffset in flora.baseOffsets )
					{
						FloorIntVector2 checkCoord = tileData.coord + baseOffset.coord;
						if ( checkCoord.x < 0 || checkCoord.x >= width || checkCoord.y < 0 || checkCoord.y >= height )
						{
							badLocation = true;
							break;
						}
					}
					if ( !badLocation )
					{
						// clear occupiers where this will go
						foreach ( BuildingBaseOffset baseOffset in flora.baseOffsets )
						{
							FloorIntVector2 checkCoord = tileData.coord + baseOffset.coord;
							TerrainGenTileData t = tileDatas[checkCoord.x, checkCoord.y];
							t.occupiers = null;
						}
						tileData.AddOccupier
						(
							new TerrainGenOccupierFlora() { floraTypeId = FloraID.Small_Runestone, subRotation = Random.Range( 0, 360 ) }
						);
						break;
					}
				}
			}
		}
		// Large stones follow the same placement as small ones, but with the large footprint.
		flora = FloraID.Large_Runestone.ToInfo();
		while ( largePerPlayableTiles-- > 0 )
		{
			// find spot
			int safetyCount = 20;
			while ( safetyCount-- > 0 )
			{
				TerrainGenTileData tileData = allPlayableTiles[Random.Range( 0, allPlayableTiles.Count )];
				if ( tileData.occupiers == null )
				{
					bool badLocation = false;
					foreach ( BuildingBaseOffset baseOffset in flora.baseOffsets )
					{
						FloorIntVector2 checkCoord = tileData.coord + baseOffset.coord;
						if ( checkCoord.x < 0 || checkCoord.x >= width || checkCoord.y < 0 || checkCoord.y >= height )
						{
							badLocation = true;
							break;
						}
					}
					if ( !badLocation )
					{
						// clear occupiers where this will go
						foreach ( BuildingBaseOffset baseOffset in flora.baseOffsets )
						{
							FloorIntVector2 checkCoord = tileData.coord + baseOffset.coord;
							TerrainGenTileData t = tileDatas[checkCoord.x, checkCoord.y];
							t.occupiers = null;
						}
						tileData.AddOccupier
						(
							new TerrainGenOccupierFlora() { floraTypeId = FloraID.Large_Runestone, subRotation = Random.Range( 0, 360 ) }
						);
						break;
					}
				}
			}
		}
	}

	private void GenerateStartingLocations()
	{
		// Start positions exist only in GAME mode. In other modes the players list is left as it
		// is.
		if ( gameMode != Game.Mode.GAME )
		{
			return;
		}
		// get the HQ base offsets
		List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>( UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets );
		baseOffsets.Add( new BuildingBaseOffset() { coord = new FloorIntVector2( -1, 0 ) } );
		baseOffsets.Add( new BuildingBaseOffset() { coord = new FloorIntVector2( 1, 0 ) } );
		// At least one start is made even with no player specs. The players list is rebuilt from
		// scratch.
		int playerCount = settings.playerSpecs.Count;
		if ( playerCount == 0 )
		{
			playerCount = 1;
		}
		settings.players.Clear();
		for ( int p = 0; p < playerCount; p++ )
		{
			// Up to 250 attempts per player. restoneExclude is the distance within which a surface
			// stone group counts as close enough to the HQ.
			int safetyCount = 250;
			TerrainGenPlayerData tileData = new TerrainGenPlayerData() { playerId = p };
			float bestDistance = float.MaxValue;
			float restoneExclude = 25f; // 25 by default // 6x7 = 20 minimum
			bool hqDone = false;
			while ( !hqDone && safetyCount-- > 0 )
			{
				TerrainGenLandMass randomLandMass = null;
				int safetyCount2 = 30;
				// Up to 31 picks for a landmass with at least 100 land tiles, 20 trees and 50
				// surface stone. If none qualifies, the last mass picked is used anyway.
				do
				{
					randomLandMass = landMasses[Random.Range( 0, landMasses.Count )];
					if ( randomLandMass.landTiles.Count >= 100
						&& randomLandMass.treeCount >= 20
						&& randomLandMass.naturalResourceDict != null
						&& randomLandMass.naturalResourceDict.ContainsKey( NaturalResourceID.STONE )
						&& randomLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50
						)
					{
						break;
					}
				} while ( safetyCount2-- > 0 );
				if ( randomLandMass != null )
				{
					// One random playable tile per attempt, tried with each facing in turn.
					FloorIntVector2 rndCoord = randomLandMass.playableTiles[Random.Range( 0, randomLandMass.playableTiles.Count )].coord;
					// get rotation that works
					foreach ( FloorIntVector2 rot in FloorIntVector2.directions )
					{
						Debug.LogFormat( "HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safetyCount, rndCoord, rot );
						bool validLocation = true;
						// initial base offset check
						if ( validLocation )
						{
							// Every rotated footprint tile must be on the map, not below sea level
							// and free of rock. A tile passing IsAllAboveHeight(116) also fails
							// the facing, though the loop goes on checking the rest.
							foreach ( BuildingBaseOffset baseOffset in baseOffsets )
							{
								FloorIntVector2 rotatedBaseOffset = FloorIntVector2.Rotate( baseOffset.coord, rot.ToRotationInt() );
								FloorIntVector2 checkCoord = rndCoord + rotatedBaseOffset;
								if ( checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height )
								{
									validLocation = false;
									break;
								}
								TerrainGenTileData hqTileData = tileDatas[checkCoord.x, checkCoord.y];
								if ( hqTileData.IsAllAboveHeight( 116 ) )
								{
									validLocation = false;
								}
								if ( hqTileData.IsBelowSeaLevel() )
								{
									validLocation = false;
									break;
								}
								if ( hqTileData.hasRock )
								{
									validLocation = false;
									break;
								}
							}
						}
						// check against stone resource spots
						if ( validLocation )
						{
							// A stone group within 25 tiles lets the facing pass this test.
							// Otherwise the facing is rejected, but it is kept as the fallback if
							// its nearest stone group is closer than any fallback so far.
							bool restoneWaiver = false;
							float closestSurfaceNaturalResourceGroup = float.MaxValue;
							if ( randomLandMass.surfaceNaturalResourceGroupDict != null &&
							randomLandMass.surfaceNaturalResourceGroupDict.TryGetValue( NaturalResourceID.STONE, out var surfaceNaturalResourceGroupList ) )
							{
								foreach ( TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in surfaceNaturalResourceGroupList )
								{
									float dist = FloorIntVector2.Distance( rndCoord, surfaceNaturalResourceGroup.centreCoord );
									if ( dist < restoneExclude )
									{
										restoneWaiver = true;
										break;
									}
									if ( dist < closestSurfaceNaturalResourceGroup )
									{
										closestSurfaceNaturalResourceGroup = dist;
									}
								}
							}
							if ( !restoneWaiver )
							{
								// if best thus far, store this info
								if ( closestSurfaceNaturalResourceGroup < bestDistance )
								{
									tileData.coord = rndCoord;
									tileData.rotation = rot;
									bestDistance = closestSurfaceNaturalResourceGroup;
								}
								validLocation = false;
							}
						}
						// finally check we aren't in front of mountain nodes since they should always be accessible
						if ( validLocation )
						{
							// Rejects a facing when any tile within one step of the footprint has
							// a STONE resource as its first occupier.
							foreach ( BuildingBaseOffset baseOffset in baseOffsets )
							{
								for ( int i = -1; i <= 1; i++ )
								{
									for ( int j = -1; j <= 1; j++ )
									{
										FloorIntVector2 rotatedBaseOffset = FloorIntVector2.Rotate( baseOffset.coord, rot.ToRotationInt() );
										FloorIntVector2 checkCoord = rndCoord + rotatedBaseOffset + new FloorIntVector2( i, j );
										if ( checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height )
										{
											TerrainGenTileData moveCheckCoord = tileDatas[checkCoord.x, checkCoord.y];
											if ( moveCheckCoord.occupiers != null && moveCheckCoord.occupiers.Count > 0
											&& moveCheckCoord.occupiers[0] is TerrainGenOccupierNaturalResource
											&& ( moveCheckCoord.occupiers[0] as TerrainGenOccupierNaturalResource ).naturalResourceTypeId == NaturalResourceID.STONE )
											{
												validLocation = false;
												break;
											}
										}
									}
									if ( !validLocation )
									{
										break;
									}
								}
								if ( !validLocation )
								{
									break;
								}
							}
						}
						if ( validLocation )
						{
							tileData.coord = rndCoord;
							tileData.rotation = rot;
							hqDone = true;
							break;
						}
					}
				}
			}
			// If all attempts fail, tileData holds the best fallback recorded above.
			string val = $"#TERRAINGEN# HQ: coord:{tileData.coord}rot:{tileData.rotation}";
			Debug.Log( val );
			// assign occupiers to tiles for base offset and move tile data forward
			// also clears all entities (includes water content, natural resources, etc.)
			foreach ( BuildingBaseOffset baseOffset in baseOffsets )
			{
				for ( int i = -2; i <= 2; i++ )
				{
					for ( int j = -2; j <= 2; j++ )
					{
						FloorIntVector2 move = FloorIntVector2.Rotate( baseOffset.coord, tileData.rotation.ToRotationInt() );
						FloorIntVector2 coord = tileData.coord + move + new FloorIntVector2( i, j );
						if ( coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height )
						{
							TerrainGenTileData relevantTileData = tileDatas[coord.x, coord.y];
							relevantTileData.ClearOccupiers();
						}
					}
				}
			}
			// Also clears a 7 × 7 square centred on the HQ anchor.
			int dx = 3;
			int dy = 3;
			for ( int i = -dx; i <= dx; i++ )
			{
				for ( int j = -dy; j <= dy; j++ )
				{
					FloorIntVector2 coord = new FloorIntVector2( tileData.coord.x + i, tileData.coord.y + j );
					if ( coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height )
					{
						TerrainGenTileData relevantTileData = tileDatas[coord.x, coord.y];
						relevantTileData.ClearOccupiers();
					}
				}
			}
			settings.players.Add( tileData );
			if ( tileData == null )
			{
				Debug.LogError( $"#TERRAINGEN# No HQ!" );
			}
		}
	}

	/// <summary>
	/// Only the width × height tiles are pushed to the floor. The extra column and row only carry
	/// corner heights that are already copied into their neighbours.
	/// </summary>
	private void ConfirmHeights()
	{
		// CONFIRM HEIGHTS
		for ( int x = 0; x < width; x++ )
		{
			for ( int y = 0; y < height; y++ )
			{
				FloorTile floorTile = floorTiles[x, y];
				// Each tile is prepared for generation before its land layer receives the four
				// corner heights and initialises from them.
				floorTile.OnGameGeneration();
				FloorTileLayer currLayer = floorTile.landLayer;
				currLayer.SetTileHeight( tileDatas[x, y].heightData );
				currLayer.InitTileHeights();
			}
		}
	}

	/// <summary>
	/// Rebuilds the landmass and water-mass lists by flood-filling from every unassigned tile. A
	/// count above 0 means a later pass, which first resets the tile ids left by the previous one.
	/// </summary>
	private void CalculateLandMasses( int count )
	{
		// land masses
		landMasses.Clear();
		landMassIdDict.Clear();
		waterMasses.Clear();
		waterMassIdDict.Clear();
		currentLandMassId = 0;
		totalWaterTiles = 0;
		totalPlayableTiles = 0;
		// reset
		if ( count > 0 )
		{
			for ( int x = 1; x < width; x++ )
			{
				for ( int y = 0; y < height; y++ )
				{
					TerrainGenTileData tileData = tileDatas[x, y];
					tileData.landMassId = 0; // reset
					tileData.waterMassId = 0; // reset
				}
			}
		}

		// Scans columns 1..width-1 and rows 0..height-1. Each unassigned dry tile starts a new
		// landmass and each unassigned wet tile a new water mass. The flood fill assigns ids to
		// the whole connected region, so its other tiles are skipped later in the scan.
		for ( int x = 1; x < width; x++ )
		{
			for ( int y = 0; y < height; y++ )
			{
				TerrainGenTileData tileData = tileDatas[x, y];
				// Runs before the sea-level test, so the tile is classified by its processed
				// heights.
				tileData.ProcessLowHeight();
				if ( tileData.landMassId == 0 && !tileData.IsBelowSeaLevel() )
				{
					// found a new land mass
					currentLandMassId++;
					TerrainGenLandMass landMass = new TerrainGenLandMass() { id = currentLandMassId };
					landMass.AddTile( tileData );
					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds( width, tileDatas, tileData, landMass );
					// Adds the mass's playable tiles to the running total and to allPlayableTiles.
					totalPlayableTiles += landMass.playableTiles.Count;
					foreach ( TerrainGenTileData currTileData in landMass.playableTiles )
					{
						allPlayableTiles.Add( currTileData );
					}
					landMasses.Add( landMass );
					landMassIdDict[landMass.id] = landMass;
				}
				else if ( tileData.waterMassId == 0 && tileData.IsBelowSeaLevel() )
				{
					// found a new water mass
					currentWaterMassId++;
					TerrainGenWaterMass waterMass = new TerrainGenWaterMass() { id = currentWaterMassId };
					waterMass.AddTile( tileData );
					FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds( width, tileDatas, tileData, waterMass );
					totalWaterTiles += waterMass.allTiles.Count;
					waterMasses.Add( waterMass );
					waterMassIdDict[waterMass.id] = waterMass;
				}
			}
		}
	}

	private void ProcessLandMassLandGroups()
	{
		// Land-group processing runs only for the Little and Some water amounts. Other amounts
		// keep the first-pass landmasses untouched.
		if ( settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little ||
		settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some )
		{
			foreach ( TerrainGenLandMass landMass in landMasses )
			{
				landMass.ProcessLandGroups( width, tileDatas );
			}
		}
	}

	/// <summary>
	/// Must run after Generate, since it reads tileDatas, floorTiles, width and height from that
	/// call. The parameters are not read.
	/// </summary>
	public void GenerateEntities( FloorData floorData, MapGenerationSettings settings )
	{
		// build layers stage
		for ( int x = 0; x < this.width; x++ )
		{
			for ( int y = 0; y < this.height; y++ )
			{
				FloorTileLayer currLayer = floorTiles[x, y].landLayer; // layers
				// generate
				List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;
				if ( occupiers != null )
				{
					foreach ( TerrainGenOccupier occupier in occupiers )
					{
						switch ( occupier.typeId )
						{
							case EntityInfo.Type.NATURAL_RESOURCE:
								TerrainGenOccupierNaturalResource naturalResource = occupier as TerrainGenOccupierNaturalResource;
								NaturalResource generatedNaturalResource = Game.instance.CreateNaturalResource( naturalResource.naturalResourceTypeId, currLayer );
								// The created resource gets the amount the deposit draw assigned
								// to this tile.
								generatedNaturalResource.AdjustAmount( naturalResource.amount );
								// level ground around
								List<FloorTileLayer> layers = ReusableData.GetLayerList();
								// copy height from surrounding tiles
								generatedNaturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours( layers );
								foreach ( FloorTileLayer sl in layers )
								{
									int[] neighbourCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection( sl.coord - generatedNaturalResource.occupierData.mainBaseLayer.coord );
									int[] reverseCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection( generatedNaturalResource.occupierData.mainBaseLayer.coord - sl.coord );
									sl.SetCoreCornerHeight( reverseCornerIndices[0], generatedNaturalResource.occupierData.mainBaseLayer.upperHeightData[neighbourCornerIndices[1]] );
									sl.SetCoreCornerHeight( reverseCornerIndices[1], generatedNaturalResource.occupierData.mainBaseLayer.upperHeightData[neighbourCornerIndices[0]] );
								}
								ReusableData.Release( layers );
								break;
							case EntityInfo.Type.FLORA:
								// #MountainMine
								TerrainGenOccupierMountainMine mountainMine = occupier as TerrainGenOccupierMountainMine;
								// Mines are also flora occupiers, so they are told apart by a type
								// check first. A mine is created only if the position is valid for
								// the mine flora with its stored rotation, and then gets its
								// resource type.
								if ( mountainMine != null )
								{
									FloorIntVector2 rotation = mountainMine.rotation;
									EntityDeployResult result = Game.instance.IsValidFloraPosition( null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, currLayer, rotation );
									if ( result.isSuccess )
									{
										( Game.instance.CreateFlora( FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, currLayer, rotation, new Vector3( 0f, 0f, -3f ), 0f, 1f, mountainMine.color, 1f, default( Color ) ) // special case
											as MountainNaturalResourceMine )
											.SetNaturalResource( mountainMine.naturalResourceTypeId );
									}
								}
								else
								{
									// Other flora use the default rotation plus the stored
									// offsets, scale and colour, and are skipped when the position
									// is not valid.
									TerrainGenOccupierFlora flora = occupier as TerrainGenOccupierFlora;
									if ( flora != null )
									{
										FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
										EntityDeployResult result = Game.instance.IsValidFloraPosition( null, flora.floraTypeId, currLayer, rotation );
										if ( result.isSuccess )
										{
											Game.instance.CreateFlora( flora.floraTypeId, currLayer, rotation, new Vector3( flora.offsetX, flora.offsetY, flora.offsetZ ), flora.subRotation, flora.scale, flora.color, 0f, default( Color ) );
										}
									}
								}
								break;
							case EntityInfo.Type.WATER_CONTENT:
								TerrainGenOccupierWaterContent waterContent = occupier as TerrainGenOccupierWaterContent;
								if ( waterContent != null )
								{
									// Water content goes on the tile's top water layer and not on
									// the land layer.
									Game.instance.CreateWaterContent( waterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), waterContent.rotation );
								}
								break;
						}
					}
				}
				// Records the tile's heights as original after any levelling by neighbouring
				// resources that came earlier in the scan.
				currLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate( Game game )
	{
	}

	private bool TryGetTileData( FloorIntVector2 coord, out TerrainGenTileData tileData )
	{
		return TryGetTileData( coord.x, coord.y, out tileData );
	}

	/// <summary>
	/// Bounds are width × height, so the extra column and row of tileDatas count as off the map.
	/// tileData is null whenever false is returned.
	/// </summary>
	private bool TryGetTileData( int x, int y, out TerrainGenTileData tileData )
	{
		tileData = null;
		if ( x < 0 || x >= width || y < 0 || y >= height )
		{
			return false;
		}
		tileData = tileDatas[x, y];
		return true;
	}
}
