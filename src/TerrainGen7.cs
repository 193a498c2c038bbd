using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates one island map into a FloorData in two calls. Generate shapes heights and plans every
/// occupier in tileDatas. GenerateEntities then creates the entities from that plan, so both calls
/// must run on the same instance and in that order.
/// </summary>
public class TerrainGen7 : TerrainGen
{
	List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();

	Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

	Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	TerrainGenTileData[,] tileDatas;

	List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

	int totalPlayableTiles;

	int totalWaterTiles;

	ColourRange currentColourRange;

	int currentLandMassId;

	int width;

	int height;

	List<FloorIntVector2> allDirs = new List<FloorIntVector2>();

	List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	MapGenerationSettings settings;

	XXHash xxHash;

	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;
		width = floorData.width;
		height = floorData.height;
		FloorTile[,] tiles = floorData.tiles;
		int seed = settings.seed;
		UnityEngine.Random.InitState(seed);
		xxHash = new XXHash(settings.seed);
		// One extra row and column, because each grid vertex is a corner shared by up to four
		// tiles. Corner writes at x+1 and y+1 for the last real tile therefore stay in bounds.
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
		double num3 = 30.0;
		int num4 = 100;
		float num5 = 70f;
		switch (settings.waterAmountType)
		{
		case MapGenerationSettings.WaterAmountType.Little:
			num4 = 110;
			num5 = 50f;
			break;
		case MapGenerationSettings.WaterAmountType.Some:
			num4 = 82;
			num5 = 50f;
			break;
		case MapGenerationSettings.WaterAmountType.Lots:
			num4 = 60;
			num5 = 60f;
			break;
		}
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
				// by num3 sets the feature size: the base octave spans 30 tiles, the broad one 75
				// and the fine one 12.
				double num6 = (seed % 10000 + k) / num3;
				double num7 = (seed % 10000 + l) / num3;
				int num8 = Mathf.FloorToInt(Mathf.PerlinNoise((float)num6, (float)num7) * num5);
				num6 = (seed % 11111 + k) / (num3 * 2.5);
				num7 = (seed % 11111 + l) / (num3 * 2.5);
				// The broad and fine octaves are centred on zero by subtracting 0.5, so they push
				// height both up and down around num4 plus the base octave.
				int num9 = Mathf.FloorToInt((Mathf.PerlinNoise((float)num6, (float)num7) - 0.5f) * (num5 * 2f));
				num6 = (seed % 9999 + k) / (num3 * 0.4000000059604645);
				num7 = (seed % 9999 + l) / (num3 * 0.4000000059604645);
				int num10 = Mathf.FloorToInt((Mathf.PerlinNoise((float)num6, (float)num7) - 0.5f) * (num5 * 0.6f));
				int num11 = num4 + num8 + num10 + num9;
				int seaLevel = FloorData.seaLevel;
				int num12 = 130;
				int num13 = 60;
				// Land above sea level is stretched so that seaLevel..seaLevel+60 maps onto
				// seaLevel..130. Heights under sea level are left unchanged.
				if (num11 > seaLevel)
				{
					float num14 = (num11 - seaLevel) / (float)num13;
					num11 = Mathf.FloorToInt(seaLevel + (num12 - seaLevel) * num14);
				}
				// Anything above 115 gets steeper by adding three times the excess, which turns
				// high ground into peaks. For example, 120 becomes 135.
				if (num11 > 115)
				{
					num11 += Mathf.FloorToInt((num11 - 115f) * 3f);
				}
				// This vertex is the top-right corner (index 2) of tile k,l. It is also index 3 of
				// the tile to the left, index 0 of the tile below and index 1 of the tile
				// diagonally down-left. All four tiles must get the same value so neighbouring
				// tiles meet without gaps.
				tileDatas[k, l].heightData[2] = num11;
				if (k > 0)
				{
					tileDatas[k - 1, l].heightData[3] = num11;
				}
				if (l > 0)
				{
					tileDatas[k, l - 1].heightData[0] = num11;
				}
				if (k > 0 && l > 0)
				{
					tileDatas[k - 1, l - 1].heightData[1] = num11;
				}
			}
		}
		// The first pass relies on landMassId still being zero from construction.
		// ProcessLandMassLandGroups may change land groups, so a second pass resets the ids and
		// recounts masses, playable tiles and water before anything uses them.
		CalculateLandMasses(0);
		ProcessLandMassLandGroups();
		CalculateLandMasses(1);
		// Column 0 is skipped here, as in CalculateLandMasses, so tiles in that column are never
		// processed or assigned to a land mass.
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
		// This is the fraction of tiles fully under water, and it scales the fish allocation
		// below. A map with less water gets more fish per shore tile.
		float num16 = totalWaterTiles / (float)(width * height);
		foreach (TerrainGenLandMass landMass2 in landMasses)
		{
			int num17 = 0;
			switch (settings.waterAmountType)
			{
			case MapGenerationSettings.WaterAmountType.Little:
				num17 = 10;
				break;
			case MapGenerationSettings.WaterAmountType.Some:
			case MapGenerationSettings.WaterAmountType.Lots:
				num17 = 50;
				break;
			}
			// Only shores longer than this threshold get rocks and fish: 10 tiles for Little
			// water, 50 for Some or Lots. For any other water setting the threshold is 0.
			if (landMass2.shoreTiles.Count > num17)
			{
				// One size step per 40 shore tiles, clamped to 1..5. All run lengths below are
				// multiplied by this value.
				int num18 = Mathf.RoundToInt(landMass2.shoreTiles.Count / 40f);
				if (num18 > 5)
				{
					num18 = 5;
				}
				if (num18 < 1)
				{
					num18 = 1;
				}
				Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", num18, landMass2.shoreTiles.Count);
				int num19 = 0;
				switch (settings.fishAmountType)
				{
				case MapGenerationSettings.FishAmountType.Few:
					num19 = UnityEngine.Random.Range(15, 25);
					break;
				case MapGenerationSettings.FishAmountType.Medium:
					num19 = UnityEngine.Random.Range(40, 50);
					break;
				case MapGenerationSettings.FishAmountType.Plenty:
					num19 = UnityEngine.Random.Range(70, 100);
					break;
				}
				Debug.Log("[0] ---fishAllocation:" + num19);
				// The pick is multiplied by floor(shore / (80 * waterFraction)). For example, 400
				// shore tiles at 0.25 water gives a factor of 20, so a pick of 45 becomes 900.
				// When the factor floors to 0, no fish are drawn on this mass.
				num19 = Mathf.FloorToInt(num19 * Mathf.FloorToInt((float)(landMass2.shoreTiles.Count / (80f * num16))));
				Debug.Log("[1] ---fishAllocation:" + num19);
				xxHash.SetSeed(seed + landMass2.id);
				// The first rock run length is hashed from the seed plus the mass id, so it
				// depends on the seed and the mass rather than on earlier random calls.
				int num20 = xxHash.Range(20 * num18, 30 * num18);
				int num21 = 0;
				int num22 = 0;
				int num23 = 0;
				bool flag = true;
				int num24 = landMass2.shoreTiles.Count;
				// Walks the shore backwards and alternates between rock runs (flag true) and open
				// runs. num20 counts down the current run length, and num23 is the position inside
				// the current run.
				while (num24-- > 0)
				{
					num23++;
					if (flag)
					{
						TerrainGenTileData terrainGenTileData = landMass2.shoreTiles[num24];
						terrainGenTileData.hasRock = true;
						// The rock covers a 2x2 block of tiles, so the three neighbours toward +x
						// and +y are marked as well. This relies on the width+1 by height+1 array.
						tileDatas[terrainGenTileData.coord.x + 1, terrainGenTileData.coord.y].hasRock = true;
						tileDatas[terrainGenTileData.coord.x, terrainGenTileData.coord.y + 1].hasRock = true;
						tileDatas[terrainGenTileData.coord.x + 1, terrainGenTileData.coord.y + 1].hasRock = true;
						terrainGenTileData.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
						});
					}
					else if (num21 == num23)
					{
						FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, num22, ref num19, landMass2, tileDatas, landMass2.shoreTiles[num24], WaterContentID.ROCK_FISH);
						switch (settings.fishAmountType)
						{
						case MapGenerationSettings.FishAmountType.Medium:
							num21 += UnityEngine.Random.Range(100, 150);
							break;
						case MapGenerationSettings.FishAmountType.Plenty:
							num21 += UnityEngine.Random.Range(50, 70);
							break;
						}
					}
					num20--;
					if (num20 == 0)
					{
						num23 = 0;
						flag = !flag;
						// A new rock run is 20 to 49 times the size step. A new open run is 15 to
						// 39 times the size step; Unity's int Range excludes its maximum.
						if (flag)
						{
							num20 = UnityEngine.Random.Range(20 * num18, 50 * num18);
							continue;
						}
						num20 = UnityEngine.Random.Range(15 * num18, 40 * num18);
						// With no fish allocation left, fish settings are not refreshed for this
						// run. num21 keeps its old value, which the reset run position can still
						// reach.
						if (num19 <= 0)
						{
							continue;
						}
						switch (settings.fishAmountType)
						{
						case MapGenerationSettings.FishAmountType.None:
							num22 = 0;
							break;
						case MapGenerationSettings.FishAmountType.Few:
							num22 = UnityEngine.Random.Range(4, 8);
							break;
						case MapGenerationSettings.FishAmountType.Medium:
							num22 = UnityEngine.Random.Range(8, 18);
							break;
						case MapGenerationSettings.FishAmountType.Plenty:
							num22 = UnityEngine.Random.Range(20, 40);
							break;
						}
						int num25 = 6;
						// The fish start is kept at least 6 tiles inside both the run and the
						// remaining shore. A run with no room for that gets a fish count of 0.
						int num26 = Mathf.Min(num20, num24) - 6;
						if (num25 < num26)
						{
							switch (settings.fishAmountType)
							{
							case MapGenerationSettings.FishAmountType.Few:
								num21 = UnityEngine.Random.Range(num25, num25 + (num26 - num25));
								break;
							case MapGenerationSettings.FishAmountType.Medium:
								// Medium limits the start to the first half of the usable span and
								// Plenty to the first quarter. This leaves room for the later
								// draws those settings add.
								num21 = UnityEngine.Random.Range(num25, num25 + Mathf.RoundToInt((num26 - num25) / 2f));
								break;
							case MapGenerationSettings.FishAmountType.Plenty:
								num21 = UnityEngine.Random.Range(num25, num25 + Mathf.RoundToInt((num26 - num25) / 4f));
								break;
							}
						}
						else
						{
							num22 = 0;
						}
					}
				}
			}
			foreach (TerrainGenTileData mountainTile in landMass2.mountainTiles)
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
		// These are the per-type totals for surface resource deposits: 200 to 349 by default,
		// scaled by amount setting. Stone is then multiplied by 1.5.
		int num27 = 200;
		int num28 = 350;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			num27 = 100;
			num28 = 180;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			num27 = 150;
			num28 = 250;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			num27 = 350;
			num28 = 500;
			break;
		}
		// Nothing past this point runs on a map without land: no resources, mines, trees, start
		// point or tile heights.
		if (landMasses.Count == 0)
		{
			return;
		}
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;
		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float value = 1f;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out var value2))
			{
				value = value2;
			}
			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(num27 * value), Mathf.FloorToInt(num28 * value));
		}
		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			int value3 = item.Value;
			int num29 = 100;
			// At most 100 attempts per resource type. A type can therefore end up below its total
			// if attempts keep failing.
			while (value3 > 0 && num29-- > 0)
			{
				// Picks a land mass with probability proportional to its playable tiles by walking
				// a running sum. For example, with masses of 100 and 300 tiles, a roll of 0..99
				// picks the first and 100..399 the second. Masses of 30 land tiles or fewer are
				// skipped.
				int num30 = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass terrainGenLandMass = null;
				int num31 = 0;
				foreach (TerrainGenLandMass landMass3 in landMasses)
				{
					num31 += landMass3.totalPlayableTiles;
					if (num30 < num31)
					{
						terrainGenLandMass = landMass3;
						break;
					}
				}
				if (terrainGenLandMass == null || terrainGenLandMass.landTiles.Count <= 30)
				{
					continue;
				}
				int num32 = UnityEngine.Random.Range(20, 80);
				// Deposit size is 20 to 79 times a factor of 1 to 4: one step per 200 land tiles,
				// rounded up and capped at 4. The size is then capped by what remains of the
				// total.
				int num33 = Mathf.CeilToInt(Mathf.Min(4f, terrainGenLandMass.landTiles.Count / 200f));
				num32 *= num33;
				if (num32 > value3)
				{
					num32 = value3;
				}
				TerrainGenTileData centreTileData = null;
				bool flag2 = false;
				int num34 = 20;
				while (!flag2 && num34-- > 0)
				{
					centreTileData = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)];
					// The centre must be free and lie entirely between heights 94 and 115. After
					// 20 failed tries, the last random tile is used anyway.
					if (centreTileData.occupiers == null && centreTileData.IsAllAboveHeight(94) && !centreTileData.IsAllAboveHeight(115))
					{
						flag2 = true;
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
					// Deducts what it places from value3 through the ref. Only groups that
					// received any amount are registered with the mass.
					FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, terrainGenSurfaceNaturalResourceGroup, num32, ref value3, terrainGenLandMass, tileDatas, centreTileData);
					if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
					{
						terrainGenSurfaceNaturalResourceGroup.Complete();
						terrainGenLandMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
					}
				}
			}
		}
		// The amount dictionary is reused here for mountain mine counts per type. The int Range
		// maximum is exclusive, so Few gives 1, Medium gives 2 and Plenty gives 3. The extra +1
		// for stone and coal only matters under Plenty, where it allows 4.
		num27 = 0;
		num28 = 0;
		switch (settings.naturalResourceAmountType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			num27 = 1;
			num28 = 1;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			num27 = 2;
			num28 = 2;
			break;
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			num27 = 3;
			num28 = 4;
			break;
		}
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;
		foreach (NaturalResourceID naturalResourceTypeId2 in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId2, out var value4);
			naturalResourceAmountDict[naturalResourceTypeId2] = UnityEngine.Random.Range(num27, num28 + value4);
		}
		FloraInfo info = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		// Offsets in mine-local space, rotated by the mine's direction. allDirs are the tiles
		// behind the mine that get mountain rocks. useDirs are the tiles in front of the mine that
		// are kept open.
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
		// A column beside the mine that must be dry, rock-free and mine-free. If this side fails,
		// the mirrored side (x negated) is tried instead.
		List<FloorIntVector2> list = new List<FloorIntVector2>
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
			int num35 = 100;
			while (value5 > 0 && num35-- > 0)
			{
				int index = UnityEngine.Random.Range(0, landMasses.Count);
				TerrainGenLandMass terrainGenLandMass2 = landMasses[index];
				// A mass needs more than 80 land tiles, plus 60 more for every shaft mine it
				// already has. This spreads mines across masses instead of stacking them on one.
				int num36 = 80;
				if (terrainGenLandMass2.shaftMineDict != null)
				{
					num36 += terrainGenLandMass2.shaftMineDict.Count * 60;
				}
				if (terrainGenLandMass2.landTiles.Count <= num36)
				{
					continue;
				}
				bool flag3 = false;
				int num37 = 20;
				while (!flag3 && num37-- > 0)
				{
					TerrainGenTileData terrainGenTileData2 = null;
					FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;
					// Half the time, or always when the mass has no mountains, a random playable
					// tile is used with one of the first three directions. Otherwise the search
					// starts from a mountain tile below height 113, looking two tiles away for
					// low, rock-free ground.
					if (UnityEngine.Random.Range(0, 2) == 0 || terrainGenLandMass2.mountainTiles.Count == 0)
					{
						int num38 = 10;
						do
						{
							terrainGenTileData2 = terrainGenLandMass2.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass2.playableTiles.Count)];
							if (terrainGenTileData2.occupiers == null)
							{
								break;
							}
						}
						while (num38-- > 0);
						direction = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						TerrainGenTileData terrainGenTileData3 = terrainGenLandMass2.mountainTiles[UnityEngine.Random.Range(0, terrainGenLandMass2.mountainTiles.Count)];
						if (terrainGenTileData3.IsAllAboveHeight(113))
						{
							continue;
						}
						FloorIntVector2[] directions = FloorIntVector2.directions;
						foreach (FloorIntVector2 floorIntVector in directions)
						{
							FloorIntVector2 coord = terrainGenTileData3.coord + floorIntVector * 2;
							if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
							{
								TerrainGenTileData terrainGenTileData4 = tileDatas[coord.x, coord.y];
								if (terrainGenTileData4.IsAllAboveHeight(93) && !terrainGenTileData4.IsAllAboveHeight(115) && !terrainGenTileData4.hasRock)
								{
									direction = floorIntVector;
									terrainGenTileData2 = tileDatas[coord.x, coord.y];
									break;
								}
							}
						}
					}
					if (terrainGenTileData2 == null)
					{
						continue;
					}
					// Each tile of the 3x3 block around the candidate is tried as the mine anchor.
					// The first one that passes every check is used.
					for (int j = 1; j >= -1; j--)
					{
						for (int k = 1; k >= -1; k--)
						{
							FloorIntVector2 coord2 = new FloorIntVector2(terrainGenTileData2.coord.x + j, terrainGenTileData2.coord.y + k);
							if (coord2.x < 0 || coord2.y < 0 || coord2.x >= width || coord2.y >= height)
							{
								flag3 = false;
								break;
							}
							TerrainGenTileData terrainGenTileData5 = tileDatas[coord2.x, coord2.y];
							FloorIntVector2 floorIntVector2 = terrainGenTileData5.coord + direction * 2;
							if (floorIntVector2.x < 0 || floorIntVector2.y < 0 || floorIntVector2.x >= width || floorIntVector2.y >= height)
							{
								flag3 = false;
								break;
							}
							// The tile two steps ahead of the anchor must be free of rock.
							if (tileDatas[floorIntVector2.x, floorIntVector2.y].hasRock)
							{
								flag3 = false;
								break;
							}
							flag3 = true;
							foreach (BuildingBaseOffset baseOffset in info.baseOffsets)
							{
								FloorIntVector2 b = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
								FloorIntVector2 coord3 = terrainGenTileData5.coord + b;
								if (coord3.x < 0 || coord3.y < 0 || coord3.x >= width || coord3.y >= height)
								{
									flag3 = false;
									break;
								}
								TerrainGenTileData terrainGenTileData6 = tileDatas[coord3.x, coord3.y];
								if (terrainGenTileData6.occupiers != null)
								{
									flag3 = false;
									break;
								}
								if (terrainGenTileData6.hasMountainMine)
								{
									flag3 = false;
									break;
								}
								if (terrainGenTileData6.IsBelowSeaLevel())
								{
									flag3 = false;
									break;
								}
								if (terrainGenTileData6.isFreeReserved)
								{
									flag3 = false;
									break;
								}
							}
							if (flag3)
							{
								foreach (FloorIntVector2 useDir in useDirs)
								{
									FloorIntVector2 b2 = FloorIntVector2.Rotate(useDir, direction.ToRotationInt());
									FloorIntVector2 coord4 = terrainGenTileData5.coord + b2;
									if (coord4.x < 0 || coord4.y < 0 || coord4.x >= width || coord4.y >= height)
									{
										flag3 = false;
										break;
									}
									TerrainGenTileData terrainGenTileData7 = tileDatas[coord4.x, coord4.y];
									if (terrainGenTileData7.IsBelowSeaLevel())
									{
										flag3 = false;
										break;
									}
									if (terrainGenTileData7.hasRock)
									{
										flag3 = false;
										break;
									}
									if (terrainGenTileData7.hasMountainMine)
									{
										flag3 = false;
										break;
									}
									if (terrainGenTileData7.isFreeReserved)
									{
										flag3 = false;
										break;
									}
								}
							}
							if (flag3)
							{
								foreach (FloorIntVector2 floorIntVector3 in list)
								{
									FloorIntVector2 b3 = FloorIntVector2.Rotate(floorIntVector3, direction.ToRotationInt());
									FloorIntVector2 coord5 = terrainGenTileData5.coord + b3;
									if (coord5.x < 0 || coord5.y < 0 || coord5.x >= width || coord5.y >= height)
									{
										flag3 = false;
										break;
									}
									TerrainGenTileData terrainGenTileData8 = tileDatas[coord5.x, coord5.y];
									if (terrainGenTileData8.IsBelowSeaLevel())
									{
										flag3 = false;
										break;
									}
									if (terrainGenTileData8.hasRock)
									{
										flag3 = false;
										break;
									}
									if (terrainGenTileData8.hasMountainMine)
									{
										flag3 = false;
										break;
									}
								}
								if (!flag3)
								{
									flag3 = true;
									foreach (FloorIntVector2 item3 in list)
									{
										FloorIntVector2 coord6 = item3;
										coord6.x = -coord6.x;
										FloorIntVector2 b4 = FloorIntVector2.Rotate(coord6, direction.ToRotationInt());
										FloorIntVector2 coord7 = terrainGenTileData5.coord + b4;
										if (coord7.x < 0 || coord7.y < 0 || coord7.x >= width || coord7.y >= height)
										{
											flag3 = false;
											break;
										}
										TerrainGenTileData terrainGenTileData9 = tileDatas[coord7.x, coord7.y];
										if (terrainGenTileData9.IsBelowSeaLevel())
										{
											flag3 = false;
											break;
										}
										if (terrainGenTileData9.hasRock)
										{
											flag3 = false;
											break;
										}
										if (terrainGenTileData9.hasMountainMine)
										{
											flag3 = false;
											break;
										}
									}
								}
							}
							if (flag3)
							{
								// The anchor holds the mine itself. Every footprint tile gets a
								// sub-occupier and hasMountainMine, which blocks later mines and
								// these checks from overlapping it.
								terrainGenTileData5.AddOccupier(new TerrainGenOccupierMountainMine
								{
									naturalResourceTypeId = item2.Key,
									coord = terrainGenTileData5.coord,
									rotation = direction,
									color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
								});
								foreach (BuildingBaseOffset baseOffset2 in info.baseOffsets)
								{
									FloorIntVector2 b5 = FloorIntVector2.Rotate(baseOffset2.coord, direction.ToRotationInt());
									FloorIntVector2 floorIntVector4 = terrainGenTileData5.coord + b5;
									TerrainGenTileData terrainGenTileData10 = tileDatas[floorIntVector4.x, floorIntVector4.y];
									terrainGenTileData10.AddOccupier(new TerrainGenOccupierSubOccupier());
									terrainGenTileData10.hasMountainMine = true;
								}
								foreach (FloorIntVector2 useDir2 in useDirs)
								{
									FloorIntVector2 b6 = FloorIntVector2.Rotate(useDir2, direction.ToRotationInt());
									FloorIntVector2 coord8 = terrainGenTileData5.coord + b6;
									if (coord8.x >= 0 && coord8.y >= 0 && coord8.x < width && coord8.y < height)
									{
										TerrainGenTileData terrainGenTileData11 = tileDatas[coord8.x, coord8.y];
										// Reserving the front area keeps later mines from using it
										// and stops the rock pass below from placing rocks that
										// touch it.
										terrainGenTileData11.isFreeReserved = true;
									}
								}
								value5--;
								foreach (FloorIntVector2 allDir in allDirs)
								{
									FloorIntVector2 b7 = FloorIntVector2.Rotate(allDir, direction.ToRotationInt());
									FloorIntVector2 floorIntVector5 = terrainGenTileData5.coord + b7;
									if (floorIntVector5.x < 0 || floorIntVector5.y < 0 || floorIntVector5.x >= width || floorIntVector5.y >= height)
									{
										continue;
									}
									TerrainGenTileData terrainGenTileData12 = tileDatas[floorIntVector5.x, floorIntVector5.y];
									// Any occupier on these back tiles is replaced. A rock is
									// added only if its 2x2 footprint avoids natural resources and
									// reserved tiles.
									terrainGenTileData12.occupiers = null;
									bool flag4 = true;
									foreach (BuildingBaseOffset item4 in baseOffsets)
									{
										FloorIntVector2 coord9 = new FloorIntVector2(floorIntVector5.x + item4.coord.x, floorIntVector5.y + item4.coord.y);
										if (tileDatas[coord9.x, coord9.y].occupiers != null)
										{
											foreach (TerrainGenOccupier occupier in tileDatas[coord9.x, coord9.y].occupiers)
											{
												if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
												{
													flag4 = false;
													break;
												}
											}
										}
										if (coord9.x < 0 || coord9.y < 0 || coord9.x >= width || coord9.y >= height)
										{
											flag4 = false;
											break;
										}
										if (tileDatas[coord9.x, coord9.y].isFreeReserved)
										{
											flag4 = false;
											break;
										}
									}
									if (flag4)
									{
										terrainGenTileData12.AddOccupier(new TerrainGenOccupierFlora
										{
											floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
											offsetZ = UnityEngine.Random.Range(-20f, -30f),
											subRotation = UnityEngine.Random.Range(0f, 360f),
											color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
										});
									}
								}
								terrainGenLandMass2.AddShaftMine(item2.Key);
								foreach (FloorIntVector2 useDir3 in useDirs)
								{
									FloorIntVector2 b8 = FloorIntVector2.Rotate(useDir3, direction.ToRotationInt());
									FloorIntVector2 floorIntVector6 = terrainGenTileData5.coord + b8;
									// Clears the front area after placement, because the rock pass
									// may have put occupiers there.
									tileDatas[floorIntVector6.x, floorIntVector6.y].occupiers = null;
								}
								break;
							}
						}
						if (flag3)
						{
							break;
						}
					}
				}
			}
		}
		int num39 = 0;
		foreach (TerrainGenLandMass landMass4 in landMasses)
		{
			// Masses with 50 playable tiles or fewer get no trees.
			if (landMass4.playableTiles.Count <= 50)
			{
				continue;
			}
			int num40 = 0;
			switch (settings.biomeType)
			{
			case BiomeId.Snow:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					// The tree target is a fraction of the mass's playable tiles, set by biome and
					// tree amount. For example, Default with Medium on 1000 tiles targets 300.
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.4f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.7f);
					break;
				}
				break;
			case BiomeId.Desert:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.02f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.1f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.3f);
					break;
				}
				break;
			case BiomeId.Default:
				switch (settings.treeAmountType)
				{
				case MapGenerationSettings.TreeAmountType.Few:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.05f);
					break;
				case MapGenerationSettings.TreeAmountType.Medium:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.3f);
					break;
				case MapGenerationSettings.TreeAmountType.Plenty:
					num40 = Mathf.FloorToInt(landMass4.playableTiles.Count * 0.5f);
					break;
				}
				break;
			}
			int count = landMass4.playableTiles.Count;
			int num41 = 100;
			while (num40 > 0 && num41-- > 0)
			{
				TerrainGenTileData terrainGenTileData13 = landMass4.playableTiles[UnityEngine.Random.Range(0, landMass4.playableTiles.Count)];
				if (terrainGenTileData13.occupiers != null && terrainGenTileData13.occupiers.Count != 0)
				{
					continue;
				}
				// The lowest height trees may grow on varies from 91 to 94 for each cluster, and
				// is fixed at 94 on masses under 300 tiles.
				int num42 = UnityEngine.Random.Range(91, 95);
				if (count < 300)
				{
					num42 = 94;
				}
				int num43;
				float num44;
				switch (settings.biomeType)
				{
				case BiomeId.Snow:
					num43 = UnityEngine.Random.Range(8, 30);
					num44 = UnityEngine.Random.Range(0f, 0.6f);
					break;
				case BiomeId.Desert:
					num43 = UnityEngine.Random.Range(4, 8);
					num44 = UnityEngine.Random.Range(0.4f, 0.9f);
					break;
				default:
					num43 = UnityEngine.Random.Range(6, 24);
					num44 = UnityEngine.Random.Range(0f, 0.8f);
					break;
				}
				FloraID floraTypeId = FloraID.CYPRESS_TREE;
				if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
				{
					floraTypeId = FloraID.FIR_TREE;
				}
				// Each attempt grows a round cluster of radius num43/2 around a random free tile.
				// A per-attempt noise mask with threshold num44 thins it out. The attempt counter
				// is part of the noise offset, so each cluster gets a different pattern.
				for (int l = -num43; l <= num43; l++)
				{
					for (int m = -num43; m <= num43; m++)
					{
						FloorIntVector2 coord10 = new FloorIntVector2(terrainGenTileData13.coord.x + l, terrainGenTileData13.coord.y + m);
						if (!(FloorIntVector2.Distance(terrainGenTileData13.coord, new FloorIntVector2(terrainGenTileData13.coord.x + l, terrainGenTileData13.coord.y + m)) < num43 / 2f) || coord10.x < 0 || coord10.y < 0 || coord10.x >= width || coord10.y >= height)
						{
							continue;
						}
						TerrainGenTileData terrainGenTileData14 = tileDatas[coord10.x, coord10.y];
						if (terrainGenTileData14.IsBelowSeaLevel() || !terrainGenTileData14.IsAllAboveHeight(num42) || terrainGenTileData14.IsAllAboveHeight(115) || terrainGenTileData14.hasRock)
						{
							continue;
						}
						double num45 = (seed % 8888 + coord10.x + num41) / (num3 * 0.20000000298023224);
						double num62 = (seed % 8888 + coord10.y + num41) / (num3 * 0.20000000298023224);
						if (!(Mathf.PerlinNoise((float)num45, (float)num62) > num44))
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
								// In the default biome, trees less than 4 above sea level, or on
								// masses under 160 tiles, become palms. A palm choice then stays
								// in floraTypeId for the rest of the cluster.
								if (!terrainGenTileData14.IsAllAboveHeight(FloorData.seaLevel + 4) || count < 160)
								{
									floraTypeId = FloraID.PALM_TREE;
								}
								break;
							}
							num40--;
							num39++;
							landMass4.treeCount++;
							terrainGenTileData14.AddOccupier(new TerrainGenOccupierFlora
							{
								floraTypeId = floraTypeId,
								scale = UnityEngine.Random.Range(0.8f, 1.4f),
								subRotation = UnityEngine.Random.Range(0, 360),
								offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
								offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
								color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + num39)
							});
						}
					}
				}
			}
		}
		// A start point is only chosen in game mode, and always for exactly one player.
		if (gameMode == Game.Mode.GAME)
		{
			List<BuildingBaseOffset> baseOffsets2 = CustomEnumExt.ToInfo(UtilityID.Scenario_Player_Start_Marker).baseOffsets;
			settings.players.Clear();
			for (int n = 0; n < 1; n++)
			{
				int num46 = 250;
				TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
				{
					playerId = n
				};
				float num47 = float.MaxValue;
				float num48 = 25f;
				bool flag5 = false;
				while (!flag5 && num46-- > 0)
				{
					TerrainGenLandMass terrainGenLandMass3 = null;
					int num49 = 30;
					// Prefers a mass with 100 or more land tiles, 20 or more trees and at least 50
					// stone. After 30 misses, the last mass picked is used anyway.
					do
					{
						terrainGenLandMass3 = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
						if (terrainGenLandMass3.landTiles.Count >= 100 && terrainGenLandMass3.treeCount >= 20 && terrainGenLandMass3.naturalResourceDict != null && terrainGenLandMass3.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && terrainGenLandMass3.naturalResourceDict[NaturalResourceID.STONE] >= 50)
						{
							break;
						}
					}
					while (num49-- > 0);
					if (terrainGenLandMass3 == null)
					{
						continue;
					}
					FloorIntVector2 coord11 = terrainGenLandMass3.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass3.playableTiles.Count)].coord;
					FloorIntVector2[] directions2 = FloorIntVector2.directions;
					foreach (FloorIntVector2 floorIntVector7 in directions2)
					{
						bool flag6 = true;
						FloorIntVector2 coord12 = coord11 + floorIntVector7;
						if (coord12.x < 0 || coord12.y < 0 || coord12.x >= width || coord12.y >= height)
						{
							flag6 = false;
						}
						if (flag6)
						{
							TerrainGenTileData terrainGenTileData15 = tileDatas[coord12.x, coord12.y];
							if (terrainGenTileData15.IsBelowSeaLevel())
							{
								flag6 = false;
							}
							if (terrainGenTileData15.hasRock)
							{
								flag6 = false;
							}
						}
						if (flag6)
						{
							foreach (BuildingBaseOffset item5 in baseOffsets2)
							{
								FloorIntVector2 b9 = FloorIntVector2.Rotate(item5.coord, floorIntVector7.ToRotationInt());
								FloorIntVector2 coord13 = coord11 + b9;
								if (coord13.x < 0 || coord13.y < 0 || coord13.x >= width || coord13.y >= height)
								{
									flag6 = false;
									break;
								}
								TerrainGenTileData terrainGenTileData16 = tileDatas[coord13.x, coord13.y];
								if (terrainGenTileData16.IsAllAboveHeight(116))
								{
									flag6 = false;
								}
								if (terrainGenTileData16.IsBelowSeaLevel())
								{
									flag6 = false;
									break;
								}
								if (terrainGenTileData16.hasRock)
								{
									flag6 = false;
									break;
								}
							}
						}
						if (flag6)
						{
							bool flag7 = false;
							float num50 = float.MaxValue;
							if (terrainGenLandMass3.surfaceNaturalResourceGroupDict != null && terrainGenLandMass3.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out var value6))
							{
								foreach (TerrainGenSurfaceNaturalResourceGroup item6 in value6)
								{
									float num51 = FloorIntVector2.Distance(coord12, item6.centreCoord);
									// A candidate is accepted only with a stone group within 25
									// tiles. Candidates with none that close are rejected, but the
									// one nearest to stone is kept as a fallback in case no
									// attempt succeeds.
									if (num51 < num48)
									{
										flag7 = true;
										break;
									}
									if (num51 < num50)
									{
										num50 = num51;
									}
								}
							}
							if (!flag7)
							{
								if (num50 < num47)
								{
									terrainGenPlayerData.coord = coord12;
									terrainGenPlayerData.rotation = floorIntVector7;
									num47 = num50;
								}
								flag6 = false;
							}
						}
						if (flag6)
						{
							// Also rejects a start whose footprint, or any tile next to it,
							// already holds stone.
							foreach (BuildingBaseOffset item7 in baseOffsets2)
							{
								for (int num52 = -1; num52 <= 1 && flag6; num52++)
								{
									for (int num53 = -1; num53 <= 1 && flag6; num53++)
									{
										FloorIntVector2 b10 = FloorIntVector2.Rotate(item7.coord, floorIntVector7.ToRotationInt());
										FloorIntVector2 coord14 = coord11 + b10 + new FloorIntVector2(num52, num53);
										if (coord14.x < 0 || coord14.y < 0 || coord14.x >= width || coord14.y >= height)
										{
											continue;
										}
										TerrainGenTileData terrainGenTileData17 = tileDatas[coord14.x, coord14.y];
										if (terrainGenTileData17.occupiers == null || terrainGenTileData17.occupiers.Count <= 0 || !(terrainGenTileData17.occupiers[0] is TerrainGenOccupierNaturalResource) || (terrainGenTileData17.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId != NaturalResourceID.STONE)
										{
											continue;
										}
										flag6 = false;
									}
								}
								if (!flag6)
								{
									break;
								}
							}
						}
						if (flag6)
						{
							terrainGenPlayerData.coord = coord12;
							terrainGenPlayerData.rotation = floorIntVector7;
							flag5 = true;
							break;
						}
					}
				}
				Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());
				// Clears occupiers within 2 tiles of the start marker footprint and in a 7x7 block
				// around the start point, so the start area is open.
				foreach (BuildingBaseOffset item8 in baseOffsets2)
				{
					for (int num54 = -2; num54 <= 2; num54++)
					{
						for (int num55 = -2; num55 <= 2; num55++)
						{
							FloorIntVector2 b11 = FloorIntVector2.Rotate(item8.coord, terrainGenPlayerData.rotation.ToRotationInt());
							FloorIntVector2 coord15 = terrainGenPlayerData.coord + b11 + new FloorIntVector2(num54, num55);
							if (coord15.x >= 0 && coord15.y >= 0 && coord15.x < width && coord15.y < height)
							{
								tileDatas[coord15.x, coord15.y].ClearOccupiers();
							}
						}
					}
				}
				int num56 = 3;
				int num57 = 3;
				for (int num58 = -num56; num58 <= num56; num58++)
				{
					for (int num59 = -num57; num59 <= num57; num59++)
					{
						FloorIntVector2 coord16 = terrainGenPlayerData.coord + new FloorIntVector2(num58, num59);
						if (coord16.x >= 0 && coord16.y >= 0 && coord16.x < width && coord16.y < height)
						{
							tileDatas[coord16.x, coord16.y].ClearOccupiers();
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
		// Heights are written to the floor only after all placement is done. The land mass and
		// occupier checks above work on tileDatas alone.
		for (int num60 = 0; num60 < width; num60++)
		{
			for (int num61 = 0; num61 < height; num61++)
			{
				FloorTile floorTile = tiles[num60, num61];
				floorTile.OnGameGeneration();
				FloorTileLayer landLayer = floorTile.landLayer;
				landLayer.SetTileHeight(tileDatas[num60, num61].heightData);
				landLayer.ConfirmUpperHeights(true);
			}
		}
		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary terrainHeightBoundary2 in biomeDataInfo.terrainHeightBoundaries)
			{
				TerrainHeightBoundary terrainHeightBoundary = terrainHeightBoundary2;
				// Boundaries flagged addSeaHeight are stored relative to sea level and converted
				// to absolute heights here.
				if (terrainHeightBoundary.addSeaHeight)
				{
					terrainHeightBoundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(terrainHeightBoundary);
			}
		}
	}

	/// <summary>
	/// Rebuilds the land masses from scratch. count above 0 means ids from an earlier pass must be
	/// reset first, or tiles would look already assigned. A mass starts at every unassigned tile
	/// not below sea level.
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

	private bool ProcessLandMassLandGroups()
	{
		// Land groups are processed only for the None and Some water settings.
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
	/// Turns the occupiers planned by Generate into game entities. tileDatas must come from a
	/// Generate call on this instance.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		int num = floorData.width;
		int num2 = floorData.height;
		FloorTile[,] tiles = floorData.tiles;
		for (int i = 0; i < num; i++)
		{
			for (int j = 0; j < num2; j++)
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
							List<FloorTileLayer> list2 = ReusableData.GetLayerList();
							naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(list2);
							{
								foreach (FloorTileLayer item2 in list2)
								{
									// Matches the shared edge corners of each neighbouring layer
									// to the resource's base layer. The two corners are swapped
									// because the edge is seen from opposite sides.
									int[] array2 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(item2.coord - naturalResource.occupierData.mainBaseLayer.coord);
									int[] array3 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - item2.coord);
									item2.SetCoreCornerHeight(array3[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[array2[1]]);
									item2.SetCoreCornerHeight(array3[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[array2[0]]);
								}
								ReusableData.Release(list2);
								break;
							}
						}
						case EntityInfo.Type.FLORA:
							if (item is TerrainGenOccupierMountainMine)
							{
								TerrainGenOccupierMountainMine terrainGenOccupierMountainMine = item as TerrainGenOccupierMountainMine;
								FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
								// Each entity is created only if the game accepts the position.
								// Occupiers it rejects are silently dropped.
								if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation).isSuccess)
								{
									MountainNaturalResourceMine obj = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f) as MountainNaturalResourceMine;
									obj.SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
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
							// Water content is always created as rock fish, whatever the occupier
							// holds.
							Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[i, j].GetTopWaterLayer());
							break;
						}
					}
				}
				// Stores the final heights as the originals once this tile's entities are placed.
				landLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}
}
