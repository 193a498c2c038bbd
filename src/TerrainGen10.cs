/*
 * Builds a procedural map into a FloorData by giving every tile corner a height from three Perlin
 * noise layers, grouping dry tiles into land masses by flood fill, and then running passes that
 * place shore rocks and fish, surface resource clusters, mountain shaft mines, tree patches and
 * player start positions as occupiers on per-tile working data. Generate runs these passes in a
 * fixed order because each one reads what the earlier ones wrote: the hasRock, isFreeReserved and
 * hasMountainMine flags, the occupier lists, the land mass tile lists and the tree and stone
 * counts. ConfirmHeights then copies the heights into the floor tiles, and GenerateEntities reads
 * the same working data to create the game entities, so Generate must run before it. Random
 * choices come from UnityEngine.Random, seeded once from settings.seed, and from an XXHash
 * reseeded per land mass, so a map repeats only for the same seed and the same sequence of random
 * draws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen10 : TerrainGen
{
	/// <summary>
	/// Rebuilt by every CalculateLandMasses call in scan order; the weighted resource roll walks it
	/// in this order to build running totals.
	/// </summary>
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();

	/// <summary>
	/// Filled and cleared together with landMasses, keyed by the mass id, which counts up from 1.
	/// </summary>
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

	/// <summary>
	/// One entry larger than the floor in each dimension, so the corner heights on the far edge
	/// have a slot and x+1 or y+1 stays in range for any tile inside the floor.
	/// </summary>
	private TerrainGenTileData[,] tileDatas;

	/// <summary>
	/// Sum of playableTiles over all current land masses; it is the exclusive upper bound of the
	/// roll that picks a mass for each surface deposit.
	/// </summary>
	private int totalPlayableTiles;

	/// <summary>
	/// Tiles found fully below sea level by the last CalculateLandMasses scan; it sets the water
	/// share that scales the fish allocation.
	/// </summary>
	private int totalWaterTiles;

	private ColourRange currentColourRange;

	private int currentLandMassId;

	/// <summary>
	/// Holds two different things in turn: first the total surface amount for each resource, then
	/// the number of shaft mines for each resource.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Scales the min and max surface amount for a resource; a resource with no entry uses 1.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Raises the exclusive upper bound of the mine count roll for a resource; a resource with no
	/// entry adds 0.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	private Game.Mode gameMode;

	private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

	private int width;

	private int height;

	private FloorTile[,] floorTiles;

	private MapGenerationSettings settings;

	private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();

	private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	/// <summary>
	/// Grid coordinates are divided by this before sampling Perlin noise, and each layer multiplies
	/// it by its own factor, so a larger value gives broader hills.
	/// </summary>
	private double perlinScaleFactor = 30.0;

	private int seed;

	private XXHash xxHash;

	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;
		width = floorData.width;
		height = floorData.height;
		this.gameMode = gameMode;
		floorTiles = floorData.tiles;
		seed = settings.seed;
		// Seeding the global Unity random state here makes every UnityEngine.Random draw in the
		// passes below repeat for the same seed.
		UnityEngine.Random.InitState(seed);
		xxHash = new XXHash(settings.seed);
		floorData.layerHeightBoundaries.Clear();
		// If no biome matches, layerHeightBoundaries stays empty after the Clear above.
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary biomeBoundary in biomeDataInfo.terrainHeightBoundaries)
			{
				TerrainHeightBoundary terrainHeightBoundary = biomeBoundary;
				// Boundaries flagged addSeaHeight are given relative to sea level and are shifted
				// to absolute heights before they are stored.
				if (terrainHeightBoundary.addSeaHeight)
				{
					terrainHeightBoundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(terrainHeightBoundary);
			}
		}
		// These are static fields on TerrainGenTileData, so the first rock band sets the mountain
		// range for every tile data object; with no bands the range is 23 to 28.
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
		// Corner heights for tile (x, y) and its neighbours are all written into this grid, so it
		// needs the extra row and column.
		tileDatas = new TerrainGenTileData[width + 1, height + 1];
		// Any biome not listed gets the same rock colours as Default.
		switch (settings.biomeType)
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
		// The order matters: fish and mountain rocks need the land masses, resources and mines
		// test hasRock, trees and mines avoid earlier occupiers, and starts need tree counts and
		// stone groups.
		GenerateTerrain();
		DecorateTerrainAndGenerateFish();
		GenerateNaturalResources();
		GenerateTrees();
		GenerateStartingLocations();
		ConfirmHeights();
	}

	private void GenerateTerrain()
	{
		// These defaults hold when there is no active generation spec or it has no entry for the
		// chosen water amount.
		int baseHeight = 100;
		float heightFactor = 70f;
		MapGenerationSpec.WaterAmountHeightTypeSpec heightSpec;
		if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out heightSpec))
		{
			baseHeight = heightSpec.baseHeight;
			heightFactor = heightSpec.heightRange;
		}
		Debug.LogFormat("baseHeight: {0}", new object[1] { baseHeight });
		Debug.LogFormat("heightFactor: {0}", new object[1] { heightFactor });
		// Every tile data object is created before any height is computed, because the height loop
		// writes into the entries at k-1 and l-1.
		for (int i = 0; i < width + 1; i++)
		{
			for (int j = 0; j < height + 1; j++)
			{
				tileDatas[i, j] = new TerrainGenTileData
				{
					coord = new FloorIntVector2(i, j),
					heightData = new int[4]
				};
			}
		}
		for (int k = 0; k < width + 1; k++)
		{
			for (int l = 0; l < height + 1; l++)
			{
				// Three noise layers with their own seed offsets and scales are summed: a mid
				// layer at scale 30 giving 0 up to heightFactor, a broad layer at scale 75 centred
				// on zero giving about plus or minus heightFactor, and a fine layer at scale 12
				// giving about plus or minus 0.3 times heightFactor. With baseHeight 100,
				// heightFactor 70 and all three samples at 0.5, the corner height is 100 + 35 + 0
				// + 0 = 135.
				double xDouble = (seed % 10000 + k) / perlinScaleFactor;
				double yDouble = (seed % 10000 + l) / perlinScaleFactor;
				int midLayer = Mathf.FloorToInt(Mathf.PerlinNoise((float)xDouble, (float)yDouble) * heightFactor);
				xDouble = (seed % 11111 + k) / (perlinScaleFactor * 2.5);
				yDouble = (seed % 11111 + l) / (perlinScaleFactor * 2.5);
				int broadLayer = Mathf.FloorToInt((Mathf.PerlinNoise((float)xDouble, (float)yDouble) - 0.5f) * (heightFactor * 2f));
				xDouble = (seed % 9999 + k) / (perlinScaleFactor * 0.4000000059604645);
				yDouble = (seed % 9999 + l) / (perlinScaleFactor * 0.4000000059604645);
				float fineNoise = Mathf.PerlinNoise((float)xDouble, (float)yDouble);
				int fineLayer = Mathf.FloorToInt((fineNoise - 0.5f) * (heightFactor * 0.6f));
				int cornerHeight = baseHeight + midLayer + fineLayer + broadLayer;
				int seaLevel = FloorData.seaLevel;
				int maxCap = 130;
				int range = 60;
				// Heights above sea level are stretched so that sea level plus 60 maps to 130:
				// height h becomes seaLevel + (130 - seaLevel) * (h - seaLevel) / 60, floored.
				// Heights at or below sea level are left as they are.
				if (cornerHeight > seaLevel)
				{
					float stretchFactor = (cornerHeight - seaLevel) / (float)range;
					cornerHeight = Mathf.FloorToInt(seaLevel + (maxCap - seaLevel) * stretchFactor);
				}
				// Above 115 the excess is multiplied by four to raise peaks: a height of 120 has
				// excess 5, adds 15 and becomes 135.
				if (cornerHeight > 115)
				{
					cornerHeight += Mathf.FloorToInt((cornerHeight - 115) * 3f);
				}
				// Each grid point is a corner shared by up to four tiles: corner 2 of (k, l),
				// corner 3 of (k-1, l), corner 0 of (k, l-1) and corner 1 of (k-1, l-1), so
				// neighbouring tiles always agree on shared corners.
				tileDatas[k, l].heightData[2] = cornerHeight;
				if (k > 0)
				{
					tileDatas[k - 1, l].heightData[3] = cornerHeight;
				}
				if (l > 0)
				{
					tileDatas[k, l - 1].heightData[0] = cornerHeight;
				}
				if (k > 0 && l > 0)
				{
					tileDatas[k - 1, l - 1].heightData[1] = cornerHeight;
				}
			}
		}
		// Masses are found once, handed to ProcessLandMassLandGroups together with the grid, and
		// then found again from scratch with every landMassId reset, so the lists and totals match
		// the grid as it stands after that step.
		CalculateLandMasses(0);
		ProcessLandMassLandGroups();
		CalculateLandMasses(1);
		// Same tile range as CalculateLandMasses: column 0 and the extra row and column are
		// skipped.
		for (int m = 1; m < width; m++)
		{
			for (int n = 0; n < height; n++)
			{
				tileDatas[m, n].ProcessLowHeight();
			}
		}
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			landMass.Finalise();
		}
	}

	private void DecorateTerrainAndGenerateFish()
	{
		// Fraction of all floor tiles that are fully under water; a lower share gives each shore
		// tile more weight in the fish formula below.
		float waterShare = totalWaterTiles / (float)(width * height);
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			// Little allows masses with more than 10 shore tiles, Some and Lots more than 50, and
			// any other water type keeps 0. Masses that fail get neither shore rocks nor mountain
			// rocks.
			int shoreTileThreshold = 0;
			switch (settings.waterAmountType)
			{
			case MapGenerationSettings.WaterAmountType.Little:
				shoreTileThreshold = 10;
				break;
			case MapGenerationSettings.WaterAmountType.Some:
			case MapGenerationSettings.WaterAmountType.Lots:
				shoreTileThreshold = 50;
				break;
			}
			if (landMass.shoreTiles.Count <= shoreTileThreshold)
			{
				continue;
			}
			// Shore length per 40 tiles, rounded and clamped to 1..5. For example 130 shore tiles
			// gives 3.25, so 3; 30 gives 1; 300 gives 7.5, rounded to 8 and clamped to 5. It
			// scales every run length below.
			int sizeFactor = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
			if (sizeFactor > 5)
			{
				sizeFactor = 5;
			}
			if (sizeFactor < 1)
			{
				sizeFactor = 1;
			}
			Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", new object[2] { sizeFactor, landMass.shoreTiles.Count });
			int fishAllocation = 0;
			switch (settings.fishAmountType)
			{
			case MapGenerationSettings.FishAmountType.None:
				fishAllocation = 0;
				break;
			case MapGenerationSettings.FishAmountType.Few:
				// The int overload of Random.Range excludes its max, so Few gives 15 to 24.
				fishAllocation = UnityEngine.Random.Range(15, 25);
				break;
			case MapGenerationSettings.FishAmountType.Medium:
				fishAllocation = UnityEngine.Random.Range(40, 50);
				break;
			case MapGenerationSettings.FishAmountType.Plenty:
				fishAllocation = UnityEngine.Random.Range(70, 100);
				break;
			}
			Debug.Log("[0] ---fishAllocation:" + fishAllocation);
			// The base allocation is multiplied by the floored ratio of shore tiles to 80 times
			// the water share. With 40 as the base, 200 shore tiles and a water share of 0.5, the
			// ratio is 200 / 40 = 5 and the allocation becomes 200. A ratio below 1 leaves the
			// allocation at 0.
			fishAllocation = Mathf.FloorToInt(fishAllocation * Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * waterShare)));
			Debug.Log("[1] ---fishAllocation:" + fishAllocation);
			// Reseeding per mass makes the first rock run length depend only on the seed and the
			// mass id; later run lengths come from UnityEngine.Random.
			xxHash.SetSeed(seed + landMass.id);
			int mountainGapCountdown = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
			int fishCountdown = 0;
			int fishGapCountdown = 0;
			int runPosition = 0;
			// The walk starts inside a rock run and goes backwards through shoreTiles. runPosition counts
			// the position within the current run and is reset at every switch.
			bool drawingMountains = true;
			// The loop increment runs after a continue and after the reset to 0 at a switch, so
			// the first tile of each new run sees runPosition 1.
			for (int shoreIndex = landMass.shoreTiles.Count; shoreIndex-- > 0; runPosition++)
			{
				if (drawingMountains)
				{
					TerrainGenTileData shoreTile = landMass.shoreTiles[shoreIndex];
					// A rock marks the tile and the three grid entries to its right, above and
					// diagonally, so every corner of the tile counts as rock.
					shoreTile.hasRock = true;
					tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
					tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
					tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;
					shoreTile.AddOccupier(new TerrainGenOccupierFlora
					{
						floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
						offsetZ = UnityEngine.Random.Range(-20f, -30f),
						subRotation = UnityEngine.Random.Range(0f, 360f),
						color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
					});
				}
				else if (fishGapCountdown == runPosition)
				{
					FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, fishCountdown, ref fishAllocation, landMass, tileDatas, landMass.shoreTiles[shoreIndex], WaterContentID.ROCK_FISH);
					switch (settings.fishAmountType)
					{
					case MapGenerationSettings.FishAmountType.Medium:
						fishGapCountdown += UnityEngine.Random.Range(100, 150);
						break;
					case MapGenerationSettings.FishAmountType.Plenty:
						fishGapCountdown += UnityEngine.Random.Range(50, 70);
						break;
					}
				}
				// Counts the tiles left in the current run, whether rock or gap; at zero the mode
				// flips and a new length is drawn.
				mountainGapCountdown--;
				if (mountainGapCountdown != 0)
				{
					continue;
				}
				runPosition = 0;
				drawingMountains = !drawingMountains;
				if (drawingMountains)
				{
					// With sizeFactor 2 a new rock run lasts 40 to 99 tiles and a gap 30 to 79
					// tiles.
					mountainGapCountdown = UnityEngine.Random.Range(20 * sizeFactor, 50 * sizeFactor);
					continue;
				}
				mountainGapCountdown = UnityEngine.Random.Range(15 * sizeFactor, 40 * sizeFactor);
				// Once the allocation is used up no fish setup is done, so fishGapCountdown keeps
				// its value from an earlier gap.
				if (fishAllocation <= 0)
				{
					continue;
				}
				switch (settings.fishAmountType)
				{
				case MapGenerationSettings.FishAmountType.None:
					fishCountdown = 0;
					break;
				case MapGenerationSettings.FishAmountType.Few:
					// fishCountdown is the value handed to ProcessTerrainGenDrawFish for each
					// spot; None gives 0.
					fishCountdown = UnityEngine.Random.Range(4, 8);
					break;
				case MapGenerationSettings.FishAmountType.Medium:
					fishCountdown = UnityEngine.Random.Range(8, 18);
					break;
				case MapGenerationSettings.FishAmountType.Plenty:
					fishCountdown = UnityEngine.Random.Range(20, 40);
					break;
				}
				int minGap = 6;
				// The fish offset is kept at least 6 tiles from both ends of the gap. When the gap
				// is too short for that, fishCountdown is set to 0 instead.
				int maxGap = Mathf.Min(mountainGapCountdown, shoreIndex) - 6;
				// Example: a gap of 40 tiles with shoreIndex 100 gives maxGap = min(40, 100) - 6 =
				// 34. Few then picks 6 to 33, Medium 6 to 19 because 28 / 2 = 14, and Plenty 6 to
				// 12 because 28 / 4 = 7. Using shoreIndex keeps the spot before the walk runs out
				// of shore tiles.
				if (minGap < maxGap)
				{
					switch (settings.fishAmountType)
					{
					case MapGenerationSettings.FishAmountType.Few:
						fishGapCountdown = UnityEngine.Random.Range(minGap, minGap + (maxGap - minGap));
						break;
					case MapGenerationSettings.FishAmountType.Medium:
						fishGapCountdown = UnityEngine.Random.Range(minGap, minGap + Mathf.RoundToInt((maxGap - minGap) / 2f));
						break;
					case MapGenerationSettings.FishAmountType.Plenty:
						fishGapCountdown = UnityEngine.Random.Range(minGap, minGap + Mathf.RoundToInt((maxGap - minGap) / 4f));
						break;
					}
				}
				else
				{
					fishCountdown = 0;
				}
			}
			// Every mountain tile of a mass that passed the shore threshold is covered with rock,
			// including all four of its corners in the grid.
			foreach (TerrainGenTileData mountainTile in landMass.mountainTiles)
			{
				mountainTile.hasRock = true;
				mountainTile.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
					offsetZ = UnityEngine.Random.Range(-20f, -30f),
					subRotation = UnityEngine.Random.Range(0f, 360f),
					color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
				});
				tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
				tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
				tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
			}
		}
	}

	private void GenerateNaturalResources()
	{
		// These defaults hold for amount types not listed below.
		int minAmount = 200;
		int maxAmount = 350;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			minAmount = 100;
			maxAmount = 180;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			minAmount = 150;
			maxAmount = 250;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			minAmount = 350;
			maxAmount = 500;
			break;
		}
		// With no land mass there are neither surface resources nor mines.
		if (landMasses.Count == 0)
		{
			return;
		}
		// Stone gets 1.5 times the range: Medium becomes Range(225, 375), so 225 to 374.
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;
		foreach (NaturalResourceID naturalResourceTypeID in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float multiplier = 1f;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeID, out var storedMultiplier))
			{
				multiplier = storedMultiplier;
			}
			naturalResourceAmountDict[naturalResourceTypeID] = UnityEngine.Random.Range(Mathf.FloorToInt(minAmount * multiplier), Mathf.FloorToInt(maxAmount * multiplier));
		}
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int remainingAmount = item.Value;
			int depositAttempts = 100;
			// Each resource gets at most 100 deposit attempts, and rejected attempts count too, so
			// the placed total can fall short of the amount.
			while (remainingAmount > 0 && depositAttempts-- > 0)
			{
				// Weighted pick: the roll lies in [0, totalPlayableTiles) and the first mass whose
				// running total exceeds it is used. With masses of 100 and 300 playable tiles, a
				// roll of 250 skips the first total of 100 and hits the second total of 400.
				int playableTileRoll = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass terrainGenLandMass = null;
				int runningTotal = 0;
				foreach (TerrainGenLandMass landMass in landMasses)
				{
					runningTotal += landMass.totalPlayableTiles;
					if (playableTileRoll < runningTotal)
					{
						terrainGenLandMass = landMass;
						break;
					}
				}
				// Masses with 30 land tiles or fewer get no surface resources.
				if (terrainGenLandMass == null || terrainGenLandMass.landTiles.Count <= 30)
				{
					continue;
				}
				int depositAmount = UnityEngine.Random.Range(20, 80);
				// Larger masses get bigger clusters: 450 land tiles gives ceil(2.25) = 3, and 600
				// or more gives the cap of 4. A draw of 50 then becomes 150, cut down to what is
				// left of the amount.
				int groupAmountMultiplier = Mathf.CeilToInt(Mathf.Min(4f, terrainGenLandMass.landTiles.Count / 200f));
				depositAmount *= groupAmountMultiplier;
				if (depositAmount > remainingAmount)
				{
					depositAmount = remainingAmount;
				}
				TerrainGenTileData terrainGenTileData = null;
				bool centreFound = false;
				int centreAttempts = 20;
				// Up to 20 random playable tiles are tried for an empty one with every corner
				// above 94 and not every corner above 115. If all fail, the last tile drawn is
				// used anyway, since only a null tile skips the deposit.
				while (!centreFound && centreAttempts-- > 0)
				{
					terrainGenTileData = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)];
					if (terrainGenTileData.occupiers == null && terrainGenTileData.IsAllAboveHeight(94) && !terrainGenTileData.IsAllAboveHeight(115))
					{
						centreFound = true;
					}
				}
				if (terrainGenTileData == null)
				{
					continue;
				}
				TerrainGenSurfaceNaturalResourceGroup terrainGenSurfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup
				{
					naturalResourceTypeId = item.Key,
					amount = 0,
					naturalResources = new List<TerrainGenOccupierNaturalResource>()
				};
				// The pathfinder grows the cluster and lowers remainingAmount by the amount it places.
				// Groups that placed nothing are dropped.
				FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, terrainGenSurfaceNaturalResourceGroup, depositAmount, ref remainingAmount, terrainGenLandMass, tileDatas, terrainGenTileData);
				if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
				{
					terrainGenSurfaceNaturalResourceGroup.Complete();
					terrainGenLandMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
				}
			}
		}
		// Second phase: the same dictionary now holds the number of shaft mines per resource.
		minAmount = 0;
		maxAmount = 0;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			minAmount = 1;
			maxAmount = 1;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			minAmount = 2;
			maxAmount = 2;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			minAmount = 3;
			maxAmount = 4;
			break;
		}
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;
		foreach (NaturalResourceID naturalResourceTypeID in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeID, out var extraCount);
			// Unity returns min when max equals min, so Few gives 1 mine and Medium 2. The extra
			// count only widens the range: Few stone is Range(1, 2), still 1, and Plenty stone is
			// Range(3, 5), so 3 or 4. Other amount types give 0 mines.
			naturalResourceAmountDict[naturalResourceTypeID] = UnityEngine.Random.Range(minAmount, maxAmount + extraCount);
		}
		FloraInfo floraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		// Offsets on the +y side of the anchor, before rotation; after a mine is placed these
		// tiles are cleared and get rock where the rock footprint allows.
		List<FloorIntVector2> allowedEntranceOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};
		// Offsets two to four tiles on the -y side, before rotation; they must be dry land with no
		// rock, mine or reservation, and are reserved once the mine is placed.
		List<FloorIntVector2> frontRequiredSpaceOffsets = new List<FloorIntVector2>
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
		// A column three tiles to one side; if it fails, the mirrored column at x = +3 is tried
		// instead.
		List<FloorIntVector2> requiredSpaceOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
			new FloorIntVector2(-3, -4)
		};
		// Footprint of the rock flora, checked around each back tile before a rock is placed
		// there.
		List<BuildingBaseOffset> baseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int remainingMines = item.Value;
			int mineAttempts = 100;
			// Up to 100 attempts per resource; the mass is picked uniformly here, not weighted by
			// size.
			while (remainingMines > 0 && mineAttempts-- > 0)
			{
				int index = UnityEngine.Random.Range(0, landMasses.Count);
				TerrainGenLandMass landMass = landMasses[index];
				// Each shaft mine already on the mass raises the need by 60, so a mass with two
				// mines needs more than 200 land tiles.
				int requiredLandTiles = 80;
				if (landMass.shaftMineDict != null)
				{
					requiredLandTiles += landMass.shaftMineDict.Count * 60;
				}
				if (landMass.landTiles.Count <= requiredLandTiles)
				{
					continue;
				}
				bool isSuccess = false;
				int anchorAttempts = 20;
				while (!isSuccess && anchorAttempts-- > 0)
				{
					TerrainGenTileData candidateTile = null;
					FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;
					// Half the time, or when the mass has no mountain tiles, the candidate is a
					// random playable tile, with up to 11 draws looking for an empty one; the last
					// draw is kept even if it is occupied. Only the first three entries of
					// FloorIntVector2.directions can be drawn here.
					if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
					{
						int freeTileAttempts = 10;
						while (true)
						{
							candidateTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
							if (candidateTile.occupiers == null)
							{
								break;
							}
							int previousAttempts = freeTileAttempts;
							freeTileAttempts = previousAttempts - 1;
							if (previousAttempts <= 0)
							{
								break;
							}
						}
						dir = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						// Otherwise a mountain tile not fully above 113 is picked and the ground
						// two tiles away in each direction is searched for a tile between 93 and
						// 115 with no rock; dir then points from the mountain towards that ground
						// tile.
						TerrainGenTileData mountainTile = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];
						if (mountainTile.IsAllAboveHeight(113))
						{
							// Skipping here still uses up one anchor attempt, because the counter
							// drops in the loop condition.
							continue;
						}
						foreach (FloorIntVector2 searchDir in FloorIntVector2.directions)
						{
							FloorIntVector2 groundCoord = mountainTile.coord + searchDir * 2;
							if (groundCoord.x >= 0 && groundCoord.y >= 0 && groundCoord.x < width && groundCoord.y < height)
							{
								TerrainGenTileData groundTile = tileDatas[groundCoord.x, groundCoord.y];
								if (groundTile.IsAllAboveHeight(93) && !groundTile.IsAllAboveHeight(115) && !groundTile.hasRock)
								{
									dir = searchDir;
									candidateTile = tileDatas[groundCoord.x, groundCoord.y];
									break;
								}
							}
						}
					}
					if (candidateTile == null)
					{
						continue;
					}
					// Each tile of the 3x3 block around the candidate is tried as the anchor, from
					// (+1, +1) down to (-1, -1); the first one that passes every check gets the
					// mine. A failing bounds or ahead check abandons the remaining dy values for
					// that dx.
					for (int dx = 1; dx >= -1; dx--)
					{
						for (int dy = 1; dy >= -1; dy--)
						{
							FloorIntVector2 checkCoord = new FloorIntVector2(candidateTile.coord.x + dx, candidateTile.coord.y + dy);
							if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
							{
								isSuccess = false;
								break;
							}
							TerrainGenTileData anchorTile = tileDatas[checkCoord.x, checkCoord.y];
							// The tile two steps along dir from the anchor must have no rock.
							FloorIntVector2 aheadCoord = anchorTile.coord + dir * 2;
							if (aheadCoord.x < 0 || aheadCoord.y < 0 || aheadCoord.x >= width || aheadCoord.y >= height)
							{
								isSuccess = false;
								break;
							}
							if (tileDatas[aheadCoord.x, aheadCoord.y].hasRock)
							{
								isSuccess = false;
								break;
							}
							isSuccess = true;
							// Every footprint tile, rotated by dir, must be in range, unoccupied,
							// not part of another mine, not below sea level and not reserved.
							foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
								FloorIntVector2 footprintCoord = anchorTile.coord + rotatedOffset;
								if (footprintCoord.x < 0 || footprintCoord.y < 0 || footprintCoord.x >= width || footprintCoord.y >= height)
								{
									isSuccess = false;
									break;
								}
								TerrainGenTileData footprintTile = tileDatas[footprintCoord.x, footprintCoord.y];
								if (footprintTile.occupiers != null)
								{
									isSuccess = false;
									break;
								}
								if (footprintTile.hasMountainMine)
								{
									isSuccess = false;
									break;
								}
								if (footprintTile.IsBelowSeaLevel())
								{
									isSuccess = false;
									break;
								}
								if (footprintTile.isFreeReserved)
								{
									isSuccess = false;
									break;
								}
							}
							if (isSuccess)
							{
								foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(frontOffset, dir.ToRotationInt());
									FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
									if (frontCoord.x < 0 || frontCoord.y < 0 || frontCoord.x >= width || frontCoord.y >= height)
									{
										isSuccess = false;
										break;
									}
									TerrainGenTileData frontTile = tileDatas[frontCoord.x, frontCoord.y];
									if (frontTile.IsBelowSeaLevel())
									{
										isSuccess = false;
										break;
									}
									if (frontTile.hasRock)
									{
										isSuccess = false;
										break;
									}
									if (frontTile.hasMountainMine)
									{
										isSuccess = false;
										break;
									}
									if (frontTile.isFreeReserved)
									{
										isSuccess = false;
										break;
									}
								}
							}
							if (isSuccess)
							{
								foreach (FloorIntVector2 sideOffset in requiredSpaceOffsets)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(sideOffset, dir.ToRotationInt());
									FloorIntVector2 sideCoord = anchorTile.coord + rotatedOffset;
									if (sideCoord.x < 0 || sideCoord.y < 0 || sideCoord.x >= width || sideCoord.y >= height)
									{
										isSuccess = false;
										break;
									}
									TerrainGenTileData sideTile = tileDatas[sideCoord.x, sideCoord.y];
									if (sideTile.IsBelowSeaLevel())
									{
										isSuccess = false;
										break;
									}
									if (sideTile.hasRock)
									{
										isSuccess = false;
										break;
									}
									if (sideTile.hasMountainMine)
									{
										isSuccess = false;
										break;
									}
								}
								// The first side column failed, so the mirrored column is checked
								// with the same rules.
								if (!isSuccess)
								{
									isSuccess = true;
									foreach (FloorIntVector2 sideOffset in requiredSpaceOffsets)
									{
										FloorIntVector2 mirroredOffset = sideOffset;
										mirroredOffset.x = -mirroredOffset.x;
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(mirroredOffset, dir.ToRotationInt());
										FloorIntVector2 sideCoord = anchorTile.coord + rotatedOffset;
										if (sideCoord.x < 0 || sideCoord.y < 0 || sideCoord.x >= width || sideCoord.y >= height)
										{
											isSuccess = false;
											break;
										}
										TerrainGenTileData sideTile = tileDatas[sideCoord.x, sideCoord.y];
										if (sideTile.IsBelowSeaLevel())
										{
											isSuccess = false;
											break;
										}
										if (sideTile.hasRock)
										{
											isSuccess = false;
											break;
										}
										if (sideTile.hasMountainMine)
										{
											isSuccess = false;
											break;
										}
									}
								}
							}
							if (!isSuccess)
							{
								continue;
							}
							// The mine occupier sits on the anchor only; the footprint tiles get
							// sub-occupiers and hasMountainMine, which later mine checks reject.
							anchorTile.AddOccupier(new TerrainGenOccupierMountainMine
							{
								naturalResourceTypeId = item.Key,
								coord = anchorTile.coord,
								rotation = dir,
								color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
							});
							foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
								FloorIntVector2 footprintCoord = anchorTile.coord + rotatedOffset;
								TerrainGenTileData footprintTile = tileDatas[footprintCoord.x, footprintCoord.y];
								footprintTile.AddOccupier(new TerrainGenOccupierSubOccupier());
								footprintTile.hasMountainMine = true;
							}
							// Reserving the front area keeps later mines out of it and stops rocks
							// whose footprint would reach into it.
							foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(frontOffset, dir.ToRotationInt());
								FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
								if (frontCoord.x >= 0 && frontCoord.y >= 0 && frontCoord.x < width && frontCoord.y < height)
								{
									TerrainGenTileData frontTile = tileDatas[frontCoord.x, frontCoord.y];
									frontTile.isFreeReserved = true;
								}
							}
							remainingMines--;
							// Back tiles are emptied and get rock unless a tile of the rock
							// footprint holds a natural resource, is out of range or is reserved.
							foreach (FloorIntVector2 entranceOffset in allowedEntranceOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(entranceOffset, dir.ToRotationInt());
								FloorIntVector2 backCoord = anchorTile.coord + rotatedOffset;
								if (backCoord.x >= 0 && backCoord.y >= 0 && backCoord.x < width && backCoord.y < height)
								{
									TerrainGenTileData backTile = tileDatas[backCoord.x, backCoord.y];
									backTile.occupiers = null;
									bool canPlaceRock = true;
									foreach (BuildingBaseOffset rockOffset in baseOffsets)
									{
										FloorIntVector2 rockCoord = new FloorIntVector2(backCoord.x + rockOffset.coord.x, backCoord.y + rockOffset.coord.y);
										if (tileDatas[rockCoord.x, rockCoord.y].occupiers != null)
										{
											foreach (TerrainGenOccupier occupier in tileDatas[rockCoord.x, rockCoord.y].occupiers)
											{
												if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
												{
													canPlaceRock = false;
													break;
												}
											}
										}
										if (rockCoord.x < 0 || rockCoord.y < 0 || rockCoord.x >= width || rockCoord.y >= height)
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
										backTile.AddOccupier(new TerrainGenOccupierFlora
										{
											floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
											offsetZ = UnityEngine.Random.Range(-20f, -30f),
											subRotation = UnityEngine.Random.Range(0f, 360f),
											color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
										});
									}
								}
							}
							// The mine is recorded on the land mass.
							landMass.AddShaftMine(item.Key);
							// Any occupiers already in the front area, such as surface resources
							// placed earlier, are removed so the ground in front of the mine stays
							// open.
							foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(frontOffset, dir.ToRotationInt());
								FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
								TerrainGenTileData frontTile = tileDatas[frontCoord.x, frontCoord.y];
								frontTile.occupiers = null;
							}
							// Leaves the dy loop after a placement; the check below then leaves
							// the dx loop, and isSuccess ends the anchor loop.
							break;
						}
						if (isSuccess)
						{
							break;
						}
					}
				}
			}
		}
	}

	private void GenerateTrees()
	{
		int totalTreeCount = 0;
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			// Masses with 50 playable tiles or fewer get no trees.
			if (landMass.playableTiles.Count <= 50)
			{
				continue;
			}
			int treeAmount = 0;
			// Target tree count is a share of the playable tiles, chosen by biome and tree amount;
			// Default Medium with 400 playable tiles gives 120. Snow and Desert with an unlisted
			// amount type, or any other biome, give 0.
			switch (settings.biomeType)
			{
			case BiomeId.Snow:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
					break;
				}
				break;
			case BiomeId.Desert:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
					break;
				}
				break;
			case BiomeId.Default:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
					break;
				default:
					treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
					break;
				}
				break;
			}
			int playableCount = landMass.playableTiles.Count;
			// treeAttempts also offsets the noise sample below, so it is used by both the loop
			// limit and the patch shape.
			int treeAttempts = 100;
			// At most 100 patch attempts per land mass, so the tree count can fall short of treeAmount
			// and can also go past it inside the last patch.
			while (treeAmount > 0 && treeAttempts-- > 0)
			{
				TerrainGenTileData centreTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
				if (centreTile.occupiers != null && centreTile.occupiers.Count != 0)
				{
					continue;
				}
				// Minimum corner height is 91 to 94, fixed at 94 on masses with fewer than 300
				// playable tiles.
				int minTreeHeight = UnityEngine.Random.Range(91, 95);
				if (playableCount < 300)
				{
					minTreeHeight = 94;
				}
				int clusterSize;
				float noiseThreshold;
				switch (settings.biomeType)
				{
				case BiomeId.Snow:
					clusterSize = UnityEngine.Random.Range(8, 30);
					noiseThreshold = UnityEngine.Random.Range(0f, 0.6f);
					break;
				case BiomeId.Desert:
					clusterSize = UnityEngine.Random.Range(4, 8);
					noiseThreshold = UnityEngine.Random.Range(0.4f, 0.9f);
					break;
				default:
					clusterSize = UnityEngine.Random.Range(6, 24);
					noiseThreshold = UnityEngine.Random.Range(0f, 0.8f);
					break;
				}
				FloraID floraTypeId = FloraID.CYPRESS_TREE;
				// 40 percent of patches start as fir. The choice is not reset per tile, so in the
				// Default biome once a tile switches it to palm, the rest of the patch stays palm.
				if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
				{
					floraTypeId = FloraID.FIR_TREE;
				}
				// The square loop is cut to a disc of radius clusterSize/2. Noise against the density
				// threshold noiseThreshold then thins it, so a higher noiseThreshold gives a denser patch.
				for (int i = -clusterSize; i <= clusterSize; i++)
				{
					for (int j = -clusterSize; j <= clusterSize; j++)
					{
						FloorIntVector2 treeCoord = new FloorIntVector2(centreTile.coord.x + i, centreTile.coord.y + j);
						if ((float)FloorIntVector2.Distance(centreTile.coord, new FloorIntVector2(centreTile.coord.x + i, centreTile.coord.y + j)) >= clusterSize / 2f || treeCoord.x < 0 || treeCoord.y < 0 || treeCoord.x >= width || treeCoord.y >= height)
						{
							continue;
						}
						TerrainGenTileData treeTile = tileDatas[treeCoord.x, treeCoord.y];
						// A tree tile must be dry, have every corner above the minimum height and
						// not every corner above 115, and have no rock.
						if (treeTile.IsBelowSeaLevel() || !treeTile.IsAllAboveHeight(minTreeHeight) || treeTile.IsAllAboveHeight(115) || treeTile.hasRock)
						{
							continue;
						}
						// treeAttempts is the attempt counter, so each patch samples a different noise
						// offset.
						double xDouble = (double)((seed % 8888 + treeCoord.x + treeAttempts) / (perlinScaleFactor * 0.20000000298023224));
						double yDouble = (double)((seed % 8888 + treeCoord.y + treeAttempts) / (perlinScaleFactor * 0.20000000298023224));
						if (Mathf.PerlinNoise((float)xDouble, (float)yDouble) > noiseThreshold)
						{
							continue;
						}
						switch (settings.biomeType)
						{
						case BiomeId.Snow:
							floraTypeId = FloraID.FIR_TREE;
							break;
						case BiomeId.Desert:
							floraTypeId = FloraID.PALM_TREE;
							break;
						default:
							// In the Default biome, palms go on tiles not fully above sea level
							// plus 4 and on every tile of masses with fewer than 160 playable
							// tiles.
							if (!treeTile.IsAllAboveHeight(FloorData.seaLevel + 4) || playableCount < 160)
							{
								floraTypeId = FloraID.PALM_TREE;
							}
							break;
						}
						treeAmount--;
						// totalTreeCount offsets the colour seed, so colours differ from tree to
						// tree but repeat for the same map seed.
						totalTreeCount++;
						// GenerateStartingLocations looks for masses with at least 20 trees using
						// this count.
						landMass.treeCount++;
						treeTile.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = floraTypeId,
							scale = UnityEngine.Random.Range(0.8f, 1.4f),
							subRotation = UnityEngine.Random.Range(0, 360),
							offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
							offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
							color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTreeCount)
						});
					}
				}
			}
		}
	}

	private void GenerateStartingLocations()
	{
		// Only the default game mode gets start positions; for any other mode settings.players is
		// left as it is.
		if (gameMode != default(Game.Mode))
		{
			return;
		}
		List<BuildingBaseOffset> baseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;
		// At least one start is placed even when there are no player specs.
		int playerCount = settings.playerSpecs.Count;
		if (playerCount == 0)
		{
			playerCount = 1;
		}
		settings.players.Clear();
		for (int i = 0; i < playerCount; i++)
		{
			int startAttempts = 250;
			TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
			{
				playerId = i
			};
			// Best candidate so far that had no stone within 25 tiles; it is kept as the start if
			// no candidate passes every check.
			float fallbackDistance = float.MaxValue;
			float maxStoneDistance = 25f;
			bool startFound = false;
			while (!startFound && startAttempts-- > 0)
			{
				TerrainGenLandMass landMass = null;
				int landMassAttempts = 30;
				while (true)
				{
					// Up to 31 random draws look for a mass with at least 100 land tiles, 20 trees
					// and 50 stone; if none qualifies, the last mass drawn is used anyway.
					landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
					if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
					{
						break;
					}
					int previousAttempts = landMassAttempts;
					landMassAttempts = previousAttempts - 1;
					if (previousAttempts <= 0)
					{
						break;
					}
				}
				if (landMass == null)
				{
					continue;
				}
				// The start coord is one step from this random tile in each direction, while the
				// marker footprint is measured from the random tile itself, rotated by that
				// direction.
				FloorIntVector2 randomCoord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)].coord;
				foreach (FloorIntVector2 direction in FloorIntVector2.directions)
				{
					bool canUse = true;
					FloorIntVector2 startCoord = randomCoord + direction;
					if (startCoord.x < 0 || startCoord.y < 0 || startCoord.x >= width || startCoord.y >= height)
					{
						canUse = false;
					}
					if (canUse)
					{
						TerrainGenTileData startTile = tileDatas[startCoord.x, startCoord.y];
						if (startTile.IsBelowSeaLevel())
						{
							canUse = false;
						}
						if (startTile.hasRock)
						{
							canUse = false;
						}
					}
					if (canUse)
					{
						foreach (BuildingBaseOffset baseOffset in baseOffsets)
						{
							FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
							FloorIntVector2 footprintCoord = randomCoord + rotatedOffset;
							if (footprintCoord.x < 0 || footprintCoord.y < 0 || footprintCoord.x >= width || footprintCoord.y >= height)
							{
								canUse = false;
								break;
							}
							TerrainGenTileData footprintTile = tileDatas[footprintCoord.x, footprintCoord.y];
							// A footprint tile with every corner above 116 rejects the direction
							// but does not stop the loop; the checks after it can still run.
							if (footprintTile.IsAllAboveHeight(116))
							{
								canUse = false;
							}
							if (footprintTile.IsBelowSeaLevel())
							{
								canUse = false;
								break;
							}
							if (footprintTile.hasRock)
							{
								canUse = false;
								break;
							}
						}
					}
					if (canUse)
					{
						bool stoneNearby = false;
						float nearestStoneDistance = float.MaxValue;
						// Stone counts as near when a stone group centre is less than 25 tiles
						// from the start coord. Without any stone group, nearestStoneDistance
						// stays at float.MaxValue and is not below the initial fallbackDistance,
						// so no fallback is stored.
						if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out var stoneGroups))
						{
							foreach (TerrainGenSurfaceNaturalResourceGroup stoneGroup in stoneGroups)
							{
								float distance = FloorIntVector2.Distance(startCoord, stoneGroup.centreCoord);
								if (distance < maxStoneDistance)
								{
									stoneNearby = true;
									break;
								}
								if (distance < nearestStoneDistance)
								{
									nearestStoneDistance = distance;
								}
							}
						}
						if (!stoneNearby)
						{
							if (nearestStoneDistance < fallbackDistance)
							{
								terrainGenPlayerData.coord = startCoord;
								terrainGenPlayerData.rotation = direction;
								fallbackDistance = nearestStoneDistance;
							}
							canUse = false;
						}
					}
					if (canUse)
					{
						// Rejects the direction if any tile within one step of the footprint has
						// coal as its first occupier.
						foreach (BuildingBaseOffset baseOffset in baseOffsets)
						{
							for (int dx = -1; dx <= 1; dx++)
							{
								for (int dy = -1; dy <= 1; dy++)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
									FloorIntVector2 checkCoord = randomCoord + rotatedOffset + new FloorIntVector2(dx, dy);
									if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height)
									{
										TerrainGenTileData neighbourTile = tileDatas[checkCoord.x, checkCoord.y];
										if (neighbourTile.occupiers != null && neighbourTile.occupiers.Count > 0 && neighbourTile.occupiers[0] is TerrainGenOccupierNaturalResource && (neighbourTile.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.COAL)
										{
											canUse = false;
											break;
										}
									}
								}
								if (!canUse)
								{
									break;
								}
							}
							if (!canUse)
							{
								break;
							}
						}
					}
					if (canUse)
					{
						terrainGenPlayerData.coord = startCoord;
						terrainGenPlayerData.rotation = direction;
						startFound = true;
						break;
					}
				}
			}
			// If no candidate was accepted and no fallback was stored, coord and rotation keep
			// their TerrainGenPlayerData defaults.
			Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());
			// Occupiers are cleared in a 5x5 block around each footprint tile, then in a 7x7 block
			// around the start coord, so the start area is free of trees, rocks and resources.
			foreach (BuildingBaseOffset baseOffset in baseOffsets)
			{
				for (int dx = -2; dx <= 2; dx++)
				{
					for (int dy = -2; dy <= 2; dy++)
					{
						FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, terrainGenPlayerData.rotation.ToRotationInt());
						FloorIntVector2 clearCoord = terrainGenPlayerData.coord + rotatedOffset + new FloorIntVector2(dx, dy);
						if (clearCoord.x >= 0 && clearCoord.y >= 0 && clearCoord.x < width && clearCoord.y < height)
						{
							tileDatas[clearCoord.x, clearCoord.y].ClearOccupiers();
						}
					}
				}
			}
			int clearRadiusX = 3;
			int clearRadiusY = 3;
			for (int dx = -clearRadiusX; dx <= clearRadiusX; dx++)
			{
				for (int dy = -clearRadiusY; dy <= clearRadiusY; dy++)
				{
					FloorIntVector2 clearCoord = terrainGenPlayerData.coord + new FloorIntVector2(dx, dy);
					if (clearCoord.x >= 0 && clearCoord.y >= 0 && clearCoord.x < width && clearCoord.y < height)
					{
						tileDatas[clearCoord.x, clearCoord.y].ClearOccupiers();
					}
				}
			}
			settings.players.Add(terrainGenPlayerData);
			if (terrainGenPlayerData == null)
			{
				Debug.LogError("#TERRAINGEN# No HQ!");
			}
		}
	}

	private void ConfirmHeights()
	{
		// Only the floor's own tiles are visited; the corners on the extra row and column reach
		// the floor through the heightData of the tiles beside them.
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				FloorTile floorTile = floorTiles[i, j];
				floorTile.OnGameGeneration();
				FloorTileLayer landLayer = floorTile.landLayer;
				landLayer.SetTileHeight(tileDatas[i, j].heightData);
				landLayer.InitTileHeights();
			}
		}
	}

	private void CalculateLandMasses(int count)
	{
		landMasses.Clear();
		landMassIdDict.Clear();
		currentLandMassId = 0;
		totalWaterTiles = 0;
		totalPlayableTiles = 0;
		// On the second pass every scanned tile's id is reset to 0, because the flood fill only
		// picks up tiles whose id is still 0. The first pass uses the ids of the freshly created
		// tile data.
		if (count > 0)
		{
			for (int i = 1; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					tileDatas[i, j].landMassId = 0;
				}
			}
		}
		// Column 0 and the extra row and column of corners are never scanned or counted.
		for (int k = 1; k < width; k++)
		{
			for (int l = 0; l < height; l++)
			{
				TerrainGenTileData terrainGenTileData = tileDatas[k, l];
				terrainGenTileData.ProcessLowHeight();
				// Ids start at 1, so 0 means not yet in a mass; the first dry unlabelled tile
				// starts a new mass and the pathfinder spreads its id across the connected tiles.
				if (terrainGenTileData.landMassId == 0 && !terrainGenTileData.IsBelowSeaLevel())
				{
					currentLandMassId++;
					TerrainGenLandMass terrainGenLandMass = new TerrainGenLandMass
					{
						id = currentLandMassId
					};
					terrainGenLandMass.AddTile(terrainGenTileData);
					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, terrainGenTileData, terrainGenLandMass);
					totalPlayableTiles += terrainGenLandMass.playableTiles.Count;
					landMasses.Add(terrainGenLandMass);
					landMassIdDict[terrainGenLandMass.id] = terrainGenLandMass;
				}
				// Water is counted for every scanned tile that is fully below sea level,
				// separately from the land mass check.
				if (terrainGenTileData.IsFullyBelowSeaLevel())
				{
					totalWaterTiles++;
				}
			}
		}
	}

	private void ProcessLandMassLandGroups()
	{
		// Only Little and Some water get this step; Lots and any other type skip it.
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in landMasses)
			{
				landMass.ProcessLandGroups(width, tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns the occupiers left on each tile into game entities, reading the fields set by
	/// Generate, which must therefore have run first.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				FloorTileLayer floorTileLayer = floorTiles[i, j].landLayer;
				List<TerrainGenOccupier> occupiers = tileDatas[i, j].occupiers;
				if (occupiers != null)
				{
					foreach (TerrainGenOccupier item in occupiers)
					{
						EntityInfo.Type typeId = item.typeId;
						// Water content always creates rock fish on the tile's top water layer.
						if (typeId == EntityInfo.Type.WATER_CONTENT)
						{
							Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, floorTiles[i, j].GetTopWaterLayer());
							continue;
						}
						switch (typeId)
						{
						case EntityInfo.Type.FLORA:
						{
							// A mine occupier also has the flora type, so it is tested for first;
							// it becomes a mine flora with a fixed z offset of -3, which is then
							// given its resource.
							if (!(item is TerrainGenOccupierMountainMine terrainGenOccupierMountainMine))
							{
								TerrainGenOccupierFlora terrainGenOccupierFlora = item as TerrainGenOccupierFlora;
								if (terrainGenOccupierFlora != null)
								{
									FloorIntVector2 defaultRotation = FloorIntVector2.DEFAULT_ROTATION;
									// Flora are placed with the default rotation and skipped when
									// the position is not valid.
									if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, floorTileLayer, defaultRotation).isSuccess)
									{
										Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, floorTileLayer, defaultRotation, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
									}
								}
								break;
							}
							FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
							if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, rotation).isSuccess)
							{
								(Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f) as MountainNaturalResourceMine).SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
							}
							break;
						}
						case EntityInfo.Type.NATURAL_RESOURCE:
						{
							TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = item as TerrainGenOccupierNaturalResource;
							// The resource is created at its base layer, given its amount, and
							// then each neighbouring land layer not connected to it has its two
							// facing corners set to the resource's upper corner heights, crossed
							// over because the two tiles face each other, so the edges meet.
							NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, floorTileLayer);
							naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);
							List<FloorTileLayer> layerList = ReusableData.GetLayerList();
							naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layerList);
							foreach (FloorTileLayer neighbourLayer in layerList)
							{
								int[] baseCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbourLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
								int[] neighbourCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - neighbourLayer.coord);
								neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[1]], true, false);
								neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[0]], true, false);
							}
							ReusableData.Release(layerList);
							break;
						}
						}
					}
				}
				// Runs for every tile after its occupiers are handled, so the stored original
				// heights include the corner changes made by resources on this tile; occupiers of
				// other types create nothing here.
				floorTileLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}
}
