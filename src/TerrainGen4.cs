/*
 * Builds a seeded random map in two phases. Generate turns layered Perlin noise into shared corner
 * heights on a grid of TerrainGenTileData records and groups land into masses. It then places
 * shore and mountain rocks, surface resources, mountain mines, tree clusters and, in GAME mode,
 * one player start, and finally copies the heights to the floor tiles. GenerateEntities must run
 * afterwards on the same instance, because it reads the occupiers Generate left in tileDatas and
 * creates the game entities. Every step draws from one UnityEngine.Random stream seeded from
 * settings.seed, so reordering any call changes the whole map for a given seed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainGen4 : TerrainGen {
	/// <summary>
	/// Rebuilt by every CalculateLandMasses call; ids start at 1 and match the keys of
	/// landMassIdDict.
	/// </summary>
	List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
	Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
	/// <summary>
	/// Generate sizes this width+1 by height+1, so marking the tiles at coord+1 from the last
	/// scanned row or column stays inside the array. GenerateEntities reads only the first width by
	/// height entries.
	/// </summary>
	TerrainGenTileData[,] tileDatas;
	/// <summary>
	/// Used twice in Generate: first as the surface amount per resource type, then overwritten with
	/// the number of mountain mines per type.
	/// </summary>
	Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
	List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();
	/// <summary>
	/// Sum of playable tiles over all masses from the last CalculateLandMasses pass; surface
	/// resource placement draws its weighted mass pick from this range.
	/// </summary>
	int totalPlayableTiles;
	/// <summary>
	/// Counts scanned tiles that pass IsFullyBelowSeaLevel, over columns 1 to width-1 only.
	/// </summary>
	int totalWaterTiles;
	ColourRange currentColourRange;
	List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
	List<FloorIntVector2> useDirs = new List<FloorIntVector2>();
	/// <summary>
	/// Last id handed out. It is reset to 0 so the first mass gets id 1, leaving 0 to mean a tile
	/// with no mass yet.
	/// </summary>
	int currentLandMassId;
	int width;
	int height;
	MapGenerationSettings settings;
	/// <summary>
	/// Reseeded per land mass to draw the first shore rock run length, so that draw depends on the
	/// seed and the mass id, not on how many Random calls came before.
	/// </summary>
	XXHash xxHash;

	/// <summary>
	/// Runs the pipeline in a fixed order, and later stages read flags set by earlier ones
	/// (hasRock, occupiers, isFreeReserved, hasMountainMine), so moving a stage changes what it may
	/// overwrite. If no land mass exists, it returns right after rock placement.
	/// </summary>
	public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode) {
		this.settings = settings;

		this.width = floorData.width;
		this.height = floorData.height;

		FloorTile[,] tiles = floorData.tiles;

		int random = settings.seed;

		// Seeds the single Random stream used by every stage. The same seed and settings reproduce
		// the same map only while the number and order of Random calls stays unchanged.
		Random.InitState(random);

		xxHash = new XXHash(settings.seed);

		tileDatas = new TerrainGenTileData[width + 1, height + 1];

		// Only these three biomes set the rock colour range; any other value leaves
		// currentColourRange as it was.
		switch (settings.biomeType) {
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

		double scale = 30f;

		// These defaults apply when waterAmountType matches none of the cases. A lower ground
		// level shifts every sample down and floods more tiles, and heightMultiplier scales all
		// three octaves.
		int groundLevel = 100;
		float heightMultiplier = 70f;

		switch (settings.waterAmountType) {
			case MapGenerationSettings.WaterAmountType.Little:
				groundLevel = 110;
				heightMultiplier = 50f;
				break;
			case MapGenerationSettings.WaterAmountType.Some:
				groundLevel = 82;
				heightMultiplier = 50f;
				break;
			case MapGenerationSettings.WaterAmountType.Lots:
				groundLevel = 60;
				heightMultiplier = 60f;
				break;
		}

		// Every record is created before the height pass, because that pass also writes into the
		// neighbours at x-1 and z-1.
		for (int x = 0; x < width + 1; x++) {
			for (int z = 0; z < height + 1; z++) {
				tileDatas[x, z] = new TerrainGenTileData() {
					coord = new FloorIntVector2(x, z),
					heightData = new int[4]
				};
			}
		}

		for (int x = 0; x < width + 1; x++) {
			for (int z = 0; z < height + 1; z++) {

				// First octave, offset by the seed so different seeds sample different parts of
				// the noise plane; it adds 0 up to heightMultiplier.
				double xCoord = (random % 10000 + x) / scale;
				double zCoord = (random % 10000 + z) / scale;
				int oct1 = Mathf.FloorToInt(Mathf.PerlinNoise((float)xCoord, (float)zCoord) * heightMultiplier);

				// Second octave samples features 2.5 times wider and is centred on zero, adding
				// between -heightMultiplier and +heightMultiplier. It reuses zCoord from the first
				// octave.
				double xCoord2 = (random % 11111 + x) / (scale * 2.5f);
				zCoord = (random % 11111 + z) / (scale * 2.5f);
				int oct2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)xCoord2, (float)zCoord) - 0.5f) * (heightMultiplier * 2f));

				// Third octave adds fine detail at 0.4 times the scale, between -0.3 and +0.3
				// times heightMultiplier.
				double xCoord3 = (random % 9999 + x) / (scale * 0.4f);
				double zCoord3 = (random % 9999 + z) / (scale * 0.4f);
				int oct3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)xCoord3, (float)zCoord3) - 0.5f) * (heightMultiplier * 0.6f));

				// This local shadows the height field inside the loop body only; the loop bounds
				// still read the field. Example: ground level 100, multiplier 70 and all three
				// noise samples at 0.5 give 100 + 35 + 0 + 0 = 135 before rescaling.
				int height = groundLevel + oct1 + oct3 + oct2;

				int sealLevel = FloorData.seaLevel;

				int maxLimit = 130;
				int maxLimitMultiplier = 60;

				// Heights above sea level are rescaled so that 60 units above sea level lands on
				// 130 and 30 above lands about halfway between sea level and 130. Heights at or
				// below sea level are kept as they are.
				if (height > sealLevel) {
					float diff = height - sealLevel;
					float p = diff / (maxLimitMultiplier);
					height = Mathf.FloorToInt(sealLevel + (maxLimit - sealLevel) * p);
				}

				// Each unit above 115 becomes four units, so 120 becomes 120 + 15 = 135.
				if (height > 115) {
					height += Mathf.FloorToInt((height - 115) * 3);
				}

				// Each grid point is a corner of up to four tiles: corner 2 of tile (x,z), corner
				// 3 of (x-1,z), corner 0 of (x,z-1) and corner 1 of (x-1,z-1). Neighbouring tiles
				// therefore always agree on their shared corners.
				tileDatas[x, z].heightData[2] = height;
				if (x > 0) {
					tileDatas[x - 1, z].heightData[3] = height;
				}
				if (z > 0) {
					tileDatas[x, z - 1].heightData[0] = height;
				}
				if (x > 0 && z > 0) {
					tileDatas[x - 1, z - 1].heightData[1] = height;
				}
			}
		}

		// Order to be done in for the process to work correctly:
		CalculateLandMasses (0);
		// ProcessLandMassLandGroups works on the masses from the first pass. The second pass then
		// rebuilds the masses, the id lookup and both tile totals from the tile state it leaves,
		// after zeroing the old landMassId values so every tile can be claimed again.
		ProcessLandMassLandGroups();
		CalculateLandMasses (1);

		// Same range as CalculateLandMasses: column 0 and the extra last row and column are never
		// processed.
		for (int x = 1; x < width; x++) {
			for (int z = 0; z < height; z++) {

				tileDatas[x, z].ProcessLowHeight();
			}
		}

		foreach (TerrainGenLandMass landMass in landMasses) {

			landMass.Finalise();
		}

		// Fraction of the map fully under water, from the last land mass pass. It divides the
		// shore count below, so more water gives fewer fish spots per shore tile.
		float waterPerentage = totalWaterTiles / (float)(width * height);

		foreach (TerrainGenLandMass landMass in landMasses) {

			// Lots of water leaves the threshold at 0, so every mass with any shore gets rocks.
			// Some or Little need more than 50 shore tiles.
			int threshold = 0;

			switch (settings.waterAmountType) {
				case MapGenerationSettings.WaterAmountType.Some:
				case MapGenerationSettings.WaterAmountType.Little:
					threshold = 50;
					break;
			}


			if (landMass.shoreTiles.Count > threshold) {

				// One rock run per roughly 40 shore tiles, clamped to 1..5: 130 shore tiles give
				// 3, and 300 give 5.
				int rockCount = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);

				if (rockCount > 5) {
					rockCount = 5;
				}

				if (rockCount < 1) {
					rockCount = 1;
				}

				// Budget of fish spots along this shore. It is passed by ref to the fish drawing
				// call, and new fish spans are only set up while it is positive. Example: 160
				// shore tiles at 25% water gives floor(160 / 20) = 8, so 10..29 times 8.
				int waterRatios = Random.Range(10, 30);

				waterRatios = Mathf.FloorToInt(waterRatios * Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * waterPerentage)));

				xxHash.SetSeed(random + landMass.id);


				// The first run is rock and lasts 20 to 30 steps per rock run counted above; later
				// run lengths come from Random.
				int rockToShoreRatio = xxHash.Range(20 * rockCount, 30 * rockCount);

				int currentWaterSpan = 0;
				int currentShoreCount = 0;
				int currentWaterCount = 0;

				bool isCurrentlyRock = true;

				// Walks shoreTiles from the last index down to 0, alternating rock runs and water
				// runs. loopCount is both the current index and the number of tiles still to
				// visit.
				int loopCount = landMass.shoreTiles.Count;

				while (loopCount-- > 0) {

					currentWaterCount++;

					if (isCurrentlyRock) {

						// A rock tile marks itself and the tiles at x+1, y+1 and both +1 as rock,
						// then gets a tall rock flora.
						TerrainGenTileData tileData = landMass.shoreTiles[loopCount];

						tileData.hasRock = true;
						tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
						tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
						tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;

						tileData.AddOccupier(new TerrainGenOccupierFlora() {
							floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
							offsetZ = Random.Range(-20f, -30f),
							subRotation = Random.Range(0f, 360f),
							color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
						});

					} else {

						// Is water span;

						if (currentWaterSpan == currentWaterCount) {
							// currentWaterCount restarts at each run switch and rises every step,
							// so this fires at most once per water run, on its currentWaterSpan-th
							// step.
							FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, currentShoreCount, ref waterRatios, landMass, tileDatas, landMass.shoreTiles[loopCount], WaterContentID.ROCK_FISH);
						}

					}

					// Each step shortens the current run. At zero the run flips between rock and
					// water, and the new length is scaled by rockCount.
					rockToShoreRatio--;

					if (rockToShoreRatio == 0) {
						currentWaterCount = 0;

						isCurrentlyRock = !isCurrentlyRock;

						if (isCurrentlyRock) {
							rockToShoreRatio = Random.Range(30 * rockCount, 100 * rockCount);
						}
						else
						{
							// Water runs last 15..60 times rockCount steps; rock runs last 30..100
							// times rockCount.
							rockToShoreRatio = Random.Range(15 * rockCount, 60 * rockCount);


							if (waterRatios > 0)
							{
								// The fish step is drawn between step 6 and 6 steps before the end
								// of the run or of the remaining shore list, whichever is shorter.
								// Example: a run of 40 with 100 tiles left gives Range(6, 34).
								currentShoreCount = Random.Range(6, 14);

								int shoreStart = 6;
								int shoreEnd = Mathf.Min(rockToShoreRatio, loopCount) - 6;

								if (shoreStart < shoreEnd)
								{
									currentWaterSpan = Random.Range(shoreStart, shoreEnd);
								}
								else
								{
									// The run is too short for both 6-step margins, so the shore
									// count passed to the fish drawing is set to 0.
									currentShoreCount = 0;
								}
							}
						}
					}
				}
			}

			// Mountain tiles get rocks on every mass, whatever the shore threshold, using the same
			// four-tile rock marking.
			foreach (TerrainGenTileData mountainTileData in landMass.mountainTiles) {

				mountainTileData.hasRock = true;

				mountainTileData.AddOccupier(new TerrainGenOccupierFlora() {
					floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
					offsetZ = Random.Range(-20f, -30f),
					subRotation = Random.Range(0f, 360f),
					color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
				});
				tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y].hasRock = true;
				tileDatas[mountainTileData.coord.x, mountainTileData.coord.y + 1].hasRock = true;
				tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y + 1].hasRock = true;
			}
		}

		// Natural resources
		int minRange = 200;
		// Defaults apply when the setting matches none of the cases. Each type's surface amount is
		// drawn from this range, and stone from a range 1.5 times larger.
		int maxRange = 350;

		switch (settings.naturalResourceAmountType) {
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minRange = 100;
				maxRange = 180;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minRange = 150;
				maxRange = 250;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minRange = 350;
				maxRange = 500;
				break;
		}

		// With no masses there is nothing to place on. This return also skips the height copy into
		// floorData.tiles and the terrain boundaries at the end of Generate.
		if (landMasses.Count == 0) {
			return;
		}

		// The int overload of Random.Range excludes its max, so stone with Few is 150..269.
		naturalResourceAmountDict[NaturalResourceID.STONE] = Random.Range(Mathf.FloorToInt(minRange * 1.5f), Mathf.FloorToInt(maxRange * 1.5f));
		naturalResourceAmountDict[NaturalResourceID.CLAY] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.COAL] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.QUARTZ] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.SALT] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.GOLD] = Random.Range(minRange, maxRange);

		foreach (KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict) {

			int amount = kvp.Value;
			int maxAttempts = 100;

			// Each type gets up to 100 tries. A try that finds no usable mass still costs one, so
			// a type can end with part of its amount unplaced.
			while (amount > 0 && maxAttempts-- > 0) {

				// Picks a mass with probability proportional to its totalPlayableTiles by walking
				// cumulative counts. With masses of 100 and 300 tiles, ids 0..99 pick the first
				// and 100..399 the second.
				int id = Random.Range(0, totalPlayableTiles);

				TerrainGenLandMass landMass = null;

				int currentChecked = 0;

				foreach (TerrainGenLandMass checkLandMass in landMasses) {

					currentChecked += checkLandMass.totalPlayableTiles;

					if (id < currentChecked) {
						landMass = checkLandMass;

						break;
					}
				}

				// Masses of 30 land tiles or fewer get no surface resources.
				if (landMass != null && landMass.landTiles.Count > 30) {

					int randomAmount = Random.Range(20, 80);

					// Bigger masses get bigger deposits: the multiplier is 1 up to 200 land tiles
					// and rises by 1 per further 200, up to 4. 450 tiles gives ceil(2.25) = 3.
					int multiplier = Mathf.CeilToInt(Mathf.Min(4f, landMass.landTiles.Count / 200f));

					randomAmount *= multiplier;

					if (randomAmount > amount) {
						randomAmount = amount;
					}

					TerrainGenTileData tileData = null;

					bool suitableLocation = false;


					int maxAttempts2 = 20;

					// Up to 20 samples for an empty tile whose corners are all above 94 but not
					// all above 115.
					while (!suitableLocation && maxAttempts2-- > 0) {
						tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];

						if (tileData.occupiers == null && tileData.IsAllAboveHeight(94) && !tileData.IsAllAboveHeight(115)) {
							suitableLocation = true;
						}
					}

					if (tileData != null) {
						TerrainGenSurfaceNaturalResourceGroup surfaceResourceGroup = new TerrainGenSurfaceNaturalResourceGroup {
							naturalResourceTypeId = kvp.Key,
							amount = 0,
							naturalResources = new List<TerrainGenOccupierNaturalResource>()
						};

						// The drawing call gets the remaining amount by ref and can lower it. The
						// group is kept only if something was placed in it.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, surfaceResourceGroup, randomAmount, ref amount, landMass, tileDatas, tileData);

						if (surfaceResourceGroup.amount > 0) {
							surfaceResourceGroup.Complete();

							landMass.AddNaturalResourceGroup(surfaceResourceGroup);
						}
					}
				}
			}
		}

		// Mountain resource nodes

		minRange = 0;
		// Second use of the amount table: here it holds the number of mountain mines per type. A
		// setting outside the three cases leaves 0..0, which places none.
		maxRange = 0;

		switch (settings.naturalResourceAmountType) {
			case MapGenerationSettings.NaturalResourceAmountType.Few:
				minRange = 1;
				maxRange = 1;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Medium:
				minRange = 2;
				maxRange = 2;
				break;
			case MapGenerationSettings.NaturalResourceAmountType.Plenty:
				minRange = 3;
				maxRange = 4;
				break;
		}

		// Only stone and coal use maxRange + 1. With Plenty they get 3 or 4 mines and the other
		// types exactly 3; Few gives 1 and Medium 2 of every type.
		naturalResourceAmountDict[NaturalResourceID.STONE] = Random.Range(minRange, maxRange + 1);
		naturalResourceAmountDict[NaturalResourceID.CLAY] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.COAL] = Random.Range(minRange, maxRange + 1);
		naturalResourceAmountDict[NaturalResourceID.QUARTZ] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.SALT] = Random.Range(minRange, maxRange);
		naturalResourceAmountDict[NaturalResourceID.GOLD] = Random.Range(minRange, maxRange);

		FloraInfo mineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

		// Coords for adjacent new occupiers (node tiles)

		List<FloorIntVector2> coords3x3 = new List<FloorIntVector2>();

		// Offsets at y 1 and 2, rotated with the mine. After placement these tiles are emptied and
		// refilled with tall rocks where possible.
		coords3x3.Add(new FloorIntVector2(0, 1));
		coords3x3.Add(new FloorIntVector2(-1, 1));
		coords3x3.Add(new FloorIntVector2(1, 1));
		coords3x3.Add(new FloorIntVector2(0, 2));
		coords3x3.Add(new FloorIntVector2(-1, 2));
		coords3x3.Add(new FloorIntVector2(1, 2));

		List<FloorIntVector2> coords5x5 = new List<FloorIntVector2>();

		// Offsets at y -2 to -4, rotated with the mine. This area must be dry, rock-free,
		// mine-free and unreserved before a mine is placed, and it is reserved and emptied
		// afterwards.
		coords5x5.Add(new FloorIntVector2(0, -2));
		coords5x5.Add(new FloorIntVector2(-1, -2));
		coords5x5.Add(new FloorIntVector2(-2, -2));
		coords5x5.Add(new FloorIntVector2(1, -2));
		coords5x5.Add(new FloorIntVector2(2, -2));
		coords5x5.Add(new FloorIntVector2(0, -3));
		coords5x5.Add(new FloorIntVector2(-2, -3));
		coords5x5.Add(new FloorIntVector2(-1, -3));
		coords5x5.Add(new FloorIntVector2(1, -3));
		coords5x5.Add(new FloorIntVector2(2, -3));
		coords5x5.Add(new FloorIntVector2(0, -4));
		coords5x5.Add(new FloorIntVector2(-1, -4));
		coords5x5.Add(new FloorIntVector2(1, -4));

		List<FloorIntVector2> coordsLeft = new List<FloorIntVector2>();

		// A column at x -3. The check below also tries it mirrored to x +3, and only one side
		// needs to pass.
		coordsLeft.Add(new FloorIntVector2(-3, -1));
		coordsLeft.Add(new FloorIntVector2(-3, -2));
		coordsLeft.Add(new FloorIntVector2(-3, -3));
		coordsLeft.Add(new FloorIntVector2(-3, -4));

		// Base offsets of the tall rock, used unrotated to test whether a refill rock would touch
		// a reserved tile.
		List<BuildingBaseOffset> centerBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

		foreach (KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict) {

			int amount = kvp.Value;
			int maxAttempts = 100;

			while (amount > 0 && maxAttempts-- > 0) {

				// Unlike surface resources, the mass here is drawn uniformly, not weighted by
				// size.
				int randomLandMassIndex = Random.Range(0, landMasses.Count);

				TerrainGenLandMass landMass = landMasses[randomLandMassIndex];

				// Adjusts how many of each mountain resource we should spawn
				int minResourceLandArea = 80;

				// Each entry already in shaftMineDict raises the requirement by 60 land tiles, so
				// a mass with 2 entries needs more than 200.
				if (landMass.shaftMineDict != null) {
					minResourceLandArea += landMass.shaftMineDict.Count * 60;
				}

				if (landMass.landTiles.Count > minResourceLandArea) {

					bool suitableLocation = false;
					int maxAttempts2 = 20;

					while (!suitableLocation && maxAttempts2-- > 0) {

						TerrainGenTileData tileData = null;

						FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

						// Half the time, and always when the mass has no mountain tiles, the
						// anchor is a random playable tile with a random rotation. The do-while
						// makes up to 11 samples looking for an empty one.
						if (Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0) {

							int maxPlacementAttempts = 10;

							do {
								tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];

								if (tileData.occupiers == null) {
									break;
								}
							} while (maxPlacementAttempts-- > 0);

							rotation = FloorIntVector2.directions[Random.Range(0, 3)];
						}
						else
						{
							// Otherwise the search starts from a random mountain tile not all
							// above 113. It takes the first tile two steps away that is dry ground
							// between 93 and 115 with no rock, and that direction becomes the
							// rotation.
							TerrainGenTileData mountainTileData = landMass.mountainTiles[Random.Range(0, landMass.mountainTiles.Count)];

							if (mountainTileData.IsAllAboveHeight(113)) {
								// continue still uses up one of the 20 attempts, because the
								// counter is decremented in the loop condition.
								continue;
							}

							foreach (FloorIntVector2 dir in FloorIntVector2.directions)
							{
								FloorIntVector2 coord = mountainTileData.coord + (dir * 2);

								if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
								{
									TerrainGenTileData checkTileData = tileDatas[coord.x, coord.y];

									if (!checkTileData.IsAllAboveHeight(93) || checkTileData.IsAllAboveHeight(115) || checkTileData.hasRock)
									{
										continue;
									}

									rotation = dir;
									tileData = tileDatas[coord.x, coord.y];
									break;
								}
							}
						}

						if (tileData != null) {

							// Tries the anchor and its 8 neighbours as the mine tile, in the order
							// (1,1), (1,0), (1,-1), (0,1) and onward. A failed bounds or rock test
							// abandons the rest of that column, since break leaves only the z
							// loop.
							for (int x = 1; x >= -1; x--) {
								for (int z = 1; z >= -1; z--) {

									FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + z);

									if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
										suitableLocation = false;
										break;
									}

									TerrainGenTileData checkTileData = tileDatas[coord.x, coord.y];

									// The tile two steps along the rotation from the candidate
									// must be inside the map and free of rock.
									FloorIntVector2 hqCoord = checkTileData.coord + (rotation * 2);

									if (hqCoord.x < 0 || hqCoord.y < 0 || hqCoord.x >= width || hqCoord.y >= height) {
										suitableLocation = false;
										break;
									}

									if (tileDatas[hqCoord.x, hqCoord.y].hasRock) {
										suitableLocation = false;
										break;
									}

									// Starts as true, and each check below can only clear it.
									suitableLocation = true;


									// Check if free and no rocks
									foreach (BuildingBaseOffset baseOffset in mineInfo.baseOffsets) {
										// Every mine base tile, rotated with the mine, must be in
										// bounds, unoccupied, not part of another mine, not below
										// sea level and not reserved by an earlier mine's front
										// area.
										FloorIntVector2 baseRot = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());

										FloorIntVector2 baseCoord = checkTileData.coord + baseRot;

										if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= width || baseCoord.y >= height) {
											suitableLocation = false;
											break;
										}

										TerrainGenTileData baseTileData = tileDatas[baseCoord.x, baseCoord.y];

										if (baseTileData.occupiers != null) {
											suitableLocation = false;
											break;
										}

										if (baseTileData.hasMountainMine) {
											suitableLocation = false;
											break;
										}

										if (baseTileData.IsBelowSeaLevel()) {
											suitableLocation = false;
											break;
										}

										if (baseTileData.isFreeReserved) {
											suitableLocation = false;
											break;
										}
									}

									// Check if rock and free
									if (suitableLocation) {
										foreach (FloorIntVector2 coordCenter in coords5x5) {
											FloorIntVector2 coordRot = FloorIntVector2.Rotate(coordCenter, rotation.ToRotationInt());

											FloorIntVector2 coordRock = checkTileData.coord + coordRot;

											if (coordRock.x < 0 || coordRock.y < 0 || coordRock.x >= width || coordRock.y >= height) {
												suitableLocation = false;
												break;
											}

											TerrainGenTileData rockCoordTileData = tileDatas[coordRock.x, coordRock.y];

											if (rockCoordTileData.IsBelowSeaLevel()) {
												suitableLocation = false;
												break;
											}

											if (rockCoordTileData.hasRock) {
												suitableLocation = false;
												break;
											}

											if (rockCoordTileData.hasMountainMine) {
												suitableLocation = false;
												break;
											}

											if (rockCoordTileData.isFreeReserved) {
												suitableLocation = false;
												break;
											}
										}
									}

									// Check if rock and free (left)
									if (suitableLocation) {
										foreach (FloorIntVector2 coordLeft in coordsLeft) {
											FloorIntVector2 coordRot = FloorIntVector2.Rotate(coordLeft, rotation.ToRotationInt());

											FloorIntVector2 coordRock = checkTileData.coord + coordRot;

											if (coordRock.x < 0 || coordRock.y < 0 || coordRock.x >= width || coordRock.y >= height) {
												suitableLocation = false;
												break;
											}

											TerrainGenTileData rockCoordTileData = tileDatas[coordRock.x, coordRock.y];

											if (rockCoordTileData.IsBelowSeaLevel()) {
												suitableLocation = false;
												break;
											}

											if (rockCoordTileData.hasRock) {
												suitableLocation = false;
												break;
											}

											if (rockCoordTileData.hasMountainMine) {
												suitableLocation = false;
												break;
											}
										}

										// Check if rock and free (right)
										if (!suitableLocation)
										{
											// The left column failed, so the same four offsets are
											// tried again mirrored to x +3.
											suitableLocation = true;
											foreach (FloorIntVector2 coordLeft in coordsLeft)
											{
												FloorIntVector2 coordLeftMultiplier = coordLeft;

												coordLeftMultiplier.x = -coordLeftMultiplier.x;

												FloorIntVector2 coordRot = FloorIntVector2.Rotate(coordLeftMultiplier, rotation.ToRotationInt());

												FloorIntVector2 coordRock = checkTileData.coord + coordRot;

												if (coordRock.x < 0 || coordRock.y < 0 || coordRock.x >= width || coordRock.y >= height) {
													suitableLocation = false;
													break;
												}

												TerrainGenTileData rockCoordTileData = tileDatas[coordRock.x, coordRock.y];

												if (rockCoordTileData.IsBelowSeaLevel()) {
													suitableLocation = false;
													break;
												}

												if (rockCoordTileData.hasRock) {
													suitableLocation = false;
													break;
												}

												if (rockCoordTileData.hasMountainMine) {
													suitableLocation = false;
													break;
												}
											}
										}
									}

									if (suitableLocation) {
										checkTileData.AddOccupier(new TerrainGenOccupierMountainMine() {
											naturalResourceTypeId = kvp.Key,
											coord = checkTileData.coord,
											rotation = rotation,
											color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)

										});

										// Gives each base tile a placeholder occupier and sets
										// hasMountainMine, which later mine checks reject.
										foreach (BuildingBaseOffset baseOffset in mineInfo.baseOffsets)
										{
											FloorIntVector2 baseRot = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());

											FloorIntVector2 baseCoord = checkTileData.coord + baseRot;

											TerrainGenTileData baseTileData = tileDatas[baseCoord.x, baseCoord.y];

											baseTileData.AddOccupier(new TerrainGenOccupierSubOccupier());

											baseTileData.hasMountainMine = true;
										}

										// Reserved before the rock refill below, so refill rocks
										// cannot sit on the front area.
										foreach (FloorIntVector2 coordCenter in coords5x5)
										{
											FloorIntVector2 coordRot = FloorIntVector2.Rotate(coordCenter, rotation.ToRotationInt());

											FloorIntVector2 coordRock = checkTileData.coord + coordRot;

											if (coordRock.x >= 0 && coordRock.y >= 0 && coordRock.x < width && coordRock.y < height)
											{
												tileDatas[coordRock.x, coordRock.y].isFreeReserved = true;
											}
										}

										amount--;

										// Tiles behind the mine are emptied, then get a tall rock
										// unless one of the rock's base offsets falls outside the
										// map or on a reserved tile.
										foreach (FloorIntVector2 leftRot in coords3x3)
										{
											FloorIntVector2 coordRot = FloorIntVector2.Rotate(leftRot, rotation.ToRotationInt());

											FloorIntVector2 setCoord = checkTileData.coord + coordRot;

											if (setCoord.x >= 0 && setCoord.y >= 0 && setCoord.x < width && setCoord.y < height) {
												TerrainGenTileData leftedTileData = tileDatas[setCoord.x, setCoord.y];

												// Clear the occupiers
												leftedTileData.occupiers = null;

												// Check if can place 
												bool isLeftPossible = true;

												foreach(BuildingBaseOffset baseOffset in centerBaseOffsets)
												{
													FloorIntVector2 canLeftCoord = new FloorIntVector2(setCoord.x + baseOffset.coord.x, setCoord.y + baseOffset.coord.y);

													if (canLeftCoord.x < 0 || canLeftCoord.y < 0 || canLeftCoord.x >= width || canLeftCoord.y >= height)
													{
														isLeftPossible = false;
														break;
													}

													TerrainGenTileData canLeftedTileData = tileDatas[canLeftCoord.x, canLeftCoord.y];

													if (canLeftedTileData.isFreeReserved)
													{
														isLeftPossible = false;
														break;
													}
												}

												if (isLeftPossible)
												{
													leftedTileData.AddOccupier(new TerrainGenOccupierFlora
													{
														floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
														offsetZ = Random.Range(-20f, -30f),
														subRotation = Random.Range(0f, 360f),
														color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
													});
												}
											}
										}

										landMass.AddShaftMine(kvp.Key);

										// Empties the front area. No bounds test is needed,
										// because the same offsets passed the bounds check for
										// this candidate and rotation.
										foreach (FloorIntVector2 coordCenter in coords5x5)
										{
											FloorIntVector2 coordRot = FloorIntVector2.Rotate(coordCenter, rotation.ToRotationInt());

											FloorIntVector2 setCoord = checkTileData.coord + coordRot;

											TerrainGenTileData tileDataFix = tileDatas[setCoord.x, setCoord.y];

											tileDataFix.occupiers = null;
										}

										// Leaves the z loop. The check after it leaves the x loop,
										// which ends this attempt with suitableLocation true.
										break;
									}
								}

								if (suitableLocation) {
									break;
								}
							}
						}
					}
				}
			}
		}

		int currentTreeCountAll = 0;

		foreach (TerrainGenLandMass landMass in landMasses) {

			// Masses of 50 playable tiles or fewer get no trees.
			if (landMass.playableTiles.Count > 50) {

				int treeCount = 0;

				// The target tree count is a fraction of playable tiles set by biome and tree
				// amount; Default with Medium on 400 tiles gives 120. Any other combination leaves
				// 0.
				switch (settings.biomeType) {
					case BiomeId.Snow:
						switch (settings.treeAmountType) {
							case MapGenerationSettings.TreeAmountType.Few:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.10f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.40f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.70f);
								break;
						}
						break;
					case BiomeId.Desert:
						switch (settings.treeAmountType) {
							case MapGenerationSettings.TreeAmountType.Few:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.10f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.30f);
								break;
						}
						break;
					case BiomeId.Default:
						switch (settings.treeAmountType) {
							case MapGenerationSettings.TreeAmountType.Few:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
								break;
							case MapGenerationSettings.TreeAmountType.Medium:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.30f);
								break;
							case MapGenerationSettings.TreeAmountType.Plenty:
								treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.50f);
								break;
						}
						break;
				}

				int initialPlayableTiles = landMass.playableTiles.Count;

				int maxAttempts = 100;

				// Up to 100 clusters. treeCount is only tested between clusters, so the last
				// cluster can overshoot it.
				while (treeCount > 0 && maxAttempts-- > 0) {

					TerrainGenTileData tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];

					if (tileData.occupiers == null || tileData.occupiers.Count == 0) {

						// All four corners must be above this height for a tree. It is drawn as
						// 91..94, but is fixed at 94 on masses under 300 playable tiles.
						int grassRockLineHeight = Random.Range(91, 95);

						if (initialPlayableTiles < 300) {
							grassRockLineHeight = 94;
						}

						int spread;
						float perlinCutoff;

						// Per-biome cluster radius and density. A larger perlinCutoff lets more
						// tiles in the cluster pass the noise test.
						switch (settings.biomeType) {
							case BiomeId.Snow:
								spread = Random.Range(8, 30);
								perlinCutoff = Random.Range(0f, 0.6f);
								break;
							case BiomeId.Desert:
								spread = Random.Range(4, 8);
								perlinCutoff = Random.Range(0.4f, 0.9f);
								break;
							case BiomeId.Default:
							default:
								spread = Random.Range(6, 24);
								perlinCutoff = Random.Range(0f, 0.8f);
								break;
						}

						// Starting species for the cluster: fir with 40% chance, otherwise
						// cypress. The biome switch below can replace it.
						FloraID currentFloraId = FloraID.CYPRESS_TREE;
						
						if (Random.Range(0f, 1f) < 0.4) {
							currentFloraId = FloraID.FIR_TREE;
						}

						// Scans a square of side 2*spread+1 but keeps only tiles closer than
						// spread/2 to the centre, so spread 10 gives a disc of radius under 5.
						for (int xx = -spread; xx <= spread; xx++) {
							for (int zz = -spread; zz <= spread; zz++) {
								FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + xx, tileData.coord.y + zz);

								if (FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + xx, tileData.coord.y + zz)) < spread / 2f) {

									if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {

										TerrainGenTileData checkTileData = tileDatas[coord.x, coord.y];

										// Trees need dry tiles whose corners are all above the
										// grass line but not all above 115, and no rock.
										if (!checkTileData.IsBelowSeaLevel() && checkTileData.IsAllAboveHeight(grassRockLineHeight) && !checkTileData.IsAllAboveHeight(115) && !checkTileData.hasRock) {

											// The noise offset includes maxAttempts, so each
											// cluster samples a different patch of noise and gets
											// its own gap pattern.
											double xCoord = (random % 8888 + coord.x + maxAttempts) / (scale * 0.2f);

											double zCoord = (random % 8888 + coord.y + maxAttempts) / (scale * 0.2f);

											if (Mathf.PerlinNoise((float)xCoord, (float)zCoord) <= perlinCutoff) {

												// Snow forces fir and desert forces palm. In the
												// default biome, palm is chosen for a tile not all
												// above sea level + 4, or on a mass that started
												// with fewer than 160 playable tiles.
												switch (settings.biomeType) {
													case BiomeId.Snow:
														currentFloraId = FloraID.FIR_TREE;
														break;
													case BiomeId.Desert:
														currentFloraId = FloraID.PALM_TREE;
														break;
													default:
														if (!checkTileData.IsAllAboveHeight(FloorData.seaLevel + 4) || initialPlayableTiles < 160) {
															currentFloraId = FloraID.PALM_TREE;
														}
														break;
												}

												treeCount--;
												currentTreeCountAll++;
												landMass.treeCount++;
												checkTileData.AddOccupier(new TerrainGenOccupierFlora {
													floraTypeId = currentFloraId,
													scale = Random.Range(0.8f, 1.4f),
													subRotation = Random.Range(0, 360),
													offsetX = Random.Range(-0.4f, 0.4f),
													offsetY = Random.Range(-0.4f, 0.4f),
													color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(random + currentTreeCountAll)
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

		// Player positions

		if (gameMode == Game.Mode.GAME) {

			// Start positions are only chosen in GAME mode. settings.players is rebuilt with
			// exactly one player, id 0.
			List<BuildingBaseOffset> baseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;

			settings.players.Clear();

			for (int playerId = 0; playerId < 1; playerId++) {

				// Find the land mass the player will be at.

				int attempts = 250;

				TerrainGenPlayerData playerData = new TerrainGenPlayerData {
					playerId = playerId
				};

				// Best fallback so far: the smallest nearest-stone-group distance among candidates
				// that have no stone group within 25 tiles.
				float smallestCoreDistance = float.MaxValue;

				float minFarNaturalResourceFromCoreDistance = 25f;

				bool foundPosition = false;


				// A land mass with at least 100 land tiles, 20 trees and 50 stone

				while (!foundPosition && attempts-- > 0) {

					TerrainGenLandMass landMass = null;

					int maxBiomesSearchAttempts = 30;

					// Up to 31 draws for a mass with at least 100 land tiles, 20 trees and 50
					// stone. If none qualifies, the last drawn mass is used.
					do {
						landMass = landMasses[Random.Range(0, landMasses.Count)];

						if (landMass.landTiles.Count < 100 ||
						    landMass.treeCount < 20 ||
						    landMass.naturalResourceDict == null || !landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) ||
						    landMass.naturalResourceDict[NaturalResourceID.STONE] < 50) {
							continue;
						}

						break;
					} while (maxBiomesSearchAttempts-- > 0);

					if (landMass != null) {
						FloorIntVector2 coord = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)].coord;

						// For each direction from a random playable tile, the tile one step along
						// it is the candidate start coordinate and the direction is its rotation.
						foreach (FloorIntVector2 dir in FloorIntVector2.directions) {

							foundPosition = true;

							FloorIntVector2 checkCoord = coord + dir;
							if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height) {
								foundPosition = false;
								continue;
							}

							if (foundPosition) {
								TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];

								if (checkTileData.IsBelowSeaLevel()) {
									foundPosition = false;
									continue;
								}

								if (checkTileData.hasRock) {
									foundPosition = false;
									continue;
								}
							}

							if (foundPosition) {
								// The start marker's footprint, rotated by the direction, must be
								// inside the map, dry, rock-free and not all above 116.
								foreach (BuildingBaseOffset baseOffset in baseOffsets) {

									FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
									FloorIntVector2 checkBuildingCoord = coord + offsetCoord;

									if (checkBuildingCoord.x < 0 || checkBuildingCoord.y < 0 || checkBuildingCoord.x >= width || checkBuildingCoord.y >= height) {
										foundPosition = false;
										break;
									}

									TerrainGenTileData checkBuildingTileData = tileDatas[checkBuildingCoord.x, checkBuildingCoord.y];

									if (checkBuildingTileData.IsAllAboveHeight(116)) {
										foundPosition = false;
										continue;
									}

									if (checkBuildingTileData.IsBelowSeaLevel()) {
										foundPosition = false;
										break;
									}

									if (checkBuildingTileData.hasRock) {
										foundPosition = false;
										break;
									}
								}
							}

							// A candidate within 25 tiles of a stone group centre goes on to the
							// stone-adjacency test and can be taken at once. Any other candidate
							// is only recorded if its nearest stone group is the closest yet, and
							// the search continues.
							if (foundPosition) {
								bool foundTooClosePosition = false;

								float checkDist = float.MaxValue;

								List<TerrainGenSurfaceNaturalResourceGroup> naturalResourceGroups;

								if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out naturalResourceGroups)) {
									foreach (TerrainGenSurfaceNaturalResourceGroup resGroup in naturalResourceGroups) {
										float dist = FloorIntVector2.Distance(checkCoord, resGroup.centreCoord);

										if (dist < minFarNaturalResourceFromCoreDistance) {
											foundTooClosePosition = true;
											break;
										}

										if (dist < checkDist) {
											checkDist = dist;
										}
									}
								}

								if (!foundTooClosePosition) {
									if (checkDist < smallestCoreDistance) {
										playerData.coord = checkCoord;
										playerData.rotation = dir;
										smallestCoreDistance = checkDist;
									}

									foundPosition = false;
								}

							}

							if (foundPosition) {
								// Rejects the candidate if any footprint tile, or any of its 8
								// neighbours, has a stone resource as its first occupier.
								foreach (BuildingBaseOffset baseOffset in baseOffsets) {
									for (int xx = -1; xx <= 1 && foundPosition; xx++) {
										for (int zz = -1; zz <= 1 && foundPosition; zz++) {
											FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
											FloorIntVector2 coordInQuestion = coord + offsetCoord + new FloorIntVector2(xx, zz);

											if (coordInQuestion.x >= 0 && coordInQuestion.y >= 0 && coordInQuestion.x < width && coordInQuestion.y < height) {
												TerrainGenTileData tileDataInQuestion = tileDatas[coordInQuestion.x, coordInQuestion.y];

												if (tileDataInQuestion.occupiers != null && tileDataInQuestion.occupiers.Count > 0 && tileDataInQuestion.occupiers[0] is TerrainGenOccupierNaturalResource && (tileDataInQuestion.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE) {
													foundPosition = false;
												}
											}
										}
									}

									if (!foundPosition) {
										break;
									}
								}
							}

							// Accepts the candidate and stops scanning directions. foundPosition
							// stays true, which also ends the attempt loop.
							if (foundPosition) {
								playerData.coord = checkCoord;
								playerData.rotation = dir;

								foundPosition = true;

								break;
							}
						}
					}
				}

				Debug.Log("#TERRAINGEN# HQ: coord:" + playerData.coord + "rot:" + playerData.rotation);

				// Empties a 5x5 area around each footprint tile, then a 7x7 area around the start
				// coordinate, so no generated occupier stays on or next to the marker.
				foreach(BuildingBaseOffset baseOffset in baseOffsets)
				{
					for (int x = -2; x <= 2; x++)
					{
						for (int z = -2; z <= 2; z++)
						{
							FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(baseOffset.coord, playerData.rotation.ToRotationInt());
							FloorIntVector2 hqXXCoord = playerData.coord + offsetCoord + new FloorIntVector2(x, z);

							if (hqXXCoord.x >= 0 && hqXXCoord.y >= 0 && hqXXCoord.x < width && hqXXCoord.y < height)
							{
								tileDatas[hqXXCoord.x, hqXXCoord.y].ClearOccupiers();
							}
						}
					}
				}

				int hqXOffset = 3;
				int hqZOffset = 3;
				
				for (int x = -hqXOffset; x <= hqXOffset; x++)
				{
					for (int z = -hqZOffset; z <= hqZOffset; z++)
					{
						FloorIntVector2 clearHqCoord = playerData.coord + new FloorIntVector2(x, z);

						if (clearHqCoord.x >= 0 && clearHqCoord.y >= 0 && clearHqCoord.x < width && clearHqCoord.y < height)
						{
							tileDatas[clearHqCoord.x, clearHqCoord.y].ClearOccupiers();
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

		// Apply TerrainGen Tiles to Floor Tile

		for (int x = 0; x < width; x++) {
			for (int z = 0; z < height; z++) {
				// Copies the four corner heights of each tile into its land layer; tileDatas
				// entries at index width or height are not copied.
				FloorTile tile = tiles[x, z];

				tile.OnGameGeneration();

				FloorTileLayer tileLayer = tile.landLayer;

				tileLayer.SetTileHeight(tileDatas[x, z].heightData);
				tileLayer.ConfirmUpperHeights(true);
			}
		}

		// Boundaries are added in rising height relative to sea level. In the Default biome sand
		// starts at 0, grass at sea level + 4, meadow at +16, rock at +23 and snow at +70.
		floorData.layerHeightBoundaries.Clear();

		switch (settings.biomeType) {
			case BiomeId.Default:
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Sand, terrainTileBorderType = TerrainTileBorderType.BORDER_ALL, height = 0 });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Grass, terrainTileBorderType = TerrainTileBorderType.BORDER_ALL, height = 4 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Meadow, terrainTileBorderType = TerrainTileBorderType.BORDER_ALL, height = 16 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Rock, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 23 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 70 + FloorData.seaLevel });
				break;
			case BiomeId.Snow:
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Grass, terrainTileBorderType = TerrainTileBorderType.BORDER_ALL, height = 0 });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 9 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Rock, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 23 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 50 + FloorData.seaLevel});
				break;
			case BiomeId.Desert:
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Sand, terrainTileBorderType = TerrainTileBorderType.BORDER_ALL, height = 0 });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Desert2, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 4 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Meadow, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 13 + FloorData.seaLevel });
				floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Desert3, terrainTileBorderType = TerrainTileBorderType.BORDER_HIGH, height = 23 + FloorData.seaLevel });
				break;
		}
	}

	/// <summary>
	/// Rebuilds landMasses, landMassIdDict and both tile totals by scanning columns 1 to width-1
	/// and rows 0 to height-1. A count above 0 first zeroes the landMassId of every scanned tile,
	/// so this pass can claim them again.
	/// </summary>
	void CalculateLandMasses(int count) {
		landMasses.Clear();
		landMassIdDict.Clear();

		currentLandMassId = 0;

		totalWaterTiles = 0;
		totalPlayableTiles = 0;

		if (count > 0) {
			for (int x = 1; x < width; x++)
			{
				for (int z = 0; z < height; z++)
				{
					TerrainGenTileData tileData = tileDatas[x, z];

					tileData.landMassId = 0;
				}
			}
		}

		for (int x = 1; x < width; x++) {
			for (int z = 0; z < height; z++) {
				TerrainGenTileData tileData = tileDatas[x, z];

				// Have to do this here. Can't use the ProcessLowHeight
				// of the next call.
				tileData.ProcessLowHeight();

				// A dry tile starts a new mass only while its landMassId is still 0, so a tile
				// that already has an id is not counted again. New ids start at 1.
				if (tileData.landMassId == 0) {

					if (!tileData.IsBelowSeaLevel()) {
						
						currentLandMassId++;

						TerrainGenLandMass landMass = new TerrainGenLandMass {
							id = currentLandMassId
						};

						landMass.AddTile(tileData);
						
						FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);

						totalPlayableTiles += landMass.playableTiles.Count;

						landMasses.Add(landMass);

						landMassIdDict[landMass.id] = landMass;
					}
				}

				// Counted for every scanned tile IsFullyBelowSeaLevel accepts, independently of
				// the mass test above, which uses IsBelowSeaLevel.
				if (tileData.IsFullyBelowSeaLevel()) {
					totalWaterTiles++;
				}
			}
		}
	}

	/// <summary>
	/// Processes land groups on each mass only for Little or Some water. It always returns true,
	/// and Generate ignores the result.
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
	/// Turns the occupiers Generate left in tileDatas into game entities on floorData's tiles, so
	/// it must follow Generate on the same instance. Each tile's original heights are recorded
	/// after its occupiers are created.
	/// </summary>
	public void GenerateEntities(FloorData floorData, MapGenerationSettings settings) {
		int width = floorData.width;
		int height = floorData.height;

		FloorTile[,] tiles = floorData.tiles;

		for (int x = 0; x < width; x++) {
			for (int z = 0; z < height; z++) {
				FloorTileLayer tileLayer = tiles[x, z].landLayer;

				List<TerrainGenOccupier> terrainGenOccupiers = tileDatas[x, z].occupiers;

				if (terrainGenOccupiers != null) {
					foreach (TerrainGenOccupier terrainGenOccupier in terrainGenOccupiers) {

						switch (terrainGenOccupier.typeId) {

							case EntityInfo.Type.NATURAL_RESOURCE:

								TerrainGenOccupierNaturalResource occupierNaturalResource = terrainGenOccupier as TerrainGenOccupierNaturalResource;

								EntityDeployResult exp;

								NaturalResource naturalResourceReference = Game.instance.CreateNaturalResource(occupierNaturalResource.naturalResourceTypeId, tileLayer);

								naturalResourceReference.AdjustAmount(occupierNaturalResource.amount);
								
								List<FloorTileLayer> targetTilesList = ReusableData.GetLayerList();

								// Fills a borrowed list with neighbours not connected to the
								// resource tile; the list goes back through ReusableData.Release
								// after the loop.
								naturalResourceReference.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(targetTilesList);

								foreach (FloorTileLayer targetLayer in targetTilesList) {

									// Sets two of the neighbour's corners, chosen from the
									// direction toward the resource, to the resource tile's upper
									// corner heights, chosen from the opposite direction, in
									// crossed order.
									int[] t = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResourceReference.occupierData.mainBaseLayer.coord - targetLayer.coord);
									int[] e = FloorIntVector2.GetEntranceCornerIndicesFromDirection(targetLayer.coord - naturalResourceReference.occupierData.mainBaseLayer.coord);

									targetLayer.SetCoreCornerHeight(t[0], naturalResourceReference.occupierData.mainBaseLayer.upperHeightData[e[1]], true, false);
									targetLayer.SetCoreCornerHeight(t[1], naturalResourceReference.occupierData.mainBaseLayer.upperHeightData[e[0]], true, false);
								}

								ReusableData.Release(targetTilesList);

								break;
							case EntityInfo.Type.FLORA:

								if (terrainGenOccupier is TerrainGenOccupierMountainMine) {

									TerrainGenOccupierMountainMine terrainGenOccupierFlora = terrainGenOccupier as TerrainGenOccupierMountainMine;

									// A mine's stored rotation is passed as the sub-coordinate,
									// and the mine is only created if that position is valid.
									FloorIntVector2 targetSubCoord = terrainGenOccupierFlora.rotation;

									exp = Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, targetSubCoord);

									if (exp.isSuccess) {
										Flora flora = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, targetSubCoord, new Vector3(0f, 0f, -3f), 0f, 1f, terrainGenOccupierFlora.color, 1f);

										(flora as MountainNaturalResourceMine).SetNaturalResource(terrainGenOccupierFlora.naturalResourceTypeId);
									}
								} else if (terrainGenOccupier is TerrainGenOccupierFlora) {

									TerrainGenOccupierFlora terrainGenOccupierFlora = terrainGenOccupier as TerrainGenOccupierFlora;

									// Other flora use the default rotation. Their stored offsets,
									// rotation, scale and colour are passed through unchanged.
									FloorIntVector2 targetSubCoord = FloorIntVector2.DEFAULT_ROTATION;

									exp = Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, tileLayer, targetSubCoord);

									if (exp.isSuccess) {
										Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, tileLayer, targetSubCoord, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
									}

								}

								break;
							case EntityInfo.Type.WATER_CONTENT:

								// Every water content occupier becomes rock fish on the tile's top
								// water layer; the occupier's own data is not read.
								Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[x, z].GetTopWaterLayer());

								break;
						}
					}
				}

				// Has to be done after setting the land natural resources.
				tileLayer.SetOriginalHeights();
			}
		}
	}

	public void PostGenerate(Game game) {
	}
}
