/*
 * Builds a random island map on a tile grid from a seed and map settings, then turns the result
 * into game entities. Generate runs the stages in a fixed order. It shapes corner heights with
 * layered Perlin noise, groups land into land masses, lines shores with rock and fish, and places
 * surface resources, mountain mines, tree clusters and one player start. Each stage records its
 * work as flags and occupiers on a shared (width+1)×(height+1) array of TerrainGenTileData, and
 * later stages test those marks. Generate also writes the heights into the floor tiles.
 * GenerateEntities must run afterwards to create the real flora, fish and resources.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps all generation state in instance fields, so Generate must run on an instance before
/// GenerateEntities reads tileDatas, floorTiles, width and height.
/// </summary>
public class TerrainGen8 : TerrainGen
{
	/// <summary>
	/// Runs every stage in order, and the order matters. Rock flags from
	/// DecorateTerrainAndGenerateFish are checked by the resource, mine, tree and start-site
	/// stages. Surface resource groups and tree counts must exist before GenerateStartingLocations
	/// picks a land mass. ConfirmHeights runs last so the floor tiles get the final corner heights.
	/// </summary>
	public void Generate(FloorData floorData, MapGenerationSettings settings, global::Game.Mode gameMode)
	{
		this.settings = settings;
		this.width = floorData.width;
		this.height = floorData.height;
		this.gameMode = gameMode;
		this.floorTiles = floorData.tiles;
		this.seed = settings.seed;
		// Reseeds Unity's global random generator, so the same seed and settings replay the same
		// sequence of Random.Range draws across all stages.
		Random.InitState(this.seed);
		this.xxHash = new XXHash(settings.seed);
		// Rebuilds the height boundary list from the selected biome. If no biome entry matches
		// settings.biomeType, the list is left empty.
		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary terrainHeightBoundary in biomeDataInfo.terrainHeightBoundaries)
			{
				TerrainHeightBoundary boundary = terrainHeightBoundary;
				// Boundaries flagged addSeaHeight are stored relative to sea level, so
				// FloorData.seaLevel is added before the boundary is stored.
				if (boundary.addSeaHeight)
				{
					boundary.height += FloorData.seaLevel;
				}
				floorData.layerHeightBoundaries.Add(boundary);
			}
		}
		// Only the first rock height band sets the static mountain limits. With no bands
		// configured, the range falls back to 23..28.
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
		// One more entry than tiles in each axis, because heights are stored per grid point and a
		// width×height tile area has (width+1)×(height+1) corner points.
		this.tileDatas = new TerrainGenTileData[this.width + 1, this.height + 1];
		// Picks the rock colour range by biome: Snow uses ROCK_7, Desert uses ROCK_6, and Default
		// or any other biome uses ROCK_5.
		BiomeId biomeType = settings.biomeType;
		if (biomeType != BiomeId.Default)
		{
			if (biomeType != BiomeId.Desert)
			{
				if (biomeType != BiomeId.Snow)
				{
					this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
				}
				else
				{
					this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];
				}
			}
			else
			{
				this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];
			}
		}
		else
		{
			this.currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
		}
		this.GenerateTerrain();
		this.DecorateTerrainAndGenerateFish();
		this.GenerateNaturalResources();
		this.GenerateTrees();
		this.GenerateStartingLocations();
		this.ConfirmHeights();
	}

	/// <summary>
	/// Computes a height for every grid point from three noise layers and reshapes heights above
	/// sea level. Each height is copied into the corner slots of the up to four tiles that share
	/// that point. It then finds land masses twice, with optional land-group processing in between,
	/// and finalises each mass.
	/// </summary>
	private void GenerateTerrain()
	{
		// Defaults used when the water setting is not Little, Some or Lots. Less water raises the
		// base, so more points end up above sea level.
		int baseHeight = 100;
		float noiseAmplitude = 70f;
		MapGenerationSettings.WaterAmountType waterAmountType = this.settings.waterAmountType;
		if (waterAmountType != MapGenerationSettings.WaterAmountType.Little)
		{
			if (waterAmountType != MapGenerationSettings.WaterAmountType.Some)
			{
				if (waterAmountType == MapGenerationSettings.WaterAmountType.Lots)
				{
					baseHeight = 60;
					noiseAmplitude = 60f;
				}
			}
			else
			{
				baseHeight = 82;
				noiseAmplitude = 50f;
			}
		}
		else
		{
			baseHeight = 110;
			noiseAmplitude = 50f;
		}
		// Allocates every tile record first, because the height pass below writes into neighbours
		// at x-1 and y-1 as well as the current entry.
		for (int x = 0; x < this.width + 1; x++)
		{
			for (int y = 0; y < this.height + 1; y++)
			{
				this.tileDatas[x, y] = new TerrainGenTileData
				{
					coord = new FloorIntVector2(x, y),
					heightData = new int[4]
				};
			}
		}
		for (int x = 0; x < this.width + 1; x++)
		{
			for (int y = 0; y < this.height + 1; y++)
			{
				// Each noise layer samples from an offset taken from the seed (seed mod 10000,
				// 11111 or 9999), so different seeds read different regions of the Perlin field.
				double noiseX = (this.seed % 10000 + x) / this.perlinScaleFactor;
				double noiseY = (this.seed % 10000 + y) / this.perlinScaleFactor;
				// Broad layer over 0..amplitude, with one noise unit spanning 30 tiles. With
				// amplitude 50 and noise 0.6, it gives 30.
				int largeNoise = Mathf.FloorToInt(Mathf.PerlinNoise((float)noiseX, (float)noiseY) * noiseAmplitude);
				noiseX = (this.seed % 11111 + x) / (this.perlinScaleFactor * 2.5);
				noiseY = (this.seed % 11111 + y) / (this.perlinScaleFactor * 2.5);
				// Wider layer (one noise unit per 75 tiles) centred on zero, spanning about
				// ±amplitude. Noise 0.7 with amplitude 50 gives floor(0.2×100) = 20.
				int broadNoise = Mathf.FloorToInt((Mathf.PerlinNoise((float)noiseX, (float)noiseY) - 0.5f) * noiseAmplitude * 2f);
				noiseX = (this.seed % 9999 + x) / (this.perlinScaleFactor * 0.4000000059604645);
				noiseY = (this.seed % 9999 + y) / (this.perlinScaleFactor * 0.4000000059604645);
				// Fine detail layer with one noise unit per 12 tiles, centred on zero and spanning
				// about ±0.3×amplitude.
				int detailNoise = Mathf.FloorToInt((Mathf.PerlinNoise((float)noiseX, (float)noiseY) - 0.5f) * (noiseAmplitude * 0.6f));
				// Example with water Some (base 82, amplitude 50) and layers 30, 20 and 3: the
				// height is 82+30+3+20 = 135 before reshaping.
				int tileHeight = baseHeight + largeNoise + detailNoise + broadNoise;
				int seaLevel = FloorData.seaLevel;
				int landTopHeight = 130;
				int landRange = 60;
				// Land heights are stretched linearly so that a raw height 60 above sea level maps
				// to 130. Points at or below sea level keep their raw value.
				if (tileHeight > seaLevel)
				{
					float landFactor = (tileHeight - seaLevel) / (float)landRange;
					tileHeight = Mathf.FloorToInt(seaLevel + (landTopHeight - seaLevel) * landFactor);
				}
				// Points above 115 get three times their excess added, so peaks rise steeply. For
				// example, 120 becomes 120+floor(5×3) = 135.
				if (tileHeight > 115)
				{
					tileHeight += Mathf.FloorToInt((tileHeight - 115) * 3f);
				}
				// Slot 2 is the corner at the tile's own grid point. The same value goes into slot
				// 3 of the tile to the left, slot 0 of the tile below, and slot 1 of the tile
				// diagonally below-left, so neighbouring tiles share exact corner heights.
				this.tileDatas[x, y].heightData[2] = tileHeight;
				if (x > 0)
				{
					this.tileDatas[x - 1, y].heightData[3] = tileHeight;
				}
				if (y > 0)
				{
					this.tileDatas[x, y - 1].heightData[0] = tileHeight;
				}
				if (x > 0 && y > 0)
				{
					this.tileDatas[x - 1, y - 1].heightData[1] = tileHeight;
				}
			}
		}
		// First pass groups land tiles into masses. For Little and Some water, each mass then has
		// its land groups processed. The second pass rebuilds all masses from scratch, so later
		// stages see masses computed after that processing.
		this.CalculateLandMasses(0);
		this.ProcessLandMassLandGroups();
		this.CalculateLandMasses(1);
		// Column 0 and the extra last row and column of the array are left out, matching the range
		// scanned by CalculateLandMasses.
		for (int x = 1; x < this.width; x++)
		{
			for (int y = 0; y < this.height; y++)
			{
				this.tileDatas[x, y].ProcessLowHeight();
			}
		}
		foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
		{
			terrainGenLandMass.Finalise();
		}
	}

	/// <summary>
	/// For each land mass with enough shoreline, walks its shore tiles from last to first. It
	/// alternates rock segments, which get mountain flora and rock flags, with open segments, where
	/// fish groups may be drawn. Afterwards it covers the mass's mountain tiles with rock. Tiles
	/// flagged hasRock here are avoided by the later resource, mine, tree and start-site stages.
	/// </summary>
	private void DecorateTerrainAndGenerateFish()
	{
		// Fraction of the map's tiles fully under water, taken from the last CalculateLandMasses
		// pass. Wetter maps produce smaller fish multipliers below.
		float waterRatio = totalWaterTiles / (float)(this.width * this.height);
		foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
		{
			// Shore length a mass must exceed to get shore decoration: 10 for Little water, 50 for
			// Some or Lots. Any other setting leaves it at 0.
			int minShoreTiles = 0;
			MapGenerationSettings.WaterAmountType waterAmountType = this.settings.waterAmountType;
			if (waterAmountType != MapGenerationSettings.WaterAmountType.Little)
			{
				if (waterAmountType == MapGenerationSettings.WaterAmountType.Some || waterAmountType == MapGenerationSettings.WaterAmountType.Lots)
				{
					minShoreTiles = 50;
				}
			}
			else
			{
				minShoreTiles = 10;
			}
			if (terrainGenLandMass.shoreTiles.Count > minShoreTiles)
			{
				// Scales segment lengths with shore length at one step per 40 tiles, clamped to
				// 1..5. For example, 130 shore tiles give round(3.25) = 3.
				int sizeFactor = Mathf.RoundToInt(terrainGenLandMass.shoreTiles.Count / 40f);
				if (sizeFactor > 5)
				{
					sizeFactor = 5;
				}
				if (sizeFactor < 1)
				{
					sizeFactor = 1;
				}
				Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", new object[]
				{
					sizeFactor,
					terrainGenLandMass.shoreTiles.Count
				});
				// Base fish budget drawn by fish setting with an exclusive upper bound, so Medium
				// yields 40..49. None, or an unlisted value, gives 0.
				int fishAllocation = 0;
				MapGenerationSettings.FishAmountType fishAmountType = this.settings.fishAmountType;
				switch (fishAmountType)
				{
				case MapGenerationSettings.FishAmountType.None:
					fishAllocation = 0;
					break;
				case MapGenerationSettings.FishAmountType.Few:
					fishAllocation = Random.Range(15, 25);
					break;
				case MapGenerationSettings.FishAmountType.Medium:
					fishAllocation = Random.Range(40, 50);
					break;
				case MapGenerationSettings.FishAmountType.Plenty:
					fishAllocation = Random.Range(70, 100);
					break;
				}
				Debug.Log("[0] ---fishAllocation:" + fishAllocation.ToString());
				// Multiplies the base budget by a whole-number factor shore/(80×waterRatio). With
				// 200 shore tiles and half the map water, the factor is floor(5) = 5, so a base of
				// 45 becomes 225. If the factor falls below 1, for example 30 shore tiles at ratio
				// 0.5, the budget becomes 0.
				fishAllocation = Mathf.FloorToInt(fishAllocation * Mathf.FloorToInt(terrainGenLandMass.shoreTiles.Count / (80f * waterRatio)));
				Debug.Log("[1] ---fishAllocation:" + fishAllocation.ToString());
				// The first segment length comes from the hash reseeded with seed plus mass id, so
				// it depends only on the seed and that mass. Later lengths use Unity's Random.
				this.xxHash.SetSeed(this.seed + terrainGenLandMass.id);
				int segmentRemaining = this.xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
				int nextFishStep = 0;
				int fishGroupSize = 0;
				int segmentStep = 0;
				// The walk starts in a rock segment, so the end of every decorated shore list is
				// rocky.
				bool isRockSegment = true;
				int shoreIndex = terrainGenLandMass.shoreTiles.Count;
				while (shoreIndex-- > 0)
				{
					segmentStep++;
					// A rock segment marks the shore tile and its +x, +y and diagonal neighbours
					// as rock, covering the 2×2 block, and gives the tile a tall mountain flora.
					if (isRockSegment)
					{
						TerrainGenTileData shoreTile = terrainGenLandMass.shoreTiles[shoreIndex];
						shoreTile.hasRock = true;
						this.tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
						this.tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
						this.tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;
						shoreTile.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = Random.Range(-20f, -30f),
							subRotation = Random.Range(0f, 360f),
							color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
						});
					}
					else if (nextFishStep == segmentStep)
					{
						// Draws a fish group at the shore tile when the step count within the
						// current open segment reaches nextFishStep. The call takes fishAllocation
						// by ref to charge the fish it places.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(this.width, fishGroupSize, ref fishAllocation, terrainGenLandMass, this.tileDatas, terrainGenLandMass.shoreTiles[shoreIndex], WaterContentID.ROCK_FISH);
						// Medium and Plenty schedule another group 100..149 or 50..69 steps later.
						// Few leaves nextFishStep behind segmentStep, so at most one group is
						// drawn per open segment.
						MapGenerationSettings.FishAmountType stepFishAmountType = this.settings.fishAmountType;
						if (stepFishAmountType != MapGenerationSettings.FishAmountType.Medium)
						{
							if (stepFishAmountType == MapGenerationSettings.FishAmountType.Plenty)
							{
								nextFishStep += Random.Range(50, 70);
							}
						}
						else
						{
							nextFishStep += Random.Range(100, 150);
						}
					}
					// When the current segment runs out, the step counter resets and the segment
					// type flips. Rock segments then last 20..49×sizeFactor steps and open
					// segments 15..39×sizeFactor steps.
					segmentRemaining--;
					if (segmentRemaining == 0)
					{
						segmentStep = 0;
						isRockSegment = !isRockSegment;
						if (isRockSegment)
						{
							segmentRemaining = Random.Range(20 * sizeFactor, 50 * sizeFactor);
						}
						else
						{
							segmentRemaining = Random.Range(15 * sizeFactor, 40 * sizeFactor);
							// Group size and first fish step are only chosen for open segments
							// while budget remains. Few draws 4..7 fish per group, Medium 8..17
							// and Plenty 20..39.
							if (fishAllocation > 0)
							{
								fishAmountType = this.settings.fishAmountType;
								switch (fishAmountType)
								{
								case MapGenerationSettings.FishAmountType.None:
									fishGroupSize = 0;
									break;
								case MapGenerationSettings.FishAmountType.Few:
									fishGroupSize = Random.Range(4, 8);
									break;
								case MapGenerationSettings.FishAmountType.Medium:
									fishGroupSize = Random.Range(8, 18);
									break;
								case MapGenerationSettings.FishAmountType.Plenty:
									fishGroupSize = Random.Range(20, 40);
									break;
								}
								int firstFishStep = 6;
								// The first group must start at least 6 steps into the segment and
								// 6 steps before its end or the end of the shore list, whichever
								// comes first. For example, a segment of 40 with 100 shore tiles
								// left allows steps 6 to 34.
								int lastFishStep = Mathf.Min(segmentRemaining, shoreIndex) - 6;
								if (firstFishStep < lastFishStep)
								{
									fishAmountType = this.settings.fishAmountType;
									// The first fish step falls in the whole window for Few, its
									// first half for Medium, or its first quarter for Plenty, so
									// richer settings start sooner and leave room for repeat
									// groups.
									if (fishAmountType != MapGenerationSettings.FishAmountType.Few)
									{
										if (fishAmountType != MapGenerationSettings.FishAmountType.Medium)
										{
											if (fishAmountType == MapGenerationSettings.FishAmountType.Plenty)
											{
												nextFishStep = Random.Range(firstFishStep, firstFishStep + Mathf.RoundToInt((lastFishStep - firstFishStep) / 4f));
											}
										}
										else
										{
											nextFishStep = Random.Range(firstFishStep, firstFishStep + Mathf.RoundToInt((lastFishStep - firstFishStep) / 2f));
										}
									}
									else
									{
										nextFishStep = Random.Range(firstFishStep, firstFishStep + (lastFishStep - firstFishStep));
									}
								}
								else
								{
									// A window too short for a margin of 6 at each end gets no
									// fish in this segment.
									fishGroupSize = 0;
								}
							}
						}
					}
				}
			}
			// Runs for every land mass, whether or not its shore was decorated. Each mountain tile
			// gets rock over its 2×2 block plus a tall mountain flora.
			foreach (TerrainGenTileData mountainTile in terrainGenLandMass.mountainTiles)
			{
				mountainTile.hasRock = true;
				mountainTile.AddOccupier(new TerrainGenOccupierFlora
				{
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
					offsetZ = Random.Range(-20f, -30f),
					subRotation = Random.Range(0f, 360f),
					color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
				});
				this.tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
				this.tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
				this.tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
			}
		}
	}

	/// <summary>
	/// Has two phases. First it rolls a surface amount per resource type and spends it in groups on
	/// land masses chosen in proportion to their playable tiles. Then it reuses
	/// naturalResourceAmountDict for mountain-mine counts and places 3×3 mines. Each mine needs a
	/// clear front apron, one clear side strip and rock behind it. Mine tiles are flagged
	/// hasMountainMine and apron tiles isFreeReserved so later mines keep clear of them.
	/// </summary>
	private void GenerateNaturalResources()
	{
		// Surface amount range per resource type: Few 100..180, Medium 150..250, Plenty 350..500,
		// and 200..350 for any other value.
		int minAmount = 200;
		int maxAmount = 350;
		MapGenerationSettings.NaturalResourceAmountType naturalResourceAmountType = this.settings.naturalResourceAmountType;
		if (naturalResourceAmountType != MapGenerationSettings.NaturalResourceAmountType.Few)
		{
			if (naturalResourceAmountType != MapGenerationSettings.NaturalResourceAmountType.Medium)
			{
				if (naturalResourceAmountType == MapGenerationSettings.NaturalResourceAmountType.Plenty)
				{
					minAmount = 350;
					maxAmount = 500;
				}
			}
			else
			{
				minAmount = 150;
				maxAmount = 250;
			}
		}
		else
		{
			minAmount = 100;
			maxAmount = 180;
		}
		if (this.landMasses.Count == 0)
		{
			return;
		}
		// Stone gets a 1.5 multiplier. For Medium, its amount is drawn from floor(150×1.5) = 225
		// up to, but not including, floor(250×1.5) = 375. Types with no multiplier entry use 1.
		this.naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;
		foreach (NaturalResourceID naturalResourceID in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			float multiplier = 1f;
			float storedMultiplier;
			if (this.naturalResourceMultiplierDict.TryGetValue(naturalResourceID, out storedMultiplier))
			{
				multiplier = storedMultiplier;
			}
			this.naturalResourceAmountDict[naturalResourceID] = Random.Range(Mathf.FloorToInt(minAmount * multiplier), Mathf.FloorToInt(maxAmount * multiplier));
		}
		foreach (KeyValuePair<NaturalResourceID, int> keyValuePair in this.naturalResourceAmountDict)
		{
			NaturalResourceID key = keyValuePair.Key;
			int remainingAmount = keyValuePair.Value;
			// Each resource type gets at most 100 group attempts, so part of its amount may go
			// unplaced.
			int groupAttempts = 100;
			while (remainingAmount > 0 && groupAttempts-- > 0)
			{
				// Picks a land mass weighted by playable tile count by walking the cumulative
				// totals. With masses of 100 and 300 playable tiles, index 250 passes the first
				// total of 100 and lands in the second mass.
				int tileIndex = Random.Range(0, this.totalPlayableTiles);
				TerrainGenLandMass terrainGenLandMass = null;
				int playableTileCount = 0;
				foreach (TerrainGenLandMass candidateLandMass in this.landMasses)
				{
					playableTileCount += candidateLandMass.totalPlayableTiles;
					if (tileIndex < playableTileCount)
					{
						terrainGenLandMass = candidateLandMass;
						break;
					}
				}
				// Masses with 30 or fewer land tiles are skipped, and the try still counts against
				// the 100 attempts.
				if (terrainGenLandMass != null && terrainGenLandMass.landTiles.Count > 30)
				{
					int groupAmount = Random.Range(20, 80);
					// Larger masses get larger groups: the 20..79 roll is multiplied by
					// ceil(min(4, landTiles/200)). For example, 450 land tiles give ceil(2.25) =
					// 3, so a group holds 60..237, capped at what remains.
					int groupSizeFactor = Mathf.CeilToInt(Mathf.Min(4f, terrainGenLandMass.landTiles.Count / 200f));
					groupAmount *= groupSizeFactor;
					if (groupAmount > remainingAmount)
					{
						groupAmount = remainingAmount;
					}
					TerrainGenTileData startTile = null;
					bool isStartFound = false;
					int tileAttempts = 20;
					while (!isStartFound && tileAttempts-- > 0)
					{
						startTile = terrainGenLandMass.playableTiles[Random.Range(0, terrainGenLandMass.playableTiles.Count)];
						// A suitable start is an empty tile whose corners are all above 94 but not
						// all above 115, meaning land that is not mountain top. Up to 20 random
						// playable tiles are tried.
						if (startTile.occupiers == null && startTile.IsAllAboveHeight(94) && !startTile.IsAllAboveHeight(115))
						{
							isStartFound = true;
						}
					}
					if (startTile != null)
					{
						TerrainGenSurfaceNaturalResourceGroup terrainGenSurfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup
						{
							naturalResourceTypeId = key,
							amount = 0,
							naturalResources = new List<TerrainGenOccupierNaturalResource>()
						};
						// Grows the group from the start tile and passes remainingAmount by ref so
						// the group's placements are charged against it. The group is only
						// completed and stored on the mass if something was placed.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(this.width, terrainGenSurfaceNaturalResourceGroup, groupAmount, ref remainingAmount, terrainGenLandMass, this.tileDatas, startTile);
						if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
						{
							terrainGenSurfaceNaturalResourceGroup.Complete();
							terrainGenLandMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
						}
					}
				}
			}
		}
		// Mountain mine counts by setting. Unity's int Range returns min when min equals max, so
		// Few gives 1 and Medium gives 2 per type. Plenty gives 3, with stone and coal, which get
		// an extra unit of range, giving 3 or 4. Unlisted settings give 0.
		minAmount = 0;
		maxAmount = 0;
		MapGenerationSettings.NaturalResourceAmountType mineAmountType = this.settings.naturalResourceAmountType;
		if (mineAmountType != MapGenerationSettings.NaturalResourceAmountType.Few)
		{
			if (mineAmountType != MapGenerationSettings.NaturalResourceAmountType.Medium)
			{
				if (mineAmountType == MapGenerationSettings.NaturalResourceAmountType.Plenty)
				{
					minAmount = 3;
					maxAmount = 4;
				}
			}
			else
			{
				minAmount = 2;
				maxAmount = 2;
			}
		}
		else
		{
			minAmount = 1;
			maxAmount = 1;
		}
		this.naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		this.naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;
		foreach (NaturalResourceID mineResourceId in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			int extraMineCount;
			this.naturalResourceExtraMountainMineCountDict.TryGetValue(mineResourceId, out extraMineCount);
			this.naturalResourceAmountDict[mineResourceId] = Random.Range(minAmount, maxAmount + extraMineCount);
		}
		FloraInfo info = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
		// Footprint offsets relative to the mine tile before rotation: rockOffsets are two rows at
		// y +1 and +2 that get rock, frontOffsets are rows y -2..-4 that must stay open, and
		// sideOffsets are a column at x -3.
		List<FloorIntVector2> rockOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};
		List<FloorIntVector2> frontOffsets = new List<FloorIntVector2>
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
		List<FloorIntVector2> sideOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
			new FloorIntVector2(-3, -4)
		};
		// Footprint of the tall mountain flora, used to check whether a rock can sit behind a mine
		// without covering resources or reserved tiles.
		List<BuildingBaseOffset> baseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;
		foreach (KeyValuePair<NaturalResourceID, int> keyValuePair2 in this.naturalResourceAmountDict)
		{
			NaturalResourceID key2 = keyValuePair2.Key;
			int remainingMines = keyValuePair2.Value;
			// Up to 100 tries per resource type, each choosing a land mass uniformly at random
			// rather than weighted by size.
			int mineAttempts = 100;
			while (remainingMines > 0 && mineAttempts-- > 0)
			{
				int index = Random.Range(0, this.landMasses.Count);
				TerrainGenLandMass mineLandMass = this.landMasses[index];
				// A mass needs more than 80 land tiles, plus 60 for each mine entry already in its
				// shaftMineDict. With two entries, it needs more than 200.
				int requiredLandTiles = 80;
				if (mineLandMass.shaftMineDict != null)
				{
					requiredLandTiles += mineLandMass.shaftMineDict.Count * 60;
				}
				// Each accepted mass gets up to 20 placement tries. A try first picks a centre and
				// facing, then tests the 3×3 tiles around the centre as the mine tile.
				if (mineLandMass.landTiles.Count > requiredLandTiles)
				{
					bool isValid = false;
					int placeAttempts = 20;
					while (!isValid && placeAttempts-- > 0)
					{
						TerrainGenTileData centreTile = null;
						FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
						// About half of the tries, and all tries on masses without mountain tiles,
						// use a random playable tile with a random facing. The do-while draws at
						// most 11 tiles looking for an empty one.
						if (Random.Range(0, 2) == 0 || mineLandMass.mountainTiles.Count == 0)
						{
							int freeTileAttempts = 10;
							do
							{
								centreTile = mineLandMass.playableTiles[Random.Range(0, mineLandMass.playableTiles.Count)];
								if (centreTile.occupiers == null)
								{
									break;
								}
							}
							while (freeTileAttempts-- > 0);
							rotation = FloorIntVector2.directions[Random.Range(0, 3)];
						}
						else
						{
							// Otherwise a mine is placed against a mountain. Mountain tiles whose
							// corners are all above 113 are skipped, which uses up the try. The
							// centre becomes the first tile two steps away in any direction that
							// is land between 93 and 115 and not rock, with that direction as the
							// facing.
							TerrainGenTileData mountainTile = mineLandMass.mountainTiles[Random.Range(0, mineLandMass.mountainTiles.Count)];
							if (mountainTile.IsAllAboveHeight(113))
							{
								continue;
							}
							foreach (FloorIntVector2 direction in FloorIntVector2.directions)
							{
								FloorIntVector2 targetCoord = mountainTile.coord + direction * 2;
								if (targetCoord.x >= 0 && targetCoord.y >= 0 && targetCoord.x < this.width && targetCoord.y < this.height)
								{
									TerrainGenTileData targetTile = this.tileDatas[targetCoord.x, targetCoord.y];
									if (targetTile.IsAllAboveHeight(93) && !targetTile.IsAllAboveHeight(115) && !targetTile.hasRock)
									{
										rotation = direction;
										centreTile = this.tileDatas[targetCoord.x, targetCoord.y];
										break;
									}
								}
							}
						}
						if (centreTile != null)
						{
							// Tries mine tiles from offset +1 down to -1 on each axis until one
							// passes. The in-bounds and rock checks on the facing tile break out
							// of the current column, which moves the search to the next x offset.
							for (int offsetX = 1; offsetX >= -1 && !isValid; offsetX--)
							{
								for (int offsetY = 1; offsetY >= -1; offsetY--)
								{
									FloorIntVector2 mineCoord = new FloorIntVector2(centreTile.coord.x + offsetX, centreTile.coord.y + offsetY);
									if (mineCoord.x < 0 || mineCoord.y < 0 || mineCoord.x >= this.width || mineCoord.y >= this.height)
									{
										isValid = false;
										break;
									}
									TerrainGenTileData mineTile = this.tileDatas[mineCoord.x, mineCoord.y];
									// The tile two steps ahead along the facing must be in bounds
									// and free of rock.
									FloorIntVector2 facingCoord = mineTile.coord + rotation * 2;
									if (facingCoord.x < 0 || facingCoord.y < 0 || facingCoord.x >= this.width || facingCoord.y >= this.height)
									{
										isValid = false;
										break;
									}
									if (this.tileDatas[facingCoord.x, facingCoord.y].hasRock)
									{
										isValid = false;
										break;
									}
									isValid = true;
									// Every rotated base tile must be in bounds, empty, not part
									// of another mine, not below sea level, and not reserved in
									// front of another mine.
									foreach (BuildingBaseOffset buildingBaseOffset in info.baseOffsets)
									{
										FloorIntVector2 rotatedBaseOffset = FloorIntVector2.Rotate(buildingBaseOffset.coord, rotation.ToRotationInt());
										FloorIntVector2 baseCoord = mineTile.coord + rotatedBaseOffset;
										if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= this.width || baseCoord.y >= this.height)
										{
											isValid = false;
											break;
										}
										TerrainGenTileData baseTile = this.tileDatas[baseCoord.x, baseCoord.y];
										if (baseTile.occupiers != null)
										{
											isValid = false;
											break;
										}
										if (baseTile.hasMountainMine)
										{
											isValid = false;
											break;
										}
										if (baseTile.IsBelowSeaLevel())
										{
											isValid = false;
											break;
										}
										if (baseTile.isFreeReserved)
										{
											isValid = false;
											break;
										}
									}
									// The front apron must be dry land with no rock, mine or
									// reservation, so the mine's entrance stays reachable.
									if (isValid)
									{
										foreach (FloorIntVector2 frontOffset in frontOffsets)
										{
											FloorIntVector2 rotatedFrontOffset = FloorIntVector2.Rotate(frontOffset, rotation.ToRotationInt());
											FloorIntVector2 frontCoord = mineTile.coord + rotatedFrontOffset;
											if (frontCoord.x < 0 || frontCoord.y < 0 || frontCoord.x >= this.width || frontCoord.y >= this.height)
											{
												isValid = false;
												break;
											}
											TerrainGenTileData frontTile = this.tileDatas[frontCoord.x, frontCoord.y];
											if (frontTile.IsBelowSeaLevel())
											{
												isValid = false;
												break;
											}
											if (frontTile.hasRock)
											{
												isValid = false;
												break;
											}
											if (frontTile.hasMountainMine)
											{
												isValid = false;
												break;
											}
											if (frontTile.isFreeReserved)
											{
												isValid = false;
												break;
											}
										}
									}
									// Tests the side column at x -3. If it fails, the mirrored
									// column at x +3 is tried, so a mine needs one clear side.
									if (isValid)
									{
										foreach (FloorIntVector2 sideOffset in sideOffsets)
										{
											FloorIntVector2 rotatedSideOffset = FloorIntVector2.Rotate(sideOffset, rotation.ToRotationInt());
											FloorIntVector2 sideCoord = mineTile.coord + rotatedSideOffset;
											if (sideCoord.x < 0 || sideCoord.y < 0 || sideCoord.x >= this.width || sideCoord.y >= this.height)
											{
												isValid = false;
												break;
											}
											TerrainGenTileData sideTile = this.tileDatas[sideCoord.x, sideCoord.y];
											if (sideTile.IsBelowSeaLevel())
											{
												isValid = false;
												break;
											}
											if (sideTile.hasRock)
											{
												isValid = false;
												break;
											}
											if (sideTile.hasMountainMine)
											{
												isValid = false;
												break;
											}
										}
										if (!isValid)
										{
											isValid = true;
											foreach (FloorIntVector2 sideOffset2 in sideOffsets)
											{
												FloorIntVector2 mirroredOffset = sideOffset2;
												mirroredOffset.x = -mirroredOffset.x;
												FloorIntVector2 rotatedMirroredOffset = FloorIntVector2.Rotate(mirroredOffset, rotation.ToRotationInt());
												FloorIntVector2 mirroredCoord = mineTile.coord + rotatedMirroredOffset;
												if (mirroredCoord.x < 0 || mirroredCoord.y < 0 || mirroredCoord.x >= this.width || mirroredCoord.y >= this.height)
												{
													isValid = false;
													break;
												}
												TerrainGenTileData mirroredTile = this.tileDatas[mirroredCoord.x, mirroredCoord.y];
												if (mirroredTile.IsBelowSeaLevel())
												{
													isValid = false;
													break;
												}
												if (mirroredTile.hasRock)
												{
													isValid = false;
													break;
												}
												if (mirroredTile.hasMountainMine)
												{
													isValid = false;
													break;
												}
											}
										}
									}
									// Commits the mine. The main occupier goes on the mine tile,
									// sub-occupiers and hasMountainMine go on every base tile, and
									// the in-bounds front apron is reserved.
									if (isValid)
									{
										mineTile.AddOccupier(new TerrainGenOccupierMountainMine
										{
											naturalResourceTypeId = key2,
											coord = mineTile.coord,
											rotation = rotation,
											color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
										});
										foreach (BuildingBaseOffset buildingBaseOffset2 in info.baseOffsets)
										{
											FloorIntVector2 rotatedMineOffset = FloorIntVector2.Rotate(buildingBaseOffset2.coord, rotation.ToRotationInt());
											FloorIntVector2 mineBaseCoord = mineTile.coord + rotatedMineOffset;
											TerrainGenTileData mineBaseTile = this.tileDatas[mineBaseCoord.x, mineBaseCoord.y];
											mineBaseTile.AddOccupier(new TerrainGenOccupierSubOccupier());
											mineBaseTile.hasMountainMine = true;
										}
										foreach (FloorIntVector2 reservedOffset in frontOffsets)
										{
											FloorIntVector2 rotatedReservedOffset = FloorIntVector2.Rotate(reservedOffset, rotation.ToRotationInt());
											FloorIntVector2 reservedCoord = mineTile.coord + rotatedReservedOffset;
											if (reservedCoord.x >= 0 && reservedCoord.y >= 0 && reservedCoord.x < this.width && reservedCoord.y < this.height)
											{
												this.tileDatas[reservedCoord.x, reservedCoord.y].isFreeReserved = true;
											}
										}
										remainingMines--;
										// Each rock tile behind the mine is first emptied. A tall
										// mountain flora is then added unless that flora's
										// footprint would touch a natural resource, leave the map,
										// or reach a reserved apron tile.
										foreach (FloorIntVector2 rockOffset in rockOffsets)
										{
											FloorIntVector2 rotatedRockOffset = FloorIntVector2.Rotate(rockOffset, rotation.ToRotationInt());
											FloorIntVector2 rockCoord = mineTile.coord + rotatedRockOffset;
											if (rockCoord.x >= 0 && rockCoord.y >= 0 && rockCoord.x < this.width && rockCoord.y < this.height)
											{
												TerrainGenTileData rockTile = this.tileDatas[rockCoord.x, rockCoord.y];
												rockTile.occupiers = null;
												bool canPlaceRock = true;
												foreach (BuildingBaseOffset rockBaseOffset in baseOffsets)
												{
													FloorIntVector2 checkCoord = new FloorIntVector2(rockCoord.x + rockBaseOffset.coord.x, rockCoord.y + rockBaseOffset.coord.y);
													if (this.tileDatas[checkCoord.x, checkCoord.y].occupiers != null)
													{
														foreach (TerrainGenOccupier terrainGenOccupier in this.tileDatas[checkCoord.x, checkCoord.y].occupiers)
														{
															if (terrainGenOccupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
															{
																canPlaceRock = false;
																break;
															}
														}
													}
													if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= this.width || checkCoord.y >= this.height)
													{
														canPlaceRock = false;
														break;
													}
													if (this.tileDatas[checkCoord.x, checkCoord.y].isFreeReserved)
													{
														canPlaceRock = false;
														break;
													}
												}
												if (canPlaceRock)
												{
													rockTile.AddOccupier(new TerrainGenOccupierFlora
													{
														floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
														offsetZ = Random.Range(-20f, -30f),
														subRotation = Random.Range(0f, 360f),
														color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
													});
												}
											}
										}
										// Records the mine on the mass, which raises the land-tile
										// bar for the next mine there. The apron is then emptied
										// of any occupiers placed earlier, such as surface
										// resources.
										mineLandMass.AddShaftMine(keyValuePair2.Key);
										foreach (FloorIntVector2 clearOffset in frontOffsets)
										{
											FloorIntVector2 rotatedClearOffset = FloorIntVector2.Rotate(clearOffset, rotation.ToRotationInt());
											FloorIntVector2 clearCoord = mineTile.coord + rotatedClearOffset;
											this.tileDatas[clearCoord.x, clearCoord.y].occupiers = null;
										}
										// Leaves the offsetY loop with isValid true. That also
										// ends the offsetX loop and the placement-try loop, and
										// the outer loop continues with the next mine.
										break;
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
	/// Scatters tree clusters on land masses with more than 50 playable tiles. The tree budget is a
	/// share of playable tiles set by biome and tree setting. Each cluster is a disc of random
	/// radius around an empty tile, thinned by Perlin noise against a random density. treeCount per
	/// mass is updated for the start-site stage.
	/// </summary>
	private void GenerateTrees()
	{
		int treeTotal = 0;
		foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
		{
			if (terrainGenLandMass.playableTiles.Count > 50)
			{
				// Budget share of playable tiles: Default uses Few 5%, Medium 30%, Plenty 50%, and
				// 20% otherwise. Desert uses 2%, 10% and 30%. Snow uses 10%, 40% and 70%. For
				// example, 400 playable Default tiles at Medium give 120 trees. Other biomes, and
				// unlisted settings in Desert or Snow, get none.
				int treeAllocation = 0;
				BiomeId biomeType = this.settings.biomeType;
				if (biomeType != BiomeId.Snow)
				{
					if (biomeType != BiomeId.Desert)
					{
						if (biomeType == BiomeId.Default)
						{
							MapGenerationSettings.TreeAmountType treeAmountType = this.settings.treeAmountType;
							if (treeAmountType != MapGenerationSettings.TreeAmountType.Few)
							{
								if (treeAmountType != MapGenerationSettings.TreeAmountType.Medium)
								{
									if (treeAmountType != MapGenerationSettings.TreeAmountType.Plenty)
									{
										treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.2f);
									}
									else
									{
										treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.5f);
									}
								}
								else
								{
									treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
								}
							}
							else
							{
								treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.05f);
							}
						}
					}
					else
					{
						MapGenerationSettings.TreeAmountType treeAmountType = this.settings.treeAmountType;
						if (treeAmountType != MapGenerationSettings.TreeAmountType.Few)
						{
							if (treeAmountType != MapGenerationSettings.TreeAmountType.Medium)
							{
								if (treeAmountType == MapGenerationSettings.TreeAmountType.Plenty)
								{
									treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
								}
							}
							else
							{
								treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
							}
						}
						else
						{
							treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.02f);
						}
					}
				}
				else
				{
					MapGenerationSettings.TreeAmountType treeAmountType = this.settings.treeAmountType;
					if (treeAmountType != MapGenerationSettings.TreeAmountType.Few)
					{
						if (treeAmountType != MapGenerationSettings.TreeAmountType.Medium)
						{
							if (treeAmountType == MapGenerationSettings.TreeAmountType.Plenty)
							{
								treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.7f);
							}
						}
						else
						{
							treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.4f);
						}
					}
					else
					{
						treeAllocation = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
					}
				}
				int count = terrainGenLandMass.playableTiles.Count;
				int attempts = 100;
				// At most 100 cluster attempts per mass. Attempts whose centre tile is occupied
				// are spent without planting.
				while (treeAllocation > 0 && attempts-- > 0)
				{
					TerrainGenTileData centreTile = terrainGenLandMass.playableTiles[Random.Range(0, terrainGenLandMass.playableTiles.Count)];
					if (centreTile.occupiers == null || centreTile.occupiers.Count == 0)
					{
						int radius;
						float density;
						// Lowest corner height a tree tile must exceed, drawn from 91..94. Masses
						// with fewer than 300 playable tiles always use 94, which keeps trees
						// further back from the shore.
						int minHeight = Random.Range(91, 95);
						if (count < 300)
						{
							minHeight = 94;
						}
						biomeType = this.settings.biomeType;
						if (biomeType != BiomeId.Snow)
						{
							if (biomeType != BiomeId.Desert)
							{
								// Cluster shape by biome: Default and other biomes use radius
								// 6..23 with density up to 0.8, Desert uses 4..7 with density
								// 0.4..0.9, and Snow uses 8..29 with density up to 0.6.
								radius = Random.Range(6, 24);
								density = Random.Range(0f, 0.8f);
							}
							else
							{
								radius = Random.Range(4, 8);
								density = Random.Range(0.4f, 0.9f);
							}
						}
						else
						{
							radius = Random.Range(8, 30);
							density = Random.Range(0f, 0.6f);
						}
						FloraID floraID = FloraID.CYPRESS_TREE;
						if (Random.Range(0f, 1f) < 0.4f)
						{
							floraID = FloraID.FIR_TREE;
						}
						for (int offsetX = -radius; offsetX <= radius; offsetX++)
						{
							for (int offsetY = -radius; offsetY <= radius; offsetY++)
							{
								FloorIntVector2 floorIntVector = new FloorIntVector2(centreTile.coord.x + offsetX, centreTile.coord.y + offsetY);
								// Only offsets closer than radius/2 to the centre are used, so a
								// radius of 10 plants within 5 tiles.
								if ((double)FloorIntVector2.Distance(centreTile.coord, new FloorIntVector2(centreTile.coord.x + offsetX, centreTile.coord.y + offsetY)) < (double)(radius / 2f) && floorIntVector.x >= 0 && floorIntVector.y >= 0 && floorIntVector.x < this.width && floorIntVector.y < this.height)
								{
									TerrainGenTileData treeTile = this.tileDatas[floorIntVector.x, floorIntVector.y];
									// A tree tile must be land with all corners above minHeight,
									// not mountain top (all above 115), and free of rock.
									if (!treeTile.IsBelowSeaLevel() && treeTile.IsAllAboveHeight(minHeight) && !treeTile.IsAllAboveHeight(115) && !treeTile.hasRock)
									{
										// Samples noise with one unit per 6 tiles. The offset
										// includes the remaining attempt count, so each cluster
										// reads a different noise pattern. A tree is planted where
										// the noise is at or below the cluster's density.
										double noiseX = (this.seed % 8888 + floorIntVector.x + attempts) / (this.perlinScaleFactor * 0.20000000298023224);
										double noiseY = (this.seed % 8888 + floorIntVector.y + attempts) / (this.perlinScaleFactor * 0.20000000298023224);
										if (Mathf.PerlinNoise((float)noiseX, (float)noiseY) <= density)
										{
											biomeType = this.settings.biomeType;
											if (biomeType != BiomeId.Snow)
											{
												if (biomeType != BiomeId.Desert)
												{
													// In Default and other biomes, palms are used near
													// the shore (not all corners above sea level + 4)
													// and on masses with fewer than 160 playable tiles.
													// Snow always uses fir and Desert always uses palm.
													if (!treeTile.IsAllAboveHeight(FloorData.seaLevel + 4) || count < 160)
													{
														floraID = FloraID.PALM_TREE;
													}
												}
												else
												{
													floraID = FloraID.PALM_TREE;
												}
											}
											else
											{
												floraID = FloraID.FIR_TREE;
											}
											treeAllocation--;
											treeTotal++;
											terrainGenLandMass.treeCount++;
											// Tree colour comes from the seed plus the running
											// tree total, so colours follow the seed and placement
											// order.
											treeTile.AddOccupier(new TerrainGenOccupierFlora
											{
												floraTypeId = floraID,
												scale = Random.Range(0.8f, 1.4f),
												subRotation = Random.Range(0, 360),
												offsetX = Random.Range(-0.4f, 0.4f),
												offsetY = Random.Range(-0.4f, 0.4f),
												color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(this.seed + treeTotal)
											});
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

	/// <summary>
	/// Chooses one player start, records it in settings.players, and clears occupiers around it. A
	/// start needs a rich land mass, a dry rock-free footprint, a stone group centre within 25
	/// tiles of its front tile, and no stone touching the footprint. If no site passes, the valid
	/// footprint nearest to stone is kept as a fallback.
	/// </summary>
	private void GenerateStartingLocations()
	{
		// Start sites are only generated in game mode, and for a single player.
		if (this.gameMode != global::Game.Mode.GAME)
		{
			return;
		}
		// The start marker's footprint, rotated to each facing, is the area every candidate site
		// must fit.
		List<BuildingBaseOffset> baseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;
		// Any players already in the settings are replaced.
		this.settings.players.Clear();
		for (int playerId = 0; playerId < 1; playerId++)
		{
			int attempts = 250;
			TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData
			{
				playerId = playerId
			};
			// Smallest stone distance among rejected sites so far, used to keep the best fallback.
			float closestStoneDistance = float.MaxValue;
			float stoneSearchRadius = 25f;
			bool isFound = false;
			while (!isFound && attempts-- > 0)
			{
				TerrainGenLandMass terrainGenLandMass = null;
				int landMassAttempts = 30;
				// Draws up to 31 masses looking for one with at least 100 land tiles, 20 trees and
				// 50 stone. If none qualifies, the last mass drawn is used.
				do
				{
					terrainGenLandMass = this.landMasses[Random.Range(0, this.landMasses.Count)];
					if (terrainGenLandMass.landTiles.Count >= 100 && terrainGenLandMass.treeCount >= 20 && terrainGenLandMass.naturalResourceDict != null && terrainGenLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && terrainGenLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
					{
						break;
					}
				}
				while (landMassAttempts-- > 0);
				if (terrainGenLandMass != null)
				{
					// Tries the four facings around a random playable tile. The tile one step
					// along the facing becomes the start coordinate.
					FloorIntVector2 coord = terrainGenLandMass.playableTiles[Random.Range(0, terrainGenLandMass.playableTiles.Count)].coord;
					foreach (FloorIntVector2 direction in FloorIntVector2.directions)
					{
						bool isValid = true;
						FloorIntVector2 frontCoord = coord + direction;
						if (frontCoord.x < 0 || frontCoord.y < 0 || frontCoord.x >= this.width || frontCoord.y >= this.height)
						{
							isValid = false;
						}
						if (isValid)
						{
							TerrainGenTileData frontTile = this.tileDatas[frontCoord.x, frontCoord.y];
							if (frontTile.IsBelowSeaLevel())
							{
								isValid = false;
							}
							if (frontTile.hasRock)
							{
								isValid = false;
							}
						}
						if (isValid)
						{
							foreach (BuildingBaseOffset buildingBaseOffset in baseOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(buildingBaseOffset.coord, direction.ToRotationInt());
								FloorIntVector2 baseCoord = coord + rotatedOffset;
								if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= this.width || baseCoord.y >= this.height)
								{
									isValid = false;
									break;
								}
								TerrainGenTileData baseTile = this.tileDatas[baseCoord.x, baseCoord.y];
								// A footprint tile with all corners above 116 marks the site
								// invalid. Unlike the sea and rock tests, it does not stop
								// checking the rest of the footprint.
								if (baseTile.IsAllAboveHeight(116))
								{
									isValid = false;
								}
								if (baseTile.IsBelowSeaLevel())
								{
									isValid = false;
									break;
								}
								if (baseTile.hasRock)
								{
									isValid = false;
									break;
								}
							}
						}
						if (isValid)
						{
							// Scans the mass's stone groups. A group centre closer than 25 tiles
							// to the front tile passes the site. Otherwise the nearest distance
							// seen is tracked.
							bool hasNearbyStone = false;
							float nearestStoneDistance = float.MaxValue;
							List<TerrainGenSurfaceNaturalResourceGroup> stoneGroups;
							if (terrainGenLandMass.surfaceNaturalResourceGroupDict != null && terrainGenLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out stoneGroups))
							{
								foreach (TerrainGenSurfaceNaturalResourceGroup terrainGenSurfaceNaturalResourceGroup in stoneGroups)
								{
									float distance = FloorIntVector2.Distance(frontCoord, terrainGenSurfaceNaturalResourceGroup.centreCoord);
									if (distance < stoneSearchRadius)
									{
										hasNearbyStone = true;
										break;
									}
									if (distance < nearestStoneDistance)
									{
										nearestStoneDistance = distance;
									}
								}
							}
							// Sites without nearby stone are rejected, but the one nearest to
							// stone becomes the fallback. When the mass has no stone groups, the
							// distance stays at float.MaxValue and no fallback is recorded.
							if (!hasNearbyStone)
							{
								if (nearestStoneDistance < closestStoneDistance)
								{
									terrainGenPlayerData.coord = frontCoord;
									terrainGenPlayerData.rotation = direction;
									closestStoneDistance = nearestStoneDistance;
								}
								isValid = false;
							}
						}
						// Rejects sites where any footprint tile or its 8 neighbours has stone as
						// its first occupier, so the start does not sit directly on a stone
						// deposit.
						if (isValid)
						{
							foreach (BuildingBaseOffset buildingBaseOffset2 in baseOffsets)
							{
								for (int offsetX = -1; offsetX <= 1 && isValid; offsetX++)
								{
									for (int offsetY = -1; offsetY <= 1 && isValid; offsetY++)
									{
										FloorIntVector2 rotatedOffset2 = FloorIntVector2.Rotate(buildingBaseOffset2.coord, direction.ToRotationInt());
										FloorIntVector2 checkCoord = coord + rotatedOffset2 + new FloorIntVector2(offsetX, offsetY);
										if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < this.width && checkCoord.y < this.height)
										{
											TerrainGenTileData checkTile = this.tileDatas[checkCoord.x, checkCoord.y];
											if (checkTile.occupiers != null && checkTile.occupiers.Count > 0 && checkTile.occupiers[0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource)checkTile.occupiers[0]).naturalResourceTypeId == NaturalResourceID.STONE)
											{
												isValid = false;
											}
										}
									}
								}
								if (!isValid)
								{
									break;
								}
							}
						}
						if (isValid)
						{
							terrainGenPlayerData.coord = frontCoord;
							terrainGenPlayerData.rotation = direction;
							isFound = true;
							break;
						}
					}
				}
			}
			Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());
			// Clears a 5×5 area around each footprint tile and then a 7×7 area around the start
			// coordinate. Trees, rocks and resources placed earlier are removed there, while
			// heights are left unchanged.
			foreach (BuildingBaseOffset buildingBaseOffset3 in baseOffsets)
			{
				for (int offsetX = -2; offsetX <= 2; offsetX++)
				{
					for (int offsetY = -2; offsetY <= 2; offsetY++)
					{
						FloorIntVector2 rotatedOffset3 = FloorIntVector2.Rotate(buildingBaseOffset3.coord, terrainGenPlayerData.rotation.ToRotationInt());
						FloorIntVector2 clearCoord = terrainGenPlayerData.coord + rotatedOffset3 + new FloorIntVector2(offsetX, offsetY);
						if (clearCoord.x >= 0 && clearCoord.y >= 0 && clearCoord.x < this.width && clearCoord.y < this.height)
						{
							this.tileDatas[clearCoord.x, clearCoord.y].ClearOccupiers();
						}
					}
				}
			}
			int clearRadiusX = 3;
			int clearRadiusY = 3;
			for (int offsetX = -clearRadiusX; offsetX <= clearRadiusX; offsetX++)
			{
				for (int offsetY = -clearRadiusY; offsetY <= clearRadiusY; offsetY++)
				{
					FloorIntVector2 areaCoord = terrainGenPlayerData.coord + new FloorIntVector2(offsetX, offsetY);
					if (areaCoord.x >= 0 && areaCoord.y >= 0 && areaCoord.x < this.width && areaCoord.y < this.height)
					{
						this.tileDatas[areaCoord.x, areaCoord.y].ClearOccupiers();
					}
				}
			}
			this.settings.players.Add(terrainGenPlayerData);
			if (terrainGenPlayerData == null)
			{
				Debug.LogError("#TERRAINGEN# No HQ!");
			}
		}
	}

	/// <summary>
	/// Copies each tile's four corner heights into its floor tile's land layer and confirms the
	/// upper heights. The extra grid row and column exist only in tileDatas and are not copied.
	/// </summary>
	private void ConfirmHeights()
	{
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				// OnGameGeneration runs on each floor tile before its heights are set.
				FloorTile floorTile = this.floorTiles[i, j];
				floorTile.OnGameGeneration();
				FloorTileLayer landLayer = floorTile.landLayer;
				landLayer.SetTileHeight(this.tileDatas[i, j].heightData);
				landLayer.ConfirmUpperHeights(true);
			}
		}
	}

	/// <summary>
	/// Flood-fills land tiles into numbered masses starting at id 1, and recounts playable and
	/// water tiles. The count argument only decides whether landMassId values left from an earlier
	/// pass are reset to 0 first. Without the reset, the second pass would treat every tile as
	/// already assigned and create no masses.
	/// </summary>
	private void CalculateLandMasses(int count)
	{
		this.landMasses.Clear();
		this.landMassIdDict.Clear();
		this.currentLandMassId = 0;
		this.totalWaterTiles = 0;
		this.totalPlayableTiles = 0;
		if (count > 0)
		{
			for (int i = 1; i < this.width; i++)
			{
				for (int j = 0; j < this.height; j++)
				{
					this.tileDatas[i, j].landMassId = 0;
				}
			}
		}
		// Scans x from 1, so column 0 never seeds or counts as part of a mass from this loop.
		for (int x = 1; x < this.width; x++)
		{
			for (int y = 0; y < this.height; y++)
			{
				TerrainGenTileData terrainGenTileData = this.tileDatas[x, y];
				terrainGenTileData.ProcessLowHeight();
				// Id 0 means unassigned. Each unassigned tile that is not below sea level starts a
				// new mass, and the pathfinder fills the connected tiles.
				if (terrainGenTileData.landMassId == 0 && !terrainGenTileData.IsBelowSeaLevel())
				{
					this.currentLandMassId++;
					TerrainGenLandMass terrainGenLandMass = new TerrainGenLandMass
					{
						id = this.currentLandMassId
					};
					terrainGenLandMass.AddTile(terrainGenTileData);
					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(this.width, this.tileDatas, terrainGenTileData, terrainGenLandMass);
					this.totalPlayableTiles += terrainGenLandMass.playableTiles.Count;
					this.landMasses.Add(terrainGenLandMass);
					this.landMassIdDict[terrainGenLandMass.id] = terrainGenLandMass;
				}
				// Only fully submerged tiles count as water. Partly submerged shore tiles do not.
				if (terrainGenTileData.IsFullyBelowSeaLevel())
				{
					this.totalWaterTiles++;
				}
			}
		}
	}

	/// <summary>
	/// Runs land-group processing on every mass only for the Little and Some water settings. Lots
	/// leaves masses as found.
	/// </summary>
	private void ProcessLandMassLandGroups()
	{
		if (this.settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || this.settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
			{
				terrainGenLandMass.ProcessLandGroups(this.width, this.tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns the occupiers recorded by the generation stages into game entities. It requires
	/// Generate to have run on this instance, since it uses the stored grids and sizes. After a
	/// tile's entities are created, its current heights are saved as the originals.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
	{
		for (int i = 0; i < this.width; i++)
		{
			for (int j = 0; j < this.height; j++)
			{
				FloorTileLayer landLayer = this.floorTiles[i, j].landLayer;
				List<TerrainGenOccupier> occupiers = this.tileDatas[i, j].occupiers;
				if (occupiers != null)
				{
					foreach (TerrainGenOccupier terrainGenOccupier in occupiers)
					{
						switch (terrainGenOccupier.typeId)
						{
						// Mine occupiers are handled under the flora type and tested first.
						// Everything else under this type is created as plain flora at the default
						// rotation, using its stored offset, rotation, scale and colour.
						case EntityInfo.Type.FLORA:
						{
							TerrainGenOccupierMountainMine terrainGenOccupierMountainMine = terrainGenOccupier as TerrainGenOccupierMountainMine;
							if (terrainGenOccupierMountainMine != null)
							{
								FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
								// Mines are created only if the game accepts the position for the
								// mine flora at the stored facing. They are placed with a z offset
								// of -3 and given their resource type.
								if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation).isSuccess)
								{
									((MountainNaturalResourceMine)Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierMountainMine.color, 1f, default(Color))).SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
								}
							}
							else
							{
								TerrainGenOccupierFlora terrainGenOccupierFlora = terrainGenOccupier as TerrainGenOccupierFlora;
								if (terrainGenOccupierFlora != null)
								{
									FloorIntVector2 floorIntVector = FloorIntVector2.DEFAULT_ROTATION;
									if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, landLayer, floorIntVector).isSuccess)
									{
										Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, landLayer, floorIntVector, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f, default(Color));
									}
								}
							}
							break;
						}
						// Each fish occupier creates one rock fish in the tile's top water layer.
						case EntityInfo.Type.WATER_CONTENT:
							Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, this.floorTiles[i, j].GetTopWaterLayer());
							break;
						case EntityInfo.Type.NATURAL_RESOURCE:
						{
							TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = terrainGenOccupier as TerrainGenOccupierNaturalResource;
							// After the resource is created with its amount, each land neighbour
							// not connected to its base layer has the two corners on their shared
							// edge set to the resource tile's heights, so no gap or step opens
							// along that edge.
							NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, landLayer);
							naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);
							List<FloorTileLayer> layerList = ReusableData.GetLayerList();
							naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layerList);
							foreach (FloorTileLayer neighbourLayer in layerList)
							{
								// The corner indices are crossed: neighbour corner 0 takes
								// resource corner 1 and neighbour corner 1 takes resource corner
								// 0. This pairs the ends of the shared edge as seen from each
								// side.
								int[] resourceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbourLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
								int[] neighbourCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - neighbourLayer.coord);
								neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[resourceCornerIndices[1]], true, false);
								neighbourLayer.SetCoreCornerHeight(neighbourCornerIndices[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[resourceCornerIndices[0]], true, false);
							}
							ReusableData.Release(layerList);
							break;
						}
						}
					}
				}
				// Runs for every tile after its occupiers are created, so height edits made for
				// resources are part of the saved originals.
				landLayer.SetOriginalHeights();
			}
		}
	}

	/// <summary>
	/// Intentionally does nothing after generation for this generator.
	/// </summary>
	public void PostGenerate(global::Game game)
	{
	}

	/// <summary>
	/// Land masses from the latest CalculateLandMasses pass, indexed by position. Stages choose
	/// from it at random.
	/// </summary>
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();

	/// <summary>
	/// Maps each land mass id to its mass. Rebuilt on every CalculateLandMasses pass.
	/// </summary>
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

	/// <summary>
	/// Per grid point tile records, sized (width+1)×(height+1). Holds corner heights, mass ids,
	/// rock, mine and reservation flags, and occupiers shared by all stages.
	/// </summary>
	private TerrainGenTileData[,] tileDatas;

	/// <summary>
	/// Sum of playable tiles over all masses. Used as the range for size-weighted mass selection in
	/// GenerateNaturalResources.
	/// </summary>
	private int totalPlayableTiles;

	/// <summary>
	/// Count of fully submerged tiles from the last mass pass. It sets the water ratio that scales
	/// fish budgets.
	/// </summary>
	private int totalWaterTiles;

	/// <summary>
	/// Rock colour range chosen per biome in Generate. Used for mountain flora and mine colours.
	/// </summary>
	private ColourRange currentColourRange;

	private int currentLandMassId;

	private global::Game.Mode gameMode;

	private int width;

	private int height;

	private FloorTile[,] floorTiles;

	/// <summary>
	/// Per resource type amount. It first holds surface totals and is then overwritten with
	/// mountain mine counts.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Per type multiplier on the surface amount range. Only stone is set here, to 1.5.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

	/// <summary>
	/// Extra upper range for mine counts per type. Stone and coal get 1, which lets Plenty roll 3
	/// or 4.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

	private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

	private MapGenerationSettings settings;

	/// <summary>
	/// Seed from the settings. It seeds Unity's Random, offsets the noise sampling, and feeds the
	/// shore hash and tree colours.
	/// </summary>
	private int seed;

	/// <summary>
	/// Hash reseeded per land mass in DecorateTerrainAndGenerateFish to draw the first shore
	/// segment length.
	/// </summary>
	private XXHash xxHash;

	private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();

	private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	/// <summary>
	/// Tiles per Perlin noise unit for the main height layer. Other layers scale it by 2.5, 0.4 and
	/// 0.2.
	/// </summary>
	private double perlinScaleFactor = 30.0;
}
