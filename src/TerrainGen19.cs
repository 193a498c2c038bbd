/*
 * Builds a procedural map from a seed in two calls: Generate fills a private grid of
 * TerrainGenTileData and then copies its corner heights to the FloorData tiles, and
 * GenerateEntities later turns the occupiers recorded on that grid into game entities. Generate
 * runs one fixed pipeline over that shared state: Perlin terrain, land and water masses found by
 * flood fill, shore rocks and fish, deep-sea water content, surface resources and mountain shaft
 * mines, tree clusters, runestones, player start sites, and finally the heights. Each step reads
 * the flags and occupiers that earlier steps left on the grid, so changing the order changes both
 * placement rules and results. Unity's Random is seeded once, so the same seed gives the same map
 * only while the order and number of random calls stay the same.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen19 : TerrainGen {
    /// <summary>
    /// Corner grid of size (width+1) x (height+1). Each entry holds four corner heights, and
    /// neighbouring entries share vertices. The extra row and column let code index x+1 and y+1
    /// from any tile inside width x height.
    /// </summary>
    TerrainGenTileData[,] tileDatas;
    /// <summary>
    /// Rebuilt on each CalculateLandMasses call. Ids start at 1 so that 0 on a tile means "not yet
    /// assigned".
    /// </summary>
    List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Read by GenerateRunestones to pick random land tiles across all land masses.
    /// </summary>
    List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();
    int totalPlayableTiles;
    List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
    int totalWaterTiles;
    ColourRange currentColourRange;
    /// <summary>
    /// First holds the surface amount rolled for each resource type. GenerateNaturalResources then
    /// overwrites it with shaft-mine counts, and those counts are what GenerateStartingLocations
    /// reads.
    /// </summary>
    Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    int currentLandMassId;
    int currentWaterMassId;
    Game.Mode gameMode;

    int width;
    int height;
    FloorTile[,] floorTiles;
    MapGenerationSettings settings;

    int seed;
    XXHash xxHash;

    /// <summary>
    /// Default Perlin scales, replaced as a set when the biome supplies a core scale above zero. A
    /// larger divisor gives wider, smoother hills.
    /// </summary>
    double perlinScaleFactorCore = 30;
    float perlinScaleFactor2 = 2.5f;
    float perlinScaleFactor2Multiplier = 2f;
    float perlinScaleFactor3 = 0.4f;
    float perlinScaleFactor3Multiplier = 0.6f;

    /// <summary>
    /// Must run before GenerateEntities, because that method reads tileDatas, width, height and
    /// floorTiles as set here. The steps at the end run in a fixed order: each one tests occupiers,
    /// hasRock or reservation flags left by the steps before it.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode) {
        this.settings = settings;

        width = floorData.width;
        height = floorData.height;
        this.gameMode = gameMode;

        floorTiles = floorData.tiles;

        seed = settings.seed;
        // Seeds Unity's global Random for the whole pipeline, so results are reproducible only
        // while every step makes the same random calls in the same order. XXHash gets its own seed
        // and is reseeded per land mass for the shore pattern.
        Random.InitState(seed);
        xxHash = new XXHash(settings.seed);

        floorData.layerHeightBoundaries.Clear();
        // Find returns null when no biome entry matches settings.biomeType, which leaves the
        // height boundaries empty and the default Perlin scales in place.
        BiomeDataInfo biome = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo bio) => bio.biomeId == settings.biomeType);
        if (biome != null) {
            foreach (var boundary in biome.terrainHeightBoundaries) {
                var b = boundary;
                // Boundaries flagged addSeaHeight are stored relative to sea level, so
                // FloorData.seaLevel is added before the boundary is saved.
                if (b.addSeaHeight) {
                    b.height += FloorData.seaLevel;
                }

                floorData.layerHeightBoundaries.Add(b);
            }
            // The five scale values are copied together, and only when the core scale is positive.
            // A zero core scale would divide every noise coordinate by zero in GenerateTerrain.
            if (biome.perlinNoiseScaleFactorCore > 0) {
                this.perlinScaleFactorCore = biome.perlinNoiseScaleFactorCore;
                this.perlinScaleFactor2 = biome.perlinNoiseScaleFactor2;
                this.perlinScaleFactor2Multiplier = biome.perlinNoiseScaleFactor2Multiplier;
                this.perlinScaleFactor3 = biome.perlinNoiseScaleFactor3;
                this.perlinScaleFactor3Multiplier = biome.perlinNoiseScaleFactor3Multiplier;
            }
        }
        // These static bounds are shared by every TerrainGenTileData and are set before any tile
        // is built. Only the first rock band is used. With no bands the range falls back to 23 to
        // 28.
        if (settings.rockHeightBands.Count > 0) {
            TerrainGenTileData.mountainMin = settings.rockHeightBands[0].min;
            TerrainGenTileData.mountainMax = settings.rockHeightBands[0].max;
        } else {
            TerrainGenTileData.mountainMin = 23;
            TerrainGenTileData.mountainMax = 28;
        }

        // One more than the map size in each axis, because heights are sampled per vertex and a
        // tile reads its four surrounding vertices.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // The rock colour range picked here tints every mountain flora and shaft mine placed
        // later. Unknown biomes use the same range as Default.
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
            default:
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];
                break;
        }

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
    /// Samples three Perlin layers per vertex, sums them onto a base height, and stretches the
    /// result above sea level. It then finds land and water masses twice: once before and once
    /// after land groups are processed. Finally it lets every land mass finalise its tile lists.
    /// </summary>
    void GenerateTerrain() {
        int baseHeight = 100;
        float heightFactor = 70;

        MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountHeightTypeSpec;
        // The water-amount spec, when the active spec has one for this setting, replaces both the
        // base height and the height range. A higher base height raises more vertices above sea
        // level.
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out waterAmountHeightTypeSpec)) {
            baseHeight = waterAmountHeightTypeSpec.baseHeight;
            heightFactor = waterAmountHeightTypeSpec.heightRange;
        }

        Debug.LogFormat("baseHeight: {0}", baseHeight);
        Debug.LogFormat("heightFactor: {0}", heightFactor);

        // All tile data objects are created first, because the height pass below writes each
        // vertex into up to four neighbouring tiles, including ones to the left and below.
        for (int x = 0; x < width + 1; x++) {
            for (int y = 0; y < height + 1; y++) {
                tileDatas[x, y] = new TerrainGenTileData {
                    coord = new FloorIntVector2(x, y),
                    heightData = new int[4]
                };
            }
        }

        for (int x = 0; x < width + 1; x++) {
            for (int y = 0; y < height + 1; y++) {
                // Core layer: the result lies in 0 to heightFactor and is never negative. seed %
                // 10000 shifts the sample window per seed, and dividing by the core scale sets the
                // hill size.
                double a = (seed % 10000 + x) / perlinScaleFactorCore;
                double b = (seed % 10000 + y) / perlinScaleFactorCore;
                int heightChange = Mathf.FloorToInt(Mathf.PerlinNoise((float)a, (float)b) * heightFactor);


                // Broad layer, sampled at core times factor2 with a different seed offset so it
                // does not line up with the core layer. Subtracting 0.5 centres it, so it can
                // raise or lower a vertex by up to half of heightFactor times its multiplier.
                a = (seed % 11111 + x) / (perlinScaleFactorCore * perlinScaleFactor2);
                b = (seed % 11111 + y) / (perlinScaleFactorCore * perlinScaleFactor2);
                int heightChange2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)a, (float)b) - 0.5f) * (heightFactor * perlinScaleFactor2Multiplier));


                // Fine detail layer with a third offset. With the default factor3 of 0.4 its
                // features are smaller than the core layer's. It is also centred on zero.
                a = (seed % 9999 + x) / (perlinScaleFactorCore * perlinScaleFactor3);
                b = (seed % 9999 + y) / (perlinScaleFactorCore * perlinScaleFactor3);
                int heightChange3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)a, (float)b) - 0.5f) * (heightFactor * perlinScaleFactor3Multiplier));

                int height = baseHeight + heightChange + heightChange3 + heightChange2;

                int seaLevel = FloorData.seaLevel;
                int maxHeight2 = 130;
                int seaBandSize = 60;
                // Heights above sea level are stretched linearly so that 60 units above the sea
                // map to 130. For example, a vertex 30 above sea level ends up halfway between sea
                // level and 130. Heights at or below sea level are left as they are.
                if (height > seaLevel) {
                    float factor = (height - seaLevel) / (float)seaBandSize;
                    height = Mathf.FloorToInt(seaLevel + (maxHeight2 - seaLevel) * factor);
                }
                // Heights above 115 are steepened by three times their excess, so 120 becomes 135.
                // This pushes peaks well into the all-above-115 range that later steps treat as
                // too high.
                if (height > 115) {
                    height = height + Mathf.FloorToInt((height - 115) * 3f);
                }

                // Vertex (x,y) is corner 2 of tile (x,y), corner 3 of tile (x-1,y), corner 0 of
                // tile (x,y-1) and corner 1 of tile (x-1,y-1). So tile (4,7) takes corner 2 from
                // vertex (4,7), corner 3 from (5,7), corner 0 from (4,8) and corner 1 from (5,8).
                tileDatas[x, y].heightData[2] = height;

                if (x > 0) tileDatas[x - 1, y].heightData[3] = height;
                if (y > 0) tileDatas[x, y - 1].heightData[0] = height;
                if (x > 0 && y > 0) tileDatas[x - 1, y - 1].heightData[1] = height;

            }
        }

        // The first pass builds land masses so ProcessLandMassLandGroups can work on them. That
        // step may change tiles, so the second pass resets every mass id and floods again.
        CalculateLandMasses(0);

        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Runs over the same range as the land-mass scan, starting at column 1 and stopping before
        // width and height, so the extra row and column are never processed.
        for (int x = 1; x < width; x++) {
            for (int y = 0; y < height; y++) {
                tileDatas[x, y].ProcessLowHeight();
            }
        }

        int totalShoreCount = 0;
        foreach (var landMass in landMasses) {
            totalShoreCount += landMass.shoreTiles.Count;
            landMass.Finalise();
        }
    }

    /// <summary>
    /// For each land mass with enough shore, walks its shore tiles from last to first in
    /// alternating runs. Rock runs put mountain flora on the shore. Gap runs may start fish shoals
    /// through the pathfinder helper until that mass's fish budget is spent. Every mountain tile of
    /// every land mass then gets rock flora as well.
    /// </summary>
    void DecorateTerrainAndGenerateFish() {
        // Share of the map under water. A wetter map gives a smaller ratio and therefore more fish
        // per shore tile below.
        float waterRatio = totalWaterTiles / (float)(width * height);

        // A default-constructed spec is used when the active spec has no entry for this fish
        // amount type.
        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null) {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec)) {
                fishAmountTypeSpec = foundSpec;
            }
        }

        foreach (var landMass in landMasses) {
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit) {
                // Scales run lengths by shore size, clamped to 1..5. For example, 300 shore tiles
                // with a multiplier of 0.01 give 3, so later runs span roughly 45 to 150 tiles.
                int tileCount = Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);
                if (tileCount > 5) {
                    tileCount = 5;
                }
                if (tileCount < 1) {
                    tileCount = 1;
                }
                int fishForAreaToAllocate = Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);

                // The shore-to-water ratio is floored before multiplying, so shores shorter than
                // 80 times waterRatio get no fish. At waterRatio 0.5, 35 shore tiles give 0 and
                // 400 give 10, and a roll of 3 then allocates 30.
                fishForAreaToAllocate = Mathf.FloorToInt(fishForAreaToAllocate * Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * waterRatio)));

                // Reseeding XXHash per land mass makes the length of the first run depend only on
                // the seed and the mass id, not on how many Unity Random calls came before.
                xxHash.SetSeed(seed + landMass.id);
                int shoreCount = xxHash.Range(20 * tileCount, 30 * tileCount);
                int countToNextFish = 0;
                int shoalSize = 0;
                int countSinceLastFish = 0;
                bool fishTiles = true;

                int count = landMass.shoreTiles.Count;
                // Post-decrement walks indices from Count-1 down to 0. count is also the number of
                // tiles left, which limits where a shoal may start.
                while (count-- > 0) {
                    countSinceLastFish++;

                    // Despite its name, fishTiles marks a rock run. The walk always starts with
                    // one.
                    if (fishTiles) {
                        var shoreTile = landMass.shoreTiles[count];

                        // hasRock is set on this tile and on the three tiles to its right, above
                        // and diagonal. That 2x2 block is what the rock flora covers. The +1
                        // indices stay in range because tileDatas has an extra row and column.
                        shoreTile.hasRock = true;
                        tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
                        tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
                        tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;

                        shoreTile.AddOccupier(new TerrainGenOccupierFlora {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                            subRotation = UnityEngine.Random.Range(0f, 360f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                        });
                    } else if (countToNextFish == countSinceLastFish) {
                        // A shoal starts when the run position reaches countToNextFish. The helper
                        // receives the fish budget by ref and reduces it. Advancing
                        // countToNextFish afterwards allows more shoals later in the same gap run.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, shoalSize, ref fishForAreaToAllocate, landMass, tileDatas, landMass.shoreTiles[count],WaterContentID.ROCK_FISH);

                        countToNextFish += Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
                    }

                    shoreCount--;

                    // At the end of each run the walk flips between rock and gap runs and resets
                    // the in-run position. Later rock runs take 20..49 times tileCount tiles and
                    // gap runs take 15..39 times tileCount, because int Random.Range excludes its
                    // maximum.
                    if (shoreCount == 0) {
                        countSinceLastFish = 0;

                        fishTiles = !fishTiles;

                        if (fishTiles) {
                            shoreCount = Random.Range(20 * tileCount, 50 * tileCount);
                        } else {
                            shoreCount = Random.Range(15 * tileCount, 40 * tileCount);

                            if (fishForAreaToAllocate > 0) {
                                shoalSize = Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);
                                int minCount = 6;
                                // Keeps the first shoal at least 6 tiles from the start of the run
                                // and 6 from whichever comes first: the end of the run or the end
                                // of the shore list. With a run of 30, 100 tiles left and a
                                // multiplier of 0.5, maxCount is 24 and the start is drawn from
                                // 6..14.
                                int maxCount = Mathf.Min(shoreCount, count) - 6;
                                if (minCount < maxCount) {
                                    countToNextFish = Random.Range(minCount, minCount + Mathf.RoundToInt((maxCount - minCount) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                } else {
                                    // When the run or the remaining shore is too short for that
                                    // margin, the shoal size is zeroed for this run.
                                    shoalSize = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Runs for every land mass, including those skipped by the shore limit, and marks the
            // same 2x2 rock block around each mountain tile.
            foreach (TerrainGenTileData td in landMass.mountainTiles) {
                td.hasRock = true;
                td.AddOccupier(new TerrainGenOccupierFlora {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = Random.Range(0f, 360f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                });

                tileDatas[td.coord.x + 1, td.coord.y].hasRock = true;
                tileDatas[td.coord.x, td.coord.y + 1].hasRock = true;
                tileDatas[td.coord.x + 1, td.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Places deep-sea water content such as fishing spots in water masses with at least 10
    /// deep-sea tiles. Each item needs a free tile whose tiles 2 and 4 steps away in every
    /// direction are also free, and whose rotated footprint lies on the map. The step is skipped
    /// when no available building has the Fishing_Station type.
    /// </summary>
    void GenerateSeaFishingLocations() {
        bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists((BuildingInfo buildingInfo) => buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable);

        Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

        if (!hasFishingStation) {
            return;
        }
        if (totalWaterTiles == 0) {
            return;
        }

        List<TerrainGenWaterContentSpec> specs = new List<TerrainGenWaterContentSpec>();

        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null) {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec)) {
                fishAmountTypeSpec = foundSpec;
            }
        }

        // One spec per water content type, each with an amount rolled between that type's min and
        // max, where the max is exclusive for int ranges.
        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null) {
            var waterContentMinMax = fishAmountTypeSpec.deepSeaWaterContentMinMaxDict;
            foreach (var kvp in waterContentMinMax) {
                specs.Add(new TerrainGenWaterContentSpec {
                    waterContentTypeId = kvp.Key,
                    amount = Random.Range(kvp.Value.min, kvp.Value.max),
                });
            }
        }

        if (specs.Count == 0) {
            return;
        }

        var weightingList = new List<TerrainGenWaterMassWeighting>();
        foreach (var waterMass in waterMasses) {
            // Masses with fewer than 10 deep-sea tiles are left out. The rest are weighted by
            // their deep-sea tile count, so larger open seas are chosen more often.
            if (waterMass.deepSeaTiles.Count >= 10) {
                weightingList.Add(new TerrainGenWaterMassWeighting {
                    waterMass = waterMass,
                    weighting = waterMass.deepSeaTiles.Count,
                });
            }
        }

        if (weightingList.Count == 0) {
            return;
        }

        foreach (TerrainGenWaterContentSpec spec in specs) {
            WaterContentInfo info = spec.waterContentTypeId.ToInfo();

            // Up to 30 items per type. Each item is tried on up to 30 random tiles of one chosen
            // mass, so a crowded sea can end with fewer items than rolled.
            int safety = 30;
            while (spec.amount > 0 && safety-- > 0) {
                var weightedWaterMass = weightingList.GetWeightingEntry();

                int largeSafety = 30;
                while (largeSafety-- > 0) {
                    int randIndex = Random.Range(0, weightedWaterMass.waterMass.deepSeaTiles.Count);
                    TerrainGenTileData td = weightedWaterMass.waterMass.deepSeaTiles[randIndex];
                    if (td.occupiers != null && td.occupiers.Count > 0) {
                        continue;
                    }

                    bool isOccupied = false;
                    // Checking only the tiles 2 and 4 steps away, rather than every tile between,
                    // keeps a spacing between water contents and the sub-occupiers around them.
                    foreach (FloorIntVector2 direction in FloorIntVector2.allDirections) {
                        FloorIntVector2 checkCoord = td.coord + direction * 2;
                        if (TryGetTileData(checkCoord, out TerrainGenTileData checkTileData)) {
                            if (checkTileData.occupiers != null && checkTileData.occupiers.Count > 0) {
                                isOccupied = true;
                                break;
                            }
                        }
                        checkCoord = td.coord + direction * 4;
                        if (TryGetTileData(checkCoord, out checkTileData)) {
                            if (checkTileData.occupiers != null && checkTileData.occupiers.Count > 0) {
                                isOccupied = true;
                                break;
                            }
                        }
                    }
                    if (isOccupied) {
                        continue;
                    }

                    // Random.Range with int bounds excludes 3, so the index is 0, 1 or 2.
                    FloorIntVector2 direction2 = FloorIntVector2.directions[Random.Range(0, 3)];
                    var waterContentOccupier = new TerrainGenOccupierWaterContent {
                        coord = td.coord,
                        rotation = direction2,
                        waterContentTypeId = spec.waterContentTypeId
                    };

                    bool isFree = true;
                    // Only map bounds are checked for the footprint, not whether its tiles are
                    // water or already occupied. The anchor tile and its 2- and 4-step ring were
                    // checked above.
                    foreach (WaterContentBaseOffset baseOffset in info.baseOffsets) {
                        FloorIntVector2 ext = FloorIntVector2.Rotate(baseOffset.coord, direction2.ToRotationInt());
                        FloorIntVector2 coord = td.coord + ext;
                        if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height) {
                            isFree = false;
                            break;
                        }
                    }

                    if (isFree) {
                        td.AddOccupier(waterContentOccupier);
                        foreach (WaterContentBaseOffset baseOffset in info.baseOffsets) {
                            FloorIntVector2 ext = FloorIntVector2.Rotate(baseOffset.coord, direction2.ToRotationInt());
                            FloorIntVector2 coord = td.coord + ext;

                            TerrainGenTileData offsetTileData = tileDatas[coord.x, coord.y];
                            // Footprint tiles get a sub-occupier marker, so later occupier checks
                            // treat them as taken.
                            offsetTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                        }

                        spec.amount--;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls a surface amount per resource type and spreads it in clusters over land masses, chosen
    /// in proportion to their playable tiles. It then rolls a shaft-mine count per type and fits
    /// each mine against a mountain or open ground. A mine needs a 3x3 footprint, a rock-free
    /// reserved hole behind it and a clear side column, and the tiles in front of it are refilled
    /// with mountain rock.
    /// </summary>
    void GenerateNaturalResources() {
        int minResourceTypeAmount = 200;
        int maxResourceTypeAmount = 350;
        // Types not listed in the switch keep the 200 to 350 band.
        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                minResourceTypeAmount = 100;
                maxResourceTypeAmount = 180;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                minResourceTypeAmount = 150;
                maxResourceTypeAmount = 250;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                minResourceTypeAmount = 350;
                maxResourceTypeAmount = 500;
                break;
        }

        if (landMasses.Count == 0) {
            return;
        }

        if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null) {
            foreach (var resourceId in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict) {
                // The spec's surface multipliers and density multipliers are read per resource
                // type. Types without an entry get 1 below.
                naturalResourceMultiplierDict[resourceId.Key] = resourceId.Value.surfaceMultiplier;
                naturalResourceSurfaceDensityMultiplierDict[resourceId.Key] = resourceId.Value.surfaceDensityMultiplier;
            }
        }

        foreach (var resourceId in Game.instance.codex.GetNaturalResourceTypeIds()) {
            float amountMult = 1;
            if (naturalResourceMultiplierDict.TryGetValue(resourceId, out float result)) {
                amountMult = result;
            }

            if (naturalResourceSurfaceDensityMultiplierDict.ContainsKey(resourceId) == false) {
                naturalResourceSurfaceDensityMultiplierDict[resourceId] = 1;
            }

            // For example, Medium with a multiplier of 1.5 gives Random.Range(225, 375), so 225 to
            // 374.
            naturalResourceAmountDict [resourceId] = UnityEngine.Random.Range(Mathf.FloorToInt(minResourceTypeAmount * amountMult), Mathf.FloorToInt(maxResourceTypeAmount * amountMult));
        }

        foreach (var kvp in naturalResourceAmountDict) {
            int remainingAmount = kvp.Value;
            int largeSafety = 100;

            // Each pass places at most one cluster. The helper lowers remainingAmount, and after
            // 100 passes the type stops even if some amount is left.
            while (remainingAmount > 0 && largeSafety-- > 0) {
                // A roll over all playable tiles picks a land mass in proportion to its size. With
                // masses of 100 and 300 playable tiles, a roll of 250 passes the first total of
                // 100 and lands in the second, whose running total is 400.
                int totalCount = UnityEngine.Random.Range(0, totalPlayableTiles);
                TerrainGenLandMass landMass = null;
                int totalCount2 = 0;

                foreach (var noDust in landMasses) {
                    totalCount2 += noDust.totalPlayableTiles;
                    if (totalCount < totalCount2) {
                        landMass = noDust;
                        break;
                    }
                }

                // Masses with 30 or fewer land tiles never get surface resources, and the pass
                // counts toward the safety limit.
                if (landMass == null || landMass.landTiles.Count <= 30) {
                    continue;
                }

                // Cluster size is 20 to 79 times the type's density, then multiplied by the land
                // size in units of 200 tiles, rounded up and capped at 4. 500 land tiles give a
                // multiplier of 3.
                int spawnAmount = Mathf.FloorToInt(Random.Range(20, 80) * naturalResourceSurfaceDensityMultiplierDict[kvp.Key]);
                int multi = Mathf.CeilToInt(Mathf.Min(4f, landMass.landTiles.Count / 200f));
                spawnAmount *= multi;

                if (spawnAmount > remainingAmount) {
                    spawnAmount = remainingAmount;
                }

                TerrainGenTileData startTile = null;
                bool containsLandLayer = false;
                int tryForTileGroup = 20;

                while (!containsLandLayer && tryForTileGroup-- > 0) {
                    startTile = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                    // A start tile must have no occupiers, all corners above 94, and not all
                    // corners above 115, so it is above the low ground and below the peaks.
                    if (startTile.occupiers == null && startTile.IsAllAboveHeight(94) && !startTile.IsAllAboveHeight(115)) {
                        containsLandLayer = true;
                    }
                }

                if (startTile == null) {
                    continue;
                }

                TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup {
                    naturalResourceTypeId = kvp.Key,
                    amount = 0,
                    naturalResources = new List<TerrainGenOccupierNaturalResource>(),
                };

                FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, naturalResourceGroup, spawnAmount, ref remainingAmount, landMass, tileDatas, startTile);

                // Groups that ended with nothing placed are dropped rather than registered on the
                // land mass.
                if (naturalResourceGroup.amount > 0) {
                    naturalResourceGroup.Complete();
                    landMass.AddNaturalResourceGroup(naturalResourceGroup);
                }
            }
        }

        int minExtraShaftMineCount = 0;
        int maxExtraShaftMineCount = 0;
        // Types not listed here give 0 to 0, so only STONE and COAL can roll a mine, through their
        // extra count below.
        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                minExtraShaftMineCount = 1;
                maxExtraShaftMineCount = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                minExtraShaftMineCount = 2;
                maxExtraShaftMineCount = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                minExtraShaftMineCount = 3;
                maxExtraShaftMineCount = 4;
                break;
        }

        // STONE and COAL add one to the upper bound. Because int Random.Range excludes the max,
        // Medium STONE is Range(2, 3) and always 2, Medium for other types is Range(2, 2) and
        // gives 2, and Plenty STONE is Range(3, 5), giving 3 or 4.
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        foreach (var resourceId in Game.instance.codex.GetNaturalResourceTypeIds()) {
            naturalResourceExtraMountainMineCountDict.TryGetValue(resourceId, out int extraMountainMineCount);

            float amountMult = 1;
            if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null && CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(resourceId, out MapGenerationSpec.NaturalResourceSpec naturalResourceSpec)) {
                amountMult = naturalResourceSpec.shaftMultiplier;
            }

            naturalResourceAmountDict [resourceId] = UnityEngine.Random.Range(Mathf.RoundToInt(minExtraShaftMineCount * amountMult), Mathf.RoundToInt((maxExtraShaftMineCount + extraMountainMineCount) * amountMult));
        }

        var mineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // Tiles in front of the mine entrance in the mine's own frame, one and two rows ahead
        // across three columns. They are cleared and refilled with mountain rock after placement.
        List<FloorIntVector2> removeCoords = new List<FloorIntVector2> {
            new FloorIntVector2(0, 1),
            new FloorIntVector2(-1, 1),
            new FloorIntVector2(1, 1),
            new FloorIntVector2(0, 2),
            new FloorIntVector2(-1, 2),
            new FloorIntVector2(1, 2),
        };

        // Area behind the mine, two to four rows back. It must be dry and free of rock, mines and
        // reservations. Once the mine is placed it is reserved and cleared.
        List<FloorIntVector2> holeLayerCoords = new List<FloorIntVector2> {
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

        // Side column three tiles to the left. Used only as a test: if it is blocked, the mirrored
        // column on the right is tried, and one of the two must be clear.
        List<FloorIntVector2> convertCoords = new List<FloorIntVector2> {
            new FloorIntVector2(-3, -1),
            new FloorIntVector2(-3, -2),
            new FloorIntVector2(-3, -3),
            new FloorIntVector2(-3, -4),
        };

        List<BuildingBaseOffset> mountOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (var kvp in naturalResourceAmountDict) {
            int remainingAmount = kvp.Value;
            int safety = 100;

            while (remainingAmount > 0 && safety-- > 0) {
                // Unlike surface resources, mines pick a land mass uniformly, regardless of size.
                int areaRand = Random.Range(0, landMasses.Count);
                TerrainGenLandMass landMass = this.landMasses[areaRand];

                // Each entry already in shaftMineDict raises the size needed by 60. A mass with
                // two entries needs more than 200 land tiles for another mine.
                int areaMinTileCount = 80;
                if (landMass.shaftMineDict != null) {
                    areaMinTileCount += landMass.shaftMineDict.Count * 60;
                }

                if (landMass.landTiles.Count <= areaMinTileCount) {
                    continue;
                }

                bool mountainFound = false;
                int tryForPosition = 20;

                while (!mountainFound && tryForPosition-- > 0) {
                    TerrainGenTileData td = null;
                    FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                    // Half the time, and always when the mass has no mountain tiles, the mine is
                    // tried on open ground. Otherwise it is set against a mountain.
                    if (Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0) {
                        int extraSafety = 10;

                        // Up to 11 random tiles are drawn, stopping at the first one with no
                        // occupiers. If none is free, the last one drawn is kept.
                        do {
                            td = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                            if (td.occupiers == null) {
                                break;
                            }
                        } while (extraSafety-- > 0);

                        rotation = FloorIntVector2.directions[Random.Range(0, 3)];
                    } else {
                        TerrainGenTileData td2 = landMass.mountainTiles[Random.Range(0, landMass.mountainTiles.Count)];

                        // Mountain tiles with all corners above 113 are skipped. Otherwise the
                        // mine is placed 2 tiles out from the mountain, on a tile that is not rock
                        // and lies between heights 93 and 115, and it faces that direction.
                        if (td2.IsAllAboveHeight(113)) {
                            continue;
                        }

                        foreach (var dir in FloorIntVector2.directions) {
                            FloorIntVector2 coord = td2.coord + dir * 2;
                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                continue;
                            }

                            TerrainGenTileData td3 = tileDatas[coord.x, coord.y];

                            if (td3.IsAllAboveHeight(93) && !td3.IsAllAboveHeight(115) && !td3.hasRock) {
                                rotation = dir;
                                td = tileDatas[coord.x, coord.y];
                                break;
                            }
                        }

                    }

                    if (td == null) {
                        continue;
                    }
                    // Tries the 3x3 neighbourhood of the chosen tile as the mine centre, from
                    // (+1,+1) down to (-1,-1), and stops at the first centre that passes every
                    // check. Each failing break only leaves the inner loop, so the next offset is
                    // still tried.
                    for (int extention = 1; extention >= -1; extention--) {
                        for (int span = 1; span >= -1; span--) {
                            FloorIntVector2 shiftedCoord = new FloorIntVector2(td.coord.x + extention, td.coord.y + span);
                            if (shiftedCoord.x < 0 || shiftedCoord.y < 0 || shiftedCoord.x >= width || shiftedCoord.y >= height) {
                                mountainFound = false;
                                break;
                            }

                            TerrainGenTileData shiftedTd = tileDatas[shiftedCoord.x, shiftedCoord.y];


                            // The tile 2 steps along the facing direction from the centre must
                            // have no rock.
                            FloorIntVector2 mountainCoord = shiftedTd.coord + rotation * 2;
                            if (mountainCoord.x < 0 || mountainCoord.y < 0 || mountainCoord.x >= width || mountainCoord.y >= height) {
                                mountainFound = false;
                                break;
                            }
                            if (tileDatas[mountainCoord.x, mountainCoord.y].hasRock) {
                                mountainFound = false;
                                break;
                            }

                            mountainFound = true;

                            // The rotated mine footprint must be on the map, unoccupied, not part
                            // of another mine, not below sea level and not reserved.
                            foreach (BuildingBaseOffset baseOffset in mineInfo.baseOffsets) {
                                FloorIntVector2 baseCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
                                FloorIntVector2 coord = shiftedTd.coord + baseCoord;
                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                    mountainFound = false;
                                    break;
                                }
                                TerrainGenTileData baseTileData = tileDatas[coord.x, coord.y];
                                if (baseTileData.occupiers != null) {
                                    mountainFound = false;
                                    break;
                                }
                                if (baseTileData.hasMountainMine) {
                                    mountainFound = false;
                                    break;
                                }
                                if (baseTileData.IsBelowSeaLevel()) {
                                    mountainFound = false;
                                    break;
                                }
                                if (baseTileData.isFreeReserved) {
                                    mountainFound = false;
                                    break;
                                }
                            }
                            if (mountainFound) {
                                foreach (FloorIntVector2 removeCoord in holeLayerCoords) {
                                    FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord, rotation.ToRotationInt());
                                    FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                    if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= width || baseCoord.y >= height) {
                                        mountainFound = false;
                                        break;
                                    }
                                    TerrainGenTileData baseTileData = tileDatas[baseCoord.x, baseCoord.y];
                                    if (baseTileData.IsBelowSeaLevel()) {
                                        mountainFound = false;
                                        break;
                                    }
                                    if (baseTileData.hasRock) {
                                        mountainFound = false;
                                        break;
                                    }
                                    if (baseTileData.hasMountainMine) {
                                        mountainFound = false;
                                        break;
                                    }
                                    if (baseTileData.isFreeReserved) {
                                        mountainFound = false;
                                        break;
                                    }
                                }
                            }
                            if (mountainFound) {
                                foreach (FloorIntVector2 removeCoord in convertCoords) {
                                    FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord, rotation.ToRotationInt());
                                    FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                    if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= width || baseCoord.y >= height) {
                                        mountainFound = false;
                                        break;
                                    }
                                    TerrainGenTileData baseTileData = tileDatas[baseCoord.x, baseCoord.y];
                                    if (baseTileData.IsBelowSeaLevel()) {
                                        mountainFound = false;
                                        break;
                                    }
                                    if (baseTileData.hasRock) {
                                        mountainFound = false;
                                        break;
                                    }
                                    if (baseTileData.hasMountainMine) {
                                        mountainFound = false;
                                        break;
                                    }
                                }
                                // When the left column is blocked, the test is repeated with x
                                // negated, which checks the mirrored column three tiles to the
                                // right.
                                if (mountainFound == false) {
                                    mountainFound = true;
                                    foreach (FloorIntVector2 removeCoord in convertCoords) {
                                        FloorIntVector2 removeCoord2 = removeCoord;
                                        removeCoord2.x = -removeCoord2.x;
                                        FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord2, rotation.ToRotationInt());
                                        FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                        if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= width || baseCoord.y >= height) {
                                            mountainFound = false;
                                            break;
                                        }
                                        TerrainGenTileData baseTileData = tileDatas[baseCoord.x, baseCoord.y];
                                        if (baseTileData.IsBelowSeaLevel()) {
                                            mountainFound = false;
                                            break;
                                        }
                                        if (baseTileData.hasRock) {
                                            mountainFound = false;
                                            break;
                                        }
                                        if (baseTileData.hasMountainMine) {
                                            mountainFound = false;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!mountainFound) {
                                continue;
                            }

                            // The mine occupier goes on the centre tile with its rotation and
                            // colour. GenerateEntities later turns it into the mine flora.
                            shiftedTd.AddOccupier(new TerrainGenOccupierMountainMine {
                                naturalResourceTypeId = kvp.Key,
                                coord = shiftedTd.coord,
                                rotation = rotation,
                                color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                            });

                            foreach (BuildingBaseOffset baseOffset in mineInfo.baseOffsets) {
                                FloorIntVector2 baseCoord = FloorIntVector2.Rotate(baseOffset.coord, rotation.ToRotationInt());
                                FloorIntVector2 coord = shiftedTd.coord + baseCoord;

                                TerrainGenTileData baseTileData = tileDatas[coord.x, coord.y];

                                baseTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                // Footprint tiles are marked as mine tiles with sub-occupiers,
                                // which blocks later mines, rocks and other placements that check
                                // these flags.
                                baseTileData.hasMountainMine = true;
                            }

                            foreach (FloorIntVector2 removeCoord in holeLayerCoords) {
                                FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord, rotation.ToRotationInt());
                                FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                if (baseCoord.x >= 0 && baseCoord.y >= 0 && baseCoord.x < width && baseCoord.y < height) {
                                    tileDatas[baseCoord.x, baseCoord.y].isFreeReserved = true;
                                }
                            }

                            remainingAmount--;

                            foreach (FloorIntVector2 removeCoord in removeCoords) {
                                FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord, rotation.ToRotationInt());
                                FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                if (baseCoord.x >= 0 && baseCoord.y >= 0 && baseCoord.x < width && baseCoord.y < height) {
                                    var occupyTd = tileDatas[baseCoord.x, baseCoord.y];
                                    // Whatever occupied a front tile is removed before rock is
                                    // considered there.
                                    occupyTd.occupiers = null;

                                    bool playerMake = true;

                                    // Rock is put back only when every tile under its footprint is
                                    // on the map, not reserved, and holds no surface resource.
                                    // This keeps resource nodes and the reserved hole uncovered.
                                    foreach (BuildingBaseOffset baseOffset in mountOffsets) {
                                        FloorIntVector2 bCoord = new FloorIntVector2(baseCoord.x + baseOffset.coord.x, baseCoord.y + baseOffset.coord.y);
                                        if (tileDatas[bCoord.x, bCoord.y].occupiers != null) {
                                            foreach (var occ in tileDatas[bCoord.x, bCoord.y].occupiers) {
                                                // stop filling natural resource nodes
                                                if (occ.typeId == EntityInfo.Type.NATURAL_RESOURCE) {
                                                    playerMake = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (bCoord.x < 0 || bCoord.y < 0 || bCoord.x >= width || bCoord.y >= height) {
                                            playerMake = false;
                                            break;
                                        }

                                        if (tileDatas[bCoord.x, bCoord.y].isFreeReserved) {
                                            playerMake = false;
                                            break;
                                        }
                                    }

                                    if (playerMake) {
                                        occupyTd.AddOccupier(new TerrainGenOccupierFlora {
                                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                            offsetZ = Random.Range(-20f, -30f),
                                            subRotation = Random.Range(0f, 360f),
                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                        });
                                    }
                                }
                            }

                            // Registers the mine with the land mass, which raises the size
                            // requirement for the next mine on that mass.
                            landMass.AddShaftMine(kvp.Key);

                            foreach (FloorIntVector2 removeCoord in holeLayerCoords) {
                                FloorIntVector2 rotatedRemoveCoord = FloorIntVector2.Rotate(removeCoord, rotation.ToRotationInt());
                                FloorIntVector2 baseCoord = shiftedTd.coord + rotatedRemoveCoord;
                                // No bounds check is needed here, because every hole coordinate
                                // passed the bounds test during validation above. This also
                                // removes surface resources or trees that were there.
                                var occupyTd = tileDatas[baseCoord.x, baseCoord.y];
                                occupyTd.occupiers = null;
                            }
                            break;
                        }
                        if (mountainFound) {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Grows tree clusters on each land mass with more than 50 playable tiles, up to a target count
    /// set by biome and tree amount. Each cluster is a disc around an empty tile, thinned by a
    /// Perlin mask, on dry ground that is above a minimum height, not a peak and not rock.
    /// </summary>
    void GenerateTrees() {
        int totalTreeCount = 0;
        Debug.LogFormat("settings.treeAmountType: {0}", settings.treeAmountType);
        foreach (var landMass in this.landMasses) {
            if (landMass.playableTiles.Count <= 50) {
                continue;
            }

            int treeCount = 0;
            // For example, a Default biome with Medium trees on 1000 playable tiles targets 300
            // trees. Snow and Desert have no fallback case, so unlisted amount types, like
            // unlisted biomes, give no trees.
            switch (settings.biomeType) {
                case BiomeId.Default:
                    switch (settings.treeAmountType) {
                        case MapGenerationSettings.TreeAmountType.Few:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Medium:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Plenty:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                            break;
                        default:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
                            break;
                    }
                    break;
                case BiomeId.Snow:
                    switch (settings.treeAmountType) {
                        case MapGenerationSettings.TreeAmountType.Few:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Medium:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Plenty:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
                            break;
                    }
                    break;
                case BiomeId.Desert:
                    switch (settings.treeAmountType) {
                        case MapGenerationSettings.TreeAmountType.Few:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Medium:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                            break;
                        case MapGenerationSettings.TreeAmountType.Plenty:
                            treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                            break;
                    }
                    break;
            }

            int landTileCount = landMass.playableTiles.Count;
            int largeSafety = 100;
            // Up to 100 clusters per land mass. A cluster is always completed, so the final count
            // can go past the target.
            while (treeCount > 0 && largeSafety-- > 0) {
                TerrainGenTileData noDust = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                if (noDust.occupiers != null && noDust.occupiers.Count != 0) {
                    continue;
                }

                // Corners must all be above 91 to 94, since the int max of 95 is excluded. Masses
                // under 300 tiles always use 94, which keeps trees off their lower ground.
                int treeHeight = Random.Range(91, 95);
                if (landTileCount < 300) {
                    treeHeight = 94;
                }
                int size;
                float threshold;
                switch (settings.biomeType) {
                    case BiomeId.Snow:
                        size = Random.Range(8, 30);
                        threshold = Random.Range(0f, 0.6f);
                        break;
                    case BiomeId.Desert:
                        size = Random.Range(4, 8);
                        threshold = Random.Range(0.4f, 0.9f);
                        break;
                    default:
                        size = Random.Range(6, 24);
                        threshold = Random.Range(0f, 0.8f);
                        break;
                }

                FloraID floraTypeId = FloraID.CYPRESS_TREE;
                if (Random.Range(0f, 1f) < 0.4f) {
                    floraTypeId = FloraID.FIR_TREE;
                }

                // Scans a square of plus or minus size but keeps only tiles closer than size/2, so
                // a size of 10 fills a disc of radius 5.
                for (int i = -size; i <= size; i++) {
                    for (int j = -size; j <= size; j++) {
                        FloorIntVector2 tCoord = new FloorIntVector2(noDust.coord.x + i, noDust.coord.y + j);
                        float distance = FloorIntVector2.Distance(noDust.coord, new FloorIntVector2(noDust.coord.x + i, noDust.coord.y + j));

                        if (!(distance < size / 2f) || tCoord.x < 0 || tCoord.y < 0 || tCoord.x >= width || tCoord.y >= height) {
                            continue;
                        }

                        TerrainGenTileData td = tileDatas[tCoord.x, tCoord.y];
                        if (td.IsBelowSeaLevel() || !td.IsAllAboveHeight(treeHeight) || td.IsAllAboveHeight(115) || td.hasRock) {
                            continue;
                        }

                        // Adding largeSafety to the sample shifts the noise for each cluster. Only
                        // tiles whose noise is at or below the threshold get a tree, so a lower
                        // threshold gives a sparser cluster.
                        double a = (seed % 8888 + tCoord.x + largeSafety) / (perlinScaleFactorCore * 0.2f);
                        double b = (seed % 8888 + tCoord.y + largeSafety) / (perlinScaleFactorCore * 0.2f);

                        if (Mathf.PerlinNoise((float)a, (float)b) > threshold) {
                            continue;
                        }

                        switch (settings.biomeType) {
                            case BiomeId.Snow:
                                floraTypeId = FloraID.FIR_TREE;
                                break;
                            case BiomeId.Desert:
                                floraTypeId = FloraID.PALM_TREE;
                                break;
                            default:
                                // In the Default biome, tiles with any corner at or below sea
                                // level plus 4, and every tile on masses under 160 tiles, get
                                // palms instead of the cluster's cypress or fir.
                                if (!td.IsAllAboveHeight(FloorData.seaLevel + 4) || landTileCount < 160) {
                                    floraTypeId = FloraID.PALM_TREE;
                                }

                                break;
                        }

                        treeCount--;
                        totalTreeCount++;
                        landMass.treeCount++;

                        td.AddOccupier(new TerrainGenOccupierFlora {
                            floraTypeId = floraTypeId,
                            scale = Random.Range(0.8f, 1.4f),
                            subRotation = Random.Range(0, 360),
                            offsetX = Random.Range(-0.4f, 0.4f),
                            offsetY = Random.Range(-0.4f, 0.4f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTreeCount)
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places small and then large runestones on random playable tiles. The number of each is the
    /// total playable tiles divided by a tiles-per-stone figure rolled from the spec. Nothing is
    /// placed without land, with the None setting, or when the active spec has no entry for the
    /// setting.
    /// </summary>
    void GenerateRunestones() {
        if (landMasses.Count == 0) {
            return;
        }
        if (settings.runestoneAmountType == MapGenerationSettings.RunestoneAmountType.None) {
            return;
        }

        int smallRunestoneRandAmount = 0;
        int largeRunestoneRandAmount = 5;
        if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null && CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out MapGenerationSpec.RunestoneAmountTypeSpec runestoneSpec)) {
            int minFor1SmallRunestone = UnityEngine.Random.Range(runestoneSpec.playableTilesForSmallRunestoneMinAmount, runestoneSpec.playableTilesForSmallRunestoneMaxAmount);
            int minFor1LargeRunestone = UnityEngine.Random.Range(runestoneSpec.playableTilesForLargeRunestoneMinAmount, runestoneSpec.playableTilesForLargeRunestoneMaxAmount);
            // For example, 6000 playable tiles with a roll of 1500 tiles per stone give 4 small
            // runestones.
            smallRunestoneRandAmount = Mathf.FloorToInt(totalPlayableTiles / (float)minFor1SmallRunestone);
            largeRunestoneRandAmount = Mathf.FloorToInt(totalPlayableTiles / (float)minFor1LargeRunestone);
        } else {
            return;
        }

        var smallRunestoneInfo = FloraID.Small_Runestone.ToInfo();

        while (smallRunestoneRandAmount-- > 0) {
            int tryCount = 20;
            // Each stone gets up to 20 tries. A stone whose tries all hit occupied or edge tiles
            // is not placed.
            while (tryCount-- > 0) {
                TerrainGenTileData td = allPlayableTiles[Random.Range(0, allPlayableTiles.Count)];

                if (td.occupiers != null) {
                    continue;
                }

                bool outOfBounds = false;
                foreach (var offset in smallRunestoneInfo.baseOffsets) {
                    FloorIntVector2 coord = td.coord + offset.coord;
                    if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height) {
                        outOfBounds = true;
                        break;
                    }
                }

                if (outOfBounds) {
                    continue;
                }

                // Only the anchor tile must be free. The rest of the footprint is cleared of trees
                // or anything else before the stone is added.
                foreach (var offset in smallRunestoneInfo.baseOffsets) {
                    FloorIntVector2 coord = td.coord + offset.coord;
                    TerrainGenTileData offsetTileData = tileDatas[coord.x, coord.y];
                    offsetTileData.occupiers = null;
                }

                td.AddOccupier(new TerrainGenOccupierFlora {
                    floraTypeId = FloraID.Small_Runestone,
                    subRotation = Random.Range(0, 360)
                });

                break;
            }
        }

        var largeRunestoneInfo = FloraID.Large_Runestone.ToInfo();

        while (largeRunestoneRandAmount-- > 0) {
            int tryCount = 20;
            while (tryCount-- > 0) {
                TerrainGenTileData td = allPlayableTiles[Random.Range(0, allPlayableTiles.Count)];

                if (td.occupiers != null) {
                    continue;
                }

                bool outOfBounds = false;
                foreach (var offset in largeRunestoneInfo.baseOffsets) {
                    FloorIntVector2 coord = td.coord + offset.coord;
                    if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height) {
                        outOfBounds = true;
                        break;
                    }
                }

                if (outOfBounds) {
                    continue;
                }

                foreach (var offset in largeRunestoneInfo.baseOffsets) {
                    FloorIntVector2 coord = td.coord + offset.coord;
                    TerrainGenTileData offsetTileData = tileDatas[coord.x, coord.y];
                    offsetTileData.occupiers = null;
                }

                td.AddOccupier(new TerrainGenOccupierFlora {
                    floraTypeId = FloraID.Large_Runestone,
                    subRotation = Random.Range(0, 360)
                });

                break;
            }
        }
    }

    /// <summary>
    /// Chooses a start site and facing for each player in game mode. It looks for dry, rock-free,
    /// not-too-high ground on a land mass with enough land, trees and stone. When there are stone
    /// shaft mines, the site must be within 25 tiles of a surface stone group, with no stone node
    /// touching the footprint. It then clears the ground around the chosen site.
    /// </summary>
    void GenerateStartingLocations() {
        if (gameMode != Game.Mode.GAME) {
            return;
        }

        // The start marker's footprint is widened by one tile on each side, so every check and the
        // clearing below cover a slightly wider area.
        List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        baseOffsets.Add(new BuildingBaseOffset { coord = new FloorIntVector2(-1, 0) });
        baseOffsets.Add(new BuildingBaseOffset { coord = new FloorIntVector2(1, 0) });

        int playerCount = settings.playerSpecs.Count;

        // With no player specs a single start site is still generated.
        if (playerCount == 0) {
            playerCount = 1;
        }

        settings.players.Clear();

        for (int i = 0; i < playerCount; i++) {
            int safety = 250;
            TerrainGenPlayerData playerData = new TerrainGenPlayerData { playerId = i };

            float overallClosestDistToStone = float.MaxValue;
            float minCloseDistanceToStone = 25;

            bool found = false;
            while (!found && safety-- > 0) {
                TerrainGenLandMass landMass = null;
                int safety2 = 30;
                // Up to 31 random picks look for a mass with at least 100 land tiles, 20 trees and
                // 50 stone. If none qualifies, the last pick is used anyway.
                do {
                    landMass = landMasses[Random.Range(0, landMasses.Count)];
                    if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50) {
                        break;
                    }
                } while (safety2-- > 0);

                if (landMass == null) {
                    continue;
                }

                FloorIntVector2 startCoord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)].coord;

                foreach (FloorIntVector2 direction in FloorIntVector2.directions) {
                    bool hasSpace = true;
                    if (hasSpace) {
                        foreach (BuildingBaseOffset baseOffset in baseOffsets) {
                            FloorIntVector2 offsetBuilding = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
                            FloorIntVector2 checkCoord = startCoord + offsetBuilding;
                            if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height) {
                                hasSpace = false;
                                break;
                            }

                            TerrainGenTileData checkTileData = tileDatas[checkCoord.x, checkCoord.y];
                            // A tile with all corners above 116 blocks the site. Unlike the other
                            // checks it does not stop the loop, but hasSpace stays false.
                            if (checkTileData.IsAllAboveHeight(116)) {
                                hasSpace = false;
                            }
                            if (checkTileData.IsBelowSeaLevel()) {
                                hasSpace = false;
                                break;
                            }
                            if (checkTileData.hasRock) {
                                hasSpace = false;
                                break;
                            }
                        }
                    }

                    if (hasSpace) {
                        Debug.LogFormat("STONE AMOUNT! - naturalResourceAmountDict[NaturalResourceID.STONE]: {0}", naturalResourceAmountDict[NaturalResourceID.STONE]);

                        // The STONE entry now holds the shaft-mine count. Only when it is above
                        // zero must a site be within 25 tiles of a surface stone group's centre.
                        if (naturalResourceAmountDict.TryGetValue(NaturalResourceID.STONE, out int stoneAmount) && stoneAmount > 0) {
                            Debug.LogFormat("STONE AMOUNT! amount: {0}", stoneAmount);
                            bool isCloseEnoughToStone = false;
                            float closestDistToStone = float.MaxValue;

                            if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> groups)) {
                                foreach (var group in groups) {
                                    float dist = FloorIntVector2.Distance(startCoord, group.centreCoord);
                                    if (dist < minCloseDistanceToStone) {
                                        isCloseEnoughToStone = true;
                                        break;
                                    }
                                    if (dist < closestDistToStone) {
                                        closestDistToStone = dist;
                                    }
                                }
                            }

                            Debug.LogFormat("isCloseEnoughToStone: {0}", isCloseEnoughToStone);

                            // A site that is too far from stone is rejected but remembered when it
                            // is the closest seen so far. If all 250 tries fail, that site becomes
                            // the player's start.
                            if (!isCloseEnoughToStone) {
                                if (closestDistToStone < overallClosestDistToStone) {
                                    playerData.coord = startCoord;
                                    playerData.rotation = direction;
                                    overallClosestDistToStone = closestDistToStone;
                                }
                                hasSpace = false;
                            }
                        }
                    }

                    if (hasSpace) {
                        Debug.LogFormat("IS GOOD!!!  overallClosestDistToStone: {0}", overallClosestDistToStone);
                        foreach (BuildingBaseOffset baseOffset in baseOffsets) {
                            // Also rejects a site when any tile within one step of the footprint
                            // has a stone node as its first occupier, so the HQ does not sit on
                            // stone.
                            for (int i2 = -1; i2 <= 1 && hasSpace; i2++) {
                                for (int j2 = -1; j2 <= 1; j2++) {
                                    FloorIntVector2 offsetBuilding2 = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
                                    FloorIntVector2 checkCoord2 = startCoord + offsetBuilding2 + new FloorIntVector2(i2, j2);
                                    if (checkCoord2.x >= 0 && checkCoord2.y >= 0 && checkCoord2.x < width && checkCoord2.y < height) {
                                        TerrainGenTileData checkTileData2 = tileDatas[checkCoord2.x, checkCoord2.y];
                                        if (checkTileData2.occupiers != null && checkTileData2.occupiers.Count > 0 && checkTileData2.occupiers [0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource)checkTileData2.occupiers [0]).naturalResourceTypeId == NaturalResourceID.STONE) {
                                            hasSpace = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!hasSpace) {
                                break;
                            }
                        }
                    }

                    if (!hasSpace) {
                        continue;
                    }

                    playerData.coord = startCoord;
                    playerData.rotation = direction;
                    found = true;
                    break;
                }
            }
            Debug.Log("#TERRAINGEN# HQ: coord:" + playerData.coord.ToString() + "rot:" + playerData.rotation.ToString());

            // Clears every occupier within two tiles of the footprint, and then a 7x7 square
            // around the start tile, so the start area is free of trees, rocks and resources.
            foreach (BuildingBaseOffset baseOffset in baseOffsets) {
                for (int i2 = -2; i2 <= 2; i2++) {
                    for (int j2 = -2; j2 <= 2; j2++) {
                        FloorIntVector2 offsetBuilding2 = FloorIntVector2.Rotate(baseOffset.coord, playerData.rotation.ToRotationInt());
                        FloorIntVector2 checkCoord2 = playerData.coord + offsetBuilding2 + new FloorIntVector2(i2, j2);
                        if (checkCoord2.x >= 0 && checkCoord2.y >= 0 && checkCoord2.x < width && checkCoord2.y < height) {
                            tileDatas[checkCoord2.x, checkCoord2.y].ClearOccupiers();
                        }
                    }
                }
            }

            int zSize = 3;
            int xSize = 3;
            for (int m = -zSize; m <= zSize; m++) {
                for (int n = -xSize; n <= xSize; n++) {
                    FloorIntVector2 checkCoord3 = playerData.coord + new FloorIntVector2(m, n);
                    if (checkCoord3.x >= 0 && checkCoord3.y >= 0 && checkCoord3.x < width && checkCoord3.y < height) {
                        tileDatas[checkCoord3.x, checkCoord3.y].ClearOccupiers();
                    }
                }
            }

            settings.players.Add(playerData);

            if (playerData == null) {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Copies each tile's four corner heights from the generation grid into the floor's land layer.
    /// The extra row and column of tileDatas are not copied. OnGameGeneration runs on each tile
    /// before its heights are set.
    /// </summary>
    void ConfirmHeights() {
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                FloorTile landMass = floorTiles[x, y];

                landMass.OnGameGeneration();

                FloorTileLayer noDust = landMass.landLayer;
                noDust.SetTileHeight(tileDatas[x, y].heightData);

                noDust.InitTileHeights();
            }
        }
    }

    /// <summary>
    /// Flood-fills the map into land and water masses. Each unassigned tile seeds a new mass, and
    /// the pathfinder helper grows it and tags its tiles, so the id-zero test skips tiles already
    /// claimed. Pass 0 uses the ids from fresh tiles. Later passes reset the ids first.
    /// </summary>
    void CalculateLandMasses(int count) {
        landMasses.Clear();
        landMassIdDict.Clear();
        waterMasses.Clear();
        waterMassIdDict.Clear();

        currentLandMassId = 0;
        totalWaterTiles = 0;
        totalPlayableTiles = 0;
        if (count > 0) {
            for (int x = 1; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    TerrainGenTileData noDust = tileDatas[x, y];
                    noDust.landMassId = 0;
                    noDust.waterMassId = 0;
                }
            }
        }

        // The scan starts at column 1 and stops before width and height, so column 0 and the extra
        // row and column never seed a mass.
        for (int x = 1; x < width; x++) {
            for (int y = 0; y < height; y++) {
                TerrainGenTileData noDust = tileDatas[x, y];

                // ProcessLowHeight runs on each tile just before the sea-level test.
                noDust.ProcessLowHeight();
                if (noDust.landMassId == 0 && !noDust.IsBelowSeaLevel()) {
                    int currentLandMassId = this.currentLandMassId;
                    // Incremented before use, so the first land mass has id 1 and 0 stays free to
                    // mean unassigned.
                    currentLandMassId++;
                    TerrainGenLandMass landMass = new TerrainGenLandMass {
                        id = currentLandMassId,
                    };
                    landMass.AddTile(noDust);
                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, noDust, landMass);
                    totalPlayableTiles += landMass.playableTiles.Count;
                    this.currentLandMassId = currentLandMassId;

                    foreach (TerrainGenTileData td in landMass.playableTiles) {
                        allPlayableTiles.Add(td);
                    }

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;

                } else if (noDust.waterMassId == 0 && noDust.IsBelowSeaLevel()) {
                    int currentWaterMassId = this.currentWaterMassId;
                    currentWaterMassId++;
                    TerrainGenWaterMass waterMass = new TerrainGenWaterMass {
                        id = currentWaterMassId,
                    };
                    waterMass.AddTile(noDust);
                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, noDust, waterMass);
                    totalWaterTiles += waterMass.allTiles.Count;
                    this.currentWaterMassId = currentWaterMassId;

                    waterMasses.Add(waterMass);
                    waterMassIdDict[waterMass.id] = waterMass;
                }
            }
        }
    }

    /// <summary>
    /// Land groups are processed only for the Little and Some water settings. GenerateTerrain then
    /// rebuilds the masses, because this may change tiles.
    /// </summary>
    void ProcessLandMassLandGroups() {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some) {
            foreach (var landMass in landMasses) {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Turns the occupiers left on tileDatas by Generate into entities, so it must run after
    /// Generate on the same instance. Each tile's original heights are recorded, whether or not it
    /// has occupiers.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings) {
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                FloorTileLayer topLayer = floorTiles[x, y].landLayer;

                List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;

                if (occupiers != null) {
                    foreach (TerrainGenOccupier occupier in occupiers) {
                        switch (occupier.typeId) {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                TerrainGenOccupierNaturalResource naturalResourceOccupier = occupier as TerrainGenOccupierNaturalResource;
                                NaturalResource resource = Game.instance.CreateNaturalResource(naturalResourceOccupier.naturalResourceTypeId, topLayer);
                                resource.AdjustAmount(naturalResourceOccupier.amount);

                                // Each neighbouring top land layer that is not connected gets its
                                // two facing corners set to the heights of the resource's
                                // base-layer corners across the shared edge, so the edges meet.
                                // The pooled list is released afterwards.
                                List<FloorTileLayer> nonConnectedTopNeighbours = ReusableData.GetLayerList();
                                resource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(nonConnectedTopNeighbours);

                                foreach (FloorTileLayer neighbour in nonConnectedTopNeighbours) {
                                    int[] cornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbour.coord - resource.occupierData.mainBaseLayer.coord);
                                    int[] reverseCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(resource.occupierData.mainBaseLayer.coord - neighbour.coord);
                                    neighbour.SetCoreCornerHeight(reverseCornerIndices[0], resource.occupierData.mainBaseLayer.upperHeightData[cornerIndices[1]], true, false);
                                    neighbour.SetCoreCornerHeight(reverseCornerIndices[1], resource.occupierData.mainBaseLayer.upperHeightData[cornerIndices[0]], true, false);
                                }

                                ReusableData.Release(nonConnectedTopNeighbours);
                                break;
                            case EntityInfo.Type.FLORA:
                                // Mountain mines share the FLORA type, so the mine subclass is
                                // checked before plain flora. Occupiers whose cast fails create
                                // nothing.
                                TerrainGenOccupierMountainMine mountainMineOccupier = occupier as TerrainGenOccupierMountainMine;
                                if (mountainMineOccupier != null) {
                                    FloorIntVector2 rotation = mountainMineOccupier.rotation;

                                    // Entities are created only where IsValidFloraPosition
                                    // succeeds, so a stored occupier can still be dropped at this
                                    // stage.
                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLayer, rotation).isSuccess) {
                                        MountainNaturalResourceMine mountainNaturalResourceMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, topLayer, rotation, new Vector3(0, 0, -3), 0, 1, mountainMineOccupier.color, 1, default(Color)) as MountainNaturalResourceMine;
                                        mountainNaturalResourceMine.SetNaturalResource(mountainMineOccupier.naturalResourceTypeId);
                                    }
                                } else {

                                    TerrainGenOccupierFlora floraOccupier = occupier as TerrainGenOccupierFlora;
                                    if (floraOccupier != null) {
                                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
                                        if (Game.instance.IsValidFloraPosition(null, floraOccupier.floraTypeId, topLayer, rotation).isSuccess) {
                                            Game.instance.CreateFlora(floraOccupier.floraTypeId, topLayer, rotation, new Vector3(floraOccupier.offsetX, floraOccupier.offsetY, floraOccupier.offsetZ), floraOccupier.subRotation, floraOccupier.scale, floraOccupier.color, 0, default(Color));
                                        }
                                    }
                                }

                                break;
                            case EntityInfo.Type.WATER_CONTENT:
                                TerrainGenOccupierWaterContent waterContentOccupier = occupier as TerrainGenOccupierWaterContent;
                                if (waterContentOccupier != null) {
                                    // Water content is created on the tile's top water layer, not
                                    // on the land layer used for the other types.
                                    FloorTileLayer topWaterLayer = floorTiles[x, y].GetTopWaterLayer();
                                    Game.instance.CreateWaterContent(waterContentOccupier.waterContentTypeId, topWaterLayer, waterContentOccupier.rotation);
                                }

                                break;
                        }
                    }

                }

                topLayer.SetOriginalHeights();
            }
        }
    }

    public void PostGenerate(Game game) {

    }

    bool TryGetTileData(FloorIntVector2 coord, out TerrainGenTileData tileData) {
        return TryGetTileData(coord.x, coord.y, out tileData);
    }

    /// <summary>
    /// Bounds are width and height, not the array size, so the extra corner row and column are
    /// reported as absent.
    /// </summary>
    bool TryGetTileData(int x, int y, out TerrainGenTileData tileData) {
        tileData = null;

        if (x < 0 || x >= width || y < 0 || y >= height) {
            return false;
        }

        tileData = tileDatas[x, y];


        return true;
    }
}
