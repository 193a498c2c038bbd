/*
 * Builds a procedural island map in stages. Three layers of Perlin noise give corner heights on a
 * grid one larger than the map. Flood-fill passes split dry land into land masses. Each mass then
 * gets shoreline rock runs with fish groups between them, surface resource patches, mountain mines
 * and tree clusters. In the default game mode one headquarters site is chosen near stone and
 * cleared, then the heights are copied onto the floor tiles and biome-specific layer boundaries
 * are written. Generate must run before GenerateEntities on the same instance, because
 * GenerateEntities reads the tileDatas grid and the occupiers queued on it to create the
 * resources, flora and fish.
 */
using System.Collections.Generic;
using UnityEngine;
using static TerrainGen2;

using static FloraInfo;
using Steamworks;
using static MapGenerationSettings;


/// <summary>
/// The fields below are filled by Generate and keep their values afterwards. GenerateEntities reads
/// only tileDatas, so any change that rebuilds or clears that grid between the two calls removes
/// every queued occupier.
/// </summary>
public class TerrainGen6 : TerrainGen
{
    /// <summary>
    /// Indexed [x, y] over (width + 1) by (height + 1) entries. The extra column and row let the
    /// code touch the +1 neighbours of an edge tile (vertex heights, rock flags) without leaving
    /// the array. heightData corners, as the noise loop writes them: 0 is low x/high y, 1 is high
    /// x/high y, 2 is low x/low y, 3 is high x/low y.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;
    /// <summary>
    /// Sum of playableTiles.Count over all land masses, rebuilt by each CalculateLandMasses pass.
    /// It is the range of the weighted land-mass draw used when scattering surface resources.
    /// </summary>
    private int totalPlayableTiles;
    /// <summary>
    /// Number of tiles whose corners are all below sea level, from the last CalculateLandMasses
    /// pass. Generate turns it into waterPercent, which divides the fish allocation.
    /// </summary>
    private int totalWaterTiles;

    /// <summary>
    /// Rock tint range for the current biome, used for every mountain flora and mine colour. It
    /// keeps its previous value, null on a fresh instance, when the biome has no case in the
    /// switch.
    /// </summary>
    private ColourRange currentColourRange;


    /// <summary>
    /// Masses in discovery order. Index order matters because the weighted surface-resource pick
    /// walks this list cumulatively.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    /// <summary>
    /// Maps a land mass id to its mass. Ids are handed out from 1, so a tile with landMassId 0 has
    /// not been assigned yet.
    /// </summary>
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Last id handed out in the current CalculateLandMasses pass. It is reset to 0 at the start of
    /// each pass.
    /// </summary>
    private int currentLandMassId;

    private int width;
    private int height;

    /// <summary>
    /// Reused in two phases. It first holds the total surface amount to scatter per resource, then
    /// is overwritten with the number of mountain mines per resource.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

    private MapGenerationSettings settings;
    private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

    private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
    private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();



    /// <summary>
    /// Re-seeded with seed + landMass.id before each shore walk. The first rock run length on a
    /// shore then depends only on the seed and the mass id, not on how many Random draws came
    /// before it.
    /// </summary>
    private XXHash xxHash;


    /// <summary>
    /// Runs every terrain stage in a fixed order. Later stages read flags set by earlier ones
    /// (hasRock, hasMountainMine, isFreeReserved, occupiers), so moving a stage changes which tiles
    /// later stages accept. It also shares one Random stream, so any added or removed draw shifts
    /// every random result after it.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        width = floorData.width;
        height = floorData.height;

        FloorTile[,] tiles = floorData.tiles;

        int seed = settings.seed;

        // Every Random.Range below draws from this one seeded stream. The same settings therefore
        // rebuild the same map only as long as the number and order of draws stay unchanged.
        Random.InitState(seed);

        xxHash = new XXHash(settings.seed);

        // One extra column and row, so tiles at x = width - 1 or y = height - 1 still get all four
        // corners from vertices at width and height. It also keeps the x + 1 and y + 1 rock writes
        // in range.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // Picks the rock tint range from the biome. An unlisted biome leaves currentColourRange as
        // it was.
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

        // Base sample spacing: moving one tile moves the main noise sample by 1/30 of a unit. The
        // other layers scale this by 2.5 and 0.4.
        double scale = 30;


        // Base height added to every vertex before noise. The water setting lowers it for more
        // water (Lots 60, Some 82, Little 110), so more vertices end below FloorData.seaLevel.
        int offsetY = 100;

       
        // Amplitude shared by all three noise layers. The base layer adds 0..this, the broad layer
        // adds roughly plus or minus this, and the fine layer adds roughly plus or minus 0.3 of
        // this.
        float mainHillOffsetY = 70;


        switch (settings.waterAmountType)
        {
            case WaterAmountType.Little:
                {
                    offsetY = 110;
                    mainHillOffsetY = 50;
                }
                break;
            case WaterAmountType.Some:
                {
                    offsetY = 82;
                    mainHillOffsetY = 50;
                }
                break;
            case WaterAmountType.Lots:
                {
                    offsetY = 60;
                    mainHillOffsetY = 60;
                }
                break;
        }


        // Allocates one data object per grid entry, including the extra row and column. Each gets
        // an empty four-corner height array before the noise loop fills it.
        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                TerrainGenTileData tileData = new TerrainGenTileData();

                tileData.coord = new FloorIntVector2(x, y);

                tileData.heightData = new int[4];

                tileDatas[x, y] = tileData;

            }
        }




        // Treats each (x, z) as a grid vertex. Its single height is written into the matching
        // corner of each of the up to four tiles that meet there, so neighbouring tiles always
        // share corner heights.
        for (int x = 0; x < width + 1; x++)
        {

            for (int z = 0; z < height + 1; z++)
            {
                // Base layer. seed % 10000 shifts the sample window so different seeds read
                // different parts of the noise field, and the result is scaled to
                // 0..mainHillOffsetY and floored.
                double perlinX = (seed % 10000 + x) / scale;
                double perlinZ = (seed % 10000 + z) / scale;

                int perlinHeight = Mathf.FloorToInt(Mathf.PerlinNoise((float)perlinX, (float)perlinZ) * mainHillOffsetY);

                // Broad layer. Samples are 75 tiles per noise unit apart, and the -0.5 centres it
                // on zero, so it raises some regions and sinks others by up to about
                // mainHillOffsetY.
                perlinX = (seed % 11111 + x) / (scale * 2.5f);
                perlinZ = (seed % 11111 + z) / (scale * 2.5f);
                int mainHillPerlinHeight = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinX, (float)perlinZ) - 0.5f) * (mainHillOffsetY * 2f));

                // Fine layer. Samples are 12 tiles per unit apart, giving small bumps of up to
                // about 0.3 * mainHillOffsetY either way.
                perlinX = (seed % 9999 + x) / (scale * 0.4f);
                perlinZ = (seed % 9999 + z) / (scale * 0.4f);
                float perlin = Mathf.PerlinNoise((float)perlinX, (float)perlinZ);
                int smallHillPerlinHeight = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinX, (float)perlinZ) - 0.5f) * (mainHillOffsetY * 0.6f));



                // This local height hides the map height field for the rest of the loop body.
                // Example with Little water (offsetY 110, amplitude 50) where all three noise
                // values are 0.5: 110 + 25 + 0 + 0 = 135 before the peak remapping below.
                int height = offsetY + perlinHeight + smallHillPerlinHeight + mainHillPerlinHeight;


                int peakSeaLevel = FloorData.seaLevel;
                int peakHeightCap = 130;
                int peakRange = 60;
                

                // Stretches heights above sea level by (130 - seaLevel) / 60 about sea level. A
                // vertex 60 above sea level ends at exactly 130, and one 30 above ends halfway
                // between seaLevel and 130. Heights at or below sea level are left as they are.
                if (height > peakSeaLevel)
                {
                    float norm = ((height - peakSeaLevel) / (float)peakRange) ;

                    height = Mathf.FloorToInt(peakSeaLevel + (peakHeightCap - peakSeaLevel) * norm);
                }

                // Multiplies any excess over 115 by four to make sharp peaks. For example, 120
                // becomes 120 + 15 = 135 and 125 becomes 155. The same 115 is the cut-off later
                // stages use, through IsAllAboveHeight(115), to keep resources, mines and trees
                // off these peaks.
                if (height > 115)
                {
                    height += Mathf.FloorToInt((height - 115) * 3f);
                }

                // This vertex is corner 2 of tile (x, z). The guarded writes below set corner 3 of
                // the tile to its left, corner 0 of the tile below and corner 1 of the tile
                // diagonally below-left, skipping neighbours that fall before the first column or
                // row.
                tileDatas[x, z].heightData[2] = height;

                if(x > 0)
                {
                    tileDatas[x - 1, z].heightData[3] = height;
                }

                if(z > 0)
                {
                    tileDatas[x, z - 1].heightData[0] = height;
                }

                if (x > 0 && z > 0)
                {
                    tileDatas[x - 1, z - 1].heightData[1] = height;
                }


                


            }
        }



        // Pass 0 labels land masses so ProcessLandMassLandGroups can work on each of them. Pass 1
        // resets every id and counter and labels again, so the final masses, playable counts and
        // water count reflect any tiles that step changed.
        CalculateLandMasses(0);

        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Runs ProcessLowHeight again over columns 1..width-1 and all rows after the final
        // labelling. Here height is the map height field again, not the noise-loop local.
        for (int x = 1; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {

                tileDatas[x, z].ProcessLowHeight();


            }

        }




        int totalShoreTiles = 0;

        // Every mass is finalised before the fish and mountain pass below reads its shoreTiles and
        // mountainTiles.
        foreach (TerrainGenLandMass landMass in landMasses)
        {
           

            totalShoreTiles += landMass.shoreTiles.Count;

            landMass.Finalise();
        }

        float playablePercent = totalPlayableTiles / (float)(width * height);

        // Share of the map that is fully under water. It scales the fish allocation down on wetter
        // maps.
        float waterPercent = totalWaterTiles / (float)(width * height);

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            #region Fish
            // Little and Some water need more than 50 shore tiles before a mass gets rock runs and
            // fish. Other water settings keep 0, so any mass with at least one shore tile
            // qualifies.
            int minShoreTilesForFish = 0;


            switch (settings.waterAmountType)
            {
                case WaterAmountType.Little:
                    minShoreTilesForFish = 50;
                    break;
                case WaterAmountType.Some:
                    minShoreTilesForFish = 50;
                    break;
            }

            if (landMass.shoreTiles.Count > minShoreTilesForFish)
            {
                // Shore length in units of 40 tiles, rounded and clamped to 1..5. For example, 130
                // shore tiles give round(3.25) = 3, and 20 give round(0.5) = 0, which is raised to
                // 1.
                int sizeFactor = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);

                if (sizeFactor > 5)
                {
                    sizeFactor = 5;
                }

                if(sizeFactor < 1)
                {
                    sizeFactor = 1;
                }

                Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", sizeFactor, landMass.shoreTiles.Count);

                int fishAllocation = 0;

                switch (settings.fishAmountType)
                {
                    case FishAmountType.None:
                        fishAllocation = 0;
                        break;
                    case FishAmountType.Few:
                        // Integer Random.Range excludes its upper bound, so Few gives 15..24,
                        // Medium 40..49 and Plenty 70..99. None gives 0, which stops fish groups,
                        // but the rock runs still happen.
                        fishAllocation = Random.Range(15, 25);
                        break;
                    case FishAmountType.Medium:
                        fishAllocation = Random.Range(40, 50);
                        break;
                    case FishAmountType.Plenty:
                        fishAllocation = Random.Range(70, 100);
                        break;
                }

                Debug.Log("[0] ---fishAllocation:" + fishAllocation);

                // Multiplies by floor(shore / (80 * waterPercent)). With waterPercent 0.5, 200
                // shore tiles give 200 / 40 = 5, so Few becomes 75..120. A shore of 30 tiles gives
                // 0 and removes all fish for this mass.
                fishAllocation *= Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * waterPercent));

                Debug.Log("[1] ---fishAllocation:" + fishAllocation);



                xxHash.SetSeed(seed + landMass.id);

                // Length of the first rock run on this shore, from the per-mass hash: 20 *
                // sizeFactor up to 30 * sizeFactor.
                int minShoreMakerGapTilesRequired = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);


                int newFishMod = 0;

                int fishGroupCount = 0;

                int currentShoreMakerGapTilesCount = 0;

                // The walk alternates runs along the shore. isShoreMakerGap true is a rock run,
                // where each tile gets rock and a mountain flora. False is an open gap, where fish
                // groups may be drawn. The walk starts in a rock run.
                bool isShoreMakerGap = true;

                int shoreTilesCount = landMass.shoreTiles.Count;

                // Post-decrement means the loop visits shore indices from Count - 1 down to 0.
                // Inside the body, shoreTilesCount is both the current index and the number of
                // tiles still to visit after this one.
                while (shoreTilesCount-- > 0)
                {
                    currentShoreMakerGapTilesCount++;

                    if (isShoreMakerGap)
                    {
                        TerrainGenTileData shoreTileData = landMass.shoreTiles[shoreTilesCount];

                        // The shore tile and its +x, +y and +x+y neighbours all get hasRock. Later
                        // resource, tree, mine and HQ checks reject rock tiles, so these runs also
                        // block placements next to them.
                        shoreTileData.hasRock = true;

                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y].hasRock = true;
                        tileDatas[shoreTileData.coord.x, shoreTileData.coord.y + 1].hasRock = true;
                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y + 1].hasRock = true;


                        // Queues a tall mountain flora with a random offsetZ between -30 and -20,
                        // a random spin and a tint from the biome rock range. GenerateEntities
                        // creates it later only if its position is still valid then.
                        shoreTileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = Random.Range(-20f, -30f),
                            subRotation = Random.Range(0f, 360f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                        });
                    }
                    else
                    {
                        // currentShoreMakerGapTilesCount counts tiles in the current run and is
                        // incremented before this test, so the first gap tile is 1. A fish group
                        // is drawn when the count reaches newFishMod.
                        if(newFishMod == currentShoreMakerGapTilesCount)
                        {
                            // fishAllocation is passed by ref, so whatever this group uses is
                            // taken from the allowance shared by the whole mass. fishGroupCount
                            // was chosen when this gap run began.
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, fishGroupCount, ref fishAllocation, landMass, tileDatas, landMass.shoreTiles[shoreTilesCount], WaterContentID.ROCK_FISH);


                            // Medium and Plenty move newFishMod 100..149 or 50..69 tiles further
                            // on, so a long gap can hold more than one group. Few leaves it in
                            // place, so Few gets at most one group per gap run.
                            switch (settings.fishAmountType)
                            {
                                case FishAmountType.None:
                                    break;
                                case FishAmountType.Few:
                                    break;
                                case FishAmountType.Medium:
                                    newFishMod += Random.Range(100, 150);
                                    break;
                                case FishAmountType.Plenty:
                                    newFishMod += Random.Range(50, 70);
                                    break;
                            }
                        }
                        
                    }

                    // Counts down the current run. When it reaches zero, the position counter
                    // resets, the run type flips and a new length is drawn from Random instead of
                    // the hash.
                    minShoreMakerGapTilesRequired--;

                    if (minShoreMakerGapTilesRequired == 0)
                    {
                        currentShoreMakerGapTilesCount = 0;

                        isShoreMakerGap = !isShoreMakerGap;


                        if (isShoreMakerGap)
                        {
                            // Rock runs last 20 * sizeFactor to 50 * sizeFactor - 1 tiles and gaps
                            // 15 * sizeFactor to 40 * sizeFactor - 1. With sizeFactor 2, that is
                            // 40..99 rock tiles and 30..79 gap tiles.
                            minShoreMakerGapTilesRequired = Random.Range(20 * sizeFactor, 50 * sizeFactor);
                        }
                        else
                        {
                            minShoreMakerGapTilesRequired = Random.Range(15 * sizeFactor, 40 * sizeFactor);

                            if(fishAllocation > 0)
                            {
                                switch (settings.fishAmountType)
                                {
                                    case FishAmountType.None:
                                        fishGroupCount = 0;
                                        break;
                                    case FishAmountType.Few:
                                        // Group counts per setting, with exclusive upper bounds:
                                        // Few 4..7, Medium 8..17, Plenty 20..39.
                                        fishGroupCount = Random.Range(4, 8);
                                        break;
                                    case FishAmountType.Medium:
                                        fishGroupCount = Random.Range(8, 18);
                                        break;
                                    case FishAmountType.Plenty:
                                        fishGroupCount = Random.Range(20, 40);
                                        break;
                                }

                                // The first group is placed at least 6 tiles into the gap and at
                                // least 6 tiles before the end of the gap or of the shore.
                                // Example: a 60-tile gap with 500 shore tiles left gives
                                // maxFirstFish 54. Few then picks 6..53, Medium 6..29 (6 +
                                // round(48 / 2)) and Plenty 6..17 (6 + round(48 / 4)).
                                int offsetFirstFish = 6;
                                int maxFirstFish = Mathf.Min(minShoreMakerGapTilesRequired, shoreTilesCount) - 6;

                                // When the window is too small, that is when the shorter of the
                                // gap length and the remaining tiles is 12 or less, fishGroupCount
                                // is set to 0 for this gap.
                                if (offsetFirstFish < maxFirstFish)
                                {
                                    switch (settings.fishAmountType)
                                    {
                                        case FishAmountType.Few:
                                            newFishMod = Random.Range(offsetFirstFish, offsetFirstFish + (maxFirstFish - offsetFirstFish));
                                            break;
                                        case FishAmountType.Medium:
                                            newFishMod = Random.Range(offsetFirstFish, offsetFirstFish + Mathf.RoundToInt((maxFirstFish - offsetFirstFish) / 2f));
                                            break;
                                        case FishAmountType.Plenty:
                                            newFishMod = Random.Range(offsetFirstFish, offsetFirstFish + Mathf.RoundToInt((maxFirstFish - offsetFirstFish) / 4f));
                                            break;
                                    }
                                }
                                else
                                {
                                    fishGroupCount = 0;
                                }
                            }
                        }
                    }
                }

            }
            #endregion




            // Every mountain tile of every mass gets the same rock flag, mountain flora and
            // +x/+y/+x+y rock neighbours as a shore rock run. This runs even when the fish block
            // was skipped for a small shore.
            foreach (TerrainGenTileData tileData in landMass.mountainTiles)
            {
                tileData.hasRock = true;

                tileData.AddOccupier(new TerrainGenOccupierFlora()
                {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = Random.Range(-20f, -30f),
                    subRotation = Random.Range(0f, 360f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                });

                tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
                tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
                tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;

            }
        }






        // Surface totals per resource. 200..350 stays in place when the setting matches none of
        // Few, Medium or Plenty.
        int naturalResourceAmountMin = 200;
        int naturalResourceAmountMax = 350;

        switch (settings.naturalResourceAmountType)
        {
            case NaturalResourceAmountType.Few:
                naturalResourceAmountMin = 100;
                naturalResourceAmountMax = 180;
                break;
            case NaturalResourceAmountType.Medium:
                naturalResourceAmountMin = 150;
                naturalResourceAmountMax = 250;
                break;
            case NaturalResourceAmountType.Plenty:
                naturalResourceAmountMin = 350;
                naturalResourceAmountMax = 500;
                break;
        }


        // With no land masses, every stage below is skipped, including copying heights onto
        // floorData tiles and writing layer boundaries. Past this point landMasses is non-empty,
        // which the random indexing into it relies on.
        if (landMasses.Count == 0)
        {
            return;
        }



        // Stone gets 1.5 times the range. Under Medium that is Random.Range(225, 375), so
        // 225..374.
        naturalResourceAmountDict[NaturalResourceID.STONE] = Random.Range(Mathf.FloorToInt(naturalResourceAmountMin * 1.5f), Mathf.FloorToInt(naturalResourceAmountMax * 1.5f));
        naturalResourceAmountDict[NaturalResourceID.CLAY] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.COAL] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.SALT] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);


        // Each resource gets up to 100 placement attempts and stops early once its total is used
        // up. Any amount still left after 100 attempts is not placed.
        foreach (var pair in naturalResourceAmountDict)
        {
            int amountLeft = pair.Value;

            int currentAttempts = 100;

            while (amountLeft > 0 && currentAttempts-- > 0)
            {
                // Chooses a mass weighted by playable tile count. With masses of 100 and 300
                // playable tiles, a draw of 250 passes the first running total of 100 and lands in
                // the second, whose total is 400. Three times in four, the second mass is chosen.
                int globalCoord = Random.Range(0, totalPlayableTiles);

                TerrainGenLandMass landMass = null;
                int runningPlayableTiles = 0;

                foreach(TerrainGenLandMass iLandMass in landMasses)
                {
                    runningPlayableTiles += iLandMass.totalPlayableTiles;

                    if(globalCoord < runningPlayableTiles)
                    {
                        landMass = iLandMass;
                        break;
                    }
                }



                // Masses with 30 land tiles or fewer are skipped, and the attempt is still used
                // up.
                if (landMass != null && landMass.landTiles.Count > 30)
                {
                    int amount = Random.Range(20, 80);

                    // Patch size scales with land area in 200-tile steps, rounded up and capped at
                    // 4. 450 land tiles give ceil(2.25) = 3, 1000 give 4, and 100 give ceil(0.5) =
                    // 1. The amount is 20..79 times this, and never more than what is left.
                    int sizeFactor = Mathf.CeilToInt(Mathf.Min(4, landMass.landTiles.Count / 200f));

                    amount *= sizeFactor;


                    if (amount > amountLeft)
                    {
                        amount = amountLeft;
                    }


                    TerrainGenTileData foundationTile = null;
                    bool foundFoundationTile = false;

                    int maxAttempts = 20;

                    // Up to 20 random playable tiles are tried. A tile is accepted when it has no
                    // occupiers, all four corners are above 94, and not all four are above 115.
                    while (!foundFoundationTile && maxAttempts-- > 0)
                    {
                        foundationTile = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];

                        if (foundationTile.occupiers == null && foundationTile.IsAllAboveHeight(94) && !foundationTile.IsAllAboveHeight(115))
                        {
                            foundFoundationTile = true;
                        }
                    }

                    if (foundationTile != null)
                    {
                        TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup()
                        {
                            naturalResourceTypeId = pair.Key,
                            amount = 0,
                            naturalResources = new List<TerrainGenOccupierNaturalResource>(),
                        };

                        // The pathfinder grows the patch outward from the foundation tile. It gets
                        // the patch size and amountLeft by ref, so the shared remainder drops as
                        // resources are placed, and naturalResourceGroup.amount ends up holding
                        // what was actually placed.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, naturalResourceGroup, amount, ref amountLeft, landMass, tileDatas, foundationTile);



                        // Groups that received nothing are dropped. Only completed, non-empty
                        // groups are registered on the mass, and the headquarters search reads
                        // stone totals and stone groups from there.
                        if (naturalResourceGroup.amount > 0)
                        {
                            naturalResourceGroup.Complete();

                            landMass.AddNaturalResourceGroup(naturalResourceGroup);
                        }
                    }


                }
            }


        }




        // Second use of naturalResourceAmountDict: the number of mountain mines per resource. A
        // setting with no case leaves 0 for every resource, so no mines are placed.
        naturalResourceAmountMin = 0;
        naturalResourceAmountMax = 0;


        switch (settings.naturalResourceAmountType)
        {
            case NaturalResourceAmountType.Few:
                naturalResourceAmountMin = 1;
                naturalResourceAmountMax = 1;
                break;
            case NaturalResourceAmountType.Medium:
                naturalResourceAmountMin = 2;
                naturalResourceAmountMax = 2;
                break;
            case NaturalResourceAmountType.Plenty:
                naturalResourceAmountMin = 3;
                naturalResourceAmountMax = 4;
                break;
        }


        // Integer Random.Range returns min when both bounds are equal. Few gives 1 mine of each
        // resource and Medium gives 2. Under Plenty, stone and coal, which use max + 1, get 3 or 4
        // and the others get 3.
        naturalResourceAmountDict[NaturalResourceID.STONE] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax + 1);
        naturalResourceAmountDict[NaturalResourceID.CLAY] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.COAL] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax + 1);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.SALT] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = Random.Range(naturalResourceAmountMin, naturalResourceAmountMax);



        // The mine footprint comes from its flora info's base offsets. Every offset is rotated by
        // the mine direction before use.
        FloraInfo mineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // In the unrotated frame, the three cells at x -1..1 in rows y = 1 and y = 2. After a mine
        // is placed they are cleared and may each get a new mountain flora.
        List<FloorIntVector2> outCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(0,1),
            new FloorIntVector2(-1,1),
            new FloorIntVector2(1,1),
            new FloorIntVector2(0,2),
            new FloorIntVector2(-1,2),
            new FloorIntVector2(1,2),
        };

        // Thirteen cells in rows y = -2 to -4 of the unrotated frame. A mine is only placed if all
        // of them are in bounds, dry, free of rock and mines, and not reserved. Afterwards they
        // are reserved and their occupiers are removed.
        List<FloorIntVector2> innerCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(0,-2),
            new FloorIntVector2(-1,-2),
            new FloorIntVector2(-2,-2),
            new FloorIntVector2(1,-2),
            new FloorIntVector2(2,-2),

            new FloorIntVector2(0,-3),
            new FloorIntVector2(-2,-3),
            new FloorIntVector2(-1,-3),
            new FloorIntVector2(1,-3),
            new FloorIntVector2(2,-3),

            new FloorIntVector2(0,-4),
            new FloorIntVector2(-1,-4),
            new FloorIntVector2(1,-4),

        };

        // A column at x = -3 in rows -1..-4. Either this column or its mirror at x = +3 must be in
        // bounds, dry, and free of rock and mines.
        List<FloorIntVector2> escapeCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(-3,-1),
            new FloorIntVector2(-3,-2),
            new FloorIntVector2(-3,-3),
            new FloorIntVector2(-3,-4),
        };



        // Footprint of the tall mountain flora. It is used to check whether a new mountain would
        // fit on an outer cell after a mine is placed.
        List<BuildingBaseOffset> buildingMountainBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (var pair in naturalResourceAmountDict)
        {
            int amountLeft = pair.Value;

            int currentAttempts = 100;

            while (amountLeft > 0 && currentAttempts-- > 0)
            {
                // Unlike the surface pass, the mine pass picks a mass uniformly, whatever its
                // size.
                int landMassIndex = Random.Range(0, landMasses.Count);
                TerrainGenLandMass landMass = landMasses[landMassIndex];

                // Larger masses are needed for each mine they already hold: 80 land tiles plus 60
                // per existing shaft mine. With two mines, a mass needs more than 200 land tiles
                // for a third.
                int minLandTiles = 80;
                if (landMass.shaftMineDict != null)
                {
                    minLandTiles += landMass.shaftMineDict.Count * 60;
                }


                if (landMass.landTiles.Count > minLandTiles)
                {
                    bool foundFoundation = false;

                    int attempts = 20;

                    while (!foundFoundation && attempts-- > 0)
                    {
                        TerrainGenTileData tileData = null;

                        FloorIntVector2 directionCoord = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or always when the mass has no mountain tiles, the mine
                        // is tried on open playable ground with a random direction. Otherwise it
                        // is placed facing out from a mountain.
                        if (Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
                        {
                            // Up to 11 draws looking for a tile with no occupiers. If none is
                            // found, the last draw is kept, and the footprint check below can
                            // still reject it.
                            int attempts2 = 10;

                            do
                            {
                                tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                                if(tileData.occupiers == null)
                                {
                                    break;
                                }
                            }
                            while (attempts2-- > 0);

                            


                            // Random.Range(0, 3) excludes 3, so only the first three entries of
                            // FloorIntVector2.directions are used here.
                            directionCoord = FloorIntVector2.directions[Random.Range(0, 3)];
                        }
                        else
                        {
                            TerrainGenTileData tileDataTemp = landMass.mountainTiles[Random.Range(0, landMass.mountainTiles.Count)];

                            // Mountain tiles with all corners above 113 are skipped. The continue
                            // returns to the while condition, which still spends one attempt.
                            if (tileDataTemp.IsAllAboveHeight(113))
                            {
                                continue;
                            }

                            // Looks two tiles out from the mountain tile in each direction for a
                            // tile whose corners are all above 93, not all above 115, and which
                            // has no rock. The first match sets both the mine tile and its facing.
                            // If none matches, tileData stays null and this attempt places
                            // nothing.
                            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
                            {
                                FloorIntVector2 coord = tileDataTemp.coord + (direction * 2);

                                if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                {
                                    TerrainGenTileData tileDataDir = tileDatas[coord.x, coord.y];

                                    if (tileDataDir.IsAllAboveHeight(93) && !tileDataDir.IsAllAboveHeight(115) && !tileDataDir.hasRock)
                                    {
                                        directionCoord = direction;
                                        tileData = tileDatas[coord.x, coord.y];
                                        break;
                                    }
                                }

                            }
                        }



                        if (tileData != null)
                        {
                            // Tries each of the nine cells around the chosen tile as the mine
                            // origin, starting at (+1, +1). A break on failure only leaves the
                            // inner loop. The check after the inner loop ends both loops once a
                            // cell succeeds.
                            for (int i = 1; i >= -1; i--)
                            {
                                for (int j = 1; j >= -1; j--)
                                {
                                    FloorIntVector2 buildingLocalCoord = new FloorIntVector2(tileData.coord.x + i, tileData.coord.y + j);

                                    if (buildingLocalCoord.x < 0 || buildingLocalCoord.y < 0 || buildingLocalCoord.x >= width || buildingLocalCoord.y >= height)
                                    {
                                        foundFoundation = false;
                                        break;
                                    }
                                    else
                                    {
                                        TerrainGenTileData buildingTileData = tileDatas[buildingLocalCoord.x, buildingLocalCoord.y];

                                        // The tile two steps from the candidate along the facing
                                        // must be in bounds and free of rock.
                                        FloorIntVector2 escapeLocalCoord = buildingTileData.coord + (directionCoord * 2);

                                        if(escapeLocalCoord.x < 0 || escapeLocalCoord.y < 0 || escapeLocalCoord.x >= width || escapeLocalCoord.y >= height)
                                        {
                                            foundFoundation = false;
                                            break;
                                        }
                                        else if(tileDatas[escapeLocalCoord.x, escapeLocalCoord.y].hasRock)
                                        {
                                            foundFoundation = false;
                                            break;
                                        }

                                        // Set provisionally. Each check below can clear it, and
                                        // later blocks run only while it is still true.
                                        foundFoundation = true;
                                    

                                        // Every rotated footprint cell must be in bounds, have no
                                        // occupiers, hold no mine, not be below sea level, and not
                                        // be reserved by an earlier mine.
                                        foreach (BuildingBaseOffset buildingBaseOffset in mineInfo.baseOffsets)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(buildingBaseOffset.coord, directionCoord.ToRotationInt());

                                            FloorIntVector2 targetCoord = buildingTileData.coord + rotatedCoord;

                                            if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                            {
                                                foundFoundation = false;
                                                break;
                                            }
                                            else
                                            {
                                                TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                                if(targetTileData.occupiers != null)
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }

                                               

                                                if (targetTileData.hasMountainMine)
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }

                                                if (targetTileData.IsBelowSeaLevel())
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }


                                                if (targetTileData.isFreeReserved)
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }
                                                


                                            }


                                        }

                                        if (foundFoundation)
                                        {
                                            foreach (FloorIntVector2 innerCoord in innerCoords)
                                            {
                                                FloorIntVector2 coord = FloorIntVector2.Rotate(innerCoord, directionCoord.ToRotationInt());

                                                FloorIntVector2 tileCoord = buildingTileData.coord + coord;

                                                if (tileCoord.x < 0 || tileCoord.y < 0 || tileCoord.x >= width || tileCoord.y >= height)
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    TerrainGenTileData innerTile = tileDatas[tileCoord.x, tileCoord.y];

                                                    if (innerTile.IsBelowSeaLevel())
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }

                                                    if(innerTile.hasRock)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }

                                                    if (innerTile.hasMountainMine)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }

                                                    if (innerTile.isFreeReserved)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }
                                                }


                                            }
                                        }

                                        if (foundFoundation)
                                        {
                                            // First tries the x = -3 escape column. If any of its
                                            // cells fails, foundFoundation is reset and the
                                            // mirrored x = +3 column is tried. The mine is kept if
                                            // either column passes.
                                            foreach (FloorIntVector2 escapeCoord in escapeCoords)
                                            {
                                                FloorIntVector2 coord = FloorIntVector2.Rotate(escapeCoord, directionCoord.ToRotationInt());

                                                FloorIntVector2 tileCoord = buildingTileData.coord + coord;

                                                if (tileCoord.x < 0 || tileCoord.y < 0 || tileCoord.x >= width || tileCoord.y >= height)
                                                {
                                                    foundFoundation = false;
                                                    break;
                                                }
                                                else
                                                {
                                                    TerrainGenTileData escapeTile = tileDatas[tileCoord.x, tileCoord.y];

                                                    if (escapeTile.IsBelowSeaLevel())
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }

                                                    if (escapeTile.hasRock)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }

                                                    if (escapeTile.hasMountainMine)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }
                                                }


                                            }




                                            if (!foundFoundation)
                                            {
                                                foundFoundation = true;
                                                foreach (FloorIntVector2 escapeCoord in escapeCoords)
                                                {
                                                    FloorIntVector2 coordA = escapeCoord;
                                                    coordA.x = -coordA.x;

                                                    FloorIntVector2 coord = FloorIntVector2.Rotate(coordA, directionCoord.ToRotationInt());

                                                    FloorIntVector2 tileCoord = buildingTileData.coord + coord;

                                                    if (tileCoord.x < 0 || tileCoord.y < 0 || tileCoord.x >= width || tileCoord.y >= height)
                                                    {
                                                        foundFoundation = false;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        TerrainGenTileData escapeTile = tileDatas[tileCoord.x, tileCoord.y];

                                                        if (escapeTile.IsBelowSeaLevel())
                                                        {
                                                            foundFoundation = false;
                                                            break;
                                                        }

                                                        if (escapeTile.hasRock)
                                                        {
                                                            foundFoundation = false;
                                                            break;
                                                        }

                                                        if (escapeTile.hasMountainMine)
                                                        {
                                                            foundFoundation = false;
                                                            break;
                                                        }
                                                    }


                                                }
                                            }
                                        }

                                        if (foundFoundation)
                                        {
                                            // Queues the mine on the origin tile with its
                                            // resource, facing and tint. GenerateEntities creates
                                            // it later, after checking the position again.
                                            buildingTileData.AddOccupier(new TerrainGenOccupierMountainMine()
                                            {
                                                naturalResourceTypeId = pair.Key,
                                                coord = buildingTileData.coord,
                                                rotation = directionCoord,
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                            });




                                            // These footprint cells were all bounds-checked above,
                                            // so they are indexed directly. Each gets a
                                            // sub-occupier and hasMountainMine, which makes later
                                            // mines' footprint and inner checks reject them.
                                            foreach (BuildingBaseOffset buildingBaseOffset in mineInfo.baseOffsets)
                                            {
                                                FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(buildingBaseOffset.coord, directionCoord.ToRotationInt());

                                                FloorIntVector2 targetCoord = buildingTileData.coord + rotatedCoord;

                                                TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                                targetTileData.AddOccupier(new TerrainGenOccupierSubOccupier());

                                                targetTileData.hasMountainMine = true;


                                            }

                                            // Reserves the inner cells that are in bounds. Later
                                            // mines cannot use them for their footprint or inner
                                            // area, although the escape checks do not test this
                                            // flag.
                                            foreach (FloorIntVector2 outerCoord in innerCoords)
                                            {
                                                FloorIntVector2 coord = FloorIntVector2.Rotate(outerCoord, directionCoord.ToRotationInt());

                                                FloorIntVector2 tileCoord = buildingTileData.coord + coord;


                                                if (tileCoord.x >= 0 && tileCoord.y >= 0 && tileCoord.x < width && tileCoord.y < height)
                                                {
                                                    tileDatas[tileCoord.x, tileCoord.y].isFreeReserved = true;

                                                }

                                            }


                                            amountLeft--;


                                            // Each outer cell is emptied. It gets a new mountain
                                            // flora only if every cell of that flora's footprint
                                            // is in bounds, not reserved, and holds no natural
                                            // resource occupier. Otherwise it is left open.
                                            foreach (FloorIntVector2 outerCoord in outCoords)
                                            {
                                                FloorIntVector2 coord = FloorIntVector2.Rotate(outerCoord, directionCoord.ToRotationInt());

                                                FloorIntVector2 tileCoord = buildingTileData.coord + coord;


                                                if (tileCoord.x >= 0 && tileCoord.y >= 0 && tileCoord.x < width && tileCoord.y < height)
                                                {
                                                    TerrainGenTileData outerTile = tileDatas[tileCoord.x, tileCoord.y];

                                                    outerTile.occupiers = null;

                                                    bool hitOtherResource = true;

                                                    foreach (BuildingBaseOffset buildingBaseOffset in buildingMountainBaseOffsets)
                                                    {
                                                        FloorIntVector2 checkCoord = new FloorIntVector2(tileCoord.x + buildingBaseOffset.coord.x, tileCoord.y + buildingBaseOffset.coord.y);

                                                        if(tileDatas[checkCoord.x, checkCoord.y].occupiers != null)
                                                        {
                                                            foreach(TerrainGenOccupier occupier in tileDatas[checkCoord.x, checkCoord.y].occupiers)
                                                            {
                                                                if(occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                                {
                                                                    hitOtherResource = false;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
                                                        {
                                                            hitOtherResource = false;
                                                            break;
                                                        }
                                                        else if (tileDatas[checkCoord.x, checkCoord.y].isFreeReserved)
                                                        {
                                                            hitOtherResource = false;
                                                            break;
                                                        }
                                                    }

                                                    if (hitOtherResource)
                                                    {
                                                        outerTile.AddOccupier(new TerrainGenOccupierFlora()
                                                        {
                                                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                            offsetZ = Random.Range(-20f, -30f),
                                                            subRotation = Random.Range(0f, 360f),
                                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                                        });
                                                    }
                                                   
                                                }

                                            }

                                            // Counting the mine on the mass raises the
                                            // minLandTiles bar for later mines there.
                                            landMass.AddShaftMine(pair.Key);






                                            // Inner cells passed the bounds check during
                                            // validation, so indexing here needs no guard. Their
                                            // queued flora and resources are removed.
                                            foreach (FloorIntVector2 innerCoord in innerCoords)
                                            {
                                                FloorIntVector2 coord = FloorIntVector2.Rotate(innerCoord, directionCoord.ToRotationInt());

                                                FloorIntVector2 tileCoord = buildingTileData.coord + coord;

                                                TerrainGenTileData innerTile = tileDatas[tileCoord.x, tileCoord.y];

                                                innerTile.occupiers = null;
                                            }




                                            // Ends the j loop. The check at the end of the i loop
                                            // then ends that loop and the attempt loop, since
                                            // foundFoundation is true.
                                            break;
                                        }
                                    }
                                }

                                if (foundFoundation)
                                {
                                    break;
                                }
                            }

                        }

                    }
                }
            }
        }








        #region HQ section



        // Despite its name, this is used in this section only as a running tree counter. seed +
        // currentPlayerId gives each tree its own colour seed.
        int currentPlayerId = 0;

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // Masses with 50 playable tiles or fewer get no trees, and so never reach the 20 trees
            // the headquarters search needs.
            if(landMass.playableTiles.Count <= 50)
            {
                continue;
            }

            // Target tree count as a share of the mass's playable tiles, by biome and setting. For
            // example, Default with Medium and 400 playable tiles gives floor(400 * 0.3) = 120.
            int treesTarget = 0;

            switch (settings.biomeType)
            {
                case BiomeId.Snow: 
                    switch (settings.treeAmountType)
                    {
                        case TreeAmountType.Few:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.1f)); 
                            break;
                        case TreeAmountType.Medium:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.4f)); 
                            break;
                        case TreeAmountType.Plenty:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.7f));
                            break;
                    }
                    break;
                case BiomeId.Desert:
                    switch (settings.treeAmountType)
                    {
                        case TreeAmountType.Few:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.02f)); 
                            break;
                        case TreeAmountType.Medium:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.1f));
                            break;
                        case TreeAmountType.Plenty:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.3f));
                            break;
                    }
                    break;
                case BiomeId.Default:
                    switch (settings.treeAmountType)
                    {
                        case TreeAmountType.Few:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.05f));
                            break;
                        case TreeAmountType.Medium:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.3f));
                            break;
                        case TreeAmountType.Plenty:
                            treesTarget = Mathf.FloorToInt(landMass.playableTiles.Count * (0.5f));
                            break;
                    }
                    break;
            }

            int originalLandMassAmount = landMass.playableTiles.Count;


            int maxTreeAttempts = 100;

            // Up to 100 cluster attempts. One cluster can place many trees, so treesTarget may
            // drop below zero before the loop ends.
            while(treesTarget > 0 && maxTreeAttempts-- > 0)
            {
                TerrainGenTileData foundationTile = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];


                // Only an unoccupied tile can start a cluster. The tiles inside the cluster are
                // not checked for existing occupiers.
                if(foundationTile.occupiers == null || foundationTile.occupiers.Count == 0)
                { 
                    int radius = 0;
                    float targetPerlinTarget = 0;

                    // Random.Range(91, 95) gives 91..94. Masses under 300 playable tiles always
                    // use 94, so trees there keep further from the low ground.
                    int minHeight = Random.Range(91, 95);

                    if(originalLandMassAmount < 300)
                    {
                        minHeight = 94;
                    }

                    // Cluster size and density by biome. Snow uses radius 8..29 with threshold
                    // 0..0.6, Desert radius 4..7 with threshold 0.4..0.9, and others radius 6..23
                    // with threshold 0..0.8.
                    switch (settings.biomeType)
                    {
                        case BiomeId.Snow: 
                            radius = Random.Range(8, 30);
                            targetPerlinTarget = Random.Range(0f, 0.6f);
                            break;
                        case BiomeId.Desert: 
                            radius = Random.Range(4, 8);
                            targetPerlinTarget = Random.Range(0.4f, 0.9f);
                            break;
                        default:
                            radius = Random.Range(6, 24);
                            targetPerlinTarget = Random.Range(0f, 0.8f);
                            break;
                    }


                    FloraID treeId = FloraID.CYPRESS_TREE;


                    // Starts as fir 40% of the time and cypress otherwise. The biome switch below
                    // can replace it per tile.
                    if(Random.Range(0f, 1f) < 0.4f)
                    {
                        treeId = FloraID.FIR_TREE;
                    }



                    // Scans the square around the start tile, but only tiles closer than radius /
                    // 2 are used. With radius 10, a tile must be less than 5 away.
                    for (int x = -radius; x <= radius; x++)
                    {
                        for (int z = -radius; z <= radius; z++)
                        {
                            FloorIntVector2 localCoord = new FloorIntVector2(foundationTile.coord.x + x, foundationTile.coord.y + z);

                            if(FloorIntVector2.Distance(foundationTile.coord, new FloorIntVector2(foundationTile.coord.x + x, foundationTile.coord.y + z)) < radius / 2f)
                            {
                                if (localCoord.x >= 0 && localCoord.y >= 0 && localCoord.x < width && localCoord.y < height)
                                {
                                    TerrainGenTileData targetTile = tileDatas[localCoord.x, localCoord.y];


                                    // A tree tile must be dry, have all corners above minHeight,
                                    // not have all corners above 115, and not have rock.
                                    if (!targetTile.IsBelowSeaLevel() && targetTile.IsAllAboveHeight(minHeight) && !targetTile.IsAllAboveHeight(115) && !targetTile.hasRock)
                                    {
                                        // Noise with 6-tile spacing (scale * 0.2). Adding
                                        // maxTreeAttempts, which differs for each cluster, moves
                                        // each cluster onto a different patch of noise. A tile
                                        // gets a tree when the sample is at or under the cluster
                                        // threshold, so a higher threshold gives a denser cluster.
                                        double sampleX = ((float)(seed % 8888) + localCoord.x + maxTreeAttempts) / (scale * 0.2f);
                                        double sampleY = ((float)(seed % 8888) + localCoord.y + maxTreeAttempts) / (scale * 0.2f);

                                        if (Mathf.PerlinNoise((float)sampleX, (float)sampleY) <= targetPerlinTarget)
                                        {
                                            // Snow always uses fir and Desert always uses palm.
                                            // Elsewhere, palm is chosen when the tile is not
                                            // entirely above sea level + 4 or the mass had under
                                            // 160 playable tiles.
                                            switch (settings.biomeType)
                                            {
                                                case BiomeId.Snow: 
                                                    treeId = FloraID.FIR_TREE; 
                                                    break;
                                                case BiomeId.Desert: 
                                                    treeId = FloraID.PALM_TREE; 
                                                    break;
                                                default: 
                                                    if(!targetTile.IsAllAboveHeight(FloorData.seaLevel + 4) || originalLandMassAmount < 160)
                                                    {
                                                        treeId = FloraID.PALM_TREE;
                                                    }
                                                    
                                                    break;
                                            }

                                            treesTarget--;

                                            currentPlayerId++;


                                            // treeCount is one of the tests a mass must pass, at
                                            // 20 or more, before the headquarters search uses it.
                                            landMass.treeCount++;

                                            targetTile.AddOccupier(new TerrainGenOccupierFlora()
                                            {
                                                floraTypeId = treeId,
                                                scale = Random.Range(0.8f, 1.4f),
                                                subRotation = Random.Range(0, 360),
                                                offsetX = Random.Range(-0.4f, 0.4f),
                                                offsetY = Random.Range(-0.4f, 0.4f),
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + currentPlayerId),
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






        // The headquarters stage runs only in the default game mode. In other modes
        // settings.players is left untouched.
        if (gameMode == default(Game.Mode))
        {
            List<BuildingBaseOffset> headquaterBaseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;

            settings.players.Clear();

            for (int i = 0; i < 1; i++)
            {
                int attemptIndex = 250;

                TerrainGenPlayerData playerData = new TerrainGenPlayerData()
                {
                    playerId = i,
                };

                // bestStoneDistance is the stone distance of the best fallback site so far.
                // maxStoneDistance, 25, is how near a stone group centre must be for a site to be
                // accepted outright.
                float bestStoneDistance = float.MaxValue;
                float maxStoneDistance = 25;

                bool foundHQ = false;

                while (!foundHQ && attemptIndex-- > 0)
                {
                    TerrainGenLandMass landMass = null;

                    // Up to 31 draws look for a mass with at least 100 land tiles, 20 trees and 50
                    // stone. If none passes, the last draw is used anyway. The earlier return
                    // means landMasses is never empty here.
                    int attempts = 30;
                    do
                    {
                        landMass = landMasses[Random.Range(0, landMasses.Count)];
                        if(
                            landMass.landTiles.Count >= 100 && 
                            landMass.treeCount >= 20 &&     
                            landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && 
                            landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                        {
                            break;
                        }
                    } 
                    while (attempts-- > 0);

                    if (landMass != null)
                    {
                        FloorIntVector2 tileCoord = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)].coord;

                        foreach (FloorIntVector2 direction in FloorIntVector2.directions)
                        {
                            bool positionFoundationValid = true;

                            // The headquarters centre is one step from the sampled tile in each
                            // direction. The footprint below is rotated by that direction but
                            // added to the sampled tile, not to the centre.
                            FloorIntVector2 buildingCoord = tileCoord + direction;

                            if (buildingCoord.x < 0 || buildingCoord.y < 0 || buildingCoord.x >= width || buildingCoord.y >= height)
                            {
                                positionFoundationValid = false;
                            }
                            else
                            {
                                TerrainGenTileData middleTile = tileDatas[buildingCoord.x, buildingCoord.y];

                                if (middleTile.IsBelowSeaLevel())
                                {
                                    positionFoundationValid = false;
                                }
                                else if (middleTile.hasRock)
                                {
                                    positionFoundationValid = false;
                                }
                            }

                            if(positionFoundationValid)
                            {
                                foreach (BuildingBaseOffset buildingBaseOffset in headquaterBaseOffsets)
                                {
                                    FloorIntVector2 localCoord = FloorIntVector2.Rotate(buildingBaseOffset.coord, direction.ToRotationInt());

                                    FloorIntVector2 buildingTileCoord = tileCoord + localCoord;

                                    if(buildingTileCoord.x < 0 || buildingTileCoord.y < 0 || buildingTileCoord.x >= width || buildingTileCoord.y >= height)
                                    {
                                        positionFoundationValid = false;
                                        break;
                                    }
                                    else
                                    {
                                        TerrainGenTileData buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                                        // Having all corners above 116 makes the site invalid but
                                        // does not stop the loop. The sea-level and rock failures
                                        // do stop it.
                                        if(buildingTileData.IsAllAboveHeight(116))
                                        {
                                            positionFoundationValid = false;
                                        }

                                        if (buildingTileData.IsBelowSeaLevel())
                                        {
                                            positionFoundationValid = false;
                                            break;
                                        }

                                        if (buildingTileData.hasRock)
                                        {
                                            positionFoundationValid = false;
                                            break;
                                        }


                                        
                                    }
                                }
                            }

                           



                            // A site is accepted only when foundResourceTooClose is true, that is,
                            // when some stone group centre lies within 25 of it. A site with no
                            // stone that near is rejected, and kept as the fallback if its nearest
                            // stone is closer than the current fallback's.
                            if (positionFoundationValid)
                            {
                                bool foundResourceTooClose = false;

                                float bestLandMassDistance = float.MaxValue;


                                // A mass with no stone groups leaves bestLandMassDistance at
                                // float.MaxValue. That never beats the starting bestStoneDistance,
                                // so such a site is never stored as a fallback.
                                if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> stoneGroups) == true)
                                {
                                    

                                    foreach (TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup in stoneGroups)
                                    {
                                        float distance = FloorIntVector2.Distance(buildingCoord, naturalResourceGroup.centreCoord);


                                        if (distance < maxStoneDistance)
                                        {
                                            foundResourceTooClose = true;
                                            break;
                                        }



                                        if (distance < bestLandMassDistance)
                                        {
                                            bestLandMassDistance = distance;
                                        }
                                    }

                                }

                                if(foundResourceTooClose == false)
                                {

                                    

                                    if (bestLandMassDistance < bestStoneDistance)
                                    {
                                        playerData.coord = buildingCoord;
                                        playerData.rotation = direction;
                                        bestStoneDistance = bestLandMassDistance;
                                    }

                                    

                                    positionFoundationValid = false;
                                }
                            }


                            // Rejects the site if any cell within one step of a footprint cell has
                            // a stone resource as its first occupier, so the building does not sit
                            // on its own stone.
                            if (positionFoundationValid)
                            {
                                foreach (BuildingBaseOffset buildingBaseOffset in headquaterBaseOffsets)
                                {
                                    for(int k = -1; k <= 1; k++)
                                    {
                                        for(int l = -1; l <= 1; l++)
                                        {
                                            FloorIntVector2 localCoord = FloorIntVector2.Rotate(buildingBaseOffset.coord, direction.ToRotationInt());

                                            FloorIntVector2 buildingTileCoord = tileCoord + localCoord + new FloorIntVector2(k, l);

                                            if (buildingTileCoord.x >= 0 && buildingTileCoord.y >= 0 && buildingTileCoord.x < width && buildingTileCoord.y < height)
                                            {
                                                TerrainGenTileData buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                                                if (buildingTileData.occupiers != null && buildingTileData.occupiers.Count > 0 && buildingTileData.occupiers[0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource)buildingTileData.occupiers[0]).naturalResourceTypeId == NaturalResourceID.STONE)
                                                {
                                                    positionFoundationValid = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (!positionFoundationValid)
                                        {
                                            break;
                                        }
                                    }

                                    if (!positionFoundationValid)
                                    {
                                        break;
                                    }
                                   
                                }
                            }


                            // First site to pass all checks. It overwrites any fallback and ends
                            // both the direction loop and the attempt loop.
                            if (positionFoundationValid)
                            {
                                playerData.coord = buildingCoord;
                                playerData.rotation = direction;

                                foundHQ = true;
                                break;
                            }

                        }
                    }

                }

                

               

                // If no site was accepted within 250 attempts, playerData keeps the nearest
                // fallback. If there was none, it keeps its default coord and rotation.
                Debug.Log("#TERRAINGEN# HQ: coord:" + playerData.coord.ToString() + "rot:" + playerData.rotation.ToString());

               



                // Clears occupiers in a 5 by 5 area around each footprint cell, using the
                // footprint rotated about the final coord and rotation.
                foreach (BuildingBaseOffset buildingBaseOffset in headquaterBaseOffsets)
                {
                    for (int k = -2; k <= 2; k++)
                    {
                        for (int l = -2; l <= 2; l++)
                        {
                            FloorIntVector2 localCoord = FloorIntVector2.Rotate(buildingBaseOffset.coord, playerData.rotation.ToRotationInt());

                            FloorIntVector2 buildingTileCoord = playerData.coord + localCoord + new FloorIntVector2(k, l);

                            if (buildingTileCoord.x >= 0 && buildingTileCoord.y >= 0 && buildingTileCoord.x < width && buildingTileCoord.y < height)
                            {
                                TerrainGenTileData buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                                buildingTileData.ClearOccupiers();
                            }
                        }
                    }
                }

                // Also clears a 7 by 7 square centred on the headquarters coord.
                int halfClearRangeX = 3;
                int halfClearRangeZ = 3;


                for (int k = -halfClearRangeX; k <= halfClearRangeX; k++)
                {
                    for (int l = -halfClearRangeZ; l <= halfClearRangeZ; l++)
                    {
                        FloorIntVector2 buildingTileCoord = playerData.coord +  new FloorIntVector2(k, l);

                        if (buildingTileCoord.x >= 0 && buildingTileCoord.y >= 0 && buildingTileCoord.x < width && buildingTileCoord.y < height)
                        {
                            TerrainGenTileData buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                            buildingTileData.ClearOccupiers();
                        }
                    }
                }




                // settings.players was cleared above, so after this it holds only this generated
                // player.
                settings.players.Add(playerData);
                if (playerData == null)
                {
                    Debug.LogError("#TERRAINGEN# No HQ!");
                }
            }
        }
            #endregion






            #region Actual terrain tiles

            // Copies each tile's corner heights onto its land layer and then confirms the upper
            // heights. Only indices 0..width-1 and 0..height-1 are copied, so the extra row and
            // column of tileDatas stay internal.
            for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                FloorTile currentTile = tiles[x, z];


                currentTile.OnGameGeneration();

                FloorTileLayer layer = currentTile.landLayer;

                layer.SetTileHeight(tileDatas[x, z].heightData);

                layer.ConfirmUpperHeights(true);
            }
        }



        #endregion


        // Rebuilds the terrain type boundaries for the biome. Entries are added in order of
        // increasing offset above FloorData.seaLevel. For example, Default has sand from 0, grass
        // from sea level + 4, meadow from + 16, rock from + 23 and snow from + 70.
        floorData.layerHeightBoundaries.Clear(); 

        switch (settings.biomeType)
        {
            case BiomeId.Default:

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = 0,
                    height = 0,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = 0,
                    height = 4 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = 0,
                    height = 16 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = 1,
                    height = 23 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = 1,
                    height = 70 + FloorData.seaLevel,
                });
                break;


            case BiomeId.Snow:

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = 0,
                    height = 0,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = 1,
                    height = 9 +FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = 1,
                    height = 23 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = 1,
                    height = 50 + FloorData.seaLevel,
                });
                break;


            case BiomeId.Desert:
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = 0,
                    height = 0,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Desert2,
                    terrainTileBorderType = 1,
                    height = 4 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = 1,
                    height = 13 + FloorData.seaLevel,
                });
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary
                {
                    terrainId = TerrainId.Desert3,
                    terrainTileBorderType = 1,
                    height = 23 + FloorData.seaLevel,
                });
                break;


            // Any other biome leaves layerHeightBoundaries empty.
            default:

                return;
        }

    }



    /// <summary>
    /// Labels every dry tile with a land mass id and rebuilds the mass list and the playable and
    /// water totals. A count above 0 first clears the ids left by an earlier pass.
    /// </summary>
    private void CalculateLandMasses(int count)
    {
        landMasses.Clear();
        landMassIdDict.Clear();
        currentLandMassId = 0;
        totalWaterTiles = 0;
        totalPlayableTiles = 0;

        // Without this reset, tiles would keep the ids from the first pass, fail the landMassId ==
        // 0 test below, and the second pass would start no masses.
        if (count > 0)
        {
            for (int x = 1; x < width; x++)
            {
                for (int z = 0; z < height; z++)
                {
                    tileDatas[x, z].landMassId = 0;

                }
            }
        }




        // Scans columns 1..width-1 and every row. This matches the range the reset clears, so the
        // reset covers every tile this scan can label.
        for (int x = 1; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                TerrainGenTileData tileData = tileDatas[x, z];

                // Low-height processing runs on the tile before it is tested for sea level.
                // Whatever it changes therefore affects whether the tile can start a mass.
                tileData.ProcessLowHeight();


                // An unassigned dry tile starts a new mass. Ids count up from 1 in scan order, so
                // the third mass found gets id 3.
                if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
                {
                    currentLandMassId++;


                    TerrainGenLandMass landMass = new TerrainGenLandMass()
                    {
                        id = currentLandMassId,
                    };

                    landMass.AddTile(tileData);

                    // The pathfinder grows the mass outward from this seed tile. The landMassId ==
                    // 0 test above keeps tiles already assigned to a mass from starting another
                    // one.
                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);


                    // The mass's playable tiles are counted after the fill, so the total includes
                    // every tile the fill reached.
                    totalPlayableTiles += landMass.playableTiles.Count;


                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }


                // Counted for every scanned tile, whether or not it belongs to a mass. Only tiles
                // whose corners are all below sea level count.
                if (tileData.IsFullyBelowSeaLevel())
                {
                    totalWaterTiles++;
                }
            }
        }

        

        
    }


    /// <summary>
    /// Runs land-group processing on each mass only for Little and Some water. Other water settings
    /// leave the masses unchanged. It always returns true, and Generate ignores the result.
    /// </summary>
    private bool ProcessLandMassLandGroups()
    {
        if(settings.waterAmountType == WaterAmountType.Little || settings.waterAmountType == WaterAmountType.Some)
        {
            foreach (TerrainGenLandMass landMass in landMasses)
            {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }


        return true;
    }











    /// <summary>
    /// Turns the occupiers queued by Generate into live game entities, tile by tile. It must follow
    /// Generate, whose tileDatas it reads. The local width and height hide the fields and come from
    /// floorData instead.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        int width = floorData.width;
        int height = floorData.height;


        FloorTile[,] tiles = floorData.tiles;

        int seed = settings.seed;

        

    
        int entityCount = 0;

        for(int x = 0; x < width; x++)
        {
            for(int z = 0; z < height; z++)
            {
                FloorTileLayer tileLayer = tiles[x, z].landLayer;

                var occupiers = tileDatas[x, z].occupiers;

                if(occupiers != null)
                {
                    foreach (TerrainGenOccupier occupier in occupiers)
                    {
                        entityCount++;

                        switch (occupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:

                                TerrainGenOccupierNaturalResource terrainGenResource = occupier as TerrainGenOccupierNaturalResource;
                                // Creates the resource on the tile's land layer, then raises its
                                // amount to the value queued for it.
                                NaturalResource resource = Game.instance.CreateNaturalResource(terrainGenResource.naturalResourceTypeId, tileLayer);
                                resource.AdjustAmount(terrainGenResource.amount);

                                // The list comes from a shared pool and is handed back after the
                                // loop, so it is used only within this case.
                                var layers = ReusableData.GetLayerList();
                                resource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(layers);


                                foreach(FloorTileLayer neighbour in layers)
                                {
                                    // For each neighbour not connected to the resource tile, the
                                    // two corner heights of the resource tile on their shared edge
                                    // are written onto the neighbour's corners on that edge. The
                                    // two index lists are paired crosswise.
                                    FloorIntVector2 direction = neighbour.coord - resource.occupierData.mainBaseLayer.coord;


                                    int[] originalIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(direction);
                                    int[] reverseIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(resource.occupierData.mainBaseLayer.coord - neighbour.coord);

                                    neighbour.SetCoreCornerHeight(reverseIndices[0], resource.occupierData.mainBaseLayer.upperHeightData[originalIndices[1]], true, false);
                                    neighbour.SetCoreCornerHeight(reverseIndices[1], resource.occupierData.mainBaseLayer.upperHeightData[originalIndices[0]], true, false);

                                }

                                ReusableData.Release(layers);


                                



                                break;
                            case EntityInfo.Type.FLORA:


                                // Mine occupiers are handled under FLORA, so they are tested
                                // before the plain flora case. Each mine is created only if its
                                // position still passes the game's check, with a fixed (0, 0, -3)
                                // offset.
                                if(occupier is TerrainGenOccupierMountainMine)
                                {
                                    TerrainGenOccupierMountainMine terrainGenMountainMine = occupier as TerrainGenOccupierMountainMine;

                                    FloorIntVector2 rotation = terrainGenMountainMine.rotation;

                                    if(Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, rotation).isSuccess)
                                    {
                                        MountainNaturalResourceMine mountainMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, rotation, new Vector3(0, 0, -3), 0, 1, terrainGenMountainMine.color, 1, default(Color)) as MountainNaturalResourceMine;

                                        mountainMine.SetNaturalResource(terrainGenMountainMine.naturalResourceTypeId);
                                    }

                                }
                                else if(occupier is TerrainGenOccupierFlora)
                                {
                                    TerrainGenOccupierFlora floraGen = occupier as TerrainGenOccupierFlora;
                                    FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                                    // Plain flora always use the default rotation. A failed
                                    // position check skips the flora with no further action.
                                    if (Game.instance.IsValidFloraPosition(null, floraGen.floraTypeId, tileLayer, rotation).isSuccess)
                                    {
                                        Flora mountain1 = Game.instance.CreateFlora(floraGen.floraTypeId, tileLayer, rotation, new Vector3(floraGen.offsetX, floraGen.offsetY, floraGen.offsetZ), floraGen.subRotation, floraGen.scale, floraGen.color, 0, default(Color));
                                    }

                                }

                                break;

                            case EntityInfo.Type.WATER_CONTENT:

                                // Always creates rock fish on the tile's top water layer, whatever
                                // the occupier holds.
                                WaterContent waterContent = Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[x, z].GetTopWaterLayer());

                                break;
                        }


                    }
                }

                // Runs for every tile after its entities are created, whether or not the tile had
                // any occupiers.
                tileLayer.SetOriginalHeights();
            }
        }





    }

    /// <summary>
    /// The body is empty, so no work runs after generation through this method.
    /// </summary>
    public void PostGenerate(Game game)
    {
    }
}
