/*
 * Builds a random island map for one floor. Three layers of Perlin noise give every grid vertex a
 * height, which is stored as four corner heights per tile, and the dry tiles are then grouped into
 * land masses twice. Passes over each mass add shoreline rock runs and fish, surface resource
 * patches, mountain mine sites, tree clumps and, in game mode, one player start position, all
 * recorded as occupiers on the tile data array. Generate then writes the corner heights into the
 * floor's land layers and sets the biome height boundaries. GenerateEntities, called later on the
 * same instance, turns the recorded occupiers into game entities; every step shares the tile
 * array, the land mass list and the settings, and reads flags set by the steps before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generate must run before GenerateEntities on the same instance, because GenerateEntities reads
/// the occupiers that Generate left in the tileDatas field.
/// </summary>
public class TerrainGen5 : TerrainGen
{
    /// <summary>
    /// One record per grid position, sized (width+1) x (height+1) in Generate. Entry [x, y] holds
    /// tile (x, y)'s four corner heights, its flags and its occupiers. The extra row and column let
    /// the vertex loop write far-edge corners and keep the +1 neighbour lookups used for 2x2 rock
    /// footprints inside the array.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;
    /// <summary>
    /// Rebuilt from scratch by each CalculateLandMasses call; every later pass in Generate iterates
    /// the list produced by the second call.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    /// <summary>
    /// Maps each land mass id to its mass; it is filled alongside landMasses and cleared with it.
    /// </summary>
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Sum of playableTiles counts over all masses from the latest CalculateLandMasses. The surface
    /// resource pass draws a random index below it, so masses are picked in proportion to their
    /// playable area.
    /// </summary>
    private int totalPlayableTiles;
    /// <summary>
    /// Count of scanned tiles that are fully below sea level, set by CalculateLandMasses and turned
    /// into the water fraction that scales fish.
    /// </summary>
    private int totalWaterTiles;
    /// <summary>
    /// Per-resource amounts. It is filled first with surface totals, then overwritten with mountain
    /// mine counts for the second placement loop.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();
    private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
    private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();
    /// <summary>
    /// Rock colour range chosen from the biome at the start of Generate; every rock, mountain and
    /// mine occupier draws its colour from it.
    /// </summary>
    private ColourRange currentColourRange;
    /// <summary>
    /// Running id counter, reset to 0 by each CalculateLandMasses call so mass ids start at 1 and a
    /// landMassId of 0 means the tile has no mass yet.
    /// </summary>
    private int currentLandMassId;
    /// <summary>
    /// Floor dimensions in tiles, copied from floorData by Generate; the helper methods bound their
    /// scans by them.
    /// </summary>
    private int width;
    private int height;
    /// <summary>
    /// Kept in a field so ProcessLandMassLandGroups can read the water setting.
    /// </summary>
    private MapGenerationSettings settings;
    /// <summary>
    /// Hash-based generator reseeded per land mass, so each mass's first rock run length depends
    /// only on the map seed and the mass id, not on Unity's shared random stream.
    /// </summary>
    private XXHash xxHash;

    /// <summary>
    /// Runs the stages in a fixed order: heights, land masses, shore rocks and fish, mountain
    /// rocks, surface resources, mountain mines, trees, the game-mode start position, then the copy
    /// of heights and layer boundaries into floorData. Later stages read the hasRock,
    /// hasMountainMine, isFreeReserved and occupier data set by earlier ones, so reordering stages
    /// changes which tiles count as free. In game mode the players list in settings is replaced.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        width = floorData.width;
        height = floorData.height;
        FloorTile[,] tiles = floorData.tiles;
        int seed = settings.seed;
        // Seeds Unity's global random generator, so every Random.Range call below belongs to one
        // repeatable sequence per seed. Adding, removing or reordering any call shifts every later
        // random result for the same seed.
        UnityEngine.Random.InitState(seed);
        xxHash = new XXHash(settings.seed);
        // One more entry than the tile count on each axis, because the height loop below visits
        // every vertex, including the far edges.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];
        // A biome outside these three cases keeps whatever colour range the field held from an
        // earlier call.
        switch (settings.biomeType)
        {
            case BiomeId.Default:
                {
                    currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
                    break;
                }
            case BiomeId.Desert:
                {
                    currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];
                    break;
                }
            case BiomeId.Snow:
                {
                    currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];
                    break;
                }
        }
        // These defaults apply when the water setting matches none of the cases below. A higher
        // offset lifts the whole terrain and leaves less of it below sea level; the range scales
        // how far the noise layers swing.
        double noiseScale = 30;
        int worldTerrainOffset = 100;
        float worldTerrainRange = 70;
        switch (settings.waterAmountType)
        {
            case MapGenerationSettings.WaterAmountType.Little:
                {
                    worldTerrainOffset = 110;
                    worldTerrainRange = 50;
                    break;
                }
            case MapGenerationSettings.WaterAmountType.Some:
                {
                    worldTerrainOffset = 82;
                    worldTerrainRange = 50;
                    break;
                }
            case MapGenerationSettings.WaterAmountType.Lots:
                {
                    worldTerrainOffset = 60;
                    worldTerrainRange = 60;
                    break;
                }
        }
        // Heights above shoreHeightFlat are remapped so that shoreTransDist units above it reach
        // shoreHeightNormal, which stretches the low land near the shore upward.
        int shoreHeightNormal = 130;
        int shoreHeightFlat = FloorData.seaLevel;
        int shoreTransDist = 60;
        // Creates every tile record first, so the height loop can write corners into neighbours it
        // has not reached yet.
        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                tileDatas[x, y] = new TerrainGenTileData() { coord = new FloorIntVector2(x, y), heightData = new int[4] };
            }
        }
        // Each vertex height is the offset plus three Perlin layers at different scales. Each
        // layer adds the seed modulo a different constant to the sample position, so different
        // seeds give different terrain.
        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                double fx, fy;
                // Base layer: a Perlin output of about 0..1 times the range, so about 0..70 with
                // the default range of 70.
                fx = (seed % 10000 + x) / noiseScale;
                fy = (seed % 10000 + y) / noiseScale;
                int h1 = Mathf.FloorToInt(Mathf.PerlinNoise((float)fx, (float)fy) * worldTerrainRange);

                // Broad layer at 2.5 times the scale. Subtracting 0.5 centres it on zero and it is
                // scaled by twice the range, so with range 70 it spans about -70..70.
                fx = (seed % 11111 + x) / (noiseScale * 2.5f);
                fy = (seed % 11111 + y) / (noiseScale * 2.5f);
                int h2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)fx, (float)fy) - 0.5f) * (worldTerrainRange * 2));

                // Detail layer at 0.4 times the scale, centred and scaled to 0.6 times the range:
                // about -21..21 with range 70.
                fx = (seed % 9999 + x) / (noiseScale * 0.4f);
                fy = (seed % 9999 + y) / (noiseScale * 0.4f);
                int h3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)fx, (float)fy) - 0.5f) * (worldTerrainRange * 0.6f));

                int height = worldTerrainOffset + h1 + h2 + h3;
                // With sea level S, a raw height of S + 30 gives lerpValue 0.5 and becomes S +
                // (130 - S) / 2. Heights just above sea level therefore rise quickly toward the
                // normal shore height, while heights at or below S are left alone.
                if (height > shoreHeightFlat)
                {
                    float lerpValue = (height - shoreHeightFlat) / (float)shoreTransDist;
                    height = Mathf.FloorToInt(shoreHeightFlat + ((shoreHeightNormal - shoreHeightFlat) * lerpValue));
                }
                // Anything above 115 is made four times as steep past that point: 120 becomes 120
                // + 15 = 135, and 125 becomes 155.
                if (height > 115)
                {
                    height = height + Mathf.FloorToInt((height - 115) * 3);
                }
                // The same vertex is a corner of up to four tiles: corner 2 of (x, y), corner 3 of
                // (x-1, y), corner 0 of (x, y-1) and corner 1 of (x-1, y-1). Every tile with x <
                // width and y < height therefore receives all four corners; the extra last row and
                // column receive only some.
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
        // pass 1
        CalculateLandMasses(0);
        // Works on the masses found by the first grouping. The second CalculateLandMasses call
        // then discards those masses and regroups the tiles, so anything that reads the land mass
        // lists must come after that call.
        ProcessLandMassLandGroups();
        // pass 2
        CalculateLandMasses(1);
        // adjust high and low extremes
        for (int x = 1; x < width; x++)
        {
            // Runs ProcessLowHeight again over the same range that CalculateLandMasses scans,
            // after the second grouping; column 0 and the extra row and column are skipped.
            for (int y = 0; y < height; y++)
            {
                TerrainGenTileData tileData = tileDatas[x, y];
                tileData.ProcessLowHeight();
            }
        }
        // Called once on each final mass, before any of its tile lists are read below.
        foreach (TerrainGenLandMass landMass in landMasses)
        {
            landMass.Finalise();
        }
        // Holds the fraction of all width x height tiles that are fully below sea level: 3000 such
        // tiles on a 100 x 100 map give 0.3.
        float landToWaterRatio = totalWaterTiles / (float)(width * height);
        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // dont allow super tiny land masses
            int requiredShoreTilesAmount = 0;
            // Little and Some require more than 50 shore tiles. Any other water setting leaves the
            // threshold at 0, so every mass that has shore tiles qualifies.
            switch (settings.waterAmountType)
            {
                case MapGenerationSettings.WaterAmountType.Little:
                case MapGenerationSettings.WaterAmountType.Some:
                    {
                        requiredShoreTilesAmount = 50;
                        break;
                    }
            }
            // Masses at or under the threshold get no shore rocks or fish, but their mountain
            // tiles are still turned into rocks below.
            if (landMass.shoreTiles.Count > requiredShoreTilesAmount)
            {
                // Shore length in units of 40, clamped to 1..5: 120 shore tiles give 3, 300 give 8
                // and clamp to 5, and 10 give 0 and clamp to 1. It scales the rock and gap run
                // lengths.
                int sizeFactor = Mathf.RoundToInt(landMass.shoreTiles.Count / 40.0f);
                if (sizeFactor > 5)
                {
                    sizeFactor = 5;
                }
                if (sizeFactor < 1)
                {
                    sizeFactor = 1;
                }
                Debug.LogFormat("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", sizeFactor, landMass.shoreTiles.Count);
                int fishAllocation = 0;
                // Base fish budget per mass before scaling. The int Range excludes its upper
                // bound, so Few yields 15..24; a setting outside these cases leaves 0.
                switch (settings.fishAmountType)
                {
                    case MapGenerationSettings.FishAmountType.None:
                        {
                            fishAllocation = 0;
                            break;
                        }
                    case MapGenerationSettings.FishAmountType.Few:
                        {
                            fishAllocation = UnityEngine.Random.Range(15, 25);
                            break;
                        }
                    case MapGenerationSettings.FishAmountType.Medium:
                        {
                            fishAllocation = UnityEngine.Random.Range(40, 50);
                            break;
                        }
                    case MapGenerationSettings.FishAmountType.Plenty:
                        {
                            fishAllocation = UnityEngine.Random.Range(70, 100);
                            break;
                        }
                }
                Debug.Log("[0] ---fishAllocation:" + fishAllocation.ToString());
                // Multiplies the base budget by the whole number of times the shore length exceeds
                // 80 times the water fraction. For example, 200 shore tiles with a water fraction
                // of 0.5 give floor(200 / 40) = 5, so a base of 45 becomes 225. A multiple below 1
                // makes the budget 0.
                fishAllocation = Mathf.FloorToInt(fishAllocation * Mathf.FloorToInt(landMass.shoreTiles.Count / (80.0f * landToWaterRatio)));
                Debug.Log("[1] ---fishAllocation:" + fishAllocation.ToString());
                // Reseeded per mass, so the first rock run length does not draw from the shared
                // Unity stream.
                xxHash.SetSeed(seed + landMass.id);
                int rockLimit = xxHash.Range(20 * sizeFactor, 30 * sizeFactor);
                // largeFishTotalAllocation counts the tiles since the current run began, and
                // largeFishAllocation is the count at which the next fish group is drawn.
                // totalLargeFish is passed to the draw call for the current gap.
                int largeFishTotalAllocation = 0;
                int largeFishAllocation = 0;
                int totalLargeFish = 0;
                bool nextIsRock = true;
                // Walks the shore list from its end to its start, alternating rock runs and gap
                // runs. rockLimit counts the tiles left in the current run, and the first run is
                // always rock.
                for (int i = landMass.shoreTiles.Count; i-- > 0;)
                {
                    largeFishTotalAllocation++;
                    if (nextIsRock)
                    {
                        TerrainGenTileData tileData = landMass.shoreTiles[i];
                        tileData.hasRock = true;
                        // The rock covers a 2x2 block, so the tiles at +x, +y and +x+y are flagged
                        // as rock too. The later mine, tree and start-position checks reject
                        // hasRock tiles.
                        tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
                        tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
                        tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
                        tileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                            subRotation = UnityEngine.Random.Range(0f, 360f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                        });
                    }
                    else if (largeFishAllocation == largeFishTotalAllocation)
                    {
                        // Fires when the gap's tile counter reaches the chosen offset.
                        // fishAllocation is passed by ref, so the draw call works on the one
                        // budget shared by all of the mass's gaps.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, totalLargeFish, ref fishAllocation, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH);
                        // Medium and Plenty move the next draw point further along the same gap.
                        // Few does not move it, so the counter runs past it and Few draws at most
                        // once per gap.
                        switch (settings.fishAmountType)
                        {
                            case MapGenerationSettings.FishAmountType.Medium:
                                {
                                    largeFishAllocation += UnityEngine.Random.Range(100, 150);
                                    break;
                                }
                            case MapGenerationSettings.FishAmountType.Plenty:
                                {
                                    largeFishAllocation += UnityEngine.Random.Range(50, 70);
                                    break;
                                }
                        }
                    }
                    // Counts down the tiles left in the current run. Reaching 0 flips between rock
                    // and gap and restarts the tile counter.
                    rockLimit--;
                    if (rockLimit == 0)
                    {
                        largeFishTotalAllocation = 0;
                        nextIsRock = !nextIsRock;
                        if (nextIsRock)
                        {
                            // A new rock run lasts 20..49 tiles times sizeFactor: with sizeFactor
                            // 3, Range(60, 150) gives 60..149.
                            rockLimit = UnityEngine.Random.Range(20 * sizeFactor, 50 * sizeFactor);
                        }
                        else
                        {
                            // A new gap run: with sizeFactor 3, Range(45, 120) gives 45..119
                            // tiles.
                            rockLimit = UnityEngine.Random.Range(15 * sizeFactor, 40 * sizeFactor);
                            // pick how many large fish
                            if (fishAllocation > 0)
                            {
                                // Chosen only while budget remains; otherwise totalLargeFish and
                                // largeFishAllocation keep their values from the previous gap.
                                switch (settings.fishAmountType)
                                {
                                    case MapGenerationSettings.FishAmountType.None:
                                        {
                                            totalLargeFish = 0;
                                            break;
                                        }
                                    case MapGenerationSettings.FishAmountType.Few:
                                        {
                                            totalLargeFish = UnityEngine.Random.Range(4, 8);
                                            break;
                                        }
                                    case MapGenerationSettings.FishAmountType.Medium:
                                        {
                                            totalLargeFish = UnityEngine.Random.Range(8, 18);
                                            break;
                                        }
                                    case MapGenerationSettings.FishAmountType.Plenty:
                                        {
                                            totalLargeFish = UnityEngine.Random.Range(20, 40);
                                            break;
                                        }
                                }
                                int lower = 6;
                                // The first draw point lies at least 6 tiles into the gap and at
                                // least 6 tiles before its end or the end of the list. For
                                // rockLimit 40 and i 100, upper is 34, so Few picks 6..33, Medium
                                // 6..19 and Plenty 6..12.
                                int upper = Mathf.Min(rockLimit, i) - 6;
                                if (lower < upper)
                                {
                                    switch (settings.fishAmountType)
                                    {
                                        case MapGenerationSettings.FishAmountType.Few:
                                            {
                                                largeFishAllocation = UnityEngine.Random.Range(lower, lower + (upper - lower));
                                                break;
                                            }
                                        case MapGenerationSettings.FishAmountType.Medium:
                                            {
                                                largeFishAllocation = UnityEngine.Random.Range(lower, lower + Mathf.RoundToInt((upper - lower) / 2f));
                                                break;
                                            }
                                        case MapGenerationSettings.FishAmountType.Plenty:
                                            {
                                                largeFishAllocation = UnityEngine.Random.Range(lower, lower + Mathf.RoundToInt((upper - lower) / 4f));
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    // A gap too short for both 6-tile margins gets a large fish
                                    // count of 0.
                                    totalLargeFish = 0;
                                }
                            }
                        }
                    }
                }
            }
            // Every mountain tile of the mass becomes a 2x2 rock with the tall mountain flora,
            // whatever the shore threshold decided.
            foreach (TerrainGenTileData mountainTile in landMass.mountainTiles)
            {
                mountainTile.hasRock = true;
                mountainTile.AddOccupier(new TerrainGenOccupierFlora()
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
        // do natural resources
        int normalMin = 200;
        int normalMax = 350;
        int mountainMin = 0;
        int mountainMax = 0;
        // Surface totals per resource kind. The defaults of 200..349 apply to a setting outside
        // these cases. Stone uses 1.5 times both bounds, so Medium's 150..249 becomes 225..374.
        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                {
                    normalMin = 100;
                    normalMax = 180;
                    break;
                }
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                {
                    normalMin = 150;
                    normalMax = 250;
                    break;
                }
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                {
                    normalMin = 350;
                    normalMax = 500;
                    break;
                }
        }
        {
            // With no land masses Generate returns here, which skips the trees, the start
            // position, the height copy into floorData and the layer boundaries.
            if (landMasses.Count == 0)
            {
                return;
            }
            // normal
            naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(Mathf.FloorToInt(normalMin * 1.5f), Mathf.FloorToInt(normalMax * 1.5f));
            naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(normalMin, normalMax);
            naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(normalMin, normalMax);
            naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(normalMin, normalMax);
            naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(normalMin, normalMax);
            naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(normalMin, normalMax);
            naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(normalMin, normalMax);

            // Each resource kind gets up to 100 placement attempts. An attempt may place nothing,
            // so the loop ends either when the amount is spent or when the attempts run out.
            foreach (var kvp in naturalResourceAmountDict)
            {
                int amountToAdd = kvp.Value;
                int limit = 100;
                while (amountToAdd > 0 && limit-- > 0)
                {
                    // Picks a mass in proportion to its playable tiles. With masses of 300 and 100
                    // playable tiles, a draw of 350 passes the first running total of 300 and
                    // lands in the second, whose total is 400.
                    int random = UnityEngine.Random.Range(0, totalPlayableTiles);
                    TerrainGenLandMass selectedLandMass = null;
                    int count = 0;
                    foreach (TerrainGenLandMass landMass in landMasses)
                    {
                        count += landMass.totalPlayableTiles;
                        if (random < count)
                        {
                            selectedLandMass = landMass;
                            break;
                        }
                    }
                    if (selectedLandMass != null)
                    {
                        // reduce for smaller land masses
                        if (selectedLandMass.landTiles.Count > 30)
                        {
                            // Patch size is 20..79 times a land factor: the mass's land tiles over
                            // 200, rounded up and capped at 4. So 150 land tiles give 1, 250 give
                            // 2 and 900 give 4, and the result never exceeds what is left to
                            // place.
                            int quantityForLandMass = UnityEngine.Random.Range(20, 80);
                            int landFactor = Mathf.CeilToInt(Mathf.Min(4, selectedLandMass.landTiles.Count / 200f));
                            quantityForLandMass *= landFactor;
                            if (quantityForLandMass > amountToAdd)
                            {
                                quantityForLandMass = amountToAdd;
                            }
                            // pick a random spot between two heights
                            TerrainGenTileData selectedTileData = null;
                            bool found = false;
                            int limit2 = 20;
                            // Up to 20 samples look for an unoccupied playable tile whose corners
                            // are all above 94 but not all above 115.
                            while (found == false && limit2-- > 0)
                            {
                                selectedTileData = selectedLandMass.playableTiles[UnityEngine.Random.Range(0, selectedLandMass.playableTiles.Count)];
                                if (selectedTileData.occupiers == null)
                                {
                                    // from grass start line
                                    found = selectedTileData.IsAllAboveHeight(94 - (0 * FloorData.seaLevel)) && !selectedTileData.IsAllAboveHeight(115);
                                }
                            }
                            if (selectedTileData != null)
                            {
                                // A new group per attempt; the draw call receives amountToAdd by
                                // ref, so it can reduce what remains for this resource kind.
                                TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup() { naturalResourceTypeId = kvp.Key, amount = 0, naturalResources = new List<TerrainGenOccupierNaturalResource>() };
                                FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, naturalResourceGroup, quantityForLandMass, ref amountToAdd, selectedLandMass, tileDatas, selectedTileData);
                                // Only groups that ended up with some amount are completed and
                                // added to the mass.
                                if (naturalResourceGroup.amount > 0)
                                {
                                    naturalResourceGroup.Complete();
                                    selectedLandMass.AddNaturalResourceGroup(naturalResourceGroup);
                                }
                            }
                        }
                    }
                }
            }
            // mountain
            switch (settings.naturalResourceAmountType)
            {
                case MapGenerationSettings.NaturalResourceAmountType.Few:
                    {
                        mountainMin = 1;
                        mountainMax = 1;
                        break;
                    }
                case MapGenerationSettings.NaturalResourceAmountType.Medium:
                    {
                        mountainMin = 2;
                        mountainMax = 2;
                        break;
                    }
                case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                    {
                        mountainMin = 3;
                        mountainMax = 4;
                        break;
                    }
            }
            // Mine counts reuse the same dictionary. Stone and coal draw from
            // mountainMin..mountainMax inclusive, while the other kinds pass mountainMax as an
            // exclusive bound, so under Plenty they get 3. With a setting outside the cases both
            // bounds stay 0 and no mines are placed.
            naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(mountainMin, mountainMax + 1);
            naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(mountainMin, mountainMax);
            naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(mountainMin, mountainMax);
            naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(mountainMin, mountainMax + 1);
            naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(mountainMin, mountainMax);
            naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(mountainMin, mountainMax);
            naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(mountainMin, mountainMax);

            // Footprint of the mine flora. Each offset is rotated by the mine's direction before
            // it is added to the candidate origin.
            FloraInfo info = CustomEnumExt.ToInfo(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A);
            // Six tiles on the positive y side of the origin in the unrotated frame, in rows 1 and
            // 2 and columns -1..1. After a mine is placed they are cleared and refilled with tall
            // rocks where there is room.
            List<FloorIntVector2> intersectionCoords = new List<FloorIntVector2>()
            {
                new FloorIntVector2(0, 1), new FloorIntVector2(-1, 1), new FloorIntVector2(1, 1),
                new FloorIntVector2(0, 2), new FloorIntVector2(-1, 2), new FloorIntVector2(1, 2)
            };
            // Thirteen tiles on the negative y side, in rows -2..-4. They must be dry, rock-free,
            // mine-free and unreserved; after placement they are reserved and emptied.
            List<FloorIntVector2> baseOffsets1 = new List<FloorIntVector2>()
            {
                new FloorIntVector2(0, -2), new FloorIntVector2(-1, -2), new FloorIntVector2(-2, -2), new FloorIntVector2(1, -2), new FloorIntVector2(2, -2),
                new FloorIntVector2(0, -3), new FloorIntVector2(-2, -3), new FloorIntVector2(-1, -3), new FloorIntVector2(1, -3), new FloorIntVector2(2, -3),
                new FloorIntVector2(0, -4), new FloorIntVector2(-1, -4), new FloorIntVector2(1, -4)
            };
            // A column of four tiles at x = -3, rows -1..-4. The mirrored column at x = +3 is
            // tried when this one fails, so only one side needs to be clear.
            List<FloorIntVector2> baseOffsets2 = new List<FloorIntVector2>()
            {
                new FloorIntVector2(-3, -1),
                new FloorIntVector2(-3, -2),
                new FloorIntVector2(-3, -3),
                new FloorIntVector2(-3, -4)
            };
            // Footprint of the tall rock, used to test whether a rock refilled into the
            // intersection tiles would cover a reserved tile.
            List<BuildingBaseOffset> baseOffsets3 = CustomEnumExt.ToInfo(FloraID.MOUNTAIN_2_2_C_TALL).baseOffsets;
            foreach (var kvp in naturalResourceAmountDict)
            {
                int amountToAdd = kvp.Value;
                int limit = 100;
                while (amountToAdd > 0 && limit-- > 0)
                {
                    // Unlike the surface loop, this picks a mass uniformly, whatever its size.
                    int random = UnityEngine.Random.Range(0, landMasses.Count);
                    TerrainGenLandMass selectedLandMass = landMasses[random];
                    // Each entry in shaftMineDict raises the land needed by 60: a mass with 2
                    // entries needs more than 80 + 120 = 200 land tiles.
                    int minLandforMass = 80;
                    if (selectedLandMass.shaftMineDict != null)
                    {
                        minLandforMass = minLandforMass + (selectedLandMass.shaftMineDict.Count * 60);
                    }
                    if (selectedLandMass.landTiles.Count > minLandforMass)
                    {
                        bool looping = false;
                        int limit2 = 20;
                        // Up to 20 site attempts per pick. looping becomes true only once a mine
                        // is placed, and that ends this loop.
                        while (!looping && limit2-- > 0)
                        {
                            // select a random mountain tile
                            TerrainGenTileData selectedTileData = null;
                            FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;
                            // Half the time, or always when the mass has no mountain tiles, the
                            // site starts from a random playable tile; otherwise it starts beside
                            // a mountain tile.
                            if (UnityEngine.Random.Range(0, 2) == 0 || selectedLandMass.mountainTiles.Count == 0)
                            {
                                // Samples up to 11 playable tiles and stops at the first
                                // unoccupied one; if none is free, the last sample is used.
                                int limit3 = 10;
                                do
                                {
                                    selectedTileData = selectedLandMass.playableTiles[UnityEngine.Random.Range(0, selectedLandMass.playableTiles.Count)];
                                    if (selectedTileData.occupiers == null)
                                    {
                                        break;
                                    }
                                } while (limit3-- > 0);
                                // The direction is the entry at index 0, 1 or 2 of
                                // FloorIntVector2.directions.
                                direction = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                            }
                            else
                            {
                                // pick one of the left/up tiles, the top space cannot have mountain mine
                                TerrainGenTileData mountainTileData = selectedLandMass.mountainTiles[UnityEngine.Random.Range(0, selectedLandMass.mountainTiles.Count)];
                                // Mountain tiles with every corner above 113 are skipped, and the
                                // continue uses up one of the 20 attempts.
                                if (mountainTileData.IsAllAboveHeight(113))
                                {
                                    continue;
                                }
                                // Looks two tiles away in each direction for rock-free ground with
                                // corners above 93 but not all above 115. The first match sets
                                // both the site tile and the mine's direction; with no match
                                // selectedTileData stays null and the attempt places nothing.
                                foreach (var direction2 in FloorIntVector2.directions)
                                {
                                    FloorIntVector2 coord = mountainTileData.coord + (direction2 * 2);
                                    if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                    {
                                        TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                                        if (tileData.IsAllAboveHeight(93) && !tileData.IsAllAboveHeight(115) && !tileData.hasRock)
                                        {
                                            direction = direction2;
                                            selectedTileData = tileDatas[coord.x, coord.y];
                                            break;
                                        }
                                    }
                                }
                            }
                            // search open tilesets from selected spot
                            if (selectedTileData != null)
                            {
                                // Tries the 3x3 block around the site as mine origins, from (+1,
                                // +1) down to (-1, -1). The first origin that passes every check
                                // gets the mine.
                                for (int dx = 1; dx >= -1; dx--)
                                {
                                    for (int dy = 1; dy >= -1; dy--)
                                    {
                                        FloorIntVector2 coord = new FloorIntVector2(selectedTileData.coord.x + dx, selectedTileData.coord.y + dy);
                                        // Each of these breaks leaves only the dy loop, so the dx
                                        // loop moves on to the next column instead of giving up
                                        // the site.
                                        if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                        {
                                            looping = false;
                                            break;
                                        }
                                        TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                                        // The tile two steps along the mine's direction from the
                                        // origin must not be rock.
                                        FloorIntVector2 coord2 = tileData.coord + (direction * 2);
                                        if (coord2.x < 0 || coord2.y < 0 || coord2.x >= width || coord2.y >= height)
                                        {
                                            looping = false;
                                            break;
                                        }
                                        TerrainGenTileData tileData2 = tileDatas[coord2.x, coord2.y];
                                        if (tileData2.hasRock)
                                        {
                                            looping = false;
                                            break;
                                        }
                                        looping = true;
                                        // looping is set true before the checks and cleared by any
                                        // failure, so after these blocks it means the origin
                                        // passed. Each footprint tile must be in bounds,
                                        // unoccupied, mine-free, not below sea level and not
                                        // reserved by an earlier mine.
                                        foreach (BuildingBaseOffset ofs in info.baseOffsets)
                                        {
                                            FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs.coord, direction.ToRotationInt());
                                            FloorIntVector2 check = tileData.coord + adjustedCoord;
                                            if (check.x < 0 || check.y < 0 || check.x >= width || check.y >= height)
                                            {
                                                looping = false;
                                                break;
                                            }
                                            TerrainGenTileData tileData3 = tileDatas[check.x, check.y];
                                            if (tileData3.occupiers != null)
                                            {
                                                looping = false;
                                                break;
                                            }
                                            if (tileData3.hasMountainMine)
                                            {
                                                looping = false;
                                                break;
                                            }
                                            if (tileData3.IsBelowSeaLevel())
                                            {
                                                looping = false;
                                                break;
                                            }
                                            if (tileData3.isFreeReserved)
                                            {
                                                looping = false;
                                                break;
                                            }
                                        }
                                        if (looping)
                                        {
                                            // Checked only when the footprint passed. Occupied
                                            // tiles are allowed here because this block is emptied
                                            // after placement.
                                            foreach (FloorIntVector2 ofs in baseOffsets1)
                                            {
                                                FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs, direction.ToRotationInt());
                                                FloorIntVector2 check = tileData.coord + adjustedCoord;
                                                if (check.x < 0 || check.y < 0 || check.x >= width || check.y >= height)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                TerrainGenTileData tileData3 = tileDatas[check.x, check.y];
                                                if (tileData3.IsBelowSeaLevel())
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                if (tileData3.hasRock)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                if (tileData3.hasMountainMine)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                if (tileData3.isFreeReserved)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (looping)
                                        {
                                            // The side column is checked for bounds, sea level,
                                            // rock and mines, but not for reservation.
                                            foreach (FloorIntVector2 ofs in baseOffsets2)
                                            {
                                                FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs, direction.ToRotationInt());
                                                FloorIntVector2 check = tileData.coord + adjustedCoord;
                                                if (check.x < 0 || check.y < 0 || check.x >= width || check.y >= height)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                TerrainGenTileData tileData3 = tileDatas[check.x, check.y];
                                                if (tileData3.IsBelowSeaLevel())
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                if (tileData3.hasRock)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                                if (tileData3.hasMountainMine)
                                                {
                                                    looping = false;
                                                    break;
                                                }
                                            }
                                            // Mirrors the column by negating each offset's x
                                            // before rotating, which gives the x = +3 column.
                                            if (!looping)
                                            {
                                                looping = true;
                                                foreach (FloorIntVector2 ofs in baseOffsets2)
                                                {
                                                    FloorIntVector2 ofs2 = ofs;
                                                    ofs2.x = -ofs2.x;
                                                    FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs2, direction.ToRotationInt());
                                                    FloorIntVector2 check = tileData.coord + adjustedCoord;
                                                    if (check.x < 0 || check.y < 0 || check.x >= width || check.y >= height)
                                                    {
                                                        looping = false;
                                                        break;
                                                    }
                                                    TerrainGenTileData tileData3 = tileDatas[check.x, check.y];
                                                    if (tileData3.IsBelowSeaLevel())
                                                    {
                                                        looping = false;
                                                        break;
                                                    }
                                                    if (tileData3.hasRock)
                                                    {
                                                        looping = false;
                                                        break;
                                                    }
                                                    if (tileData3.hasMountainMine)
                                                    {
                                                        looping = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (looping)
                                        {
                                            // Only the origin tile carries the mine occupier; its
                                            // rotation is stored so GenerateEntities builds it
                                            // facing the same way.
                                            tileData.AddOccupier(new TerrainGenOccupierMountainMine()
                                            {
                                                naturalResourceTypeId = kvp.Key,
                                                coord = tileData.coord,
                                                rotation = direction,
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                            });
                                            // Footprint tiles get a sub-occupier and the
                                            // hasMountainMine flag, which later mine checks
                                            // reject. Their bounds were checked above, so they are
                                            // indexed directly.
                                            foreach (var mineOffset in info.baseOffsets)
                                            {
                                                FloorIntVector2 coordAdj = FloorIntVector2.Rotate(mineOffset.coord, direction.ToRotationInt());
                                                FloorIntVector2 offsetCoord = tileData.coord + coordAdj;
                                                TerrainGenTileData data = tileDatas[offsetCoord.x, offsetCoord.y];
                                                data.AddOccupier(new TerrainGenOccupierSubOccupier());
                                                data.hasMountainMine = true;
                                            }
                                            // Reserving these tiles makes later mine placements
                                            // reject them in the footprint and first-block checks.
                                            foreach (var ofs in baseOffsets1)
                                            {
                                                FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs, direction.ToRotationInt());
                                                FloorIntVector2 offsetCoord = tileData.coord + adjustedCoord;
                                                if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height)
                                                {
                                                    TerrainGenTileData tileData4 = tileDatas[offsetCoord.x, offsetCoord.y];
                                                    tileData4.isFreeReserved = true;
                                                }
                                            }
                                            // One mine of this resource kind has been placed.
                                            amountToAdd--;
                                            // Empties each in-bounds intersection tile, then gives
                                            // it a tall rock unless some tile under that rock's
                                            // footprint is out of bounds or reserved.
                                            foreach (var ofs in intersectionCoords)
                                            {
                                                FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs, direction.ToRotationInt());
                                                FloorIntVector2 offsetCoord = tileData.coord + adjustedCoord;
                                                if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height)
                                                {
                                                    TerrainGenTileData tileData4 = tileDatas[offsetCoord.x, offsetCoord.y];
                                                    tileData4.occupiers = null;
                                                    bool isFree = true;
                                                    foreach (var smallRockOfs in baseOffsets3)
                                                    {
                                                        FloorIntVector2 smallRockCoord = new FloorIntVector2(offsetCoord.x + smallRockOfs.coord.x, offsetCoord.y + smallRockOfs.coord.y);
                                                        if (smallRockCoord.x < 0 || smallRockCoord.y < 0 || smallRockCoord.x >= width || smallRockCoord.y >= height)
                                                        {
                                                            isFree = false;
                                                            break;
                                                        }
                                                        TerrainGenTileData smallRockTileData = tileDatas[smallRockCoord.x, smallRockCoord.y];
                                                        if (smallRockTileData.isFreeReserved)
                                                        {
                                                            isFree = false;
                                                            break;
                                                        }
                                                    }
                                                    if (isFree)
                                                    {
                                                        tileData4.AddOccupier(new TerrainGenOccupierFlora()
                                                        {
                                                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                                                            subRotation = UnityEngine.Random.Range(0f, 360f),
                                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                                        });
                                                    }
                                                }
                                            }
                                            // record
                                            selectedLandMass.AddShaftMine(kvp.Key);
                                            // clear space
                                            foreach (var ofs in baseOffsets1)
                                            {
                                                // Empties the first offset block; every tile in it
                                                // passed the bounds check above, so no guard is
                                                // needed.
                                                FloorIntVector2 adjustedCoord = FloorIntVector2.Rotate(ofs, direction.ToRotationInt());
                                                FloorIntVector2 offsetCoord = tileData.coord + adjustedCoord;
                                                tileDatas[offsetCoord.x, offsetCoord.y].occupiers = null;
                                            }
                                            // Leaves the dy loop. The check below then leaves the
                                            // dx loop, and looping being true also ends the
                                            // attempt loop.
                                            break;
                                        }
                                    }
                                    if (looping)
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
        // flora
        int totalGen = 0;
        // Only masses with more than 50 playable tiles get trees.
        foreach (TerrainGenLandMass landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {
                // The target tree count is a fraction of the playable tiles that depends on biome
                // and tree setting: a Default-biome mass with 400 playable tiles and Medium trees
                // aims for 120. Any combination outside the cases leaves 0, so no clumps are
                // tried.
                int amountTarget = 0;
                switch (settings.biomeType)
                {
                    case BiomeId.Snow:
                        {
                            switch (settings.treeAmountType)
                            {
                                case MapGenerationSettings.TreeAmountType.Few:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Medium:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Plenty:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
                                        break;
                                    }
                            }
                            break;
                        }
                    case BiomeId.Desert:
                        {
                            switch (settings.treeAmountType)
                            {
                                case MapGenerationSettings.TreeAmountType.Few:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Medium:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Plenty:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                        break;
                                    }
                            }
                            break;
                        }
                    case BiomeId.Default:
                        {
                            switch (settings.treeAmountType)
                            {
                                case MapGenerationSettings.TreeAmountType.Few:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Medium:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                        break;
                                    }
                                case MapGenerationSettings.TreeAmountType.Plenty:
                                    {
                                        amountTarget = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                                        break;
                                    }
                            }
                            break;
                        }
                }
                // Mass size, which forces a higher minimum height on masses under 300 playable
                // tiles and palm trees on masses under 160.
                int forestSize = landMass.playableTiles.Count;
                // do forests clumps
                int limit = 100;
                // Up to 100 clump attempts. One clump can place many trees, so amountTarget may
                // drop below zero during the last clump.
                while (amountTarget > 0 && limit-- > 0)
                {
                    TerrainGenTileData centreTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
                    // A clump only starts on an empty centre tile; the other tiles inside the
                    // clump are not required to be empty.
                    if (centreTileData.occupiers == null || centreTileData.occupiers.Count == 0)
                    {
                        int clumpRange;
                        float noiseThreshold;
                        // Every corner of a tree tile must be above minLimit, which is drawn as
                        // 91..94 per clump or fixed at 94 on masses under 300 playable tiles.
                        int minLimit = UnityEngine.Random.Range(91 - (0 * FloorData.seaLevel), 95 - (0 * FloorData.seaLevel));
                        if (forestSize < 300)
                        {
                            minLimit = 94 - (0 * FloorData.seaLevel);
                        }
                        // The biome sets the clump radius range and the noise threshold; a higher
                        // threshold lets more of the clump's tiles pass the noise test.
                        switch (settings.biomeType)
                        {
                            case BiomeId.Snow:
                                {
                                    clumpRange = UnityEngine.Random.Range(8, 30);
                                    noiseThreshold = UnityEngine.Random.Range(0.0f, 0.6f);
                                    break;
                                }
                            case BiomeId.Desert:
                                {
                                    clumpRange = UnityEngine.Random.Range(4, 8);
                                    noiseThreshold = UnityEngine.Random.Range(0.4f, 0.9f);
                                    break;
                                }
                            default:
                                {
                                    clumpRange = UnityEngine.Random.Range(6, 24);
                                    noiseThreshold = UnityEngine.Random.Range(0.0f, 0.8f);
                                    break;
                                }
                        }
                        // Each clump starts as cypress, or as fir with a 40% chance; the biome
                        // switch below can replace the type at each tile.
                        FloraID floraTypeId = FloraID.CYPRESS_TREE;
                        if (UnityEngine.Random.Range(0f, 1) < 0.4f)
                        {
                            floraTypeId = FloraID.FIR_TREE;
                        }
                        for (int x = -clumpRange; x <= clumpRange; x++)
                        {
                            for (int y = -clumpRange; y <= clumpRange; y++)
                            {
                                FloorIntVector2 coord = new FloorIntVector2(centreTileData.coord.x + x, centreTileData.coord.y + y);
                                // The square loop covers ±clumpRange, but only tiles closer than
                                // half of that are used: clumpRange 10 keeps tiles less than 5
                                // from the centre.
                                if (FloorIntVector2.Distance(centreTileData.coord, new FloorIntVector2(centreTileData.coord.x + x, centreTileData.coord.y + y)) < (clumpRange / 2.0f)
                                    && coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                {
                                    TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                                    // Tree tiles must be dry, above minLimit on every corner, not
                                    // all above 115, and free of rock.
                                    if (!tileData.IsBelowSeaLevel() && tileData.IsAllAboveHeight(minLimit) && !tileData.IsAllAboveHeight(115) && !tileData.hasRock)
                                    {
                                        // Noise at one fifth of the base scale makes the clumps
                                        // patchy. Adding limit shifts the sample on each attempt,
                                        // so two clumps at the same spot differ.
                                        double xCoord = (seed % 8888 + coord.x + limit) / (noiseScale * 0.2f);
                                        double yCoord = (seed % 8888 + coord.y + limit) / (noiseScale * 0.2f);
                                        if (Mathf.PerlinNoise((float)xCoord, (float)yCoord) <= noiseThreshold)
                                        {
                                            switch (settings.biomeType)
                                            {
                                                case BiomeId.Snow:
                                                    {
                                                        floraTypeId = FloraID.FIR_TREE;
                                                        break;
                                                    }
                                                case BiomeId.Desert:
                                                    {
                                                        floraTypeId = FloraID.PALM_TREE;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        // The Default biome uses palms near the shore, where
                                                        // not every corner is above sea level + 4, and on
                                                        // masses under 160 playable tiles.
                                                        if (!tileData.IsAllAboveHeight(FloorData.seaLevel + 4) || forestSize < 160)
                                                        {
                                                            floraTypeId = FloraID.PALM_TREE;
                                                        }
                                                        break;
                                                    }
                                            }
                                            // Counts against the mass's target and its treeCount;
                                            // the start-position search needs at least 20 trees on
                                            // a mass.
                                            amountTarget--;
                                            totalGen++;
                                            landMass.treeCount++;
                                            tileData.AddOccupier(new TerrainGenOccupierFlora()
                                            {
                                                floraTypeId = floraTypeId,
                                                scale = UnityEngine.Random.Range(0.8f, 1.4f),
                                                subRotation = UnityEngine.Random.Range(0, 360),
                                                offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
                                                offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalGen)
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
        // place HQ for player 
        if (gameMode == Game.Mode.GAME)
        {
            // Footprint offsets of the start marker; each one is rotated by the chosen facing
            // direction.
            List<BuildingBaseOffset> hqOffsets = CustomEnumExt.ToInfo(UtilityID.Scenario_Player_Start_Marker).baseOffsets;
            // Only game mode places a start position here. The loop places exactly one player,
            // player 0.
            settings.players.Clear();
            for (int playerId = 0; playerId < 1; playerId++)
            {
                // Up to 250 attempts; each one samples a mass and a base tile and tries every
                // direction.
                int limit = 250;
                TerrainGenPlayerData hqPositionData = new TerrainGenPlayerData() { playerId = playerId };
                // distToStone tracks the closest stone-group distance among the rejected
                // candidates, so the best fallback is kept if no attempt fully succeeds. A group
                // within 25 tiles counts as close enough.
                float distToStone = float.MaxValue;
                float minDistToStone = 25;
                bool isValid = false;
                while (isValid == false && limit-- > 0)
                {
                    TerrainGenLandMass selectedLandMass = null;
                    int limit2 = 30;
                    // Samples up to 31 masses and stops at the first with at least 100 land tiles,
                    // 20 trees and 50 stone; if none qualifies, the last sample is used anyway.
                    do
                    {
                        selectedLandMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
                        if (selectedLandMass.landTiles.Count >= 100 && selectedLandMass.treeCount >= 20 && selectedLandMass.naturalResourceDict != null
                            && selectedLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && selectedLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                        {
                            break;
                        }
                    } while (limit2-- > 0);
                    if (selectedLandMass != null)
                    {
                        // The stored start coord is this base tile plus the direction, while the
                        // footprint below is checked around the base tile itself.
                        FloorIntVector2 selectedBasePos = selectedLandMass.playableTiles[UnityEngine.Random.Range(0, selectedLandMass.playableTiles.Count)].coord;
                        foreach (FloorIntVector2 dir in FloorIntVector2.directions)
                        {
                            bool isValid2 = true;
                            FloorIntVector2 coord = selectedBasePos + dir;
                            // The stepped tile must be in bounds, dry and rock-free.
                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                            {
                                isValid2 = false;
                            }
                            if (isValid2)
                            {
                                TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                                if (tileData.IsBelowSeaLevel())
                                {
                                    isValid2 = false;
                                }
                                if (tileData.hasRock)
                                {
                                    isValid2 = false;
                                }
                            }
                            if (isValid2)
                            {
                                // Every rotated footprint tile must be in bounds, dry and
                                // rock-free, and must not have all of its corners above 116.
                                foreach (var ofs in hqOffsets)
                                {
                                    FloorIntVector2 ofs2 = FloorIntVector2.Rotate(ofs.coord, dir.ToRotationInt());
                                    FloorIntVector2 check = selectedBasePos + ofs2;
                                    if (check.x < 0 || check.y < 0 || check.x >= width || check.y >= height)
                                    {
                                        isValid2 = false;
                                        break;
                                    }
                                    TerrainGenTileData tileData = tileDatas[check.x, check.y];
                                    if (tileData.IsAllAboveHeight(116))
                                    {
                                        isValid2 = false;
                                    }
                                    if (tileData.IsBelowSeaLevel())
                                    {
                                        isValid2 = false;
                                        break;
                                    }
                                    if (tileData.hasRock)
                                    {
                                        isValid2 = false;
                                        break;
                                    }
                                }
                            }
                            if (isValid2)
                            {
                                // Scans the mass's stone groups. A group whose centre is within
                                // minDistToStone of coord accepts the candidate; otherwise the
                                // nearest distance seen so far is kept.
                                bool foundSurfaceStone = false;
                                float currentDistToStone = float.MaxValue;
                                if (selectedLandMass.surfaceNaturalResourceGroupDict != null
                                    && selectedLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> naturalResourceGroups))
                                {
                                    foreach (var group in naturalResourceGroups)
                                    {
                                        float dist = FloorIntVector2.Distance(coord, group.centreCoord);
                                        if (dist < minDistToStone)
                                        {
                                            foundSurfaceStone = true;
                                            break;
                                        }
                                        else if (dist < currentDistToStone)
                                        {
                                            currentDistToStone = dist;
                                        }
                                    }
                                }
                                // With no stone close enough, the candidate is rejected, but it
                                // replaces the fallback when its nearest stone is closer than the
                                // fallback's. A mass with no stone groups leaves
                                // currentDistToStone at float.MaxValue, which never beats the
                                // starting value.
                                if (!foundSurfaceStone)
                                {
                                    if (currentDistToStone < distToStone)
                                    {
                                        hqPositionData.coord = coord;
                                        hqPositionData.rotation = dir;
                                        distToStone = currentDistToStone;
                                    }
                                    isValid2 = false;
                                }
                            }
                            if (isValid2)
                            {
                                // Rejects the candidate if any tile within one step of a footprint
                                // tile has a stone resource as its first occupier.
                                foreach (var ofs in hqOffsets)
                                {
                                    FloorIntVector2 ofs2 = FloorIntVector2.Rotate(ofs.coord, dir.ToRotationInt());
                                    for (int dx = -1; dx <= 1; dx++)
                                    {
                                        for (int dy = -1; dy <= 1; dy++)
                                        {
                                            FloorIntVector2 check = selectedBasePos + ofs2 + new FloorIntVector2(dx, dy);
                                            if (check.x >= 0 && check.y >= 0 && check.x < width && check.y < height)
                                            {
                                                TerrainGenTileData tileData = tileDatas[check.x, check.y];
                                                if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers[0] is TerrainGenOccupierNaturalResource)
                                                {
                                                    if ((tileData.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE)
                                                    {
                                                        isValid2 = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A fully valid candidate ends both the direction loop and the attempt
                            // loop.
                            if (isValid2)
                            {
                                hqPositionData.coord = coord;
                                hqPositionData.rotation = dir;
                                isValid = true;
                                break;
                            }
                        }
                    }
                }
                // If every attempt fails, hqPositionData holds the closest-stone fallback, or its
                // default coord and rotation if no candidate got that far.
                Debug.Log("#TERRAINGEN# HQ: coord:" + hqPositionData.coord.ToString() + "rot:" + hqPositionData.rotation.ToString());
                // Clears the occupiers in a 5x5 block around each rotated footprint offset,
                // measured from the stored coord.
                foreach (var ofs in hqOffsets)
                {
                    for (int dx = -2; dx <= 2; dx++)
                    {
                        for (int dy = -2; dy <= 2; dy++)
                        {
                            FloorIntVector2 ofs2 = FloorIntVector2.Rotate(ofs.coord, hqPositionData.rotation.ToRotationInt());
                            FloorIntVector2 coord = hqPositionData.coord + ofs2 + new FloorIntVector2(dx, dy);
                            if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                            {
                                TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                                tileData.ClearOccupiers();
                            }
                        }
                    }
                }
                // also, remove any tiles around hq generaion
                int xRange = 3;
                // Also clears a 7x7 block centred on the stored coord.
                int yRange = 3;
                for (int dx = -xRange; dx <= xRange; dx++)
                {
                    for (int dy = -yRange; dy <= yRange; dy++)
                    {
                        FloorIntVector2 coord = hqPositionData.coord + new FloorIntVector2(dx, dy);
                        if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                        {
                            TerrainGenTileData tileData = tileDatas[coord.x, coord.y];
                            tileData.ClearOccupiers();
                        }
                    }
                }
                // Added whether or not an attempt succeeded.
                settings.players.Add(hqPositionData);
                if (hqPositionData == null)
                {
                    Debug.LogError("#TERRAINGEN# No HQ!");
                }
            }
        }
        // Copies each tile's four corner heights into its land layer; the extra row and column of
        // tileDatas are not copied.
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTile floorTile = tiles[x, y];
                floorTile.OnGameGeneration();
                FloorTileLayer layer = floorTile.landLayer;
                layer.SetTileHeight(tileDatas[x, y].heightData);
                layer.ConfirmUpperHeights(true);
            }
        }
        // Height boundaries for terrain types, in ascending order for each biome; the nonzero
        // heights are offsets above sea level. A biome outside these cases leaves the list empty.
        floorData.layerHeightBoundaries.Clear();
        switch (settings.biomeType)
        {
            case BiomeId.Default:
                {
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Sand, terrainTileBorderType = 0, height = 0 });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Grass, terrainTileBorderType = 0, height = 4 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Meadow, terrainTileBorderType = 0, height = 16 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Rock, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 70 + FloorData.seaLevel });
                    break;
                }
            case BiomeId.Snow:
                {
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Grass, terrainTileBorderType = 0, height = 0 });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 9 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Rock, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Snow, terrainTileBorderType = 1, height = 50 + FloorData.seaLevel });
                    break;
                }
            case BiomeId.Desert:
                {
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Sand, terrainTileBorderType = 0, height = 0 });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Desert2, terrainTileBorderType = 1, height = 4 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Meadow, terrainTileBorderType = 1, height = 13 + FloorData.seaLevel });
                    floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() { terrainId = TerrainId.Desert3, terrainTileBorderType = 1, height = 23 + FloorData.seaLevel });
                    break;
                }
        }
    }

    /// <summary>
    /// Groups dry tiles into land masses and recounts the playable and water tiles. It resets the
    /// shared lists and counters first, so calling it again replaces the previous result. A count
    /// above 0 also resets each scanned tile's landMassId, so the second pass regroups every tile.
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
            for (int x = 1; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    tileDatas[x, y].landMassId = 0;
                }
            }
        }
        // Scans x from 1 and y from 0, below width and height; a dry tile whose landMassId is
        // still 0 starts a new mass with the next id.
        for (int x = 1; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                TerrainGenTileData tileData = tileDatas[x, y];
                // Called on every scanned tile before the sea-level tests below.
                tileData.ProcessLowHeight();
                if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
                {
                    currentLandMassId++;
                    TerrainGenLandMass landMass = new TerrainGenLandMass() { id = currentLandMassId };
                    landMass.AddTile(tileData);
                    // The pathfinder call receives the seed tile and the mass. Only tiles with id
                    // 0 start new masses, so any tile this call stamps with the mass's id is not
                    // used as a seed again.
                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);
                    // Read after the fill, so the count includes every tile added to the mass.
                    totalPlayableTiles = totalPlayableTiles + landMass.playableTiles.Count;
                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }
                // Counted for every scanned tile, whether or not it belongs to a mass.
                if (tileData.IsFullyBelowSeaLevel())
                {
                    totalWaterTiles++;
                }
            }
        }
    }

    /// <summary>
    /// Runs land-group processing on each mass only for the Little and Some water settings; it
    /// works on the masses from the first grouping and returns true in every case.
    /// </summary>
    private bool ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little
            || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
        {
            foreach (var landMass in landMasses)
            {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }
        return true;
    }

    /// <summary>
    /// Turns the occupiers recorded by Generate into game entities, tile by tile. It reads the
    /// tileDatas field, so Generate must already have run on this instance for a floor of the same
    /// size.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        int width = floorData.width;
        int height = floorData.height;
        FloorTile[,] tiles = floorData.tiles;
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTileLayer landTileLayer = tiles[x, y].landLayer;
                // Tiles without occupiers still reach SetOriginalHeights at the end of the loop.
                List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;
                if (occupiers != null)
                {
                    foreach (TerrainGenOccupier occupier in occupiers)
                    {
                        switch (occupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                {
                                    TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = occupier as TerrainGenOccupierNaturalResource;
                                    // Creates the resource and sets its amount, then matches the
                                    // edges of neighbouring tiles to it.
                                    NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, landTileLayer);
                                    naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);
                                    List<FloorTileLayer> nonConnectedTopLandNeighbours = ReusableData.GetLayerList();
                                    // Fills a pooled list with neighbours on the top land layer
                                    // that are not connected to the resource tile; the list goes
                                    // back to the pool through Release below.
                                    naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(nonConnectedTopLandNeighbours);
                                    foreach (FloorTileLayer neighbour in nonConnectedTopLandNeighbours)
                                    {
                                        int[] myEntranceCornerIndices1 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbour.coord - naturalResource.occupierData.mainBaseLayer.coord);
                                        int[] neighbourEntranceCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - neighbour.coord);
                                        // Sets the neighbour's two corners on the shared edge to
                                        // the resource tile's upper corner heights on that edge.
                                        // The indices are crossed, pairing the neighbour's first
                                        // corner with the resource tile's second.
                                        neighbour.SetCoreCornerHeight(neighbourEntranceCornerIndices[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[myEntranceCornerIndices1[1]], true, false);
                                        neighbour.SetCoreCornerHeight(neighbourEntranceCornerIndices[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[myEntranceCornerIndices1[0]], true, false);
                                    }
                                    ReusableData.Release(nonConnectedTopLandNeighbours);
                                    break;
                                }
                            case EntityInfo.Type.FLORA:
                                {
                                    // Mine occupiers come under the FLORA type, so the mine test
                                    // comes before the plain flora test.
                                    if (occupier is TerrainGenOccupierMountainMine)
                                    {
                                        TerrainGenOccupierMountainMine terraainGenOccupierMountainMine = occupier as TerrainGenOccupierMountainMine;
                                        FloorIntVector2 rotation = terraainGenOccupierMountainMine.rotation;
                                        if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landTileLayer, rotation).isSuccess)
                                        {
                                            // Built only if the game accepts the position with the
                                            // stored rotation; the mine is then told which
                                            // resource it holds.
                                            Flora flora = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landTileLayer, rotation, new Vector3(0, 0, -3), 0, 1, terraainGenOccupierMountainMine.color, 1f, default(Color));
                                            (flora as MountainNaturalResourceMine).SetNaturalResource(terraainGenOccupierMountainMine.naturalResourceTypeId);
                                        }
                                    }
                                    else if (occupier is TerrainGenOccupierFlora)
                                    {
                                        TerrainGenOccupierFlora terrainGenOccupierFlora = occupier as TerrainGenOccupierFlora;
                                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
                                        // Plain flora uses the default rotation plus the offsets,
                                        // scale and spin chosen in Generate; positions the game
                                        // rejects are skipped.
                                        if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, landTileLayer, rotation).isSuccess)
                                        {
                                            Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, landTileLayer, rotation, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f, default(Color));
                                        }
                                    }
                                    break;
                                }
                            case EntityInfo.Type.WATER_CONTENT:
                                {
                                    // Every water-content occupier becomes a rock fish on the
                                    // tile's top water layer.
                                    Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[x, y].GetTopWaterLayer());
                                    break;
                                }
                        }
                    }
                }
                // Records the tile's heights after its entities have been created.
                landTileLayer.SetOriginalHeights();
            }
        }
    }

    /// <summary>
    /// This generator does nothing after generation.
    /// </summary>
    public void PostGenerate(Game game)
    {
    }
}
