/*
 * Builds a procedural map for a FloorData grid. It seeds the random sources, sums three Perlin
 * noise octaves into shared corner heights, and groups tiles into land and water masses. It then
 * places shore and mountain rocks, fish shoals, deep-sea water content, surface resource groups,
 * mountain mines, tree clusters, runestones and player starting spots as occupiers on an
 * intermediate tile grid. Later passes read what earlier ones left through shared tile flags
 * (hasRock, hasMountainMine, isFreeReserved, occupiers) and per-mass lists and counters, so
 * Generate must run them in its fixed order. ConfirmHeights pushes the heights into the floor
 * layers, and GenerateEntities, called afterwards, turns the stored occupiers into game objects.
 */
using System.Collections.Generic;

/// <summary>
/// Every pass stores its results in the fields below rather than returning them, so
/// GenerateEntities only works on an instance whose Generate call has already filled tileDatas,
/// width and height.
/// </summary>
public class TerrainGen14 : TerrainGen
{
    /// <summary>
    /// Sized (width + 1) by (height + 1), giving one entry per grid vertex. The extra column and
    /// row receive corner heights from the noise pass, while the placement code mostly treats only
    /// indices below width and height as map tiles.
    /// </summary>
    private TerrainGenTileData[,] tileDatas = null;

    /// <summary>
    /// Rebuilt by CalculateLandMasses. landMassIdDict maps the same objects by the id that their
    /// tiles carry in landMassId.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Sum of the playableTiles counts over all land masses found by the last CalculateLandMasses
    /// call. It is the range for size-weighted land mass picks and the base for runestone totals.
    /// </summary>
    private int totalPlayableTiles = 0;
    /// <summary>
    /// Filled by CalculateLandMasses and sampled uniformly by GenerateRunestones.
    /// </summary>
    private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();

    private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
    /// <summary>
    /// Count of below-sea-level tiles across all water masses. It sets the water share that scales
    /// fish allocation, and a value of zero makes GenerateSeaFishingLocations return early.
    /// </summary>
    private int totalWaterTiles = 0;

    /// <summary>
    /// Rock colour range chosen per biome in Generate. Every shore rock, mountain rock, mine and
    /// clearance rock takes a random colour from it.
    /// </summary>
    private ColourRange currentColourRange;


    /// <summary>
    /// Gives each new land mass the next id. Id 0 is left for tiles not yet assigned, which is how
    /// CalculateLandMasses tells unvisited tiles apart.
    /// </summary>
    private int currentLandMassId = 0;
    private int currentWaterMassId = 0;

    private Game.Mode gameMode = Game.Mode.GAME;

    private int width = 0;
    private int height = 0;

    private FloorTile[,] floorTiles = null;
    private MapGenerationSettings settings;

    /// <summary>
    /// Amount per resource type. The surface pass fills it with deposit totals, then the mountain
    /// pass overwrites the same entries with shaft mine counts.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Surface multipliers copied from the active map generation spec. Types missing here use 1.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Extra mines added to the upper bound of the mountain mine count draw. Set to 1 for STONE and
    /// COAL.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

    private int seed;

    /// <summary>
    /// Seeded hash used only for the first rock run length on each shore. It is reseeded per land
    /// mass, so that length depends only on seed and land mass id.
    /// </summary>
    private XXHash xxHash = null;

    /// <summary>
    /// Divisor that turns tile coordinates into Perlin sample coordinates; a larger value stretches
    /// features over more tiles. The three noise octaves use 1x, 2.5x and 0.4x of it.
    /// </summary>
    double perlinScaleFactor = 30.0d;

    /// <summary>
    /// Runs the whole generation for one floor and replaces settings.players with the chosen start
    /// positions. Rocks must exist before mines and trees test hasRock. Surface resources and trees
    /// must exist before starting spots look for stone groups and treeCount. ConfirmHeights runs
    /// last so that the heights reach the floor layers.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        this.width = floorData.width;
        this.height = floorData.height;
        this.gameMode = gameMode;

        this.floorTiles = floorData.tiles;

        this.seed = settings.seed;
        // Reseeds Unity's global generator. As long as the steps below keep their order and their
        // number of draws, the same seed and settings give the same map. Adding or removing any
        // UnityEngine.Random call shifts every later result.
        UnityEngine.Random.InitState(seed);
        this.xxHash = new XXHash(settings.seed);

        // Rebuilt from the matching biome below. With no biome matching settings.biomeType, the
        // list stays empty.
        floorData.layerHeightBoundaries.Clear();

        BiomeDataInfo biomeData = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => { return _biome.biomeId == settings.biomeType; });

        if (biomeData != null)
        {
            foreach (TerrainHeightBoundary boundary in biomeData.terrainHeightBoundaries)
            {
                TerrainHeightBoundary heightBoundary = boundary;

                // Boundaries flagged addSeaHeight are given relative to sea level, so
                // FloorData.seaLevel is added before they are stored.
                if (heightBoundary.addSeaHeight)
                {
                    heightBoundary.height += FloorData.seaLevel;
                }

                floorData.layerHeightBoundaries.Add(heightBoundary);
            }
        }

        // Only the first rock height band is used. These statics are shared by every
        // TerrainGenTileData, so they hold for the whole map until the next Generate call sets
        // them again.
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

        // Any biome other than Desert and Snow falls back to ROCK_5, the same as Default.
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

        // Each step below reads state the earlier ones left. Fish and rocks need the masses and
        // shore lists, and mines need hasRock from the rocks. Trees skip rock tiles, and starting
        // spots need stone groups and tree counts.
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
    /// Fills every vertex height from noise, then builds land and water masses, runs the land group
    /// step, and rebuilds the masses. Finally it calls Finalise on each land mass. The mass passes
    /// must follow the height pass because membership is decided by IsBelowSeaLevel on the tile
    /// data.
    /// </summary>
    private void GenerateTerrain()
    {
        int baseHeight = 100;
        float heightFactor = 70.0f;

        // The defaults 100 and 70 apply when there is no active spec, no dictionary, or no entry
        // for the chosen water amount. A higher baseHeight lifts the whole map against sea level
        // and leaves less water.
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out MapGenerationSpec.WaterAmountHeightTypeSpec heightSpec))
            {
                baseHeight = heightSpec.baseHeight;
                heightFactor = heightSpec.heightRange;
            }
        }

        UnityEngine.Debug.LogFormat("baseHeight: {0}", baseHeight);
        UnityEngine.Debug.LogFormat("heightFactor: {0}", heightFactor);

        // All tile data objects are created before any height is written, because the height pass
        // also writes into the entries at x - 1 and y - 1.
        for (int x = 0; x < this.width + 1; x++)
        {
            for (int y = 0; y < this.height + 1; y++)
            {
                tileDatas[x, y] = new TerrainGenTileData()
                {
                    coord = new FloorIntVector2(x, y),
                    heightData = new int[4]
                };
            }
        }

        // Each step computes the height of grid vertex (x, y) and writes it into the matching
        // corner of up to four tiles that meet there. Neighbouring tiles therefore always share
        // identical corner heights.
        for (int x = 0; x < this.width + 1; x++)
        {
            for (int y = 0; y < this.height + 1; y++)
            {
                // Large scale parameters.
                double xVal = (seed % 10000 + x) / perlinScaleFactor;
                double yVal = (seed % 10000 + y) / perlinScaleFactor;

                // Large octave. Taking seed % 10000 shifts the sample window, so different seeds
                // read different parts of the noise field, and dividing by 30 gives features about
                // 30 tiles across. Unity's PerlinNoise returns roughly 0 to 1, so this adds about
                // 0 to heightFactor (0 to 70 by default).
                int heightLarge = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.PerlinNoise((float)xVal, (float)yVal) * heightFactor);

                // Medium scale parameters.
                xVal = (seed % 11111 + x) / (perlinScaleFactor * 2.5d);
                yVal = (seed % 11111 + y) / (perlinScaleFactor * 2.5d);

                // Medium octave at a 75-tile scale. Subtracting 0.5 centres it on zero, giving
                // about -heightFactor to +heightFactor.
                int heightMedium = UnityEngine.Mathf.FloorToInt((UnityEngine.Mathf.PerlinNoise((float)xVal, (float)yVal) - 0.5f) * (heightFactor * 2));

                // Very small scale parameters.
                xVal = ((seed % 9999 + x) / (perlinScaleFactor * 0.4f));
                yVal = ((seed % 9999 + y) / (perlinScaleFactor * 0.4f));

                // Fine octave at a 12-tile scale, centred on zero, giving about ±0.3 ×
                // heightFactor (±21 by default). Example with the defaults: 100 + 35 + 10 - 5 =
                // 140 before the remapping below.
                int veryStartHeight = UnityEngine.Mathf.FloorToInt((UnityEngine.Mathf.PerlinNoise((float)xVal, (float)yVal) - 0.5f) * (heightFactor * 0.6f));

                int height = baseHeight + heightLarge + veryStartHeight + heightMedium;

                // LowerHeights
                int seaLevel = FloorData.seaLevel;

                // Heights above sea level are stretched so that a rise of heightRangeDownRoll (60)
                // lands at topHeight (130): height = seaLevel + (130 - seaLevel) × (height -
                // seaLevel) / 60, truncated toward zero. A vertex 30 above sea level ends halfway
                // between seaLevel and 130. Vertices at or below sea level are left as they are.
                int topHeight = 130;

                int heightRangeDownRoll = 60;

                if (height > seaLevel)
                {
                    float heightDownAmount = ((height - seaLevel) / (float)heightRangeDownRoll);

                    height = (int)(seaLevel + ((topHeight - seaLevel) * heightDownAmount));
                }

                // Above 115 the slope becomes four times steeper, so 120 becomes 120 + 15 = 135
                // and 125 becomes 155. Later passes use the same 115 figure in their
                // IsAllAboveHeight(115) == false tests for resources, trees and mines.
                if (height > 115)
                {
                    height = height + (int)((height - 115) * 3.0f);
                }

                // Index 2 is this vertex's corner of tile (x, y). The same value goes to corner 3
                // of tile (x - 1, y), corner 0 of tile (x, y - 1) and corner 1 of tile (x - 1, y -
                // 1). The guards skip neighbours that would fall off the grid at x = 0 or y = 0.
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

        // The first pass finds masses so that ProcessLandMassLandGroups has land masses to work
        // on. The second pass resets every scanned tile's ids and rebuilds the lists to match the
        // tiles as they stand afterwards.
        CalculateLandMasses(0);

        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Uses the same scan range as CalculateLandMasses, columns 1 to width - 1 and rows 0 to
        // height - 1. ProcessLowHeight is called once more on each tile after the second mass
        // pass.
        for (int x = 1; x < this.width; x++)
        {
            for (int y = 0; y < this.height; y++)
            {
                TerrainGenTileData tileData = tileDatas[x, y];

                tileData.ProcessLowHeight();
            }
        }

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // Each land mass is finalised only after the last rebuild, because the first pass's
            // mass objects are discarded by the Clear in CalculateLandMasses.
            landMass.Finalise();
        }
    }

    /// <summary>
    /// For each land mass, walks its shore tiles backwards in alternating runs. Rock runs put a
    /// rock on every tile; gap runs leave the shore open and may start fish shoals. Afterwards
    /// every mountain tile of the mass gets a rock too. Run lengths scale with pairSize, and only
    /// the first run length comes from xxHash, while all later draws use Unity's Random.
    /// </summary>
    private void DecorateTerrainAndGenerateFish()
    {
        // Share of the map that is water. For example, 20000 water tiles on a 200 × 200 map gives
        // 0.5; the more water, the fewer fish each shore tile earns below.
        float tilePercentage = totalWaterTiles / (float)(width * height);

        // A default-constructed spec is used when the active spec has no entry for the chosen fish
        // amount.
        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        // Generate Shore Rocks

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // Shores with no more than shoreLimit tiles get neither rocks nor fish. The mountain
            // rocks further down still apply to them.
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
            {
                // Scales every run length. For example, 300 shore tiles with a multiplier of 0.01
                // gives 3, and the result is then clamped to 1..5.
                int pairSize = UnityEngine.Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);

                if (pairSize > 5)
                {
                    pairSize = 5;
                }

                if (pairSize < 1)
                {
                    pairSize = 1;
                }

                // Number of fish to hand out along this shore: a random base from the spec times
                // floor(shore tiles / (80 × water share)). For example, 400 shore tiles at a water
                // share of 0.5 give floor(400 / 40) = 10, so a base of 2 yields 20.
                int pairCount = UnityEngine.Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);
                pairCount = UnityEngine.Mathf.FloorToInt((float)pairCount * UnityEngine.Mathf.FloorToInt((landMass.shoreTiles.Count / (80.0f * tilePercentage))));

                // Reseeding per land mass makes the first run length independent of how many land
                // masses were processed before.
                xxHash.SetSeed(seed + landMass.id);

                // The first run is a rock run of 20 to 30 × pairSize tiles, because drawPair
                // starts true.
                int pairCounter = xxHash.Range(20 * pairSize, 30 * pairSize);

                int fishCounter = 0;
                int nextFishCounter = 0;

                int fishPairCounter = 0;

                bool drawPair = true;

                // i counts down from the last shore index to 0, so each shore tile is visited
                // exactly once.
                int i = landMass.shoreTiles.Count;

                while (i-- > 0)
                {
                    // Position within the current run, reset to 0 whenever the run switches. It is
                    // compared with fishCounter to decide where a shoal starts.
                    fishPairCounter++;

                    if (drawPair)
                    {
                        TerrainGenTileData tileData = landMass.shoreTiles[i];

                        tileData.hasRock = true;

                        // Rock Guard Checks
                        tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
                        // Also marks the tiles at (x+1, y), (x, y+1) and (x+1, y+1) as hasRock, so
                        // later passes that test hasRock keep clear of the whole block, not just
                        // this tile.
                        tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
                        tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;

                        tileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f),
                            subRotation = UnityEngine.Random.Range(0.0f, 360.0f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                        });
                    }
                    else
                    {
                        // A shoal starts when the step in the gap run reaches fishCounter, with
                        // nextFishCounter as its size. fishCounter then moves on by a random
                        // offset, so another shoal can start later in the same gap run.
                        if (fishCounter == fishPairCounter)
                        {
                            // pairCount is passed by ref, so the fish routine can lower what is
                            // still owed for this shore. New shoal starts below only happen while
                            // it stays above 0.
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(this.width, nextFishCounter, ref pairCount, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH);

                            fishCounter += UnityEngine.Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);


                        }
                    }

                    // Counts down the remaining tiles of the current run; at zero the run type
                    // flips and a new length is drawn. Integer Range excludes the upper bound, so
                    // rock runs get 20 to 50 × pairSize - 1 tiles and gaps 15 to 40 × pairSize -
                    // 1.
                    pairCounter--;

                    if (pairCounter == 0)
                    {
                        fishPairCounter = 0;

                        drawPair = !drawPair;

                        if (drawPair)
                        {
                            pairCounter = UnityEngine.Random.Range(20 * pairSize, 50 * pairSize);
                        }
                        else
                        {
                            pairCounter = UnityEngine.Random.Range(15 * pairSize, 40 * pairSize);

                            // While fish are still owed, a gap run picks a shoal size and a start
                            // step at least 6 tiles in from both ends. The end is the shorter of
                            // the run length and the shore tiles left. Example: a run of 100 with
                            // 300 tiles left gives maxIndex 94, and with
                            // shoalStartOffsetMultiplier 0.5 the start falls in 6..49. If the run
                            // is too short for that margin, nextFishCounter is set to 0.
                            if (pairCount > 0)
                            {
                                nextFishCounter = UnityEngine.Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);

                                int minIndex = 6;
                                int maxIndex = UnityEngine.Mathf.Min(pairCounter, i) - 6;
                                if (minIndex < maxIndex)
                                {
                                    int rndIndex = UnityEngine.Random.Range(minIndex, minIndex + UnityEngine.Mathf.RoundToInt((maxIndex - minIndex) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                    fishCounter = rndIndex;
                                }
                                else
                                {
                                    nextFishCounter = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Generate Mountain Rocks
            foreach (TerrainGenTileData tileData in landMass.mountainTiles)
            {
                // Every mountain tile of the mass gets the same tall rock as the shore, with the
                // same neighbour marking below.
                tileData.hasRock = true;

                tileData.AddOccupier(new TerrainGenOccupierFlora()
                {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f),
                    subRotation = UnityEngine.Random.Range(0.0f, 360.0f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                });

                // Rock Guard Checks
                tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
                tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
                tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Places deep-sea water content occupiers, one batch per type listed in the fish spec, on
    /// deep-sea tiles of water masses. It returns early when no available Fishing_Station building
    /// exists, when there is no water, when the spec lists no types, or when no water mass has at
    /// least 10 deep-sea tiles.
    /// </summary>
    private void GenerateSeaFishingLocations()
    {
        bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists((buildingInfo) => { return buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable; });

        UnityEngine.Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

        if (hasFishingStation == false)
        {
            return;
        }

        if (totalWaterTiles == 0)
        {
            return;
        }

        List<TerrainGenWaterContentSpec> seaFishingLocations = new List<TerrainGenWaterContentSpec>();

        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
        {
            foreach (KeyValuePair<WaterContentID, MapGenerationIntMinMax> kvp in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
            {
                // Amounts use integer Range, so the max value itself is never drawn.
                seaFishingLocations.Add(new TerrainGenWaterContentSpec()
                {
                    waterContentTypeId = kvp.Key,
                    amount = UnityEngine.Random.Range(kvp.Value.min, kvp.Value.max)
                });
            }
        }

        if (seaFishingLocations.Count == 0)
        {
            return;
        }

        List<TerrainGenWaterMassWeighting> validMasses = new List<TerrainGenWaterMassWeighting>();
        foreach (TerrainGenWaterMass waterMass in waterMasses)
        {
            // Masses with fewer than 10 deep-sea tiles are left out. The rest are weighted by
            // their deep-sea tile count.
            if (waterMass.deepSeaTiles.Count >= 10)
            {
                validMasses.Add(new TerrainGenWaterMassWeighting()
                {
                    waterMass = waterMass,
                    weighting = waterMass.deepSeaTiles.Count
                });
            }
        }

        if (validMasses.Count == 0)
        {
            return;
        }

        foreach (TerrainGenWaterContentSpec waterContentSpec in seaFishingLocations)
        {
            WaterContentInfo waterContentInfo = waterContentSpec.waterContentTypeId.ToInfo();

            int safetyCounter = 30;

            // Each outer attempt places at most one occupier, because a placement ends the inner
            // loop. So at most 30 of each type are placed, even when amount is larger.
            while (waterContentSpec.amount > 0 && safetyCounter-- > 0)
            {
                TerrainGenWaterMassWeighting massWeighting = validMasses.GetWeightingEntry();


                int secondarySafetyCounter = 30;
                // Up to 30 random deep-sea tiles of the chosen mass are tried. A tile is accepted
                // only if it is empty, nothing occupied lies 2 or 4 steps away in any of
                // allDirections, and its rotated footprint stays on the map.
                while (secondarySafetyCounter-- > 0)
                {
                    int rndIndex = UnityEngine.Random.Range(0, massWeighting.waterMass.deepSeaTiles.Count);

                    TerrainGenTileData tileData = massWeighting.waterMass.deepSeaTiles[rndIndex];

                    if ((tileData.occupiers == null || tileData.occupiers.Count <= 0))
                    {
                        // Check x2 distance bump
                        bool isInvalid = false;

                        foreach (FloorIntVector2 dir in FloorIntVector2.allDirections)
                        {
                            // Only the tiles two and four steps out are sampled, not every tile in
                            // between.
                            FloorIntVector2 nCoord = tileData.coord + (dir * 2);

                            if (TryGetTileData(nCoord, out TerrainGenTileData tileData2))
                            {
                                if (tileData2.occupiers != null && tileData2.occupiers.Count > 0)
                                {
                                    isInvalid = true;
                                    break;
                                }
                            }

                            nCoord = tileData.coord + (dir * 4);

                            if (TryGetTileData(nCoord, out tileData2))
                            {
                                if (tileData2.occupiers != null && tileData2.occupiers.Count > 0)
                                {
                                    isInvalid = true;
                                    break;
                                }
                            }
                        }

                        if (isInvalid == false)
                        {
                            FloorIntVector2 rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];

                            TerrainGenOccupierWaterContent seaFishOccupier = new TerrainGenOccupierWaterContent()
                            {
                                coord = tileData.coord,
                                rotation = rotation,
                                waterContentTypeId = waterContentSpec.waterContentTypeId,
                            };

                            bool foundFreePosition = true;

                            // Check base bounds
                            foreach (WaterContentBaseOffset bOffset in waterContentInfo.baseOffsets)
                            {
                                // A footprint tile outside the map rules out this tile for this
                                // attempt.
                                FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(bOffset.coord, rotation.ToRotationInt());

                                FloorIntVector2 targetCoord = tileData.coord + rotatedCoord;

                                if (targetCoord.x < 0 || targetCoord.x >= width || targetCoord.y < 0 || targetCoord.y >= height)
                                {
                                    foundFreePosition = false;
                                    break;
                                }
                            }

                            if (foundFreePosition == true)
                            {
                                // The main occupier sits on the picked tile, and each footprint
                                // tile gets a sub-occupier marker. Later passes that require
                                // occupiers == null therefore see the whole footprint as taken.
                                tileData.AddOccupier(seaFishOccupier);

                                foreach (WaterContentBaseOffset bOffset in waterContentInfo.baseOffsets)
                                {
                                    FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(bOffset.coord, rotation.ToRotationInt());

                                    FloorIntVector2 targetCoord = tileData.coord + rotatedCoord;

                                    tileDatas[targetCoord.x, targetCoord.y].AddOccupier(new TerrainGenOccupierSubOccupier());
                                }

                                waterContentSpec.amount--;

                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Two passes share naturalResourceAmountDict. The surface pass draws an amount per resource
    /// type, then grows resource groups on land masses until that amount is spent or 100 attempts
    /// run out. The mountain pass then reuses the dictionary for shaft mine counts and places mine
    /// occupiers, each with reserved and guarded zones around it.
    /// </summary>
    private void GenerateNaturalResources()
    {
        // Defaults used when naturalResourceAmountType is none of Few, Medium or Plenty.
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

        // With no land masses, both passes are skipped.
        if (landMasses.Count == 0)
        {
            return;
        }

        if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
        {
            foreach (KeyValuePair<NaturalResourceID, MapGenerationSpec.NaturalResourceSpec> kvp in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict)
            {
                // Only spec entries are copied. Types without an entry keep the multiplier of 1
                // below.
                this.naturalResourceMultiplierDict[kvp.Key] = kvp.Value.surfaceMultiplier;
            }
        }

        List<NaturalResourceID> naturalResourceTypeIds = Game.instance.codex.GetNaturalResourceTypeIds();

        foreach (NaturalResourceID resTypeId in naturalResourceTypeIds)
        {
            float multiplier = 1.0f;

            if (this.naturalResourceMultiplierDict.TryGetValue(resTypeId, out float resourceMultiplier))
            {
                multiplier = (float)resourceMultiplier;
            }

            // Example: Medium (150..250) with a surfaceMultiplier of 1.2 gives Range(180, 300), so
            // 180 to 299.
            int amount = UnityEngine.Random.Range(UnityEngine.Mathf.FloorToInt(minAmount * multiplier), UnityEngine.Mathf.FloorToInt(maxAmount * multiplier));

            naturalResourceAmountDict[resTypeId] = amount;
        }

        foreach (KeyValuePair<NaturalResourceID, int> amountKvp in naturalResourceAmountDict)
        {
            int resAmount = amountKvp.Value;

            int safetyCounter = 100;

            // Each attempt grows at most one group. resAmount falls by whatever the group routine
            // takes through ref, and the loop stops after 100 attempts even if some amount is
            // left.
            while (resAmount > 0 && safetyCounter-- > 0)
            {
                // Picks a land mass with probability proportional to its playable tiles. With
                // masses of 100 and 300 playable tiles, index 250 passes the first (running total
                // 100) and lands in the second (400).
                int rndIndex = UnityEngine.Random.Range(0, totalPlayableTiles);

                TerrainGenLandMass possibleMass = null;

                int cpCount = 0;
                foreach (TerrainGenLandMass landMass in landMasses)
                {
                    cpCount += landMass.totalPlayableTiles;

                    if (rndIndex < cpCount)
                    {
                        possibleMass = landMass;
                        break;
                    }
                }


                // Masses with 30 land tiles or fewer get no surface resources, and the attempt is
                // spent.
                if (possibleMass != null && possibleMass.landTiles.Count > 30)
                {
                    // Group size is 20..79 multiplied by ceil(min(4, land tiles / 200)). For 450
                    // land tiles the factor is 3, giving 60..237, which is then capped at what is
                    // left to place.
                    int groupSearchSize = UnityEngine.Random.Range(20, 80);

                    int extraProcessMul = UnityEngine.Mathf.CeilToInt(UnityEngine.Mathf.Min(4.0f, possibleMass.landTiles.Count / (float)200));

                    groupSearchSize *= extraProcessMul;

                    if (groupSearchSize > resAmount)
                    {
                        groupSearchSize = resAmount;
                    }

                    TerrainGenTileData indexTileData = null;

                    bool foundValid = false;

                    int groupSafetyCounter = 20;

                    // Up to 20 random playable tiles are tried for a group start that has no
                    // occupiers and passes IsAllAboveHeight(94) but not IsAllAboveHeight(115).
                    while (foundValid == false && groupSafetyCounter-- > 0)
                    {
                        indexTileData = possibleMass.playableTiles[UnityEngine.Random.Range(0, possibleMass.playableTiles.Count)];

                        // Quick free reserved flood fill check
                        if (indexTileData.occupiers == null && indexTileData.IsAllAboveHeight(94) && indexTileData.IsAllAboveHeight(115) == false)
                        {
                            foundValid = true;
                        }
                    }

                    if (indexTileData != null)
                    {
                        TerrainGenSurfaceNaturalResourceGroup resGroup = new TerrainGenSurfaceNaturalResourceGroup()
                        {
                            naturalResourceTypeId = amountKvp.Key,
                            amount = 0,
                            naturalResources = new List<TerrainGenOccupierNaturalResource>()
                        };

                        // Grows the group from indexTileData through the chosen mass, lowering
                        // resAmount by ref. A group that ends with amount 0 is dropped instead of
                        // being completed and added to the mass.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(this.width, resGroup, groupSearchSize, ref resAmount, possibleMass, tileDatas, indexTileData);

                        if (resGroup.amount > 0)
                        {
                            resGroup.Complete();

                            possibleMass.AddNaturalResourceGroup(resGroup);
                        }
                    }
                }
            }
        }

        // Generate Mountain Natural Resources

        int mountainMineBaseAmountMin = 0;
        // Mine counts by amount type: Few 1, Medium 2, Plenty 3 or 4. Any other type gives 0
        // mines.
        int mountainMineBaseAmountMax = 0;


        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                mountainMineBaseAmountMin = 1;
                mountainMineBaseAmountMax = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                mountainMineBaseAmountMin = 2;
                mountainMineBaseAmountMax = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                mountainMineBaseAmountMin = 3;
                mountainMineBaseAmountMax = 4;
                break;
        }

        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        // Overwrites the surface totals; from here on each entry is the number of shaft mines to
        // place for that type.
        foreach (NaturalResourceID resTypeId in naturalResourceTypeIds)
        {
            naturalResourceExtraMountainMineCountDict.TryGetValue(resTypeId, out int extraCount);

            float extraMul = 1.0f;

            if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null && CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(resTypeId, out MapGenerationSpec.NaturalResourceSpec resAmountTypeSpec))
            {
                extraMul = resAmountTypeSpec.shaftMultiplier;
            }

            // Integer Range excludes the max, except that equal bounds return that value. With
            // multiplier 1, Few gives 1 and Medium 2 for every type, while Plenty gives 3, or 3 to
            // 4 for STONE and COAL. A shaftMultiplier of 2 on Plenty stone gives Range(6, 10), so
            // 6 to 9.
            int amount = UnityEngine.Random.Range(UnityEngine.Mathf.RoundToInt(mountainMineBaseAmountMin * extraMul), UnityEngine.Mathf.RoundToInt((mountainMineBaseAmountMax + extraCount) * extraMul));

            naturalResourceAmountDict[resTypeId] = amount;
        }

        FloraInfo rockMineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // Offsets are in the mine's unrotated frame and are rotated like the mine footprint.
        // Clearance tiles lie one and two rows ahead (+y) and are refilled with rocks after
        // placement.
        List<FloorIntVector2> clearanceZoneCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(0, 1),

            new FloorIntVector2(-1, 1),
            new FloorIntVector2(1, 1),

            new FloorIntVector2(0, 2),

            new FloorIntVector2(-1, 2),
            new FloorIntVector2(1, 2),
        };

        // Maintenance tiles lie two to four rows behind (-y) and up to two columns either side.
        // They must be on the map, dry, rock-free, mine-free and not yet reserved. After placement
        // they are marked isFreeReserved and emptied.
        List<FloorIntVector2> maintenanceZoneCoords = new List<FloorIntVector2>()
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
            new FloorIntVector2(1, -4),
        };

        // The side guard is a column three tiles to one side, rows -1 to -4. The check accepts
        // either this column or its mirror at +3.
        List<FloorIntVector2> sideGuardZoneCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(-3, -1),

            new FloorIntVector2(-3, -2),

            new FloorIntVector2(-3, -3),

            new FloorIntVector2(-3, -4),
        };

        // Footprint of the tall rock, used to test whether a clearance tile can take one.
        List<BuildingBaseOffset> treeFloraInfo = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (KeyValuePair<NaturalResourceID, int> amountKvp in naturalResourceAmountDict)
        {
            int resAmount = amountKvp.Value;

            int safetyCounter = 100;

            // Up to 100 attempts per resource type. Each picks a land mass uniformly, not by size.
            while (resAmount > 0 && safetyCounter-- > 0)
            {
                int rndIndex = UnityEngine.Random.Range(0, landMasses.Count);
                TerrainGenLandMass landMass = landMasses[rndIndex];

                // The land needed grows with each mine a mass already has: more than 80 land tiles
                // for the first, 140 for the second, 200 for the third, and so on.
                int resAmountPerExtra = 80;

                if (landMass.shaftMineDict != null)
                {
                    resAmountPerExtra += landMass.shaftMineDict.Count * 60;
                }

                if (landMass.landTiles.Count > resAmountPerExtra)
                {
                    bool posFound = false;

                    int posSafetyCounter = 20;
                    // Up to 20 candidate positions per attempt on the chosen mass.
                    while (posFound == false && posSafetyCounter-- > 0)
                    {
                        TerrainGenTileData tileData = null;
                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or always when the mass has no mountain tiles, the centre
                        // is a random playable tile with a random rotation. Otherwise it is found
                        // next to a mountain.
                        if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
                        {
                            // Draw from random playable

                            // Quick fail
                            int rndJudderSafetyCounter = 10;
                            // Tries up to 11 times for a tile without occupiers. If all are taken,
                            // the last pick is kept and left to the checks below.
                            do
                            {
                                tileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                                if (tileData.occupiers == null)
                                {
                                    break;
                                }

                            } while (rndJudderSafetyCounter-- > 0);

                            rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        }
                        else
                        {
                            // Draw from random mountain
                            TerrainGenTileData indexTileData = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];

                            // Very high mountain tiles are skipped, and continue moves on to the
                            // next position attempt.
                            if (indexTileData.IsAllAboveHeight(113))
                            {
                                continue;
                            }

                            // Looks two tiles out in each direction for buildable ground next to
                            // the mountain: IsAllAboveHeight(93) but not 115, and no rock. The
                            // first match becomes the centre, and its direction becomes the
                            // rotation. If none matches, tileData stays null and this attempt is
                            // spent.
                            foreach (FloorIntVector2 dir in FloorIntVector2.directions)
                            {
                                FloorIntVector2 coord = indexTileData.coord + dir * 2;

                                if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                {
                                    TerrainGenTileData tileData1 = tileDatas[coord.x, coord.y];

                                    if (tileData1.IsAllAboveHeight(93) && tileData1.IsAllAboveHeight(115) == false && tileData1.hasRock == false)
                                    {
                                        rotation = dir;
                                        tileData = tileDatas[coord.x, coord.y];
                                        break;
                                    }
                                }
                            }
                        }

                        if (tileData != null)
                        {
                            // Each tile of the 3 × 3 block around the centre, from (+1, +1) down
                            // to (-1, -1), is tried as the mine origin. An off-map tile or a rock
                            // ahead ends only the current column, and the next column is still
                            // tried.
                            for (int x = 1; x >= -1; x--)
                            {
                                for (int y = 1; y >= -1; y--)
                                {
                                    FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y);

                                    if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                    {
                                        posFound = false;
                                        break;
                                    }

                                    TerrainGenTileData tileData1 = tileDatas[coord.x, coord.y];

                                    // The tile two steps along the rotation from the origin must
                                    // not carry a rock.
                                    FloorIntVector2 coord2 = tileData1.coord + rotation * 2;

                                    if (coord2.x < 0 || coord2.y < 0 || coord2.x >= width || coord2.y >= height)
                                    {
                                        posFound = false;
                                        break;
                                    }

                                    TerrainGenTileData tileData2 = tileDatas[coord2.x, coord2.y];

                                    if (tileData2.hasRock == true)
                                    {
                                        posFound = false;
                                        break;
                                    }

                                    posFound = true;

                                    // Every rotated footprint tile must be on the map, unoccupied,
                                    // free of other mines, above sea level and not reserved.
                                    foreach (BuildingBaseOffset offset in rockMineInfo.baseOffsets)
                                    {
                                        FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(offset.coord, rotation.ToRotationInt());

                                        FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                        if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                        {
                                            posFound = false;
                                            break;
                                        }

                                        TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                        if (targetTileData.occupiers != null)
                                        {
                                            posFound = false;
                                            break;
                                        }

                                        if (targetTileData.hasMountainMine == true)
                                        {
                                            posFound = false;
                                            break;
                                        }

                                        if (targetTileData.IsBelowSeaLevel() == true)
                                        {
                                            posFound = false;
                                            break;
                                        }

                                        if (targetTileData.isFreeReserved)
                                        {
                                            posFound = false;
                                            break;
                                        }
                                    }

                                    if (posFound == true)
                                    {
                                        foreach (FloorIntVector2 dir in maintenanceZoneCoords)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                            if (targetTileData.IsBelowSeaLevel() == true)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            if (targetTileData.hasRock == true)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            if (targetTileData.hasMountainMine == true)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            if (targetTileData.isFreeReserved == true)
                                            {
                                                posFound = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (posFound == true)
                                    {
                                        // First tries the side guard column on one side; if any
                                        // tile fails there, the mirrored column is tried. Either
                                        // side passing is enough.
                                        foreach (FloorIntVector2 dir in sideGuardZoneCoords)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                            if (targetTileData.IsBelowSeaLevel() == true)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            if (targetTileData.hasRock == true)
                                            {
                                                posFound = false;
                                                break;
                                            }

                                            if (targetTileData.hasMountainMine == true)
                                            {
                                                posFound = false;
                                                break;
                                            }
                                        }

                                        if (posFound == false)
                                        {
                                            posFound = true;

                                            foreach (FloorIntVector2 dir in sideGuardZoneCoords)
                                            {
                                                FloorIntVector2 mirroredDir = dir;

                                                mirroredDir.x = -mirroredDir.x;

                                                FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(mirroredDir, rotation.ToRotationInt());

                                                FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                                if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                                {
                                                    posFound = false;
                                                    break;
                                                }

                                                TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                                if (targetTileData.IsBelowSeaLevel() == true)
                                                {
                                                    posFound = false;
                                                    break;
                                                }

                                                if (targetTileData.hasRock == true)
                                                {
                                                    posFound = false;
                                                    break;
                                                }

                                                if (targetTileData.hasMountainMine == true)
                                                {
                                                    posFound = false;
                                                    break;
                                                }
                                            }
                                        }

                                    }

                                    // Commits the mine. The origin holds the mine occupier, and
                                    // each footprint tile gets a sub-occupier and hasMountainMine,
                                    // which later mine checks test so that mines do not overlap.
                                    if (posFound == true)
                                    {
                                        tileData1.AddOccupier(new TerrainGenOccupierMountainMine()
                                        {
                                            naturalResourceTypeId = amountKvp.Key,
                                            coord = tileData1.coord,
                                            rotation = rotation,
                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                        });

                                        foreach (BuildingBaseOffset offset in rockMineInfo.baseOffsets)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(offset.coord, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                            targetTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            targetTileData.hasMountainMine = true;
                                        }

                                        // Set free zones
                                        foreach (FloorIntVector2 dir in maintenanceZoneCoords)
                                        {
                                            // Reserved tiles are rejected by later mine footprint
                                            // and maintenance checks and by the clearance rock
                                            // test.
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            if (targetCoord.x >= 0 && targetCoord.y >= 0 && targetCoord.x < width && targetCoord.y < height)
                                            {
                                                tileDatas[targetCoord.x, targetCoord.y].isFreeReserved = true;
                                            }
                                        }

                                        // One mine is counted as placed before the surrounding
                                        // tiles are dressed.
                                        resAmount--;

                                        // Clearance tiles are emptied, then given a tall rock when
                                        // the rock footprint from that tile stays on the map,
                                        // holds no natural resource and touches no reserved tile.
                                        foreach (FloorIntVector2 dir in clearanceZoneCoords)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            if (targetCoord.x >= 0 && targetCoord.y >= 0 && targetCoord.x < width && targetCoord.y < height)
                                            {
                                                TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                                targetTileData.occupiers = null;

                                                bool hasTreeSpace = true;

                                                foreach (BuildingBaseOffset offset in treeFloraInfo)
                                                {
                                                    FloorIntVector2 targetCheckCoord = new FloorIntVector2(targetCoord.x + offset.coord.x, targetCoord.y + offset.coord.y);

                                                    if (tileDatas[targetCheckCoord.x, targetCheckCoord.y].occupiers != null)
                                                    {
                                                        foreach (TerrainGenOccupier occupier in tileDatas[targetCheckCoord.x, targetCheckCoord.y].occupiers)
                                                        {
                                                            if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                            {
                                                                hasTreeSpace = false;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (targetCheckCoord.x < 0 || targetCheckCoord.y < 0 || targetCheckCoord.x >= width || targetCheckCoord.y >= height)
                                                    {
                                                        hasTreeSpace = false;
                                                        break;
                                                    }

                                                    if (tileDatas[targetCheckCoord.x, targetCheckCoord.y].isFreeReserved)
                                                    {
                                                        hasTreeSpace = false;
                                                        break;
                                                    }
                                                }

                                                if (hasTreeSpace)
                                                {
                                                    targetTileData.AddOccupier(new TerrainGenOccupierFlora()
                                                    {
                                                        floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                        offsetZ = UnityEngine.Random.Range(-20.0f, -30.0f),
                                                        subRotation = UnityEngine.Random.Range(0.0f, 360.0f),
                                                        color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                                    });
                                                }
                                            }
                                        }

                                        // Recorded on the mass, so the size requirement for the
                                        // next mine there grows by 60.
                                        landMass.AddShaftMine(amountKvp.Key);

                                        // Maintenance tiles were checked to be on the map above,
                                        // so they are indexed directly. Whatever earlier passes
                                        // left on them is removed.
                                        foreach (FloorIntVector2 dir in maintenanceZoneCoords)
                                        {
                                            FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(dir, rotation.ToRotationInt());

                                            FloorIntVector2 targetCoord = tileData1.coord + rotatedCoord;

                                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                                            targetTileData.occupiers = null;
                                        }

                                        // Leaves the y loop. The posFound test below then leaves
                                        // the x loop, and posFound also ends the position
                                        // attempts.
                                        break;
                                    }

                                }

                                if (posFound == true)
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
    /// For each land mass with more than 50 playable tiles, draws a tree target from biome and tree
    /// amount. It then plants clusters around random empty playable tiles until the target is met
    /// or 100 clusters have been tried. The target is only checked between clusters, so the last
    /// cluster can go past it. landMass.treeCount, used later for starting spots, counts the trees
    /// planted.
    /// </summary>
    private void GenerateTrees()
    {
        int treeCount = 0;

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {
                int landMassTreeCountAmount = 0;

                // Snow and Desert have no default tree amount, so any other amount type gives no
                // trees there, and biomes outside the three listed give none. Example: Default
                // biome, Medium, 400 playable tiles gives floor(400 × 0.3) = 120 trees.
                switch (settings.biomeType)
                {
                    case BiomeId.Snow:

                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
                                break;
                        }
                        break;
                    case BiomeId.Desert:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                        }
                        break;
                    case BiomeId.Default:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                                break;
                            default:
                                landMassTreeCountAmount = UnityEngine.Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
                                break;
                        }
                        break;
                }

                int playableAmount = landMass.playableTiles.Count;

                int safetyCounter = 100;

                while (landMassTreeCountAmount > 0 && safetyCounter-- > 0)
                {
                    TerrainGenTileData tileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    if (tileData.occupiers == null || tileData.occupiers.Count == 0)
                    {
                        int radius = 0;
                        float radiusFreeDensity = 0;

                        // The lower height bound is 91 to 94 (integer Range), fixed at 94 on
                        // masses under 300 playable tiles.
                        int minHeightRange = UnityEngine.Random.Range(91, 95);

                        if (playableAmount < 300)
                        {
                            minHeightRange = 94;
                        }

                        // Radius and density threshold depend on biome. Only tiles closer than
                        // radius / 2 are used, so a radius of 10 fills a disc of distance under 5.
                        switch (settings.biomeType)
                        {
                            case BiomeId.Snow:
                                radius = UnityEngine.Random.Range(8, 30);
                                radiusFreeDensity = UnityEngine.Random.Range(0.0f, 0.6f);
                                break;

                            case BiomeId.Desert:
                                radius = UnityEngine.Random.Range(4, 8);
                                radiusFreeDensity = UnityEngine.Random.Range(0.4f, 0.9f);
                                break;

                            default:
                                radius = UnityEngine.Random.Range(6, 24);
                                radiusFreeDensity = UnityEngine.Random.Range(0.0f, 0.8f);
                                break;
                        }

                        // The default biome starts with cypress, or fir with a 40 percent chance.
                        // Snow and Desert replace it per tree below.
                        FloraID flora = FloraID.CYPRESS_TREE;

                        if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.4f)
                        {
                            flora = FloraID.FIR_TREE;
                        }

                        for (int x = -radius; x <= radius; x++)
                        {
                            for (int y = -radius; y <= radius; y++)
                            {
                                FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y);

                                if (FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y)) < (radius / 2.0f) && coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                {
                                    TerrainGenTileData tileData1 = tileDatas[coord.x, coord.y];

                                    if ((tileData1.IsBelowSeaLevel() == false && tileData1.IsAllAboveHeight(minHeightRange) && tileData1.IsAllAboveHeight(115) == false && tileData1.hasRock == false))
                                    {
                                        // Perlin noise at a 6-tile scale, shifted by safetyCounter
                                        // so each cluster reads a different patch. A tile gets a
                                        // tree only where the noise is at or below
                                        // radiusFreeDensity, so a higher density gives fuller
                                        // clusters.
                                        double xVal = (seed % 8888 + coord.x + safetyCounter) / (perlinScaleFactor * 0.2f);
                                        double yVal = (seed % 8888 + coord.y + safetyCounter) / (perlinScaleFactor * 0.2f);

                                        if (UnityEngine.Mathf.PerlinNoise((float)xVal, (float)yVal) <= radiusFreeDensity)
                                        {
                                            switch (settings.biomeType)
                                            {
                                                case BiomeId.Snow:
                                                    flora = FloraID.FIR_TREE;
                                                    break;
                                                case BiomeId.Desert:
                                                    flora = FloraID.PALM_TREE;
                                                    break;
                                                default:
                                                    // In the default biome, low tiles (not all above
                                                    // seaLevel + 4) and masses under 160 playable tiles
                                                    // get palms.
                                                    if (tileData1.IsAllAboveHeight(FloorData.seaLevel + 4) == false || playableAmount < 160)
                                                    {
                                                        flora = FloraID.PALM_TREE;
                                                    }
                                                    break;
                                            }

                                            landMassTreeCountAmount--;
                                            treeCount++;

                                            landMass.treeCount++;

                                            // Tree colour is drawn from seed + the running tree
                                            // count, so each tree's colour follows its place in
                                            // the planting sequence.
                                            tileData1.AddOccupier(new TerrainGenOccupierFlora()
                                            {
                                                floraTypeId = flora,
                                                scale = UnityEngine.Random.Range(0.8f, 1.4f),
                                                subRotation = UnityEngine.Random.Range(0, 360),
                                                offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
                                                offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + treeCount),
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
    /// Places small and then large runestones on random empty playable tiles, with counts
    /// proportional to the total playable area. Nothing is placed when there are no land masses,
    /// when the amount type is None, or when the active spec has no entry for it.
    /// </summary>
    private void GenerateRunestones()
    {
        if (landMasses.Count == 0)
        {
            return;
        }

        if (settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None)
        {
            return;
        }

        int smallTotal = 0;
        int largeTotal = 5;

        if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null && CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out MapGenerationSpec.RunestoneAmountTypeSpec runestoneAmountTypeSpec))
        {
            int tilesForSmallAmount = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForSmallRunestoneMaxAmount);
            int tilesForLargeAmount = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForLargeRunestoneMaxAmount);

            // Example: 6000 playable tiles at 1500 tiles per small stone gives 4 small runestones.
            smallTotal = UnityEngine.Mathf.FloorToInt(totalPlayableTiles / (float)tilesForSmallAmount);
            largeTotal = UnityEngine.Mathf.FloorToInt(totalPlayableTiles / (float)tilesForLargeAmount);
        }
        else
        {
            return;
        }

        FloraInfo smallRuneInfo = FloraID.Small_Runestone.ToInfo();

        while (smallTotal-- > 0)
        {
            int safetyCounter = 20;

            // Up to 20 tries per stone. A tile qualifies when it has no occupiers and every
            // unrotated base offset of the stone lies on the map.
            while (safetyCounter-- > 0)
            {
                TerrainGenTileData rndTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];

                if (rndTileData.occupiers == null)
                {
                    bool isBlocked = false;

                    foreach (BuildingBaseOffset offset in smallRuneInfo.baseOffsets)
                    {
                        FloorIntVector2 targetCoord = rndTileData.coord + offset.coord;

                        if (targetCoord.x < 0 || targetCoord.x >= width || targetCoord.y < 0 || targetCoord.y >= height)
                        {
                            isBlocked = true;
                            break;
                        }
                    }

                    if (isBlocked == false)
                    {
                        foreach (BuildingBaseOffset offset in smallRuneInfo.baseOffsets)
                        {
                            FloorIntVector2 targetCoord = rndTileData.coord + offset.coord;

                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                            // Footprint tiles are emptied before the stone goes on the origin, so
                            // a runestone replaces any trees or rocks under it.
                            targetTileData.occupiers = null;
                        }

                        rndTileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.Small_Runestone,
                            subRotation = UnityEngine.Random.Range(0, 360),
                        });

                        break;
                    }
                }
            }
        }

        // Large runestones follow the same procedure with their own footprint.
        FloraInfo largeRuneInfo = FloraID.Large_Runestone.ToInfo();

        while (largeTotal-- > 0)
        {
            int safetyCounter = 20;

            while (safetyCounter-- > 0)
            {
                TerrainGenTileData rndTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];

                if (rndTileData.occupiers == null)
                {
                    bool isBlocked = false;

                    foreach (BuildingBaseOffset offset in largeRuneInfo.baseOffsets)
                    {
                        FloorIntVector2 targetCoord = rndTileData.coord + offset.coord;

                        if (targetCoord.x < 0 || targetCoord.x >= width || targetCoord.y < 0 || targetCoord.y >= height)
                        {
                            isBlocked = true;
                            break;
                        }
                    }

                    if (isBlocked == false)
                    {
                        foreach (BuildingBaseOffset offset in largeRuneInfo.baseOffsets)
                        {
                            FloorIntVector2 targetCoord = rndTileData.coord + offset.coord;

                            TerrainGenTileData targetTileData = tileDatas[targetCoord.x, targetCoord.y];

                            targetTileData.occupiers = null;
                        }

                        rndTileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.Large_Runestone,
                            subRotation = UnityEngine.Random.Range(0, 360),
                        });

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only in GAME mode. It picks one start per player (at least one) and appends each to
    /// settings.players. A spot needs the rotated marker footprint on dry, rock-free land, a stone
    /// group centre within 25 tiles, and no stone deposit within one tile of the footprint. If all
    /// 250 attempts fail, the candidate closest to stone that passed the ground checks is used;
    /// with none at all, playerData keeps its default coord and rotation.
    /// </summary>
    private void GenerateStartingLocations()
    {
        if (gameMode != Game.Mode.GAME)
        {
            return;
        }

        // The offsets (-1, 0) and (1, 0) widen the marker footprint sideways, and both are rotated
        // with it.
        List<BuildingBaseOffset> hqSpecOccupiers = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        hqSpecOccupiers.Add(new BuildingBaseOffset()
        {
            coord = new FloorIntVector2(-1, 0)
        });
        hqSpecOccupiers.Add(new BuildingBaseOffset()
        {
            coord = new FloorIntVector2(1, 0)
        });

        int playerCount = settings.playerSpecs.Count;

        if (playerCount == 0)
        {
            playerCount = 1;
        }

        // The list is rebuilt from scratch on every Generate call.
        settings.players.Clear();

        for (int i = 0; i < playerCount; i++)
        {
            int safetyCounter = 250;

            TerrainGenPlayerData playerData = new TerrainGenPlayerData()
            {
                playerId = i
            };

            // Distance to the nearest stone group of the best rejected candidate so far. It starts
            // at MaxValue, so the first scored candidate always becomes the fallback.
            float stoneScore = float.MaxValue;

            const float ACCEPT_SCORE = 25.0f;

            bool foundValidPosition = false;

            while (foundValidPosition == false && safetyCounter-- > 0)
            {
                TerrainGenLandMass landMass = null;

                // Up to 31 draws look for a mass with at least 100 land tiles, 20 trees and 50
                // stone. If none qualifies, the last draw is still used.
                int safetyCounter2 = 30;
                do
                {
                    landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];

                    if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
                        break;
                    }
                } while (safetyCounter2-- > 0);

                if (landMass != null)
                {
                    TerrainGenTileData indexTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    FloorIntVector2 rndCoord = indexTileData.coord;

                    // Every rotation in directions is tried at the same random tile before a new
                    // tile is drawn.
                    foreach (FloorIntVector2 rotation in FloorIntVector2.directions)
                    {
                        UnityEngine.Debug.LogFormat("HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safetyCounter, rndCoord, rotation);

                        bool valid = true;

                        if (valid)
                        {
                            foreach (BuildingBaseOffset offset in hqSpecOccupiers)
                            {
                                FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(offset.coord, rotation.ToRotationInt());

                                FloorIntVector2 targetCoord = rndCoord + rotatedCoord;

                                if (targetCoord.x < 0 || targetCoord.y < 0 || targetCoord.x >= width || targetCoord.y >= height)
                                {
                                    valid = false;
                                    break;
                                }

                                TerrainGenTileData tileData = tileDatas[targetCoord.x, targetCoord.y];

                                UnityEngine.Debug.LogFormat("---- tileData[{0}]: IsBelowSeaLevel:{1}", tileData.coord, tileData.IsBelowSeaLevel());

                                // A footprint tile passing IsAllAboveHeight(116) makes this
                                // rotation invalid.
                                if (tileData.IsAllAboveHeight(116))
                                {
                                    valid = false;
                                }

                                if (tileData.IsBelowSeaLevel() == true)
                                {
                                    valid = false;
                                    break;
                                }

                                if (tileData.hasRock == true)
                                {
                                    valid = false;
                                    break;
                                }
                            }
                        }

                        if (valid)
                        {
                            bool isFree = false;

                            float tempScore = float.MaxValue;

                            // Measures the distance from the random tile to each stone group
                            // centre. Any group under 25 accepts the spot; otherwise the nearest
                            // distance is kept as a fallback score.
                            if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> groups))
                            {
                                foreach (TerrainGenSurfaceNaturalResourceGroup group in groups)
                                {
                                    float score = FloorIntVector2.Distance(rndCoord, group.centreCoord);

                                    if (score < ACCEPT_SCORE)
                                    {
                                        isFree = true;
                                        break;
                                    }

                                    if (score < tempScore)
                                    {
                                        tempScore = score;
                                    }
                                }
                            }

                            // A spot closer to stone than the current fallback replaces it, but
                            // the spot itself is still rejected.
                            if (isFree == false)
                            {
                                if (tempScore < stoneScore)
                                {
                                    playerData.coord = rndCoord;
                                    playerData.rotation = rotation;
                                    stoneScore = tempScore;
                                }

                                valid = false;
                            }
                        }

                        // Rejects spots where any tile within one step of the rotated footprint
                        // starts with a STONE natural resource occupier, keeping a one-tile gap
                        // between the start and stone deposits.
                        if (valid)
                        {
                            foreach (BuildingBaseOffset offset in hqSpecOccupiers)
                            {
                                for (int x = -1; x <= 1 && valid; x++)
                                {
                                    for (int y = -1; y <= 1 && valid; y++)
                                    {
                                        FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(offset.coord, rotation.ToRotationInt());
                                        FloorIntVector2 coord = rndCoord + rotatedCoord + new FloorIntVector2(x, y);

                                        if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                        {
                                            TerrainGenTileData tileData = tileDatas[coord.x, coord.y];

                                            if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers[0] is TerrainGenOccupierNaturalResource && (tileData.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE)
                                            {
                                                valid = false;
                                            }
                                        }
                                    }
                                }

                                if (valid == false)
                                {
                                    break;
                                }
                            }
                        }

                        if (valid)
                        {
                            playerData.coord = rndCoord;
                            playerData.rotation = rotation;
                            foundValidPosition = true;
                            break;
                        }
                    }
                }
            }

            UnityEngine.Debug.Log($"#TERRAINGEN# HQ: coord:{playerData.coord}rot:{playerData.rotation}");

            // Whatever the outcome, every tile within two steps of the rotated footprint loses its
            // occupiers, including trees, rocks, mines' markers and resources.
            foreach (BuildingBaseOffset offset in hqSpecOccupiers)
            {
                for (int x = -2; x <= 2; x++)
                {
                    for (int y = -2; y <= 2; y++)
                    {
                        FloorIntVector2 rotatedCoord = FloorIntVector2.Rotate(offset.coord, playerData.rotation.ToRotationInt());
                        FloorIntVector2 coord = playerData.coord + rotatedCoord + new FloorIntVector2(x, y);

                        if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                        {
                            TerrainGenTileData tileData = tileDatas[coord.x, coord.y];

                            tileData.ClearOccupiers();
                        }
                    }
                }
            }

            // Also clears the 7 × 7 block centred on the start coordinate.
            int clearWidth = 3;
            int clearHeight = 3;

            for (int x = -clearWidth; x <= clearWidth; x++)
            {
                for (int y = -clearHeight; y <= clearHeight; y++)
                {
                    FloorIntVector2 coord = playerData.coord + new FloorIntVector2(x, y);

                    if (coord.x >= 0 && coord.y >= 0 && coord.x < this.width && coord.y < this.height)
                    {
                        TerrainGenTileData tileData = tileDatas[coord.x, coord.y];

                        tileData.ClearOccupiers();
                    }
                }
            }

            settings.players.Add(playerData);

            if (playerData == null)
            {
                UnityEngine.Debug.LogError($"#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Copies the corner heights of each map tile into its land layer after OnGameGeneration. The
    /// extra column and row of tileDatas are not copied.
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
    /// Rebuilds the land and water masses from scratch over columns 1 to width - 1 and rows 0 to
    /// height - 1. Each tile not yet assigned starts a new mass, which the pathfinder step fills,
    /// so each connected area ends up with one id. A count above 0 first resets every scanned
    /// tile's ids, which the second call needs because the first call left them set.
    /// </summary>
    private void CalculateLandMasses(int count)
    {
        landMasses.Clear();
        landMassIdDict.Clear();

        waterMasses.Clear();
        waterMassIdDict.Clear();

        this.currentLandMassId = 0;
        this.totalWaterTiles = 0;
        this.totalPlayableTiles = 0;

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

                // ProcessLowHeight is called on each scanned tile before the sea-level test
                // decides which kind of mass the tile can start.
                tileData.ProcessLowHeight();

                if (tileData.landMassId == 0 && tileData.IsBelowSeaLevel() == false)
                {
                    currentLandMassId++;

                    TerrainGenLandMass landMass = new TerrainGenLandMass
                    {
                        id = this.currentLandMassId
                    };

                    landMass.AddTile(tileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, this.tileDatas, tileData, landMass);

                    // totalPlayableTiles and allPlayableTiles grow by each new mass's playable
                    // tiles.
                    totalPlayableTiles += landMass.playableTiles.Count;

                    foreach (TerrainGenTileData playableTile in landMass.playableTiles)
                    {
                        this.allPlayableTiles.Add(playableTile);
                    }

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }
                else if (tileData.waterMassId == 0 && tileData.IsBelowSeaLevel() == true)
                {
                    this.currentWaterMassId++;

                    TerrainGenWaterMass waterMass = new TerrainGenWaterMass
                    {
                        id = this.currentWaterMassId
                    };

                    waterMass.AddTile(tileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, tileData, waterMass);

                    // Adds the whole mass's tile count, which feeds the water share used for fish.
                    totalWaterTiles += waterMass.allTiles.Count;

                    waterMasses.Add(waterMass);
                    waterMassIdDict[waterMass.id] = waterMass;
                }
            }
        }
    }

    /// <summary>
    /// Runs the per-mass land group step only for the Little and Some water amounts.
    /// </summary>
    private void ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
        {
            foreach (TerrainGenLandMass landMass in landMasses)
            {
                landMass.ProcessLandGroups(this.width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Turns the occupiers stored by Generate into game objects tile by tile, then records each
    /// land layer's original heights. Natural resources, mountain mines, other flora and water
    /// content are created; occupiers whose typeId matches none of the three cases are passed over.
    /// Flora and mines are only created where IsValidFloraPosition succeeds, so an occupier can be
    /// dropped without notice.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTileLayer tileLayer = floorTiles[x, y].landLayer;

                List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;

                if (occupiers != null)
                {
                    foreach (TerrainGenOccupier occupier in occupiers)
                    {
                        switch (occupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                {
                                    TerrainGenOccupierNaturalResource terrainNaturalRes = occupier as TerrainGenOccupierNaturalResource;

                                    NaturalResource res = Game.instance.CreateNaturalResource(terrainNaturalRes.naturalResourceTypeId, tileLayer);

                                    // The resource's stored amount is applied right after
                                    // creation.
                                    res.AdjustAmount(terrainNaturalRes.amount);

                                    // Resource adjustments
                                    CachedList<FloorTileLayer> nTiles = ReusableData.GetLayerList();

                                    // For each land neighbour returned by
                                    // GetNonConnectedTopLandNeighbours, the two corners on the
                                    // edge facing the resource are set to the resource layer's
                                    // upper corner heights. The index pairs come from the
                                    // direction seen from each side, so they are matched
                                    // crosswise.
                                    res.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(nTiles);

                                    foreach (FloorTileLayer teg in nTiles)
                                    {
                                        int[] corners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(teg.coord - res.occupierData.mainBaseLayer.coord);
                                        int[] landCorners = FloorIntVector2.GetEntranceCornerIndicesFromDirection(res.occupierData.mainBaseLayer.coord - teg.coord);

                                        teg.SetCoreCornerHeight(landCorners[0], res.occupierData.mainBaseLayer.upperHeightData[corners[1]], true); // For player reveal
                                        teg.SetCoreCornerHeight(landCorners[1], res.occupierData.mainBaseLayer.upperHeightData[corners[0]], true); // For player reveal
                                    }

                                    // The pooled list is returned so it can be reused for the next
                                    // resource.
                                    ReusableData.Release(nTiles);
                                }
                                break;
                            case EntityInfo.Type.FLORA:
                                {
                                    // Mines are stored as FLORA occupiers, so the mine type is
                                    // tested first and plain flora second.
                                    TerrainGenOccupierMountainMine genMine = occupier as TerrainGenOccupierMountainMine;

                                    if (genMine != null)
                                    {
                                        FloorIntVector2 rotation = genMine.rotation;

                                        // Mines are created with a z offset of -3 and then bound
                                        // to their resource type.
                                        if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, rotation).isSuccess)
                                        {
                                            (Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, tileLayer, rotation, new UnityEngine.Vector3(0.0f, 0.0f, -3.0f), 0.0f, 1.0f, genMine.color, 1.0f) as MountainNaturalResourceMine).SetNaturalResource(genMine.naturalResourceTypeId);
                                        }
                                    }
                                    else
                                    {
                                        TerrainGenOccupierFlora genFlora = occupier as TerrainGenOccupierFlora;

                                        if (genFlora != null)
                                        {
                                            FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                                            // Plain flora always uses the default rotation; the
                                            // stored subRotation, offsets, scale and colour only
                                            // affect how it is drawn.
                                            if (Game.instance.IsValidFloraPosition(null, genFlora.floraTypeId, tileLayer, rotation).isSuccess)
                                            {
                                                Game.instance.CreateFlora(genFlora.floraTypeId, tileLayer, rotation, new UnityEngine.Vector3(genFlora.offsetX, genFlora.offsetY, genFlora.offsetZ), genFlora.subRotation, genFlora.scale, genFlora.color, 0.0f);
                                            }

                                        }
                                    }
                                }
                                break;

                            case EntityInfo.Type.WATER_CONTENT:
                                {
                                    if (occupier is TerrainGenOccupierWaterContent genWaterContent)
                                    {
                                        // Water content goes on the tile's top water layer rather
                                        // than the land layer.
                                        Game.instance.CreateWaterContent(genWaterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), genWaterContent.rotation);
                                    }
                                }
                                break;
                        }
                    }

                }

                // Called for every tile, with or without occupiers, after entity creation has
                // adjusted any heights.
                tileLayer.SetOriginalHeights();
            }
        }
    }

    public void PostGenerate(Game game)
    {

    }

    /// <summary>
    /// Bounds are width and height, so the extra vertex column and row of tileDatas count as
    /// outside.
    /// </summary>
    private bool TryGetTileData(FloorIntVector2 coord, out TerrainGenTileData tileData)
    {
        return TryGetTileData(coord.x, coord.y, out tileData);
    }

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
