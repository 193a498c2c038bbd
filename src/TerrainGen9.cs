using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates one map per Generate call. Fields hold per-run state, so instance members must be
/// reset by Generate or the passes before they are read again.
/// </summary>
public class TerrainGen9 : TerrainGen
{
	private TerrainGenTileData[,] tileDatas;
	private int totalPlayableTiles;
	private int totalWaterTiles;
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	private ColourRange currentColourRange;
	private int currentLandMassId;

	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	private Game.Mode gameMode;
	private int width;
	private int height;
	private FloorTile[,] floorTiles;
	private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();
	private MapGenerationSettings settings;
	private int seed;
	private double perlinScaleFactor = 30.0;
	private XXHash xxHash;
	/// <summary>
	/// allDirs and useDirs are never read or written inside this class.
	/// </summary>
	private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
	private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;

		this.width = floorData.width;
		this.height = floorData.height;
		this.gameMode = gameMode;

		floorTiles = floorData.tiles;


		seed = settings.seed;
		// Seeds Unity's global generator, so every UnityEngine.Random call in the passes below
		// depends on this seed and on the exact order of the calls. Adding, removing or reordering
		// a Random call changes every later result for the same seed.
		UnityEngine.Random.InitState(this.seed);
		// xxHash is reseeded per land mass during fish placement, so the rock-run length there
		// depends only on seed and land mass id, not on earlier Random calls.
		xxHash = new XXHash(settings.seed);

		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => { return _biome.biomeId == settings.biomeType; });
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary item in biomeDataInfo.terrainHeightBoundaries)
			{
				// TerrainHeightBoundary is copied into a local before the sea-level offset is
				// added, so the biome data in the codex is not changed here only if it is a
				// struct. The result goes into floorData, not back into the biome list.
				var heightBoundary = item;
				
				if (heightBoundary.addSeaHeight == true)
                {
					heightBoundary.height += FloorData.seaLevel;
                }

				floorData.layerHeightBoundaries.Add(heightBoundary);
			}
		}

		// Only the first rock height band is used; extra bands are ignored by this generator. The
		// mountain limits are static, so they also apply to any other TerrainGenTileData in use.
		if (settings.rockHeightBands.Count > 0)
		{
			TerrainGenTileData.mountainMin = this.settings.rockHeightBands[0].min;
			TerrainGenTileData.mountainMax = this.settings.rockHeightBands[0].max;
		}
		else
		{
			TerrainGenTileData.mountainMin = 23;				
			TerrainGenTileData.mountainMax = 28;
		}

		
		// One extra row and column so each grid vertex has a tile data. Tile (x, y) takes its four
		// corner heights from vertices (x, y), (x+1, y), (x, y+1) and (x+1, y+1). The extra
		// entries also let the 2x2 rock marking at x+1 and y+1 stay inside the array.
		this.tileDatas = new TerrainGenTileData[this.width + 1, this.height + 1];
		switch (this.settings.biomeType)
		{
			case BiomeId.Default:
			this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
				break;
			case BiomeId.Desert:
				this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];
				break;
			case BiomeId.Snow:
				this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];
				break;
			default:
				this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
				break;
		}

		// The order matters. Fish and rocks need the land masses and shore tiles from
		// GenerateTerrain. Resources and mines avoid tiles already marked hasRock. Trees avoid
		// occupied and rock tiles. The start location needs stone groups and treeCount, and it
		// clears occupiers that were placed earlier.
		this.GenerateTerrain();
		this.DecorateTerrainAndGenerateFish();
		this.GenerateNaturalResources();
		this.GenerateTrees();
		this.GenerateStartingLocations();
		this.ConfirmHeights();
	}

	/// <summary>
	/// Builds the vertex heightmap from three Perlin layers, then splits the land into land masses.
	/// Heights below sea level count as water.
	/// </summary>
	private void GenerateTerrain()
	{
		//default values:
		int baseHeight = 100;
		float heightFactor = 70f;

		MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightTypeSpec;
		// Without an active spec, or without an entry for this water amount, the defaults above
		// apply (base 100, range 70). A higher base height gives less water.
		if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out waterAmountHeightTypeSpec) == true)          
		{
			baseHeight = waterAmountHeightTypeSpec.baseHeight;
			heightFactor = waterAmountHeightTypeSpec.heightRange;
		}

		Debug.LogFormat("baseHeight: {0}", baseHeight);
		Debug.LogFormat("heightFactor: {0}", heightFactor);

		int x;
		int y;

		//tiledatacreation
		for (x = 0; x < this.width + 1; x++)
		{
			for (y = 0; y < this.height + 1; y++)
			{
				this.tileDatas[x, y] = new TerrainGenTileData
				{ 
					coord = new FloorIntVector2(x, y), 
					heightData = new int[4]
				};
			}
		}

		//heightmap
		for (int i = 0; i < this.width + 1; i++)
		{
			for (int j = 0; j < this.height + 1; j++)
			{
				// The seed is reduced modulo a constant before it is added to the coordinate. This
				// keeps the float given to Mathf.PerlinNoise small enough to keep its precision.
				// Each layer uses a different modulus, so the layers are not aligned.
				double perlinx = (seed % 10000 + (double)i) / perlinScaleFactor;
				double perliny = (seed % 10000 + (double)j) / perlinScaleFactor;
				// Layer 1 lies in 0..heightFactor and is never negative. Layers 2 and 3 are
				// shifted by -0.5, so they can lower the height as well as raise it.
				int perlin1 = Mathf.FloorToInt(Mathf.PerlinNoise((float)perlinx, (float)perliny) * (float)heightFactor); //smoothed noise/bands of height

				perlinx = (seed % 11111 + (double)i) / (perlinScaleFactor * 2.5);
				perliny = (seed % 11111 + (double)j) / (perlinScaleFactor * 2.5);
				int perlin2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinx, (float)perliny) - 0.5f) * (heightFactor * 2f)); //more noisy

				perlinx = (seed % 9999 + (double)i) / (perlinScaleFactor * 0.4f);
				perliny = (seed % 9999 + (double)j) / (perlinScaleFactor * 0.4f);
				int perlin3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinx, (float)perliny) - 0.5f) * (heightFactor * 0.6f)); //big height changes over distance

				int noiseValue = baseHeight + perlin1 + perlin3 + perlin2;

				int seaLevel = FloorData.seaLevel;
				int num8 = 130;
				int num9 = 60;
				// Land heights are stretched so that 60 units above sea level reach 130. A value
				// 30 above sea level lands halfway between sea level and 130. Water heights are
				// left unchanged.
				if (noiseValue > seaLevel)
				{
					float num12 = (noiseValue - seaLevel) / (float)num9;
					noiseValue = Mathf.FloorToInt(seaLevel + (num8 - seaLevel) * num12);
				}

                // Above 115 the excess is multiplied by four (the excess plus three times more).
                // For example, 120 becomes 135. This steepens peaks, which keeps them above the
                // 113–116 limits used for mines, resources and the HQ.
                if (noiseValue > 115)
                {
					noiseValue += Mathf.FloorToInt(3 * (noiseValue - 115));
                }

				// Vertex (i, j) is the corner-2 height of tile (i, j), corner 3 of the tile to the
				// left, corner 0 of the tile below, and corner 1 of the tile diagonally
				// below-left. Neighbouring tiles therefore always share the same corner height.
				// The index mapping must stay in step with heightData as read by
				// FloorTileLayer.SetTileHeight.
				this.tileDatas[i, j].heightData[2] = noiseValue;

				if (i > 0)
				{
					this.tileDatas[i - 1, j].heightData[3] = noiseValue;
				}

				if (j > 0)
				{
					this.tileDatas[i, j - 1].heightData[0] = noiseValue;
				}

				if (i > 0 && j > 0)
				{
					this.tileDatas[i - 1, j - 1].heightData[1] = noiseValue;
				}
			}
		}

		// The first pass finds land masses so that ProcessLandMassLandGroups can work on them.
		// That pass may change tile heights, so the masses are computed again from scratch with
		// ids reset (count > 0).
		this.CalculateLandMasses(0); //land processing
		this.ProcessLandMassLandGroups();

		this.CalculateLandMasses(1);

		// Column 0 is skipped here and in CalculateLandMasses, so that column is never given a
		// land mass or processed for low height.
		for (x = 1; x < this.width; x++)
		{
			for (y = 0; y < this.height; y++)
			{
				this.tileDatas[x, y].ProcessLowHeight();
			}
		}

		foreach (TerrainGenLandMass landMass in this.landMasses)
		{
			landMass.Finalise();
		}
	}

	/// <summary>
	/// Walks each land mass's shore, alternating runs of rock tiles with open runs, and may place
	/// one fish cluster in each open run. All mountain tiles then get rocks.
	/// </summary>
	private void DecorateTerrainAndGenerateFish()
	{
		// Share of the map that is fully under water. A wetter map uses a larger divisor below and
		// gives fewer fish per shore tile.
		float f2 = totalWaterTiles / (float)(this.width * this.height);

		foreach (TerrainGenLandMass landMass in this.landMasses)
		{
			int num9 = 0;
			// Land masses with this many shore tiles or fewer get no shore rocks or fish. The
			// threshold stays 0 for any water amount that is not listed.
			switch (settings.waterAmountType)
			{
				case MapGenerationSettings.WaterAmountType.Little:
					num9 = 10;
					break;
				case MapGenerationSettings.WaterAmountType.Some:
				case MapGenerationSettings.WaterAmountType.Lots:
					num9 = 50;
					break;
			}
			if (landMass.shoreTiles.Count > num9)
			{
				// The size factor scales rock and gap run lengths. It is one step per 40 shore
				// tiles, limited to 1..5. For example, 130 shore tiles give 3.
				int num10 = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
				if (num10 > 5)
				{
					num10 = 5;
				}
				else if (num10 < 1)
				{
					num10 = 1;
				}
				UnityEngine.Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", new object[]
				{
					num10,
					landMass.shoreTiles.Count
				});
				int num11 = 0;
				switch (this.settings.fishAmountType)
				{
					case MapGenerationSettings.FishAmountType.None:
						num11 = 0;
						break;
					case MapGenerationSettings.FishAmountType.Few:
						num11 = UnityEngine.Random.Range(15, 25);
						break;
					case MapGenerationSettings.FishAmountType.Medium:
						num11 = UnityEngine.Random.Range(40, 50);
						break;
					case MapGenerationSettings.FishAmountType.Plenty:
						num11 = UnityEngine.Random.Range(70, 100);
						break;
				}
				UnityEngine.Debug.Log("[0] ---fishAllocation:" + num11.ToString());
				// The fish budget is multiplied by whole multiples of 80 × water share. For
				// example, 400 shore tiles at a water share of 0.5 multiply it by 10. Fewer than
				// one multiple sets the budget to 0.
				num11 = Mathf.FloorToInt(num11 * (float)Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * f2)));
				UnityEngine.Debug.Log("[1] ---fishAllocation:" + num11.ToString());
				xxHash.SetSeed(seed + landMass.id);
				int num12 = xxHash.Range(20 * num10, 30 * num10);
				int num13 = 0;
				int num14 = 0;
				int num15 = 0;
				bool flag = true;
				// The shore list is walked backwards, so j is also the count of shore tiles still
				// ahead. That count limits the fish offset further down.
				for (int j = landMass.shoreTiles.Count; j-- > 0;)
				{
					num15++;
					if (flag)
					{
						TerrainGenTileData item = landMass.shoreTiles[j];
						// MOUNTAIN_2_2_C_TALL covers 2x2 tiles, so the three neighbours up and to
						// the right are also marked hasRock to keep later passes off them.
						item.hasRock = true;
						this.tileDatas[item.coord.x + 1, item.coord.y].hasRock = true;
						this.tileDatas[item.coord.x, item.coord.y + 1].hasRock = true;
						this.tileDatas[item.coord.x + 1, item.coord.y + 1].hasRock = true;
						item.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
						});
					}
					else if (num13 == num15)
					{
						FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(this.width, num14, ref num11, landMass, this.tileDatas, landMass.shoreTiles[j], WaterContentID.ROCK_FISH);

						switch (this.settings.fishAmountType)
						{
							case MapGenerationSettings.FishAmountType.Few:
								break;
							case MapGenerationSettings.FishAmountType.Medium:
								num13 += UnityEngine.Random.Range(100, 150);
								break;
							case MapGenerationSettings.FishAmountType.Plenty:
								num13 += UnityEngine.Random.Range(50, 70);
								break;
						}
					}
					// When a run is used up, the walk switches between rock and open. Rock runs
					// take 20–50 × size factor steps and open runs 15–40 × size factor. The first
					// rock run comes from xxHash instead.
					num12--;
					if (num12 == 0)
					{
						num15 = 0;
						flag = !flag;
						if (flag)
						{
							num12 = UnityEngine.Random.Range(20 * num10, 50 * num10);
						}
						else
						{
							num12 = UnityEngine.Random.Range(15 * num10, 40 * num10);
							if (num11 > 0)
							{
								switch (this.settings.fishAmountType)
								{
									case MapGenerationSettings.FishAmountType.None:
										num14 = 0;
										break;
									case MapGenerationSettings.FishAmountType.Few:
										num14 = UnityEngine.Random.Range(4, 8);
										break;
									case MapGenerationSettings.FishAmountType.Medium:
										num14 = UnityEngine.Random.Range(8, 18);
										break;
									case MapGenerationSettings.FishAmountType.Plenty:
										num14 = UnityEngine.Random.Range(20, 40);
										break;
								}

								// A fish position is only chosen if at least 6 steps remain on
								// each side within the run and the rest of the shore. Otherwise
								// the cluster size is set to 0. Medium and Plenty narrow the
								// position towards the start of the run.
								int num16 = 6;
								int num17 = Mathf.Min(num12, j) - 6;
								if (num16 < num17)
								{
									switch (this.settings.fishAmountType)
									{
										case MapGenerationSettings.FishAmountType.Few:
											num13 = UnityEngine.Random.Range(num16, num16 + (num17 - num16));
											break;
										case MapGenerationSettings.FishAmountType.Medium:
											num13 = UnityEngine.Random.Range(num16, num16 + Mathf.RoundToInt((num17 - num16) / 2f));
											break;
										case MapGenerationSettings.FishAmountType.Plenty:
											num13 = UnityEngine.Random.Range(num16, num16 + Mathf.RoundToInt((num17 - num16) / 4f));
											break;
									}
								}
								else
								{
									num14 = 0;
								}
							}
						}
					}
				}
			}

			//add rock on mountain tiles
			foreach (TerrainGenTileData item in landMass.mountainTiles)
			{
				item.hasRock = true;
                item.AddOccupier(new TerrainGenOccupierFlora()
                {
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = UnityEngine.Random.Range(0f, 360f),
                    color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
                });
                this.tileDatas[item.coord.x + 1, item.coord.y].hasRock = true;
                this.tileDatas[item.coord.x, item.coord.y + 1].hasRock = true;
                this.tileDatas[item.coord.x + 1, item.coord.y + 1].hasRock = true;
            }
		}

	}

	/// <summary>
	/// Places surface resource groups on random land masses, then places mountain mines with
	/// cleared access in front of them. Both stop after 100 failed tries per resource.
	/// </summary>
	private void GenerateNaturalResources()
	{
		int min = 200;
		int max = 350;

		switch (settings.naturalResourceAmountType)
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				min = 100;
				max = 180;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				min = 150;
				max = 250;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				min = 350;
				max = 500;
				break;
		}

		if(landMasses.Count == 0)
        {
			return;
        }

		// Stone gets 1.5 times the normal amount; any resource without an entry uses 1.0.
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;

		foreach (NaturalResourceID naturalResourceId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			//default multiplier before dict
			float multi = 1.0f;
			float tempMulti;
			if (naturalResourceMultiplierDict.TryGetValue(naturalResourceId, out tempMulti) == true)
            {
				multi = tempMulti;
            }

			naturalResourceAmountDict[naturalResourceId] = UnityEngine.Random.Range(Mathf.FloorToInt(min * multi), Mathf.FloorToInt(max * multi));
		}

		foreach (KeyValuePair<NaturalResourceID, int> item in naturalResourceAmountDict)
		{
			var total = item.Value;
			var attempts = 100;

			while (total > 0 && attempts-- > 0)
			{
				// Picks a land mass weighted by its playable tiles. With masses of 100 and 300
				// tiles, a draw of 150 selects the second. Land masses with 30 land tiles or fewer
				// are skipped, and the try still counts against the attempts.
				var landMassCount = UnityEngine.Random.Range(0, totalPlayableTiles);
				
				//get a random land mass
				TerrainGenLandMass randomLandMass = null;
				int currentCount = 0;

				foreach(var landMass in landMasses)
                {
					currentCount += landMass.totalPlayableTiles;

					if (landMassCount < currentCount)
                    {
						randomLandMass = landMass;
						break;
                    }
                }

				if (randomLandMass == null || randomLandMass.landTiles.Count <= 30)
                {
					continue;
                }

				var fishAmount = UnityEngine.Random.Range(20, 80);
				// Group size grows with land mass size: one step per 200 land tiles, up to 4. For
				// example, 500 tiles multiply it by 3. It is capped at the amount still left to
				// place.
				int sizeFactor = Mathf.CeilToInt(Mathf.Min(4f, randomLandMass.landTiles.Count / 200f));
				fishAmount *= sizeFactor;
				if (fishAmount > total)
				{
					fishAmount = total;
				}

				TerrainGenTileData resource = null;
				var attemptFurther = false;

				var attempts3 = 20;
				while (!attemptFurther && attempts3-- > 0)
				{
					resource = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];

					// The candidate must be empty and have all corners above 94 but not all above
					// 115. If all 20 tries fail, the last tile tried is still used, because
					// resource is only null when the list was empty.
					if (resource.occupiers == null && resource.IsAllAboveHeight(94) && !resource.IsAllAboveHeight(115))
					{
						attemptFurther = true;
					}
				}

				// exit early if fail to find a spot
				if (resource == null)
				{
					continue;
				}

				var result = new TerrainGenSurfaceNaturalResourceGroup() { naturalResourceTypeId = item.Key, amount = 0, naturalResources = new List<TerrainGenOccupierNaturalResource>() };

				// total is lowered by the amount actually drawn. A group that draws nothing is
				// dropped and not added to the land mass.
				FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(this.width, result, fishAmount, ref total, randomLandMass, this.tileDatas, resource);

				if (result.amount > 0)
				{
					result.Complete();
					randomLandMass.AddNaturalResourceGroup(result);
				}
			}
		}

		// The amount dictionary is reused as a mine count per resource. Few gives 1, Medium 1–3
		// and Plenty 3–6. Stone and coal can get one more. Any other setting gives 0 mines,
		// because Random.Range(0, n) with n ≤ 0 returns 0 here.
		var num = 0;
		var num2 = 0;
		switch (this.settings.naturalResourceAmountType)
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
			default:
				break;
		}
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

		foreach (NaturalResourceID item in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			int num3;
			naturalResourceExtraMountainMineCountDict.TryGetValue(item, out num3);
			naturalResourceAmountDict[item] = UnityEngine.Random.Range(num, num2 + num3);
		}

		FloraInfo floraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

		// Offsets are in the mine's frame and rotated by its facing. List 1 lies behind the mine
		// and gets fresh rocks. List 2 is the access area in front and must stay free. List 3 is a
		// side strip that needs free ground on at least one side, tried first on the given side
		// and then mirrored.
		List<FloorIntVector2> occupiersDirectionsToClear = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};

		List<FloorIntVector2> occupiersDirectionsToClear2 = new List<FloorIntVector2>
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

		List<FloorIntVector2> occupiersDirectionsToClear3 = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
            new FloorIntVector2(-3, -4)
		};

		var baseOffsets = CustomEnumExt.ToInfo(FloraID.MOUNTAIN_2_2_C_TALL).baseOffsets;

		foreach (KeyValuePair<NaturalResourceID, int> item in this.naturalResourceAmountDict)
		{
			int num5 = item.Value;
			int num6 = 100;
			while (num5 > 0 && num6-- > 0)
			{
				int index = UnityEngine.Random.Range(0, this.landMasses.Count);
				TerrainGenLandMass randomLandMass = this.landMasses[index];

				// Each mine already on a land mass raises the size it needs by 60 tiles: 80 for
				// the first, 140 for the second, and so on.
				const int mountainMinimum = 80;

				int num7 = mountainMinimum;

				if (randomLandMass.shaftMineDict != null)
				{
					num7 += randomLandMass.shaftMineDict.Count * 60;
				}

				if (randomLandMass.landTiles.Count <= num7)
				{
					continue;
				}

				bool isConfirmed = false;
				int num12 = 20;
				while (!isConfirmed && num12-- > 0)
				{
					TerrainGenTileData terrainGenTileData = null;
					FloorIntVector2 other = FloorIntVector2.DEFAULT_ROTATION;
					// Half the tries, or always when there are no mountains, use a free playable
					// tile with a random facing from the first three directions. Otherwise the
					// search starts from a mountain tile that is not all above 113 and takes the
					// first tile two steps away in the 93–115 band with no rock, facing away from
					// the mountain.
					if (UnityEngine.Random.Range(0, 2) == 0 || randomLandMass.mountainTiles.Count == 0)
					{
						int num13 = 10;
						do
						{
							terrainGenTileData = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];
							if (terrainGenTileData.occupiers == null)
							{
								break;
							}
						}
						while (num13-- > 0);
						other = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
					}
					else
					{
						TerrainGenTileData terrainGenTileData2 = randomLandMass.mountainTiles[UnityEngine.Random.Range(0, randomLandMass.mountainTiles.Count)];

						if (terrainGenTileData2.IsAllAboveHeight(113))
						{
							continue;
						}

						FloorIntVector2[] directions = FloorIntVector2.directions;
						for (int i = 0; i < directions.Length; i++)
						{
							FloorIntVector2 floorIntVector = terrainGenTileData2.coord + directions[i] * 2;
							if (floorIntVector.x < 0 || floorIntVector.y < 0 || floorIntVector.x >= this.width || floorIntVector.y >= this.height)
							{
								continue;
							}

							var mountainTile = this.tileDatas[floorIntVector.x, floorIntVector.y];

							if (mountainTile.IsAllAboveHeight(93) && !mountainTile.IsAllAboveHeight(115) && mountainTile.hasRock == false)
							{
								other = directions[i];//directions
								terrainGenTileData = this.tileDatas[floorIntVector.x, floorIntVector.y];
								break;
							}
						}
					}

					//get dirt tile or mountain tile
					if (terrainGenTileData != null)
					{
						// Each tile of the 3x3 block around the candidate is tried as the mine
						// origin. Hitting the map edge or rock in front ends the scan of that
						// column only.
						for (int j = 1; j >= -1; j--)
						{
							for (int k = 1; k >= -1; k--)
							{
								var coord = new FloorIntVector2(terrainGenTileData.coord.x + j, terrainGenTileData.coord.y + k);
								if (coord.x < 0 || coord.y < 0 || coord.x >= this.width || coord.y >= this.height)
								{
									isConfirmed = false;
									break;
								}

								//3x3 to mine from
								var terrainGenTileData2 = this.tileDatas[coord.x, coord.y];

								var coord2 = terrainGenTileData2.coord + other * 2;
								if (coord2.x < 0 || coord2.y < 0 || coord2.x >= this.width || coord2.y >= this.height)
								{
									isConfirmed = false;
									break;
								}
								if (this.tileDatas[coord2.x, coord2.y].hasRock)
								{
									isConfirmed = false;
									break;
								}

								isConfirmed = true;
								foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
								{
									// The mine footprint must be on the map, empty, free of other
									// mines, above sea level and outside any reserved access area.
									var coord3 = FloorIntVector2.Rotate(baseOffset.coord, other.ToRotationInt());
									var coord4 = terrainGenTileData2.coord + coord3;
									if (coord4.x < 0 || coord4.y < 0 || coord4.x >= this.width || coord4.y >= this.height)
									{
										isConfirmed = false;
										break;
									}
									TerrainGenTileData terrainGenTileData3 = this.tileDatas[coord4.x, coord4.y];
									if (terrainGenTileData3.occupiers != null)
									{
										isConfirmed = false;
										break;
									}
									if (terrainGenTileData3.hasMountainMine)
									{
										isConfirmed = false;
										break;
									}
									if (terrainGenTileData3.IsBelowSeaLevel())
									{
										isConfirmed = false;
										break;
									}
									if (terrainGenTileData3.isFreeReserved)
									{
										isConfirmed = false;
										break;
									}
								}

								if (isConfirmed)
								{
									foreach (FloorIntVector2 floorIntVector5 in occupiersDirectionsToClear2)
									{
										FloorIntVector2 floorIntVector6 = FloorIntVector2.Rotate(floorIntVector5, other.ToRotationInt());
										FloorIntVector2 floorIntVector7 = terrainGenTileData2.coord + floorIntVector6;
										if (floorIntVector7.x < 0 || floorIntVector7.y < 0 || floorIntVector7.x >= this.width || floorIntVector7.y >= this.height)
										{
											isConfirmed = false;
											break;
										}
										TerrainGenTileData terrainGenTileData7 = this.tileDatas[floorIntVector7.x, floorIntVector7.y];
										if (terrainGenTileData7.IsBelowSeaLevel())
										{
											isConfirmed = false;
											break;
										}
										if (terrainGenTileData7.hasRock)
										{
											isConfirmed = false;
											break;
										}
										if (terrainGenTileData7.hasMountainMine)
										{
											isConfirmed = false;
											break;
										}
										if (terrainGenTileData7.isFreeReserved)
										{
											isConfirmed = false;
											break;
										}
									}
								}
								if (isConfirmed)
								{
									foreach (FloorIntVector2 floorIntVector8 in occupiersDirectionsToClear3)
									{
										FloorIntVector2 floorIntVector9 = FloorIntVector2.Rotate(floorIntVector8, other.ToRotationInt());
										FloorIntVector2 floorIntVector10 = terrainGenTileData2.coord + floorIntVector9;
										if (floorIntVector10.x < 0 || floorIntVector10.y < 0 || floorIntVector10.x >= this.width || floorIntVector10.y >= this.height)
										{
											isConfirmed = false;
											break;
										}
										TerrainGenTileData terrainGenTileData8 = this.tileDatas[floorIntVector10.x, floorIntVector10.y];
										if (terrainGenTileData8.IsBelowSeaLevel())
										{
											isConfirmed = false;
											break;
										}
										if (terrainGenTileData8.hasRock)
										{
											isConfirmed = false;
											break;
										}
										if (terrainGenTileData8.hasMountainMine)
										{
											isConfirmed = false;
											break;
										}
									}
									if (!isConfirmed)
									{
										// The side strip failed on this side, so the mirrored
										// strip (x negated before rotation) is tried instead.
										isConfirmed = true;
										foreach (FloorIntVector2 a in occupiersDirectionsToClear3)
										{
											//flip sign for opposite
											FloorIntVector2 b = a;
											b.x = -b.x;
											FloorIntVector2 floorIntVector9 = FloorIntVector2.Rotate(b, other.ToRotationInt());
											FloorIntVector2 floorIntVector10 = terrainGenTileData2.coord + floorIntVector9;
											if (floorIntVector10.x < 0 || floorIntVector10.y < 0 || floorIntVector10.x >= this.width || floorIntVector10.y >= this.height)
											{
												isConfirmed = false;
												break;
											}
											TerrainGenTileData terrainGenTileData8 = this.tileDatas[floorIntVector10.x, floorIntVector10.y];
											if (terrainGenTileData8.IsBelowSeaLevel())
											{
												isConfirmed = false;
												break;
											}
											if (terrainGenTileData8.hasRock)
											{
												isConfirmed = false;
												break;
											}
											if (terrainGenTileData8.hasMountainMine)
											{
												isConfirmed = false;
												break;
											}
										}
									}
								}
								if (isConfirmed)
								{
									terrainGenTileData2.AddOccupier(new TerrainGenOccupierMountainMine
									{
										naturalResourceTypeId = item.Key,
										coord = terrainGenTileData2.coord,
										rotation = other,
										color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
									});
									foreach (BuildingBaseOffset baseOffset2 in floraInfo.baseOffsets)
									{
										var coord3 = FloorIntVector2.Rotate(baseOffset2.coord, other.ToRotationInt());
										var coord4 = terrainGenTileData2.coord + coord3;

										// Footprint coordinates were bounds-checked above, so they
										// are indexed directly here. Sub-occupiers and
										// hasMountainMine stop later mines and trees from
										// overlapping.
										var coord5 = this.tileDatas[coord4.x, coord4.y];
										coord5.AddOccupier(new TerrainGenOccupierSubOccupier());
										coord5.hasMountainMine = true;
									}
									foreach (FloorIntVector2 a2 in occupiersDirectionsToClear2)
									{
										var coord3 = FloorIntVector2.Rotate(a2, other.ToRotationInt());
										var coord4 = terrainGenTileData2.coord + coord3;

										if (coord4.x >= 0 && coord4.y >= 0 && coord4.x < this.width && coord4.y < this.height)
										{
											// Reserving the access area stops later mines from
											// building their footprint or access there.
											this.tileDatas[coord4.x, coord4.y].isFreeReserved = true;
										}
									}
									num5--;
									foreach (FloorIntVector2 floorIntVector13 in occupiersDirectionsToClear)
									{
										FloorIntVector2 floorIntVector6 = FloorIntVector2.Rotate(floorIntVector13, other.ToRotationInt());
										FloorIntVector2 floorIntVector7 = terrainGenTileData2.coord + floorIntVector6;
										if (floorIntVector7.x >= 0 && floorIntVector7.y >= 0 && floorIntVector7.x < this.width && floorIntVector7.y < this.height)
										{
											TerrainGenTileData terrainGenTileData16 = this.tileDatas[floorIntVector7.x, floorIntVector7.y];
											// The area behind the mine is replaced with new 2x2
											// rocks, except where a rock would touch a surface
											// resource or a reserved tile. The neighbour tiles are
											// read before their bounds check.
											terrainGenTileData16.occupiers = null;
											bool hasFree = true;
											foreach (BuildingBaseOffset baseOffset2 in baseOffsets)
											{
												FloorIntVector2 a3 = new FloorIntVector2(floorIntVector7.x + baseOffset2.coord.x, floorIntVector7.y + baseOffset2.coord.y);
												if (this.tileDatas[a3.x, a3.y].occupiers != null)
												{
													foreach (TerrainGenOccupier occupier in this.tileDatas[a3.x, a3.y].occupiers)
													{
														if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
														{
															hasFree = false;
															break;
														}
													}
												}
												if (a3.x < 0 || a3.y < 0 || a3.x >= this.width || a3.y >= this.height)
												{
													hasFree = false;
													break;
												}
												if (this.tileDatas[a3.x, a3.y].isFreeReserved)
												{
													hasFree = false;
													break;
												}
											}
											if (hasFree)
											{
												terrainGenTileData16.AddOccupier(new TerrainGenOccupierFlora
												{
													floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
													offsetZ = UnityEngine.Random.Range(-20f, -30f),
													subRotation = UnityEngine.Random.Range(0f, 360f),
													color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
												});
											}
										}
									}
									randomLandMass.AddShaftMine(item.Key);

									// Anything already placed in the access area, such as rocks or
									// resources, is removed, so the mine entrance is always open.
									foreach (FloorIntVector2 a4 in occupiersDirectionsToClear2)
									{
										var coord3 = FloorIntVector2.Rotate(a4, other.ToRotationInt());
										var coord4 = terrainGenTileData2.coord + coord3;
										var coord5 = this.tileDatas[coord4.x, coord4.y];
										coord5.occupiers = null;
									}

									break;
								}
							}

							if (isConfirmed)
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
	/// Grows round tree clusters on land masses with more than 50 playable tiles. The share of
	/// tiles comes from biome and tree amount; biomes not listed get no trees.
	/// </summary>
	private void GenerateTrees()
	{
		int num = 0;
		foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
		{
			if (terrainGenLandMass.playableTiles.Count <= 50)
			{
				continue;
			}

			int num2 = 0;
			switch (settings.biomeType)
			{
				case BiomeId.Snow:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.4f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.7f);
							break;
					}
					break;
				case BiomeId.Desert:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.02f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
							break;
					}
					break;
				case BiomeId.Default:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.05f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.5f);
							break;
						default:
							num2 = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.2f);
							break;
					}
					break;
			}


			int totalTiles = terrainGenLandMass.playableTiles.Count;
			int attempts = 100;

            // Both the tree budget and the attempt count end the loop, and one cluster can take
            // the budget below zero. Small masses (under 300 tiles) only allow trees on tiles with
            // all corners above 94, so shores stay clear.
            while (num2 > 0 && attempts-- > 0)
			{
				TerrainGenTileData item2 = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)];

				if (item2.occupiers == null || item2.occupiers.Count == 0)
				{
					int num3 = UnityEngine.Random.Range(91, 95);
					if (totalTiles < 300)
					{
						num3 = 94;
					}

					int num4;
					float num5;
					switch (this.settings.biomeType)
					{
						case BiomeId.Snow:
							num4 = UnityEngine.Random.Range(8, 30);
							num5 = UnityEngine.Random.Range(0f, 0.6f);
							break;
						case BiomeId.Desert:
							num4 = UnityEngine.Random.Range(4, 8);
							num5 = UnityEngine.Random.Range(0.4f, 0.9f);
							break;
						default:
							num4 = UnityEngine.Random.Range(6, 24);
							num5 = UnityEngine.Random.Range(0f, 0.8f);
							break;
					}
					
					FloraID floraId = FloraID.CYPRESS_TREE;
					if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
					{
						floraId = FloraID.FIR_TREE;
					}
					for (int i = -num4; i <= num4; i++)
					{
						for (int j = -num4; j <= num4; j++)
						{
							var coord = new FloorIntVector2(item2.coord.x + i, item2.coord.y + j);

							// The cluster is a disc of radius num4/2 inside a square of side
							// 2·num4+1. Within the disc, Perlin noise at or below num5 thins it
							// into patches. attempts is added to the noise input so each cluster
							// gets a different pattern.
							if (FloorIntVector2.Distance(item2.coord, new FloorIntVector2(item2.coord.x + i, item2.coord.y + j)) < num4 / 2f)
							{
								if (coord.x < 0 || coord.y < 0 || coord.x >= this.width || coord.y >= this.height)
								{
									continue;
								}

								TerrainGenTileData item3 = this.tileDatas[coord.x, coord.y];
								if (!item3.IsBelowSeaLevel() && item3.IsAllAboveHeight(num3) && !item3.IsAllAboveHeight(115) && !item3.hasRock)
								{
									double perlinx = (seed % 8888 + coord.x + attempts) / (perlinScaleFactor * 0.2f);
									double perliny = (seed % 8888 + coord.y + attempts) / (perlinScaleFactor * 0.2f);

									if (Mathf.PerlinNoise((float)perlinx, (float)perliny) <= num5)
									{
										switch (settings.biomeType)
										{
											case BiomeId.Snow:
												floraId = FloraID.FIR_TREE;
												break;
											case BiomeId.Desert:
												floraId = FloraID.PALM_TREE;
												break;
											default:
												// In the default biome, tiles fewer than 4 units
												// above sea level, or on masses under 160 tiles, get
												// palms. Once set, floraId stays for the rest of
												// this cluster.
												if (!item3.IsAllAboveHeight(FloorData.seaLevel + 4) || totalTiles < 160)
												{
													floraId = FloraID.PALM_TREE;
												}
												break;
										}

										num2--;
										num++;
										terrainGenLandMass.treeCount++;
										item3.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = floraId, scale = UnityEngine.Random.Range(0.8f, 1.4f), subRotation = UnityEngine.Random.Range(0, 360), offsetX = UnityEngine.Random.Range(-0.4f, 0.4f), offsetY = UnityEngine.Random.Range(-0.4f, 0.4f), color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(this.seed + num) });
                                    }
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Chooses one HQ position and facing, in game mode 0 only, then clears occupiers around it. It
	/// expects at least one land mass, since the random pick indexes landMasses directly.
	/// </summary>
	private void GenerateStartingLocations()
	{
		if (this.gameMode != 0)
        {
			return;
        }

		List<BuildingBaseOffset> hqOffsets = CustomEnumExt.ToInfo(UtilityID.Scenario_Player_Start_Marker).baseOffsets;
		settings.players.Clear();
		var total = 1; //number of players

		for (int i = 0; i < total; i++)
		{
			var attempts = 250;

			//empty spot for TerrainGenPlayerData
			TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
			{
				playerId = i
			};

			float num25 = float.MaxValue;
			float num26 = 25f;
			bool isPointFound = false;

			while (!isPointFound && attempts-- > 0)
			{
				//pick random land, establish TerrainGenLandMass and check if good enough to put hq in
				TerrainGenLandMass randomLandMass = null;
				// Up to 31 draws look for a mass with at least 100 land tiles, 20 trees and 50
				// stone. If none passes, the last drawn mass is used anyway.
				int num3 = 30;
				do
				{
					randomLandMass = this.landMasses[UnityEngine.Random.Range(0, this.landMasses.Count)];
					if (randomLandMass.landTiles.Count >= 100 && randomLandMass.treeCount >= 20 && randomLandMass.naturalResourceDict != null && randomLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && randomLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
						break;
                    }
				}
				while (num3-- > 0);

				if (randomLandMass != null)
                {
					FloorIntVector2 playableLandCentre = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)].coord;
					// Each direction is tried as both an offset from the centre and the HQ facing.
					// The HQ coordinate is the centre plus that direction, but the footprint is
					// rotated around the centre itself.
					foreach (FloorIntVector2 floorIntVector in FloorIntVector2.directions)
					{
						bool flag2 = true;
						FloorIntVector2 floorIntVector2 = playableLandCentre + floorIntVector;
						if (floorIntVector2.x < 0 || floorIntVector2.y < 0 || floorIntVector2.x >= this.width || floorIntVector2.y >= this.height)
						{
							flag2 = false;
						}
						if (flag2)
						{
							TerrainGenTileData terrainGenTileData2 = this.tileDatas[floorIntVector2.x, floorIntVector2.y];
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
							foreach (BuildingBaseOffset baseOffset in hqOffsets)
							{
								FloorIntVector2 floorIntVector3 = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector.ToRotationInt());
								FloorIntVector2 floorIntVector4 = playableLandCentre + floorIntVector3;
								if (floorIntVector4.x < 0 || floorIntVector4.y < 0 || floorIntVector4.x >= this.width || floorIntVector4.y >= this.height)
								{
									flag2 = false;
									break;
								}

								TerrainGenTileData terrainGenTileData3 = this.tileDatas[floorIntVector4.x, floorIntVector4.y];

								// Unlike the checks after it, a footprint tile with all corners
								// above 116 does not stop the loop early; it only marks the spot
								// as rejected.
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
						if (flag2)
						{
							bool flag3 = false;
							float num27 = float.MaxValue;

							//don't accept, but save distance if starting location being too far away from surface natural resource
							List<TerrainGenSurfaceNaturalResourceGroup> list2;
							// A spot is accepted only with a stone group centre within 25 tiles.
							// Otherwise the spot closest to stone is kept as a fallback, so after
							// 250 failed tries the HQ uses the best near-miss or the default
							// coordinate.
							if (randomLandMass.surfaceNaturalResourceGroupDict != null && randomLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out list2))
							{
								foreach (TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in list2)
								{
									float num28 = FloorIntVector2.Distance(floorIntVector2, surfaceNaturalResourceGroup.centreCoord);
									if (num28 < (float)num26)
									{
										flag3 = true;
										break;
									}
									if (num28 < num27)
									{
										num27 = num28;
									}
								}
							}
							if (!flag3)
							{
								//if found better distance from too far away from surface natural resource, process available location further
								if (num27 < num25)
								{
									terrainGenPlayerData.coord = floorIntVector2;
									terrainGenPlayerData.rotation = floorIntVector;
									num25 = num27;
								}
								flag2 = false;
							}
						}
						//process further if suitable location
						if (flag2)
						{
							// Rejects a spot if stone lies in the 3x3 area around any footprint
							// tile, so clearing does not remove the stone next to the HQ.
							foreach (BuildingBaseOffset baseOffset2 in hqOffsets)
							{
								for (int j = -1; j <= 1; j++)
								{
									for (int k = -1; k <= 1; k++)
									{
										FloorIntVector2 floorIntVector5 = FloorIntVector2.Rotate(baseOffset2.coord, floorIntVector.ToRotationInt());
										FloorIntVector2 floorIntVector6 = playableLandCentre + floorIntVector5 + new FloorIntVector2(j, k);
										if (floorIntVector6.x >= 0 && floorIntVector6.y >= 0 && floorIntVector6.x < this.width && floorIntVector6.y < this.height)
										{
											TerrainGenTileData terrainGenTileData4 = this.tileDatas[floorIntVector6.x, floorIntVector6.y];
											if (terrainGenTileData4.occupiers != null && terrainGenTileData4.occupiers.Count > 0)
											{
												TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = terrainGenTileData4.occupiers[0] as TerrainGenOccupierNaturalResource;
												if (terrainGenOccupierNaturalResource != null && terrainGenOccupierNaturalResource.naturalResourceTypeId == NaturalResourceID.STONE)
												{
													flag2 = false;
													break;
												}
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
							isPointFound = true;
							break;
						}
					}
				}
			}
			Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());

			// Clears a 5x5 area around each footprint tile and a 7x7 area around the HQ
			// coordinate. This runs even when no spot was found.
			foreach (BuildingBaseOffset baseOffset3 in hqOffsets)
			{
				for (int l = -2; l <= 2; l++)
				{
					for (int m = -2; m <= 2; m++)
					{
						FloorIntVector2 floorIntVector7 = FloorIntVector2.Rotate(baseOffset3.coord, terrainGenPlayerData.rotation.ToRotationInt());
						FloorIntVector2 floorIntVector8 = terrainGenPlayerData.coord + floorIntVector7 + new FloorIntVector2(l, m);
						if (floorIntVector8.x >= 0 && floorIntVector8.y >= 0 && floorIntVector8.x < this.width && floorIntVector8.y < this.height)
						{
							this.tileDatas[floorIntVector8.x, floorIntVector8.y].ClearOccupiers();
						}
					}
				}
			}
			//extra clear
			int num31 = 3;
			int num32 = 3;
			for (int n = -num31; n <= num31; n++)
			{
				for (int num33 = -num32; num33 <= num32; num33++)
				{
					FloorIntVector2 floorIntVector9 = terrainGenPlayerData.coord + new FloorIntVector2(n, num33);
					if (floorIntVector9.x >= 0 && floorIntVector9.y >= 0 && floorIntVector9.x < this.width && floorIntVector9.y < this.height)
					{
						this.tileDatas[floorIntVector9.x, floorIntVector9.y].ClearOccupiers();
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
	/// Copies the final corner heights into the real floor tiles. The extra row and column of
	/// tileDatas are only used for corner heights.
	/// </summary>
	private void ConfirmHeights()
	{
		for (int x = 0; x < this.width; x++)
		{
			for (int y = 0; y < this.height; y++)
			{
				var floorTile = this.floorTiles[x, y];
				floorTile.OnGameGeneration();
				FloorTileLayer tileLayer = floorTile.landLayer;
				tileLayer.SetTileHeight(this.tileDatas[x, y].heightData);
				tileLayer.ConfirmUpperHeights(true);
			}
		}
	}

	/// <summary>
	/// Flood-fills land into numbered masses (ids start at 1; 0 means none) and counts playable
	/// tiles and fully submerged tiles. A count above 0 resets the ids first, because the flood
	/// fill only starts from tiles with id 0.
	/// </summary>
	private void CalculateLandMasses(int count)
	{
		//landmasscalculation
		this.landMasses.Clear();
		this.landMassIdDict.Clear();
		this.currentLandMassId = 0;
		this.totalWaterTiles = 0;
		this.totalPlayableTiles = 0;

		if (count > 0)
		{
			for (int x = 1; x < this.width; x++)
			{
				for (int y = 0; y < this.height; y++)
				{
					this.tileDatas[x, y].landMassId = 0;
				}
			}
		}

		for (int x = 1; x < this.width; x++)
		{
			for (int y = 0; y < this.height; y++)
			{
				var tileData = this.tileDatas[x, y];
				tileData.ProcessLowHeight();

				if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
				{
					this.currentLandMassId += 1;
					TerrainGenLandMass landMass = new TerrainGenLandMass()
					{
						id = this.currentLandMassId
					};

					landMass.AddTile(tileData);
					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(this.width, this.tileDatas, tileData, landMass);
					this.totalPlayableTiles += landMass.playableTiles.Count;
					this.landMasses.Add(landMass);
					this.landMassIdDict[landMass.id] = landMass;
				}

				if (tileData.IsFullyBelowSeaLevel())
				{
					this.totalWaterTiles++;
				}
			}
		}
	}

	private void ProcessLandMassLandGroups()
	{
		// Land groups are only processed for Low and Some water. After that, the land masses must
		// be computed again.
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in this.landMasses)
			{
				landMass.ProcessLandGroups(this.width, this.tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns each tile's occupiers into game objects. Original heights are stored after placement,
	/// so any corner heights changed by resources become the baseline.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				FloorTileLayer topLandLayer = floorTiles[i, j].landLayer;
				
				
				List<TerrainGenOccupier> occupiers = this.tileDatas[i, j].occupiers;
				if (occupiers == null)
				{
					topLandLayer.SetOriginalHeights();
					continue;
				}

				foreach (TerrainGenOccupier occupier in occupiers)
				{
					switch (occupier.typeId)
					{
						case EntityInfo.Type.NATURAL_RESOURCE:
							{
								var genResource = occupier as TerrainGenOccupierNaturalResource;
								NaturalResource rock = Game.instance.CreateNaturalResource(genResource.naturalResourceTypeId, topLandLayer);
								rock.AdjustAmount(genResource.amount);
								var ueshit = ReusableData.GetLayerList();

								// Neighbouring top land layers have their two entrance corners set
								// to the rock's matching upper corners, so the ground meets the
								// resource without a step.
								rock.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(ueshit);

								foreach (FloorTileLayer layer in ueshit)
								{
									var neighbourMainBaseLayerEntranceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(layer.coord - rock.occupierData.mainBaseLayer.coord);
									var mainLayerEntranceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(rock.occupierData.mainBaseLayer.coord - layer.coord);

									layer.SetCoreCornerHeight(mainLayerEntranceCornerIndices[0], rock.occupierData.mainBaseLayer.upperHeightData[neighbourMainBaseLayerEntranceCornerIndices[1]], true, false);
									layer.SetCoreCornerHeight(mainLayerEntranceCornerIndices[1], rock.occupierData.mainBaseLayer.upperHeightData[neighbourMainBaseLayerEntranceCornerIndices[0]], true, false);
								}

								ReusableData.Release(ueshit);
								break;
							}
						case EntityInfo.Type.FLORA:
							{
								// Mine occupiers share the FLORA type with plain flora, so the
								// more specific cast is tried first. Sub-occupier placeholders
								// match neither cast and are skipped.
								var shaftMine = occupier as TerrainGenOccupierMountainMine;
								if (shaftMine != null)
								{
									FloorIntVector2 rotation = shaftMine.rotation;
									
									if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLandLayer, rotation).isSuccess)
									{
										(Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLandLayer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, shaftMine.color, 1f, default(Color)) as MountainNaturalResourceMine).SetNaturalResource(shaftMine.naturalResourceTypeId);
									}
								}
								else
								{
									var flora = occupier as TerrainGenOccupierFlora;
									if (flora != null)
									{
										FloorIntVector2 _rotation = FloorIntVector2.DEFAULT_ROTATION;
										if (Game.instance.IsValidFloraPosition(null, flora.floraTypeId, topLandLayer, _rotation).isSuccess)
										{
											Game.instance.CreateFlora(flora.floraTypeId, topLandLayer, _rotation, new Vector3(flora.offsetX, flora.offsetY, flora.offsetZ), flora.subRotation, flora.scale, flora.color, 0f, default(Color));
										}
									}
								}
								break;
							}
						case EntityInfo.Type.WATER_CONTENT:
							{
								Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, floorTiles[i, j].GetTopWaterLayer());

								break;
							}
						default:
							break;
					}
				}
				topLandLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game)
	{
	}
}
