/*
 * Builds a seeded map in tileDatas. Corner heights come from layered Perlin noise, and land is
 * grouped into masses by flood fill. Each mass is then dressed with shore rock runs and fish,
 * mountain rocks, surface resource deposits, mountain mines and tree clusters, and in game mode
 * one player start is chosen. Placements are stored as occupiers and flags on the tile data, which
 * later placements read to avoid clashes, so the phase order matters. Generate copies the heights
 * into the floor tiles. GenerateEntities must run after it, since it turns the stored occupiers
 * into game entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen7 : TerrainGen
{
	/// <summary>
	/// Filled by each CalculateLandMasses pass in the order the scan meets a mass's first tile
	/// (columns outer, rows inner), and cleared at the start of every pass.
	/// </summary>
	List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();

	/// <summary>
	/// The same masses keyed by id. Ids restart at 1 on each pass, so a landMassId of 0 on a tile
	/// marks it as not yet claimed.
	/// </summary>
	Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

	/// <summary>
	/// Holds each resource's total for surface deposits. Before the mine phase it is overwritten
	/// with the number of mines per resource, so its meaning depends on the phase.
	/// </summary>
	Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Scales the min and max surface totals per resource. Only STONE is given a value (1.5), and
	/// every other resource uses 1.
	/// </summary>
	Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Added to the exclusive upper bound of the mine-count roll. STONE and COAL get 1, which only
	/// changes the result when the bounds differ, as in the Plenty setting.
	/// </summary>
	Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Indexed [x, y] over (width + 1) by (height + 1) entries. Each entry holds four corner
	/// heights, and neighbouring entries share corners, so the extra row and column give room for
	/// the +1 lookups used by 2x2 rock footprints.
	/// </summary>
	TerrainGenTileData[,] tileDatas;

	List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

	/// <summary>
	/// Sum of playable tiles over all masses from the latest pass, used as the roll range when a
	/// mass is picked in proportion to its size.
	/// </summary>
	int totalPlayableTiles;

	/// <summary>
	/// Counts tiles that IsFullyBelowSeaLevel during the latest pass. Generate divides it by width
	/// * height to get the water fraction that scales fish.
	/// </summary>
	int totalWaterTiles;

	/// <summary>
	/// Chosen from the biome at the start of Generate. It keeps its previous value when the biome
	/// matches none of the three cases.
	/// </summary>
	ColourRange currentColourRange;

	int currentLandMassId;

	int width;

	int height;

	/// <summary>
	/// Offsets behind a mine, before rotation, where rocks are placed after the mine is set down.
	/// Rebuilt inside Generate.
	/// </summary>
	List<FloorIntVector2> allDirs = new List<FloorIntVector2>();

	/// <summary>
	/// Offsets in front of a mine, before rotation, that must be clear land and are then reserved,
	/// so later mines and rocks keep out of that area.
	/// </summary>
	List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	MapGenerationSettings settings;

	/// <summary>
	/// Reseeded per land mass with seed + id, so the first shore run length of each mass depends
	/// only on the seed and the mass id, not on how many UnityEngine.Random draws came before.
	/// </summary>
	XXHash xxHash;

	/// <summary>
	/// Runs every phase in order: heights, land masses, shore, mountains, surface resources, mines,
	/// trees, player start, then copying heights and biome height boundaries into floorData. Each
	/// later phase reads the flags and occupiers written by earlier ones.
	/// </summary>
	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;
		width = floorData.width;
		height = floorData.height;
		FloorTile[,] tiles = floorData.tiles;
		int seed = settings.seed;
		// Seeding here makes the UnityEngine.Random draws below repeat for the same seed, provided
		// nothing else draws from it in between.
		UnityEngine.Random.InitState(seed);
		xxHash = new XXHash(settings.seed);
		// Allocated fresh on every call, so nothing placed by an earlier call carries over into
		// the new grid.
		tileDatas = new TerrainGenTileData[width + 1, height + 1];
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
		}
		double perlinScaleFactor = 30.0;
		int baseHeight = 100;
		float heightFactor = 70f;
		// Lower baseHeight lifts less of the noise above sea level and so gives more water. If the
		// type matches no case, the defaults of 100 and 70 are kept.
		switch (settings.waterAmountType)
		{
		case MapGenerationSettings.WaterAmountType.Little:
			baseHeight = 110;
			heightFactor = 50f;
			break;
		case MapGenerationSettings.WaterAmountType.Some:
			baseHeight = 82;
			heightFactor = 50f;
			break;
		case MapGenerationSettings.WaterAmountType.Lots:
			baseHeight = 60;
			heightFactor = 60f;
			break;
		}
		// Every entry is created first, because the height pass below writes into neighbours at k
		// - 1 and l - 1 as well as into the entry itself.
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
				// Three Perlin octaves are sampled at seed-shifted windows. The different moduli
				// (10000, 11111, 9999) keep the octaves from lining up with each other. Dividing
				// by perlinScaleFactor sets the feature size: the base octave spans 30 tiles, the broad one 75
				// and the fine one 12.
				double xDouble = (seed % 10000 + k) / perlinScaleFactor;
				double yDouble = (seed % 10000 + l) / perlinScaleFactor;
				int baseOctave = Mathf.FloorToInt(Mathf.PerlinNoise((float)xDouble, (float)yDouble) * heightFactor);
				xDouble = (seed % 11111 + k) / (perlinScaleFactor * 2.5);
				yDouble = (seed % 11111 + l) / (perlinScaleFactor * 2.5);
				// The broad and fine octaves are centred on zero by subtracting 0.5, so they push
				// height both up and down around baseHeight plus the base octave.
				int broadOctave = Mathf.FloorToInt((Mathf.PerlinNoise((float)xDouble, (float)yDouble) - 0.5f) * (heightFactor * 2f));
				xDouble = (seed % 9999 + k) / (perlinScaleFactor * 0.4000000059604645);
				yDouble = (seed % 9999 + l) / (perlinScaleFactor * 0.4000000059604645);
				int fineOctave = Mathf.FloorToInt((Mathf.PerlinNoise((float)xDouble, (float)yDouble) - 0.5f) * (heightFactor * 0.6f));
				int cornerHeight = baseHeight + baseOctave + fineOctave + broadOctave;
				int seaLevel = FloorData.seaLevel;
				int maxCap = 130;
				int range = 60;
				// Only land is stretched. Height above sea level is mapped linearly so that 60
				// units above sea level reaches maxCap 130. For example, 30 above sea level gives
				// stretchFactor 0.5, which lands halfway between sea level and 130. Anything more
				// than 60 above sea level ends up above 130.
				if (cornerHeight > seaLevel)
				{
					float stretchFactor = (cornerHeight - seaLevel) / (float)range;
					cornerHeight = Mathf.FloorToInt(seaLevel + (maxCap - seaLevel) * stretchFactor);
				}
				// Heights past 115 are steepened by three extra units per unit of excess, so 120
				// becomes 120 + 15 = 135, while heights at 115 or below are unchanged.
				if (cornerHeight > 115)
				{
					cornerHeight += Mathf.FloorToInt((cornerHeight - 115f) * 3f);
				}
				// Grid point (k, l) is one corner shared by up to four tiles. It is corner 2 of
				// tile (k, l), corner 3 of the tile to its left, corner 0 of the tile below and
				// corner 1 of the tile diagonally below left, so adjoining tiles always agree at
				// that corner. Entries in the last row and column get only some of their corners.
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
		// The first pass finds masses and the land-group step may reshape them. The second pass
		// then rebuilds masses and totals from the changed tiles, which is why it resets ids
		// first.
		CalculateLandMasses(0);
		ProcessLandMassLandGroups();
		CalculateLandMasses(1);
		// Same range as the land-mass scan: column 0 and the padding row and column are not
		// processed.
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
		float waterFraction = totalWaterTiles / (float)(width * height);
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			// With Little water, masses with more than 10 shore tiles get shore features. With
			// Some or Lots they need more than 50. Any other type uses 0, so any mass with shore
			// qualifies.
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
			if (landMass.shoreTiles.Count > shoreTileThreshold)
			{
				// Sets run lengths from shore size. For example, 130 shore tiles give round(3.25)
				// = 3, and the result is clamped to 1..5.
				int sizeFactor = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
				if (sizeFactor > 5)
				{
					sizeFactor = 5;
				}
				if (sizeFactor < 1)
				{
					sizeFactor = 1;
				}
				Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", sizeFactor, landMass.shoreTiles.Count);
				// UnityEngine.Random.Range with int bounds excludes the upper bound, so Few gives
				// 15 to 24. With FishAmountType.None the allocation stays 0.
				int fishAllocation = 0;
				switch (settings.fishAmountType)
				{
				case MapGenerationSettings.FishAmountType.Few:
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
				// Scales the roll by how much shore this mass has compared with 80 times the water
				// fraction, rounded down. For example, 200 shore tiles with a quarter of the map
				// under water give 200 / 20 = 10, so 20 becomes 200. A mass with fewer shore tiles
				// than 80 * waterFraction gets a multiplier of 0 and no fish.
				fishAllocation = Mathf.FloorToInt(fishAllocation * Mathf.FloorToInt((float)(landMass.shoreTiles.Count / (80f * waterFraction))));
				Debug.Log("[1] ---fishAllocation:" + fishAllocation);
				xxHash.SetSeed(seed + landMass.id);
				// The walk starts in a rock run whose first length comes from the hash, 20 to 30
				// times sizeFactor. Later run lengths use UnityEngine.Random.
				int mountainGapCountdown = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
				int fishGapCountdown = 0;
				int fishCountdown = 0;
				int runPosition = 0;
				bool drawingMountains = true;
				int shoreIndex = landMass.shoreTiles.Count;
				// Walks the shore backwards and alternates between rock runs (drawingMountains true) and open
				// runs. mountainGapCountdown counts down the current run length, and runPosition is the position inside
				// the current run.
				while (shoreIndex-- > 0)
				{
					runPosition++;
					if (drawingMountains)
					{
						// Marks the shore tile and its +x, +y and diagonal neighbours as rock,
						// matching the 2x2 base of the tall mountain, but only the shore tile
						// holds the flora occupier.
						TerrainGenTileData shoreTile = landMass.shoreTiles[shoreIndex];
						shoreTile.hasRock = true;
						tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
						tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
						tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;
						shoreTile.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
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
					mountainGapCountdown--;
					// A finished run flips between rock and open shore and restarts runPosition at
					// 0. A new rock run lasts 20 to 49 times sizeFactor steps, a new open run 15
					// to 39 times sizeFactor.
					if (mountainGapCountdown == 0)
					{
						runPosition = 0;
						drawingMountains = !drawingMountains;
						if (drawingMountains)
						{
							mountainGapCountdown = UnityEngine.Random.Range(20 * sizeFactor, 50 * sizeFactor);
							continue;
						}
						mountainGapCountdown = UnityEngine.Random.Range(15 * sizeFactor, 40 * sizeFactor);
						// With no fish allocation left, fish settings are not refreshed for this
						// run. fishGapCountdown keeps its old value, which the reset run position can still
						// reach.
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
						// Keeps fish at least 6 steps from both ends of the run, and within the
						// shore tiles still left to walk. For example, a run of 60 with 200 tiles
						// left gives maxGap 54, and Medium rolls 6 to 29, biasing the first group
						// towards the start of the run. Plenty uses a quarter of the span.
						int maxGap = Mathf.Min(mountainGapCountdown, shoreIndex) - 6;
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
							// When the run is too short for the margins, the group size is set to
							// 0 and fishGapCountdown is left unchanged.
							fishCountdown = 0;
						}
					}
				}
			}
			// Mountain tiles found for the mass get rock and a tall mountain the same way as shore
			// rock runs, whatever the shore size.
			foreach (TerrainGenTileData mountainTile in landMass.mountainTiles)
			{
				mountainTile.hasRock = true;
				mountainTile.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
					offsetZ = UnityEngine.Random.Range(-20f, -30f),
					subRotation = UnityEngine.Random.Range(0f, 360f),
					color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
				});
				tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
				tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
				tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
			}
		}
		// The defaults of 200 to 350 apply when the resource setting matches none of the three
		// cases.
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
		// With no land at all, Generate stops here. Resources, trees, the start point and the copy
		// of heights into floorData's tiles are all skipped.
		if (landMasses.Count == 0)
		{
			return;
		}
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;
		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float multiplier = 1f;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out var storedMultiplier))
			{
				multiplier = storedMultiplier;
			}
			// The multiplier scales both bounds. For example, STONE at Medium rolls Range(225,
			// 375) instead of Range(150, 250).
			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(minAmount * multiplier), Mathf.FloorToInt(maxAmount * multiplier));
		}
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int remainingAmount = item.Value;
			int depositAttempts = 100;
			// Each resource gets at most 100 deposit attempts, so its total may not be fully
			// placed if many attempts are skipped.
			while (remainingAmount > 0 && depositAttempts-- > 0)
			{
				// Picks a mass weighted by playable tiles by walking a running sum. With masses of
				// 300 and 100 playable tiles, rolls 0 to 299 pick the first and 300 to 399 pick
				// the second, a 3 to 1 ratio.
				int playableTileRoll = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass landMass = null;
				int runningTotal = 0;
				foreach (TerrainGenLandMass candidateLandMass in landMasses)
				{
					runningTotal += candidateLandMass.totalPlayableTiles;
					if (playableTileRoll < runningTotal)
					{
						landMass = candidateLandMass;
						break;
					}
				}
				// Masses with 30 or fewer land tiles never get surface deposits, and an attempt
				// that lands on one is simply used up.
				if (landMass == null || landMass.landTiles.Count <= 30)
				{
					continue;
				}
				int depositAmount = UnityEngine.Random.Range(20, 80);
				// Bigger masses get bigger deposits. For example, 450 land tiles give ceil(2.25) =
				// 3, so a roll of 40 becomes 120. The multiplier is capped at 4, and the deposit
				// never exceeds what remains.
				int groupAmountMultiplier = Mathf.CeilToInt(Mathf.Min(4f, landMass.landTiles.Count / 200f));
				depositAmount *= groupAmountMultiplier;
				if (depositAmount > remainingAmount)
				{
					depositAmount = remainingAmount;
				}
				TerrainGenTileData centreTileData = null;
				bool centreFound = false;
				int centreAttempts = 20;
				// Wants a free tile whose corners are all above 94 but not all above 115. If 20
				// picks all fail, the last pick is still used below, because centreTileData is set
				// on every pick.
				while (!centreFound && centreAttempts-- > 0)
				{
					centreTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
					if (centreTileData.occupiers == null && centreTileData.IsAllAboveHeight(94) && !centreTileData.IsAllAboveHeight(115))
					{
						centreFound = true;
					}
				}
				if (centreTileData != null)
				{
					TerrainGenSurfaceNaturalResourceGroup terrainGenSurfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup
					{
						naturalResourceTypeId = item.Key,
						amount = 0,
						naturalResources = new List<TerrainGenOccupierNaturalResource>()
					};
					// Deducts what it places from remainingAmount through the ref. Only groups that
					// received any amount are registered with the mass.
					FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, terrainGenSurfaceNaturalResourceGroup, depositAmount, ref remainingAmount, landMass, tileDatas, centreTileData);
					if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
					{
						terrainGenSurfaceNaturalResourceGroup.Complete();
						landMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
					}
				}
			}
		}
		// Mine counts per resource. Few and Medium have equal bounds, where Range returns the
		// lower one, so the STONE and COAL extra only matters for Plenty: 3 or 4 instead of always
		// 3. An unmatched setting gives 0 mines.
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
		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId, out var extraCount);
			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(minAmount, maxAmount + extraCount);
		}
		FloraInfo info = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		allDirs = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};
		useDirs = new List<FloorIntVector2>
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
		// A column three tiles to one side of the anchor, rows -1 to -4 before rotation. Either
		// this side or its mirror must be clear land.
		List<FloorIntVector2> requiredSpaceOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
			new FloorIntVector2(-3, -4)
		};
		List<BuildingBaseOffset> baseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int remainingMines = item.Value;
			int mineAttempts = 100;
			while (remainingMines > 0 && mineAttempts-- > 0)
			{
				// Unlike surface deposits, the mass for a mine is picked uniformly, not by size.
				int index = UnityEngine.Random.Range(0, landMasses.Count);
				TerrainGenLandMass landMass = landMasses[index];
				// Each mine already on the mass raises the land needed by 60. For example, a mass
				// with 2 shaft mines needs more than 200 land tiles for a third.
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
					FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;
					// Half the time, or always when the mass has no mountain tiles, the candidate
					// is a random playable tile. It tries up to 11 picks for a free one but keeps
					// the last pick even if occupied. The direction comes from the first three
					// entries of FloorIntVector2.directions.
					if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
					{
						int freeTileAttempts = 10;
						do
						{
							candidateTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
							if (candidateTile.occupiers == null)
							{
								break;
							}
						}
						while (freeTileAttempts-- > 0);
						direction = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						// Otherwise the mine is built against a mountain that is not all above
						// 113. The candidate is the first tile two steps away along a direction
						// that is mid-height ground without rock, and the mine faces that way.
						TerrainGenTileData mountainTile = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];
						if (mountainTile.IsAllAboveHeight(113))
						{
							continue;
						}
						foreach (FloorIntVector2 searchDir in FloorIntVector2.directions)
						{
							FloorIntVector2 coord = mountainTile.coord + searchDir * 2;
							if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
							{
								TerrainGenTileData groundTile = tileDatas[coord.x, coord.y];
								if (groundTile.IsAllAboveHeight(93) && !groundTile.IsAllAboveHeight(115) && !groundTile.hasRock)
								{
									direction = searchDir;
									candidateTile = tileDatas[coord.x, coord.y];
									break;
								}
							}
						}
					}
					if (candidateTile == null)
					{
						continue;
					}
					// Tries the 3x3 anchors around the candidate. An out-of-bounds anchor, or rock
					// two steps ahead of it, breaks out of the inner loop, skipping the rest of
					// that column. Footprint, front and side failures only move on to the next
					// anchor.
					for (int j = 1; j >= -1; j--)
					{
						for (int k = 1; k >= -1; k--)
						{
							FloorIntVector2 checkCoord = new FloorIntVector2(candidateTile.coord.x + j, candidateTile.coord.y + k);
							if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
							{
								isSuccess = false;
								break;
							}
							TerrainGenTileData anchorTile = tileDatas[checkCoord.x, checkCoord.y];
							FloorIntVector2 aheadCoord = anchorTile.coord + direction * 2;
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
							foreach (BuildingBaseOffset baseOffset in info.baseOffsets)
							{
								// Offsets are rotated by the chosen direction, so one table of
								// offsets covers every facing.
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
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
								foreach (FloorIntVector2 useDir in useDirs)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(useDir, direction.ToRotationInt());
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
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(sideOffset, direction.ToRotationInt());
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
								// If the left side column is blocked, the same column mirrored in
								// x is tried before the anchor is rejected.
								if (!isSuccess)
								{
									isSuccess = true;
									foreach (FloorIntVector2 sideOffset in requiredSpaceOffsets)
									{
										FloorIntVector2 mirroredOffset = sideOffset;
										mirroredOffset.x = -mirroredOffset.x;
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(mirroredOffset, direction.ToRotationInt());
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
							if (isSuccess)
							{
								// The anchor holds the mine occupier. Every footprint tile gets a
								// sub-occupier and hasMountainMine, so later mines and checks
								// treat the whole footprint as taken.
								anchorTile.AddOccupier(new TerrainGenOccupierMountainMine
								{
									naturalResourceTypeId = item.Key,
									coord = anchorTile.coord,
									rotation = direction,
									color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
								});
								foreach (BuildingBaseOffset baseOffset in info.baseOffsets)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
									FloorIntVector2 footprintCoord = anchorTile.coord + rotatedOffset;
									TerrainGenTileData footprintTile = tileDatas[footprintCoord.x, footprintCoord.y];
									footprintTile.AddOccupier(new TerrainGenOccupierSubOccupier());
									footprintTile.hasMountainMine = true;
								}
								foreach (FloorIntVector2 useDir in useDirs)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(useDir, direction.ToRotationInt());
									FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
									if (frontCoord.x >= 0 && frontCoord.y >= 0 && frontCoord.x < width && frontCoord.y < height)
									{
										TerrainGenTileData frontTile = tileDatas[frontCoord.x, frontCoord.y];
										frontTile.isFreeReserved = true;
									}
								}
								remainingMines--;
								// Tiles behind the mine are cleared and given a tall mountain. The
								// mountain is skipped if its 2x2 base would touch a natural
								// resource occupier or a reserved front tile.
								foreach (FloorIntVector2 allDir in allDirs)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(allDir, direction.ToRotationInt());
									FloorIntVector2 backCoord = anchorTile.coord + rotatedOffset;
									if (backCoord.x < 0 || backCoord.y < 0 || backCoord.x >= width || backCoord.y >= height)
									{
										continue;
									}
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
											color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
										});
									}
								}
								landMass.AddShaftMine(item.Key);
								// The front tiles were all bounds-checked while validating this
								// anchor, so they are indexed here without a check. Clearing them
								// removes anything placed earlier in the mine's working area.
								foreach (FloorIntVector2 useDir in useDirs)
								{
									FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(useDir, direction.ToRotationInt());
									FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
									tileDatas[frontCoord.x, frontCoord.y].occupiers = null;
								}
								// Leaves the inner anchor loop on success. The check after it
								// leaves the outer loop, and isSuccess then ends the anchor
								// attempts.
								break;
							}
						}
						if (isSuccess)
						{
							break;
						}
					}
				}
			}
		}
		int totalTreeCount = 0;
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			// Masses with 50 or fewer playable tiles get no trees.
			if (landMass.playableTiles.Count <= 50)
			{
				continue;
			}
			int treeAmount = 0;
			switch (settings.biomeType)
			{
			case BiomeId.Snow:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					// The quota is a share of playable tiles. For example, Default with Medium on
					// 400 tiles gives floor(120) = 120 trees.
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
				}
				break;
			}
			int count = landMass.playableTiles.Count;
			int treeAttempts = 100;
			while (treeAmount > 0 && treeAttempts-- > 0)
			{
				TerrainGenTileData centreTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
				if (centreTile.occupiers != null && centreTile.occupiers.Count != 0)
				{
					continue;
				}
				// Rolls a minimum height of 91 to 94. Masses under 300 playable tiles always use
				// 94, which keeps trees off their lower ground.
				int minTreeHeight = UnityEngine.Random.Range(91, 95);
				if (count < 300)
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
				if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
				{
					floraTypeId = FloraID.FIR_TREE;
				}
				// Each attempt grows a round cluster of radius clusterSize/2 around a random free tile.
				// A per-attempt noise mask with threshold noiseThreshold thins it out. The attempt counter
				// is part of the noise offset, so each cluster gets a different pattern.
				for (int l = -clusterSize; l <= clusterSize; l++)
				{
					for (int m = -clusterSize; m <= clusterSize; m++)
					{
						FloorIntVector2 treeCoord = new FloorIntVector2(centreTile.coord.x + l, centreTile.coord.y + m);
						// The square loop runs from -clusterSize to clusterSize, but only tiles
						// closer than clusterSize / 2 are kept. For example, a size of 10 keeps
						// tiles within a radius of under 5.
						if (!(FloorIntVector2.Distance(centreTile.coord, new FloorIntVector2(centreTile.coord.x + l, centreTile.coord.y + m)) < clusterSize / 2f) || treeCoord.x < 0 || treeCoord.y < 0 || treeCoord.x >= width || treeCoord.y >= height)
						{
							continue;
						}
						TerrainGenTileData treeTile = tileDatas[treeCoord.x, treeCoord.y];
						if (treeTile.IsBelowSeaLevel() || !treeTile.IsAllAboveHeight(minTreeHeight) || treeTile.IsAllAboveHeight(115) || treeTile.hasRock)
						{
							continue;
						}
						double xDouble = (seed % 8888 + treeCoord.x + treeAttempts) / (perlinScaleFactor * 0.20000000298023224);
						double yDouble = (seed % 8888 + treeCoord.y + treeAttempts) / (perlinScaleFactor * 0.20000000298023224);
						// Trees go where the noise is at or below the threshold, so a higher
						// threshold gives a denser cluster. A cluster is not cut short when
						// treeAmount reaches zero, so a mass can end with more trees than its
						// quota.
						if (!(Mathf.PerlinNoise((float)xDouble, (float)yDouble) > noiseThreshold))
						{
							switch (settings.biomeType)
							{
							case BiomeId.Snow:
								floraTypeId = FloraID.FIR_TREE;
								break;
							case BiomeId.Desert:
								floraTypeId = FloraID.PALM_TREE;
								break;
							default:
								// On Default, low ground near the sea or a mass under 160 playable
								// tiles switches to palm. floraTypeId keeps that value for the
								// rest of this cluster.
								if (!treeTile.IsAllAboveHeight(FloorData.seaLevel + 4) || count < 160)
								{
									floraTypeId = FloraID.PALM_TREE;
								}
								break;
							}
							treeAmount--;
							totalTreeCount++;
							landMass.treeCount++;
							treeTile.AddOccupier(new TerrainGenOccupierFlora
							{
								floraTypeId = floraTypeId,
								scale = UnityEngine.Random.Range(0.8f, 1.4f),
								subRotation = UnityEngine.Random.Range(0, 360),
								offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
								offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
								color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTreeCount)
							});
						}
					}
				}
			}
		}
		// A start point is only chosen in game mode, and always for exactly one player.
		if (gameMode == Game.Mode.GAME)
		{
			// settings.players is cleared first, so the added start is the only entry after a
			// game-mode Generate.
			List<BuildingBaseOffset> startMarkerOffsets = CustomEnumExt.ToInfo(UtilityID.Scenario_Player_Start_Marker).baseOffsets;
			settings.players.Clear();
			for (int n = 0; n < 1; n++)
			{
				int startAttempts = 250;
				TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
				{
					playerId = n
				};
				// Keeps the closest-to-stone spot seen across all attempts. It is used when no
				// spot within 25 of a stone group is found in 250 attempts.
				float fallbackDistance = float.MaxValue;
				float maxStoneDistance = 25f;
				bool startFound = false;
				while (!startFound && startAttempts-- > 0)
				{
					TerrainGenLandMass landMass = null;
					int landMassAttempts = 30;
					// Makes up to 31 picks for a mass with at least 100 land tiles, 20 trees and
					// 50 stone. If none qualifies, the last pick is used anyway.
					do
					{
						landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
						if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
						{
							break;
						}
					}
					while (landMassAttempts-- > 0);
					if (landMass == null)
					{
						continue;
					}
					FloorIntVector2 randomCoord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)].coord;
					foreach (FloorIntVector2 direction in FloorIntVector2.directions)
					{
						bool canUse = true;
						// The start coordinate is one step from the picked tile along the
						// direction, while the marker footprint is checked around the picked tile
						// itself.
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
							foreach (BuildingBaseOffset baseOffset in startMarkerOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
								FloorIntVector2 footprintCoord = randomCoord + rotatedOffset;
								if (footprintCoord.x < 0 || footprintCoord.y < 0 || footprintCoord.x >= width || footprintCoord.y >= height)
								{
									canUse = false;
									break;
								}
								TerrainGenTileData footprintTile = tileDatas[footprintCoord.x, footprintCoord.y];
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
								// A spot with no stone group at all keeps nearestStoneDistance at
								// float.MaxValue and so is never recorded as a fallback.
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
							// Rejects the spot if a stone resource is the first occupier on any
							// tile within one step of the footprint, so stone must be near but not
							// touching.
							foreach (BuildingBaseOffset baseOffset in startMarkerOffsets)
							{
								for (int dx = -1; dx <= 1 && canUse; dx++)
								{
									for (int dy = -1; dy <= 1 && canUse; dy++)
									{
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
										FloorIntVector2 checkCoord = randomCoord + rotatedOffset + new FloorIntVector2(dx, dy);
										if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
										{
											continue;
										}
										TerrainGenTileData neighbourTile = tileDatas[checkCoord.x, checkCoord.y];
										if (neighbourTile.occupiers == null || neighbourTile.occupiers.Count <= 0 || !(neighbourTile.occupiers[0] is TerrainGenOccupierNaturalResource) || (neighbourTile.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId != NaturalResourceID.STONE)
										{
											continue;
										}
										canUse = false;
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
				Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());
				// Clears a 5x5 area around each footprint tile and then a 7x7 area around the
				// start coordinate, using whichever coordinate and rotation ended up in the player
				// data.
				foreach (BuildingBaseOffset baseOffset in startMarkerOffsets)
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
		// Copies corner heights into each floor tile of the width by height area. The padding row
		// and column of tileDatas are not copied.
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				FloorTile floorTile = tiles[x, y];
				floorTile.OnGameGeneration();
				FloorTileLayer landLayer = floorTile.landLayer;
				landLayer.SetTileHeight(tileDatas[x, y].heightData);
				landLayer.ConfirmUpperHeights(true);
			}
		}
		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary biomeBoundary in biomeDataInfo.terrainHeightBoundaries)
			{
				// Boundaries flagged addSeaHeight are stored relative to sea level, so sea level
				// is added here. For example, a stored 5 becomes FloorData.seaLevel + 5.
				TerrainHeightBoundary terrainHeightBoundary = biomeBoundary;
				if (terrainHeightBoundary.addSeaHeight)
				{
					terrainHeightBoundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(terrainHeightBoundary);
			}
		}
	}

	/// <summary>
	/// Rebuilds masses and totals from scratch. count above 0 means an earlier pass already left
	/// ids on the tiles, so they are reset to 0 first, otherwise no tile would seed a new mass.
	/// Each unclaimed land tile starts a mass, and the pathfinder's flood fill claims the rest of
	/// it.
	/// </summary>
	private void CalculateLandMasses(int count)
	{
		landMasses.Clear();
		landMassIdDict.Clear();
		currentLandMassId = 0;
		totalWaterTiles = 0;
		totalPlayableTiles = 0;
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
		for (int k = 1; k < width; k++)
		{
			for (int l = 0; l < height; l++)
			{
				TerrainGenTileData terrainGenTileData = tileDatas[k, l];
				// Each tile is processed before its below-sea-level test, so the land and water
				// checks use the processed heights.
				terrainGenTileData.ProcessLowHeight();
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
				if (terrainGenTileData.IsFullyBelowSeaLevel())
				{
					totalWaterTiles++;
				}
			}
		}
	}

	/// <summary>
	/// Reshapes land groups only for Little and Some water. With Lots or any other type the masses
	/// are left as found. It returns true in every case.
	/// </summary>
	private bool ProcessLandMassLandGroups()
	{
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in landMasses)
			{
				landMass.ProcessLandGroups(width, tileDatas);
			}
		}
		return true;
	}

	/// <summary>
	/// Reads the tileDatas left by the latest Generate, so it must run after it, on a floor of the
	/// same size. Each tile's occupiers become entities in list order, and its original heights are
	/// stored once they are all placed.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		int floorWidth = floorData.width;
		int floorHeight = floorData.height;
		FloorTile[,] tiles = floorData.tiles;
		for (int i = 0; i < floorWidth; i++)
		{
			for (int j = 0; j < floorHeight; j++)
			{
				FloorTileLayer landLayer = tiles[i, j].landLayer;
				List<TerrainGenOccupier> occupiers = tileDatas[i, j].occupiers;
				if (occupiers != null)
				{
					foreach (TerrainGenOccupier item in occupiers)
					{
						switch (item.typeId)
						{
						case EntityInfo.Type.NATURAL_RESOURCE:
						{
							TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = item as TerrainGenOccupierNaturalResource;
							NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, landLayer);
							naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);
							List<FloorTileLayer> neighbourLayers = ReusableData.GetLayerList();
							naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(neighbourLayers);
							{
								foreach (FloorTileLayer neighbourLayer in neighbourLayers)
								{
									// Looks up the shared edge from both sides. The neighbour's
									// two edge corners are set to the resource tile's upper corner
									// heights, crossed so that each corner meets the matching one
									// across the edge.
									int[] baseCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbourLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
									int[] neighbourCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - neighbourLayer.coord);
									neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[1]]);
									neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[baseCornerIndices[0]]);
								}
								ReusableData.Release(neighbourLayers);
								break;
							}
						}
						case EntityInfo.Type.FLORA:
							if (item is TerrainGenOccupierMountainMine)
							{
								TerrainGenOccupierMountainMine terrainGenOccupierMountainMine = item as TerrainGenOccupierMountainMine;
								FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
								// The mine is only created where the game accepts the position for
								// its rotation. Otherwise it is dropped without any other action.
								if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation).isSuccess)
								{
									MountainNaturalResourceMine mine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f) as MountainNaturalResourceMine;
									mine.SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
								}
							}
							else if (item is TerrainGenOccupierFlora)
							{
								TerrainGenOccupierFlora terrainGenOccupierFlora = item as TerrainGenOccupierFlora;
								FloorIntVector2 defaultRotation = FloorIntVector2.DEFAULT_ROTATION;
								if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, landLayer, defaultRotation).isSuccess)
								{
									Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, landLayer, defaultRotation, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
								}
							}
							break;
						case EntityInfo.Type.WATER_CONTENT:
							// Every water content occupier becomes rock fish on the tile's top
							// water layer, whatever data the occupier holds.
							Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[i, j].GetTopWaterLayer());
							break;
						}
					}
				}
				landLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}
}
