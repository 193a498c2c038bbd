using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen10 : TerrainGen
{
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();

	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

	private TerrainGenTileData[,] tileDatas;

	private int totalPlayableTiles;

	private int totalWaterTiles;

	private ColourRange currentColourRange;

	private int currentLandMassId;

	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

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
		// Seeds Unity's shared random generator, so the same seed and settings give the same map
		// only while every Random call below keeps its order. Adding or removing a call anywhere
		// shifts all later results.
		UnityEngine.Random.InitState(seed);
		xxHash = new XXHash(settings.seed);
		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary terrainHeightBoundary4 in biomeDataInfo.terrainHeightBoundaries)
			{
				TerrainHeightBoundary terrainHeightBoundary = terrainHeightBoundary4;
				// TerrainHeightBoundary is copied into a local before the edit, so the codex entry
				// itself is not changed and sea level is not added twice on a later generation.
				if (terrainHeightBoundary.addSeaHeight)
				{
					terrainHeightBoundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(terrainHeightBoundary);
			}
		}
		// Only the first rock band is read. With no bands, mountains fall back to the 23..28
		// range.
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
		// The grid is one larger than the map on each axis because it holds corner heights: tile
		// (x, y) reads the vertices (x, y), (x+1, y), (x, y+1) and (x+1, y+1). This also lets the
		// 2x2 rock marking below write to x+1 and y+1 without leaving the array.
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
		default:
			currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
			break;
		}
		GenerateTerrain();
		DecorateTerrainAndGenerateFish();
		GenerateNaturalResources();
		GenerateTrees();
		GenerateStartingLocations();
		ConfirmHeights();
	}

	/// <summary>
	/// Builds vertex heights from three Perlin layers, then splits the land into land masses.
	/// Height pass, land-mass pass, land-group processing and the second land-mass pass must run in
	/// this order.
	/// </summary>
	private void GenerateTerrain()
	{
		int num = 100;
		float num2 = 70f;
		MapGenerationSpec.WaterAmountHeightTypeSpec value;
		if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out value))
		{
			num = value.baseHeight;
			num2 = value.heightRange;
		}
		Debug.LogFormat("baseHeight: {0}", new object[1] { num });
		Debug.LogFormat("heightFactor: {0}", new object[1] { num2 });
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
				// Each layer offsets its sample by the seed taken modulo a different number, so
				// the three layers do not line up. The divisor sets the feature size: 30 gives the
				// mid layer, 75 the broad layer and 12 the fine layer.
				double num3 = (seed % 10000 + k) / perlinScaleFactor;
				double num4 = (seed % 10000 + l) / perlinScaleFactor;
				// Mid layer, in 0..heightRange. The broad layer below is centred on zero and spans
				// ±heightRange; the fine layer spans ±0.3×heightRange. With base 100 and range 70
				// the raw sum lies roughly in 9..190.
				int num5 = Mathf.FloorToInt(Mathf.PerlinNoise((float)num3, (float)num4) * num2);
				num3 = (seed % 11111 + k) / (perlinScaleFactor * 2.5);
				num4 = (seed % 11111 + l) / (perlinScaleFactor * 2.5);
				int num6 = Mathf.FloorToInt((Mathf.PerlinNoise((float)num3, (float)num4) - 0.5f) * (num2 * 2f));
				num3 = (seed % 9999 + k) / (perlinScaleFactor * 0.4000000059604645);
				num4 = (seed % 9999 + l) / (perlinScaleFactor * 0.4000000059604645);
				float num7 = Mathf.PerlinNoise((float)num3, (float)num4);
				int num8 = Mathf.FloorToInt((num7 - 0.5f) * (num2 * 0.6f));
				int num9 = num + num5 + num8 + num6;
				int num10 = FloorData.seaLevel;
				int num11 = 130;
				int num12 = 60;
				// Land above sea level is stretched so that 60 units over sea level map to 130. A
				// point 30 over sea level ends halfway between sea level and 130.
				if (num9 > num10)
				{
					float num13 = (num9 - num10) / (float)num12;
					num9 = Mathf.FloorToInt(num10 + (num11 - num10) * num13);
				}
				// Heights over 115 are steepened fourfold past that mark, so high ground rises
				// sharply into peaks. For example, 120 becomes 120 + 15 = 135.
				if (num9 > 115)
				{
					num9 += Mathf.FloorToInt((num9 - 115) * 3f);
				}
				// One vertex feeds four tiles. It is corner 2 of tile (k, l), corner 3 of the tile
				// to its left, corner 0 of the tile below and corner 1 of the diagonal tile.
				// Changing one write without the others leaves seams between tiles.
				tileDatas[k, l].heightData[2] = num9;
				if (k > 0)
				{
					tileDatas[k - 1, l].heightData[3] = num9;
				}
				if (l > 0)
				{
					tileDatas[k, l - 1].heightData[0] = num9;
				}
				if (k > 0 && l > 0)
				{
					tileDatas[k - 1, l - 1].heightData[1] = num9;
				}
			}
		}
		// The first pass finds land masses from the raw heights. Land groups can then change
		// tiles, so land masses are counted again with ids reset (argument 1).
		CalculateLandMasses(0);
		ProcessLandMassLandGroups();
		CalculateLandMasses(1);
		// Column 0 is skipped here and in CalculateLandMasses, so it never joins a land mass.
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

	/// <summary>
	/// Walks each land mass's shore as alternating runs of rocks and gaps, and seeds fish inside
	/// the gaps. Mountain tiles are then covered with rocks.
	/// </summary>
	private void DecorateTerrainAndGenerateFish()
	{
		// Share of fully submerged tiles on the whole map; it scales fish down where water is
		// plentiful.
		float num2 = totalWaterTiles / (float)(width * height);
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			int num3 = 0;
			switch (settings.waterAmountType)
			{
			case MapGenerationSettings.WaterAmountType.Little:
				num3 = 10;
				break;
			case MapGenerationSettings.WaterAmountType.Some:
			case MapGenerationSettings.WaterAmountType.Lots:
				num3 = 50;
				break;
			}
			// Small islands get no shore rocks, no fish and no mountain rocks. The cut-off is 10
			// shore tiles with no water and 50 otherwise.
			if (landMass.shoreTiles.Count <= num3)
			{
				continue;
			}
			// Run lengths grow with shore size: one step per 40 shore tiles, held between 1 and 5.
			int num4 = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
			if (num4 > 5)
			{
				num4 = 5;
			}
			if (num4 < 1)
			{
				num4 = 1;
			}
			Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", new object[2] { num4, landMass.shoreTiles.Count });
			int num5 = 0;
			switch (settings.fishAmountType)
			{
			case MapGenerationSettings.FishAmountType.None:
				num5 = 0;
				break;
			case MapGenerationSettings.FishAmountType.Few:
				num5 = UnityEngine.Random.Range(15, 25);
				break;
			case MapGenerationSettings.FishAmountType.Medium:
				num5 = UnityEngine.Random.Range(40, 50);
				break;
			case MapGenerationSettings.FishAmountType.Plenty:
				num5 = UnityEngine.Random.Range(70, 100);
				break;
			}
			Debug.Log("[0] ---fishAllocation:" + num5);
			// The floor is taken before multiplying, so a shore shorter than 80 × waterShare tiles
			// gets no fish at all. Example: 400 shore tiles at a water share of 0.5 gives
			// floor(400 / 40) = 10, and 45 × 10 = 450.
			num5 = Mathf.FloorToInt(num5 * Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * num2)));
			Debug.Log("[1] ---fishAllocation:" + num5);
			// The first run length comes from a hash seeded per land mass; later lengths come from
			// Unity's shared generator.
			xxHash.SetSeed(seed + landMass.id);
			int num6 = xxHash.Range(20 * num4, 30 * num4);
			int _maxFisch = 0;
			int num7 = 0;
			int num8 = 0;
			// The walk starts inside a rock run and goes backwards through shoreTiles. num8 counts
			// the position within the current run and is reset at every switch.
			bool flag = true;
			for (int num9 = landMass.shoreTiles.Count; num9-- > 0; num8++)
			{
				if (flag)
				{
					TerrainGenTileData terrainGenTileData = landMass.shoreTiles[num9];
					terrainGenTileData.hasRock = true;
					// Each rock is a 2x2 mountain, so the three neighbour corners are flagged as
					// well, which keeps other placements off them.
					tileDatas[terrainGenTileData.coord.x + 1, terrainGenTileData.coord.y].hasRock = true;
					tileDatas[terrainGenTileData.coord.x, terrainGenTileData.coord.y + 1].hasRock = true;
					tileDatas[terrainGenTileData.coord.x + 1, terrainGenTileData.coord.y + 1].hasRock = true;
					// Random.Range with the bounds swapped still returns a value between -30 and
					// -20, sinking the rock into the ground.
					terrainGenTileData.AddOccupier(new TerrainGenOccupierFlora
					{
						floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
						offsetZ = UnityEngine.Random.Range(-20f, -30f),
						subRotation = UnityEngine.Random.Range(0f, 360f),
						color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
					});
				}
				else if (num7 == num8)
				{
					FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, _maxFisch, ref num5, landMass, tileDatas, landMass.shoreTiles[num9], WaterContentID.ROCK_FISH);
					switch (settings.fishAmountType)
					{
					case MapGenerationSettings.FishAmountType.Medium:
						num7 += UnityEngine.Random.Range(100, 150);
						break;
					case MapGenerationSettings.FishAmountType.Plenty:
						num7 += UnityEngine.Random.Range(50, 70);
						break;
					}
				}
				// When the run counter reaches zero, the walk switches between rock and gap and
				// picks a new length for the next run.
				num6--;
				if (num6 != 0)
				{
					continue;
				}
				num8 = 0;
				flag = !flag;
				if (flag)
				{
					num6 = UnityEngine.Random.Range(20 * num4, 50 * num4);
					continue;
				}
				num6 = UnityEngine.Random.Range(15 * num4, 40 * num4);
				if (num5 <= 0)
				{
					continue;
				}
				switch (settings.fishAmountType)
				{
				case MapGenerationSettings.FishAmountType.None:
					_maxFisch = 0;
					break;
				case MapGenerationSettings.FishAmountType.Few:
					_maxFisch = UnityEngine.Random.Range(4, 8);
					break;
				case MapGenerationSettings.FishAmountType.Medium:
					_maxFisch = UnityEngine.Random.Range(8, 18);
					break;
				case MapGenerationSettings.FishAmountType.Plenty:
					_maxFisch = UnityEngine.Random.Range(20, 40);
					break;
				}
				int num10 = 6;
				// The fish offset is kept at least 6 tiles from both ends of the gap. When the gap
				// is too short for that, _maxFisch is set to 0 instead.
				int num11 = Mathf.Min(num6, num9) - 6;
				if (num10 < num11)
				{
					switch (settings.fishAmountType)
					{
					case MapGenerationSettings.FishAmountType.Few:
						num7 = UnityEngine.Random.Range(num10, num10 + (num11 - num10));
						break;
					case MapGenerationSettings.FishAmountType.Medium:
						num7 = UnityEngine.Random.Range(num10, num10 + Mathf.RoundToInt((num11 - num10) / 2f));
						break;
					case MapGenerationSettings.FishAmountType.Plenty:
						num7 = UnityEngine.Random.Range(num10, num10 + Mathf.RoundToInt((num11 - num10) / 4f));
						break;
					}
				}
				else
				{
					_maxFisch = 0;
				}
			}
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

	/// <summary>
	/// Places surface resource clusters first, then mountain mines. Both use the amount settings
	/// and stop after 100 attempts per resource, even if the quota is not used up.
	/// </summary>
	private void GenerateNaturalResources()
	{
		int num = 200;
		int num2 = 350;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			num = 100;
			num2 = 180;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			num = 150;
			num2 = 250;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			num = 350;
			num2 = 500;
			break;
		}
		// Returning here also skips the mountain-mine pass. With no land there is nothing to
		// place.
		if (landMasses.Count == 0)
		{
			return;
		}
		// Stone gets 1.5 times the budget of every other resource. For Medium that is 225..374
		// instead of 150..249.
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;
		foreach (NaturalResourceID naturalResourceTypeID in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float value = 1f;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeID, out var value2))
			{
				value = value2;
			}
			naturalResourceAmountDict[naturalResourceTypeID] = UnityEngine.Random.Range(Mathf.FloorToInt(num * value), Mathf.FloorToInt(num2 * value));
		}
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int value3 = item.Value;
			int num3 = 100;
			while (value3 > 0 && num3-- > 0)
			{
				// Picks a land mass weighted by playable tiles: the roll is matched against a
				// running sum. Masses of 30 land tiles or fewer are then rejected, which uses up
				// an attempt.
				int num4 = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass terrainGenLandMass = null;
				int num5 = 0;
				foreach (TerrainGenLandMass landMass in landMasses)
				{
					num5 += landMass.totalPlayableTiles;
					if (num4 < num5)
					{
						terrainGenLandMass = landMass;
						break;
					}
				}
				if (terrainGenLandMass == null || terrainGenLandMass.landTiles.Count <= 30)
				{
					continue;
				}
				int num6 = UnityEngine.Random.Range(20, 80);
				// Cluster size is 20..79 times a size factor of ceil(land tiles / 200), capped at
				// 4. For example, 500 land tiles gives factor 3, so 60..237, cut down to the
				// amount still left.
				int num7 = Mathf.CeilToInt(Mathf.Min(4f, terrainGenLandMass.landTiles.Count / 200f));
				num6 *= num7;
				if (num6 > value3)
				{
					num6 = value3;
				}
				TerrainGenTileData terrainGenTileData = null;
				bool flag = false;
				int num8 = 20;
				while (!flag && num8-- > 0)
				{
					terrainGenTileData = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)];
					// A seed tile must be empty and sit fully above height 94, but not fully above
					// 115, which keeps clusters off beaches and peaks. After 20 misses the last
					// candidate is used anyway.
					if (terrainGenTileData.occupiers == null && terrainGenTileData.IsAllAboveHeight(94) && !terrainGenTileData.IsAllAboveHeight(115))
					{
						flag = true;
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
				// The pathfinder grows the cluster and lowers value3 by the amount it places.
				// Groups that placed nothing are dropped.
				FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, terrainGenSurfaceNaturalResourceGroup, num6, ref value3, terrainGenLandMass, tileDatas, terrainGenTileData);
				if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
				{
					terrainGenSurfaceNaturalResourceGroup.Complete();
					terrainGenLandMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
				}
			}
		}
		// Reuses the same dictionary as mine counts. Random.Range on ints excludes the upper
		// bound, so Few and Medium give exactly 1 and 2. Plenty gives 3, and stone and coal, with
		// their extra +1, can reach 2, 3 or 4 depending on the setting.
		num = 0;
		num2 = 0;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			num = 1;
			num2 = 1;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			num = 2;
			num2 = 2;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			num = 3;
			num2 = 4;
			break;
		}
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;
		foreach (NaturalResourceID naturalResourceTypeID2 in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeID2, out var value4);
			naturalResourceAmountDict[naturalResourceTypeID2] = UnityEngine.Random.Range(num, num2 + value4);
		}
		FloraInfo floraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		// Offsets in the mine's rotated frame. This list is the strip behind the mine, which gets
		// mountain rocks.
		List<FloorIntVector2> obj = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};
		// The apron in front of the mine entrance. It must be dry and free of rock and other
		// mines, and it is reserved so later placements keep it open.
		List<FloorIntVector2> list = new List<FloorIntVector2>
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
		// A side strip that must be buildable on one side. If the left side fails, the mirrored
		// right side is tried.
		List<FloorIntVector2> list2 = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
			new FloorIntVector2(-3, -4)
		};
		List<BuildingBaseOffset> baseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;
		foreach (KeyValuePair<NaturalResourceID, int> item2 in naturalResourceAmountDict)
		{
			int value5 = item2.Value;
			int num3 = 100;
			while (value5 > 0 && num3-- > 0)
			{
				int index = UnityEngine.Random.Range(0, landMasses.Count);
				TerrainGenLandMass terrainGenLandMass2 = landMasses[index];
				// A land mass needs more than 80 land tiles, plus 60 for each mine it already has,
				// before it takes another.
				int num4 = 80;
				if (terrainGenLandMass2.shaftMineDict != null)
				{
					num4 += terrainGenLandMass2.shaftMineDict.Count * 60;
				}
				if (terrainGenLandMass2.landTiles.Count <= num4)
				{
					continue;
				}
				bool flag = false;
				int num5 = 20;
				while (!flag && num5-- > 0)
				{
					TerrainGenTileData terrainGenTileData = null;
					FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;
					// Half the tries, and every try on masses without mountains, use a random
					// playable tile. Otherwise a spot two tiles out from a mountain is used, so
					// the mine faces away from the mountain.
					if (UnityEngine.Random.Range(0, 2) == 0 || terrainGenLandMass2.mountainTiles.Count == 0)
					{
						int num6 = 10;
						while (true)
						{
							terrainGenTileData = terrainGenLandMass2.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass2.playableTiles.Count)];
							if (terrainGenTileData.occupiers == null)
							{
								break;
							}
							int num7 = num6;
							num6 = num7 - 1;
							if (num7 <= 0)
							{
								break;
							}
						}
						// Only the first three entries of directions can be picked here, so the
						// fourth facing never comes from this branch.
						dir = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						TerrainGenTileData terrainGenTileData2 = terrainGenLandMass2.mountainTiles[UnityEngine.Random.Range(0, terrainGenLandMass2.mountainTiles.Count)];
						// Mountain tiles fully above 113 are skipped; this still uses up one of
						// the 20 tries.
						if (terrainGenTileData2.IsAllAboveHeight(113))
						{
							continue;
						}
						FloorIntVector2[] array = FloorIntVector2.directions;
						foreach (FloorIntVector2 dir2 in array)
						{
							FloorIntVector2 floorIntVector = terrainGenTileData2.coord + dir2 * 2;
							if (floorIntVector.x >= 0 && floorIntVector.y >= 0 && floorIntVector.x < width && floorIntVector.y < height)
							{
								TerrainGenTileData terrainGenTileData3 = tileDatas[floorIntVector.x, floorIntVector.y];
								if (terrainGenTileData3.IsAllAboveHeight(93) && !terrainGenTileData3.IsAllAboveHeight(115) && !terrainGenTileData3.hasRock)
								{
									dir = dir2;
									terrainGenTileData = tileDatas[floorIntVector.x, floorIntVector.y];
									break;
								}
							}
						}
					}
					if (terrainGenTileData == null)
					{
						continue;
					}
					// Each tile in the 3x3 around the candidate is tried as the mine origin, in
					// turn. The first one that passes every check is used.
					for (int num8 = 1; num8 >= -1; num8--)
					{
						for (int num9 = 1; num9 >= -1; num9--)
						{
							FloorIntVector2 floorIntVector = new FloorIntVector2(terrainGenTileData.coord.x + num8, terrainGenTileData.coord.y + num9);
							if (floorIntVector.x < 0 || floorIntVector.y < 0 || floorIntVector.x >= width || floorIntVector.y >= height)
							{
								flag = false;
								break;
							}
							TerrainGenTileData terrainGenTileData4 = tileDatas[floorIntVector.x, floorIntVector.y];
							FloorIntVector2 floorIntVector2 = terrainGenTileData4.coord + dir * 2;
							if (floorIntVector2.x < 0 || floorIntVector2.y < 0 || floorIntVector2.x >= width || floorIntVector2.y >= height)
							{
								flag = false;
								break;
							}
							// The tile two steps ahead in the facing direction must not be rock,
							// so the entrance is not blocked.
							if (tileDatas[floorIntVector2.x, floorIntVector2.y].hasRock)
							{
								flag = false;
								break;
							}
							flag = true;
							foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
							{
								FloorIntVector2 floorIntVector3 = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
								FloorIntVector2 floorIntVector4 = terrainGenTileData4.coord + floorIntVector3;
								if (floorIntVector4.x < 0 || floorIntVector4.y < 0 || floorIntVector4.x >= width || floorIntVector4.y >= height)
								{
									flag = false;
									break;
								}
								TerrainGenTileData terrainGenTileData5 = tileDatas[floorIntVector4.x, floorIntVector4.y];
								if (terrainGenTileData5.occupiers != null)
								{
									flag = false;
									break;
								}
								if (terrainGenTileData5.hasMountainMine)
								{
									flag = false;
									break;
								}
								if (terrainGenTileData5.IsBelowSeaLevel())
								{
									flag = false;
									break;
								}
								if (terrainGenTileData5.isFreeReserved)
								{
									flag = false;
									break;
								}
							}
							if (flag)
							{
								foreach (FloorIntVector2 item3 in list)
								{
									FloorIntVector2 floorIntVector5 = FloorIntVector2.Rotate(item3, dir.ToRotationInt());
									FloorIntVector2 floorIntVector6 = terrainGenTileData4.coord + floorIntVector5;
									if (floorIntVector6.x < 0 || floorIntVector6.y < 0 || floorIntVector6.x >= width || floorIntVector6.y >= height)
									{
										flag = false;
										break;
									}
									TerrainGenTileData terrainGenTileData6 = tileDatas[floorIntVector6.x, floorIntVector6.y];
									if (terrainGenTileData6.IsBelowSeaLevel())
									{
										flag = false;
										break;
									}
									if (terrainGenTileData6.hasRock)
									{
										flag = false;
										break;
									}
									if (terrainGenTileData6.hasMountainMine)
									{
										flag = false;
										break;
									}
									if (terrainGenTileData6.isFreeReserved)
									{
										flag = false;
										break;
									}
								}
							}
							if (flag)
							{
								foreach (FloorIntVector2 item4 in list2)
								{
									FloorIntVector2 floorIntVector7 = FloorIntVector2.Rotate(item4, dir.ToRotationInt());
									FloorIntVector2 floorIntVector8 = terrainGenTileData4.coord + floorIntVector7;
									if (floorIntVector8.x < 0 || floorIntVector8.y < 0 || floorIntVector8.x >= width || floorIntVector8.y >= height)
									{
										flag = false;
										break;
									}
									TerrainGenTileData terrainGenTileData7 = tileDatas[floorIntVector8.x, floorIntVector8.y];
									if (terrainGenTileData7.IsBelowSeaLevel())
									{
										flag = false;
										break;
									}
									if (terrainGenTileData7.hasRock)
									{
										flag = false;
										break;
									}
									if (terrainGenTileData7.hasMountainMine)
									{
										flag = false;
										break;
									}
								}
								if (!flag)
								{
									flag = true;
									foreach (FloorIntVector2 item5 in list2)
									{
										FloorIntVector2 coord = item5;
										coord.x = -coord.x;
										FloorIntVector2 floorIntVector9 = FloorIntVector2.Rotate(coord, dir.ToRotationInt());
										FloorIntVector2 floorIntVector10 = terrainGenTileData4.coord + floorIntVector9;
										if (floorIntVector10.x < 0 || floorIntVector10.y < 0 || floorIntVector10.x >= width || floorIntVector10.y >= height)
										{
											flag = false;
											break;
										}
										TerrainGenTileData terrainGenTileData8 = tileDatas[floorIntVector10.x, floorIntVector10.y];
										if (terrainGenTileData8.IsBelowSeaLevel())
										{
											flag = false;
											break;
										}
										if (terrainGenTileData8.hasRock)
										{
											flag = false;
											break;
										}
										if (terrainGenTileData8.hasMountainMine)
										{
											flag = false;
											break;
										}
									}
								}
							}
							if (!flag)
							{
								continue;
							}
							// The origin tile holds the mine. Every footprint tile gets a
							// sub-occupier and hasMountainMine, which blocks overlap with later
							// mines.
							terrainGenTileData4.AddOccupier(new TerrainGenOccupierMountainMine
							{
								naturalResourceTypeId = item2.Key,
								coord = terrainGenTileData4.coord,
								rotation = dir,
								color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
							});
							foreach (BuildingBaseOffset baseOffset2 in floraInfo.baseOffsets)
							{
								FloorIntVector2 floorIntVector11 = FloorIntVector2.Rotate(baseOffset2.coord, dir.ToRotationInt());
								FloorIntVector2 floorIntVector12 = terrainGenTileData4.coord + floorIntVector11;
								TerrainGenTileData terrainGenTileData9 = tileDatas[floorIntVector12.x, floorIntVector12.y];
								terrainGenTileData9.AddOccupier(new TerrainGenOccupierSubOccupier());
								terrainGenTileData9.hasMountainMine = true;
							}
							foreach (FloorIntVector2 item6 in list)
							{
								FloorIntVector2 floorIntVector13 = FloorIntVector2.Rotate(item6, dir.ToRotationInt());
								FloorIntVector2 floorIntVector14 = terrainGenTileData4.coord + floorIntVector13;
								if (floorIntVector14.x >= 0 && floorIntVector14.y >= 0 && floorIntVector14.x < width && floorIntVector14.y < height)
								{
									TerrainGenTileData terrainGenTileData10 = tileDatas[floorIntVector14.x, floorIntVector14.y];
									terrainGenTileData10.isFreeReserved = true;
								}
							}
							value5--;
							foreach (FloorIntVector2 item7 in obj)
							{
								FloorIntVector2 floorIntVector15 = FloorIntVector2.Rotate(item7, dir.ToRotationInt());
								FloorIntVector2 floorIntVector16 = terrainGenTileData4.coord + floorIntVector15;
								if (floorIntVector16.x >= 0 && floorIntVector16.y >= 0 && floorIntVector16.x < width && floorIntVector16.y < height)
								{
									TerrainGenTileData terrainGenTileData11 = tileDatas[floorIntVector16.x, floorIntVector16.y];
									// Existing occupiers behind the mine are removed. A rock is
									// added only if its 2x2 footprint avoids resources and
									// reserved tiles and stays inside the map.
									terrainGenTileData11.occupiers = null;
									bool flag2 = true;
									foreach (BuildingBaseOffset baseOffset3 in baseOffsets)
									{
										FloorIntVector2 floorIntVector17 = new FloorIntVector2(floorIntVector16.x + baseOffset3.coord.x, floorIntVector16.y + baseOffset3.coord.y);
										if (tileDatas[floorIntVector17.x, floorIntVector17.y].occupiers != null)
										{
											foreach (TerrainGenOccupier occupier in tileDatas[floorIntVector17.x, floorIntVector17.y].occupiers)
											{
												if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
												{
													flag2 = false;
													break;
												}
											}
										}
										if (floorIntVector17.x < 0 || floorIntVector17.y < 0 || floorIntVector17.x >= width || floorIntVector17.y >= height)
										{
											flag2 = false;
											break;
										}
										if (tileDatas[floorIntVector17.x, floorIntVector17.y].isFreeReserved)
										{
											flag2 = false;
											break;
										}
									}
									if (flag2)
									{
										terrainGenTileData11.AddOccupier(new TerrainGenOccupierFlora
										{
											floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
											offsetZ = UnityEngine.Random.Range(-20f, -30f),
											subRotation = UnityEngine.Random.Range(0f, 360f),
											color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
										});
									}
								}
							}
							terrainGenLandMass2.AddShaftMine(item2.Key);
							// The apron was already checked to be in bounds during validation, so
							// it is indexed here without a check.
							foreach (FloorIntVector2 item8 in list)
							{
								FloorIntVector2 floorIntVector18 = FloorIntVector2.Rotate(item8, dir.ToRotationInt());
								FloorIntVector2 floorIntVector19 = terrainGenTileData4.coord + floorIntVector18;
								TerrainGenTileData terrainGenTileData12 = tileDatas[floorIntVector19.x, floorIntVector19.y];
								terrainGenTileData12.occupiers = null;
							}
							break;
						}
						if (flag)
						{
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Scatters round forest patches on land masses with more than 50 playable tiles. The per-biome
	/// rate times the tile count gives how many trees each mass gets.
	/// </summary>
	private void GenerateTrees()
	{
		int num = 0;
		foreach (TerrainGenLandMass landMass in landMasses)
		{
			if (landMass.playableTiles.Count <= 50)
			{
				continue;
			}
			int num2 = 0;
			switch (settings.biomeType)
			{
			case BiomeId.Snow:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
					break;
				}
				break;
			case BiomeId.Desert:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
					break;
				}
				break;
			case BiomeId.Default:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
					break;
				default:
					num2 = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
					break;
				}
				break;
			}
			int num3 = landMass.playableTiles.Count;
			int num4 = 100;
			// At most 100 patch attempts per land mass, so the tree count can fall short of num2
			// and can also go past it inside the last patch.
			while (num2 > 0 && num4-- > 0)
			{
				TerrainGenTileData terrainGenTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
				if (terrainGenTileData.occupiers != null && terrainGenTileData.occupiers.Count != 0)
				{
					continue;
				}
				// Minimum tree height is 91..94, but always 94 on masses under 300 tiles, which
				// keeps small islands' shores clear.
				int num5 = UnityEngine.Random.Range(91, 95);
				if (num3 < 300)
				{
					num5 = 94;
				}
				int num6;
				float num7;
				switch (settings.biomeType)
				{
				case BiomeId.Snow:
					num6 = UnityEngine.Random.Range(8, 30);
					num7 = UnityEngine.Random.Range(0f, 0.6f);
					break;
				case BiomeId.Desert:
					num6 = UnityEngine.Random.Range(4, 8);
					num7 = UnityEngine.Random.Range(0.4f, 0.9f);
					break;
				default:
					num6 = UnityEngine.Random.Range(6, 24);
					num7 = UnityEngine.Random.Range(0f, 0.8f);
					break;
				}
				FloraID floraTypeId = FloraID.CYPRESS_TREE;
				if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
				{
					floraTypeId = FloraID.FIR_TREE;
				}
				// The square loop is cut to a disc of radius num6/2. Noise against the density
				// threshold num7 then thins it, so a higher num7 gives a denser patch.
				for (int i = -num6; i <= num6; i++)
				{
					for (int j = -num6; j <= num6; j++)
					{
						FloorIntVector2 floorIntVector = new FloorIntVector2(terrainGenTileData.coord.x + i, terrainGenTileData.coord.y + j);
						if ((float)FloorIntVector2.Distance(terrainGenTileData.coord, new FloorIntVector2(terrainGenTileData.coord.x + i, terrainGenTileData.coord.y + j)) >= num6 / 2f || floorIntVector.x < 0 || floorIntVector.y < 0 || floorIntVector.x >= width || floorIntVector.y >= height)
						{
							continue;
						}
						TerrainGenTileData terrainGenTileData2 = tileDatas[floorIntVector.x, floorIntVector.y];
						if (terrainGenTileData2.IsBelowSeaLevel() || !terrainGenTileData2.IsAllAboveHeight(num5) || terrainGenTileData2.IsAllAboveHeight(115) || terrainGenTileData2.hasRock)
						{
							continue;
						}
						// num4 is the attempt counter, so each patch samples a different noise
						// offset.
						double num8 = (double)((seed % 8888 + floorIntVector.x + num4) / (perlinScaleFactor * 0.20000000298023224));
						double num9 = (double)((seed % 8888 + floorIntVector.y + num4) / (perlinScaleFactor * 0.20000000298023224));
						if (Mathf.PerlinNoise((float)num8, (float)num9) > num7)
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
							// In the default biome, trees close to sea level and all trees on
							// masses under 160 tiles become palms.
							if (!terrainGenTileData2.IsAllAboveHeight(FloorData.seaLevel + 4) || num3 < 160)
							{
								floraTypeId = FloraID.PALM_TREE;
							}
							break;
						}
						num2--;
						num++;
						landMass.treeCount++;
						terrainGenTileData2.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = floraTypeId,
							scale = UnityEngine.Random.Range(0.8f, 1.4f),
							subRotation = UnityEngine.Random.Range(0, 360),
							offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
							offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
							color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + num)
						});
					}
				}
			}
		}
	}

	/// <summary>
	/// Only the default game mode gets generated starts. At least one player is always placed, even
	/// when no player specs are given.
	/// </summary>
	private void GenerateStartingLocations()
	{
		if (gameMode != default(Game.Mode))
		{
			return;
		}
		List<BuildingBaseOffset> baseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;
		int num = settings.playerSpecs.Count;
		if (num == 0)
		{
			num = 1;
		}
		settings.players.Clear();
		for (int i = 0; i < num; i++)
		{
			int num2 = 250;
			TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
			{
				playerId = i
			};
			float num3 = float.MaxValue;
			float num4 = 25f;
			bool flag = false;
			// Up to 250 tries per player. A try needs a land mass with at least 100 land tiles, 20
			// trees and 50 stone, found within about 30 random picks. After that many misses the
			// last mass picked is used anyway.
			while (!flag && num2-- > 0)
			{
				TerrainGenLandMass terrainGenLandMass = null;
				int num5 = 30;
				while (true)
				{
					terrainGenLandMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
					if (terrainGenLandMass.landTiles.Count >= 100 && terrainGenLandMass.treeCount >= 20 && terrainGenLandMass.naturalResourceDict != null && terrainGenLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && terrainGenLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
					{
						break;
					}
					int num6 = num5;
					num5 = num6 - 1;
					if (num6 <= 0)
					{
						break;
					}
				}
				if (terrainGenLandMass == null)
				{
					continue;
				}
				FloorIntVector2 coord = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)].coord;
				FloorIntVector2[] array = FloorIntVector2.directions;
				foreach (FloorIntVector2 floorIntVector in array)
				{
					bool flag2 = true;
					FloorIntVector2 floorIntVector2 = coord + floorIntVector;
					if (floorIntVector2.x < 0 || floorIntVector2.y < 0 || floorIntVector2.x >= width || floorIntVector2.y >= height)
					{
						flag2 = false;
					}
					if (flag2)
					{
						TerrainGenTileData terrainGenTileData2 = tileDatas[floorIntVector2.x, floorIntVector2.y];
						if (terrainGenTileData2.IsBelowSeaLevel())
						{
							flag2 = false;
						}
						if (terrainGenTileData2.hasRock)
						{
							flag2 = false;
						}
					}
					if (flag2)
					{
						foreach (BuildingBaseOffset item in baseOffsets)
						{
							FloorIntVector2 floorIntVector3 = FloorIntVector2.Rotate(item.coord, floorIntVector.ToRotationInt());
							FloorIntVector2 floorIntVector4 = coord + floorIntVector3;
							if (floorIntVector4.x < 0 || floorIntVector4.y < 0 || floorIntVector4.x >= width || floorIntVector4.y >= height)
							{
								flag2 = false;
								break;
							}
							TerrainGenTileData terrainGenTileData3 = tileDatas[floorIntVector4.x, floorIntVector4.y];
							if (terrainGenTileData3.IsAllAboveHeight(116))
							{
								flag2 = false;
							}
							if (terrainGenTileData3.IsBelowSeaLevel())
							{
								flag2 = false;
								break;
							}
							if (terrainGenTileData3.hasRock)
							{
								flag2 = false;
								break;
							}
						}
					}
					// A site is taken at once only if a stone group centre lies within 25 tiles.
					// Otherwise the site closest to stone is kept as a fallback, so a player still
					// gets a position if all tries fail.
					if (flag2)
					{
						bool flag3 = false;
						float num7 = float.MaxValue;
						if (terrainGenLandMass.surfaceNaturalResourceGroupDict != null && terrainGenLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out var value))
						{
							foreach (TerrainGenSurfaceNaturalResourceGroup item2 in value)
							{
								float num8 = FloorIntVector2.Distance(floorIntVector2, item2.centreCoord);
								if (num8 < num4)
								{
									flag3 = true;
									break;
								}
								if (num8 < num7)
								{
									num7 = num8;
								}
							}
						}
						if (!flag3)
						{
							if (num7 < num3)
							{
								terrainGenPlayerData.coord = floorIntVector2;
								terrainGenPlayerData.rotation = floorIntVector;
								num3 = num7;
							}
							flag2 = false;
						}
					}
					if (flag2)
					{
						foreach (BuildingBaseOffset item3 in baseOffsets)
						{
							for (int j = -1; j <= 1; j++)
							{
								for (int k = -1; k <= 1; k++)
								{
									FloorIntVector2 floorIntVector5 = FloorIntVector2.Rotate(item3.coord, floorIntVector.ToRotationInt());
									FloorIntVector2 floorIntVector6 = coord + floorIntVector5 + new FloorIntVector2(j, k);
									if (floorIntVector6.x >= 0 && floorIntVector6.y >= 0 && floorIntVector6.x < width && floorIntVector6.y < height)
									{
										TerrainGenTileData terrainGenTileData4 = tileDatas[floorIntVector6.x, floorIntVector6.y];
										// Sites with coal in the first occupier within one tile of
										// the start marker are rejected.
										if (terrainGenTileData4.occupiers != null && terrainGenTileData4.occupiers.Count > 0 && terrainGenTileData4.occupiers[0] is TerrainGenOccupierNaturalResource && (terrainGenTileData4.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.COAL)
										{
											flag2 = false;
											break;
										}
									}
								}
								if (!flag2)
								{
									break;
								}
							}
							if (!flag2)
							{
								break;
							}
						}
					}
					if (flag2)
					{
						terrainGenPlayerData.coord = floorIntVector2;
						terrainGenPlayerData.rotation = floorIntVector;
						flag = true;
						break;
					}
				}
			}
			Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());
			// The cleared area is a 5x5 square around each marker tile, plus a 7x7 square around
			// the HQ coordinate, so the start is free of trees and rocks.
			foreach (BuildingBaseOffset item4 in baseOffsets)
			{
				for (int l = -2; l <= 2; l++)
				{
					for (int m = -2; m <= 2; m++)
					{
						FloorIntVector2 floorIntVector7 = FloorIntVector2.Rotate(item4.coord, terrainGenPlayerData.rotation.ToRotationInt());
						FloorIntVector2 floorIntVector8 = terrainGenPlayerData.coord + floorIntVector7 + new FloorIntVector2(l, m);
						if (floorIntVector8.x >= 0 && floorIntVector8.y >= 0 && floorIntVector8.x < width && floorIntVector8.y < height)
						{
							tileDatas[floorIntVector8.x, floorIntVector8.y].ClearOccupiers();
						}
					}
				}
			}
			int num9 = 3;
			int num10 = 3;
			for (int n = -num9; n <= num9; n++)
			{
				for (int num11 = -num10; num11 <= num10; num11++)
				{
					FloorIntVector2 floorIntVector9 = terrainGenPlayerData.coord + new FloorIntVector2(n, num11);
					if (floorIntVector9.x >= 0 && floorIntVector9.y >= 0 && floorIntVector9.x < width && floorIntVector9.y < height)
					{
						tileDatas[floorIntVector9.x, floorIntVector9.y].ClearOccupiers();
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

	/// <summary>
	/// Copies the corner heights onto the real floor tiles. The extra row and column of tileDatas
	/// exist only as corner data and are not copied.
	/// </summary>
	private void ConfirmHeights()
	{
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

	/// <summary>
	/// count &gt; 0 means a repeat pass: land-mass ids are zeroed first so the flood fill reassigns
	/// every tile. Ids start at 1; 0 means not yet assigned.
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
				terrainGenTileData.ProcessLowHeight();
				// A tile starts a new land mass only if it has no id yet and is not below sea
				// level. The flood fill then gives the same id to every tile connected to it.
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

	private void ProcessLandMassLandGroups()
	{
		// Land groups are processed only for the None and Some water settings. Plenty keeps the
		// raw islands.
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in landMasses)
			{
				landMass.ProcessLandGroups(width, tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns the stored occupiers into game entities. It must run after Generate on the same
	/// instance, since it reads tileDatas and floorTiles from that run.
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
						if (typeId == EntityInfo.Type.WATER_CONTENT)
						{
							Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, floorTiles[i, j].GetTopWaterLayer());
							continue;
						}
						switch (typeId)
						{
						case EntityInfo.Type.FLORA:
						{
							// Mountain mines carry the FLORA type as well, so they are checked for
							// first and built as a mine facing their stored rotation.
							if (!(item is TerrainGenOccupierMountainMine terrainGenOccupierMountainMine))
							{
								TerrainGenOccupierFlora terrainGenOccupierFlora = item as TerrainGenOccupierFlora;
								if (terrainGenOccupierFlora != null)
								{
									FloorIntVector2 rotation3 = FloorIntVector2.DEFAULT_ROTATION;
									if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, floorTileLayer, rotation3).isSuccess)
									{
										Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, floorTileLayer, rotation3, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
									}
								}
								break;
							}
							FloorIntVector2 rotation2 = terrainGenOccupierMountainMine.rotation;
							if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, rotation2).isSuccess)
							{
								(Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, rotation2, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f) as MountainNaturalResourceMine).SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
							}
							break;
						}
						case EntityInfo.Type.NATURAL_RESOURCE:
						{
							TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = item as TerrainGenOccupierNaturalResource;
							NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, floorTileLayer);
							naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);
							List<FloorTileLayer> layerList = ReusableData.GetLayerList();
							// Raises the matching corners of neighbouring land tiles to the
							// resource tile's upper edge, so the deposit joins its surroundings
							// without a step.
							naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layerList);
							foreach (FloorTileLayer item2 in layerList)
							{
								int[] entranceCornerIndicesFromDirection = FloorIntVector2.GetEntranceCornerIndicesFromDirection(item2.coord - naturalResource.occupierData.mainBaseLayer.coord);
								int[] entranceCornerIndicesFromDirection2 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - item2.coord);
								item2.SetCoreCornerHeight(entranceCornerIndicesFromDirection2[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[entranceCornerIndicesFromDirection[1]], true, false);
								item2.SetCoreCornerHeight(entranceCornerIndicesFromDirection2[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[entranceCornerIndicesFromDirection[0]], true, false);
							}
							ReusableData.Release(layerList);
							break;
						}
						}
					}
				}
				// Runs for every tile, occupied or not, after any corner changes, so the stored
				// original heights include the resource edits.
				floorTileLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}
}
