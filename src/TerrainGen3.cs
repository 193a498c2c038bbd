/*
 * Builds a procedural island map in two stages. Generate does most of the work. It fills a
 * corner-height grid from three layers of Perlin noise, flood-fills that grid into land masses,
 * and then places occupiers in this order: shore rocks and fish, mountain rocks, surface resource
 * groups, shaft mines, tree clusters and, in game mode, one player start. Only after that does it
 * copy heights into the FloorData tiles and set the height-based terrain bands. GenerateEntities
 * must run after Generate, because it reads the tileDatas that Generate left behind and turns each
 * recorded occupier into a live game entity. State is shared only through the fields, so these
 * steps depend on being run in this order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen3 : TerrainGen
{
	/// <summary>
	/// Indexed [x, y] over (width + 1) by (height + 1). The extra row and column keep the +1
	/// neighbour writes for rocks, and the shared corner heights, inside the array.
	/// </summary>
	private TerrainGenTileData [,] tileDatas;
	/// <summary>
	/// Sum of playableTiles over all land masses, rebuilt by CalculateLandMasses. It is the range
	/// for the weighted land mass draw in the surface resource pass.
	/// </summary>
	private int totalPlayableTiles;
	/// <summary>
	/// Count of tiles that are fully below sea level, also rebuilt by CalculateLandMasses. Divided
	/// by width * height, it gives the water fraction used to scale fish counts.
	/// </summary>
	private int totalWaterTiles;
	private ColourRange currentColourRange;
	private int currentLandMassId;
	private int width;
	private int height;
	private MapGenerationSettings settings;
	private XXHash xxHash;

	private List <TerrainGenLandMass> landMasses           = new List <TerrainGenLandMass> ();
	private Dictionary <int, TerrainGenLandMass> landMassIdDict = new Dictionary <int, TerrainGenLandMass> ();
	/// <summary>
	/// Per-resource budgets, reused by two passes. The surface pass stores tile amounts in the low
	/// hundreds. The mine pass then overwrites the same keys with shaft mine counts of 0 to 4.
	/// </summary>
	private Dictionary <NaturalResourceID, int> naturalResourceAmountDict    = new Dictionary <NaturalResourceID, int> (NaturalResourceIDComparer.instance);
	private Dictionary <NaturalResourceID, int> naturalResourceMountainMineAmountDict    = new Dictionary <NaturalResourceID, int> (NaturalResourceIDComparer.instance);
	private List <TerrainGenHeadquarterPos> headquarterPositions = new List <TerrainGenHeadquarterPos> ();

	private List <FloorIntVector2> allDirs = new List <FloorIntVector2> ();
	private List <FloorIntVector2> useDirs = new List <FloorIntVector2> ();

	public void Generate (FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
	    // Stored in a field because ProcessLandMassLandGroups reads the water amount from it.
	    this.settings = settings;
        
		width  = floorData.width;
		height = floorData.height;

		int tileWidth  = width  + 1;
		int tileHeight = height + 1;

		FloorTile [,] floorTiles = floorData.tiles;

		int seed = settings.seed;
		// Seeds Unity's global generator, so every later UnityEngine.Random call repeats for the
		// same seed, provided the calls stay in the same order.
		UnityEngine.Random.InitState (seed);
		xxHash = new XXHash (settings.seed);

		tileDatas = new TerrainGenTileData[width + 1, height + 1];

		switch (settings.biomeType)
		{
		case BiomeId.Default:
			currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_5];
			break;

		case BiomeId.Desert:
			currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_6];
			break;

		case BiomeId.Snow:
			currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_7];
			break;
		}

		// height0 is the base offset and height1 is the noise amplitude. Water types not named
		// below keep 100 and 70.
		double seedScale = 30;
		int height0 = 100;
		float height1 = 70;
		MapGenerationSettings.WaterAmountType waterType = settings.waterAmountType;
		switch (waterType)
		{
		case MapGenerationSettings.WaterAmountType.Little:
    		height0 = 110;
    		height1 = 50;
    		break;

		case MapGenerationSettings.WaterAmountType.Some:
            height0 = 82;
            height1 = 50;
    		break;		

		case MapGenerationSettings.WaterAmountType.Lots:
            height0 = 60;
            height1 = 60;
    		break;
		}
				
		// Creates every grid cell first, because the next loop writes corner heights into the
		// left, lower and diagonal neighbours as it goes.
		for (int x = 0; x < width + 1; x++) 
		{				
			for (int y = 0; y < height + 1; y++) 
			{
				tileDatas [x, y] = new TerrainGenTileData {
					coord      = new FloorIntVector2 (x, y),
					heightData = new int[4]
				};
			}
		}

		for (int x = 0; x < width + 1; x++) 
		{				
			for (int y = 0; y < height + 1; y++) 
			{
				// The seed shifts where the noise is sampled, and seedScale sets the feature size.
				// This layer changes over about 30 tiles, the wide layer over 75 tiles and the
				// fine layer over 12 tiles.
				double randX = (seed % 10000 + x) / seedScale;
				double randY = (seed % 10000 + y) / seedScale;
								
				// Gives a value from 0 up to about height1, so with Some water (height1 50) it
				// gives 0 to 50.
				int baseNoiseHeight = Mathf.FloorToInt (Mathf.PerlinNoise ((float)randX, (float)randY) * height1);

				double randX2 = (seed % 11111 + x) / (seedScale * 2.5d);
				double randY2 = (seed % 11111 + y) / (seedScale * 2.5d);
								
				// Centred on zero by subtracting 0.5, so this layer can lower or raise the terrain
				// by up to about height1.
				int wideNoiseHeight = Mathf.FloorToInt ((Mathf.PerlinNoise ((float)randX2, (float)randY2) - 0.5f) * (height1 * 2f));

				double randX3 = (seed % 9999 + x) / (seedScale * 0.4f);
				double randY3 = (seed % 9999 + y) / (seedScale * 0.4f);

				Mathf.PerlinNoise ((float)randX3, (float)randY3);
				// Centred like the wide layer, with an amplitude of 0.6 * height1 (±15 for Some).
				int fineNoiseHeight = Mathf.FloorToInt ((Mathf.PerlinNoise ((float)randX3, (float)randY3) - 0.5f) * (height1 * 0.6f));

				// Example with Some water and every noise sample at 0.5: 82 + 25 + 0 + 0 = 107.
				int height = height0 + baseNoiseHeight + fineNoiseHeight + wideNoiseHeight;

				int seaLevel = FloorData.seaLevel;
				int capHeight = 130;
				int capDif = 60;
				// Stretches everything above sea level by (130 - seaLevel) / 60, so a point 60
				// above sea level lands exactly on capHeight 130 and a point 30 above lands
				// halfway there. Heights at or below sea level are left as they are.
				if(height > seaLevel)
				{
					float difMultiplier = (height - seaLevel) / (float)capDif;
					height = Mathf.FloorToInt(seaLevel + ((capHeight - seaLevel) * difMultiplier));
				}

				// Makes peaks steeper: each unit above 115 adds three more, so 120 becomes 135.
				if(height > 115)
					height += Mathf.FloorToInt((height - 115) * 3);
				
				// Each grid point is one shared corner. It is index 2 of tile (x, y), index 3 of
				// (x-1, y), index 0 of (x, y-1) and index 1 of (x-1, y-1), so tiles that touch
				// share the same corner height.
				tileDatas [x, y].heightData [2] = height;

				if (x > 0)
				{
					tileDatas [x - 1, y].heightData [3] = height;
				}

				if (y > 0)
				{
					tileDatas [x, y - 1].heightData [0] = height;
				}

				if (x > 0 && y > 0)
				{
					tileDatas [x - 1, y - 1].heightData [1] = height;
				}
			}
		}

		// The first pass labels land masses. The land groups step works on them, and the second
		// pass (count 1) clears every landMassId before labelling again. Without that reset, every
		// tile would still hold a non-zero id and the second flood fill would create no land
		// masses.
		CalculateLandMasses (0);

		ProcessLandMassLandGroups ();

		CalculateLandMasses (1);

		// Covers the same x 1..width-1 and y 0..height-1 range as the land mass scan.
		for (int x = 1; x < width; x++) 
		{	
			for (int y = 0; y < height; y++) 
			{
				tileDatas [x, y].ProcessLowHeight ();
			}
		}
		
		int totalShoreTiles = 0;
		foreach(TerrainGenLandMass landMass in landMasses)
		{
			totalShoreTiles += landMass.shoreTiles.Count;
			// Each land mass is finalised here, after the last land mass pass and before its shore
			// and mountain tile lists are read below.
			landMass.Finalise ();
		}

		// Fraction of the width * height tiles that are fully underwater. It divides the fish
		// scaling below, so more water means fewer fish per shore tile.
		float percentWater = totalWaterTiles / (float)(width * height);

		foreach(TerrainGenLandMass landMass in landMasses)
		{
			int min = 0;
			waterType = settings.waterAmountType;
			switch (waterType) {
			case MapGenerationSettings.WaterAmountType.Little:
				min = 10;
				break;

			case MapGenerationSettings.WaterAmountType.Some:
			case MapGenerationSettings.WaterAmountType.Lots:
				min = 50;
				break;
			}

			// Land masses with min shore tiles or fewer get no rocks or fish. min is 10 for Little
			// and 50 for Some or Lots.
			if(landMass.shoreTiles.Count > min)
			{
				// One group unit per 40 shore tiles, clamped to 1..5. For example, 200 shore tiles
				// gives 5, and 1000 tiles also gives 5 after the clamp. The unit scales the rock
				// and gap run lengths.
				int extraGroups = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);
				if (extraGroups > 5) 
					extraGroups = 5;
				
				if (extraGroups < 1) 
					extraGroups = 1;				

				int fishCount = UnityEngine.Random.Range (10, 30);

				// The shore/water ratio is floored before the multiply. With fishCount 20, 200
				// shore tiles and percentWater 0.5, that is 20 * floor(200 / 40) = 100.
				fishCount = Mathf.FloorToInt(fishCount * Mathf.FloorToInt (landMass.shoreTiles.Count / (80f * percentWater)));

				// The first rock run is drawn from a per-land-mass hash seed, so its length does
				// not depend on the shared Random sequence. Later run lengths do use Random.
				xxHash.SetSeed (seed + landMass.id);
				int numberUntilRock = xxHash.Range (20 * extraGroups, 30 * extraGroups);

				int fishGroupCurrentNumberUntil = 0;
				int fishGroupCurrentTotalCount = 0;
				int fishCurrentNumberUntil = 0;

				bool isRockAllocation = true;

				// Walks the shore list from its last entry down to index 0. It switches between
				// rock runs and gap runs whenever numberUntilRock counts down to zero, and it
				// starts with a rock run.
				int clockwiseShoreIndex = landMass.shoreTiles.Count;
				while(clockwiseShoreIndex-- > 0)
				{
					// Counts tiles since the current run started. It is compared with the fish
					// group offset picked for a gap run.
					fishCurrentNumberUntil++;
					if (isRockAllocation) 
					{
						TerrainGenTileData shoreTile = landMass.shoreTiles [clockwiseShoreIndex];
						// A rock covers a 2x2 block: this tile plus its +x, +y and +x+y
						// neighbours. That is why the grid has one extra row and column.
						shoreTile.hasRock = true;
						tileDatas [shoreTile.coord.x+1, shoreTile.coord.y].hasRock = true;
						tileDatas [shoreTile.coord.x, shoreTile.coord.y+1].hasRock = true;
						tileDatas [shoreTile.coord.x+1, shoreTile.coord.y+1].hasRock = true;
						shoreTile.AddOccupier (new TerrainGenOccupierFlora ()
						{
							floraTypeId       = FloraID.MOUNTAIN_2_2_C_TALL, 
							offsetZ    = UnityEngine.Random.Range (-20f, -30f), 
							subRotation = UnityEngine.Random.Range (0f, 360f),
							color   = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
						});
					} else {
						// Inside a gap run, one fish group is drawn when the walk reaches the
						// offset picked at the start of that run. The group's size comes from
						// fishGroupCurrentTotalCount, and the pathfinder reduces fishCount through
						// the ref.
						if (fishGroupCurrentNumberUntil == fishCurrentNumberUntil) 
						{
							FloorTileLayerPathfinder.ProcessTerrainGenDrawFish (width, fishGroupCurrentTotalCount, ref fishCount, landMass, tileDatas, landMass.shoreTiles [clockwiseShoreIndex], WaterContentID.ROCK_FISH);
						}
					}

					numberUntilRock--;
					if (numberUntilRock == 0) 
					{		
						fishCurrentNumberUntil = 0;
						isRockAllocation = !isRockAllocation;
						if (isRockAllocation) 
						{
							// Rock runs are 30..100 group units long and gap runs are 15..60. With
							// extraGroups 2, a rock run is 60..199 tiles.
							numberUntilRock = UnityEngine.Random.Range (30 * extraGroups, 100 * extraGroups);
						} else {
							numberUntilRock = UnityEngine.Random.Range (15 * extraGroups, 60 * extraGroups);
							if (fishCount > 0) 
							{
								fishGroupCurrentTotalCount = UnityEngine.Random.Range (6, 14);
								int minFishIndex = 6;
								// The fish offset must be at least 6 tiles from both ends of the
								// gap run and of the remaining shore. If that window is empty, a
								// group size of 0 is passed instead.
								int maxFishIndex = Mathf.Min(numberUntilRock, clockwiseShoreIndex) - 6;
								if (minFishIndex < maxFishIndex) 
								{
									fishGroupCurrentNumberUntil = UnityEngine.Random.Range (minFishIndex, maxFishIndex);
								} else {
									fishGroupCurrentTotalCount = 0;
								}
							}
						}
					}
				}
			}

			// Every mountain tile gets the same 2x2 rock marking and tall mountain flora as a
			// shore rock tile.
			foreach(TerrainGenTileData mountainTile in landMass.mountainTiles)
			{				
				mountainTile.hasRock = true;				
				mountainTile.AddOccupier (new TerrainGenOccupierFlora ()
				{
					floraTypeId       = FloraID.MOUNTAIN_2_2_C_TALL, 
					offsetZ    = UnityEngine.Random.Range (-20f, -30f), 
					subRotation = UnityEngine.Random.Range (0f, 360f),
					color   = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
				});
				tileDatas [mountainTile.coord.x+1, mountainTile.coord.y].hasRock = true;
				tileDatas [mountainTile.coord.x, mountainTile.coord.y+1].hasRock = true;
				tileDatas [mountainTile.coord.x+1, mountainTile.coord.y+1].hasRock = true;
			}
		}
		
		// Surface resource budgets per kind. Types not named below use 200..350. Random.Range with
		// int arguments excludes the maximum.
		int LOW_MIN = 200;
		int LOW_MAX = 350;
		MapGenerationSettings.NaturalResourceAmountType naturalResourceType = settings.naturalResourceAmountType;
		switch (naturalResourceType) 
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			LOW_MIN = 100;
			LOW_MAX = 180;
			break;
		
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			LOW_MIN = 150;
			LOW_MAX = 250;
			break;
		
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			LOW_MIN = 350;
			LOW_MAX = 500;
			break;
		}

		// An all-water map returns here. That skips resources, mines, trees and the player start,
		// and also the height copy into floorData and the terrain boundaries at the end of this
		// method.
		if(landMasses.Count == 0)
		{
			return;
		}

		// Stone gets 1.5 times the range of the others. For Medium that is 225..374.
		naturalResourceAmountDict [NaturalResourceID.STONE]  = UnityEngine.Random.Range (Mathf.FloorToInt(LOW_MIN * 1.5f), Mathf.FloorToInt(LOW_MAX * 1.5f));
		naturalResourceAmountDict [NaturalResourceID.CLAY]   = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);
		naturalResourceAmountDict [NaturalResourceID.IRON_ORE]  = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);
		naturalResourceAmountDict [NaturalResourceID.COAL] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX); 
		naturalResourceAmountDict [NaturalResourceID.QUARTZ] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX); 
		naturalResourceAmountDict [NaturalResourceID.SALT] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX); 
		naturalResourceAmountDict [NaturalResourceID.GOLD] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);

		foreach(KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict)
		{
			int count = kvp.Value;			
			// Caps the attempts per resource at 100, so a budget that cannot be placed still ends
			// the loop.
			int totalFailure = 100;//Prevent lockup
			while (count > 0 && totalFailure-- > 0) 
			{	
				// Picks a land mass with odds proportional to its playable tiles. For masses of
				// 100 and 300 tiles, a rand below 100 selects the first mass (25%) and any other
				// value selects the second.
				int rand = UnityEngine.Random.Range (0, totalPlayableTiles);

				TerrainGenLandMass landMass = null;
				int totalSoFar = 0;
				foreach(TerrainGenLandMass thisLandMass in landMasses)
				{
					totalSoFar += thisLandMass.totalPlayableTiles;
					if (rand < totalSoFar) 
					{
						landMass = thisLandMass;
						break;
					}
				}

				// Land masses with 30 land tiles or fewer are skipped, but the draw still uses up
				// one attempt.
				if (landMass != null && landMass.landTiles.Count > 30)
				{
					int neeNumber = UnityEngine.Random.Range (20, 80);
					// Larger land masses get bigger groups: ceil(min(4, land / 200)). A mass of
					// 450 tiles gives 3, any mass up to 200 tiles gives 1, and anything from 601
					// tiles up is capped at 4. The group size is then clamped to the budget that
					// remains.
					int multiplier = Mathf.CeilToInt (Mathf.Min (4f, landMass.landTiles.Count / 200f));
					neeNumber *= multiplier;

					if(neeNumber > count)
						neeNumber = count;

					TerrainGenTileData seedTile = null;
					bool isInRange = false;
					int maxAttempts = 20;
					while (!isInRange && maxAttempts-- > 0) 
					{
						seedTile = landMass.playableTiles [UnityEngine.Random.Range (0, landMass.playableTiles.Count - 1)];
						// A resource seed tile must be unoccupied, have every corner above 94, and
						// have at least one corner at 115 or below, which keeps it off the
						// steepened peaks.
						if (seedTile.occupiers == null && seedTile.IsAllAboveHeight (94) && !seedTile.IsAllAboveHeight(115))
							isInRange = true;
					}

					if (seedTile != null) 
					{
						TerrainGenSurfaceNaturalResourceGroup nrsg = new TerrainGenSurfaceNaturalResourceGroup {naturalResourceTypeId = kvp.Key, amount = 0, naturalResources = new List <TerrainGenOccupierNaturalResource> ()};

						// The pathfinder grows the group out from seedTile and lowers count
						// through the ref. A group is kept only if it actually placed some amount.
						FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources (width, nrsg, neeNumber, ref count, landMass, tileDatas, seedTile);
						if (nrsg.amount > 0) 
						{
							nrsg.Complete ();
							landMass.AddNaturalResourceGroup (nrsg);
						}
					}						
				}
			}	
		}
		
		// Second budget pass: the number of shaft mines per resource. Few gives 1 of each, Medium
		// 2 of each, and Plenty gives 3 of most and 3 or 4 of stone and coal, because those two
		// use LOW_MAX + 1 against the exclusive upper bound. Types not named below keep 0, which
		// places no mines.
		LOW_MIN = 0;
		LOW_MAX = 0;
		naturalResourceType = settings.naturalResourceAmountType;
		switch (naturalResourceType)
		{
		case MapGenerationSettings.NaturalResourceAmountType.Few:
			LOW_MIN = 1;
			LOW_MAX = 1;
			break;
		
		case MapGenerationSettings.NaturalResourceAmountType.Medium:
			LOW_MIN = 2;
			LOW_MAX = 2;
			break;
		
		case MapGenerationSettings.NaturalResourceAmountType.Plenty:
			LOW_MIN = 3;
			LOW_MAX = 4;
			break;
		}

		naturalResourceAmountDict [NaturalResourceID.STONE]  = UnityEngine.Random.Range (LOW_MIN, LOW_MAX + 1);		
		naturalResourceAmountDict [NaturalResourceID.CLAY]   = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);
		naturalResourceAmountDict [NaturalResourceID.IRON_ORE]  = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);
		naturalResourceAmountDict [NaturalResourceID.COAL] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX + 1); 
		naturalResourceAmountDict [NaturalResourceID.QUARTZ] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX); 
		naturalResourceAmountDict [NaturalResourceID.SALT] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX); 
		naturalResourceAmountDict [NaturalResourceID.GOLD] = UnityEngine.Random.Range (LOW_MIN, LOW_MAX);

		FloraInfo flora = CustomEnumExt.ToInfo (FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A);

		// Offsets in the mine's unrotated frame, all turned by dir before use. holesList covers
		// the two rows at +y, across three columns. These tiles are cleared and then refilled with
		// rock where that is allowed.
		FloorIntVector2 shaftTop = new FloorIntVector2(0,1);
		FloorIntVector2 up = new FloorIntVector2(-1,1);
		FloorIntVector2 down = new FloorIntVector2(1,1);
		FloorIntVector2 shaftTopContinue = new FloorIntVector2(0,2);
		FloorIntVector2 upContinue = new FloorIntVector2(-1,2);
		FloorIntVector2 downContinue = new FloorIntVector2(1,2);
		List <FloorIntVector2> holesList = new List <FloorIntVector2> (){ shaftTop,up,down,shaftTopContinue,upContinue,downContinue};
		
		// holesListReduced covers rows -2 to -4 behind the mine. These tiles must be free of rock,
		// mines and water. They are then reserved so that no other mine or rock can use them.
		FloorIntVector2 shaftBottom = new FloorIntVector2(0,-2);
		FloorIntVector2 shaftBottomLeft1 = new FloorIntVector2(-1,-2);
		FloorIntVector2 shaftBottomLeft2 = new FloorIntVector2(-2,-2);
		FloorIntVector2 shaftBottomRight1 = new FloorIntVector2(1,-2);
		FloorIntVector2 shaftBottomRight2 = new FloorIntVector2(2,-2);
		
		FloorIntVector2 shaftBottomCont1 = new FloorIntVector2(0,-3);
		FloorIntVector2 shaftBottomLeftCont1_2 = new FloorIntVector2(-2,-3);
		FloorIntVector2 shaftBottomLeftCont2 = new FloorIntVector2(-1,-3);
		FloorIntVector2 shaftBottomRightCont1_2 = new FloorIntVector2(1,-3);
		FloorIntVector2 shaftBottomRightCont2 = new FloorIntVector2(2,-3);

		FloorIntVector2 shaftBottomCont2 = new FloorIntVector2(0,-4);
		FloorIntVector2 shaftBottomLeftCont3 = new FloorIntVector2(-1,-4);
		FloorIntVector2 shaftBottomRightCont3 = new FloorIntVector2(1,-4);

		List <FloorIntVector2> holesListReduced = new List <FloorIntVector2> (){
			shaftBottom,shaftBottomLeft1,shaftBottomLeft2,shaftBottomRight1,shaftBottomRight2,
			shaftBottomCont1,shaftBottomLeftCont2,shaftBottomLeftCont1_2,shaftBottomRightCont2,shaftBottomRightCont1_2,
			shaftBottomCont2,shaftBottomLeftCont3,shaftBottomRightCont3
		};
		
		// The entrance column at x = -3, rows -1 to -4. Either this column or its mirror at x = +3
		// must be clear of water, rock and mines.
		FloorIntVector2 entranceA = new FloorIntVector2(-3, -1);
		FloorIntVector2 entranceB = new FloorIntVector2(-3, -2);
		FloorIntVector2 entranceC = new FloorIntVector2(-3, -3);
		FloorIntVector2 entranceD = new FloorIntVector2(-3, -4);

		List <FloorIntVector2> copyDirections = new List <FloorIntVector2> () {entranceA, entranceB, entranceC, entranceD};
		// The footprint of one tall mountain rock. It is used to check that a refilled hole rock
		// would not reach into a reserved tile.
		List <BuildingBaseOffset> singleBlockList = CustomEnumExt.ToInfo (FloraID.MOUNTAIN_2_2_C_TALL).baseOffsets;

		foreach(KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict)
		{
			int amount = kvp.Value;			
			int totalFailure = 100;//Prevent lockup
			while (amount > 0 && totalFailure-- > 0) 
			{	
				int rand = UnityEngine.Random.Range (0, landMasses.Count - 1);

				TerrainGenLandMass landMass = landMasses[rand];
				// Each existing shaft mine on a land mass raises the size needed for another one
				// by 60 land tiles. With two entries, a mass needs more than 200 land tiles.
				int requiredSize = 80;

				if (landMass.shaftMineDict != null) 
				{
					requiredSize += landMass.shaftMineDict.Count * 60;
				}

				if (landMass.landTiles.Count > requiredSize)
				{
					bool isValid = false;
					int maxAttempts = 20;

					while (!isValid && maxAttempts-- > 0) 
					{
						TerrainGenTileData useCoord = null;
						FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;
						// Half of the attempts, and every attempt on a mass with no mountains,
						// start from a random playable tile. There are up to 11 draws to find an
						// unoccupied tile, and the direction comes from the first three entries of
						// directions.
						if (UnityEngine.Random.Range (0, 2) == 0 || landMass.mountainTiles.Count == 0) 
						{						
							int attempts = 10;
							do {									
								useCoord = landMass.playableTiles [UnityEngine.Random.Range (0, landMass.playableTiles.Count - 1)];
								if (useCoord.occupiers == null) 
								{
									break;
								}
							} while(attempts-- > 0);
							dir = FloorIntVector2.directions[UnityEngine.Random.Range (0, 3)];
						} else {	
							TerrainGenTileData thisTile = landMass.mountainTiles [UnityEngine.Random.Range (0, landMass.mountainTiles.Count - 1)];
							// Mountain tiles with every corner above 113 are skipped. The continue
							// still uses up one of the 20 attempts, because the counter is
							// decremented in the loop condition.
							if (thisTile.IsAllAboveHeight (113)) 
							{
								continue;
							}

							foreach (FloorIntVector2 direction in FloorIntVector2.directions) 
							{
								// Looks two tiles out from the mountain tile, in each direction,
								// for mid-height ground without rock. The first direction that
								// matches sets both the anchor tile and the mine's facing.
								FloorIntVector2 coord = thisTile.coord + direction * 2;
								if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) 
								{
									TerrainGenTileData thatTile = tileDatas [coord.x, coord.y];
									if (thatTile.IsAllAboveHeight (93) && !thatTile.IsAllAboveHeight(115) && !thatTile.hasRock) 
									{
										dir = direction;
										useCoord = tileDatas [coord.x, coord.y];
										break;
									}
								}
							}
						}

						if (useCoord != null) 
						{		
							// Tries each tile in the 3x3 block around useCoord as the mine anchor.
							// A break here leaves only the inner fooY loop, so the next column is
							// still tried.
							for (int fooX = 1; fooX >= -1; fooX--) 
							{
								for (int fooY = 1; fooY >= -1; fooY--) 
								{
									FloorIntVector2 dim = new FloorIntVector2 (useCoord.coord.x + fooX, useCoord.coord.y + fooY);

									//Is out of range
									if (dim.x < 0 || dim.y < 0 || dim.x >= width || dim.y >= height) 
									{
										isValid = false;
										break;
									}

									TerrainGenTileData thatTile = tileDatas [dim.x, dim.y];
									// The tile two steps along the facing direction must be in
									// range and free of rock.
									FloorIntVector2 checker2 = thatTile.coord + dir * 2;
									//Is out of range
									if (checker2.x < 0 || checker2.y < 0 || checker2.x >= width || checker2.y >= height) 
									{
										isValid = false;
										break;
									}
									if (tileDatas [checker2.x, checker2.y].hasRock) 
									{
										isValid = false;
										break;
									}

									isValid = true;
									// The rotated mine footprint must be in range, unoccupied,
									// above sea level, not part of another mine and not reserved
									// by one.
									foreach (BuildingBaseOffset offset in flora.baseOffsets) {
										FloorIntVector2 newCoord = FloorIntVector2.Rotate (offset.coord, dir.ToRotationInt ());
										FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
										///Check if in range
										if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) {
											isValid = false;
											break;
										}
										TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
										//Something already occupies this position
										if (tile.occupiers != null) {
											isValid = false;
											break;
										}											
										//Another shaft mine already takes up this location
										if (tile.hasMountainMine) {
											isValid = false;
											break;
										}
										//Is below sea level
										if (tile.IsBelowSeaLevel ()) {
											isValid = false;
											break;
										}
										//Blocked out by anoter shaft mine
										if (tile.isFreeReserved) {
											isValid = false;
											break;
										}
									}

									if (isValid) 
									{
										foreach (FloorIntVector2 direction in holesListReduced) {
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (direction, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											///Check if in range
											if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) {
												isValid = false;
												break;
											}
											TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
											//Is below sea level
											if (tile.IsBelowSeaLevel ()) {
												isValid = false;
												break;
											}
											//Another rock hole or rock entrance
											if (tile.hasRock) {
												isValid = false;
												break;
											}
											//Another rock hole or rock entrance flora
											if (tile.hasMountainMine) {
												isValid = false;
												break;
											}
											//Something is in the way already, but not something that can be removed
											if (tile.isFreeReserved) {
												isValid = false;
												break;
											}
										}
									}

									if(isValid)
									{
										isValid = true;
										foreach (FloorIntVector2 direction in copyDirections) {										
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (direction, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											///Check if in range
											if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) {
												isValid = false;
												break;
											}
											TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
											//Is below sea level
											if (tile.IsBelowSeaLevel ()) {
												isValid = false;
												break;
											}
											//Another rock hole or rock entrance
											if (tile.hasRock) {
												isValid = false;
												break;
											}
											//Another rock hole or rock entrance flora
											if (tile.hasMountainMine) {
												isValid = false;
												break;
											}
										}
										// If the entrance column on one side is blocked, the same
										// column mirrored across x is tried, so a mine is accepted
										// with either side open.
										if(!isValid)
										{
											isValid = true;
											foreach (FloorIntVector2 direction in copyDirections) {
												FloorIntVector2 direction2 = direction;
												direction2.x = -direction2.x;
												FloorIntVector2 newCoord = FloorIntVector2.Rotate (direction2, dir.ToRotationInt ());
												FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
												///Check if in range
												if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) {
													isValid = false;
													break;
												}
												TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
												//Is below sea level
												if (tile.IsBelowSeaLevel ()) {
													isValid = false;
													break;
												}
												//Another rock hole or rock entrance
												if (tile.hasRock) {
													isValid = false;
													break;
												}
												//Another rock hole or rock entrance flora
												if (tile.hasMountainMine) {
													isValid = false;
													break;
												}
											}
										}
									}

									if (isValid) 
									{
										thatTile.AddOccupier (new TerrainGenOccupierMountainMine{
											naturalResourceTypeId      = kvp.Key, 
											coord  = thatTile.coord, 
											rotation = dir, 
											color = (Color) ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
										});

										// Marks each footprint tile as part of a mine, so later
										// mines fail the hasMountainMine checks.
										foreach (BuildingBaseOffset offset in flora.baseOffsets) {
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (offset.coord, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
											tile.AddOccupier (new TerrainGenOccupierSubOccupier ());
											tile.hasMountainMine = true;
										}

										// Reserves the area behind the mine. This is
										// bounds-checked, although the validation above already
										// required all of these tiles to be in range.
										foreach (FloorIntVector2 removeDirection in holesListReduced) {
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (removeDirection, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											///Check if in range											
											if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) 
											{												
												tileDatas [offsetCoord.x, offsetCoord.y].isFreeReserved = true;												
											}
										}

										amount--;
										foreach (FloorIntVector2 removeDirection in holesList) 
										{
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (removeDirection, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											///Check if in range
											if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) 
											{
												TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
												// Clears each front hole tile. It gets a new rock
												// only if the rock's 2x2 block stays clear of every
												// tile reserved by a mine, including the one just
												// reserved.
												tile.occupiers = null;
												bool isValid2 = true;
												foreach (BuildingBaseOffset offset in singleBlockList) {
													FloorIntVector2 thisOffsetCoord = new FloorIntVector2 (offsetCoord.x + offset.coord.x, offsetCoord.y + offset.coord.y);
													///Check if in range
													if (thisOffsetCoord.x < 0 || thisOffsetCoord.y < 0 || thisOffsetCoord.x >= width || thisOffsetCoord.y >= height) {
														isValid2 = false;
														break;
													}
													//This already takes another mountain mine's free zone
													if (tileDatas [thisOffsetCoord.x, thisOffsetCoord.y].isFreeReserved) {
														isValid2 = false;
														break;
													}
												}
												if (isValid2) {
													tile.AddOccupier (new TerrainGenOccupierFlora {
														floraTypeId      = FloraID.MOUNTAIN_2_2_C_TALL,
														offsetZ   = UnityEngine.Random.Range (-20f, -30f),
														subRotation   = UnityEngine.Random.Range (0f, 360f),
														color  = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
													});
												}
											}
										}
										landMass.AddShaftMine (kvp.Key);
										foreach (FloorIntVector2 removeDirection in holesListReduced) 
										{											
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (removeDirection, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = thatTile.coord + newCoord;
											// Needs no bounds check, because holesListReduced was
											// validated in range for this anchor.
											tileDatas [offsetCoord.x, offsetCoord.y].occupiers = null;
										}
										// Leaves both anchor loops at once after one mine is
										// placed. The while loop then ends because isValid is
										// true.
										goto exitHexLoop;
									}
								}
							}
						}
						exitHexLoop:;
					}
				}
			}	
		}		

		int numberTrees = 0;
		foreach(TerrainGenLandMass landMass in landMasses)
		{
			// Trees go only on land masses with more than 50 playable tiles. The target count is
			// 50% of playable tiles for Snow, 10% for Desert and 30% for Default.
			if (landMass.playableTiles.Count > 50) 
			{
				int numberOfTrees = 0;
				BiomeId biomeType = settings.biomeType;
				switch(biomeType)
				{
					case BiomeId.Snow:
						numberOfTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
						break;

					case BiomeId.Desert:
						numberOfTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
						break;

					case BiomeId.Default:
						numberOfTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
						break;
				}

				int landMassSize = landMass.playableTiles.Count;
				int numberUntilT = 100;
				// Grows up to 100 clusters. Each cluster can overshoot numberOfTrees, because the
				// target is checked only between clusters.
				while (numberOfTrees > 0 && numberUntilT-- > 0) 
				{
					TerrainGenTileData seedTile = landMass.playableTiles [UnityEngine.Random.Range (0, landMass.playableTiles.Count)];
					if (seedTile.occupiers == null || seedTile.occupiers.Count == 0) 
					{
						int range = 0;
						float valueMin = 1f;
						// A cluster's lowest allowed corner height is a random 91..94. Land masses
						// under 300 tiles always use 94.
						int seaLevel = UnityEngine.Random.Range(91, 95);
						if(landMassSize < 300)
						{
							seaLevel = 94;
						}
						switch (settings.biomeType) 
						{
						case BiomeId.Snow:
							range = UnityEngine.Random.Range (8, 30);
							valueMin = UnityEngine.Random.Range (0f, 0.6f);
							break;
						
						case BiomeId.Desert:
							range = UnityEngine.Random.Range (4, 8);
							valueMin = UnityEngine.Random.Range (0.4f, 0.9f);
							break;
						
						default:
							range = UnityEngine.Random.Range (6, 24);
							valueMin = UnityEngine.Random.Range (0f, 0.8f);
							break;
						}

						FloraID floraTypeId = FloraID.CYPRESS_TREE;
						if (UnityEngine.Random.Range (0f,1f) < 0.4f)
						{
							floraTypeId = FloraID.FIR_TREE;
						}
							
						for(int x = -range; x <= range; x++)
						{
							for(int y = -range; y <= range; y++)
							{
								FloorIntVector2 newCoord = new FloorIntVector2(seedTile.coord.x + x, seedTile.coord.y + y);
								// Only tiles within range / 2 of the seed tile and inside the map
								// are considered. That gives a disc of radius 4 to 15 for Snow.
								if(FloorIntVector2.Distance(seedTile.coord, new FloorIntVector2(seedTile.coord.x + x, seedTile.coord.y + y)) < (range / 2f) && newCoord.x >= 0 && newCoord.y >= 0 && newCoord.x < width && newCoord.y < height)
								{
									TerrainGenTileData tile = tileDatas [newCoord.x, newCoord.y];
									if (!tile.IsBelowSeaLevel () && tile.IsAllAboveHeight (seaLevel) && !tile.IsAllAboveHeight(115) && !tile.hasRock)
									{
										double randX = (seed % 8888 + newCoord.x + numberUntilT) / (seedScale * 0.2f);
										double randY = (seed % 8888 + newCoord.y + numberUntilT) / (seedScale * 0.2f);

										// A Perlin mask with a feature size of 6 tiles thins the
										// disc. A tile is skipped when its noise is above
										// valueMin, so a larger valueMin gives a denser cluster.
										// Adding numberUntilT shifts the pattern for each cluster.
										if (Mathf.PerlinNoise ((float)randX, (float)randY) > valueMin) 
											continue;												

										switch (settings.biomeType)
										{
										case BiomeId.Snow:
											floraTypeId = FloraID.FIR_TREE;
										break;

										case BiomeId.Desert:
											floraTypeId = FloraID.PALM_TREE;
										break;
												
										default:
											// In the default biome, a tile with a corner within 4
											// of sea level, or any tile on a mass under 160 tiles,
											// gets a palm. floraTypeId is only reset per cluster,
											// so tiles after that point in the same cluster stay
											// palms.
											if (!(tile.IsAllAboveHeight (FloorData.seaLevel + 4)) || landMassSize < 160) 
											{
												floraTypeId = FloraID.PALM_TREE;
											}
											break;
										}
										numberOfTrees--;
										numberTrees++;
										landMass.treeCount++;
										tile.AddOccupier (new TerrainGenOccupierFlora {
											floraTypeId      = floraTypeId,
											scale     = UnityEngine.Random.Range (0.8f, 1.4f),
											subRotation   = UnityEngine.Random.Range (0, 360),
											offsetX    = UnityEngine.Random.Range (-0.4f, 0.4f),
											offsetY    = UnityEngine.Random.Range (-0.4f, 0.4f),
											color  = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree (seed + numberTrees)
										});
									}
								}
							}
						}
					}
				}
			}
		}
				
		//Head quarters
		if (gameMode == Game.Mode.GAME) 
		{
			// Footprint of the start marker. It is rotated by each candidate direction below.
			List <BuildingBaseOffset> offsets = CustomEnumExt.ToInfo (UtilityID.Scenario_Player_Start_Marker).baseOffsets;
			// Game maps always get exactly one generated player start, replacing any players
			// already in the settings.
			settings.players.Clear ();

			// Runs once, so only player 0 is created.
			for (int key2 = 0; key2 < 1; key2++) 
			{
				int tries = 200;
				TerrainGenPlayerData playerData = null;
				while (playerData == null && tries-- > 0) 
				{
					TerrainGenLandMass landMass = null;
					int counter = 30;
					// Up to 31 land mass draws. A mass qualifies only with at least 100 land
					// tiles, at least 20 trees and at least 50 stone in naturalResourceDict.
					while (true) 
					{
						landMass = landMasses [UnityEngine.Random.Range (0, landMasses.Count - 1)];
						if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
							break;
						if (counter-- <= 0)
						{
							landMass = null;
							break;
						}
					}
					
					if(landMass != null)
					{
						FloorIntVector2 randomCoord = landMass.playableTiles [UnityEngine.Random.Range (0, landMass.playableTiles.Count - 1)].coord;
						foreach (FloorIntVector2 dir in FloorIntVector2.directions) 
						{							
							bool isValid = true;
							// The start faces dir. The neighbour tile in that direction must be in
							// range, above sea level and free of rock.
							FloorIntVector2 tileCoord = randomCoord + dir;
							if (tileCoord.x < 0 || tileCoord.y < 0 || tileCoord.x >= width || tileCoord.y >= height) 
							{
								isValid = false;
							}
							if (isValid) 
							{
								TerrainGenTileData tile = tileDatas [tileCoord.x, tileCoord.y];
								if (tile.IsBelowSeaLevel ()) 
								{
									isValid = false;
								}
								if (tile.hasRock) 
								{
									isValid = false;
								}
							}
							if (isValid) 
							{								
								foreach (BuildingBaseOffset offset in offsets) 
								{
									FloorIntVector2 newCoord = FloorIntVector2.Rotate (offset.coord, dir.ToRotationInt ());
									FloorIntVector2 offsetCoord = randomCoord + newCoord;
									///Check if in range
									if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) 
									{
										isValid = false;
										break;
									}
									TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
									// A footprint tile with every corner above 116 makes the spot
									// invalid, but the remaining offsets are still checked.
									if (tile.IsAllAboveHeight (116)) 
									{
										isValid = false;
									}
									//Is below sea level
									if (tile.IsBelowSeaLevel ()) 
									{
										isValid = false;
										break;
									}
									//Another rock hole or rock entrance
									if (tile.hasRock) 
									{
										isValid = false;
										break;
									}
								}
							}						

							if (isValid) 
							{
								bool isValid3 = false;
								// Needs the centre of a surface stone group within 25 tiles of the
								// start, so the player begins near stone.
								foreach(TerrainGenSurfaceNaturalResourceGroup nrgd in landMass.surfaceNaturalResourceGroupDict[NaturalResourceID.STONE]){								
									float dist = FloorIntVector2.Distance(tileCoord, nrgd.centreCoord);
									if(dist < 25)
									{
										isValid3 = true;
										break;
									}
								}
								if(!isValid3)
								{
									isValid = false;
								}
							}

							if (isValid) 
							{
								bool isValid2 = true;
								foreach (BuildingBaseOffset offset in offsets) 
								{
									// Rejects the spot if any tile within one step of the
									// footprint has stone as its first occupier. This keeps the
									// start from sitting directly on a stone deposit.
									for(int fooX = -1; fooX <= 1; fooX++)
									{
										for(int fooY = -1; fooY <= 1; fooY++)
										{							
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (offset.coord, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = randomCoord + newCoord + new FloorIntVector2(fooX, fooY);
											///Check if in range
											if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) 
											{
												TerrainGenTileData tile = tileDatas [offsetCoord.x, offsetCoord.y];
												if (tile.occupiers != null && tile.occupiers.Count > 0 && tile.occupiers[0] is TerrainGenOccupierNaturalResource && (tile.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE) 
												{
													isValid2 = false;
													goto totalExit;
												}										
											}
										}
									}
								}
								totalExit:;
								if(!isValid2)
								{
									isValid = false;
								}
							}

							if (isValid) 
							{
								foreach (BuildingBaseOffset offset in offsets) 
								{									
									// Clears occupiers within two tiles of the footprint and in a
									// 7x7 square around randomCoord. This can remove trees, rocks
									// and resources that were placed earlier.
									for(int fooX = -2; fooX <= 2; fooX++)
									{
										for(int fooY = -2; fooY <= 2; fooY++)
										{							
											FloorIntVector2 newCoord = FloorIntVector2.Rotate (offset.coord, dir.ToRotationInt ());
											FloorIntVector2 offsetCoord = randomCoord + newCoord + new FloorIntVector2(fooX, fooY);
											///Check if in range
											if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) 
											{
												tileDatas [offsetCoord.x, offsetCoord.y].ClearOccupiers ();
											}
										}
									}
								}

								int boundType = 3;
								int countMax = 3;
								{
									{
										for (int x = -boundType; x <= boundType; x++) 
										{
											for (int y = -countMax; y <= countMax; y++) 
											{
												FloorIntVector2 offsetCoord = new FloorIntVector2 (randomCoord.x + x, randomCoord.y + y);
												///Check if in range
												if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) 
												{
													tileDatas [offsetCoord.x, offsetCoord.y].ClearOccupiers ();
												}
											}
										}									
										
										playerData = new TerrainGenPlayerData{
											playerId = key2, 
											coord = tileCoord, 
											rotation = dir									
										};

										// Leaves the direction loop once a start is recorded. The
										// non-null playerData then ends the retry loop.
										break;										
									}
								}								
							}
						}
					}
					if (playerData != null) 
					{
						settings.players.Add (playerData);
					}
				}
				if(playerData == null)
				{
					Debug.LogError ("#TERRAINGEN# No HQ!");
				}
			}
		}

		// Copies only the width by height tiles. The extra row and column of tileDatas serve only
		// as shared corner storage.
		for(int x = 0; x < width; x++)
		{			
			for(int y = 0; y < height; y++)
			{		
				FloorTile floorTile = floorTiles [x, y];
				floorTile.OnGameGeneration ();

				FloorTileLayer topLayer = floorTile.landLayer;

				TerrainGenTileData thisTileData = tileDatas [x, y];
				topLayer.SetTileHeight (thisTileData.heightData);
				topLayer.ConfirmUpperHeights (true);
			}						
		}
		
		// Height bands for each biome, listed from low to high, with thresholds relative to sea
		// level. For example, Default turns to grass at seaLevel + 4 and to rock at seaLevel + 23.
		floorData.layerHeightBoundaries.Clear ();
		BiomeId boundaryBiomeType = settings.biomeType;
		switch(boundaryBiomeType)
		{
			case BiomeId.Default:
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Sand, terrainTileBorderType = 0, height = 0});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Grass, terrainTileBorderType = 0, height = 4 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Meadow, terrainTileBorderType = 0, height = 16 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Rock, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 70 + FloorData.seaLevel});
			break;

			case BiomeId.Snow:
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Grass, terrainTileBorderType = 0, height = 0});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 9 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Rock, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 50 + FloorData.seaLevel});
			break;

			case BiomeId.Desert:
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Sand, terrainTileBorderType = 0, height = 0});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Desert2, terrainTileBorderType = 1, height = 4 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Meadow, terrainTileBorderType = 1, height = 13 + FloorData.seaLevel});
				floorData.layerHeightBoundaries.Add (new TerrainHeightBoundary{terrainId = TerrainId.Desert3, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel});
			break;
		}
	}

	/// <summary>
	/// Flood-fills land masses over x 1..width-1 and y 0..height-1. Any tile not fully submerged
	/// and not yet labelled starts a new mass with the next id, and the pathfinder spreads that id
	/// across the connected land. count &gt; 0 means labels from an earlier pass are cleared first.
	/// </summary>
	private void CalculateLandMasses (int count) 
	{ 
		landMasses.Clear ();
		landMassIdDict.Clear ();
		currentLandMassId = 0;
		totalWaterTiles = 0;
		totalPlayableTiles = 0;
		if (count > 0) 
		{
			for (int x = 1; x < width; x++) 
			{				
				for (int y = 0; y < height; y++) 
				{
					tileDatas [x, y].landMassId = 0;
				}
			}
		}

		for (int x = 1; x < width; x++) 
		{				
			for (int y = 0; y < height; y++) 
			{
				TerrainGenTileData tile = tileDatas [x, y];
				// Called before the sea level tests below, on every tile the scan visits.
				tile.ProcessLowHeight ();
				if (tile.landMassId == 0 && !tile.IsBelowSeaLevel ()) 
				{
					currentLandMassId++;
					TerrainGenLandMass landMass = new TerrainGenLandMass{id = currentLandMassId};
					landMass.AddTile (tile);
					FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds (width, tileDatas, tile, landMass);
					totalPlayableTiles += landMass.playableTiles.Count;
					landMasses.Add (landMass);
					landMassIdDict [landMass.id] = landMass;
				}
				if (tile.IsFullyBelowSeaLevel ()) 
				{
					totalWaterTiles++;
				}
			}
		}
	}

	private bool ProcessLandMassLandGroups () 
	{
		// Land groups are processed only for Little and Some water, and the method returns true in
		// every case.
		if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
		{
			foreach(TerrainGenLandMass landMass in landMasses)
			{
				landMass.ProcessLandGroups (width, tileDatas);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Converts the occupiers recorded by Generate into live entities. It reads tileDatas, so it
	/// must run after Generate on the same instance and with the same floor size.
	/// </summary>
	public void GenerateEntities (FloorData floorData, MapGenerationSettings settings) 
	{ 
		int width = floorData.width;
		int height = floorData.height;
		FloorTile [,] floorTiles = floorData.tiles;
		int seed = settings.seed;
		int counterNaturalResource = 0;
		for (int x = 0; x < width; x++) 
		{
			for (int y = 0; y < height; y++) 
			{
				FloorTileLayer topLayer = floorTiles [x, y].landLayer;
				List <TerrainGenOccupier> occupier = tileDatas [x, y].occupiers;
				if (occupier != null) 
				{
					foreach (TerrainGenOccupier someOccupier in occupier) 
					{
						counterNaturalResource++;
						switch (someOccupier.typeId) 
						{							
						case EntityInfo.Type.NATURAL_RESOURCE:
							TerrainGenOccupierNaturalResource ensl = someOccupier as TerrainGenOccupierNaturalResource;
							// The entity is created on this tile's land layer and then given the
							// amount stored during generation.
							NaturalResource nr = Game.instance.CreateNaturalResource (ensl.naturalResourceTypeId, topLayer);
							nr.AdjustAmount (ensl.amount);
							List <FloorTileLayer> available = ReusableData.GetLayerList ();
							nr.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours (available);
							foreach (FloorTileLayer assignTopLayer in available) 
							{
								// The two index pairs describe the shared edge as seen from each
								// side. They are crossed so that each neighbour corner is set to
								// the resource tile's upper height at the same point on that edge.
								int[] indices = FloorIntVector2.GetEntranceCornerIndicesFromDirection (assignTopLayer.coord - nr.occupierData.mainBaseLayer.coord);
								int[] indices2 = FloorIntVector2.GetEntranceCornerIndicesFromDirection (nr.occupierData.mainBaseLayer.coord - assignTopLayer.coord);
								assignTopLayer.SetCoreCornerHeight (indices2 [0], nr.occupierData.mainBaseLayer.upperHeightData [indices [1]], true);
								assignTopLayer.SetCoreCornerHeight (indices2 [1], nr.occupierData.mainBaseLayer.upperHeightData [indices [0]], true);
							}
							ReusableData.Release (available);
							break;

						case EntityInfo.Type.FLORA:
							if (someOccupier is TerrainGenOccupierMountainMine) 
							{
								TerrainGenOccupierMountainMine mnr = someOccupier as TerrainGenOccupierMountainMine;
								FloorIntVector2 rotation = mnr.rotation;
								// A mine entity is created only if the game accepts the position
								// with the stored rotation. Otherwise nothing is created for this
								// occupier.
								if (Game.instance.IsValidFloraPosition (null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLayer, rotation).isSuccess) 
								{
									(Game.instance.CreateFlora (FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLayer, rotation, 
										new Vector3 (0f, 0f, -3), 0f, 1f, mnr.color, 1f) as MountainNaturalResourceMine).SetNaturalResource (mnr.naturalResourceTypeId);
								}
							} else if (someOccupier is TerrainGenOccupierFlora) 
							{
								TerrainGenOccupierFlora occupierFlora = someOccupier as TerrainGenOccupierFlora;
								FloorIntVector2 useRotation = FloorIntVector2.DEFAULT_ROTATION;
								// Generated flora always uses the default rotation, with the
								// stored offsets, spin, scale and colour.
								if (Game.instance.IsValidFloraPosition (null, occupierFlora.floraTypeId, topLayer, useRotation).isSuccess) 
								{
									Game.instance.CreateFlora (occupierFlora.floraTypeId, topLayer, useRotation, 
										new Vector3 (occupierFlora.offsetX, occupierFlora.offsetY, occupierFlora.offsetZ), occupierFlora.subRotation, occupierFlora.scale, occupierFlora.color, 0f);
								}
							} 
							break;

						case EntityInfo.Type.WATER_CONTENT:
							// Every water content occupier becomes ROCK_FISH on the tile's top
							// water layer.
							Game.instance.CreateWaterContent (WaterContentID.ROCK_FISH, floorTiles [x, y].GetTopWaterLayer());

							break;
						}
					}
				}

				// Called for every tile, after that tile's occupiers have been processed,
				// including tiles with no occupiers.
				topLayer.SetOriginalHeights ();
			}
		}		
	}

	public void PostGenerate (Game game)
	{
	}
}
