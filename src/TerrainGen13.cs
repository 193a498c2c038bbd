/*
 * Builds a procedural tile map from a seed. Three layers of Perlin noise give a grid of corner
 * heights, and the tiles are then grouped into land and water masses. Onto per-tile generation
 * records it then places rocks, shore fish shoals, deep-sea water content, surface resource
 * patches, mountain mines, trees, runestones and player start positions as occupiers. Generate
 * fills the shared tileDatas grid and the mass lists that every later step reads, so it must run
 * first. Each step's order matters, because later placements test the occupiers, hasRock,
 * hasMountainMine and isFreeReserved flags that earlier steps set. GenerateEntities, called
 * afterwards on the same instance, turns the stored occupiers into game entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class TerrainGen13 : TerrainGen
{
	/// <summary>
	/// Sized (width+1) by (height+1) so the far corners of the last row and column have samples;
	/// each entry holds four corner heights plus the occupiers, flags and mass ids gathered during
	/// generation.
	/// </summary>
	private TerrainGenTileData[,] tileDatas;
	/// <summary>
	/// Sum of playable tiles over all land masses from the latest CalculateLandMasses pass; used to
	/// weight land mass choice for surface resources and to size runestone counts.
	/// </summary>
	private int totalPlayableTiles;
	/// <summary>
	/// Sum of water tiles over all water masses; zero makes GenerateSeaFishingLocations return
	/// early and feeds the water/land ratio used for shore fish.
	/// </summary>
	private int totalWaterTiles;
	/// <summary>
	/// Chosen from the biome in Generate and used for every rock, mountain flora and mine colour.
	/// </summary>
	private ColourRange currentColourRange;
	/// <summary>
	/// Land mass ids restart from 1 on every CalculateLandMasses pass; a tile with landMassId 0 has
	/// not been grouped yet.
	/// </summary>
	private int currentLandMassId;
	private int currentWaterMassId;
	private Game.Mode gameMode;
	private int width;
	private int height;
	/// <summary>
	/// Written only by ConfirmHeights and read by GenerateEntities; all placement work before that
	/// happens on tileDatas.
	/// </summary>
	private FloorTile[,] floorTiles;
	private MapGenerationSettings settings;
	private int seed;
	/// <summary>
	/// Reseeded per land mass with seed plus mass id, so the first shore rock run length depends
	/// only on those two values.
	/// </summary>
	private XXHash xxHash;
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();
	private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
	private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
	/// <summary>
	/// Reused by GenerateNaturalResources: first it holds the total surface amount per resource,
	/// then it is overwritten with the mountain mine count per resource.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Only STONE gets an entry (1.5), set at the start of GenerateNaturalResources; other
	/// resources fall back to 1.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Widens the upper bound of the mine count roll for STONE and COAL by one.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Base divisor for noise sample coordinates; larger values stretch noise features over more
	/// tiles.
	/// </summary>
	private double perlinScaleFactor = 30.0;

	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;
		this.width = floorData.width;
		this.height = floorData.height;
		this.gameMode = gameMode;

		this.floorTiles = floorData.tiles;
		this.seed = settings.seed;
		// Seeds Unity's global random state so every UnityEngine.Random call in the generation
		// steps follows from settings.seed.
		UnityEngine.Random.InitState(this.seed);
		this.xxHash = new XXHash(settings.seed);

		// Boundaries are rebuilt from the biome on each call; without the clear, a second
		// generation would append to the previous map's list.
		floorData.layerHeightBoundaries.Clear();

        // Find returns null when no biome matches settings.biomeType, which leaves the boundary
        // list empty.
        BiomeDataInfo biomeDataInfo1 = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) =>
        {
            return _biome.biomeId == settings.biomeType;
        });

		if (biomeDataInfo1 != null)
        {
            foreach (TerrainHeightBoundary boundary in biomeDataInfo1.terrainHeightBoundaries)
            {
                TerrainHeightBoundary newBoundary = boundary;

                // Boundaries flagged addSeaHeight are stored relative to sea level, so a height of
                // 5 becomes FloorData.seaLevel + 5.
                if (newBoundary.addSeaHeight)
                {
                    newBoundary.height += FloorData.seaLevel;
                    
                }

                floorData.layerHeightBoundaries.Add(newBoundary);
            }
        }

        // Only the first rock band is used; with no bands the mountain range falls back to 23..28.
        // These are static fields, so they apply to every TerrainGenTileData.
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

        this.tileDatas = new TerrainGenTileData[this.width + 1, this.height + 1];

        // Default and any unlisted biome share ROCK_5.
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

        // Order matters: rocks from the shore pass block resource, tree and start placement, and
        // the start search filters land masses by tree count and stone amount, so it must follow
        // GenerateTrees and GenerateNaturalResources.
        this.GenerateTerrain();

        this.DecorateTerrainAndGenerateFish();

		this.GenerateSeaFishingLocations();

        this.GenerateNaturalResources();
        
		this.GenerateTrees();

		this.GenerateRunestones();

		this.GenerateStartingLocations();

		// Runs last so the final corner heights reach the floor tiles only after all generation
		// steps have finished.
		this.ConfirmHeights();
	}

	private void GenerateTerrain()
	{
		// Defaults used when the active spec has no entry for the chosen water amount type; a
		// higher base height gives more land.
		int baseHeight = 100; 
		float heightFactor = 70f;

		if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null)
		{
			MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightTypeSpec;
			if (CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out waterAmountHeightTypeSpec))
			{
				baseHeight = waterAmountHeightTypeSpec.baseHeight;
				heightFactor = waterAmountHeightTypeSpec.heightRange;
			}
		}

		Debug.LogFormat("baseHeight: {0}", baseHeight);
		Debug.LogFormat("heightFactor: {0}", heightFactor);

        // Every entry is allocated before the height pass, because that pass writes into left and
        // lower neighbours that must already exist.
        for (int x = 0; x < width + 1; x++)
		{
			for (int y = 0; y < height + 1; y++)
			{
				tileDatas[x, y] = new TerrainGenTileData
				{
					coord = new FloorIntVector2(x, y),
					heightData = new int[] { 0, 0, 0, 0 }
				};
			}
		}

		for (int x = 0; x < width + 1; x++)
		{
			for (int y = 0; y < height + 1; y++)
			{
				// Broad layer: sampled at (seed % 10000 + x) / 30 and contributing roughly
				// 0..heightFactor.
				double x2 = (seed % 10000 + x) / perlinScaleFactor;
				double y2 = (seed % 10000 + y) / perlinScaleFactor;
				int heightNoise = Mathf.FloorToInt(Mathf.PerlinNoise((float)x2, (float)y2) * heightFactor);

				// Wider layer at 2.5 times the scale, centred on zero, so it shifts whole regions
				// by up to about plus or minus heightFactor.
				x2 = (seed % 11111 + x) / (perlinScaleFactor * 2.5);
				y2 = (seed % 11111 + y) / (perlinScaleFactor * 2.5);
				int heightDif = Mathf.FloorToInt((Mathf.PerlinNoise((float)x2, (float)y2) - 0.5f) * (heightFactor * 2f));

				// Fine layer at 0.4 times the scale, centred on zero, adding bumps of up to about
				// plus or minus 0.3 * heightFactor.
				x2 = (seed % 9999 + x) / (perlinScaleFactor * 0.4f);
				y2 = (seed % 9999 + y) / (perlinScaleFactor * 0.4f);

				int bumps = Mathf.FloorToInt((Mathf.PerlinNoise((float)x2, (float)y2) - 0.5f) * (heightFactor * 0.6f));

				// Example with baseHeight 100 and heightFactor 70, when all three noise samples
				// are 0.5: 100 + 35 + 0 + 0 = 135.
				int height = baseHeight + heightNoise + bumps + heightDif;

				int seaLevel = FloorData.seaLevel;
				int lowMax = 130;
				int lowMin = 60;

				// Height above sea level is rescaled so 60 units above sea maps to 130; 30 units
				// above lands halfway between sea level and 130. Heights at or below sea level
				// pass through unchanged.
				if (height > seaLevel)
				{
					float heightPercentage = (height - seaLevel) / (float)lowMin; 
					
					height = Mathf.FloorToInt(seaLevel + (lowMax - seaLevel) * heightPercentage);
				}

				// Steepens peaks: the part above 115 is added three more times, so 120 becomes 120
				// + 15 = 135.
				if(height > 115)
				{
					height += Mathf.FloorToInt((height - 115) * 3f);
				}

				// Each sample at (x, y) is a shared corner: it is corner 2 of tile (x, y), corner
				// 3 of tile (x-1, y), corner 0 of tile (x, y-1) and corner 1 of tile (x-1, y-1).
				// Neighbouring tiles therefore agree on shared corner heights.
				tileDatas[x, y].heightData[2] = height;

				if (x > 0)
				{
					tileDatas[x - 1, y].heightData[3] = height;
				}

				if (y > 0)
				{
					tileDatas[x, y - 1].heightData[0] = height;
				}

				if (x > 0 && y > 0)
				{
					tileDatas[x - 1, y - 1].heightData[1] = height;
				}
			}
		}

		// First grouping pass so land groups can be processed per mass. The second pass, with
		// count 1, resets every mass id in the scanned range and regroups, so the masses reflect
		// whatever ProcessLandMassLandGroups changed.
		this.CalculateLandMasses(0);

		this.ProcessLandMassLandGroups();

		this.CalculateLandMasses(1);

		// Same scan range as CalculateLandMasses: columns 1..width-1 and rows 0..height-1.
		for (int x = 1; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				tileDatas[x, y].ProcessLowHeight();
			}
		}

		int shoreTilesCount = 0;

		foreach (TerrainGenLandMass lm in landMasses)
		{
			shoreTilesCount += lm.shoreTiles.Count;

			// Each land mass is finalised only after the last regrouping pass, because the earlier
			// pass's masses are discarded.
			lm.Finalise();
		}
	}

	private void DecorateTerrainAndGenerateFish()
	{
		// Fraction of the map that is water, e.g. 4000 water tiles on a 100 by 100 map gives 0.4;
		// it scales how many shore tiles earn fish.
		float waterLandRatio = totalWaterTiles / (float)(width * height);

		// A default spec is used when the active spec lacks the chosen fish amount type.
		MapGenerationSpec.FishAmountTypeSpec fishAmountSpec = new MapGenerationSpec.FishAmountTypeSpec();

		if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
		{
			if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
			{
				fishAmountSpec = foundSpec;
			}
		}

		foreach (TerrainGenLandMass lm in landMasses)
		{
			// Only land masses with more shore tiles than shoreLimit get shore rocks and fish; the
			// mountain rock pass below runs for every mass.
			if (lm.shoreTiles.Count > fishAmountSpec.shoreLimit)
            {
				// Run-length multiplier clamped to 1..5, e.g. 300 shore tiles with a multiplier of
				// 0.01 gives 3.
				int rockMod = Mathf.RoundToInt(lm.shoreTiles.Count * fishAmountSpec.shoreTileMultiplier);

				if(rockMod > 5)
                {
					rockMod = 5;
				}

				if (rockMod < 1)
                {
					rockMod = 1;
				}

				int fishCount = UnityEngine.Random.Range(fishAmountSpec.fishAllocationMinAmount, fishAmountSpec.fishAllocationMaxAmount);

				// The inner floor is taken first, so a mass needs at least 80 * waterLandRatio
				// shore tiles to get any fish. With 160 shore tiles and ratio 0.5 the factor is
				// floor(4) = 4, and the rolled count is multiplied by 4.
				fishCount = Mathf.FloorToInt(fishCount * Mathf.FloorToInt(lm.shoreTiles.Count / (80f * waterLandRatio)));

				this.xxHash.SetSeed(this.seed + lm.id);

				// Counts down the tiles left in the current run. The walk alternates rock runs and
				// gap runs, starting with rocks.
				int safetyIndex = this.xxHash.Range(20 * rockMod, 30 * rockMod);

				int shoalCount = 0;

				int shoalSizePlaceCount = 0;

				int count = 0;

				bool doRock = true;

				// Walks the shore tiles from the end. count is the number of tiles walked in the
				// current run and resets at each run switch.
				for (int i = lm.shoreTiles.Count - 1; i >= 0; i--)
				{
					count++;

					if (doRock)
					{
                        TerrainGenTileData shoreTileData = lm.shoreTiles[i];

                        // Rocks cover a 2 by 2 block starting at the shore tile. The extra row and
                        // column in tileDatas keep the +1 indices in range for tiles inside the
                        // map.
                        shoreTileData.hasRock = true;

                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y].hasRock = true;
                        tileDatas[shoreTileData.coord.x, shoreTileData.coord.y + 1].hasRock = true;
                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y + 1].hasRock = true;

                        shoreTileData.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
						});
					}
					else
					{
						// In a gap run a shoal is drawn when the walked count reaches shoalCount.
						// fishCount is passed by reference, so the draw can use it up, and
						// shoalCount then moves ahead by a random offset for the next shoal.
						if (shoalCount == count)
						{
							FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, shoalSizePlaceCount, ref fishCount, lm, tileDatas, lm.shoreTiles[i], WaterContentID.ROCK_FISH);

							shoalCount += UnityEngine.Random.Range(fishAmountSpec.shoalStartOffsetMinAmount, fishAmountSpec.shoalStartOffsetMaxAmount);
						}
					}

					safetyIndex--;

					// At the end of a run the mode flips: rock runs last 20..49 times rockMod
					// tiles and gap runs 15..39 times rockMod.
					if (safetyIndex == 0)
					{
						count = 0;
						doRock = !doRock;

						if (doRock)
						{
							safetyIndex = UnityEngine.Random.Range(20 * rockMod, 50 * rockMod);
						}
						else
						{
							safetyIndex = UnityEngine.Random.Range(15 * rockMod, 40 * rockMod);

							if (fishCount > 0)
							{
								shoalSizePlaceCount = UnityEngine.Random.Range(fishAmountSpec.shoalSizeMinAmount, fishAmountSpec.shoalSizeMaxAmount);

								// Keeps the first shoal at least 6 tiles from both ends of the
								// gap, or of the remaining tiles if fewer. With a gap of 60, 100
								// tiles left and a multiplier of 0.5, high is 54 and the start is
								// rolled in 6..29. When no room remains, the shoal size is zeroed.
								int low = 6;
								int high = Mathf.Min(safetyIndex, i) - 6;

								if (low < high)
								{
									shoalCount = UnityEngine.Random.Range(low, low + Mathf.RoundToInt((high- low) * fishAmountSpec.shoalStartOffsetMultiplier));
								}
								else
                                {
									shoalSizePlaceCount = 0;
                                }
							}
						}
					}
				}
            }

            // Every mountain tile gets a tall rock flora and marks the same 2 by 2 rock block as
            // shore rocks.
            foreach (TerrainGenTileData mountainTile in lm.mountainTiles)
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
	}

	private void GenerateSeaFishingLocations()
	{
		// Deep-sea content is placed only when the codex has an available Fishing_Station
		// building.
		bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists(buildingInfo =>
		{
			return buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable;
		});

		Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

		if (!hasFishingStation)
        {
			return;
        }

		if (totalWaterTiles == 0)
		{
			return;
		}

		List<TerrainGenWaterContentSpec> waterContentSpecList = new List<TerrainGenWaterContentSpec>();

		MapGenerationSpec.FishAmountTypeSpec fishAmountSpec = new MapGenerationSpec.FishAmountTypeSpec();

		if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
		{
			if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
			{
				fishAmountSpec = foundSpec;
			}
		}

		// Each content type in the spec gets a random amount between its min and max.
		if (fishAmountSpec.deepSeaWaterContentMinMaxDict != null)
		{
			foreach (var keyPair in fishAmountSpec.deepSeaWaterContentMinMaxDict)
			{
				waterContentSpecList.Add(new TerrainGenWaterContentSpec
				{
					waterContentTypeId = keyPair.Key,
					amount = UnityEngine.Random.Range(keyPair.Value.min, keyPair.Value.max)
				});
			}
		}

		if (waterContentSpecList.Count == 0)
		{
			return;
		}

		List<TerrainGenWaterMassWeighting> waterMassWeightings = new List<TerrainGenWaterMassWeighting>();

		// Only water masses with at least 10 deep-sea tiles take part, each weighted by its
		// deep-sea tile count.
		foreach (TerrainGenWaterMass waterMass in waterMasses)
		{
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

		foreach (TerrainGenWaterContentSpec spec in waterContentSpecList)
		{
			WaterContentInfo waterContentInfo = spec.waterContentTypeId.ToInfo();

			// At most 30 water mass picks per content type, each trying up to 30 random deep-sea
			// tiles, so part of the amount can go unplaced.
			int count = 30;

			while (spec.amount > 0 && count-- > 0)
			{
				TerrainGenWaterMassWeighting weighting = waterMassWeightings.GetWeightingEntry();

				int inner = 30;

				while (inner-- > 0)
				{

					int rndWaterTileIndex = UnityEngine.Random.Range(0, weighting.waterMass.deepSeaTiles.Count);

					TerrainGenTileData deepSeaTileData = weighting.waterMass.deepSeaTiles[rndWaterTileIndex];

					if (deepSeaTileData.occupiers != null && deepSeaTileData.occupiers.Count > 0)
					{
						continue;
					}

					// Spacing rule: the tile is rejected if any tile 2 or 4 steps away, in any
					// direction of allDirections, already has occupiers.
					bool hasNearWaterTileContent = false;

					foreach (FloorIntVector2 dir in FloorIntVector2.allDirections)
					{
						FloorIntVector2 otherCoord = deepSeaTileData.coord + (dir * 2);

						TerrainGenTileData otherTileData;

						if (TryGetTileData(otherCoord, out otherTileData) && otherTileData.occupiers != null && otherTileData.occupiers.Count > 0)
						{
							hasNearWaterTileContent = true;
							break;
						}

						otherCoord = deepSeaTileData.coord + (dir * 4);

						if (TryGetTileData(otherCoord, out otherTileData) && otherTileData.occupiers != null && otherTileData.occupiers.Count > 0)
						{
							hasNearWaterTileContent = true;
							break;
						}
					}

					if (hasNearWaterTileContent)
                    {
						continue;
                    }

					FloorIntVector2 rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];

					TerrainGenOccupierWaterContent terrainGenWaterContent = new TerrainGenOccupierWaterContent
					{
						coord = deepSeaTileData.coord,
						rotation = rotation,
						waterContentTypeId = spec.waterContentTypeId,
					};

					bool isValid = true;

					// The rotated footprint only has to fit inside the map; apart from the anchor
					// tile, occupancy is not checked here.
					foreach (WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets)
					{
						FloorIntVector2 csCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());

						FloorIntVector2 checkCoord = deepSeaTileData.coord + csCoord;

                        if (checkCoord.x < 0 || checkCoord.x >= width 
							|| checkCoord.y < 0 || checkCoord.y >= height)
                        {
							isValid = false;
							break;
                        }
					}

                    if (!isValid)
                    {
						continue;
					}

					// The anchor holds the real occupier and each footprint tile gets a
					// sub-occupier marker, so later checks on occupiers see those tiles as taken.
					deepSeaTileData.AddOccupier(terrainGenWaterContent);

					foreach (WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets)
					{
						FloorIntVector2 csCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
						FloorIntVector2 tileCoord = deepSeaTileData.coord + csCoord;

						TerrainGenTileData tileData = tileDatas[tileCoord.x, tileCoord.y];

						tileData.AddOccupier(new TerrainGenOccupierSubOccupier());
					}

					spec.amount--;

					break;
				}
			}
		}
	}

	private void GenerateNaturalResources()
	{
		// Defaults used when the amount type is none of Few, Medium or Plenty.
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

		if (landMasses.Count == 0)
        {
			return;
        }

		// Stone gets 1.5 times the range, so the default range becomes 300..524.
		naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;

		foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float multiplier = 1f;

			float dictMultiplier;

            if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out dictMultiplier))
            {
				multiplier = dictMultiplier;
			}

			naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(minAmount * multiplier), Mathf.FloorToInt(maxAmount * multiplier));
		}

		// Surface patches: each resource gets up to 100 attempts to spend its total amount.
		foreach (KeyValuePair<NaturalResourceID, int> m1 in naturalResourceAmountDict)
		{
			int amount = m1.Value;
			int masterCount = 100;

			while (amount > 0 && masterCount-- > 0)
			{
				// Picks a land mass weighted by playable tiles, using a random index and
				// cumulative sums. With masses of 100 and 300 tiles, index 250 passes the first
				// sum of 100 and lands in the second, whose sum is 400.
				int allPlayableTilesCount = UnityEngine.Random.Range(0, totalPlayableTiles);
				TerrainGenLandMass landMass = null;

				int totalPlayableTiles2 = 0;

				foreach (TerrainGenLandMass lm in landMasses)
				{
					totalPlayableTiles2 += lm.totalPlayableTiles;

					if (allPlayableTilesCount < totalPlayableTiles2)
					{
						landMass = lm;
						break;
					}
				}

				if (landMass != null)
				{
					// Masses with 30 or fewer land tiles are skipped, but the attempt still counts
					// against masterCount.
					if (landMass.landTiles.Count > 30)
					{
						int placeAmount = UnityEngine.Random.Range(20, 80);

						// Larger masses get bigger patches: 450 land tiles gives ceil(2.25) = 3,
						// so the patch size is 60..237, capped at the amount left.
						int modifier = Mathf.CeilToInt(Mathf.Min(4f, landMass.landTiles.Count / 200f));

						placeAmount *= modifier;

						if (placeAmount > amount)
						{
							placeAmount = amount;
						}

						TerrainGenTileData tileData = null;

						bool found = false;

						int safety = 20;

						// Up to 20 random tiles are tried for an unoccupied tile whose corners are
						// all above 94 but not all above 115.
						while (!found && safety-- > 0)
						{
							tileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

							if (tileData.occupiers == null && tileData.IsAllAboveHeight(94) && !tileData.IsAllAboveHeight(115))
							{
								found = true;
							}
						}

						if (tileData != null)
						{
							TerrainGenSurfaceNaturalResourceGroup surfaceGroup = new TerrainGenSurfaceNaturalResourceGroup
							{
								naturalResourceTypeId = m1.Key,
								amount = 0,
								naturalResources = new List<TerrainGenOccupierNaturalResource>()
							};

							// amount is passed by reference so the draw reduces the remaining
							// total. An empty group is dropped instead of being added to the mass.
							FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, surfaceGroup, placeAmount, ref amount, landMass, tileDatas, tileData);

							if (surfaceGroup.amount > 0)
							{
								surfaceGroup.Complete();
								landMass.AddNaturalResourceGroup(surfaceGroup);
							}
						}
					}
				}
			}
		}

		// Mountain mine phase: mine counts per resource replace the surface amounts in the same
		// dictionary. Unlisted amount types give zero mines.
		int minFieldAmount = 0;
		int maxFieldAmount = 0;

		switch (settings.naturalResourceAmountType)
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minFieldAmount = 1;
				maxFieldAmount = 1;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minFieldAmount = 2;
				maxFieldAmount = 2;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minFieldAmount = 3;
				maxFieldAmount = 4;
				break;
		}

		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

		foreach (NaturalResourceID naturalResourceType1 in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			int extraCount;

			naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceType1, out extraCount);

			// Unity's integer Range excludes its max and returns min when both are equal. Under
			// Plenty, stone and coal roll 3 or 4 while the rest get 3; under Medium, every
			// resource gets 2.
			naturalResourceAmountDict[naturalResourceType1] = UnityEngine.Random.Range(minFieldAmount, maxFieldAmount + extraCount);
		}

		FloraInfo naturalResourceMineFloraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

		// Offsets rotated by the shaft direction. The first set, in front of the mine, gets tall
		// rocks. The second set must be free dry land and is then reserved. The third is a strip
		// at x = -3 that must be clear, or else its mirror at x = +3.
		List<FloorIntVector2> shaftDirectionCoords = new List<FloorIntVector2> {	new FloorIntVector2(0, 1), new FloorIntVector2(-1, 1), new FloorIntVector2(1, 1),
																					new FloorIntVector2(0, 2), new FloorIntVector2(-1, 2), new FloorIntVector2(1, 2) };

		List<FloorIntVector2> shaftAvailableCoords = new List<FloorIntVector2> {	new FloorIntVector2(0, -2), new FloorIntVector2(-1, -2), new FloorIntVector2(-2, -2),
																					new FloorIntVector2(1, -2), new FloorIntVector2(2, -2), new FloorIntVector2(0, -3),
																					new FloorIntVector2(-2, -3), new FloorIntVector2(-1, -3), new FloorIntVector2(1, -3),
																					new FloorIntVector2(2, -3), new FloorIntVector2(0, -4), new FloorIntVector2(-1, -4), new FloorIntVector2(1, -4) };

		List<FloorIntVector2> shaftReservedCoords = new List<FloorIntVector2> { new FloorIntVector2(-3, -1), new FloorIntVector2(-3, -2), new FloorIntVector2(-3, -3), new FloorIntVector2(-3, -4) };

		// The tall rock footprint is used to decide whether a rock fits in front of the shaft.
		List<BuildingBaseOffset> treeBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

		foreach (KeyValuePair<NaturalResourceID, int> m1 in naturalResourceAmountDict)
		{
			int amount = m1.Value;
			int masterCount = 100;

			while (amount > 0 && masterCount-- > 0)
			{
				// Unlike the surface phase, the land mass is chosen uniformly here.
				int rndLandMassIndex = UnityEngine.Random.Range(0, landMasses.Count);

				TerrainGenLandMass landMass = landMasses[rndLandMassIndex];

				// Each mine already on the mass raises the size requirement by 60, so a mass with
				// 2 mines needs more than 200 land tiles.
				int minPlayableTileCount = 80;

				if (landMass.shaftMineDict != null)
				{
					minPlayableTileCount += (landMass.shaftMineDict.Count * 60);
				}

				if (landMass.landTiles.Count > minPlayableTileCount)
				{
					bool found = false;

					int attemptCount = 20;

					while (!found && attemptCount-- > 0)
					{
						TerrainGenTileData mineTileDataCheck = null;

                        FloorIntVector2 shaftDirection = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or when the mass has no mountain tiles, a random playable
                        // tile is used, preferring an unoccupied one over up to 11 tries. Its
                        // shaft direction is random.
                        if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
                        {
                            int safety = 10;

                            do
                            {
                                mineTileDataCheck = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                                if (mineTileDataCheck.occupiers == null)
                                {
                                    break;
                                }
                            }
                            while (safety-- > 0);

                            shaftDirection = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        }
                        else
                        {
                            // Otherwise a mountain tile that is not wholly above 113 is chosen,
                            // and the mine site is the first tile two steps away that sits between
                            // 93 and 115 without rock. Its direction becomes the shaft direction.
                            TerrainGenTileData mountainTileData = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];

                            if (mountainTileData.IsAllAboveHeight(113))
                            {
                                // Skipping a too-high mountain tile still uses one of the 20
                                // attempts.
                                continue;
                            }

                            foreach (FloorIntVector2 coord in FloorIntVector2.directions)
                            {
                                FloorIntVector2 checkCoord = mountainTileData.coord + (coord * 2);

                                if (checkCoord.x < 0 || checkCoord.y < 0
                                    || checkCoord.x >= width || checkCoord.y >= height)
                                {
                                    continue;
                                }

                                TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];

                                if (checkTileData.IsAllAboveHeight(93) && !checkTileData.IsAllAboveHeight(115) && !checkTileData.hasRock)
                                {
                                    shaftDirection = coord;
                                    mineTileDataCheck = tileDatas[checkCoord.x, checkCoord.y];
                                    break;
                                }
                            }
                        }

                        if (mineTileDataCheck != null)
                        {

							// Tries the 3 by 3 cells around the candidate, from (+1, +1) down to
							// (-1, -1). A failed bounds or rock check abandons the rest of that
							// column only, and the first cell that passes every check becomes the
							// mine.
							for (int x = 1; x >= -1; x--)
							{
								for (int y = 1; y >= -1; y--)
								{
									FloorIntVector2 mineCheckCoord = new FloorIntVector2(mineTileDataCheck.coord.x + x, mineTileDataCheck.coord.y + y);

									if (mineCheckCoord.x < 0 || mineCheckCoord.y < 0
										|| mineCheckCoord.x >= width || mineCheckCoord.y >= height)
									{
										found = false;
										break;
									}

									TerrainGenTileData mineTileData = tileDatas[mineCheckCoord.x, mineCheckCoord.y];

									// The tile two steps along the shaft from the cell must be in
									// the map and free of rock.
									FloorIntVector2 shaftCheckCoord = mineTileData.coord + (shaftDirection * 2);

									if (shaftCheckCoord.x < 0 || shaftCheckCoord.y < 0
										|| shaftCheckCoord.x >= width || shaftCheckCoord.y >= height)
									{
										found = false;
										break;
									}

									if (tileDatas[shaftCheckCoord.x, shaftCheckCoord.y].hasRock)
                                    {
										found = false;
										break;
									}

									found = true;

									// Each rotated mine footprint tile must be inside the map,
									// unoccupied, not part of another mine, above sea level and
									// not reserved by another mine.
									foreach (BuildingBaseOffset baseOffset in naturalResourceMineFloraInfo.baseOffsets)
									{
										FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, shaftDirection.ToRotationInt());

										FloorIntVector2 mineBaseCheckCoord = mineTileData.coord + rotatedBaseOffsetCoord;

										if (mineBaseCheckCoord.x < 0 || mineBaseCheckCoord.y < 0
										|| mineBaseCheckCoord.x >= width || mineBaseCheckCoord.y >= height)
										{
											found = false;
											break;
										}

										TerrainGenTileData mineBaseTileData = tileDatas[mineBaseCheckCoord.x, mineBaseCheckCoord.y];

										if (mineBaseTileData.occupiers != null)
										{
											found = false;
											break;
										}

										if (mineBaseTileData.hasMountainMine)
										{
											found = false;
											break;
										}

										if (mineBaseTileData.IsBelowSeaLevel())
										{
											found = false;
											break;
										}

										if(mineBaseTileData.isFreeReserved)
                                        {
											found = false;
											break;
										}
									}

									if (found)
									{
										// The area behind the mine must be dry, rock-free,
										// mine-free and not already reserved, because it is
										// reserved for this mine once placed.
										foreach (FloorIntVector2 availableCoord in shaftAvailableCoords)
										{
											FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(availableCoord, shaftDirection.ToRotationInt());

											FloorIntVector2 shaftAvailableCheckCoord = mineTileData.coord + rotatedBaseOffsetCoord;

											if (shaftAvailableCheckCoord.x < 0 || shaftAvailableCheckCoord.y < 0
									         || shaftAvailableCheckCoord.x >= width || shaftAvailableCheckCoord.y >= height)
											{
												found = false;
												break;
											}

											TerrainGenTileData shaftAvailableTileData = tileDatas[shaftAvailableCheckCoord.x, shaftAvailableCheckCoord.y];

											if (shaftAvailableTileData.IsBelowSeaLevel())
											{
												found = false;
												break;
											}

											if (shaftAvailableTileData.hasRock)
											{
												found = false;
												break;
											}

											if (shaftAvailableTileData.hasMountainMine)
											{
												found = false;
												break;
											}

											if (shaftAvailableTileData.isFreeReserved)
											{
												found = false;
												break;
											}
										}
									}

									if (found)
                                    {
										// The side strip on the left is checked first. If it
										// fails, the strip is mirrored to the right, and found
										// then reflects only the mirrored check.
										foreach (FloorIntVector2 reservedCoord in shaftReservedCoords)
										{
											FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(reservedCoord, shaftDirection.ToRotationInt());

											FloorIntVector2 shaftReservedCheckCoord = mineTileData.coord + rotatedBaseOffsetCoord;

											if (shaftReservedCheckCoord.x < 0 || shaftReservedCheckCoord.y < 0
									         || shaftReservedCheckCoord.x >= width || shaftReservedCheckCoord.y >= height)
											{
												found = false;
												break;
											}

											TerrainGenTileData reservedTileData = tileDatas[shaftReservedCheckCoord.x, shaftReservedCheckCoord.y];

											if (reservedTileData.IsBelowSeaLevel())
											{
												found = false;
												break;
											}

											if (reservedTileData.hasRock)
											{
												found = false;
												break;
											}

											if (reservedTileData.hasMountainMine)
											{
												found = false;
												break;
											}
										}

										if(!found)
                                        {

											found = true;

											foreach (FloorIntVector2 reservedCoord in shaftReservedCoords)
											{
												FloorIntVector2 reversedCoord = reservedCoord;

												reversedCoord.x = -reversedCoord.x;

												FloorIntVector2 rotatedReversedCoord = FloorIntVector2.Rotate(reversedCoord, shaftDirection.ToRotationInt());

												FloorIntVector2 shaftReservedCheckCoord = mineTileData.coord + rotatedReversedCoord;

												if (shaftReservedCheckCoord.x < 0 || shaftReservedCheckCoord.y < 0
													|| shaftReservedCheckCoord.x >= width || shaftReservedCheckCoord.y >= height)
												{
													found = false;
													break;
												}

												TerrainGenTileData reservedTileData = tileDatas[shaftReservedCheckCoord.x, shaftReservedCheckCoord.y];

												if (reservedTileData.IsBelowSeaLevel())
												{
													found = false;
													break;
												}

												if (reservedTileData.hasRock)
												{
													found = false;
													break;
												}

												if (reservedTileData.hasMountainMine)
												{
													found = false;
													break;
												}
											}
										}
									}

									if (found)
                                    {
										// Commit: the mine occupier goes on the chosen cell and
										// each footprint tile gets a sub-occupier and the
										// hasMountainMine flag.
										mineTileData.AddOccupier(new TerrainGenOccupierMountainMine
										{
											naturalResourceTypeId = m1.Key,
											coord = mineTileData.coord,
											rotation = shaftDirection,
											color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
										});

										foreach (BuildingBaseOffset baseOffset in naturalResourceMineFloraInfo.baseOffsets)
										{
											FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, shaftDirection.ToRotationInt());

											FloorIntVector2 mineBaseCheckCoord = mineTileData.coord + rotatedBaseOffsetCoord;

											TerrainGenTileData mineBaseTileData = tileDatas[mineBaseCheckCoord.x, mineBaseCheckCoord.y];

											mineBaseTileData.AddOccupier(new TerrainGenOccupierSubOccupier());

											mineBaseTileData.hasMountainMine = true;
										}

										foreach (FloorIntVector2 availableCoord in shaftAvailableCoords)
										{
											FloorIntVector2 rotatedAvailableCoord = FloorIntVector2.Rotate(availableCoord, shaftDirection.ToRotationInt());

											FloorIntVector2 availableCheckCoord = mineTileData.coord + rotatedAvailableCoord;

											if (availableCheckCoord.x >= 0 && availableCheckCoord.y >= 0
												&& availableCheckCoord.x < width && availableCheckCoord.y < height)
											{
												tileDatas[availableCheckCoord.x, availableCheckCoord.y].isFreeReserved = true;
											}
										}

										// One mine placed for this resource; the remaining count
										// drives the outer while loop.
										amount--;

										// Tiles in front of the shaft are cleared, then given a
										// tall rock unless its footprint would leave the map,
										// touch a natural resource occupier or overlap a reserved
										// tile.
										foreach (FloorIntVector2 availableCoord in shaftDirectionCoords)
										{
											FloorIntVector2 rotatedAvailableCoord = FloorIntVector2.Rotate(availableCoord, shaftDirection.ToRotationInt());

											FloorIntVector2 available = mineTileData.coord + rotatedAvailableCoord;

											if (available.x >= 0 && available.y >= 0
												&& available.x < width && available.y < height)
											{
												TerrainGenTileData availableTileData = tileDatas[available.x, available.y];
												availableTileData.occupiers = null;

												bool hasTree = true;

												foreach (BuildingBaseOffset baseOffset in treeBaseOffsets)
												{
													FloorIntVector2 treeBaseOffsetCoord = new FloorIntVector2(available.x + baseOffset.coord.x, available.y + baseOffset.coord.y);

													if (tileDatas[treeBaseOffsetCoord.x, treeBaseOffsetCoord.y].occupiers != null)
													{
														foreach (TerrainGenOccupier occupier in tileDatas[treeBaseOffsetCoord.x, treeBaseOffsetCoord.y].occupiers)
														{
															if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
															{
																hasTree = false;
																break;
															}
														}
													}

													if (treeBaseOffsetCoord.x < 0 || treeBaseOffsetCoord.y < 0
														|| treeBaseOffsetCoord.x >= width || treeBaseOffsetCoord.y >= height)
													{
														hasTree = false;
														break;
													}

													if (tileDatas[treeBaseOffsetCoord.x, treeBaseOffsetCoord.y].isFreeReserved)
													{
														hasTree = false;
														break;
													}
												}

												if (hasTree)
												{
													availableTileData.AddOccupier(new TerrainGenOccupierFlora
													{
														floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
														offsetZ = UnityEngine.Random.Range(-20f, -30f),
														subRotation = UnityEngine.Random.Range(0f, 360f),
														color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
													});
												}
											}
										}

										// Recorded on the land mass, which raises the size
										// threshold for further mines there.
										landMass.AddShaftMine(m1.Key);

										// The reserved area behind the mine loses whatever
										// occupiers it had, such as surface resource patches from
										// the first phase.
										foreach (FloorIntVector2 availableCoord in shaftAvailableCoords)
										{
											FloorIntVector2 rotatedAvailableCoord = FloorIntVector2.Rotate(availableCoord, shaftDirection.ToRotationInt());

											FloorIntVector2 availableCheckCoord = mineTileData.coord + rotatedAvailableCoord;

											tileDatas[availableCheckCoord.x, availableCheckCoord.y].occupiers = null;
										}

										// Ends the cell search. found stays true, which also ends
										// the attempt loop, so each masterCount iteration places
										// at most one mine.
										break;
									}
								}

								if (found)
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
		int treeCount = 0;

		foreach (TerrainGenLandMass lm1 in landMasses)
		{
			// Only masses with more than 50 playable tiles get trees.
			if (lm1.playableTiles.Count > 50)
			{
				int envI = 0;

				// The target count is a fraction of playable tiles set by biome and tree amount,
				// e.g. Default and Medium with 400 tiles gives 120. Snow or Desert with an
				// unlisted amount type gives 0.
				switch (settings.biomeType)
				{
					case BiomeId.Snow:
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.1f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.4f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.7f);
								break;
						}
						break;
					case BiomeId.Desert:
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.02f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.1f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.3f);
								break;
						}
						break;
					case BiomeId.Default:
						switch (settings.treeAmountType)
						{
							case MapGenerationSettings.TreeAmountType.Few:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.05f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.3f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.5f);
								break;
							default:
								envI = Mathf.FloorToInt(lm1.playableTiles.Count * 0.2f);
								break;
						}
						break;
				}

				int totalTiles = lm1.playableTiles.Count;

				int den2 = 100;

				// Up to 100 clusters per mass. den2 also offsets the noise samples, so each
				// cluster sees a different mask.
				while (envI > 0 && den2-- > 0)
				{
					TerrainGenTileData tileData = lm1.playableTiles[UnityEngine.Random.Range(0, lm1.playableTiles.Count)];

                    if (tileData.occupiers != null)
                    {
						if (tileData.occupiers.Count != 0)
						{
							continue;
						}
					}

					// Minimum corner height for trees is 91..94. Masses under 300 tiles use 94,
					// keeping trees off low ground.
					int heightMod = UnityEngine.Random.Range(91, 95);

					if (totalTiles < 300)
					{
						heightMod = 94;
					}

					int count;
					float noiseOffset;

					switch (settings.biomeType)
					{
						case BiomeId.Snow:
							count = UnityEngine.Random.Range(8, 30);
							noiseOffset = UnityEngine.Random.Range(0f, 0.6f);
							break;
						case BiomeId.Desert:
							count = UnityEngine.Random.Range(4, 8);
							noiseOffset = UnityEngine.Random.Range(0.4f, 0.9f);
							break;
						default:
							// Cluster radius is half of count. Larger counts spread a cluster
							// wider, and noiseOffset sets how much of it survives the noise mask.
							count = UnityEngine.Random.Range(6, 24);
							noiseOffset = UnityEngine.Random.Range(0f, 0.8f);
							break;
					}

					FloraID floraTypeId = FloraID.CYPRESS_TREE;

					if(UnityEngine.Random.Range(0f, 1f) < 0.4f)
                    {
						floraTypeId = FloraID.FIR_TREE;
                    }

                    // Only tiles strictly closer than count / 2 to the centre are planted, e.g.
                    // count 10 gives a radius under 5.
                    for (int x = -count; x <= count; x++)
					{
						for (int y = -count; y <= count; y++)
						{
							FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y);
							
							if (FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y)) >= count / 2f )
							{
								continue;
							}

							if (coord.x < 0 || coord.y < 0
								|| coord.x >= width || coord.y >= height)
							{
								continue;
							}

							TerrainGenTileData treeTileData = tileDatas[coord.x, coord.y];

							if (treeTileData.IsBelowSeaLevel())
							{
								continue;
							}

							if (!treeTileData.IsAllAboveHeight(heightMod))
							{
								continue;
							}
							else if (treeTileData.IsAllAboveHeight(115))
							{
								continue;
							}

							if (treeTileData.hasRock)
							{
								continue;
							}

							double x2 = (seed % 8888 + coord.x + den2) / (perlinScaleFactor * 0.2f);
							double y2 = (seed % 8888 + coord.y + den2) / (perlinScaleFactor * 0.2f);

							// Noise mask: a tile is planted only when the noise is at or below
							// noiseOffset, so higher offsets give denser clusters.
							if (Mathf.PerlinNoise((float)x2, (float)y2) > noiseOffset)
							{
								continue;
							}

							// Snow plants firs and Desert plants palms. Default keeps the
							// cluster's cypress or fir but uses palms on tiles not wholly above
							// sea level + 4, or on masses under 160 tiles.
							switch (settings.biomeType)
							{
								case BiomeId.Snow:
									floraTypeId = FloraID.FIR_TREE;
									break;
								case BiomeId.Desert:
									floraTypeId = FloraID.PALM_TREE;
									break;
								default:
									if (!treeTileData.IsAllAboveHeight(FloorData.seaLevel + 4) || totalTiles < 160)
									{
										floraTypeId = FloraID.PALM_TREE;
									}
									break;
							}

							// The target is checked only between clusters, so the last cluster can
							// go past it.
							envI--;
							treeCount++;
							lm1.treeCount++;

							treeTileData.AddOccupier(new TerrainGenOccupierFlora
							{
								floraTypeId = floraTypeId,
								scale = UnityEngine.Random.Range(0.8f, 1.4f),
								subRotation = UnityEngine.Random.Range(0, 360),
								offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
								offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
								color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(this.seed + treeCount)
							});
						}
					}
				}
			}
		}
	}

	private void GenerateRunestones()
	{
		if (landMasses.Count == 0)
		{
			return;
		}

        // No runestones for the None setting, when there are no land masses, or when the active
        // spec lacks the chosen type.
        if (settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None)
        {
			return;
		}

		int smallAmount = 0;

		int largeAmount = 5;

		MapGenerationSpec.RunestoneAmountTypeSpec runestoneAmountSpec;

		if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null
			&& CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out runestoneAmountSpec))
		{
			int smallRunestoneFactor = UnityEngine.Random.Range(runestoneAmountSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountSpec.playableTilesForSmallRunestoneMaxAmount);
			int largeRunestoneFactor = UnityEngine.Random.Range(runestoneAmountSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountSpec.playableTilesForLargeRunestoneMaxAmount);

			// Counts come from playable tiles per runestone, e.g. 6000 playable tiles with a
			// factor of 1500 gives 4.
			smallAmount = Mathf.FloorToInt(totalPlayableTiles / (float)smallRunestoneFactor);
			largeAmount = Mathf.FloorToInt(totalPlayableTiles / (float)largeRunestoneFactor);
		}
		else
        {
			return;
        }

		FloraInfo smallRunestoneFloraInfo = FloraID.Small_Runestone.ToInfo();

		while (smallAmount-- > 0)
		{
			int safety = 20;

			while (safety-- > 0)
			{
				// Drawn from all playable tiles on every mass. Up to 20 tries per stone, and the
				// anchor tile must have no occupiers.
				TerrainGenTileData rndTileData = this.allPlayableTiles[UnityEngine.Random.Range(0, this.allPlayableTiles.Count)];

				if (rndTileData.occupiers != null)
				{
					continue;
				}

				bool isValid = true;

				foreach (var buildingBaseOffset in smallRunestoneFloraInfo.baseOffsets)
				{
					FloorIntVector2 checkCoord = rndTileData.coord + buildingBaseOffset.coord;

					if (checkCoord.x < 0 || checkCoord.x >= this.width || checkCoord.y < 0 || checkCoord.y >= this.height)
					{
						isValid = false;
						break;
					}
				}

				if (!isValid)
                {
					continue;
				}

				// Footprint tiles lose any occupiers they had, so a runestone replaces trees or
				// resources under it.
				foreach (var buildingBaseOffset in smallRunestoneFloraInfo.baseOffsets)
				{
					FloorIntVector2 checkCoord = rndTileData.coord + buildingBaseOffset.coord;

					tileDatas[checkCoord.x, checkCoord.y].occupiers = null;
				}

				rndTileData.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.Small_Runestone,
					subRotation = UnityEngine.Random.Range(0, 360)
				});

				break;
			}
		}

		FloraInfo largeRunestoneFloraInfo = FloraID.Large_Runestone.ToInfo();

		while (largeAmount-- > 0)
		{
			int safety = 20;

			while (safety-- > 0)
			{
				TerrainGenTileData rndTileData = this.allPlayableTiles[UnityEngine.Random.Range(0, this.allPlayableTiles.Count)];

				if (rndTileData.occupiers != null)
				{
					continue;
				}

				bool isValid = true;

				foreach (var buildingBaseOffset in largeRunestoneFloraInfo.baseOffsets)
				{
					FloorIntVector2 checkCoord = rndTileData.coord + buildingBaseOffset.coord;

					if (checkCoord.x < 0 || checkCoord.x >= this.width || checkCoord.y < 0 || checkCoord.y >= this.height)
					{
						isValid = false;
						break;
					}
				}

                if (!isValid)
                {
					continue;
				}

				foreach (var buildingBaseOffset in largeRunestoneFloraInfo.baseOffsets)
				{
					FloorIntVector2 checkCoord = rndTileData.coord + buildingBaseOffset.coord;

					tileDatas[checkCoord.x, checkCoord.y].occupiers = null;
				}

				rndTileData.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.Large_Runestone,
					subRotation = UnityEngine.Random.Range(0, 360)
				});

                break;
			}
		}
	}

	private void GenerateStartingLocations()
	{
		// Start positions are generated only in GAME mode.
		if (gameMode != Game.Mode.GAME)
		{
			return;
		}

		// The start marker footprint is copied and widened by one tile to each side on the x axis
		// before rotation.
		List<BuildingBaseOffset> playerStartBaseOffsets = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
		playerStartBaseOffsets.Add(new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0) });
		playerStartBaseOffsets.Add(new BuildingBaseOffset { coord = new FloorIntVector2(1, 0) });

		int playerCount = settings.playerSpecs.Count;

		// With no player specs, one start position is still made.
		if (playerCount == 0)
		{
			playerCount = 1;
		}

		settings.players.Clear();

		for (int playerIndex = 0; playerIndex < playerCount; playerIndex++)
		{
			int safety = 250;

			TerrainGenPlayerData playerData = new TerrainGenPlayerData()
			{
				playerId = playerIndex
			};

			float bestDist = float.MaxValue;

			float minDist = 25;

			bool found = false;

			// Up to 250 attempts per player to find a start.
			while (!found && safety-- > 0)
			{
				TerrainGenLandMass landMass = null;

				int bestSafetyIndex = 30;

				// Up to 31 draws for a mass with at least 100 land tiles, 20 trees and 50 stone.
				// If none qualifies, the last mass drawn is used anyway.
				do
				{
					landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];

					if (landMass.landTiles.Count < 100
						|| landMass.treeCount < 20
						|| landMass.naturalResourceDict == null
						|| !landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE)
						|| landMass.naturalResourceDict[NaturalResourceID.STONE] < 50)
					{
						continue;
					}

					break;
				}
				while (bestSafetyIndex-- > 0);

				if (landMass != null)
				{
					TerrainGenTileData tileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

					FloorIntVector2 rndCoord = tileData.coord;

					foreach (FloorIntVector2 rotation in FloorIntVector2.directions)
					{
						Debug.LogFormat("HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safety, rndCoord, rotation);

						bool isValid = true;

						if (isValid)
						{
							foreach (BuildingBaseOffset baseOffset in playerStartBaseOffsets)
							{
								FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());

								FloorIntVector2 checkCoord = rndCoord + rotatedBaseOffsetCoord;

								if (checkCoord.x < 0 || checkCoord.y < 0
								|| checkCoord.x >= width || checkCoord.y >= height)
								{
									isValid = false;
									break;
								}

								TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];

								Debug.LogFormat("---- tileData[{0}]: IsBelowSeaLevel:{1}",
									checkTileData.coord,
									checkTileData.IsBelowSeaLevel()
								);

								// Being wholly above 116 rejects the rotation but does not break,
								// so the remaining offsets are still checked.
								if (checkTileData.IsAllAboveHeight(116))
								{
									isValid = false;
								}

								if (checkTileData.IsBelowSeaLevel())
								{
									isValid = false;
									break;
								}

								if (checkTileData.hasRock)
								{
									isValid = false;
									break;
								}
							}
						}

						if (isValid)
						{
							// A stone patch centre must lie within 25 tiles. Otherwise the
							// candidate is kept as a fallback if its nearest stone is closer than
							// earlier fallbacks, e.g. 40 replaces 55, and the search goes on. With
							// no stone groups, no fallback is recorded.
							bool isClose = false;

							float closestDist = float.MaxValue;

							if (landMass.surfaceNaturalResourceGroupDict != null
								&& landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> surfaceNaturalResourceGroups))
							{
								foreach (TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in surfaceNaturalResourceGroups)
								{
									float dist = FloorIntVector2.Distance(rndCoord, surfaceNaturalResourceGroup.centreCoord);

									if (dist < minDist)
									{
										isClose = true;
										break;
									}
									else if (dist < closestDist)
									{
										closestDist = dist;
									}
								}
							}

							if (!isClose)
							{
								if (closestDist < bestDist)
								{
									playerData.coord = rndCoord;
									playerData.rotation = rotation;

									bestDist = closestDist;
								}

								isValid = false;
							}
						}

						// Rejects the rotation if any tile within one step of the rotated
						// footprint has stone as its first occupier, so stone is near but not
						// touching.
						if (isValid)
						{
							foreach (BuildingBaseOffset baseOffset in playerStartBaseOffsets)
							{
								for (int x = -1; x <= 1; x++)
								{
									for (int y = -1; y <= 1; y++)
									{
										FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());

										FloorIntVector2 checkCoord = rndCoord + rotatedBaseOffsetCoord + new FloorIntVector2(x, y);

										if (checkCoord.x >= 0 && checkCoord.y >= 0
											&& checkCoord.x < width && checkCoord.y < height)
										{
											TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];

											if (checkTileData.occupiers != null && checkTileData.occupiers.Count > 0)
											{
												if (checkTileData.occupiers[0] is TerrainGenOccupierNaturalResource
													&& (checkTileData.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE)
												{
													isValid = false;
													break;
												}
											}
										}
									}
								}
							}
						}

						if (isValid)
						{
							playerData.coord = rndCoord;
							playerData.rotation = rotation;
							found = true;
							break;
						}
					}
				}
			}

			// playerData holds the accepted position, else the best fallback, else its default
			// coord and rotation.
			Debug.Log($"#TERRAINGEN# HQ: coord:{playerData.coord}rot:{playerData.rotation}");

			// Clears a 5 by 5 area around each rotated footprint tile so nothing blocks the start
			// building.
			foreach (BuildingBaseOffset baseOffset in playerStartBaseOffsets)
			{
				for (int x = -2; x <= 2; x++)
				{
					for (int y = -2; y <= 2; y++)
					{
						FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, playerData.rotation.ToRotationInt());

						FloorIntVector2 checkCoord = playerData.coord + rotatedBaseOffsetCoord + new FloorIntVector2(x, y);

						if (checkCoord.x >= 0 && checkCoord.y >= 0
							&& checkCoord.x < width && checkCoord.y < height)
						{
							tileDatas[checkCoord.x, checkCoord.y].ClearOccupiers();
						}
					}
				}
			}

			// Also clears a 7 by 7 square centred on the start coord; with the radius fixed at 1
			// this always runs.
			int startingAreaClearRadius = 1;

			if (startingAreaClearRadius > 0)
			{
				int startAreaClearMinX = 3;
				int startAreaClearMaxX = 3;
				int startAreaClearMinY = 3;
				int startAreaClearMaxY = 3;

				for (int x = -startAreaClearMinX; x <= startAreaClearMaxX; x++)
				{
					for (int y = -startAreaClearMinY; y <= startAreaClearMaxY; y++)
					{
						FloorIntVector2 checkCoord = playerData.coord + new FloorIntVector2(x, y);

						if (checkCoord.x >= 0 && checkCoord.y >= 0
							&& checkCoord.x < width && checkCoord.y < height)
						{
							tileDatas[checkCoord.x, checkCoord.y].ClearOccupiers();
						}
					}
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
	/// Copies each tile's four corner heights into its land layer. Only the width by height tiles
	/// are written; the extra row and column of samples exist only to supply far corners.
	/// </summary>
	private void ConfirmHeights()
	{
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				FloorTile tile = this.floorTiles[x, y];

				tile.OnGameGeneration();

				FloorTileLayer landLayer = tile.landLayer;

				landLayer.SetTileHeight(tileDatas[x, y].heightData);

				landLayer.InitTileHeights();
			}
		}
	}

	/// <summary>
	/// count &gt; 0 marks a rescan, which first resets mass ids in the scanned range so the flood
	/// fills can reassign them.
	/// </summary>
	private void CalculateLandMasses(int count)
	{
		landMasses.Clear();
		landMassIdDict.Clear();

		waterMasses.Clear();
		waterMassIdDict.Clear();

		allPlayableTiles.Clear();

		currentLandMassId = 0;

		totalWaterTiles = 0;
        totalPlayableTiles = 0;

        if (count > 0)
        {
			for (int x = 1; x < width; x++)
			{
				for (int y = 0; y < height; y++)
				{
					TerrainGenTileData tileData = tileDatas[x, y];

					tileData.landMassId = 0;
					tileData.waterMassId = 0;
				}
			}
		}

		for (int x = 1; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				TerrainGenTileData tileData = tileDatas[x, y];

				// ProcessLowHeight runs before classification, because the sea level test below
				// depends on it.
				tileData.ProcessLowHeight();

				// Each ungrouped dry tile seeds a new land mass. The flood fill gives it all
				// connected dry tiles, which are then skipped because their id is no longer 0.
				if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
				{
					currentLandMassId++;

					TerrainGenLandMass landMass = new TerrainGenLandMass
					{
						id = currentLandMassId
					};

					landMass.AddTile(tileData);

					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);

					totalPlayableTiles += landMass.playableTiles.Count;

					// Collected so runestones can draw uniformly over every playable tile on the
					// map.
					foreach (var v in landMass.playableTiles)
					{
						allPlayableTiles.Add(v);
					}

					landMasses.Add(landMass);
					landMassIdDict[landMass.id] = landMass;
				}
				else if (tileData.waterMassId == 0 && tileData.IsBelowSeaLevel())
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

	private void ProcessLandMassLandGroups()
	{
		// Land group processing runs only for the Little and Some water amounts.
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little 
		    || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
            foreach (TerrainGenLandMass lm in landMasses)
            {
				lm.ProcessLandGroups(width, tileDatas);
			}
		}
	}

    /// <summary>
    /// Must run after Generate on the same instance, since it reads the tileDatas and floorTiles
    /// that Generate filled.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
		for (int x = 0; x < width; x++)
        {
			for (int y = 0; y < height; y++)
            {
				FloorTileLayer layer = floorTiles[x, y].landLayer;

				List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;

				if (occupiers != null)
				{
					foreach (TerrainGenOccupier occupier in occupiers)
					{
						switch (occupier.typeId)
						{
							case EntityInfo.Type.NATURAL_RESOURCE:
								TerrainGenOccupierNaturalResource occupierNaturalResource = (TerrainGenOccupierNaturalResource)occupier;
								// The resource is created on the tile's land layer with the amount
								// gathered during generation.
								NaturalResource naturalResource = Game.instance.CreateNaturalResource(occupierNaturalResource.naturalResourceTypeId, layer);

								naturalResource.AdjustAmount(occupierNaturalResource.amount);

								List<FloorTileLayer> layerList = ReusableData.GetLayerList();

								// Neighbouring top land layers not connected to the resource get
								// their two corners on the shared edge set to the resource's upper
								// corner heights. The index pairs are crossed because the edge is
								// seen from opposite sides.
								naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layerList);

								foreach (FloorTileLayer l in layerList)
								{
									int[] cornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(l.coord - naturalResource.occupierData.mainBaseLayer.coord);
									int[] cornerIndices2 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - l.coord);

									l.SetCoreCornerHeight(cornerIndices2[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[cornerIndices[1]]);
									l.SetCoreCornerHeight(cornerIndices2[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[cornerIndices[0]]);
								}

								ReusableData.Release(layerList);
								break;
							case EntityInfo.Type.FLORA:
								// Mountain mines carry the FLORA type, so they are tested first
								// and placed with their stored rotation and a z offset of -3.
								TerrainGenOccupierMountainMine occupierMountainMine = occupier as TerrainGenOccupierMountainMine;
								
								if (occupierMountainMine != null)
                                {
									FloorIntVector2 rotation = occupierMountainMine.rotation;

									// Each entity is created only if the position check succeeds;
									// otherwise the occupier is dropped.
									if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, layer, rotation).isSuccess)
									{
										MountainNaturalResourceMine mountainNaturalResourceMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, layer, rotation,
											new Vector3(0f, 0f, -3f), 0f, 1f, occupierMountainMine.color, 1f) as MountainNaturalResourceMine;

										mountainNaturalResourceMine.SetNaturalResource(occupierMountainMine.naturalResourceTypeId);
									}
								}
								else
                                {
									TerrainGenOccupierFlora occupierFlora = occupier as TerrainGenOccupierFlora;

									if (occupierFlora != null)
									{
										// Other flora use the default rotation, with their random
										// offsets, spin, scale and colour.
										FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

										if (Game.instance.IsValidFloraPosition(null, occupierFlora.floraTypeId, layer, rotation).isSuccess)
										{
											Game.instance.CreateFlora(occupierFlora.floraTypeId, layer, rotation,
												new Vector3(occupierFlora.offsetX, occupierFlora.offsetY, occupierFlora.offsetZ), occupierFlora.subRotation, occupierFlora.scale, occupierFlora.color, 0f);
										}
									}
								}

								break;
							case EntityInfo.Type.WATER_CONTENT:
								TerrainGenOccupierWaterContent occupierWaterContent = (occupier as TerrainGenOccupierWaterContent);
								
								if (occupierWaterContent != null)
                                {
									// Water content goes on the tile's top water layer, not the
									// land layer.
									Game.instance.CreateWaterContent(occupierWaterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), occupierWaterContent.rotation);
								}
								break;
						}
					}
				}

				// Records this layer's heights after its own occupiers have been turned into
				// entities.
				layer.SetOriginalHeights();
			}
		}
    }

	/// <summary>
	/// Does nothing for this generator.
	/// </summary>
	public void PostGenerate(Game game)
    {
    }

    #region Helpers
    private bool TryGetTileData(FloorIntVector2 coord, out TerrainGenTileData tileData)
	{
		return this.TryGetTileData(coord.x, coord.y, out tileData);
	}

	/// <summary>
	/// Bounds are width by height, so the extra sample row and column are reported as absent and
	/// tileData is null.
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
    #endregion
}
