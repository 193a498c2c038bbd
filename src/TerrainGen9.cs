/*
 * Builds a procedural island map on a tile grid by running a fixed sequence of passes. In order,
 * these are a layered Perlin heightmap, land-mass discovery, shoreline mountain runs with fish,
 * surface deposits and mountain mines, tree clusters, a headquarters spot, and finally the corner
 * heights written onto the floor tiles. Every pass reads and writes the shared TerrainGenTileData
 * grid and the landMasses list rebuilt by CalculateLandMasses. Later passes therefore depend on
 * flags such as hasRock, occupiers, hasMountainMine and isFreeReserved set by earlier ones.
 * Generate must run before GenerateEntities, which turns the recorded occupiers into game
 * entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen9 : TerrainGen
{
	/// <summary>
	/// Grid of per-tile generation data, one larger than the map on each axis so the far-edge
	/// heightmap points have a tile to carry them. Each heightmap point is written into the four
	/// tiles that share it as a corner.
	/// </summary>
	private TerrainGenTileData[,] tileDatas;
	/// <summary>
	/// Sum of playableTiles over all land masses from the latest CalculateLandMasses pass. It is
	/// the roll range when a land mass is picked with weight by size.
	/// </summary>
	private int totalPlayableTiles;
	/// <summary>
	/// Count of tiles fully below sea level from the latest CalculateLandMasses pass. Its share of
	/// the map scales each land mass's fish allocation.
	/// </summary>
	private int totalWaterTiles;
	private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	private ColourRange currentColourRange;
	private int currentLandMassId;

	/// <summary>
	/// First holds the surface deposit total per resource type. GenerateNaturalResources then
	/// overwrites it with the number of mountain mines per type.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Per-type scale on the surface deposit range; types absent from it use 1.
	/// </summary>
	private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
	/// <summary>
	/// Extra amount added to the exclusive upper bound of the mine-count roll for listed types.
	/// Types absent from it read as 0 through TryGetValue.
	/// </summary>
	private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	private Game.Mode gameMode;
	private int width;
	private int height;
	private FloorTile[,] floorTiles;
	private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();
	private MapGenerationSettings settings;
	private int seed;
	/// <summary>
	/// Divisor for noise sample coordinates; larger values stretch terrain features over more
	/// tiles.
	/// </summary>
	private double perlinScaleFactor = 30.0;
	/// <summary>
	/// Reseeded per land mass in DecorateTerrainAndGenerateFish, so the first mountain run length
	/// depends only on the seed and the land mass id.
	/// </summary>
	private XXHash xxHash;
	private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
	private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

	/// <summary>
	/// Copies the settings, seeds both random sources, rebuilds the floor's layer height boundaries
	/// from the biome and sets the static mountain height band. It then allocates the tile grid and
	/// runs the passes. The order matters: fish and mountain runs need land masses, deposits and
	/// trees avoid rock, the start location looks for trees and stone groups, and heights are
	/// confirmed last.
	/// </summary>
	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
	{
		this.settings = settings;

		this.width = floorData.width;
		this.height = floorData.height;
		this.gameMode = gameMode;

		floorTiles = floorData.tiles;


		seed = settings.seed;
		// Seeding Unity's global generator here makes every later Random call in the passes
		// repeatable for the same seed, as long as the calls happen in the same order.
		UnityEngine.Random.InitState(this.seed);
		xxHash = new XXHash(settings.seed);

		floorData.layerHeightBoundaries.Clear();
		BiomeDataInfo biomeDataInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => { return _biome.biomeId == settings.biomeType; });
		if (biomeDataInfo != null)
		{
			foreach (TerrainHeightBoundary item in biomeDataInfo.terrainHeightBoundaries)
			{
				var heightBoundary = item;
				
				// Boundaries flagged addSeaHeight are given relative to sea level and become
				// absolute by adding FloorData.seaLevel, so a boundary of 5 becomes seaLevel + 5.
				if (heightBoundary.addSeaHeight == true)
                {
					heightBoundary.height += FloorData.seaLevel;
                }

				floorData.layerHeightBoundaries.Add(heightBoundary);
			}
		}

		// Only the first rock height band is read; with no bands the mountain range falls back to
		// 23 to 28. These are static fields, so the values apply to every TerrainGenTileData
		// rather than only to this grid.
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

		
		// Width+1 by height+1, so that grid point (width, height) exists as a corner for the last
		// real tile.
		this.tileDatas = new TerrainGenTileData[this.width + 1, this.height + 1];
		// Picks the rock colour range for mountains and mines; any biome other than Desert or Snow
		// uses the same range as Default.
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

		this.GenerateTerrain();
		this.DecorateTerrainAndGenerateFish();
		this.GenerateNaturalResources();
		this.GenerateTrees();
		this.GenerateStartingLocations();
		this.ConfirmHeights();
	}

	/// <summary>
	/// Builds the heightmap from three Perlin layers and stretches and sharpens the land above sea
	/// level. It then finds land masses twice, before and after land-group processing, and
	/// finalises each mass from the second pass.
	/// </summary>
	private void GenerateTerrain()
	{
		//default values:
		int baseHeight = 100;
		float heightFactor = 70f;

		// The defaults of 100 and 70 hold unless the active generation spec has an entry for the
		// chosen water amount. In that case both the base height and the height range come from
		// that entry.
		MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightTypeSpec;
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
				// Each tile holds four corner heights in heightData, and the heightmap loop below
				// fills them from shared grid points.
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
				// Offsetting the sample by seed % 10000 moves each seed to a different region of
				// the noise field. The other layers use 11111 and 9999 so the three layers do not
				// line up. This layer adds 0 up to about heightFactor, with features roughly 30
				// tiles across.
				double perlinx = (seed % 10000 + (double)i) / perlinScaleFactor;
				double perliny = (seed % 10000 + (double)j) / perlinScaleFactor;
				int perlin1 = Mathf.FloorToInt(Mathf.PerlinNoise((float)perlinx, (float)perliny) * (float)heightFactor); //smoothed noise/bands of height

				// Divisor 75 (30·2.5) gives the slowest variation of the three layers. Subtracting
				// 0.5 centres it, so it adds roughly −heightFactor to +heightFactor.
				perlinx = (seed % 11111 + (double)i) / (perlinScaleFactor * 2.5);
				perliny = (seed % 11111 + (double)j) / (perlinScaleFactor * 2.5);
				int perlin2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinx, (float)perliny) - 0.5f) * (heightFactor * 2f)); //more noisy

				// Divisor 12 (30·0.4) gives the fastest variation of the three layers, adding
				// roughly ±0.3·heightFactor.
				perlinx = (seed % 9999 + (double)i) / (perlinScaleFactor * 0.4f);
				perliny = (seed % 9999 + (double)j) / (perlinScaleFactor * 0.4f);
				int perlin3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinx, (float)perliny) - 0.5f) * (heightFactor * 0.6f)); //big height changes over distance

				// With the defaults (base 100, factor 70), the sum lands roughly between 9 and 191
				// before the stretch below.
				int noiseValue = baseHeight + perlin1 + perlin3 + perlin2;

				int seaLevel = FloorData.seaLevel;
				int maxCap = 130;
				int range = 60;
				// Land above sea level is stretched so that 60 units above sea level maps to 130,
				// and a value 30 above sea level lands halfway between seaLevel and 130. Values at
				// or below sea level are left untouched, so the sea floor keeps its shape.
				if (noiseValue > seaLevel)
				{
					float stretchFactor = (noiseValue - seaLevel) / (float)range;
					noiseValue = Mathf.FloorToInt(seaLevel + (maxCap - seaLevel) * stretchFactor);
				}

                // Above 115 the slope is quadrupled, so 120 becomes 120 + 3·5 = 135, which
                // sharpens the highest ground into peaks.
                if (noiseValue > 115)
                {
					noiseValue += Mathf.FloorToInt(3 * (noiseValue - 115));
                }

				// Grid point (i, j) is corner 2 of tile (i, j), corner 3 of tile (i−1, j), corner
				// 0 of tile (i, j−1) and corner 1 of tile (i−1, j−1). Every tile with x below
				// width and y below height therefore gets all four corners from points (x, y),
				// (x+1, y), (x, y+1) and (x+1, y+1). Neighbouring tiles always agree on a shared
				// corner; the extra last row and column hold only partial corners.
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

		// The first pass finds land masses on the raw heightmap so land-group processing has
		// masses to work on. The second pass rebuilds the lists, ids and totals from scratch
		// afterwards, and its results are what every later pass uses.
		this.CalculateLandMasses(0); //land processing
		this.ProcessLandMassLandGroups();

		this.CalculateLandMasses(1);

		// Uses the same range as CalculateLandMasses, so column 0 and the extra last row and
		// column are not processed.
		for (x = 1; x < this.width; x++)
		{
			for (y = 0; y < this.height; y++)
			{
				this.tileDatas[x, y].ProcessLowHeight();
			}
		}

		// Finalise runs only on masses from the second pass, since that pass cleared the first
		// pass's list.
		foreach (TerrainGenLandMass landMass in this.landMasses)
		{
			landMass.Finalise();
		}
	}

	/// <summary>
	/// For each land mass, walks its shoreTiles laying alternating runs of mountains and open
	/// shore, and draws fish inside the open runs. It then puts rock and a tall mountain on every
	/// tile in the mass's mountainTiles.
	/// </summary>
	private void DecorateTerrainAndGenerateFish()
	{
		// Fraction of the map that is fully underwater; a wetter map gets fewer fish per shore
		// tile below.
		float waterShare = totalWaterTiles / (float)(this.width * this.height);

		foreach (TerrainGenLandMass landMass in this.landMasses)
		{
			// Masses whose shoreline is at or below this count get no shoreline runs or fish.
			// Little needs more than 10 shore tiles, Some and Lots more than 50, and any other
			// water amount only more than 0.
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
				// Scales run lengths by shoreline length, clamped to 1..5. For example, 130 shore
				// tiles give 130/40 = 3.25, which rounds to 3; 20 tiles give 0.5, which is raised
				// to 1.
				int sizeFactor = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
				if (sizeFactor > 5)
				{
					sizeFactor = 5;
				}
				else if (sizeFactor < 1)
				{
					sizeFactor = 1;
				}
				UnityEngine.Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", new object[]
				{
					sizeFactor,
					landMass.shoreTiles.Count
				});
				// Unity's integer Range excludes the upper bound, so Few yields 15 to 24, Medium
				// 40 to 49 and Plenty 70 to 99; None and any other type leave 0.
				int fishAllocation = 0;
				switch (this.settings.fishAmountType)
				{
					case MapGenerationSettings.FishAmountType.None:
						fishAllocation = 0;
						break;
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
				UnityEngine.Debug.Log("[0] ---fishAllocation:" + fishAllocation.ToString());
				// The base allocation is multiplied by floor(shore tiles / (80 · waterShare)). For
				// example, 130 shore tiles at waterShare 0.5 give floor(3.25) = 3, so 20 becomes
				// 60; at waterShare 0.9 the factor is floor(1.8) = 1.
				fishAllocation = Mathf.FloorToInt(fishAllocation * (float)Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * waterShare)));
				UnityEngine.Debug.Log("[1] ---fishAllocation:" + fishAllocation.ToString());
				xxHash.SetSeed(seed + landMass.id);
				// The walk starts inside a mountain run whose length comes from xxHash and so
				// depends only on seed and land mass id; all later run lengths use
				// UnityEngine.Random.
				int mountainGapCountdown = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
				int fishGapCountdown = 0;
				int fishCountdown = 0;
				int runPosition = 0;
				bool drawingMountains = true;
				// Walks the shore list from its last tile to its first. mountainGapCountdown
				// counts down the current run. runPosition counts tiles since the run began and is
				// compared with fishGapCountdown to decide where fish go in an open run.
				for (int j = landMass.shoreTiles.Count; j-- > 0;)
				{
					runPosition++;
					if (drawingMountains)
					{
						TerrainGenTileData shoreTile = landMass.shoreTiles[j];
						// Rock is set on the 2x2 block whose lower-left corner is the shore tile.
						// The grid's extra row and column keep x+1 and y+1 inside the array for
						// any tile with x below width and y below height.
						shoreTile.hasRock = true;
						this.tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
						this.tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
						this.tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;
						shoreTile.AddOccupier(new TerrainGenOccupierFlora
						{
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = UnityEngine.Random.Range(-20f, -30f),
							subRotation = UnityEngine.Random.Range(0f, 360f),
							color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
						});
					}
					else if (fishGapCountdown == runPosition)
					{
						// Fires when runPosition reaches fishGapCountdown inside an open run.
						// fishAllocation is passed by reference so the drawing call can lower what
						// remains for this land mass.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(this.width, fishCountdown, ref fishAllocation, landMass, this.tileDatas, landMass.shoreTiles[j], WaterContentID.ROCK_FISH);

						// Few draws at most one fish group per open run. Medium pushes the next
						// draw 100–149 tiles further into the same run and Plenty 50–69 tiles, and
						// that draw only fires if the run is long enough.
						switch (this.settings.fishAmountType)
						{
							case MapGenerationSettings.FishAmountType.Few:
								break;
							case MapGenerationSettings.FishAmountType.Medium:
								fishGapCountdown += UnityEngine.Random.Range(100, 150);
								break;
							case MapGenerationSettings.FishAmountType.Plenty:
								fishGapCountdown += UnityEngine.Random.Range(50, 70);
								break;
						}
					}
					mountainGapCountdown--;
					// When a run ends, the mode flips and runPosition restarts at 0. Mountain runs
					// then last 20·sizeFactor to 50·sizeFactor−1 tiles and open runs 15·sizeFactor
					// to 40·sizeFactor−1.
					if (mountainGapCountdown == 0)
					{
						runPosition = 0;
						drawingMountains = !drawingMountains;
						if (drawingMountains)
						{
							mountainGapCountdown = UnityEngine.Random.Range(20 * sizeFactor, 50 * sizeFactor);
						}
						else
						{
							mountainGapCountdown = UnityEngine.Random.Range(15 * sizeFactor, 40 * sizeFactor);
							if (fishAllocation > 0)
							{
								switch (this.settings.fishAmountType)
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

								// The first fish spot must be at least 6 tiles into the open run
								// and at least 6 before the run or the remaining j shore tiles
								// end. For example, with sizeFactor 2, a 50-tile run and j = 200,
								// maxGap is 44, so Few picks 6..43, Medium 6..24 and Plenty 6..15.
								// If that window is empty, fishCountdown drops to 0.
								int minGap = 6;
								int maxGap = Mathf.Min(mountainGapCountdown, j) - 6;
								if (minGap < maxGap)
								{
									switch (this.settings.fishAmountType)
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
						}
					}
				}
			}

			//add rock on mountain tiles
			foreach (TerrainGenTileData mountainTile in landMass.mountainTiles)
			{
				mountainTile.hasRock = true;
                mountainTile.AddOccupier(new TerrainGenOccupierFlora()
                {
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = UnityEngine.Random.Range(0f, 360f),
                    color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
                });
                this.tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
                this.tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
                this.tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
            }
		}

	}

	/// <summary>
	/// Works in two stages: surface deposits per resource type spread over land masses weighted by
	/// size, then mountain mines placed facing open ground with cleared space in front. Both stages
	/// stop after a fixed attempt budget, so the rolled totals are targets that may not all be
	/// placed.
	/// </summary>
	private void GenerateNaturalResources()
	{
		// These defaults apply when the amount type is none of Few, Medium or Plenty.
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

		// With no land masses, neither deposits nor mines can be placed.
		if(landMasses.Count == 0)
        {
			return;
        }

		// Stone gets 1.5 times the range; with Medium it rolls 225 to 374 instead of 150 to 249.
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

			// Allows up to 100 deposit attempts per type. Skipped attempts also use up the budget,
			// so part of the total may stay unplaced.
			while (total > 0 && attempts-- > 0)
			{
				// Picks a land mass with probability proportional to its playable tiles. With
				// masses of 300 and 100, rolls 0..299 pick the first and 300..399 the second. If
				// the roll passes every cumulative count, randomLandMass stays null and the
				// attempt is skipped.
				var playableTileRoll = UnityEngine.Random.Range(0, totalPlayableTiles);
				
				//get a random land mass
				TerrainGenLandMass randomLandMass = null;
				int currentCount = 0;

				foreach(var landMass in landMasses)
                {
					currentCount += landMass.totalPlayableTiles;

					if (playableTileRoll < currentCount)
                    {
						randomLandMass = landMass;
						break;
                    }
                }

				if (randomLandMass == null || randomLandMass.landTiles.Count <= 30)
                {
					continue;
                }

				var depositAmount = UnityEngine.Random.Range(20, 80);
				// Larger masses get larger deposits: 450 land tiles give ceil(2.25) = 3, so 20..79
				// becomes 60..237, and from 600 tiles on the factor stays at 4. The result is
				// capped at what remains of the total.
				int sizeFactor = Mathf.CeilToInt(Mathf.Min(4f, randomLandMass.landTiles.Count / 200f));
				depositAmount *= sizeFactor;
				if (depositAmount > total)
				{
					depositAmount = total;
				}

				TerrainGenTileData centreTile = null;
				var centreFound = false;

				var centreAttempts = 20;
				while (!centreFound && centreAttempts-- > 0)
				{
					centreTile = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];

					// The candidate must be empty and have all corners above 94 but not all above
					// 115. If all 20 tries fail, the last tile tried is still used, because
					// centreTile is only null when the list was empty.
					if (centreTile.occupiers == null && centreTile.IsAllAboveHeight(94) && !centreTile.IsAllAboveHeight(115))
					{
						centreFound = true;
					}
				}

				// exit early if fail to find a spot
				if (centreTile == null)
				{
					continue;
				}

				// Starts empty. The drawing call fills naturalResources and amount and takes what
				// it placed off total by reference; groups that placed nothing are dropped.
				var result = new TerrainGenSurfaceNaturalResourceGroup() { naturalResourceTypeId = item.Key, amount = 0, naturalResources = new List<TerrainGenOccupierNaturalResource>() };

				FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(this.width, result, depositAmount, ref total, randomLandMass, this.tileDatas, centreTile);

				if (result.amount > 0)
				{
					result.Complete();
					randomLandMass.AddNaturalResourceGroup(result);
				}
			}
		}

		// Sets the mine count per type: Few 1, Medium 2, Plenty 3 or 4, otherwise 0.
		var minMines = 0;
		var maxMines = 0;
		switch (this.settings.naturalResourceAmountType)
		{
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minMines = 1;
				maxMines = 1;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minMines = 2;
				maxMines = 2;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minMines = 3;
				maxMines = 4;
				break;
			default:
				break;
		}
		// Stone and coal raise the exclusive upper bound of the roll by one. With Plenty, Range(3,
		// 5) yields 3 or 4 while other types get Range(3, 4) = 3. With Few or Medium, the extra
		// still yields only 1 or 2.
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
		naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

		foreach (NaturalResourceID item in Game.instance.codex.GetNaturalResourceTypeIds())
		{
			int extraCount;
			naturalResourceExtraMountainMineCountDict.TryGetValue(item, out extraCount);
			// From here on, naturalResourceAmountDict holds mine counts instead of deposit totals.
			naturalResourceAmountDict[item] = UnityEngine.Random.Range(minMines, maxMines + extraCount);
		}

		FloraInfo floraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

		// These offsets are in mine-local space and are rotated by the mine's facing before use.
		// After a mine is placed, these tiles lose their occupiers and may each get a tall
		// mountain.
		List<FloorIntVector2> allowedEntranceOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(0, 1),
			new FloorIntVector2(-1, 1),
			new FloorIntVector2(1, 1),
			new FloorIntVector2(0, 2),
			new FloorIntVector2(-1, 2),
			new FloorIntVector2(1, 2)
		};

		// Tiles that must be above sea level and free of rock, mines and reservations for a mine
		// to fit. After placement they are reserved, so later mines cannot claim them, and their
		// occupiers are cleared.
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

		// A column three tiles to one side of the anchor. If it fails, the mirrored column on the
		// other side is tried, and either side passing is enough.
		List<FloorIntVector2> requiredSpaceOffsets = new List<FloorIntVector2>
		{
			new FloorIntVector2(-3, -1),
			new FloorIntVector2(-3, -2),
			new FloorIntVector2(-3, -3),
            new FloorIntVector2(-3, -4)
		};

		// Footprint of the tall mountain, used to test whether one can stand on each entrance
		// tile.
		var baseOffsets = CustomEnumExt.ToInfo(FloraID.MOUNTAIN_2_2_C_TALL).baseOffsets;

		foreach (KeyValuePair<NaturalResourceID, int> item in this.naturalResourceAmountDict)
		{
			int remainingMines = item.Value;
			int mineAttempts = 100;
			// Allows up to 100 tries per type, each choosing a land mass uniformly rather than by
			// size.
			while (remainingMines > 0 && mineAttempts-- > 0)
			{
				int index = UnityEngine.Random.Range(0, this.landMasses.Count);
				TerrainGenLandMass randomLandMass = this.landMasses[index];

				const int mountainMinimum = 80;

				// Each entry already in shaftMineDict raises the requirement by 60, so a mass with
				// two entries needs more than 200 land tiles.
				int requiredLandTiles = mountainMinimum;

				if (randomLandMass.shaftMineDict != null)
				{
					requiredLandTiles += randomLandMass.shaftMineDict.Count * 60;
				}

				if (randomLandMass.landTiles.Count <= requiredLandTiles)
				{
					continue;
				}

				bool isConfirmed = false;
				int anchorAttempts = 20;
				while (!isConfirmed && anchorAttempts-- > 0)
				{
					TerrainGenTileData candidateTile = null;
					FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;
					// Half the time, or always when the mass has no mountain tiles, the anchor is
					// a random playable tile facing one of the first three entries of
					// FloorIntVector2.directions. Otherwise it is ground two tiles away from a
					// random mountain tile.
					if (UnityEngine.Random.Range(0, 2) == 0 || randomLandMass.mountainTiles.Count == 0)
					{
						// The do-while makes up to 11 picks. If all of them are occupied, the last
						// pick is still used and the checks below decide.
						int freeTileAttempts = 10;
						do
						{
							candidateTile = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];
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
						TerrainGenTileData mountainTile = randomLandMass.mountainTiles[UnityEngine.Random.Range(0, randomLandMass.mountainTiles.Count)];

						// Mountain tiles with all corners above 113 are skipped, and the continue
						// still uses up one anchor attempt.
						if (mountainTile.IsAllAboveHeight(113))
						{
							continue;
						}

						FloorIntVector2[] directions = FloorIntVector2.directions;
						for (int i = 0; i < directions.Length; i++)
						{
							// Scans the directions in order and takes the first tile two steps out
							// whose corners are all above 93 but not all above 115 and which has
							// no rock. That tile becomes the candidate and its direction the
							// facing. If none qualifies, candidateTile stays null and the attempt
							// is spent.
							FloorIntVector2 groundCoord = mountainTile.coord + directions[i] * 2;
							if (groundCoord.x < 0 || groundCoord.y < 0 || groundCoord.x >= this.width || groundCoord.y >= this.height)
							{
								continue;
							}

							var groundTile = this.tileDatas[groundCoord.x, groundCoord.y];

							if (groundTile.IsAllAboveHeight(93) && !groundTile.IsAllAboveHeight(115) && groundTile.hasRock == false)
							{
								direction = directions[i];//directions
								candidateTile = this.tileDatas[groundCoord.x, groundCoord.y];
								break;
							}
						}
					}

					//get dirt tile or mountain tile
					if (candidateTile != null)
					{
						// Tries the candidate and its eight neighbours as the mine anchor, from
						// (+1, +1) down to (−1, −1), and stops at the first one that passes every
						// check.
						for (int j = 1; j >= -1; j--)
						{
							for (int k = 1; k >= -1; k--)
							{
								var checkCoord = new FloorIntVector2(candidateTile.coord.x + j, candidateTile.coord.y + k);
								if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= this.width || checkCoord.y >= this.height)
								{
									isConfirmed = false;
									break;
								}

								//3x3 to mine from
								var anchorTile = this.tileDatas[checkCoord.x, checkCoord.y];

								// The tile two steps ahead of the anchor, in the facing direction,
								// must be free of rock.
								var aheadCoord = anchorTile.coord + direction * 2;
								if (aheadCoord.x < 0 || aheadCoord.y < 0 || aheadCoord.x >= this.width || aheadCoord.y >= this.height)
								{
									isConfirmed = false;
									break;
								}
								if (this.tileDatas[aheadCoord.x, aheadCoord.y].hasRock)
								{
									isConfirmed = false;
									break;
								}

								isConfirmed = true;
								// Each footprint tile of the mine, rotated by the facing, must be
								// in bounds, unoccupied, free of other mines, not below sea level
								// and not reserved.
								foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
								{
									var rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
									var footprintCoord = anchorTile.coord + rotatedOffset;
									if (footprintCoord.x < 0 || footprintCoord.y < 0 || footprintCoord.x >= this.width || footprintCoord.y >= this.height)
									{
										isConfirmed = false;
										break;
									}
									TerrainGenTileData footprintTile = this.tileDatas[footprintCoord.x, footprintCoord.y];
									if (footprintTile.occupiers != null)
									{
										isConfirmed = false;
										break;
									}
									if (footprintTile.hasMountainMine)
									{
										isConfirmed = false;
										break;
									}
									if (footprintTile.IsBelowSeaLevel())
									{
										isConfirmed = false;
										break;
									}
									if (footprintTile.isFreeReserved)
									{
										isConfirmed = false;
										break;
									}
								}

								if (isConfirmed)
								{
									foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
									{
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(frontOffset, direction.ToRotationInt());
										FloorIntVector2 frontCoord = anchorTile.coord + rotatedOffset;
										if (frontCoord.x < 0 || frontCoord.y < 0 || frontCoord.x >= this.width || frontCoord.y >= this.height)
										{
											isConfirmed = false;
											break;
										}
										TerrainGenTileData frontTile = this.tileDatas[frontCoord.x, frontCoord.y];
										if (frontTile.IsBelowSeaLevel())
										{
											isConfirmed = false;
											break;
										}
										if (frontTile.hasRock)
										{
											isConfirmed = false;
											break;
										}
										if (frontTile.hasMountainMine)
										{
											isConfirmed = false;
											break;
										}
										if (frontTile.isFreeReserved)
										{
											isConfirmed = false;
											break;
										}
									}
								}
								if (isConfirmed)
								{
									foreach (FloorIntVector2 sideOffset in requiredSpaceOffsets)
									{
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(sideOffset, direction.ToRotationInt());
										FloorIntVector2 sideCoord = anchorTile.coord + rotatedOffset;
										if (sideCoord.x < 0 || sideCoord.y < 0 || sideCoord.x >= this.width || sideCoord.y >= this.height)
										{
											isConfirmed = false;
											break;
										}
										TerrainGenTileData sideTile = this.tileDatas[sideCoord.x, sideCoord.y];
										if (sideTile.IsBelowSeaLevel())
										{
											isConfirmed = false;
											break;
										}
										if (sideTile.hasRock)
										{
											isConfirmed = false;
											break;
										}
										if (sideTile.hasMountainMine)
										{
											isConfirmed = false;
											break;
										}
									}
									if (!isConfirmed)
									{
										isConfirmed = true;
										foreach (FloorIntVector2 sideOffset in requiredSpaceOffsets)
										{
											//flip sign for opposite
											FloorIntVector2 mirroredOffset = sideOffset;
											mirroredOffset.x = -mirroredOffset.x;
											FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(mirroredOffset, direction.ToRotationInt());
											FloorIntVector2 sideCoord = anchorTile.coord + rotatedOffset;
											if (sideCoord.x < 0 || sideCoord.y < 0 || sideCoord.x >= this.width || sideCoord.y >= this.height)
											{
												isConfirmed = false;
												break;
											}
											TerrainGenTileData sideTile = this.tileDatas[sideCoord.x, sideCoord.y];
											if (sideTile.IsBelowSeaLevel())
											{
												isConfirmed = false;
												break;
											}
											if (sideTile.hasRock)
											{
												isConfirmed = false;
												break;
											}
											if (sideTile.hasMountainMine)
											{
												isConfirmed = false;
												break;
											}
										}
									}
								}
								if (isConfirmed)
								{
									// On success, the anchor gets the mine occupier and every
									// footprint tile gets a sub-occupier plus the mine flag, so
									// later mine checks reject any overlap.
									anchorTile.AddOccupier(new TerrainGenOccupierMountainMine
									{
										naturalResourceTypeId = item.Key,
										coord = anchorTile.coord,
										rotation = direction,
										color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
									});
									foreach (BuildingBaseOffset baseOffset in floraInfo.baseOffsets)
									{
										var rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
										var footprintCoord = anchorTile.coord + rotatedOffset;

										var footprintTile = this.tileDatas[footprintCoord.x, footprintCoord.y];
										footprintTile.AddOccupier(new TerrainGenOccupierSubOccupier());
										footprintTile.hasMountainMine = true;
									}
									foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
									{
										var rotatedOffset = FloorIntVector2.Rotate(frontOffset, direction.ToRotationInt());
										var frontCoord = anchorTile.coord + rotatedOffset;

										if (frontCoord.x >= 0 && frontCoord.y >= 0 && frontCoord.x < this.width && frontCoord.y < this.height)
										{
											this.tileDatas[frontCoord.x, frontCoord.y].isFreeReserved = true;
										}
									}
									remainingMines--;
									// Entrance tiles lose their occupiers. Each one then gets a
									// tall mountain only if no tile under that mountain holds a
									// natural resource or is reserved.
									foreach (FloorIntVector2 entranceOffset in allowedEntranceOffsets)
									{
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(entranceOffset, direction.ToRotationInt());
										FloorIntVector2 backCoord = anchorTile.coord + rotatedOffset;
										if (backCoord.x >= 0 && backCoord.y >= 0 && backCoord.x < this.width && backCoord.y < this.height)
										{
											TerrainGenTileData backTile = this.tileDatas[backCoord.x, backCoord.y];
											backTile.occupiers = null;
											bool hasFree = true;
											foreach (BuildingBaseOffset rockOffset in baseOffsets)
											{
												FloorIntVector2 rockCoord = new FloorIntVector2(backCoord.x + rockOffset.coord.x, backCoord.y + rockOffset.coord.y);
												if (this.tileDatas[rockCoord.x, rockCoord.y].occupiers != null)
												{
													foreach (TerrainGenOccupier occupier in this.tileDatas[rockCoord.x, rockCoord.y].occupiers)
													{
														if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
														{
															hasFree = false;
															break;
														}
													}
												}
												if (rockCoord.x < 0 || rockCoord.y < 0 || rockCoord.x >= this.width || rockCoord.y >= this.height)
												{
													hasFree = false;
													break;
												}
												if (this.tileDatas[rockCoord.x, rockCoord.y].isFreeReserved)
												{
													hasFree = false;
													break;
												}
											}
											if (hasFree)
											{
												backTile.AddOccupier(new TerrainGenOccupierFlora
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

									// Every front offset was proven in bounds by the front check
									// above, which is why this loop indexes without testing.
									foreach (FloorIntVector2 frontOffset in frontRequiredSpaceOffsets)
									{
										var rotatedOffset = FloorIntVector2.Rotate(frontOffset, direction.ToRotationInt());
										var frontCoord = anchorTile.coord + rotatedOffset;
										var frontTile = this.tileDatas[frontCoord.x, frontCoord.y];
										frontTile.occupiers = null;
									}

									// Leaves the k loop; the check after it leaves the j loop, and
									// the anchor while loop then ends because isConfirmed is true.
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
	/// Scatters tree clusters over every land mass with more than 50 playable tiles. The target per
	/// mass is a fraction of its playable tiles set by biome and tree amount; for example, 400
	/// playable tiles in the Default biome with Medium give 120. Other biomes, and Snow or Desert
	/// with an amount type outside Few, Medium and Plenty, get a target of 0.
	/// </summary>
	private void GenerateTrees()
	{
		int totalTreeCount = 0;
		foreach (TerrainGenLandMass terrainGenLandMass in this.landMasses)
		{
			if (terrainGenLandMass.playableTiles.Count <= 50)
			{
				continue;
			}

			int treeAmount = 0;
			switch (settings.biomeType)
			{
				case BiomeId.Snow:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.4f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.7f);
							break;
					}
					break;
				case BiomeId.Desert:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.02f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.1f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
							break;
					}
					break;
				case BiomeId.Default:
					switch (this.settings.treeAmountType)
					{
						case MapGenerationSettings.TreeAmountType.Few:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.05f);
							break;
						case MapGenerationSettings.TreeAmountType.Medium:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.3f);
							break;
						case MapGenerationSettings.TreeAmountType.Plenty:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.5f);
							break;
						default:
							treeAmount = Mathf.FloorToInt(terrainGenLandMass.playableTiles.Count * 0.2f);
							break;
					}
					break;
			}


			int totalTiles = terrainGenLandMass.playableTiles.Count;
			int attempts = 100;

            // Allows up to 100 cluster attempts per mass. treeAmount is only checked between
            // clusters, so one cluster can plant more trees than remained.
            while (treeAmount > 0 && attempts-- > 0)
			{
				TerrainGenTileData centreTile = terrainGenLandMass.playableTiles[UnityEngine.Random.Range(0, terrainGenLandMass.playableTiles.Count)];

				// Only the centre tile is tested for occupiers; other tiles in the disc are tested
				// only for sea level, height range and rock.
				if (centreTile.occupiers == null || centreTile.occupiers.Count == 0)
				{
					// Trees need every corner above a threshold of 91 to 94, and masses under 300
					// playable tiles always use 94.
					int minTreeHeight = UnityEngine.Random.Range(91, 95);
					if (totalTiles < 300)
					{
						minTreeHeight = 94;
					}

					int clusterSize;
					float noiseThreshold;
					switch (this.settings.biomeType)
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
					
					// The species is chosen once per cluster, cypress or fir with a 40% chance,
					// and is then overridden per tile by biome.
					FloraID floraId = FloraID.CYPRESS_TREE;
					if (UnityEngine.Random.Range(0f, 1f) < 0.4f)
					{
						floraId = FloraID.FIR_TREE;
					}
					for (int i = -clusterSize; i <= clusterSize; i++)
					{
						for (int j = -clusterSize; j <= clusterSize; j++)
						{
							var treeCoord = new FloorIntVector2(centreTile.coord.x + i, centreTile.coord.y + j);

							// The cluster is a disc of radius clusterSize/2 inside a square of side
							// 2·clusterSize+1. Within the disc, Perlin noise at or below noiseThreshold thins it
							// into patches. attempts is added to the noise input so each cluster
							// gets a different pattern.
							if (FloorIntVector2.Distance(centreTile.coord, new FloorIntVector2(centreTile.coord.x + i, centreTile.coord.y + j)) < clusterSize / 2f)
							{
								if (treeCoord.x < 0 || treeCoord.y < 0 || treeCoord.x >= this.width || treeCoord.y >= this.height)
								{
									continue;
								}

								TerrainGenTileData treeTile = this.tileDatas[treeCoord.x, treeCoord.y];
								if (!treeTile.IsBelowSeaLevel() && treeTile.IsAllAboveHeight(minTreeHeight) && !treeTile.IsAllAboveHeight(115) && !treeTile.hasRock)
								{
									double perlinx = (seed % 8888 + treeCoord.x + attempts) / (perlinScaleFactor * 0.2f);
									double perliny = (seed % 8888 + treeCoord.y + attempts) / (perlinScaleFactor * 0.2f);

									if (Mathf.PerlinNoise((float)perlinx, (float)perliny) <= noiseThreshold)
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
												// In the Default biome, a tile whose corners are not
												// all above seaLevel + 4, or any tile on a mass
												// under 160 playable tiles, switches to palm. Since
												// floraId is not reset per tile, the rest of that
												// cluster stays palm.
												if (!treeTile.IsAllAboveHeight(FloorData.seaLevel + 4) || totalTiles < 160)
												{
													floraId = FloraID.PALM_TREE;
												}
												break;
										}

										treeAmount--;
										totalTreeCount++;
										terrainGenLandMass.treeCount++;
										// The colour is keyed on seed + totalTreeCount, while
										// scale, rotation and offsets are rolled per tree.
										treeTile.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = floraId, scale = UnityEngine.Random.Range(0.8f, 1.4f), subRotation = UnityEngine.Random.Range(0, 360), offsetX = UnityEngine.Random.Range(-0.4f, 0.4f), offsetY = UnityEngine.Random.Range(-0.4f, 0.4f), color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(this.seed + totalTreeCount) });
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
	/// Picks one headquarters spot and records it in settings.players, but only for the game mode
	/// whose value is 0. A candidate is a random playable tile of a land mass plus each entry of
	/// FloorIntVector2.directions as the facing. It is accepted only if the marker footprint fits
	/// on dry, rock-free ground, a stone group lies within 25 tiles, and no stone deposit is next
	/// to the footprint. The area around the chosen spot is then cleared of occupiers.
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

			float fallbackDistance = float.MaxValue;
			float maxStoneDistance = 25f;
			bool isPointFound = false;

			// Runs up to 250 rounds, each trying every facing around one random tile.
			while (!isPointFound && attempts-- > 0)
			{
				//pick random land, establish TerrainGenLandMass and check if good enough to put hq in
				TerrainGenLandMass randomLandMass = null;
				int landMassAttempts = 30;
				// Makes up to 31 picks for a mass with at least 100 land tiles, 20 trees and 50
				// stone. If none qualifies, the last pick is used anyway.
				do
				{
					randomLandMass = this.landMasses[UnityEngine.Random.Range(0, this.landMasses.Count)];
					if (randomLandMass.landTiles.Count >= 100 && randomLandMass.treeCount >= 20 && randomLandMass.naturalResourceDict != null && randomLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && randomLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
						break;
                    }
				}
				while (landMassAttempts-- > 0);

				if (randomLandMass != null)
                {
					FloorIntVector2 playableLandCentre = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)].coord;
					foreach (FloorIntVector2 direction in FloorIntVector2.directions)
					{
						bool canUse = true;
						FloorIntVector2 startCoord = playableLandCentre + direction;
						if (startCoord.x < 0 || startCoord.y < 0 || startCoord.x >= this.width || startCoord.y >= this.height)
						{
							canUse = false;
						}
						if (canUse)
						{
							TerrainGenTileData startTile = this.tileDatas[startCoord.x, startCoord.y];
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
							foreach (BuildingBaseOffset baseOffset in hqOffsets)
							{
								FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
								FloorIntVector2 footprintCoord = playableLandCentre + rotatedOffset;
								if (footprintCoord.x < 0 || footprintCoord.y < 0 || footprintCoord.x >= this.width || footprintCoord.y >= this.height)
								{
									canUse = false;
									break;
								}

								TerrainGenTileData footprintTile = this.tileDatas[footprintCoord.x, footprintCoord.y];

								// A footprint tile with all corners above 116 rejects the spot
								// but, unlike the checks below, does not end the loop early.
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

							//don't accept, but save distance if starting location being too far away from surface natural resource
							List<TerrainGenSurfaceNaturalResourceGroup> stoneGroups;
							if (randomLandMass.surfaceNaturalResourceGroupDict != null && randomLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out stoneGroups))
							{
								foreach (TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in stoneGroups)
								{
									float distance = FloorIntVector2.Distance(startCoord, surfaceNaturalResourceGroup.centreCoord);
									if (distance < (float)maxStoneDistance)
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
							// Spots with no stone group within 25 tiles are rejected, but are
							// remembered if their nearest stone group is the closest seen so far.
							// A mass with no stone groups leaves the distance at float.MaxValue,
							// which never beats the starting fallback, so such spots are never
							// remembered.
							if (!stoneNearby)
							{
								//if found better distance from too far away from surface natural resource, process available location further
								if (nearestStoneDistance < fallbackDistance)
								{
									terrainGenPlayerData.coord = startCoord;
									terrainGenPlayerData.rotation = direction;
									fallbackDistance = nearestStoneDistance;
								}
								canUse = false;
							}
						}
						//process further if suitable location
						if (canUse)
						{
							// Rejects the spot if any tile within one step of the footprint has a
							// stone deposit as its first occupier.
							foreach (BuildingBaseOffset baseOffset in hqOffsets)
							{
								for (int dx = -1; dx <= 1; dx++)
								{
									for (int dy = -1; dy <= 1; dy++)
									{
										FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
										FloorIntVector2 checkCoord = playableLandCentre + rotatedOffset + new FloorIntVector2(dx, dy);
										if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < this.width && checkCoord.y < this.height)
										{
											TerrainGenTileData neighbourTile = this.tileDatas[checkCoord.x, checkCoord.y];
											if (neighbourTile.occupiers != null && neighbourTile.occupiers.Count > 0)
											{
												TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = neighbourTile.occupiers[0] as TerrainGenOccupierNaturalResource;
												if (terrainGenOccupierNaturalResource != null && terrainGenOccupierNaturalResource.naturalResourceTypeId == NaturalResourceID.STONE)
												{
													canUse = false;
													break;
												}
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
							isPointFound = true;
							break;
						}
					}
				}
			}
			// If no round succeeded, coord and rotation hold the best fallback found, or whatever
			// the player data held when it was constructed.
			Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord.ToString() + "rot:" + terrainGenPlayerData.rotation.ToString());

			// Clears occupiers within two tiles of every footprint tile and then in a 7x7 square
			// around the start tile, so recorded trees and deposits do not sit on or beside the
			// headquarters.
			foreach (BuildingBaseOffset baseOffset in hqOffsets)
			{
				for (int dx = -2; dx <= 2; dx++)
				{
					for (int dy = -2; dy <= 2; dy++)
					{
						FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, terrainGenPlayerData.rotation.ToRotationInt());
						FloorIntVector2 clearCoord = terrainGenPlayerData.coord + rotatedOffset + new FloorIntVector2(dx, dy);
						if (clearCoord.x >= 0 && clearCoord.y >= 0 && clearCoord.x < this.width && clearCoord.y < this.height)
						{
							this.tileDatas[clearCoord.x, clearCoord.y].ClearOccupiers();
						}
					}
				}
			}
			//extra clear
			int clearRadiusX = 3;
			int clearRadiusY = 3;
			for (int dx = -clearRadiusX; dx <= clearRadiusX; dx++)
			{
				for (int dy = -clearRadiusY; dy <= clearRadiusY; dy++)
				{
					FloorIntVector2 clearCoord = terrainGenPlayerData.coord + new FloorIntVector2(dx, dy);
					if (clearCoord.x >= 0 && clearCoord.y >= 0 && clearCoord.x < this.width && clearCoord.y < this.height)
					{
						this.tileDatas[clearCoord.x, clearCoord.y].ClearOccupiers();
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
	/// Runs last in Generate and gives each floor tile's land layer the four corner heights from
	/// the matching tile data. It covers only the width by height tiles, not the extra row and
	/// column.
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
	/// Finds land masses over columns 1..width−1 and rows 0..height−1 and recounts
	/// totalPlayableTiles and totalWaterTiles. Each tile above sea level with landMassId 0 starts a
	/// new mass with the next id and is passed to ProcessTerrainGenLandMassIds with it. Tiles that
	/// leave that call with a nonzero id start no further mass. A count of 0 skips the id reset,
	/// which GenerateTerrain relies on right after creating fresh tile data.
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

				// Ids start at 1, so 0 marks a tile that no mass has claimed yet.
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

	/// <summary>
	/// Land groups are processed only for Little and Some water; Lots and any other amount skip
	/// this step.
	/// </summary>
	private void ProcessLandMassLandGroups()
	{
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach (TerrainGenLandMass landMass in this.landMasses)
			{
				landMass.ProcessLandGroups(this.width, this.tileDatas);
			}
		}
	}

	/// <summary>
	/// Turns the occupiers recorded by Generate into game entities, so it needs the tile grid from
	/// an earlier Generate call. Each tile's land layer has its original heights recorded after its
	/// occupiers are created, or immediately when it has none.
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
								// After the deposit is created, each neighbouring top land layer
								// not connected to it has the two corners on their shared edge set
								// to the deposit base layer's heights there. The two sides see
								// that edge from opposite directions, which is why index 0 takes
								// the deposit's index 1 corner and index 1 takes its index 0
								// corner.
								NaturalResource rock = Game.instance.CreateNaturalResource(genResource.naturalResourceTypeId, topLandLayer);
								rock.AdjustAmount(genResource.amount);
								var neighbourLayers = ReusableData.GetLayerList();

								rock.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(neighbourLayers);

								foreach (FloorTileLayer layer in neighbourLayers)
								{
									var neighbourMainBaseLayerEntranceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(layer.coord - rock.occupierData.mainBaseLayer.coord);
									var mainLayerEntranceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(rock.occupierData.mainBaseLayer.coord - layer.coord);

									layer.SetCoreCornerHeight(mainLayerEntranceCornerIndices[0], rock.occupierData.mainBaseLayer.upperHeightData[neighbourMainBaseLayerEntranceCornerIndices[1]], true, false);
									layer.SetCoreCornerHeight(mainLayerEntranceCornerIndices[1], rock.occupierData.mainBaseLayer.upperHeightData[neighbourMainBaseLayerEntranceCornerIndices[0]], true, false);
								}

								// Returns the pooled list taken from ReusableData above.
								ReusableData.Release(neighbourLayers);
								break;
							}
						case EntityInfo.Type.FLORA:
							{
								// Mine occupiers arrive under the flora type and are told apart by
								// this cast. The mine is created with its recorded facing and a −3
								// z offset, and is skipped when the position check fails.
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
								// Every water-content occupier becomes a rock fish in the tile's
								// top water layer; the occupier's own fields are not read.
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
