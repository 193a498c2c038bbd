/*
 * Builds a procedural map for one floor in stages. Corner heights come from three layered Perlin
 * noise octaves seeded by settings.seed. The grid is then split into connected land and water
 * masses, and occupiers (coastal and mountain rocks, fish shoals, deep-sea water content, surface
 * resources, mountain mines, trees, runestones and player start clearings) are recorded in a
 * per-tile TerrainGenTileData grid. Generate runs the stages in a fixed order because each later
 * stage reads the hasRock, occupiers, isFreeReserved flags and mass lists that earlier stages
 * fill. UnityEngine.Random is seeded once, so the output for a seed depends on the exact sequence
 * of random calls. GenerateEntities later turns the recorded occupiers into game objects from the
 * same grid, so it needs Generate to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TerrainGen20 : TerrainGen
{
    /// <summary>
    /// Working grid indexed [x, y], sized (width + 1) by (height + 1) so that the far corner
    /// samples and the +1 neighbour lookups made when marking 2x2 rocks stay inside the array. The
    /// land and water mass lists hold references to these same entries, so a flag set through a
    /// mass is visible here.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;

    /// <summary>
    /// Land masses found by the latest CalculateLandMasses pass. Both the list and the id lookup
    /// are cleared and rebuilt on each pass, and ids start again at 1.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

    /// <summary>
    /// Sum of playableTiles counts over all land masses, plus the same tiles in one flat list. The
    /// natural resource stage uses the sum for weighted mass picks, and runestones pick uniformly
    /// from the list.
    /// </summary>
    private int totalPlayableTiles = 0;
    private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();

    /// <summary>
    /// Water masses from the latest pass. Unlike land ids, currentWaterMassId is not reset between
    /// passes, so water ids keep counting up across both passes.
    /// </summary>
    private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();

    /// <summary>
    /// Per-resource budget. It first holds the surface amount to draw for each resource type, and
    /// is then overwritten with the shaft mine count for each type. The stone check in
    /// GenerateStartingLocations reads it after that overwrite.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Surface amount multiplier per resource, copied from the active map generation spec. Types
    /// not in the spec fall back to 1 where they are used.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

    /// <summary>
    /// Extra shaft mines added to the upper bound of the mine count range. Only STONE and COAL are
    /// given an entry, each with 1.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Spec-driven scale for how densely a surface resource group is drawn. Every codex resource
    /// type is filled with 1 when the spec gives no value.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);


    /// <summary>
    /// Number of water tiles over all water masses. It is used as the water share in fish
    /// allocation, and a value of zero skips deep-sea placement.
    /// </summary>
    private int totalWaterTiles = 0;

    /// <summary>
    /// Rock colour range picked by biome in Generate. Coastal rocks, mountain rocks and mines take
    /// random colours from it.
    /// </summary>
    private ColourRange currentColourRange;

    /// <summary>
    /// Running id counters for new masses. Zero means "unassigned" on a tile, so the first real id
    /// is 1.
    /// </summary>
    private int currentLandMassId = 0;
    private int currentWaterMassId = 0;

    private Game.Mode gameMode;
    int width, height;
    private FloorTile[,] floorTiles;
    private MapGenerationSettings settings;


    /// <summary>
    /// The seed is copied from settings in Generate. It offsets every Perlin sample and seeds both
    /// UnityEngine.Random and the XXHash.
    /// </summary>
    int seed;
    /// <summary>
    /// Separate hash-based generator, reseeded per land mass, so that the first coastal rock run of
    /// a mass depends on the seed and the mass id rather than on earlier random calls.
    /// </summary>
    private XXHash xxHash;

    /// <summary>
    /// Default noise scales. The core value divides sample coordinates, so a larger value gives
    /// smoother, wider hills. Factor2 and factor3 multiply that divisor for the broad and fine
    /// octaves, and their multipliers scale each octave's amplitude relative to heightFactor. A
    /// biome with a positive core scale replaces all five values.
    /// </summary>
    double perlinScaleFactorCore = 30;
    float perlinScaleFactor2 = 2.5f;
    float perlinScaleFactor2Multiplier = 2f;

    float perlinScaleFactor3 = 0.4f;
    float perlinScaleFactor3Multiplier = 0.6f;

    /// <summary>
    /// Entry point. It stores the inputs, applies biome and rock-band settings, allocates the grid
    /// and runs every stage in order, ending with ConfirmHeights, which copies corner heights into
    /// floorData's tiles.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        width = floorData.width;
        height = floorData.height;
        this.gameMode = gameMode;

        floorTiles = floorData.tiles;

        seed = settings.seed;

        // Seeds Unity's global generator. Every later UnityEngine.Random call draws from this one
        // sequence, so adding or moving a random call anywhere changes the maps that existing
        // seeds produce.
        UnityEngine.Random.InitState(seed);

        UnityEngine.Debug.Log($"Seed: {seed}");

        UnityEngine.Debug.Log($"settings.sizeType: {settings.sizeType}");

        UnityEngine.Debug.Log($"settings.biomeType: {settings.biomeType}");
        UnityEngine.Debug.Log($"settings.water: {settings.waterAmountType}");
        UnityEngine.Debug.Log($"settings.fish: {settings.fishAmountType}");

        UnityEngine.Debug.Log($"settings.naturalResourceAmountType: {settings.naturalResourceAmountType}");
        UnityEngine.Debug.Log($"settings.tree: {settings.treeAmountType}");
        UnityEngine.Debug.Log($"settings.coastalRocks: {settings.coastalRocksAmountType}");
        UnityEngine.Debug.Log($"settings.rockHeightBands: {settings.rockHeightBands.Count}");

        // Created before any stage runs. The fish stage calls SetSeed on it per land mass before
        // drawing the first rock run length.
        xxHash = new XXHash(settings.seed);

        // Cleared before refilling so that calling Generate again on the same floor does not stack
        // a second set of biome boundaries.
        floorData.layerHeightBoundaries.Clear();

        // Find returns null when no biome matches settings.biomeType. In that case the boundaries
        // stay empty and the default noise scales remain in use.
        BiomeDataInfo biomeInfo = Game.instance.codex.terrainInfo.biomes.Find((_biome) => { return _biome.biomeId == settings.biomeType; });
        if (biomeInfo != null)
        {
            foreach (var item in biomeInfo.terrainHeightBoundaries)
            {
                TerrainHeightBoundary newHeightBoundary = item;

                // A boundary flagged addSeaHeight is stored relative to sea level and is shifted
                // up by FloorData.seaLevel here. The shifted value is added to the floor list
                // without changing the biome entry.
                if (newHeightBoundary.addSeaHeight)
                {
                    newHeightBoundary.height += FloorData.seaLevel;
                }

                floorData.layerHeightBoundaries.Add(newHeightBoundary);
            }

            // The override is all-or-nothing. A biome with a core scale of 0 or less keeps all
            // five defaults, even if it sets the other factors.
            if (biomeInfo.perlinNoiseScaleFactorCore > 0)
            {
                perlinScaleFactorCore = biomeInfo.perlinNoiseScaleFactorCore;
                perlinScaleFactor2 = biomeInfo.perlinNoiseScaleFactor2;
                perlinScaleFactor2Multiplier = biomeInfo.perlinNoiseScaleFactor2Multiplier;
                perlinScaleFactor3 = biomeInfo.perlinNoiseScaleFactor3;
                perlinScaleFactor3Multiplier = biomeInfo.perlinNoiseScaleFactor3Multiplier;
            }
        }

        // Only the first rock height band is read. mountainMin and mountainMax are static on
        // TerrainGenTileData, so they apply to every tile instance, and 23 to 28 is used when no
        // band is given.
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

        // One extra column and row beyond the floor size hold the last row and column of corner
        // samples.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // The rock colour range depends on biome: snow and desert have their own ranges, and
        // Default shares ROCK_5 with any biome not listed.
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

        // The stages run in dependency order. Terrain builds the masses, coastal and mountain
        // rocks set hasRock, later stages avoid rocks and occupied tiles, starting locations clear
        // space last, and heights are committed at the end.
        GenerateTerrain();

        DecorateTerrainAndGenerateFish();

        GenerateSeaFishingLocations();

        GenerateNaturalResources();

        GenerateTrees();

        GenerateRunestones();

        GenerateStartingLocations();

        ConfirmHeights();
    }

    /// <summary>
    /// Samples noise at every grid vertex, writes each sample into the four tiles that share that
    /// vertex, finds land and water masses twice (once before and once after land-group
    /// processing), runs ProcessLowHeight over the playable range, and finalises each land mass.
    /// </summary>
    private void GenerateTerrain()
    {
        // Base height and amplitude default to 100 and 70. A water amount spec replaces both,
        // which moves the whole terrain up or down relative to sea level.
        int baseHeight = 100;
        float heightFactor = 70;

        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightSpec))
            {
                baseHeight = waterAmountHeightSpec.baseHeight;
                heightFactor = waterAmountHeightSpec.heightRange;
            }
        }

        Debug.LogFormat("baseHeight: {0}", baseHeight);
        Debug.LogFormat("heightFactor: {0}", heightFactor);

        // Every entry, including the extra row and column, gets a four-slot heightData array
        // before sampling, because each sample writes into up to three neighbouring tiles.
        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                tileDatas[x, y] = new TerrainGenTileData()
                {
                    coord = new FloorIntVector2(x, y),
                    heightData = new int[4]
                };
            }
        }

        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                // Main octave: each seed modulus shifts its octave to a different region of the
                // noise field. With the defaults (core 30), neighbouring vertices are 1/30 apart
                // and height lies roughly in 0 to 70.
                double seedValueX = (seed % 10000 + x) / perlinScaleFactorCore;
                double seedValueY = (seed % 10000 + y) / perlinScaleFactorCore;
                int height = Mathf.FloorToInt((Mathf.PerlinNoise((float)seedValueX, (float)seedValueY) * heightFactor));

                // Broad octave centred on zero. With the defaults the divisor is 30 × 2.5 = 75 and
                // the amplitude is 70 × 2 = 140, so subHeight lies roughly between -70 and +70.
                double broadSeedValueX = (seed % 11111 + x) / (perlinScaleFactorCore * perlinScaleFactor2);
                seedValueY = (seed % 11111 + y) / (perlinScaleFactorCore * perlinScaleFactor2);
                int subHeight = Mathf.FloorToInt((Mathf.PerlinNoise((float)broadSeedValueX, (float)seedValueY) - 0.5f) * (heightFactor * perlinScaleFactor2Multiplier));

                // Fine octave centred on zero. With the defaults the divisor is 30 × 0.4 = 12 and
                // the amplitude is 70 × 0.6 = 42, so fineHeight lies roughly between -21 and +21.
                double fineSeedValueX = (seed % 9999 + x) / (perlinScaleFactorCore * perlinScaleFactor3);
                double fineSeedValueY = (seed % 9999 + y) / (perlinScaleFactorCore * perlinScaleFactor3);
                int fineHeight = Mathf.FloorToInt((Mathf.PerlinNoise((float)fineSeedValueX, (float)fineSeedValueY) - 0.5f) * (heightFactor * perlinScaleFactor3Multiplier));

                int finalHeight = baseHeight + height + fineHeight + subHeight;

                int seaLevel = FloorData.seaLevel;
                int minMountainHeight = 130;
                int normalMountainHeight = 60;

                // Land above sea level is stretched linearly: a height at seaLevel stays put,
                // seaLevel + 60 maps to 130, and seaLevel + 30 lands halfway between seaLevel and
                // 130. Heights at or below sea are left alone.
                if (finalHeight > seaLevel)
                {
                    float t = (finalHeight - seaLevel) / (float)normalMountainHeight;
                    finalHeight = Mathf.FloorToInt(seaLevel + (minMountainHeight - seaLevel) * t);
                }

                // Peaks are then steepened by adding three times the excess over 115. For example,
                // 120 becomes 120 + 15 = 135, which lifts high ground clear of the 94 to 115 band
                // used for resources and trees.
                if (finalHeight > 115)
                {
                    finalHeight += Mathf.FloorToInt((finalHeight - 115) * 3f);
                }

                // Each sample is a shared vertex: corner 2 of tile (x, y), corner 3 of (x-1, y),
                // corner 0 of (x, y-1) and corner 1 of (x-1, y-1). After the loop every tile with
                // x < width and y < height has all four corners set. Tiles in the extra row and
                // column get only some of them.
                tileDatas[x, y].heightData[2] = finalHeight;

                if (x > 0)
                {
                    tileDatas[x - 1, y].heightData[3] = finalHeight;
                }

                if (y > 0)
                {
                    tileDatas[x, y - 1].heightData[0] = finalHeight;
                }

                if (x > 0 && y > 0)
                {
                    tileDatas[x - 1, y - 1].heightData[1] = finalHeight;
                }
            }
        }

        // The first pass (argument 0) labels masses on freshly allocated tiles. The second pass
        // (argument 1) zeroes the ids first, so that masses are rebuilt after
        // ProcessLandMassLandGroups may have changed tiles.
        CalculateLandMasses(0);

        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Runs over x from 1 to width-1 and y from 0 to height-1, the same range the mass passes
        // cover. Column 0 and the extra row and column are not processed.
        for (int x = 1; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tileDatas[x, y].ProcessLowHeight();
            }
        }

        int totalShoreTiles = 0;
        // Finalise is called on each land mass only after the second pass, when its tile lists are
        // complete.
        foreach (var landMass in landMasses)
        {
            totalShoreTiles += landMass.shoreTiles.Count;

            landMass.Finalise();
        }
    }

    /// <summary>
    /// For each land mass with enough shoreline, walks the shore tiles and alternates between runs
    /// of 2x2 coastal rocks and open runs where fish shoals may start. Afterwards every mountain
    /// tile of each mass is turned into rock.
    /// </summary>
    private void DecorateTerrainAndGenerateFish()
    {
        // Share of the floor area that is water, for example 0.25 when a quarter of width × height
        // is water. It divides the shoreline when scaling the fish budget below.
        float waterAmount = totalWaterTiles / (float)(width * height);

        // A default spec is used when the active spec has no entry for the chosen fish amount, so
        // the loop reads that default's shoreLimit and ranges.
        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        foreach (var landMass in landMasses)
        {
            // Masses whose shore tile count does not exceed shoreLimit get neither coastal rocks
            // nor fish, but still get mountain rocks below.
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
            {
                // Run lengths are scaled by shoreline size and clamped to 1 to 5. For example, 300
                // shore tiles × 0.01 gives 3, and 40 × 0.01 rounds to 0, which is raised to 1.
                int multiplier = Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);

                if (multiplier > 5)
                {
                    multiplier = 5;
                }

                if (multiplier < 1)
                {
                    multiplier = 1;
                }

                // The integer form of Random.Range excludes the maximum, so the base allocation
                // lies from the minimum up to one below the maximum.
                int fishAllocationAmount = UnityEngine.Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);

                // The allocation is multiplied by the whole number of times 80 × waterAmount fits
                // into the shore count. For example, 400 shore tiles with half the map water gives
                // 400 / 40 = 10. A ratio below 1 floors to 0 and removes all shoals for this mass.
                fishAllocationAmount = Mathf.FloorToInt(fishAllocationAmount * Mathf.FloorToInt(landMass.shoreTiles.Count / (80 * waterAmount)));

                // Reseeding with seed + id ties the first run length to this particular mass.
                xxHash.SetSeed(seed + landMass.id);

                int index = int.MaxValue;

                int rocksStartMinAmount = 20;
                int rocksStartMaxAmount = 30;

                int rocksOnMinAmount = 20;
                int rocksOnMaxAmount = 50;

                int rocksOffMinAmount = 15;
                int rocksOffMaxAmount = 40;

                // When a coastal rocks spec exists for the chosen setting, it replaces these run
                // length bounds.
                if (CoreManager.instance.activeMapGenerationSpec?.coastalRocksAmountTypeDict != null)
                {
                    if (CoreManager.instance.activeMapGenerationSpec.coastalRocksAmountTypeDict.TryGetValue(settings.coastalRocksAmountType, out MapGenerationSpec.CoastalRocksAmountTypeSpec coastalRocksAmountTypeSpec))
                    {
                        rocksStartMinAmount = coastalRocksAmountTypeSpec.rocksStartMinAmount;
                        rocksStartMaxAmount = coastalRocksAmountTypeSpec.rocksStartMaxAmount;

                        rocksOnMinAmount = coastalRocksAmountTypeSpec.rocksOnMinAmount;
                        rocksOnMaxAmount = coastalRocksAmountTypeSpec.rocksOnMaxAmount;

                        rocksOffMinAmount = coastalRocksAmountTypeSpec.rocksStartMaxAmount;
                        rocksOffMaxAmount = coastalRocksAmountTypeSpec.rocksOffMaxAmount;
                    }
                }

                // The first run length is scaled by the multiplier. With the defaults and a
                // multiplier of 3, it falls between 60 and 90 shore tiles.
                index = xxHash.Range(rocksStartMinAmount * multiplier, rocksStartMaxAmount * multiplier);

                // Position within the current open run at which the next shoal is drawn. With the
                // starting value 0, no shoal is drawn until a switch to an open run sets it,
                // because count is already 1 at the first check.
                int shoalStartIndex = 0;

                int fishAmount = 0;

                int count = 0;

                // The coastline starts with a rock run unless the rocks setting is None, in which
                // case it starts with an open run.
                bool hasRocks = settings.coastalRocksAmountType != MapGenerationSettings.CoastalRocksAmountType.None;

                // Walks the shore list from its last entry to its first. count measures progress
                // inside the current run and index counts down the tiles left before the run
                // switches.
                for (int i = landMass.shoreTiles.Count; i-- > 0;)
                {
                    count++;

                    if (hasRocks)
                    {
                        var shore = landMass.shoreTiles[i];

                        // A rock covers a 2x2 block, so the tile and its +x, +y and diagonal
                        // neighbours are flagged. The +1 indexing relies on the extra row and
                        // column in tileDatas.
                        shore.hasRock = true;
                        tileDatas[shore.coord.x + 1, shore.coord.y].hasRock = true;
                        tileDatas[shore.coord.x, shore.coord.y + 1].hasRock = true;
                        tileDatas[shore.coord.x + 1, shore.coord.y + 1].hasRock = true;

                        // The rock mesh is sunk by a random 20 to 30 units, spun randomly and
                        // tinted from the biome colour range.
                        shore.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f), subRotation = UnityEngine.Random.Range(0.0f, 360.0f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange) });
                    }
                    else
                    {
                        if (shoalStartIndex == count)
                        {
                            // Draws one shoal of fishAmount. The allocation is passed by reference
                            // so that the call can spend the mass's remaining fish budget.
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, fishAmount, ref fishAllocationAmount, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH);

                            // Moves the trigger further along this open run, so that several
                            // shoals can start within one run.
                            shoalStartIndex += UnityEngine.Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
                        }
                    }

                    // When the countdown reaches zero the run flips between rock and open, count
                    // restarts, and a new length is drawn from the matching range scaled by the
                    // multiplier.
                    index--;

                    if (index == 0)
                    {
                        count = 0;

                        hasRocks = !hasRocks;

                        if (hasRocks)
                        {
                            index = UnityEngine.Random.Range(rocksOnMinAmount * multiplier, rocksOnMaxAmount * multiplier);
                        }
                        else
                        {
                            index = UnityEngine.Random.Range(rocksOffMinAmount * multiplier, rocksOffMaxAmount * multiplier);

                            // A shoal size and start position are chosen only while budget
                            // remains. Otherwise the open run just leaves shore bare.
                            if (fishAllocationAmount > 0)
                            {
                                fishAmount = UnityEngine.Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);

                                int startMin = 6; // Should be large enough so that the whole shoal is not circling a rock
                                // The start must fit both in the new run and in the i shore tiles
                                // left to walk. For example, index 50 with i 30 gives startMax 24,
                                // so the start is drawn from 6 up to 6 + round(18 ×
                                // shoalStartOffsetMultiplier).
                                int startMax = Mathf.Min(index, i) - startMin;

                                if (startMin < startMax)
                                {
                                    shoalStartIndex = UnityEngine.Random.Range(startMin, startMin + Mathf.RoundToInt((startMax - startMin) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                }
                                else
                                {
                                    // When the run or remaining shoreline is no longer than 12
                                    // tiles, this open run gets a shoal size of zero.
                                    fishAmount = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Mountain tiles of every land mass become 2x2 rocks with the same tall mountain flora
            // as coastal rocks, independent of shore size or rock settings.
            foreach (var mountainTile in landMass.mountainTiles)
            {
                mountainTile.hasRock = true;

                mountainTile.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f), subRotation = UnityEngine.Random.Range(0.0f, 360.0f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)});

                tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
                tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
                tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Places deep-sea water content (such as fishing spots) into water masses, weighted by each
    /// mass's deep-sea area. Placements are kept apart from other occupied tiles.
    /// </summary>
    private void GenerateSeaFishingLocations()
    {
        // The whole stage is skipped unless the codex has an available Fishing_Station building,
        // so maps for setups without it get no deep-sea content.
        bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists((buildingInfo) => { return buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable; });

        Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

        if (!hasFishingStation)
        {
            return;
        }

        if (totalWaterTiles == 0)
        {
            return;
        }

        List<TerrainGenWaterContentSpec> waterContentSpecs = new List<TerrainGenWaterContentSpec>();

        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        // Each entry in the spec becomes a target count for one content type, drawn between that
        // entry's min and max.
        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
        {
            foreach (var deepSeaWaterContentMinMax in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
            {
                waterContentSpecs.Add(new TerrainGenWaterContentSpec() { waterContentTypeId = deepSeaWaterContentMinMax.Key, amount = UnityEngine.Random.Range(deepSeaWaterContentMinMax.Value.min, deepSeaWaterContentMinMax.Value.max) });
            }
        }

        if (waterContentSpecs.Count == 0)
        {
            return;
        }

        List<TerrainGenWaterMassWeighting> waterMassWeightings = new List<TerrainGenWaterMassWeighting>();

        foreach (var waterMass in waterMasses)
        {
            // Only water masses with at least 10 deep-sea tiles take part, each weighted by its
            // deep-sea tile count. A mass with 40 such tiles is picked four times as often as one
            // with 10.
            if (waterMass.deepSeaTiles.Count >= 10)
            {
                waterMassWeightings.Add(new TerrainGenWaterMassWeighting() { waterMass = waterMass, weighting = waterMass.deepSeaTiles.Count });
            }
        }

        if (waterMassWeightings.Count == 0)
        {
            return;
        }

        foreach (var specItem in waterContentSpecs)
        {
            WaterContentInfo waterContentInfo = specItem.waterContentTypeId.ToInfo();

            // Each content type gets up to 30 placement rounds. Each round picks a water mass by
            // weight and tries up to 30 random tiles in it, and places at most one item, so no
            // more than 30 of a type are placed.
            int infinityLoop = 30;

            while (specItem.amount > 0 && infinityLoop-- > 0)
            {
                var waterMassWeighting = CustomEnumExt.GetWeightingEntry(waterMassWeightings);

                int seaInfinityLoop = 30;

                while (seaInfinityLoop-- > 0)
                {
                    int tileIndex = UnityEngine.Random.Range(0, waterMassWeighting.waterMass.deepSeaTiles.Count);

                    var tileData = waterMassWeighting.waterMass.deepSeaTiles[tileIndex];

                    // Tiles that already hold anything, including sub occupiers from earlier
                    // placements, are skipped.
                    if (tileData.occupiers != null && tileData.occupiers.Count > 0)
                    {
                        continue;
                    }

                    bool isProtected = false;

                    // Spacing rule: a tile is rejected if any tile 2 or 4 steps away in any
                    // direction is occupied. TryGetTileData returns false outside the floor, so
                    // the edges do not count as blocked.
                    foreach (var direction in FloorIntVector2.allDirections)
                    {
                        FloorIntVector2 forwardCoord = tileData.coord + (direction * 2);

                        if (TryGetTileData(forwardCoord, out TerrainGenTileData forwardTileData))
                        {
                            if (forwardTileData.occupiers != null && forwardTileData.occupiers.Count > 0)
                            {
                                isProtected = true;
                                break;
                            }
                        }

                        forwardCoord = tileData.coord + (direction * 4);

                        if (TryGetTileData(forwardCoord, out forwardTileData))
                        {
                            if (forwardTileData.occupiers != null && forwardTileData.occupiers.Count > 0)
                            {
                                isProtected = true;
                                break;
                            }
                        }
                    }

                    if (!isProtected)
                    {
                        FloorIntVector2 rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];

                        var waterContentOccupier = new TerrainGenOccupierWaterContent { coord = tileData.coord, rotation = rotation, waterContentTypeId = specItem.waterContentTypeId };

                        bool isValid = true;

                        // Every rotated footprint tile must lie inside width by height before
                        // anything is written.
                        foreach (var baseOffset in waterContentInfo.baseOffsets)
                        {
                            FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
                            FloorIntVector2 waterContentCoord = tileData.coord + rotatedOffset;

                            if (waterContentCoord.x < 0 || waterContentCoord.x >= width || waterContentCoord.y < 0 || waterContentCoord.y >= height)
                            {
                                isValid = false;
                                break;
                            }
                        }

                        if (isValid)
                        {
                            // The root occupier on the picked tile carries the type and rotation.
                            // Each footprint tile gets a sub occupier, so later stages see the
                            // whole footprint as occupied.
                            tileData.AddOccupier(waterContentOccupier);

                            foreach (var baseOffset in waterContentInfo.baseOffsets)
                            {
                                FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
                                FloorIntVector2 waterContentCoord = tileData.coord + rotatedOffset;

                                tileDatas[waterContentCoord.x, waterContentCoord.y].AddOccupier(new TerrainGenOccupierSubOccupier());
                            }

                            specItem.amount--;

                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs in two phases. First it spends a per-type surface budget by drawing resource groups on
    /// randomly weighted land masses. Then it overwrites the budgets with shaft mine counts and
    /// searches for 3x3 mountain mine sites, each with a clear area kept free of later mines.
    /// </summary>
    private void GenerateNaturalResources()
    {
        // Surface budget range per resource. Few, Medium and Plenty set their own ranges, and any
        // other amount type keeps 200 to 350.
        int surfaceMinimumResourceAmount = 200;
        int surfaceMaximumResourceAmount = 350;

        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                surfaceMinimumResourceAmount = 100;
                surfaceMaximumResourceAmount = 180;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                surfaceMinimumResourceAmount = 150;
                surfaceMaximumResourceAmount = 250;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                surfaceMinimumResourceAmount = 350;
                surfaceMaximumResourceAmount = 500;
                break;
        }

        // With no land, neither phase runs and the budget dictionary stays empty.
        if (landMasses.Count == 0)
        {
            return;
        }

        if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
        {
            foreach (var item in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict)
            {
                naturalResourceMultiplierDict[item.Key] = item.Value.surfaceMultiplier;
                naturalResourceSurfaceDensityMultiplierDict[item.Key] = item.Value.surfaceDensityMultiplier;
            }
        }

        // Every codex resource type gets a budget. For example, Medium (150 to 250) with a surface
        // multiplier of 1.2 draws from Range(180, 300), so 180 to 299.
        foreach (var item in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            float multiplier = 1;

            if (naturalResourceMultiplierDict.TryGetValue(item, out float multiplierValue))
            {
                multiplier = multiplierValue;
            }

            if (!naturalResourceSurfaceDensityMultiplierDict.ContainsKey(item))
            {
                naturalResourceSurfaceDensityMultiplierDict[item] = 1;
            }

            naturalResourceAmountDict[item] = UnityEngine.Random.Range(Mathf.FloorToInt(surfaceMinimumResourceAmount * multiplier), Mathf.FloorToInt(surfaceMaximumResourceAmount * multiplier));
        }

        foreach (var item in naturalResourceAmountDict)
        {
            int currentAmount = item.Value;

            // Each resource type gets at most 100 attempts, whether or not its budget is spent.
            int tempCount = 100; //Limit = 100 Mines per natural resource type

            while (currentAmount > 0 && tempCount-- > 0)
            {
                // Weighted land mass pick over cumulative playable counts. With masses of 100 and
                // 300 playable tiles, indices 0 to 99 select the first and 100 to 399 the second.
                // If the total is zero, no mass matches and the attempt is spent.
                int randomIndex = UnityEngine.Random.Range(0, totalPlayableTiles);

                TerrainGenLandMass bestMass = null;
                int workingIndex = 0;

                foreach (TerrainGenLandMass mass in landMasses)
                {
                    workingIndex += mass.totalPlayableTiles;

                    if (randomIndex < workingIndex)
                    {
                        bestMass = mass;
                        break;
                    }
                }

                // Masses with 30 or fewer land tiles get no surface resources.
                if (bestMass != null && bestMass.landTiles.Count > 30)
                {
                    // Group size is a random 20 to 79 scaled by the density multiplier, then
                    // multiplied by ceil(min(4, land tiles / 200)). For example, 450 land tiles
                    // gives ceil(2.25) = 3, so a draw of 50 becomes 150, capped at what remains of
                    // the budget.
                    int densityFactor = Mathf.FloorToInt(UnityEngine.Random.Range(20, 80) * naturalResourceSurfaceDensityMultiplierDict[item.Key]);

                    int maxAmount = Mathf.CeilToInt(Mathf.Min(4, bestMass.landTiles.Count / 200.0f));
                    densityFactor *= maxAmount;

                    if (densityFactor > currentAmount)
                    {
                        densityFactor = currentAmount;
                    }

                    TerrainGenTileData startTileData = null;

                    bool pass = false;

                    int infinityLoop = 20;

                    // Up to 20 random playable tiles are tried for an empty one whose corners are
                    // all above 94 but not all above 115.
                    while (!pass && infinityLoop-- > 0)
                    {
                        startTileData = bestMass.playableTiles[UnityEngine.Random.Range(0, bestMass.playableTiles.Count)];

                        if (startTileData.occupiers == null)
                        {
                            if (startTileData.IsAllAboveHeight(94) && !startTileData.IsAllAboveHeight(115))
                            {
                                pass = true;
                            }
                        }
                    }

                    if (startTileData != null)
                    {
                        var currentNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup() { naturalResourceTypeId = item.Key, amount = 0, naturalResources = new List<TerrainGenOccupierNaturalResource>() };

                        // Draws a group of up to densityFactor from the start tile. currentAmount
                        // is passed by reference, so the budget drops by what is actually placed.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, currentNaturalResourceGroup, densityFactor, ref currentAmount, bestMass, tileDatas, startTileData);

                        // Groups that placed nothing are dropped. Non-empty ones are completed and
                        // recorded on the land mass, which is where GenerateStartingLocations
                        // later finds stone group centres.
                        if (currentNaturalResourceGroup.amount > 0)
                        {
                            currentNaturalResourceGroup.Complete();

                            bestMass.AddNaturalResourceGroup(currentNaturalResourceGroup);
                        }
                    }
                }
            }
        }

        // Base shaft mine counts: Few 1, Medium 2, Plenty 3 to 4. Any other amount type gives 0.
        int surfaceMinimumMineCount = 0;
        int surfaceMaximumMineCount = 0;

        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                surfaceMinimumMineCount = 1;
                surfaceMaximumMineCount = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                surfaceMinimumMineCount = 2;
                surfaceMaximumMineCount = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                surfaceMinimumMineCount = 3;
                surfaceMaximumMineCount = 4;
                break;
        }

        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        foreach (var item in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            naturalResourceExtraMountainMineCountDict.TryGetValue(item, out int extraMaximumMineCount);

            float shaftMultiplier = 1;

            if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
            {
                if (CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(item, out MapGenerationSpec.NaturalResourceSpec naturalResourceSpec))
                {
                    shaftMultiplier = naturalResourceSpec.shaftMultiplier;
                }
            }

            // Overwrites each budget with a mine count from Range(round(min × shaft), round((max +
            // extra) × shaft)), whose upper bound is excluded. For Medium stone with a shaft
            // multiplier of 1 that is Range(2, 3) = 2, and for Plenty stone it is Range(3, 5), so
            // 3 or 4.
            naturalResourceAmountDict[item] = UnityEngine.Random.Range(Mathf.RoundToInt(surfaceMinimumMineCount * shaftMultiplier), Mathf.RoundToInt((surfaceMaximumMineCount + extraMaximumMineCount) * shaftMultiplier));
        }

        var mountainNatResMineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        //Start offsets

        List<FloorIntVector2> topMineOffsets = new List<FloorIntVector2>() { new FloorIntVector2(0, 1), new FloorIntVector2(-1, 1), new FloorIntVector2(1, 1), new FloorIntVector2(0, 2), new FloorIntVector2(-1, 2), new FloorIntVector2(1, 2) };
        // Offset sets in the mine's unrotated frame, all rotated with it. The top set (rows +1 and
        // +2) is refilled with mountain rock after placement. The bottom set (rows -2 to -4) must
        // be dry, rock-free and unreserved, and is then reserved and cleared. The side set (column
        // -3, or +3 when mirrored) must be dry and free of rock and mines.
        List<FloorIntVector2> bottomMineOffsets = new List<FloorIntVector2>() { new FloorIntVector2(0, -2), new FloorIntVector2(-1, -2), new FloorIntVector2(-2, -2), new FloorIntVector2(1, -2), new FloorIntVector2(2, -2), new FloorIntVector2(0, -3), new FloorIntVector2(-2, -3), new FloorIntVector2(-1, -3), new FloorIntVector2(1, -3), new FloorIntVector2(2, -3), new FloorIntVector2(0, -4), new FloorIntVector2(-1, -4), new FloorIntVector2(1, -4) };
        List<FloorIntVector2> sideOffsets = new List<FloorIntVector2>() { new FloorIntVector2(-3, -1), new FloorIntVector2(-3, -2), new FloorIntVector2(-3, -3), new FloorIntVector2(-3, -4) };

        //Start Shaft Locations

        List<BuildingBaseOffset> mountainBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        // Each resource type tries to place its mine count, with up to 100 attempts in total.
        foreach (var item in naturalResourceAmountDict)
        {
            int currentAmount = item.Value;

            int tempCount = 100;

            var currentNaturalResource = item.Key;

            while (currentAmount > 0 && tempCount-- > 0)
            {
                // Unlike the surface phase, the land mass is picked uniformly here, not weighted
                // by size.
                int landMassIndex = UnityEngine.Random.Range(0, landMasses.Count);

                var landMass = landMasses[landMassIndex];

                // Larger masses are required for each shaft mine already on the mass. With two
                // entries in shaftMineDict a mass needs more than 80 + 120 = 200 land tiles.
                int zz = 80;

                if (landMass.shaftMineDict != null)
                {
                    zz += landMass.shaftMineDict.Count * 60;
                }

                if (landMass.landTiles.Count > zz)
                {

                    bool pass = false;

                    int tempCount2 = 20;

                    // Up to 20 site searches per attempt. A search ends early as soon as one
                    // anchor passes every check.
                    while (!pass && tempCount2-- > 0)
                    {
                        TerrainGenTileData spawnTileData = null;
                        FloorIntVector2 startRotation = FloorIntVector2.DEFAULT_ROTATION;

                        // On a coin flip, or when the mass has no mountains, the site is a random
                        // playable tile with up to 11 tries for an empty one, and the facing is
                        // one of the direction entries.
                        if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
                        {
                            int tempCount3 = 10;
                            do
                            {
                                spawnTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                                if (spawnTileData.occupiers == null)
                                {
                                    break;
                                }

                            } while (tempCount3-- > 0);

                            startRotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        }
                        else
                        {
                            // Otherwise a mountain tile seeds the site. Very high tiles (all
                            // corners above 113) use up the search, and the mine faces the first
                            // direction whose tile 2 steps out lies in the 93 to 115 band without
                            // rock. That tile becomes the spawn point.
                            var mountainTileData = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];

                            if (mountainTileData.IsAllAboveHeight(113))
                            {
                                continue;
                            }

                            foreach (var rotationItem in FloorIntVector2.directions)
                            {
                                FloorIntVector2 forwardCoord = mountainTileData.coord + (rotationItem * 2);

                                if (forwardCoord.x >= 0 && forwardCoord.y >= 0 && forwardCoord.x < width && forwardCoord.y < height)
                                {
                                    var forwardTileData = tileDatas[forwardCoord.x, forwardCoord.y];

                                    if (forwardTileData.IsAllAboveHeight(93) && !forwardTileData.IsAllAboveHeight(115) && !forwardTileData.hasRock)
                                    {
                                        startRotation = rotationItem;

                                        spawnTileData = tileDatas[forwardCoord.x, forwardCoord.y];

                                        break;
                                    }
                                }
                            }
                        }

                        if (spawnTileData != null)
                        {
                            // Tries the 3x3 block around the spawn tile as anchor, from (+1, +1)
                            // down to (-1, -1). The first anchor that passes all checks is used.
                            // An out-of-bounds anchor stops only the current column of candidates.
                            for (int vX = 1; vX >= -1; vX--)
                            {
                                for (int vY = 1; vY >= -1; vY--)
                                {
                                    FloorIntVector2 startCoord = new FloorIntVector2(spawnTileData.coord.x + vX, spawnTileData.coord.y + vY);

                                    if (startCoord.x < 0 || startCoord.y < 0 || startCoord.x >= width || startCoord.y >= height)
                                    {
                                        pass = false;
                                        break;
                                    }

                                    TerrainGenTileData startTileData = tileDatas[startCoord.x, startCoord.y];

                                    // The tile two steps ahead of the anchor must be inside the
                                    // floor and free of rock.
                                    FloorIntVector2 forwardCoord = startTileData.coord + (startRotation * 2);

                                    if (forwardCoord.x < 0 || forwardCoord.y < 0 || forwardCoord.x >= width || forwardCoord.y >= height)
                                    {
                                        pass = false;
                                        break;
                                    }

                                    if (tileDatas[forwardCoord.x, forwardCoord.y].hasRock)
                                    {
                                        pass = false;
                                        break;
                                    }

                                    pass = true;

                                    // Each rotated footprint tile must be inside the floor,
                                    // unoccupied, not part of another mine, not below sea level
                                    // and not in another mine's reserved area.
                                    foreach (var baseOffset in mountainNatResMineInfo.baseOffsets)
                                    {
                                        FloorIntVector2 baseOffsetRotated = FloorIntVector2.Rotate(baseOffset.coord, startRotation.ToRotationInt());
                                        FloorIntVector2 buildingTileCoord = startTileData.coord + baseOffsetRotated;

                                        if (buildingTileCoord.x < 0 || buildingTileCoord.y < 0 || buildingTileCoord.x >= width || buildingTileCoord.y >= height)
                                        {
                                            pass = false;
                                            break;
                                        }

                                        TerrainGenTileData buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                                        if (buildingTileData.occupiers != null)
                                        {
                                            pass = false;
                                            break;
                                        }

                                        if (buildingTileData.hasMountainMine)
                                        {
                                            pass = false;
                                            break;
                                        }

                                        if (buildingTileData.IsBelowSeaLevel())
                                        {
                                            pass = false;
                                            break;
                                        }

                                        if (buildingTileData.isFreeReserved)
                                        {
                                            pass = false;
                                            break;
                                        }
                                    }

                                    // Bottom offsets, rotated, must be inside the floor, dry,
                                    // rock-free, free of mines and not reserved by an earlier
                                    // mine.
                                    if (pass)
                                    {
                                        foreach (FloorIntVector2 _topMineOffset in bottomMineOffsets)
                                        {
                                            FloorIntVector2 topMineOffset = FloorIntVector2.Rotate(_topMineOffset, startRotation.ToRotationInt());

                                            FloorIntVector2 mineCoord = startTileData.coord + topMineOffset;

                                            if (mineCoord.x < 0 || mineCoord.y < 0 || mineCoord.x >= width || mineCoord.y >= height)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            TerrainGenTileData mineTileData = tileDatas[mineCoord.x, mineCoord.y];

                                            if (mineTileData.IsBelowSeaLevel())
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (mineTileData.hasRock)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (mineTileData.hasMountainMine)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (mineTileData.isFreeReserved)
                                            {
                                                pass = false;
                                                break;
                                            }
                                        }
                                    }

                                    // The side strip is checked on one side first. If any tile
                                    // fails, the same strip mirrored across x is tried, and the
                                    // site passes if either side is clear.
                                    if (pass)
                                    {
                                        foreach (FloorIntVector2 _sideOffset in sideOffsets)
                                        {
                                            FloorIntVector2 sideOffset = FloorIntVector2.Rotate(_sideOffset, startRotation.ToRotationInt());

                                            FloorIntVector2 mineCoord = startTileData.coord + sideOffset;

                                            if (mineCoord.x < 0 || mineCoord.y < 0 || mineCoord.x >= width || mineCoord.y >= height)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            TerrainGenTileData mineTileData = tileDatas[mineCoord.x, mineCoord.y];

                                            if (mineTileData.IsBelowSeaLevel())
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (mineTileData.hasRock)
                                            {
                                                pass = false;
                                                break;
                                            }

                                            if (mineTileData.hasMountainMine)
                                            {
                                                pass = false;
                                                break;
                                            }
                                        }

                                        if (!pass)
                                        {
                                            pass = true;

                                            foreach (FloorIntVector2 _sideOffset in sideOffsets)
                                            {
                                                FloorIntVector2 mirroredOffset = _sideOffset;
                                                mirroredOffset.x = -mirroredOffset.x;

                                                FloorIntVector2 sideOffset = FloorIntVector2.Rotate(mirroredOffset, startRotation.ToRotationInt());

                                                FloorIntVector2 mineCoord = startTileData.coord + sideOffset;

                                                if (mineCoord.x < 0 || mineCoord.y < 0 || mineCoord.x >= width || mineCoord.y >= height)
                                                {
                                                    pass = false;
                                                    break;
                                                }

                                                TerrainGenTileData mineTileData = tileDatas[mineCoord.x, mineCoord.y];

                                                if (mineTileData.IsBelowSeaLevel())
                                                {
                                                    pass = false;
                                                    break;
                                                }

                                                if (mineTileData.hasRock)
                                                {
                                                    pass = false;
                                                    break;
                                                }

                                                if (mineTileData.hasMountainMine)
                                                {
                                                    pass = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Placement. The anchor gets the mine occupier with its facing
                                    // and colour, and each footprint tile gets a sub occupier and
                                    // the hasMountainMine flag, which blocks any later mine from
                                    // overlapping it.
                                    if (pass)
                                    {
                                        startTileData.AddOccupier(new TerrainGenOccupierMountainMine() { naturalResourceTypeId = item.Key, coord = startTileData.coord, rotation = startRotation, color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange) });

                                        foreach (var baseOffset in mountainNatResMineInfo.baseOffsets)
                                        {
                                            FloorIntVector2 buildingOffset = FloorIntVector2.Rotate(baseOffset.coord, startRotation.ToRotationInt());

                                            FloorIntVector2 buildingTileCoord = startTileData.coord + buildingOffset;

                                            var buildingTileData = tileDatas[buildingTileCoord.x, buildingTileCoord.y];

                                            buildingTileData.AddOccupier(new TerrainGenOccupierSubOccupier());

                                            buildingTileData.hasMountainMine = true;
                                        }

                                        // Bottom tiles are marked isFreeReserved so that later
                                        // mine footprints, bottom areas and top rocks avoid them.
                                        foreach (FloorIntVector2 _isFreeOffset in bottomMineOffsets)
                                        {
                                            FloorIntVector2 isFreeOffset = FloorIntVector2.Rotate(_isFreeOffset, startRotation.ToRotationInt());

                                            FloorIntVector2 isFreeCoord = startTileData.coord + isFreeOffset;

                                            if (isFreeCoord.x >= 0 && isFreeCoord.y >= 0 && isFreeCoord.x < width && isFreeCoord.y < height)
                                            {
                                                var isFreeTileData = tileDatas[isFreeCoord.x, isFreeCoord.y];

                                                isFreeTileData.isFreeReserved = true;
                                            }
                                        }

                                        currentAmount--;

                                        // Top tiles are emptied and refilled with tall mountain
                                        // rock unless that rock's 2x2 base touches a natural
                                        // resource, leaves the floor or reaches a reserved tile.
                                        foreach (FloorIntVector2 _topMineOffset in topMineOffsets)
                                        {
                                            FloorIntVector2 topMineOffset = FloorIntVector2.Rotate(_topMineOffset, startRotation.ToRotationInt());

                                            FloorIntVector2 mineCoord = startTileData.coord + topMineOffset;

                                            if (mineCoord.x >= 0 && mineCoord.y >= 0 && mineCoord.x < width && mineCoord.y < height)
                                            {
                                                var mineTileData = tileDatas[mineCoord.x, mineCoord.y];

                                                mineTileData.occupiers = null;

                                                bool isValid = true;

                                                foreach (var _mineBaseOffset in mountainBaseOffsets)
                                                {
                                                    var mineBaseOffset = new FloorIntVector2(mineCoord.x + _mineBaseOffset.coord.x, mineCoord.y + _mineBaseOffset.coord.y);

                                                    if (tileDatas[mineBaseOffset.x, mineBaseOffset.y].occupiers != null)
                                                    {
                                                        foreach (var ocupier in tileDatas[mineBaseOffset.x, mineBaseOffset.y].occupiers)
                                                        {
                                                            if (ocupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                            {
                                                                isValid = false;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (mineBaseOffset.x < 0 || mineBaseOffset.y < 0 || mineBaseOffset.x >= width || mineBaseOffset.y >= height)
                                                    {
                                                        isValid = false;
                                                        break;
                                                    }

                                                    if (tileDatas[mineBaseOffset.x, mineBaseOffset.y].isFreeReserved)
                                                    {
                                                        isValid = false;
                                                        break;
                                                    }
                                                }

                                                if (isValid)
                                                {
                                                    mineTileData.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f), subRotation = UnityEngine.Random.Range(0.0f, 360.0f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange), });
                                                }
                                            }
                                        }

                                        // Records the mine on the land mass. This adds to
                                        // shaftMineDict, which raises the land-size requirement
                                        // for later mines on the same mass.
                                        landMass.AddShaftMine(item.Key);

                                        // No bounds test is needed here because the earlier
                                        // bottom-offset check rejected any anchor whose rotated
                                        // bottom tiles fall outside the grid. Clearing them
                                        // removes trees or resources already drawn there.
                                        foreach (FloorIntVector2 _bottomMineOffset in bottomMineOffsets)
                                        {
                                            FloorIntVector2 bottomMineOffset = FloorIntVector2.Rotate(_bottomMineOffset, startRotation.ToRotationInt());

                                            FloorIntVector2 mineCoord = startTileData.coord + bottomMineOffset;

                                            var mineTileData = tileDatas[mineCoord.x, mineCoord.y];

                                            mineTileData.occupiers = null;
                                        }

                                        break;
                                    }
                                }

                                if (pass)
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

    /// <summary>
    /// Grows forest patches on each land mass with more than 50 playable tiles. The budget is a
    /// biome- and setting-dependent fraction of the mass's playable tiles, and Perlin noise thins
    /// each patch.
    /// </summary>
    private void GenerateTrees()
    {
        // Counts trees across all masses. Seed plus this count picks each tree's colour, so
        // colours follow placement order.
        int seedFactor = 0;

        UnityEngine.Debug.LogFormat("settings.treeAmountType: {0}", settings.treeAmountType);

        foreach (var landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {
                int treeAmount = 0;

                // Tree budget as a fraction of playable tiles. For example, the Default biome with
                // Medium on 400 tiles gives 120 trees. Snow or desert with an unlisted amount type
                // gives 0, Default falls back to 20%, and biomes not listed get 0.
                switch (settings.biomeType)
                {
                    case BiomeId.Snow:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
                                break;
                            default:
                                break;
                        }
                        break;
                    case BiomeId.Desert:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                            default:
                                break;
                        }
                        break;
                    case BiomeId.Default:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                                break;
                            default:
                                treeAmount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
                                break;
                        }
                        break;
                    default:
                        break;
                }

                int playableTilesCount = landMass.playableTiles.Count;
                // Up to 100 patch attempts per mass. The budget is checked only between patches,
                // so the last patch can place more than what was left.
                int infinityLoop = 100;

                while (treeAmount > 0 && infinityLoop-- > 0)
                {
                    TerrainGenTileData terrainGenTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    if (terrainGenTileData.occupiers == null || terrainGenTileData.occupiers.Count == 0)
                    {
                        int size;

                        float allocationThreshold;

                        // Minimum corner height for trees is 91 to 94. Masses under 300 playable
                        // tiles use 94, which keeps trees off the lower ground near their coast.
                        int forestMin = UnityEngine.Random.Range(91, 95);

                        if (playableTilesCount < 300)
                        {
                            forestMin = 94;
                        }

                        // Patch size and noise cutoff depend on biome. Desert gets small patches
                        // with a high cutoff, snow large ones with a low cutoff.
                        switch (settings.biomeType)
                        {
                            case BiomeId.Snow:
                                size = UnityEngine.Random.Range(8, 30);
                                allocationThreshold = UnityEngine.Random.Range(0.0f, 0.6f);
                                break;
                            case BiomeId.Desert:
                                size = UnityEngine.Random.Range(4, 8);
                                allocationThreshold = UnityEngine.Random.Range(0.4f, 0.9f);
                                break;
                            default:
                                size = UnityEngine.Random.Range(6, 24);
                                allocationThreshold = UnityEngine.Random.Range(0.0f, 0.8f);
                                break;
                        }

                        FloraID seedFlora = FloraID.CYPRESS_TREE;

                        // Roughly 40% of patches start as fir and the rest as cypress. The biome
                        // switch below can replace the species tile by tile.
                        if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.4f)
                        {
                            seedFlora = FloraID.FIR_TREE;
                        }

                        // Scans a square of side 2 × size + 1 but keeps only tiles closer than
                        // size / 2 to the centre. For example, size 10 gives a disc of radius
                        // under 5.
                        for (int x = -size; x <= size; x++)
                        {
                            for (int y = -size; y <= size; y++)
                            {
                                FloorIntVector2 posCoord = new FloorIntVector2(terrainGenTileData.coord.x + x, terrainGenTileData.coord.y + y);

                                if (FloorIntVector2.Distance(terrainGenTileData.coord, new FloorIntVector2(terrainGenTileData.coord.x + x, terrainGenTileData.coord.y + y)) < size / 2.0f)
                                {
                                    if (posCoord.x >= 0 && posCoord.y >= 0 && posCoord.x < width && posCoord.y < height)
                                    {
                                        TerrainGenTileData posTileData = tileDatas[posCoord.x, posCoord.y];

                                        // A tree tile must be dry, have all corners above
                                        // forestMin, not have all corners above 115, and have no
                                        // rock.
                                        if (!posTileData.IsBelowSeaLevel() && posTileData.IsAllAboveHeight(forestMin) && !posTileData.IsAllAboveHeight(115) && !posTileData.hasRock)
                                        {
                                            // The attempt counter shifts the noise sample, so each
                                            // patch uses a different part of the field. The scale
                                            // is core × 0.2, which is 6 with the defaults. A tree
                                            // is placed only where noise is at or below
                                            // allocationThreshold.
                                            double seedValueX = (seed % 8888 + posCoord.x + infinityLoop) / (perlinScaleFactorCore * 0.2f);
                                            double seedValueY = (seed % 8888 + posCoord.y + infinityLoop) / (perlinScaleFactorCore * 0.2f);

                                            if (!(Mathf.PerlinNoise((float)seedValueX, (float)seedValueY) > allocationThreshold))
                                            {
                                                switch (settings.biomeType)
                                                {
                                                    case BiomeId.Snow:
                                                        seedFlora = FloraID.FIR_TREE;
                                                        break;
                                                    case BiomeId.Desert:
                                                        seedFlora = FloraID.PALM_TREE;
                                                        break;
                                                    default:
                                                        // In the Default biome, tiles not fully 4 above sea
                                                        // level, and every tile on masses under 160 playable
                                                        // tiles, get palms.
                                                        if (!posTileData.IsAllAboveHeight(FloorData.seaLevel + 4) || playableTilesCount < 160)
                                                        {
                                                            seedFlora = FloraID.PALM_TREE;
                                                        }
                                                        break;
                                                }

                                                treeAmount--;
                                                seedFactor++;
                                                landMass.treeCount++;
                                                posTileData.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = seedFlora, scale = UnityEngine.Random.Range(0.8f, 1.4f), subRotation = UnityEngine.Random.Range(0, 360), offsetX = UnityEngine.Random.Range(-0.4f, 0.4f), offsetY = UnityEngine.Random.Range(-0.4f, 0.4f), color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + seedFactor) });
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
    }

    /// <summary>
    /// Scatters small and large runestones over all playable tiles. Their counts come from the
    /// total playable area divided by random per-setting tile counts.
    /// </summary>
    private void GenerateRunestones()
    {
        if (landMasses.Count == 0)
        {
            return;
        }

        // With runestones set to None, or with no spec entry for the setting, nothing is placed.
        if (settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None)
        {
            return;
        }

        int amountFactor = 0; 

        int floraCount = 5;

        if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out MapGenerationSpec.RunestoneAmountTypeSpec runestoneAmountTypeSpec))
            {
                // One small stone per tempMinSmall playable tiles and one large per tempMaxLarge.
                // For example, 6000 playable tiles with divisors 1500 and 3000 gives 4 small and 2
                // large.
                int tempMinSmall = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForSmallRunestoneMaxAmount);
                int tempMaxLarge = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForLargeRunestoneMaxAmount);

                amountFactor = Mathf.FloorToInt(totalPlayableTiles / (float)tempMinSmall);
                floraCount = Mathf.FloorToInt(totalPlayableTiles / (float)tempMaxLarge);
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }

        FloraInfo smallRunestoneInfo = FloraID.Small_Runestone.ToInfo();

        while (amountFactor-- > 0)
        {
            int infinityLoop = 20;

            // Up to 20 random tiles per stone. Only tiles whose occupiers list is null qualify.
            while (infinityLoop-- > 0)
            {
                TerrainGenTileData terrainGenTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];

                if (terrainGenTileData.occupiers == null)
                {
                    bool isValid = false;

                    // isValid is set true when a footprint tile falls outside the grid, and
                    // placement happens only while it stays false.
                    foreach (BuildingBaseOffset item in smallRunestoneInfo.baseOffsets)
                    {
                        FloorIntVector2 baseOffsetRotated = terrainGenTileData.coord + item.coord;

                        if (baseOffsetRotated.x < 0 || baseOffsetRotated.x >= width || baseOffsetRotated.y < 0 || baseOffsetRotated.y >= height)
                        {
                            isValid = true;
                            break;
                        }
                    }

                    if (!isValid)
                    {
                        // Footprint tiles are emptied (for example of trees) before the stone is
                        // added to the picked tile.
                        foreach (BuildingBaseOffset item in smallRunestoneInfo.baseOffsets)
                        {
                            FloorIntVector2 baseOffsetRotated = terrainGenTileData.coord + item.coord;

                            tileDatas[baseOffsetRotated.x, baseOffsetRotated.y].occupiers = null;
                        }

                        terrainGenTileData.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = FloraID.Small_Runestone, subRotation = UnityEngine.Random.Range(0, 360) });

                        break;
                    }
                }
            }
        }

        FloraInfo largeRunestoneInfo = FloraID.Large_Runestone.ToInfo();

        while (floraCount-- > 0)
        {
            int infinityLoop = 20;

            while (infinityLoop-- > 0)
            {
                TerrainGenTileData terrainGenTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];

                if (terrainGenTileData.occupiers == null)
                {
                    bool isValid = false;

                    // Same outside-the-grid test as for small stones, using the large runestone
                    // footprint.
                    foreach (BuildingBaseOffset item in largeRunestoneInfo.baseOffsets)
                    {
                        FloorIntVector2 baseOffsetRotated = terrainGenTileData.coord + item.coord;

                        if (baseOffsetRotated.x < 0 || baseOffsetRotated.x >= width || baseOffsetRotated.y < 0 || baseOffsetRotated.y >= height)
                        {
                            isValid = true;
                            break;
                        }
                    }

                    if (!isValid)
                    {
                        // Same clearing and placement as small stones, with the large runestone
                        // footprint.
                        foreach (BuildingBaseOffset item in largeRunestoneInfo.baseOffsets)
                        {
                            FloorIntVector2 baseOffsetRotated = terrainGenTileData.coord + item.coord;

                            tileDatas[baseOffsetRotated.x, baseOffsetRotated.y].occupiers = null;
                        }

                        terrainGenTileData.AddOccupier(new TerrainGenOccupierFlora() { floraTypeId = FloraID.Large_Runestone, subRotation = UnityEngine.Random.Range(0, 360) });

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses a start spot and facing for each player in game mode, preferring land masses
    /// with trees and stone and spots near a stone patch.
    /// </summary>
    private void GenerateStartingLocations()
    {
        // Start locations exist only in the GAME mode, so other modes leave settings.players as it
        // was.
        if (gameMode != Game.Mode.GAME)
        {
            return;
        }

        // The footprint is the start marker's base offsets plus one tile to each side along x, so
        // the checks cover a slightly wider area than the marker.
        List<BuildingBaseOffset> buildingBaseOffsets = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        buildingBaseOffsets.Add(new BuildingBaseOffset() { coord = new FloorIntVector2(-1, 0) });
        buildingBaseOffsets.Add(new BuildingBaseOffset() { coord = new FloorIntVector2(1, 0) });

        // One start per player spec, with at least one even when there are no specs.
        int targetMaxCount = settings.playerSpecs.Count;

        if (targetMaxCount == 0)
        {
            targetMaxCount = 1;
        }

        // The players list is refilled from scratch, so calling this again does not add duplicate
        // entries.
        settings.players.Clear();

        for (int _count = 0; _count < targetMaxCount; _count++)
        {
            // Up to 250 search rounds per player. overallClosestDistToStone tracks the best
            // fallback seen: a spot that was valid apart from being too far from stone.
            int tempCount = 250;

            TerrainGenPlayerData terrainGenPlayerData = new TerrainGenPlayerData() { playerId = _count };

            float overallClosestDistToStone = float.MaxValue;
            float requiredDistToStone = 25;

            bool pass = false;

            while (!pass && tempCount-- > 0)
            {
                TerrainGenLandMass landMass = null;

                int tempCount2 = 30;

                // Up to 31 random picks for a mass with at least 100 land tiles, 20 trees and 50
                // stone. If none qualifies, the last mass picked is used.
                do
                {
                    landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];

                    if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
                        break;
                    }
                } while (tempCount2-- > 0);

                if (landMass != null)
                {
                    FloorIntVector2 spawnCoord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)].coord;

                    // Each facing is tried at the same spawn tile. The rotated footprint must be
                    // inside the floor, not entirely above 116, not below sea level and free of
                    // rock.
                    foreach (var _item in FloorIntVector2.directions)
                    {
                        bool isValidPos = true;

                        if (isValidPos)
                        {
                            foreach (var offset in buildingBaseOffsets)
                            {
                                FloorIntVector2 offsetforward = FloorIntVector2.Rotate(offset.coord, _item.ToRotationInt());
                                FloorIntVector2 forwardCoord = spawnCoord + offsetforward;

                                if (forwardCoord.x < 0 || forwardCoord.y < 0 || forwardCoord.x >= width || forwardCoord.y >= height)
                                {
                                    isValidPos = false;
                                    break;
                                }

                                TerrainGenTileData forwardTileData = tileDatas[forwardCoord.x, forwardCoord.y];

                                if (forwardTileData.IsAllAboveHeight(116))
                                {
                                    isValidPos = false;
                                }

                                if (forwardTileData.IsBelowSeaLevel())
                                {
                                    isValidPos = false;
                                    break;
                                }

                                if (forwardTileData.hasRock)
                                {
                                    isValidPos = false;
                                    break;
                                }
                            }
                        }

                        if (isValidPos)
                        {
                            //check for min distance to natural resource

                            UnityEngine.Debug.LogFormat("STONE AMOUNT! - naturalResourceAmountDict[NaturalResourceID.STONE]: {0}", naturalResourceAmountDict[NaturalResourceID.STONE]);

                            // The stone distance rule applies only while the stone entry is above
                            // zero. At this stage that entry holds the shaft mine count set in
                            // GenerateNaturalResources.
                            if (naturalResourceAmountDict.TryGetValue(NaturalResourceID.STONE, out int stoneAmount))
                            {
                                if (stoneAmount > 0)
                                {
                                    UnityEngine.Debug.LogFormat("STONE AMOUNT! amount: {0}", stoneAmount);

                                    bool isCloseEnoughToStone = false;

                                    float closestDistToStone = float.MaxValue;

                                    if (landMass.surfaceNaturalResourceGroupDict != null)
                                    {
                                        if (landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> surfaceNaturalResourceGroups))
                                        {
                                            // A spot within 25 tiles of any stone group centre
                                            // passes. Otherwise the nearest centre distance is
                                            // kept; for example, groups at 30 and 40 give 30.
                                            foreach (var groupItem in surfaceNaturalResourceGroups)
                                            {
                                                float dist = FloorIntVector2.Distance(spawnCoord, groupItem.centreCoord);

                                                if (dist < requiredDistToStone)
                                                {
                                                    isCloseEnoughToStone = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    if (dist < closestDistToStone)
                                                    {
                                                        closestDistToStone = dist;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    UnityEngine.Debug.LogFormat("isCloseEnoughToStone: {0}", isCloseEnoughToStone);

                                    // A spot too far from stone is rejected. If it is nearer than
                                    // the best seen so far (for example 30 versus an earlier 35),
                                    // it becomes the fallback coord and rotation.
                                    if (!isCloseEnoughToStone)
                                    {
                                        if (closestDistToStone < overallClosestDistToStone)
                                        {
                                            terrainGenPlayerData.coord = spawnCoord;
                                            terrainGenPlayerData.rotation = _item;

                                            overallClosestDistToStone = closestDistToStone;
                                        }

                                        isValidPos = false;
                                    }
                                }
                            }
                        }

                        if (isValidPos)
                        {
                            UnityEngine.Debug.LogFormat("IS GOOD!!!  overallClosestDistToStone: {0}", overallClosestDistToStone);

                            // Checks the 3x3 area around each rotated footprint tile. Only the
                            // first occupier of each tile is inspected.
                            foreach (var offset in buildingBaseOffsets)
                            {
                                for (int x = -1; x <= 1; x++)
                                {
                                    for (int y = -1; y <= 1; y++)
                                    {
                                        FloorIntVector2 offsetforward = FloorIntVector2.Rotate(offset.coord, _item.ToRotationInt());
                                        FloorIntVector2 forwardCoord = spawnCoord + offsetforward + new FloorIntVector2(x, y);

                                        if (forwardCoord.x >= 0 && forwardCoord.y >= 0 && forwardCoord.x < width && forwardCoord.y < height)
                                        {
                                            TerrainGenTileData forwardTileData = tileDatas[forwardCoord.x, forwardCoord.y];

                                            // Spots with stone at or next to the footprint are
                                            // rejected.
                                            if (forwardTileData.occupiers != null && forwardTileData.occupiers.Count > 0)
                                            {
                                                var first = forwardTileData.occupiers[0];

                                                if (first is TerrainGenOccupierNaturalResource resource && resource.naturalResourceTypeId == NaturalResourceID.STONE)
                                                {
                                                    isValidPos = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The first facing that passes every test is taken and ends the search for
                        // this player.
                        if (isValidPos)
                        {
                            terrainGenPlayerData.coord = spawnCoord;
                            terrainGenPlayerData.rotation = _item;

                            pass = true;
                            break;
                        }
                    }
                }
            }

            // If no round passed, coord and rotation hold the best stone fallback, or the
            // TerrainGenPlayerData defaults when no fallback was recorded.
            UnityEngine.Debug.Log($"#TERRAINGEN# HQ: coord:{terrainGenPlayerData.coord.ToString()}rot:{terrainGenPlayerData.rotation.ToString()}");

            // Clears all occupiers within two tiles of every footprint tile, then a 7x7 square
            // around the start coord, so the starting area is free of trees, rocks and resources.
            foreach (var offset in buildingBaseOffsets)
            {
                for (int x = -2; x <= 2; x++)
                {
                    for (int y = -2; y <= 2; y++)
                    {

                        FloorIntVector2 offsetforward = FloorIntVector2.Rotate(offset.coord, terrainGenPlayerData.rotation.ToRotationInt());
                        FloorIntVector2 forwardCoord = terrainGenPlayerData.coord + offsetforward + new FloorIntVector2(x, y);

                        if (forwardCoord.x >= 0 && forwardCoord.y >= 0 && forwardCoord.x < width && forwardCoord.y < height)
                        {
                            tileDatas[forwardCoord.x, forwardCoord.y].ClearOccupiers();
                        }
                    }
                }
            }

            int startPosClearCool = 3;

            for (int x = -startPosClearCool; x <= startPosClearCool; x++)
            {
                for (int y = -startPosClearCool; y <= startPosClearCool; y++)
                {
                    FloorIntVector2 gridCoord = terrainGenPlayerData.coord + new FloorIntVector2(x, y);

                    if (gridCoord.x >= 0 && gridCoord.y >= 0 && gridCoord.x < width && gridCoord.y < height)
                    {
                        tileDatas[gridCoord.x, gridCoord.y].ClearOccupiers();
                    }

                }
            }

            settings.players.Add(terrainGenPlayerData);

            if (terrainGenPlayerData == null)
            {
                UnityEngine.Debug.LogError($"#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Copies each tile's four corner heights into its land layer. OnGameGeneration is called
    /// first, SetTileHeight then sets the heights, and InitTileHeights finishes. Only the width by
    /// height tiles are copied; the extra row and column stay in the working grid.
    /// </summary>
    private void ConfirmHeights()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTile floorTile = floorTiles[x, y];

                floorTile.OnGameGeneration();

                FloorTileLayer floorTileLayer = floorTile.landLayer;

                floorTileLayer.SetTileHeight(tileDatas[x, y].heightData);
                floorTileLayer.InitTileHeights();
            }
        }
    }

    /// <summary>
    /// Labels connected land and water tiles as masses and rebuilds the mass lists and playable
    /// totals. A count above zero first zeroes every tile's mass ids, which is needed when the
    /// tiles carry labels from an earlier pass.
    /// </summary>
    private void CalculateLandMasses(int count)
    {
        // Both mass lists, the id lookups and the playable list are cleared, so only the masses
        // found in this pass remain.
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
            // The reset covers the same range that is labelled below. Column 0 and the extra row
            // and column keep whatever ids they had.
            for (int x = 1; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    TerrainGenTileData myTile = tileDatas[x, y];

                    myTile.landMassId = 0;
                    myTile.waterMassId = 0;
                }
            }
        }

        for (int x = 1; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                TerrainGenTileData myTile = tileDatas[x, y];

                // ProcessLowHeight is called on each tile before it is classified as land or
                // water.
                myTile.ProcessLowHeight();

                // An unlabelled dry tile seeds a new land mass, and the pathfinder fills the mass
                // outward from it. The landMassId == 0 test is what stops a tile already in a mass
                // from seeding another.
                if (myTile.landMassId == 0 && !myTile.IsBelowSeaLevel())
                {
                    currentLandMassId++;

                    TerrainGenLandMass landMass = new TerrainGenLandMass() { id = currentLandMassId };

                    landMass.AddTile(myTile);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, myTile, landMass);

                    // Playable tiles are added to the total and the flat list right after each
                    // mass is filled.
                    totalPlayableTiles += landMass.playableTiles.Count;

                    foreach (var landTile in landMass.playableTiles)
                    {
                        allPlayableTiles.Add(landTile);
                    }

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }
                else if (myTile.waterMassId == 0 && myTile.IsBelowSeaLevel())
                {
                    currentWaterMassId++;

                    TerrainGenWaterMass waterMass = new TerrainGenWaterMass() { id = currentWaterMassId };

                    waterMass.AddTile(myTile);

                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, myTile, waterMass);

                    totalWaterTiles += waterMass.allTiles.Count;

                    waterMasses.Add(waterMass);
                    waterMassIdDict[waterMass.id] = waterMass;
                }
            }
        }
    }

    /// <summary>
    /// Land-group processing runs only when water is set to Lots or Some. Other settings keep the
    /// first-pass land masses as they are.
    /// </summary>
    private void ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Lots || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
        {
            foreach (var landMass in landMasses)
            {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Turns the occupiers recorded by Generate into game entities, tile by tile, then stores each
    /// land layer's current heights as its original heights. It depends on tileDatas, floorTiles,
    /// width and height left by Generate.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTileLayer floorTileLayer = floorTiles[x, y].landLayer;

                var occupiers = tileDatas[x, y].occupiers;

                if (occupiers != null)
                {
                    foreach (var item in occupiers)
                    {
                        switch (item.typeId)
                        {
                            // Creates the resource with its drawn amount. Then, for each top land
                            // neighbour not connected to it, two corners on the shared edge are
                            // set to the resource tile's upper corner heights. Index 0 on one side
                            // is paired with index 1 on the other.
                            case EntityInfo.Type.NATURAL_RESOURCE:

                                TerrainGenOccupierNaturalResource resource = item as TerrainGenOccupierNaturalResource;

                                var newNaturalResource = Game.instance.CreateNaturalResource(resource.naturalResourceTypeId, floorTileLayer);

                                newNaturalResource.AdjustAmount(resource.amount);

                                // The layer list is borrowed from a shared pool and returned
                                // through Release after use.
                                List<FloorTileLayer> myCachedLayerList = ReusableData.GetLayerList();

                                newNaturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(myCachedLayerList);

                                foreach (var neighbourLayer in myCachedLayerList)
                                {
                                    int[] centreCornerIndicesTile = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbourLayer.coord - newNaturalResource.occupierData.mainBaseLayer.coord);
                                    int[] centreCornerIndicesCentre = FloorIntVector2.GetEntranceCornerIndicesFromDirection(newNaturalResource.occupierData.mainBaseLayer.coord - neighbourLayer.coord);

                                    neighbourLayer.SetCoreCornerHeight(centreCornerIndicesCentre[0], newNaturalResource.occupierData.mainBaseLayer.upperHeightData[centreCornerIndicesTile[1]], true, false);
                                    neighbourLayer.SetCoreCornerHeight(centreCornerIndicesCentre[1], newNaturalResource.occupierData.mainBaseLayer.upperHeightData[centreCornerIndicesTile[0]], true, false);
                                }

                                ReusableData.Release(myCachedLayerList);

                                break;
                            case EntityInfo.Type.FLORA:

                                // Mountain mines share the flora type, so they are checked first.
                                // A mine is created only if the floor still accepts that flora at
                                // this rotation, and is then set to its recorded resource.
                                TerrainGenOccupierMountainMine mountainMine = item as TerrainGenOccupierMountainMine;

                                if (mountainMine != null)
                                {
                                    FloorIntVector2 offsetRotation = mountainMine.rotation;

                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, offsetRotation).isSuccess)
                                    {
                                        var naturalResourceMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTileLayer, offsetRotation, new Vector3(0, 0, -3), 0f, 1f, mountainMine.color, 1f) as MountainNaturalResourceMine;

                                        naturalResourceMine.SetNaturalResource(mountainMine.naturalResourceTypeId);
                                    }
                                }
                                else
                                {
                                    // Other flora uses the default rotation and the stored x, y, z
                                    // offsets, spin, scale and colour, and is skipped if the
                                    // position is no longer valid.
                                    TerrainGenOccupierFlora flora = item as TerrainGenOccupierFlora;

                                    if (flora != null)
                                    {
                                        FloorIntVector2 offsetRotation = FloorIntVector2.DEFAULT_ROTATION;

                                        if (Game.instance.IsValidFloraPosition(null, flora.floraTypeId, floorTileLayer, offsetRotation).isSuccess)
                                        {
                                            Game.instance.CreateFlora(flora.floraTypeId, floorTileLayer, offsetRotation, new Vector3(flora.offsetX, flora.offsetY, flora.offsetZ), flora.subRotation, flora.scale, flora.color, 0f);
                                        }
                                    }
                                }

                                break;
                            case EntityInfo.Type.WATER_CONTENT:

                                // Water content is placed on the tile's top water layer with its
                                // recorded rotation.
                                TerrainGenOccupierWaterContent waterContent = item as TerrainGenOccupierWaterContent;

                                if (waterContent != null)
                                {
                                    Game.instance.CreateWaterContent(waterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), waterContent.rotation);
                                }

                                break;
                        }
                    }
                }

                // Recorded after the entities on this tile are created, so any height changes they
                // made are part of the stored original heights.
                floorTileLayer.SetOriginalHeights();
            }
        }
    }

    public void PostGenerate(Game game)
    {
    }

    private bool TryGetTileData(FloorIntVector2 coord, out TerrainGenTileData tileData)
    {
        return TryGetTileData(coord.x, coord.y, out tileData);
    }

    /// <summary>
    /// Gives the tile only for x in 0 to width-1 and y in 0 to height-1. Outside that range it
    /// returns false with a null tileData, so the extra row and column cannot be reached through
    /// it.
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
}
