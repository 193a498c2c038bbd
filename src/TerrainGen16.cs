/*
 * Builds a terrain map for a tile floor from layered Perlin noise. It then decorates that map with
 * shore rocks, fish shoals, deep-sea water content, surface resource groups, shaft mines, tree
 * clusters, runestones and player start positions, and finally writes the corner heights back to
 * the floor tiles. Generate is the entry point and runs the stages in a fixed order. Each stage
 * reads the occupiers and the hasRock, hasMountainMine and isFreeReserved flags that earlier
 * stages left on the shared tileDatas grid, and the land and water masses rebuilt by
 * CalculateLandMasses. Every random draw after setup comes from the global UnityEngine.Random
 * stream seeded in Generate, so changing the number or order of draws shifts everything placed
 * later. GenerateEntities is a separate public step that turns the stored occupiers into game
 * entities.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class TerrainGen16 : TerrainGen 
{
	/// <summary>
	/// Land masses found by the latest CalculateLandMasses pass. The list is cleared and rebuilt on
	/// each pass, and landMassIdDict maps each mass's id to the same object.
	/// </summary>
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	/// <summary>
	/// Every playable tile of every land mass, concatenated during CalculateLandMasses.
	/// GenerateRunestones draws its candidate tiles from this list.
	/// </summary>
	private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();

	/// <summary>
	/// Connected below-sea-level regions, rebuilt alongside the land masses.
	/// GenerateSeaFishingLocations weights each one by its deep-sea tile count.
	/// </summary>
	private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
	private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();

	/// <summary>
	/// Per-resource placement targets. GenerateNaturalResources first fills this with surface
	/// amounts and later overwrites every entry with shaft-mine counts. Any code that runs
	/// afterwards, such as GenerateStartingLocations, therefore sees the mine counts.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Surface amount multiplier per resource, copied from the active spec. A resource with no
	/// entry uses 1.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Extra maximum shaft mines per resource. Only STONE and COAL are given an entry (1 each);
	/// every other resource reads 0.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Scales the size of each surface resource group. Resources missing from the spec are filled
	/// in with 1 before they are used.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Tile records indexed [x, y], sized one larger than the floor in each direction. Each record
	/// keeps four corner heights in heightData. The extra column and row let the noise pass write
	/// corners at x+1 and y+1, and let 2×2 rock marking reach past the last floor tile.
	/// </summary>
	private TerrainGenTileData[,] tileDatas;

	/// <summary>
	/// Sum of playable tiles across land masses. It is recomputed on each CalculateLandMasses pass
	/// and used for weighted land-mass picks and runestone counts.
	/// </summary>
	private int totalPlayableTiles;
	private int totalWaterTiles;

	/// <summary>
	/// Colour range for rocks and mines, chosen by biome in Generate.
	/// </summary>
	private ColourRange currentColourRange;

	/// <summary>
	/// Only currentLandMassId is reset at the start of each CalculateLandMasses pass; water mass
	/// ids keep counting from the previous pass.
	/// </summary>
	private int currentLandMassId;
	private int currentWaterMassId;

	private Game.Mode gameMode;

	private int width;
	private int height;

	/// <summary>
	/// Divisor that turns tile coordinates into Perlin sample coordinates. A larger value makes the
	/// features broader: at 30, one noise unit spans 30 tiles.
	/// </summary>
	private double perlinScaleFactor = 30f;

	/// <summary>
	/// The floor's own tile array. ConfirmHeights writes heights into it, and GenerateEntities
	/// places entities on its land layers.
	/// </summary>
	private FloorTile[,] floorTiles;

	private MapGenerationSettings settings;
	private int seed;

	/// <summary>
	/// Seeded from settings.seed. The fish pass reseeds it once per shore mass.
	/// </summary>
	private XXHash xxHash;

	/// <summary>
	/// Entry point. It captures the settings and floor size, seeds both random sources, sets up the
	/// height boundaries and mountain bands, then runs the stages. Later stages depend on flags and
	/// counts left by earlier ones, so the order of the calls at the end matters.
	/// </summary>
	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;

		width = floorData.width;
		height = floorData.height;

		this.gameMode = gameMode;

		// These two values are used only to size tileDatas below, which gets one extra column and
		// row beyond the floor.
		int numTilesPerChunkPerSide = width;

		int numChunksPerSide = height;

		floorTiles = floorData.tiles;

		seed = settings.seed;

		// Seeds the global stream that every later UnityEngine.Random call draws from.
		UnityEngine.Random.InitState(seed);

		xxHash = new XXHash(settings.seed);

		// Rebuilds the floor's layer boundaries from the biome's list. A boundary flagged
		// addSeaHeight is stored relative to sea level, so a height of 5 becomes
		// FloorData.seaLevel + 5. If no biome matches, the list stays empty.
		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find(_biome => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			for (int i = 0; i < biomeDataInfo.terrainHeightBoundaries.Count; i++)
			{
				TerrainHeightBoundary boundary = biomeDataInfo.terrainHeightBoundaries[i];
				if (boundary.addSeaHeight)
				{
					boundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(boundary);
			}
		}

		// The first rock height band sets the static mountain range used by TerrainGenTileData.
		// Without any bands, 23..28 is used.
		if (settings.rockHeightBands.Count > 0)
		{
			TerrainGenTileData.mountainMin = settings.rockHeightBands[0].min;
			TerrainGenTileData.mountainMax = settings.rockHeightBands[0].max;
		}
		else
		{
			TerrainGenTileData.mountainMin = 23;
			TerrainGenTileData.mountainMax = 28;
		}

		tileDatas = new TerrainGenTileData[numTilesPerChunkPerSide + 1, numChunksPerSide + 1];

		// Rock colour by biome. Any biome other than Desert or Snow uses the same ROCK_5 range as
		// Default.
		switch (settings.biomeType)
		{
			case BiomeId.Default:
			{
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];

				break;
			}
			case BiomeId.Desert:
			{
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];

				break;
			}
			case BiomeId.Snow:
			{
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];

				break;
			}
			default:
			{
				currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];

				break;
			}
		}

		// Stage order matters. Decoration needs the land masses and shore tiles. Water content and
		// resources avoid tiles that already hold rocks or occupiers. Trees skip occupied tiles.
		// Start locations check treeCount and the resource dictionaries. ConfirmHeights copies the
		// final heights.
		GenerateTerrain();
		DecorateTerrainAndGenerateFish();
		GenerateSeaFishingLocations();
		GenerateNaturalResources();
		GenerateTrees();
		GenerateRunestones();
		GenerateStartingLocations();
		ConfirmHeights();
	}

	/// <summary>
	/// Samples three noise layers at every grid point to get corner heights. It then finds land and
	/// water masses twice, with the land-group processing in between, and finalises each land mass.
	/// </summary>
	private void GenerateTerrain()
	{
		// Defaults, used when the active spec has no entry for the chosen water amount type. A
		// larger baseHeight raises the whole map and leaves less of it below sea level.
		int baseHeight = 100;
		float heightFactor = 70f;
		MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightTypeSpec;
		if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out waterAmountHeightTypeSpec))
		{
			baseHeight = waterAmountHeightTypeSpec.baseHeight;
			heightFactor = waterAmountHeightTypeSpec.heightRange;
		}

		Debug.LogFormat("baseHeight: {0}", baseHeight);
		Debug.LogFormat("heightFactor: {0}", heightFactor);

		// Allocates all (width+1)×(height+1) records first, because the next loop writes into
		// neighbours at x-1 and y-1.
		for (int x = 0; x < (width + 1); ++x)
		{
			for (int y = 0; y < (height + 1); ++y)
			{
				tileDatas[x, y] = new TerrainGenTileData
				{
					coord = new FloorIntVector2(x, y),
					heightData = new int[4]
				};
			}
		}

		// Each grid point is one shared corner. The height is baseHeight plus three octaves.
		// height1 spans 0..heightFactor at a 30-tile scale. height2 spans ±heightFactor at a
		// 75-tile scale. height3 spans ±0.3×heightFactor at a 12-tile scale. With the defaults 100
		// and 70, a point with noise 0.5, 0.5, 0.5 gives 100 + 35 + 0 + 0 = 135 before reshaping.
		for (int x = 0; x < (width + 1); ++x)
		{
			for (int y = 0; y < (height + 1); ++y)
			{
				// The seed modulo a different constant per layer shifts where each layer samples,
				// so different seeds produce different terrain and the layers do not line up.
				double xCoord = ((seed % 10000) + x) / perlinScaleFactor;
				double yCoord = ((seed % 10000) + y) / perlinScaleFactor;
				int height1 = Mathf.FloorToInt(Mathf.PerlinNoise((float)xCoord, (float)yCoord) * heightFactor);

				xCoord = ((seed % 11111) + x) / (perlinScaleFactor * 2.5f);
				yCoord = ((seed % 11111) + y) / (perlinScaleFactor * 2.5f);
				int height2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)xCoord, (float)yCoord) - 0.5f) * (heightFactor * 2f));

				xCoord = ((seed % 9999) + x) / (perlinScaleFactor * 0.4f);
				yCoord = ((seed % 9999) + y) / (perlinScaleFactor * 0.4f);
				var noise = Mathf.PerlinNoise((float)xCoord, (float)yCoord);
				int height3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)xCoord, (float)yCoord) - 0.5f) * (heightFactor * 0.6f));

				// The sum is reshaped in two steps, but only above sea level. Heights at or below
				// FloorData.seaLevel are kept unchanged.
				int height = baseHeight + height1 + height3 + height2;

				int seaLevelSurfaceHeight = FloorData.seaLevel;
				int mountainFinalHeight = 130;
				int mountainSeaLevelOffense = 60;
				// Land is stretched so that 60 units above sea level maps to 130. With sea level
				// S, a height of S + 30 gives yFactor 0.5 and becomes S + (130 − S) × 0.5.
				if (height > seaLevelSurfaceHeight)
				{
					float yFactor = (height - seaLevelSurfaceHeight) / (float)mountainSeaLevelOffense;
					height = Mathf.FloorToInt(seaLevelSurfaceHeight + (mountainFinalHeight - seaLevelSurfaceHeight) * yFactor);
				}

				// After stretching, anything above 115 gains three times its excess. For example,
				// 120 becomes 120 + 15 = 135.
				if (height > 115)
				{
					// Extra height for the highest peaks
					height += Mathf.FloorToInt((height - 115) * 3f);
				}

				// Grid point (x, y) is corner 2 of tile (x, y), corner 3 of tile (x−1, y), corner
				// 0 of tile (x, y−1) and corner 1 of tile (x−1, y−1). Neighbouring tiles therefore
				// always share identical corner heights.
				tileDatas[x, y].heightData[2] = height;

				if (x > 0)
				{
					tileDatas[x - 1, y].heightData[3] = height;
				}

				if (y > 0)
				{
					tileDatas[x, y - 1].heightData[0] = height;
				}

				if ((x > 0) && (y > 0))
				{
					tileDatas[x - 1, y - 1].heightData[1] = height;
				}
			}
		}

		// The first pass finds land masses so that ProcessLandMassLandGroups can work on them. The
		// second pass recomputes every mass, id and total from the tiles as they stand after that
		// step.
		CalculateLandMasses(0);

		ProcessLandMassLandGroups();

		// 2nd pass after the land groups have been processed
		CalculateLandMasses(1);

		// Covers the same x range, 1..width−1, that CalculateLandMasses scans.
		for (int x = 1; x < width; ++x)
		{
			for (int y = 0; y < height; ++y)
			{
				tileDatas[x, y].ProcessLowHeight();
			}
		}

		int shoreCount = 0;
		// Each land mass is finalised once, after the second pass has fixed its tile lists.
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			shoreCount += landMass.shoreTiles.Count;
			landMass.Finalise();
		}
	}

	/// <summary>
	/// Walks each land mass's shore tiles backwards in alternating stretches. Rock stretches place
	/// 2×2 mountains; fish stretches may draw one shoal through the pathfinder. Afterwards every
	/// mountain tile of the mass also gets a rock.
	/// </summary>
	private void DecorateTerrainAndGenerateFish()
	{
		// Share of the floor that is water. It appears in the fish divisor below, so maps with
		// less water get more fish per shore tile.
		float waterTileCountMultiplier = totalWaterTiles / (float)(width * height);
		// A default-constructed spec is used when the active spec has none for the chosen fish
		// amount type.
		MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
		if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
		{
			if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
			{
				fishAmountTypeSpec = foundSpec;
			}
		}

		foreach (TerrainGenLandMass shoreMass in landMasses)
		{
			// Only masses with more than shoreLimit shore tiles get rocks and fish along the
			// shore. Mountain tiles below are processed for every mass.
			if (shoreMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
			{
				// Scales stretch lengths with shore size, clamped to 1..5. For example, 300 shore
				// tiles × 0.01 rounds to 3.
				int sizeFactor = Mathf.RoundToInt(shoreMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);
				if (sizeFactor > 5)
				{
					sizeFactor = 5;
				}
				if (sizeFactor < 1)
				{
					sizeFactor = 1;
				}

				// The base fish count is multiplied by the whole number of "80 × water share"
				// blocks in the shore length. With 400 shore tiles and half the map water, that is
				// 400 / 40 = 10. A shore shorter than one block gives 0 fish.
				int totalFish = UnityEngine.Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);
				totalFish = Mathf.FloorToInt(totalFish * Mathf.FloorToInt(shoreMass.shoreTiles.Count / (80f * waterTileCountMultiplier)));

				// Reseeding per mass makes the first stretch length depend only on the seed and
				// the mass id, not on earlier draws.
				xxHash.SetSeed(seed + shoreMass.id);

				// The walk starts with a rock stretch of 20..30 × sizeFactor tiles. Later lengths
				// come from UnityEngine.Random.
				int safetyToggleCountDown = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
				int shoalStart = 0;
				int shoalSize = 0;
				int safetyToggleCountUp = 0;
				bool doRock = true;

				// Counts i down from the last shore tile to index 0, so the stretches follow the
				// stored shore order in reverse.
				int i = shoreMass.shoreTiles.Count;
				while (i-- > 0)
				{
					safetyToggleCountUp++;
					if (doRock)
					{
						// A 2×2 mountain covers this tile and its +x, +y and +x+y neighbours, so
						// all four are flagged hasRock. These indices stay inside the array
						// because tileDatas is one larger than the floor on each axis.
						TerrainGenTileData tileData = shoreMass.shoreTiles[i];
						tileData.hasRock = true;
						tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
						tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
						tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
						tileData.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
						});
					}
					else
					{
						// safetyToggleCountUp restarts at 0 on each stretch flip, so shoalStart is
						// an offset into the current fish stretch. When it is reached, the
						// pathfinder draws a shoal of shoalSize from this tile and takes fish off
						// totalFish by reference. shoalStart is then pushed further along by a
						// random offset.
						if ((shoalStart == safetyToggleCountUp))
						{
							FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, shoalSize, ref totalFish, shoreMass, tileDatas, shoreMass.shoreTiles[i], WaterContentID.ROCK_FISH);
							shoalStart += UnityEngine.Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
						}
					}

					safetyToggleCountDown--;
					if (safetyToggleCountDown == 0)
					{
						// The stretch has ended. Flip between rock and fish and draw a new length.
						// Fish stretches get 15..40 × sizeFactor tiles and rock stretches 20..50 ×
						// sizeFactor.
						safetyToggleCountUp = 0;
						doRock = !doRock;
						if (doRock)
						{
							safetyToggleCountDown = UnityEngine.Random.Range(20 * sizeFactor, 50 * sizeFactor);
						}
						else
						{
							safetyToggleCountDown = UnityEngine.Random.Range(15 * sizeFactor, 40 * sizeFactor);

							if (totalFish > 0)
							{
								// A shoal starts at least 6 tiles into the stretch and at least 6
								// tiles before either the stretch end or the shore end. For
								// example, countdown 60 and i = 100 give max offset 54 and a start
								// in 6..6 + round(48 × shoalStartOffsetMultiplier). If there is no
								// room, shoalSize is 0.
								shoalSize = UnityEngine.Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);
								int minShoalOffset = 6;
								int maxShoalOffset = Mathf.Min(safetyToggleCountDown, i) - 6;
								if (minShoalOffset < maxShoalOffset)
								{
									shoalStart = UnityEngine.Random.Range(minShoalOffset, minShoalOffset + Mathf.RoundToInt((maxShoalOffset - minShoalOffset) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
								}
								else
								{
									shoalSize = 0;
								}
							}
						}
					}
				}
			}

			// Mountain tiles get the same rock and 2×2 hasRock marking as shore rocks.
			foreach (TerrainGenTileData tileData in shoreMass.mountainTiles)
			{
				tileData.hasRock = true;
				tileData.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
					offsetZ = UnityEngine.Random.Range(-20f, -30f),
					subRotation = UnityEngine.Random.Range(0f, 360f),
					color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
				});

				tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
				tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
				tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
			}
		}
	}

	/// <summary>
	/// Places deep-sea water content, such as boats, on large water masses. This only happens when
	/// a fishing station building is available and the map has water. Each placement keeps other
	/// occupiers at least 4 tiles away along each direction and needs its whole rotated footprint
	/// inside the floor.
	/// </summary>
	private void GenerateSeaFishingLocations()
	{
		bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists(buildingInfo => buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable);
		Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);
		if (!hasFishingStation)
		{
			return;
		}

		// totalWaterTiles counts every below-sea tile of the final pass.
		if (totalWaterTiles == 0)
		{
			// Just a land-based Map that just has some freshwater ponds.
			return;
		}

		List<TerrainGenWaterContentSpec> waterContentSpecs = new List<TerrainGenWaterContentSpec>();
		MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
		if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
		{
			if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
			{
				fishAmountTypeSpec = foundSpec;
			}
		}

		// Each configured content type gets an amount in min..max−1, since the integer
		// Random.Range excludes its maximum.
		if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
		{
			foreach (var kvp in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
			{
				waterContentSpecs.Add(new TerrainGenWaterContentSpec
				{
					waterContentTypeId = kvp.Key,
					amount = UnityEngine.Random.Range(kvp.Value.min, kvp.Value.max)
				});
			}
		}

		if (waterContentSpecs.Count == 0)
		{
			return;
		}

		List<TerrainGenWaterMassWeighting> waterMassWeightings = new List<TerrainGenWaterMassWeighting>();

		foreach (TerrainGenWaterMass waterMass in waterMasses)
		{
			// Water masses with fewer than 10 deep-sea tiles are never chosen. The others are
			// weighted by their deep-sea tile count.
			if (waterMass.deepSeaTiles.Count >= 10)
			{
				waterMassWeightings.Add(new TerrainGenWaterMassWeighting
				{
					waterMass = waterMass,
					weighting = waterMass.deepSeaTiles.Count
				});
			}
		}

		if (waterMassWeightings.Count == 0)
		{
			return;
		}

		foreach (TerrainGenWaterContentSpec waterContentSpec in waterContentSpecs)
		{
			WaterContentInfo waterContentInfo = waterContentSpec.waterContentTypeId.ToInfo();
			int safetyCount2 = 30;
			// A content type gets at most 30 water-mass picks. Each pick tries at most 30 random
			// deep-sea tiles and stops at the first successful placement, so a type can end with
			// fewer than its amount.
			while (waterContentSpec.amount > 0 && safetyCount2-- > 0)
			{
				// Pick a waterMass
				TerrainGenWaterMassWeighting waterMassWeighting = CustomEnumExt.GetWeightingEntry<TerrainGenWaterMassWeighting>(waterMassWeightings);

				// Pick a deepseaTile
				int safetyCount3 = 30;
				while (safetyCount3-- > 0)
				{
					// A tile is rejected if it is occupied itself, or if any tile exactly 2 or 4
					// steps away along one of FloorIntVector2.allDirections is occupied. This
					// keeps placements apart.
					int deepSeaTileIdx = UnityEngine.Random.Range(0, waterMassWeighting.waterMass.deepSeaTiles.Count);
					TerrainGenTileData tileData = waterMassWeighting.waterMass.deepSeaTiles[deepSeaTileIdx];

					if ((tileData.occupiers != null) && (tileData.occupiers.Count > 0))
					{
						continue;
					}

					bool occupiersNearby = false;
					foreach (FloorIntVector2 direction in FloorIntVector2.allDirections)
					{
						FloorIntVector2 neighbourCoord = tileData.coord + (direction * 2);
						TerrainGenTileData neighbourTileData;
						if (TryGetTileData(neighbourCoord, out neighbourTileData) && (neighbourTileData.occupiers != null) && (neighbourTileData.occupiers.Count > 0))
						{
							occupiersNearby = true;
							break;
						}

						neighbourCoord = tileData.coord + (direction * 4);
						if (TryGetTileData(neighbourCoord, out neighbourTileData) && (neighbourTileData.occupiers != null) && (neighbourTileData.occupiers.Count > 0))
						{
							occupiersNearby = true;
							break;
						}
					}
					if (occupiersNearby)
					{
						continue;
					}

					// Pick a random rotation
					FloorIntVector2 randomRotation = FloorIntVector2.directions[(UnityEngine.Random.Range(0, 3))];

					// Finalise where the boat is going to be
					TerrainGenOccupierWaterContent finalOccupier = new TerrainGenOccupierWaterContent
					{
						coord = tileData.coord,
						rotation = randomRotation,
						waterContentTypeId = waterContentSpec.waterContentTypeId
					};

					// The whole footprint is checked for bounds before anything is added, so a
					// rejected tile leaves no partial occupiers. Footprint tiles get a
					// sub-occupier marker, and the anchor tile holds the real occupier.
					bool rotatedBoatSizeIsValid = true;
					foreach (var subOffset in waterContentInfo.baseOffsets)
					{
						FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset.coord, randomRotation.ToRotationInt());
						FloorIntVector2 finalCoord = tileData.coord + finalOffset;
						if (finalCoord.x < 0 || finalCoord.x >= width || finalCoord.y < 0 || finalCoord.y >= height)
						{
							rotatedBoatSizeIsValid = false;
							break;
						}
					}

					if (rotatedBoatSizeIsValid)
					{
						tileData.AddOccupier(finalOccupier);
						foreach (var subOffset in waterContentInfo.baseOffsets)
						{
							FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset.coord, randomRotation.ToRotationInt());
							FloorIntVector2 finalCoord = tileData.coord + finalOffset;
							TerrainGenTileData occupierTileData = tileDatas[finalCoord.x, finalCoord.y];
							occupierTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
						}
						waterContentSpec.amount--;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Places resources in two rounds. Surface groups are spread by the pathfinder on mid-height
	/// land. Then 3×3 shaft mines are fitted either on flat ground or facing out from a mountain
	/// tile, each with a reserved access way in front and rocks behind.
	/// </summary>
	private void GenerateNaturalResources()
	{
		// Set up the surface related stuff
		int surfaceMinAmount = 200;
		int surfaceMaxAmount = 350;
		// Amount types without a case keep the 200..350 default.
		switch (settings.naturalResourceAmountType)
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				surfaceMinAmount = 100;
				surfaceMaxAmount = 180;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				surfaceMinAmount = 150;
				surfaceMaxAmount = 250;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				surfaceMinAmount = 350;
				surfaceMaxAmount = 500;
				break;
		}

		if (landMasses.Count == 0)
		{
			return;
		}

		if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
		{
			foreach (var kvp in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict)
			{
				naturalResourceMultiplierDict[kvp.Key] = kvp.Value.surfaceMultiplier;
				naturalResourceSurfaceDensityMultiplierDict[kvp.Key] = kvp.Value.surfaceDensityMultiplier;
			}
		}

		// Each resource's surface amount is floor(min × multi) to floor(max × multi)−1. For
		// example, Medium with a 0.5 multiplier draws from Range(75, 125).
		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float multi = 1f;
			float x;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out x))
			{
				multi = x;
			}

			if (!naturalResourceSurfaceDensityMultiplierDict.ContainsKey(naturalResourceTypeId))
			{
				naturalResourceSurfaceDensityMultiplierDict[naturalResourceTypeId] = 1f;
			}

			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(surfaceMinAmount * multi), Mathf.FloorToInt(surfaceMaxAmount * multi));
		}

		foreach (var kvp in naturalResourceAmountDict)
		{
			int amountToPlace = kvp.Value;
			int safetyCount = 100;
			// Surface
			while ((amountToPlace > 0) && safetyCount-- > 0)
			{
				// Picks a land mass in proportion to its playable tiles. With masses of 300 and
				// 100, indices 0..299 select the first mass and 300..399 the second.
				int rndLandTileIndex = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass landMass = null;
				int runningTotal = 0;
				foreach (TerrainGenLandMass lm in landMasses)
				{
					runningTotal += lm.totalPlayableTiles;
					if (rndLandTileIndex < runningTotal)
					{
						landMass = lm;
						break;
					}
				}

				// Masses with 30 or fewer land tiles take no surface groups. Each pick, including
				// a skipped one, uses one of the 100 attempts.
				if ((landMass != null) && (landMass.landTiles.Count > 30))
				{
					// Group size is 20..79 × the density multiplier, multiplied by ceil(min(4,
					// landTiles / 200)) and capped at what remains. For example, 500 land tiles
					// give ceil(2.5) = 3 times the base size.
					int amountInGroup = Mathf.FloorToInt(UnityEngine.Random.Range(20, 80) * naturalResourceSurfaceDensityMultiplierDict[kvp.Key]);

					int numGroups = Mathf.CeilToInt(Mathf.Min(4, (landMass.landTiles.Count / 200f)));
					amountInGroup *= numGroups;

					if (amountInGroup > amountToPlace)
					{
						amountInGroup = amountToPlace;
					}

					TerrainGenTileData originTileData = null;
					bool validPosition = false;
					int safeyCount2 = 20;
					// Looks for an unoccupied origin whose corners are all above 94 but not all
					// above 115. After 20 misses the last random tile is still used, because the
					// check below tests only for null.
					while ((!validPosition) && safeyCount2-- > 0)
					{
						originTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
						if ((originTileData.occupiers == null) && originTileData.IsAllAboveHeight(94) && !originTileData.IsAllAboveHeight(115))
						{
							validPosition = true;
						}
					}

					if (originTileData != null)
					{
						TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup
						{
							naturalResourceTypeId = kvp.Key,
							amount = 0,
							naturalResources = new List<TerrainGenOccupierNaturalResource>()
						};

						// The pathfinder grows the group from the origin and lowers amountToPlace
						// by reference as it places resources.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, surfaceNaturalResourceGroup, amountInGroup, ref amountToPlace, landMass, tileDatas, originTileData);

						// Only groups that received at least one resource are completed and
						// registered with the land mass.
						if (surfaceNaturalResourceGroup.amount > 0)
						{
							surfaceNaturalResourceGroup.Complete();
							landMass.AddNaturalResourceGroup(surfaceNaturalResourceGroup);
						}
					}
				}
			}
		}

		// Base shaft-mine counts by amount type. Any other type leaves both at 0.
		int minMountainMineCount = 0;
		int maxMountainMineCount = 0;

		switch (settings.naturalResourceAmountType)
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minMountainMineCount = 1;
				maxMountainMineCount = 1;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minMountainMineCount = 2;
				maxMountainMineCount = 2;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minMountainMineCount = 3;
				maxMountainMineCount = 4;
				break;
		}

		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			int extraCount;
			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId, out extraCount);

			float multi = 1f;
			MapGenerationSpec.NaturalResourceSpec naturalResourceSpec;
			if ((CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null) && CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(naturalResourceTypeId, out naturalResourceSpec))
			{
				multi = naturalResourceSpec.shaftMultiplier;
			}

			// This overwrites each surface amount with a mine count. Because the integer maximum
			// is exclusive, Medium with multiplier 1 gives Range(2, 3) = 2 for most resources and
			// Range(2, 3) = 2 for STONE as well. Plenty STONE gives Range(3, 5), which is 3 or 4.
			// A minimum equal to the maximum returns that minimum.
			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.RoundToInt(minMountainMineCount * multi), Mathf.RoundToInt((maxMountainMineCount + extraCount) * multi));
		}

		FloraInfo mountainNaturalResourceMine = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

		// Unrotated offsets, relative to the mine anchor, of the tiles behind the mine that
		// receive 2×2 rocks. Rotating by the mine's rotation orients them.
		List<FloorIntVector2> takenSpaceOffsetsLeft = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};

		// Unrotated access-way tiles in front of the mine. They must be dry land with no rock,
		// mine or reservation, and are then marked isFreeReserved and cleared.
		List<FloorIntVector2> accessWayTakenSpaceOffsetsLeft = new List<FloorIntVector2>()
		{
			new FloorIntVector2(0, -2),
			new FloorIntVector2(-1, -2),
			new FloorIntVector2(-2, -2),
			new FloorIntVector2(1, -2),
			new FloorIntVector2(2, -2),
			new FloorIntVector2(0, -3),
			new FloorIntVector2(-2, -3),
			new FloorIntVector2(-1, -3),
			new FloorIntVector2(1, -3),
			new FloorIntVector2(2, -3),
			new FloorIntVector2(0, -4),
			new FloorIntVector2(-1, -4),
			new FloorIntVector2(1, -4)
		};

		// A column of four tiles beside the access way that must be free of rock and mines. If
		// that fails, the mirrored column (x negated) is tried.
		List<FloorIntVector2> accessWayFreeOffestsLeft = new List<FloorIntVector2>()
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
			new FloorIntVector2(-3, -4)
		};

		List<BuildingBaseOffset> sideMountain2By2 = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

		foreach (var kvp in naturalResourceAmountDict)
		{
			int amountToPlace = kvp.Value;
			int safetyCount = 100;
			// Each mine attempt picks a land mass uniformly rather than by size. Too-small masses
			// use up one of the 100 attempts.
			while ((amountToPlace > 0) && safetyCount-- > 0)
			{
				// main landmass
				int rndLandMassIdx = UnityEngine.Random.Range(0, landMasses.Count);
				TerrainGenLandMass landMass = landMasses[rndLandMassIdx];

				// Each existing entry in the mass's shaftMineDict raises the land-tile threshold
				// by 60. For example, two entries require more than 200 land tiles.
				int minSpace = 80;

				if (landMass.shaftMineDict != null)
				{
					minSpace += landMass.shaftMineDict.Count * 60;
				}

				if (landMass.landTiles.Count <= minSpace)
				{
					continue;
				}

				bool validMinePosition = false;

				int safetyCount2 = 20;
				while ((!validMinePosition) && safetyCount2-- > 0)
				{
					TerrainGenTileData origin = null;
					FloorIntVector2 rot = FloorIntVector2.DEFAULT_ROTATION;

					// Somewhere on the flat. Rock formation is built outward from here
					if ((UnityEngine.Random.Range(0, 2) == 0) || landMass.mountainTiles.Count == 0)
					{
						// Up to 11 random playable tiles are tried. The loop leaves early on an
						// unoccupied one, but otherwise keeps the last pick.
						int safetyCount3 = 10;
						do
						{
							origin = landMass.playableTiles[(UnityEngine.Random.Range(0, landMass.playableTiles.Count))];
							if (origin.occupiers == null)
							{
								break;
							}
						} while (safetyCount3-- > 0);

						rot = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						// Mountain tiles whose corners are all above 113 are skipped. Otherwise
						// the first direction whose tile 2 steps away is mid-height, not all above
						// 115, and rock-free becomes both the origin and the mine's facing.
						TerrainGenTileData mountainOrigin = landMass.mountainTiles[(UnityEngine.Random.Range(0, landMass.mountainTiles.Count))];
						if (mountainOrigin.IsAllAboveHeight(113))
						{
							continue;
						}

						foreach (FloorIntVector2 direction in FloorIntVector2.directions)
						{
							FloorIntVector2 coord = mountainOrigin.coord + (direction * 2);
							if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
							{
								continue;
							}

							TerrainGenTileData tileData = tileDatas[coord.x, coord.y];

							if (!tileData.IsAllAboveHeight(93))
							{
								continue;
							}

							if (tileData.IsAllAboveHeight(115))
							{
								continue;
							}

							if (tileData.hasRock)
							{
								continue;
							}

							rot = direction;
							origin = tileDatas[coord.x, coord.y];
							break;
						}
					}

					if (origin != null)
					{
						// The origin and its eight neighbours are each tried as the anchor, from
						// (+1, +1) down to (−1, −1). The first anchor that passes every check is
						// used.
						for (int x = 1; x >= -1; x--)
						{
							for (int y = 1; y >= -1; y--)
							{
								FloorIntVector2 testCoord = new FloorIntVector2(origin.coord.x + x, origin.coord.y + y);
								if (testCoord.x < 0 || testCoord.y < 0 || testCoord.x >= width || testCoord.y >= height)
								{
									validMinePosition = false;
									break;
								}

								TerrainGenTileData testTileData = tileDatas[testCoord.x, testCoord.y];

								// Leave space in front of the shaft for the shaft support
								FloorIntVector2 frontOffset = testTileData.coord + (rot * 2);
								// The tile 2 steps ahead in the facing direction must be inside
								// the floor and rock-free.
								if (frontOffset.x < 0 || frontOffset.y < 0 || frontOffset.x >= width || frontOffset.y >= height)
								{
									validMinePosition = false;
									break;
								}
								if (tileDatas[frontOffset.x, frontOffset.y].hasRock)
								{
									validMinePosition = false;
									break;
								}

								validMinePosition = true;
								// Every rotated tile of the 3×3 mine footprint must be in bounds,
								// unoccupied, dry, not already part of a mine and not reserved by
								// another mine's access way.
								foreach (var subOffset in mountainNaturalResourceMine.baseOffsets)
								{
									FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset.coord, rot.ToRotationInt());
									FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
									if (finalCoord.x < 0 || finalCoord.y < 0 || finalCoord.x >= width || finalCoord.y >= height)
									{
										validMinePosition = false;
										break;
									}
									TerrainGenTileData mineTileData = tileDatas[finalCoord.x, finalCoord.y];
									if (mineTileData.occupiers != null)
									{
										validMinePosition = false;
										break;
									}
									if (mineTileData.hasMountainMine)
									{
										validMinePosition = false;
										break;
									}
									if (mineTileData.IsBelowSeaLevel())
									{
										validMinePosition = false;
										break;
									}
									if (mineTileData.isFreeReserved)
									{
										validMinePosition = false;
										break;
									}
								}

								if (validMinePosition)
								{
									foreach (var subOffset in accessWayTakenSpaceOffsetsLeft)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										if (finalCoord.x < 0 || finalCoord.y < 0 || finalCoord.x >= width || finalCoord.y >= height)
										{
											validMinePosition = false;
											break;
										}
										TerrainGenTileData mineTileData = tileDatas[finalCoord.x, finalCoord.y];
										if (mineTileData.IsBelowSeaLevel())
										{
											validMinePosition = false;
											break;
										}
										if (mineTileData.hasRock)
										{
											validMinePosition = false;
											break;
										}
										if (mineTileData.hasMountainMine)
										{
											validMinePosition = false;
											break;
										}
										if (mineTileData.isFreeReserved)
										{
											validMinePosition = false;
											break;
										}
									}
								}

								if (validMinePosition)
								{
									foreach (var subOffset in accessWayFreeOffestsLeft)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										if (finalCoord.x < 0 || finalCoord.y < 0 || finalCoord.x >= width || finalCoord.y >= height)
										{
											validMinePosition = false;
											break;
										}
										TerrainGenTileData mineTileData = tileDatas[finalCoord.x, finalCoord.y];
										if (mineTileData.IsBelowSeaLevel())
										{
											validMinePosition = false;
											break;
										}
										if (mineTileData.hasRock)
										{
											validMinePosition = false;
											break;
										}
										if (mineTileData.hasMountainMine)
										{
											validMinePosition = false;
											break;
										}
									}

									if (!validMinePosition)
									{
										// Test the other side
										validMinePosition = true;
										foreach (FloorIntVector2 _subOffset in accessWayFreeOffestsLeft)
										{
											FloorIntVector2 subOffset = _subOffset;
											subOffset.x = -subOffset.x;		// flip the offset
											FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
											FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
											if (finalCoord.x < 0 || finalCoord.y < 0 || finalCoord.x >= width || finalCoord.y >= height)
											{
												validMinePosition = false;
												break;
											}
											TerrainGenTileData mineTileData = tileDatas[finalCoord.x, finalCoord.y];
											if (mineTileData.IsBelowSeaLevel())
											{
												validMinePosition = false;
												break;
											}
											if (mineTileData.hasRock)
											{
												validMinePosition = false;
												break;
											}
											if (mineTileData.hasMountainMine)
											{
												validMinePosition = false;
												break;
											}
										}
									}
								}

								// Places the mine on the anchor and marks its footprint. It then
								// reserves the access way, lays rocks behind, registers the shaft
								// with the land mass and clears the access way.
								if (validMinePosition)
								{
									// Finalise
									testTileData.AddOccupier(new TerrainGenOccupierMountainMine
									{
										naturalResourceTypeId = kvp.Key,
										coord = testTileData.coord,
										rotation = rot,
										color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
									});

									foreach (var subOffset in mountainNaturalResourceMine.baseOffsets)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset.coord, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										TerrainGenTileData finalTileData = tileDatas[finalCoord.x, finalCoord.y];
										finalTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
										finalTileData.hasMountainMine = true;
									}

									foreach (var subOffset in accessWayTakenSpaceOffsetsLeft)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										if (finalCoord.x >= 0 && finalCoord.y >= 0 && finalCoord.x < width && finalCoord.y < height)
										{
											tileDatas[finalCoord.x, finalCoord.y].isFreeReserved = true;
										}
									}

									amountToPlace--;

									// Each tile behind the mine has its occupiers dropped. It then
									// gets a 2×2 rock unless the rock's footprint touches a
									// natural resource, leaves the floor or overlaps a reserved
									// access-way tile.
									foreach (var subOffset in takenSpaceOffsetsLeft)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										if ((finalCoord.x >= 0) && (finalCoord.y >= 0) && (finalCoord.x < width) && (finalCoord.y < height))
										{
											TerrainGenTileData finalTileData = tileDatas[finalCoord.x, finalCoord.y];
											finalTileData.occupiers = null;

											bool canPlaceRock = true;

											foreach (var rockOffset in sideMountain2By2)
											{
												FloorIntVector2 rockCoord = new FloorIntVector2(finalCoord.x + rockOffset.coord.x, finalCoord.y + rockOffset.coord.y);
												if (tileDatas[rockCoord.x, rockCoord.y].occupiers != null)
												{
													foreach (var occupier in tileDatas[rockCoord.x, rockCoord.y].occupiers)
													{
														if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
														{
															canPlaceRock = false;
															break;
														}
													}
												}
												if ((rockCoord.x < 0) || (rockCoord.y < 0) || (rockCoord.x >= width) || (rockCoord.y >= height))
												{
													canPlaceRock = false;
													break;
												}
												if (tileDatas[rockCoord.x, rockCoord.y].isFreeReserved)
												{
													canPlaceRock = false;
													break;
												}
											}

											if (canPlaceRock)
											{
												finalTileData.AddOccupier(new TerrainGenOccupierFlora
												{
													floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
													offsetZ = UnityEngine.Random.Range(-20f, -30f),
													subRotation = UnityEngine.Random.Range(0f, 360f),
													color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
												});
											}
										}
									}

									// This raises the count that the minSpace check uses for later
									// mines on this mass.
									landMass.AddShaftMine(kvp.Key);

									// Clears anything on the access way, including rocks from
									// earlier stages. These tiles were already bounds-checked
									// during validation.
									foreach (var subOffset in accessWayTakenSpaceOffsetsLeft)
									{
										FloorIntVector2 finalOffset = FloorIntVector2.Rotate(subOffset, rot.ToRotationInt());
										FloorIntVector2 finalCoord = testTileData.coord + finalOffset;
										TerrainGenTileData finalTileData = tileDatas[finalCoord.x, finalCoord.y];
										finalTileData.occupiers = null;
									}

									// Leaves the y loop. The check below leaves the x loop, and
									// the true flag then ends the retry loop.
									break;
								}
							}

							if (validMinePosition)
							{
								break;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Grows roughly circular tree clusters on each land mass with more than 50 playable tiles. The
	/// count depends on biome and tree amount type. Each cluster is shaped by noise and limited to
	/// mid-height, dry, rock-free tiles.
	/// </summary>
	private void GenerateTrees()
	{
		int id = 0;
		foreach (TerrainGenLandMass mass in landMasses)
		{
			if (mass.playableTiles.Count > 50)
			{
				int countTotal = 0;
				// Fraction of playable tiles to plant. For example, Default with Medium and 400
				// tiles gives 120. Snow and Desert with an unlisted amount type, and biomes other
				// than these three, leave countTotal at 0, so they get no trees.
				switch (settings.biomeType)
				{
					case BiomeId.Snow:
					{
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.1f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Medium:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.4f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Plenty:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.7f);
								break;
							}
						}

						break;
					}
					case BiomeId.Desert:
					{
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.02f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Medium:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.1f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Plenty:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.3f);
								break;
							}
						}

						break;
					}
					case BiomeId.Default:
					{
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.05f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Medium:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.3f);
								break;
							}
							case MapGenerationSettings.TreeAmountType.Plenty:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.5f);
								break;
							}
							default:
							{
								countTotal = Mathf.FloorToInt(mass.playableTiles.Count * 0.2f);
								break;
							}
						}

						break;
					}
				}

				// Holds the mass's playable tile count. It is used below as a size threshold.
				int mapWidth = mass.playableTiles.Count;
				int count = 100;
				// At most 100 cluster attempts. A cluster runs to completion even if it pushes
				// countTotal below zero.
				while ((countTotal > 0) && (count-- > 0))
				{
					TerrainGenTileData tileData = mass.playableTiles[UnityEngine.Random.Range(0, mass.playableTiles.Count)];
					if ((tileData.occupiers == null) || (tileData.occupiers.Count == 0))
					{
						// The minimum corner height is 91..94. Masses under 300 tiles always use
						// 94.
						int sizeOffset = UnityEngine.Random.Range(91, 95); // Flora will gen above this value
						if (mapWidth < 300)
						{
							sizeOffset = 94;
						}

						int size;
						float maxNoise;
						switch (settings.biomeType)
						{
							case BiomeId.Snow:
							{
								size = UnityEngine.Random.Range(8, 30);
								maxNoise = UnityEngine.Random.Range(0.0f, 0.6f);

								break;
							}
							case BiomeId.Desert:
							{
								size = UnityEngine.Random.Range(4, 8);
								maxNoise = UnityEngine.Random.Range(0.4f, 0.9f);

								break;
							}
							default:
							{
								size = UnityEngine.Random.Range(6, 24);
								maxNoise = UnityEngine.Random.Range(0.0f, 0.8f);

								break;
							}
						}

						FloraID decorationFloraId = FloraID.CYPRESS_TREE;
						if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
						{
							decorationFloraId = FloraID.FIR_TREE;
						}

						for (int x = -size; x <= size; x++)
						{
							for (int y = -size; y <= size; y++)
							{
								FloorIntVector2 potentialTreeCoord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y);
								// Only tiles closer than size/2 to the centre are planted. For
								// example, size 20 gives a disc of radius just under 10.
								if ((FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y)) >= (size / 2f))
								|| (potentialTreeCoord.x < 0) || (potentialTreeCoord.y < 0) || (potentialTreeCoord.x >= width) || (potentialTreeCoord.y >= height))
								{
									continue;
								}

								TerrainGenTileData potentialTreeTileData = tileDatas[potentialTreeCoord.x, potentialTreeCoord.y];

								if (potentialTreeTileData.IsBelowSeaLevel())
								{
									continue;
								}

								if (!potentialTreeTileData.IsAllAboveHeight(sizeOffset))
								{
									continue;
								}

								if (potentialTreeTileData.IsAllAboveHeight(115))
								{
									continue;
								}

								if (potentialTreeTileData.hasRock)
								{
									continue;
								}

								// Noise at a 6-tile scale, shifted by the remaining attempt count
								// so each cluster samples a different pattern. A tile is planted
								// only if its noise does not exceed maxNoise, so a low maxNoise
								// gives sparse clusters.
								double xCoord = ((seed % 8888) + potentialTreeCoord.x + count) / (perlinScaleFactor * 0.2f);
								double yCoord = ((seed % 8888) + potentialTreeCoord.y + count) / (perlinScaleFactor * 0.2f);
								var noise = Mathf.PerlinNoise((float)xCoord, (float)yCoord);

								if (noise > maxNoise)
								{
									continue;
								}

								// Snow always plants firs and Desert palms. Default plants palms
								// near the shore or on masses under 160 tiles, and otherwise keeps
								// the cypress or fir chosen for the cluster.
								switch (settings.biomeType)
								{
									case BiomeId.Snow:
									{
										decorationFloraId = FloraID.FIR_TREE;

										break;
									}
									case BiomeId.Desert:
									{
										decorationFloraId = FloraID.PALM_TREE;

										break;
									}
									default:
									{
										if (!potentialTreeTileData.IsAllAboveHeight(FloorData.seaLevel + 4) || (mapWidth < 160))
										{
											decorationFloraId = FloraID.PALM_TREE;
										}

										break;
									}
								}

								countTotal--;
								id++;
								mass.treeCount++;
								// treeCount is read later by GenerateStartingLocations. The colour
								// is keyed on seed + id, so each tree gets its own entry.
								potentialTreeTileData.AddOccupier(new TerrainGenOccupierFlora
								{
									floraTypeId = decorationFloraId,
									scale = UnityEngine.Random.Range(0.8f, 1.4f),
									subRotation = UnityEngine.Random.Range(0, 360),
									offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
									offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
									color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + id)
								});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Scatters small and large runestones in numbers proportional to the total playable tiles.
	/// Each stone gets up to 20 tries on a random unoccupied playable tile whose footprint fits
	/// inside the floor.
	/// </summary>
	private void GenerateRunestones()
	{
		if (landMasses.Count == 0)
		{
			return;
		}

		if (settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None)
		{
			return;
		}

		int smallRunestoneCount = 0;
		int largeRunestoneCount = 5;
		MapGenerationSpec.RunestoneAmountTypeSpec runestoneAmountTypeSpec;
		if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null && CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out runestoneAmountTypeSpec))
		{
			// Counts are the total playable tiles divided by a random tiles-per-stone figure. For
			// example, 6000 tiles at 1500 per stone gives 4. Without a spec entry, no runestones
			// are placed.
			int playableTilesPerSmallRunestone = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForSmallRunestoneMaxAmount);
			int playableTilesPerLargeRunestone = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForLargeRunestoneMaxAmount);

			smallRunestoneCount = Mathf.FloorToInt(totalPlayableTiles / (float)playableTilesPerSmallRunestone);
			largeRunestoneCount = Mathf.FloorToInt(totalPlayableTiles / (float)playableTilesPerLargeRunestone);
		}
		else
		{
			return;
		}

		FloraInfo smallRunestoneInfo = FloraID.Small_Runestone.ToInfo();

		while (smallRunestoneCount-- > 0)
		{
			int safetyCount = 20;
			while (safetyCount-- > 0)
			{
				TerrainGenTileData randomTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
				if ((randomTileData.occupiers == null))
				{
					bool skip = false;
					foreach (var baseOffset in smallRunestoneInfo.baseOffsets)
					{
						FloorIntVector2 coord = randomTileData.coord + baseOffset.coord;
						if ((coord.x < 0) || (coord.x >= width) || (coord.y < 0) || (coord.y >= height))
						{
							skip = true;
							break;
						}
					}
					if (skip)
					{
						continue;
					}

					// Clears whatever occupies the footprint tiles, such as trees, before the
					// stone is added to the anchor tile.
					foreach (var baseOffset in smallRunestoneInfo.baseOffsets)
					{
						FloorIntVector2 coord = randomTileData.coord + baseOffset.coord;
						tileDatas[coord.x, coord.y].occupiers = null;
					}

					randomTileData.AddOccupier(new TerrainGenOccupierFlora
					{
						floraTypeId = FloraID.Small_Runestone,
						subRotation = UnityEngine.Random.Range(0, 360)
					});
					break;
				}
			}
		}

		FloraInfo largeRunestoneInfo = FloraID.Large_Runestone.ToInfo();

		while (largeRunestoneCount-- > 0)
		{
			int safetyCount = 20;
			while (safetyCount-- > 0)
			{
				TerrainGenTileData randomTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
				if ((randomTileData.occupiers == null))
				{
					bool skip = false;
					foreach (var baseOffset in largeRunestoneInfo.baseOffsets)
					{
						FloorIntVector2 coord = randomTileData.coord + baseOffset.coord;
						if ((coord.x < 0) || (coord.x >= width) || (coord.y < 0) || (coord.y >= height))
						{
							skip = true;
							break;
						}
					}
					if (skip)
					{
						continue;
					}

					foreach (var baseOffset in largeRunestoneInfo.baseOffsets)
					{
						FloorIntVector2 coord = randomTileData.coord + baseOffset.coord;
						tileDatas[coord.x, coord.y].occupiers = null;
					}

					randomTileData.AddOccupier(new TerrainGenOccupierFlora
					{
						floraTypeId = FloraID.Large_Runestone,
						subRotation = UnityEngine.Random.Range(0, 360)
					});
					break;

				}
			}
		}
	}

	/// <summary>
	/// Chooses one headquarters position and rotation per player, in GAME mode only. A position
	/// must sit on a land mass with trees and stone, and is cleared of occupiers around it.
	/// </summary>
	private void GenerateStartingLocations()
	{
		if (gameMode != Game.Mode.GAME)
		{
			return;
		}

		// The start marker's footprint, widened by one tile on each side along x.
		List<BuildingBaseOffset> scenarioPlayerStart = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
		scenarioPlayerStart.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(-1, 0)
		});
		scenarioPlayerStart.Add(new BuildingBaseOffset
		{
			coord = new FloorIntVector2(1, 0)
		});

		// With no player specs, one start position is still generated.
		int playerCount = settings.playerSpecs.Count;
		if (playerCount == 0)
		{
			playerCount = 1;
		}

		settings.players.Clear();

		for (int i = 0; i < playerCount; i++)
		{
			// Up to 250 random coordinates are tried per player. Each one is tested in every
			// rotation.
			int safetyCount = 250;
			TerrainGenPlayerData playerData = new TerrainGenPlayerData
			{
				playerId = i,
			};

			// Tracks a fallback when the stone rule rejects everything. It keeps the coordinate
			// and rotation whose nearest surface stone group was closest, with minHqDistance as
			// the accepting radius.
			float minClosestStoneDistance = float.MaxValue;
			float minHqDistance = 25;

			bool validHQ = false;
			while (!validHQ && (safetyCount-- > 0))
			{
				// main landmass
				TerrainGenLandMass landMass = null;
				// Up to 31 random land masses are tried for at least 100 land tiles, 20 trees and
				// 50 stone in naturalResourceDict. If none qualifies, the last one picked is used.
				int safetyCount2 = 30;
				do
				{
					landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
					if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && (landMass.naturalResourceDict != null) && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && (landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50))
					{
						break;
					}
				} while (safetyCount2-- > 0);

				if (landMass == null)
				{
					continue;
				}

				FloorIntVector2 rndCoord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)].coord;

				foreach (var rot in FloorIntVector2.directions)
				{
					Debug.LogFormat("HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safetyCount, rndCoord, rot);

					validHQ = true;

					if (validHQ)
					{
						// Each rotated footprint tile must be inside the floor, dry and rock-free.
						// A tile with all corners above 116 also rejects the position.
						foreach (var baseOffset in scenarioPlayerStart)
						{
							FloorIntVector2 finalOffset = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
							FloorIntVector2 coord = rndCoord + finalOffset;
							if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
							{
								validHQ = false;
								break;
							}
							TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
							if (tileData.IsAllAboveHeight(116))
							{
								validHQ = false;
							}

							if (tileData.IsBelowSeaLevel())
							{
								validHQ = false;
								break;
							}

							if (tileData.hasRock)
							{
								validHQ = false;
								break;
							}
						}
					}

					int stoneAmount;
					// Prefer to be closer to stone.
					if (validHQ && naturalResourceAmountDict.TryGetValue(NaturalResourceID.STONE, out stoneAmount))
					{
						// At this point naturalResourceAmountDict holds the shaft-mine counts
						// written in GenerateNaturalResources. The stone-distance rule therefore
						// applies only when the STONE entry exceeds 20.
						if (stoneAmount > 20)
						{
							Debug.LogFormat("STONE AMOUNT! amount: {0}", stoneAmount);
							bool closestStoneMatchesMin = false;
							float nearestStoneDistance = float.MaxValue;
							if (landMass.surfaceNaturalResourceGroupDict != null)
							{
								List<TerrainGenSurfaceNaturalResourceGroup> surfaceStoneList;
								if (landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out surfaceStoneList))
								{
									foreach (var surfaceStone in surfaceStoneList)
									{
										float distanceToSurfaceStone = FloorIntVector2.Distance(rndCoord, surfaceStone.centreCoord);
										// A surface stone group within 25 tiles accepts the spot
										// immediately. Otherwise the nearest distance is compared
										// with the best fallback so far, and this rotation is
										// rejected.
										if (distanceToSurfaceStone < minHqDistance)
										{
											closestStoneMatchesMin = true;
											break;
										}
										else if (distanceToSurfaceStone < nearestStoneDistance)
										{
											nearestStoneDistance = distanceToSurfaceStone;
										}
									}
								}
							}

							if (!closestStoneMatchesMin)
							{
								if (nearestStoneDistance < minClosestStoneDistance)
								{
									playerData.coord = rndCoord;
									playerData.rotation = rot;
									minClosestStoneDistance = nearestStoneDistance;
								}
								validHQ = false;
							}
						}
					}

					// Rejects the spot if any tile within one step of the footprint has a STONE
					// natural resource as its first occupier.
					if (validHQ)
					{
						foreach (var baseOffset in scenarioPlayerStart)
						{
							for (int x = -1; x <= 1; x++)
							{
								for (int y = -1; y <= 1; y++)
								{
									FloorIntVector2 finalOffset = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
									FloorIntVector2 coord = rndCoord + finalOffset + new FloorIntVector2(x, y);
									if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
									{
										continue;
									}
									TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
									if (tileData.occupiers == null)
									{
										continue;
									}
									if (tileData.occupiers.Count == 0)
									{
										continue;
									}
									if (tileData.occupiers[0] is TerrainGenOccupierNaturalResource)
									{
										if ((tileData.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE)
										{
											validHQ = false;
											break;
										}
									}
								}

								if (!validHQ)
								{
									break;
								}
							}

							if (!validHQ)
							{
								break;
							}
						}
					}

					if (validHQ)
					{
						playerData.coord = rndCoord;
						playerData.rotation = rot;
						validHQ = true;
						break;
					}
				}
			}

			Debug.Log("#TERRAINGEN# HQ: coord:" + playerData.coord + "rot:" + playerData.rotation + "");

			// Clears occupiers within 2 tiles of every footprint tile, then a 7×7 square around
			// the anchor. If no attempt succeeded, this runs at the fallback or the default
			// coordinate.
			foreach (var baseOffset in scenarioPlayerStart)
			{
				for (int x = -2; x <= 2; x++)
				{
					for (int y = -2; y <= 2; y++)
					{
						FloorIntVector2 finalOffset = FloorIntVector2.Rotate(baseOffset.coord, playerData.rotation.ToRotationInt());
						FloorIntVector2 coord = playerData.coord + finalOffset + new FloorIntVector2(x, y);
						if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
						{
							continue;
						}
						TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
						tileData.ClearOccupiers();
					}
				}
			}

			int clearRadiusX = 3;
			int clearRadiusY = 3;

			for (int x = -clearRadiusX; x <= clearRadiusX; x++)
			{
				for (int y = -clearRadiusY; y <= clearRadiusY; y++)
				{
					FloorIntVector2 coord = playerData.coord + new FloorIntVector2(x, y);
					if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
					{
						continue;
					}
					TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
					tileData.ClearOccupiers();
				}
			}

			settings.players.Add(playerData);

			if (playerData == null)
			{
				Debug.LogError("#TERRAINGEN# No HQ!");
			}
		}
	}

	/// <summary>
	/// Each floor tile is prepared with OnGameGeneration and then given the four corner heights of
	/// its record. The extra grid column and row are not copied.
	/// </summary>
	private void ConfirmHeights()
	{
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				FloorTile tile = floorTiles[x, y];
				tile.OnGameGeneration();
				FloorTileLayer layer = tile.landLayer;
				layer.SetTileHeight(tileDatas[x, y].heightData);
				// Need to call a post set height method.
				layer.InitTileHeights();
			}
		}
	}

	/// <summary>
	/// Flood-fills the grid into land masses and water masses. Pass 0 relies on fresh records;
	/// later passes first zero every id in the scanned range so the fill can assign them again.
	/// </summary>
	private void CalculateLandMasses(int count)
	{
		landMasses.Clear();
		landMassIdDict.Clear();
		allPlayableTiles.Clear();

		waterMasses.Clear();
		waterMassIdDict.Clear();

		currentLandMassId = 0;
		totalWaterTiles = 0;
		totalPlayableTiles = 0;

		if (count > 0)
		{
			for (int x = 1; x < width; ++x)
			{
				for (int y = 0; y < height; ++y)
				{
					TerrainGenTileData tileData = tileDatas[x, y];
					tileData.landMassId = 0;
					tileData.waterMassId = 0;
				}
			}
		}

		// The scan starts a new land mass only from tiles whose landMassId is still 0 and that are
		// not below sea level. Below-sea tiles with waterMassId 0 start a new water mass instead.
		for (int x = 1; x < width; ++x)
		{
			for (int y = 0; y < height; ++y)
			{
				TerrainGenTileData tileData = tileDatas[x, y];
				// ProcessLowHeight runs before the sea-level test, so the test sees the processed
				// heights.
				tileData.ProcessLowHeight();
				if ((tileData.landMassId == 0) && (!tileData.IsBelowSeaLevel()))
				{
					currentLandMassId++;
					TerrainGenLandMass landMass = new TerrainGenLandMass
					{
						id = currentLandMassId
					};

					landMass.AddTile(tileData);

					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);

					totalPlayableTiles += landMass.playableTiles.Count;

					foreach (var playableTile in landMass.playableTiles)
					{
						allPlayableTiles.Add(playableTile);
					}

					landMasses.Add(landMass);
					landMassIdDict[landMass.id] = landMass;
				}
				else if ((tileData.waterMassId == 0) && tileData.IsBelowSeaLevel())
				{
					currentWaterMassId++;
					TerrainGenWaterMass waterMass = new TerrainGenWaterMass
					{
						id = currentWaterMassId
					};

					waterMass.AddTile(tileData);

					FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, tileData, waterMass);

					totalWaterTiles += waterMass.allTiles.Count;

					waterMasses.Add(waterMass);
					waterMassIdDict[waterMass.id] = waterMass;
				}
			}
		}
	}

	/// <summary>
	/// Land-group processing runs only for the Little and Some water amounts. Other water types go
	/// straight to the second land-mass pass.
	/// </summary>
	private void ProcessLandMassLandGroups()
	{
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in landMasses)
			{
				landMass.ProcessLandGroups(width, tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns each tile's stored occupiers into game entities. It visits the floor in x-major order
	/// and finishes each tile by recording its original heights. Flora and mines are created only
	/// where IsValidFloraPosition succeeds. Sub-occupier markers match none of the cases and are
	/// skipped.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		for (int x = 0; x < width; ++x)
		{
			for (int y = 0; y < height; ++y)
			{
				FloorTileLayer layer = floorTiles[x, y].landLayer;

				List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;
				if (occupiers != null)
				{
					foreach (TerrainGenOccupier wipOccupier in occupiers)
					{
						switch (wipOccupier.typeId)
						{
							case EntityInfo.Type.NATURAL_RESOURCE:
							{
								TerrainGenOccupierNaturalResource natResWipOccupier = wipOccupier as TerrainGenOccupierNaturalResource;

								NaturalResource nonSpawningResource = Game.instance.CreateNaturalResource(natResWipOccupier.naturalResourceTypeId, layer);

								nonSpawningResource.AdjustAmount(natResWipOccupier.amount);

								// A pooled list that must be returned with ReusableData.Release
								// once the neighbours have been processed.
								List<FloorTileLayer> neighbours = ReusableData.GetLayerList();

								nonSpawningResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(neighbours);
								foreach (FloorTileLayer neighbour in neighbours)
								{
									// Neighbour corners are raised to the resource's upper corner
									// heights along the shared edge. baseCornerIndices and neighbourCornerIndices map that
									// edge from each side, so the terrain meets the resource with
									// no gap.
									int[] baseCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbour.coord - nonSpawningResource.occupierData.mainBaseLayer.coord);
									int[] neighbourCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(nonSpawningResource.occupierData.mainBaseLayer.coord - neighbour.coord);
									neighbour.SetCoreCornerHeight(neighbourCornerIndices[0], nonSpawningResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[1]], true, false);
									neighbour.SetCoreCornerHeight(neighbourCornerIndices[1], nonSpawningResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[0]], true, false);
								}

								ReusableData.Release(neighbours);

								break;
							}
							case EntityInfo.Type.FLORA:
							{
								// The mine cast is tried first. Any other FLORA occupier goes
								// through the flora cast.
								TerrainGenOccupierMountainMine terrainGenOccupierMountainMine = wipOccupier as TerrainGenOccupierMountainMine;
								if (terrainGenOccupierMountainMine != null)
								{
									FloraID floraTypeId = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A;
									FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
									if (Game.instance.IsValidFloraPosition(null, floraTypeId, layer, rotation).isSuccess)
									{
										// Mines are created with a fixed −3 z offset and the
										// stored rock colour, then told which resource they yield.
										MountainNaturalResourceMine mountainNaturalResourceMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, layer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f, default(Color)) as MountainNaturalResourceMine;
										NaturalResourceID naturalResourceTypeId = terrainGenOccupierMountainMine.naturalResourceTypeId;
										mountainNaturalResourceMine.SetNaturalResource(naturalResourceTypeId);
									}
								}
								else
								{
									TerrainGenOccupierFlora terrainGenOccupierFlora = wipOccupier as TerrainGenOccupierFlora;
									if (terrainGenOccupierFlora != null)
									{
										FloraID floraTypeId = terrainGenOccupierFlora.floraTypeId;

										// Flora is always placed with the default rotation. The
										// stored subRotation supplies the visual spin.
										FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
										if (Game.instance.IsValidFloraPosition(null, floraTypeId, layer, rotation).isSuccess)
										{
											Game.instance.CreateFlora(floraTypeId, layer, rotation, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f, default(Color));
										}
									}
								}

								break;
							}
							case EntityInfo.Type.WATER_CONTENT:
							{
								TerrainGenOccupierWaterContent terrainGenOccupierWaterContent = wipOccupier as TerrainGenOccupierWaterContent;
								if (terrainGenOccupierWaterContent != null)
								{
									// Water content is created on the tile's top water layer
									// rather than its land layer.
									Game.instance.CreateWaterContent(terrainGenOccupierWaterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), terrainGenOccupierWaterContent.rotation);
								}
								break;
							}
						}
					}
				}
				// Runs after the tile's entities are created, so any corner changes they made to
				// this layer are included.
				layer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}

	private bool TryGetTileData(FloorIntVector2 coord, out TerrainGenTileData tileData)
	{
		return TryGetTileData(coord.x, coord.y, out tileData);
	}

	/// <summary>
	/// Bounds are checked against the floor size, not the larger grid. Outside the floor it returns
	/// false with a null tileData.
	/// </summary>
	private bool TryGetTileData(int x, int y, out TerrainGenTileData tileData)
	{
		tileData = null;
		if (x < 0 || x >= width || y < 0 || y >= height)
		{
			return false;
		}
		tileData = tileDatas[x, y];
		return true;
	}
}
