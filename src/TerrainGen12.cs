/*
 * Builds a procedural island map into a FloorData grid from MapGenerationSettings, then turns the
 * result into game entities. Generate seeds Unity's random generator and an XXHash from
 * settings.seed and runs a fixed pipeline: noise heights per grid corner, land and water masses,
 * shore rocks and fish shoals, deep-sea water content, surface resource clusters and mountain
 * mines, trees, player headquarters spots, and finally copying heights into the floor tiles. Each
 * stage reads and writes the shared tileDatas grid, whose occupier lists and rock, reservation and
 * mine flags let later stages avoid what earlier ones placed. GenerateEntities must run after
 * Generate, because it reads the width, floorTiles and tileDatas that Generate stored instead of
 * its own arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen12 : TerrainGen
{
    /// <summary>
    /// Working grid with one entry per tile plus an extra row and column, so every grid corner has
    /// an entry. Tiles at index width or height are never copied to the floor, but they still
    /// receive corner heights and rock flags from neighbours written at x+1 or y+1.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;
    /// <summary>
    /// Land masses from the latest CalculateLandMasses pass, in the order they were found; the
    /// dictionary maps each mass's id to the same object. Both are cleared and rebuilt on every
    /// pass.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Water masses, rebuilt alongside the land lists. Only masses with at least ten deep-sea tiles
    /// take part in GenerateSeaFishingLocations.
    /// </summary>
    private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
    /// <summary>
    /// Totals over all masses, reset by each CalculateLandMasses pass. The first weights which land
    /// mass receives surface resources; the second gives the water ratio that scales fish counts.
    /// </summary>
    private int totalPlayableTiles;
    private int totalWaterTiles;
    /// <summary>
    /// Rock colour range picked from the biome in Generate; every rock and mountain mine colour is
    /// drawn from it.
    /// </summary>
    private ColourRange currentColourRange;

    /// <summary>
    /// Id counters for new masses. The land counter restarts at zero on each CalculateLandMasses
    /// pass; the water counter is not reset there.
    /// </summary>
    private int currentLandMassId;
    private int currentWaterMassId;
    /// <summary>
    /// Starting locations are generated only when this is Game.Mode.GAME.
    /// </summary>
    private Game.Mode gameMode;

    /// <summary>
    /// Map size in tiles, copied from floorData in Generate. Every stage and GenerateEntities bound
    /// their loops and edge checks by these values, not by the size of the tileDatas array.
    /// </summary>
    private int width;
    private int height;
    /// <summary>
    /// Floor tiles of the map being generated. Only ConfirmHeights and GenerateEntities write to
    /// them.
    /// </summary>
    private FloorTile[,] floorTiles;
    private MapGenerationSettings settings;
    /// <summary>
    /// Seeds both Random and XXHash. Taken modulo different numbers, it also sets the sampling
    /// origin of each noise layer.
    /// </summary>
    private int seed;
    /// <summary>
    /// Hash-based generator, reseeded per land mass, so the first rock run length on each island
    /// depends only on the seed and the mass id, not on earlier Random calls.
    /// </summary>
    private XXHash xxHash;

    /// <summary>
    /// Per-resource targets. The dictionary first holds the number of surface units to spread, and
    /// is then refilled with the number of mountain mines.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Scales the surface amount range per resource. Only STONE gets an entry (1.5); every other
    /// type uses 1.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Added to the exclusive upper bound of the mountain mine count range; set to 1 for STONE and
    /// COAL only.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Divisor for noise coordinates. Neighbouring tiles differ by 1/30 in noise space, so the
    /// broad layer changes over roughly thirty tiles; the other layers use 2.5 times and 0.4 times
    /// this value.
    /// </summary>
    private double perlinScaleFactor = 30.0;


    /// <summary>
    /// Entry point. It stores the inputs in fields, seeds both generators and runs every stage in a
    /// fixed order.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        this.width = floorData.width;
        this.height = floorData.height;
        this.gameMode = gameMode;

        var width = this.width;
        var height = this.height;
        this.floorTiles = floorData.tiles;
        this.seed = settings.seed;
        // Seeding here makes every later Random.Range call repeatable for this seed. Each stage's
        // output depends on how many numbers the stages before it drew, so adding or reordering
        // Random calls changes everything after them.
        UnityEngine.Random.InitState(seed);

        this.xxHash = new XXHash(settings.seed);

        floorData.layerHeightBoundaries.Clear();
        // The biome is looked up in the codex by id. When no biome matches settings.biomeType,
        // Find returns null and the boundary list stays empty after the Clear above.
        BiomeDataInfo biome = Game.instance.codex.terrainInfo.biomes.Find(_biome => _biome.biomeId == settings.biomeType);
        if (biome != null)
        {
            foreach (TerrainHeightBoundary boundry in biome.terrainHeightBoundaries)
            {
                TerrainHeightBoundary newBoundary = boundry;
                // Boundaries flagged addSeaHeight are stored relative to sea level: a stored
                // height of 5 becomes FloorData.seaLevel + 5.
                if (newBoundary.addSeaHeight) newBoundary.height += FloorData.seaLevel;
                floorData.layerHeightBoundaries.Add(newBoundary);
            }
        }

        // mountainMin and mountainMax are static on TerrainGenTileData, so this sets the mountain
        // band for every tile data and must happen before the terrain is built. Only the first
        // rock band is used; with no bands the band is 23 to 28.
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

        // Sized one larger in each direction, because the corner-sharing writes in GenerateTerrain
        // and the rock flags at x+1 and y+1 reach index width and height.
        this.tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // Only Desert and Snow get their own rock colours; Default and any other biome use ROCK_5.
        switch (settings.biomeType)
        {
            case BiomeId.Default:       currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5]; break;
            case BiomeId.Desert:        currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6]; break;
            case BiomeId.Snow:          currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7]; break;
            default:                    currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5]; break;
        }

        // Order matters here. Rocks and fish need the shore and mountain tiles from
        // GenerateTerrain. Resources and trees skip tiles already occupied or flagged as rock.
        // Starting locations use the tree counts, stone totals and stone group centres gathered
        // earlier. ConfirmHeights then writes the final corner heights to the floor.
        GenerateTerrain();
        DecorateTerrainAndGenerateFish();
        GenerateSeaFishingLocations();
        GenerateNaturalResources();
        GenerateTrees();
        GenerateStartingLocations();
        ConfirmHeights();
    }

    /// <summary>
    /// Builds a height for every grid corner from three layered Perlin noise samples and reshapes
    /// the land part of the range. It writes each value to the four tiles that share that corner,
    /// then groups tiles into land and water masses.
    /// </summary>
    private void GenerateTerrain()
    {
        // Defaults used when the active spec has no entry for the chosen water amount: heights
        // start at 100 and the broad noise layer adds up to 70.
        int baseHeight = 100;
        float heightFactor = 70.0f;

        // A spec entry for the chosen water amount type replaces both defaults. Sea level is
        // fixed, so a higher baseHeight lifts more corners above it and leaves less water.
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(this.settings.waterAmountType, out MapGenerationSpec.WaterAmountHeightTypeSpec spec))
            {
                baseHeight = spec.baseHeight;
                heightFactor = spec.heightRange;
            }
        }

        Debug.LogFormat("baseHeight: {0}", baseHeight);
        Debug.LogFormat("heightFactor: {0}", heightFactor);

        //      0 3
        //      1 2

        for (int x = 0; x < width + 1; x++)
        {
            for (int z = 0; z < height + 1; z++)
            {
                // Every tile data gets its coordinate and four corner slots before any height is
                // written, because the second loop writes into neighbours at lower indices as well
                // as the current tile.
                tileDatas[x, z] = new TerrainGenTileData
                {
                    coord = new FloorIntVector2(x, z),
                    heightData = new int[4],
                };
            }
        }

        for (int x = 0; x < width + 1; x++)
        {
            for (int z = 0; z < height + 1; z++)
            {
                // Broad layer. seed % 10000 moves the sampling origin, so different seeds read
                // different parts of the noise field. valueA lies roughly between 0 and
                // heightFactor: noise 0.5 with a factor of 70 gives 35.
                double randomX1 = ((seed % 10000) + x) / perlinScaleFactor;
                double randomY1 = ((seed % 10000) + z) / perlinScaleFactor;
                int valueA = Mathf.FloorToInt(Mathf.PerlinNoise((float)randomX1, (float)randomY1) * heightFactor);

                // Very broad layer at 2.5 times the scale. Subtracting 0.5 centres it, so it adds
                // or removes up to about heightFactor: noise 0.25 with a factor of 70 gives
                // floor(-0.25 × 140) = -35.
                double randomX2 = ((seed % 11111) + x) / (perlinScaleFactor * 2.5);
                randomY1 = ((seed % 11111) + z) / (perlinScaleFactor * 2.5);
                int valueB = Mathf.FloorToInt((Mathf.PerlinNoise((float)randomX2, (float)randomY1) - 0.5f) * (heightFactor * 2));

                // Fine detail layer at 0.4 times the scale (12 tiles), centred the same way and
                // spanning about ±0.3 of heightFactor, which is ±21 for 70.
                double randomX3 = ((seed % 9999) + x) / (perlinScaleFactor * 0.4f);
                randomY1 = ((seed % 9999) + z) / (perlinScaleFactor * 0.4f);
                int valueC = Mathf.FloorToInt((Mathf.PerlinNoise((float)randomX3, (float)randomY1) - 0.5f) * (heightFactor * 0.6f));

                // Example: base 100, A 35, B -35 and C 10 give 110 before reshaping.
                int newValue = baseHeight + valueA + valueC + valueB;

                int minValue = FloorData.seaLevel;
                int maxValue = 130;
                int percentageAmount = 60;

                // Heights above sea level are stretched so that 60 units above sea level land on
                // 130: the rise is divided by 60 and multiplied by (130 - sea level). A rise of 30
                // ends halfway between sea level and 130. Heights at or below sea level are left
                // alone.
                if (newValue > minValue)
                {
                    float newRiseDiff = (float)(newValue - minValue) / percentageAmount;
                    newValue = Mathf.FloorToInt(minValue + ((maxValue - minValue) * newRiseDiff));
                }
                // Above 115 the excess is quadrupled (it is kept, and three times it is added),
                // which makes steep peaks: 120 becomes 120 + 15 = 135.
                if (newValue > 115)
                {
                    newValue += Mathf.FloorToInt((newValue - 115) * 3.0f);
                }

                // Each grid point is corner 2 of tile (x, z), corner 3 of tile (x-1, z), corner 0
                // of tile (x, z-1) and corner 1 of tile (x-1, z-1), so tiles that meet at a point
                // agree on its height. Read the other way, tile (a, b) takes corner 2 from point
                // (a, b), corner 3 from (a+1, b), corner 0 from (a, b+1) and corner 1 from (a+1,
                // b+1).
                tileDatas[x, z].heightData[2] = newValue;

                if (x > 0) tileDatas[x - 1, z].heightData[3] = newValue;
                if (z > 0) tileDatas[x, z - 1].heightData[0] = newValue;
                if (x > 0 && z > 0) tileDatas[x - 1, z - 1].heightData[1] = newValue;
            }
        }

        // The first pass finds masses from the raw heights, and ProcessLandGroups runs on those
        // masses. The second pass resets the ids and rebuilds all masses, so later stages see
        // masses built from the tile state after that step.
        CalculateLandMasses(0);
        ProcessLandMassLandGroups();
        CalculateLandMasses(1);

        // Low heights are processed again over the same range CalculateLandMasses scans, starting
        // at column 1.
        for (int x = 1; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                // process the low heights again.
                tileDatas[x, z].ProcessLowHeight();
            }
        }

        int totalShoreTiles = 0;
        // Finalise is called on each mass from the second pass. Masses from the first pass were
        // dropped by the Clear at the start of that pass.
        foreach (TerrainGenLandMass landMass in landMasses)
        {
            totalShoreTiles += landMass.shoreTiles.Count;
            landMass.Finalise();
        }
    }

    /// <summary>
    /// Walks each large enough land mass's shore tiles in alternating runs. Rock runs put a tall
    /// rock on every shore tile they cover; water runs leave the shore open and start fish shoals
    /// along it. Afterwards every mountain tile of every mass gets a tall rock, whatever the shore
    /// size.
    /// </summary>
    private void DecorateTerrainAndGenerateFish()
    {
        // Share of the map below sea level, used below to scale fish counts. Example: 3000 water
        // tiles on a 100 × 60 map give 0.5.
        float waterRatio = totalWaterTiles / (float)(width * height);

        // A default spec is used when the active spec has no entry for the fish amount type, so
        // the thresholds below then come from its field defaults.
        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(this.settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // Only masses with more shore tiles than shoreLimit get rock runs and shoals.
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
            {
                // islandSpace is clamped to 1..5 and scales every run length. Example: 200 shore
                // tiles × a multiplier of 0.02 = 4, so the first rock run is drawn from 80 to
                // about 120 tiles.
                int islandSpace = Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);
                if (islandSpace > 5) islandSpace = 5;
                if (islandSpace < 1) islandSpace = 1;

                // The random allocation is multiplied by floor(shore tiles / (80 × water ratio)).
                // With 200 shore tiles and a ratio of 0.5 the factor is floor(5) = 5. A mass with
                // fewer than 80 × ratio shore tiles gets a factor of 0 and no fish.
                int fishToGenerate = Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);
                fishToGenerate = Mathf.FloorToInt(fishToGenerate * Mathf.FloorToInt(landMass.shoreTiles.Count / (80 * waterRatio)));

                // Reseeding per mass makes the first run length depend only on the seed and the
                // mass id.
                xxHash.SetSeed(seed + landMass.id);
                int itt = xxHash.Range(20 * islandSpace, 30 * islandSpace);

                // Per-mass walk state: the shoal size for the current water run, the step at which
                // the next shoal starts, the steps since the run began, and whether the run is
                // rocks. The walk begins with a rock run.
                int shoalToGenerate = 0;
                int fishConnectedCount = 0;
                int fishIttCount = 0;
                bool isRocks = true;

                int tileCount = landMass.shoreTiles.Count;
                // Visits shore tiles from last to first. After the decrement, tileCount is both
                // the index of the current tile and the number of tiles still ahead.
                while (tileCount-- > 0)
                {
                    // fishIttCount counts steps since the current run began; it is reset to 0
                    // whenever the run flips.
                    fishIttCount++;

                    if (isRocks)
                    {
                        TerrainGenTileData shoreTileData = landMass.shoreTiles[tileCount];
                        shoreTileData.hasRock = true;
                        // The rock covers the tile and its +x, +y and diagonal neighbours. The
                        // extra row and column in tileDatas keep these indices inside the array at
                        // the far edge.
                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y].hasRock = true;
                        tileDatas[shoreTileData.coord.x, shoreTileData.coord.y + 1].hasRock = true;
                        tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y + 1].hasRock = true;

                        // Tall rock with a random z offset between -30 and -20, a random spin and
                        // a colour from the biome's rock range.
                        shoreTileData.AddOccupier(new TerrainGenOccupierFlora
                        {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = Random.Range(-20.0f, -30f),
                            subRotation = Random.Range(0.0f, 360.0f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                        });
                    }
                    else
                    {
                        // A shoal is drawn when the step count reaches fishConnectedCount. The
                        // target is then moved on by a random offset, so further shoals can start
                        // later in the same run; the call receives fishToGenerate by ref.
                        if (fishIttCount == fishConnectedCount)
                        {
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, shoalToGenerate, ref fishToGenerate, landMass, tileDatas, landMass.shoreTiles[tileCount], WaterContentID.ROCK_FISH);
                            fishConnectedCount += Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
                        }
                    }
                    itt--;
                    // When the current run's length is used up, the run type flips and a new
                    // length is drawn. Rock runs are 20 to 50 times islandSpace and water runs 15
                    // to 40 times: for islandSpace 4, that is 80–199 and 60–159.
                    if (itt == 0)
                    {
                        fishIttCount = 0;
                        isRocks = ! isRocks;
                        if (isRocks)
                        {
                            itt = Random.Range(20 * islandSpace, 50 * islandSpace);
                        }
                        else
                        {
                            itt = Random.Range(15 * islandSpace, 40 * islandSpace);
                            // A new water run gets a shoal size and the step of its first shoal
                            // only while fish remain; otherwise the values from before are kept.
                            if (fishToGenerate > 0)
                            {
                                shoalToGenerate = Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);

                                // The first shoal starts at least 6 steps into the run and leaves
                                // 6 steps before the run or the shore list ends. Example: itt 60,
                                // 100 tiles left and a multiplier of 0.5 give maxOffset = 54, and
                                // the start is drawn from 6 up to 6 + round(48 × 0.5) = 30. If
                                // maxOffset is not above 6, the run gets a shoal size of 0.
                                int minOffset = 6;
                                int maxOffset = Mathf.Min(itt, tileCount) - 6;
                                if (minOffset < maxOffset)
                                {
                                    fishConnectedCount = Random.Range(minOffset, minOffset + Mathf.RoundToInt(((float)maxOffset - minOffset) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                }
                                else
                                {
                                    shoalToGenerate = 0;
                                }
                            }
                        }
                    }
                }
            }

            // This loop is outside the shore-size check, so the mountain tiles of every mass get
            // rocks.
            foreach (TerrainGenTileData mountainData in landMass.mountainTiles)
            {
                mountainData.hasRock = true;
                mountainData.AddOccupier(new TerrainGenOccupierFlora
                {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = Random.Range(-20.0f, -30f),
                    subRotation = Random.Range(0.0f, 360.0f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                });

                tileDatas[mountainData.coord.x + 1, mountainData.coord.y].hasRock = true;
                tileDatas[mountainData.coord.x, mountainData.coord.y + 1].hasRock = true;
                tileDatas[mountainData.coord.x + 1, mountainData.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Places deep-sea water content of the types listed in the fish spec into large water masses.
    /// It returns early in four cases: when the codex lists no available Fishing_Station, when
    /// there is no water, when the spec yields no content, or when no water mass has ten or more
    /// deep-sea tiles.
    /// </summary>
    private void GenerateSeaFishingLocations()
    {
        bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists(buildingInfo => buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable);
        Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

        if (!hasFishingStation) return;
        if (totalWaterTiles == 0) return;

        List<TerrainGenWaterContentSpec> waterContentSpec = new List<TerrainGenWaterContentSpec>();

        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(this.settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
        {
            foreach (var pair in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
            {
                // Each content type gets a random target count drawn from its min/max pair.
                waterContentSpec.Add(new TerrainGenWaterContentSpec
                {
                    waterContentTypeId = pair.Key,
                    amount = UnityEngine.Random.Range(pair.Value.min, pair.Value.max),
                });
            }
        }

        if (waterContentSpec.Count == 0) return;

        List<TerrainGenWaterMassWeighting> weighting = new List<TerrainGenWaterMassWeighting>();

        foreach (TerrainGenWaterMass waterMass in waterMasses)
        {
            // Masses with fewer than ten deep-sea tiles are ignored. The rest are weighted by
            // their deep-sea tile count, so a mass with 300 such tiles carries three times the
            // weighting of one with 100.
            if (waterMass.deepSeaTiles.Count >= 10)
            {
                weighting.Add(new TerrainGenWaterMassWeighting
                {
                    waterMass = waterMass,
                    weighting = waterMass.deepSeaTiles.Count,
                });
            }
        }

        if (weighting.Count == 0) return;

        foreach (TerrainGenWaterContentSpec spec in waterContentSpec)
        {
            WaterContentInfo waterContentInfo = spec.waterContentTypeId.ToInfo();
            // Every placement attempt, successful or not, costs one of 30 outer tries. At most 30
            // of one type can therefore be placed, and fewer when tries fail.
            int safetyCount = 30;
            
            while (spec.amount > 0 && safetyCount-- > 0)
            {
                // Each outer try draws one weighted water mass, then tests up to 30 random
                // deep-sea tiles in it. The first tile that passes receives the content and ends
                // the try.
                TerrainGenWaterMassWeighting waterMassWeighting = CustomEnumExt.GetWeightingEntry(weighting);
                int safetyCount2 = 30;

                while (safetyCount2-- > 0)
                {
                    int rndIndex = Random.Range(0, waterMassWeighting.waterMass.deepSeaTiles.Count);
                    TerrainGenTileData deepSeaTile = waterMassWeighting.waterMass.deepSeaTiles[rndIndex];

                    // Tiles that already hold anything are skipped, including the sub-occupier
                    // markers left by earlier placements.
                    if (deepSeaTile.occupiers != null && deepSeaTile.occupiers.Count > 0) continue;

                    bool tooClose = false;
                    // Spacing rule: the tile is rejected if any tile two or four steps away along
                    // any of allDirections holds an occupier. Tiles off the map are not counted.
                    for (int i = 0; i < FloorIntVector2.allDirections.Length; i++)
                    {
                        FloorIntVector2 tryCoord = deepSeaTile.coord + FloorIntVector2.allDirections[i] * 2;
                        if (TryGetTileData(tryCoord, out TerrainGenTileData tileData))
                        {
                            if (tileData.occupiers != null && tileData.occupiers.Count > 0)
                            {
                                tooClose = true; break;
                            }
                        }
                        tryCoord = deepSeaTile.coord + FloorIntVector2.allDirections[i] * 4;
                        if (TryGetTileData(tryCoord, out TerrainGenTileData tileData2))
                        {
                            if (tileData2.occupiers != null && tileData2.occupiers.Count > 0)
                            {
                                tooClose = true; break;
                            }
                        }
                    }

                    if (tooClose) continue;

                    // The rotation is drawn from directions index 0, 1 or 2.
                    FloorIntVector2 rotation = FloorIntVector2.directions[Random.Range(0, 3)];

                    TerrainGenOccupierWaterContent occupier = new TerrainGenOccupierWaterContent
                    {
                        coord = deepSeaTile.coord,
                        rotation = rotation,
                        waterContentTypeId = spec.waterContentTypeId,
                    };

                    bool isValid = true;

                    // All footprint tiles are bounds-checked before anything is added, so a
                    // rejected spot leaves no partial footprint behind.
                    foreach (WaterContentBaseOffset waterOffset in waterContentInfo.baseOffsets)
                    {
                        FloorIntVector2 offset2 = FloorIntVector2.Rotate(waterOffset.coord, rotation.ToRotationInt());
                        FloorIntVector2 trueCoord = deepSeaTile.coord + offset2;

                        // The bounds use width and height, so footprints that touch the extra row
                        // or column are rejected.
                        if (trueCoord.x < 0 || trueCoord.x >= width || trueCoord.y < 0 || trueCoord.y >= height)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (!isValid) continue;
                    // The anchor tile holds the content itself. Each rotated footprint offset gets
                    // a sub-occupier, so spacing checks and later stages see those tiles as taken.
                    deepSeaTile.AddOccupier(occupier);

                    foreach (WaterContentBaseOffset waterOffset in waterContentInfo.baseOffsets)
                    {
                        FloorIntVector2 offset2 = FloorIntVector2.Rotate(waterOffset.coord, rotation.ToRotationInt());
                        FloorIntVector2 trueCoord = deepSeaTile.coord + offset2;

                        TerrainGenTileData subTile = tileDatas[trueCoord.x, trueCoord.y];
                        subTile.AddOccupier(new TerrainGenOccupierSubOccupier());
                    }

                    // Only a successful placement lowers the target; the break ends the tile
                    // search for this outer try.
                    spec.amount--;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs in two phases that share naturalResourceAmountDict. First, each resource type gets a
    /// total surface amount, spread in clusters over random land masses. Then the same dictionary
    /// is refilled with mountain mine counts, and mines are placed either on open land or facing
    /// out of mountain tiles.
    /// </summary>
    private void GenerateNaturalResources()
    {
        // This range applies to any amount type other than Few, Medium and Plenty.
        int naturalResourceAmountMin = 200;
        int naturalResourceAmountMax = 350;

        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:       naturalResourceAmountMin = 100; naturalResourceAmountMax = 180; break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:    naturalResourceAmountMin = 150; naturalResourceAmountMax = 250; break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:    naturalResourceAmountMin = 350; naturalResourceAmountMax = 500; break;
        }

        // With no land masses nothing is placed, including mines.
        if (landMasses.Count == 0) return;

        // Stone gets 1.5 times the range: with Medium, 150–250 becomes 225–375, with the upper
        // bound exclusive.
        naturalResourceMultiplierDict[NaturalResourceID.STONE] = 1.5f;

        // Every resource type the codex lists gets an amount, using a multiplier of 1 where none
        // is set.
        foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            float multiplier = 1.0f;
            if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out float outMultiplier))
            {
                multiplier = outMultiplier;
            }
            naturalResourceAmountDict[naturalResourceTypeId]
                = Random.Range(
                    Mathf.FloorToInt(naturalResourceAmountMin * multiplier), 
                    Mathf.FloorToInt(naturalResourceAmountMax * multiplier));
        }

        foreach (KeyValuePair<NaturalResourceID, int> pair in naturalResourceAmountDict)
        {
            int resourceAmount = pair.Value;
            // Up to 100 cluster attempts per resource; attempts that place nothing still count.
            int outerSafetyCount = 100;
            
            while (resourceAmount > 0 && outerSafetyCount-- > 0)
            {
                // The land mass is chosen with a chance proportional to its totalPlayableTiles, by
                // walking a running sum. With masses of 100 and 300, draws 0–99 pick the first and
                // 100–399 the second. If no running sum exceeds the draw, no mass is picked and
                // the attempt is spent.
                int rnd = Random.Range(0, totalPlayableTiles);
                TerrainGenLandMass landMass = null;
                int weightingMax = 0;
                foreach (TerrainGenLandMass tryLandMass in landMasses)
                {
                    weightingMax += tryLandMass.totalPlayableTiles;
                    if (rnd < weightingMax)
                    {
                        landMass = tryLandMass; break;
                    }
                }

                if (landMass != null)
                {
                    // Masses with 30 or fewer land tiles never get surface clusters.
                    if (landMass.landTiles.Count > 30)
                    {
                        // Cluster size is 20–79 units times min(4, land tiles / 200) rounded up.
                        // For example, 450 land tiles give ceil(2.25) = 3, so 60–237 units, capped
                        // at what remains for this resource.
                        int amount = Random.Range(20, 80);
                        int tileClusters = Mathf.CeilToInt(Mathf.Min(4, landMass.landTiles.Count / 200.0f));
                        amount = amount * tileClusters;
                        if (amount > resourceAmount) amount = resourceAmount;
                        
                        TerrainGenTileData tileData = null;
                        bool isGoodSpot = false;
                        
                        int clusterSafteyCount = 20;
                        
                        // Up to 20 random playable tiles are drawn to find a start tile with no
                        // occupier list, with all corners above 94 but not all above 115.
                        while (isGoodSpot == false && clusterSafteyCount-- > 0)
                        {
                            tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                            if (tileData.occupiers == null && tileData.IsAllAboveHeight(94) && ! tileData.IsAllAboveHeight(115))
                            {
                                isGoodSpot = true;
                            }
                        }

                        if (tileData != null)
                        {
                            TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup
                            {
                                naturalResourceTypeId = pair.Key,
                                amount = 0,
                                naturalResources = new List<TerrainGenOccupierNaturalResource>(),
                            };

                            // The drawing call receives resourceAmount by ref and fills the group.
                            // A group is completed and stored on the land mass only when it ends
                            // up holding some amount.
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, surfaceNaturalResourceGroup, amount, ref resourceAmount, landMass, tileDatas, tileData);

                            if (surfaceNaturalResourceGroup.amount > 0)
                            {
                                surfaceNaturalResourceGroup.Complete();
                                landMass.AddNaturalResourceGroup(surfaceNaturalResourceGroup);
                            }
                        }
                    }
                }
            }
        }

        // Generate Mountain Mines

        int resourceAmountMin = 0;
        // Mine counts per resource come from Random.Range(min, max + extra), with an exclusive
        // upper bound. Few gives 1 and Medium gives 2 for every type. Plenty gives 3, or 3–4 for
        // STONE and COAL because of their extra 1. Other amount types give 0.
        int resourceAmountMax = 0;
        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:       resourceAmountMin = 1; resourceAmountMax = 1; break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:    resourceAmountMin = 2; resourceAmountMax = 2; break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:    resourceAmountMin = 3; resourceAmountMax = 4; break;
        }

        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId, out int extraMountainMineCount);

            // This overwrites the surface totals with mine counts; the surface phase above has
            // already consumed them.
            naturalResourceAmountDict[naturalResourceTypeId]
                = Random.Range(
                    resourceAmountMin, 
                    resourceAmountMax + extraMountainMineCount);
        }

        // The mine flora's base offsets, rotated by side, give the tiles the mine itself covers.
        FloraInfo mountainMineInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // Three tiles wide at y +1 and +2 before rotation by the mine's side. These tiles are
        // cleared once a mine is placed, and each may receive a tall rock.
        List<FloorIntVector2> mountainMineOffsets = new List<FloorIntVector2>
        {
            new FloorIntVector2(0, 1), new FloorIntVector2(-1, 1), new FloorIntVector2(1, 1),
            new FloorIntVector2(0, 2), new FloorIntVector2(-1, 2), new FloorIntVector2(1, 2),
        };

        // Rows y -2 to -4 on the other side, five tiles wide and then three. They must be dry,
        // rock-free, mine-free and unreserved, and once a mine is placed they are reserved and
        // cleared.
        List<FloorIntVector2> mountainMineAllOffsets = new List<FloorIntVector2>
        {
            new FloorIntVector2(0, -2), new FloorIntVector2(-1, -2), new FloorIntVector2(-2, -2), new FloorIntVector2(1, -2), new FloorIntVector2(2, -2),
            new FloorIntVector2(0, -3), new FloorIntVector2(-2, -3), new FloorIntVector2(-1, -3), new FloorIntVector2(1, -3), new FloorIntVector2(2, -3),
            new FloorIntVector2(0, -4), new FloorIntVector2(-1, -4), new FloorIntVector2(1, -4),
        };

        // A column at x -3 beside the mine, covering y -1 to -4. It must be clear of water, rock
        // and mines, or else the mirror column at x +3 must be.
        List<FloorIntVector2> mountainMineSideFractureOffsets = new List<FloorIntVector2>
        {
            new FloorIntVector2(-3, -1), new FloorIntVector2(-3, -2), new FloorIntVector2(-3, -3), new FloorIntVector2(-3, -4),
        };

        // Footprint of a tall rock, used to test whether a rock fits on each tile of
        // mountainMineOffsets.
        List<BuildingBaseOffset> mountainBigRockOffset = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (KeyValuePair<NaturalResourceID, int> pair in naturalResourceAmountDict)
        {
            int resourceAmount = pair.Value;
            int outerSafetyCount = 100;

            while (resourceAmount > 0 && outerSafetyCount-- > 0)
            {
                // Unlike surface clusters, mines pick a land mass uniformly, whatever its size;
                // the size test below then rejects small masses.
                int landMassIndex = Random.Range(0, landMasses.Count);
                TerrainGenLandMass landMass = landMasses[landMassIndex];

                // A mass must have more than 80 land tiles plus 60 per entry already in its
                // shaftMineDict; with two entries that means 201 or more.
                int minLandMassSize = 80;
                if (landMass.shaftMineDict != null) minLandMassSize += landMass.shaftMineDict.Count * 60;
                if (landMass.landTiles.Count > minLandMassSize)
                {
                    bool isValidSpot = false;
                    int spotSafetyCount = 20;

                    // Up to 20 spot searches; the mountain branch's continue also spends one.
                    while (isValidSpot == false && spotSafetyCount-- > 0)
                    {
                        TerrainGenTileData tileData = null;
                        FloorIntVector2 side = FloorIntVector2.DEFAULT_ROTATION;
                        // search for a mountain tile for the mine on that side
                        if (Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0) // land mine
                        {
                            // reroll the mining location until an unoccupied tile is found
                            int rerolls = 10;
                            // Land mine branch, used half the time or whenever the mass has no
                            // mountain tiles. Up to 11 random playable tiles are drawn, stopping
                            // at the first with no occupier list; otherwise the last tile drawn
                            // goes on to the checks below.
                            do
                            {
                                tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];
                                // choose a playable tile not occupied
                                if (tileData.occupiers == null) break;
                            }
                            while (rerolls-- > 0);

                            // The facing is drawn from directions index 0, 1 or 2.
                            side = FloorIntVector2.directions[Random.Range(0, 3)];
                        }
                        else // mountain mine
                        {       
                            // Mountain branch: a random mountain tile, rejected when all its
                            // corners are above 113. The mine site is the first tile two steps
                            // away, in directions order, with all corners above 93, not all above
                            // 115 and no rock; side then points from the mountain to that tile. If
                            // no tile qualifies, tileData stays null and the search moves on.
                            TerrainGenTileData mountainTileData = landMass.mountainTiles[Random.Range(0, landMass.mountainTiles.Count)];
                            if (mountainTileData.IsAllAboveHeight(113))
                            {
                                // raise rejection rate for super high tiles.
                                continue;
                            }
                            // check one of the openings around the mountain tile
                            foreach (FloorIntVector2 dir in FloorIntVector2.directions)
                            {
                                // Candidate tiles that fall off the map are skipped.
                                FloorIntVector2 tryCoord = mountainTileData.coord + (dir * 2);
                                if (tryCoord.x < 0 || tryCoord.y < 0 || tryCoord.x >= width || tryCoord.y >= height) continue;

                                TerrainGenTileData tileData2 = tileDatas[tryCoord.x, tryCoord.y];

                                // Tile is away from sea tiles
                                // Tile is not part of a mountain itself
                                if (tileData2.IsAllAboveHeight(93) && !tileData2.IsAllAboveHeight(115) && !tileData2.hasRock)
                                {
                                    side = dir;

                                    tileData = tileDatas[tryCoord.x, tryCoord.y];
                                    break;
                                }
                            }
                        }
                        if (tileData != null)
                        {
                            // Each of the 3 × 3 tiles around the chosen tile is tried as the mine
                            // centre, from (+1, +1) down to (-1, -1). Failing the bounds or
                            // border-rock test breaks the inner y loop and moves on to the next x.
                            // Failing a footprint test moves on to the next y. A placement ends
                            // both loops.
                            for (int x = 1; x >= -1; x--)
                            {
                                for (int y = 1; y >= -1; y--)
                                {
                                    FloorIntVector2 midTileCoord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + y);
                                    if (midTileCoord.x < 0 || midTileCoord.y < 0 || midTileCoord.x >= width || midTileCoord.y >= height)
                                    {
                                        isValidSpot = false; break; ;
                                    }
                                    TerrainGenTileData midTileData = tileDatas[midTileCoord.x, midTileCoord.y];

                                    // The tile two steps along side from the centre must be on the
                                    // map and free of rock.
                                    FloorIntVector2 borderTileCoord = midTileData.coord + (side * 2);

                                    if (borderTileCoord.x < 0 || borderTileCoord.y < 0 || borderTileCoord.x >= width || borderTileCoord.y >= height)
                                    {
                                        isValidSpot = false; break;
                                    }
                                    if (tileDatas[borderTileCoord.x, borderTileCoord.y].hasRock)
                                    {
                                        isValidSpot = false; break; ;
                                    }

                                    isValidSpot = true;

                                    // check mine base offsets

                                    foreach (BuildingBaseOffset baseOffset in mountainMineInfo.baseOffsets)
                                    {
                                        FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, side.ToRotationInt());
                                        FloorIntVector2 baseOffsetCoord = midTileData.coord + rotatedOffset;
                                        if (baseOffsetCoord.x < 0 || baseOffsetCoord.y < 0 || baseOffsetCoord.x >= width || baseOffsetCoord.y >= height)
                                        {
                                            isValidSpot = false; break;
                                        }
                                        TerrainGenTileData tileData3 = tileDatas[baseOffsetCoord.x, baseOffsetCoord.y];

                                        if (tileData3.occupiers != null)
                                        {
                                            isValidSpot = false; break;
                                        }

                                        if (tileData3.hasMountainMine)
                                        {
                                            isValidSpot = false; break;
                                        }
                                        if (tileData3.IsBelowSeaLevel())
                                        {
                                            isValidSpot = false; break;
                                        }
                                        if (tileData3.isFreeReserved)
                                        {
                                            isValidSpot = false; break; ;
                                        }
                                    }
                                    // The strip on the far side must be on the map, dry, free of
                                    // rock and mines, and not reserved by another mine.
                                    if (isValidSpot)
                                    {
                                        // check mountain mine offsets

                                        foreach (FloorIntVector2 offsetToCheck in mountainMineAllOffsets)
                                        {
                                            FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(offsetToCheck, side.ToRotationInt());
                                            FloorIntVector2 offsetMiddleCoord = midTileData.coord + offsetCoord;
                                            if (offsetMiddleCoord.x < 0 || offsetMiddleCoord.y < 0 || offsetMiddleCoord.x >= width || offsetMiddleCoord.y >= height)
                                            {
                                                isValidSpot = false; break;
                                            }
                                            TerrainGenTileData tileData4 = tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y];
                                            if (tileData4.IsBelowSeaLevel())
                                            {
                                                isValidSpot = false; break;
                                            }
                                            if (tileData4.hasRock)
                                            {
                                                isValidSpot = false; break;
                                            }
                                            if (tileData4.hasMountainMine)
                                            {
                                                isValidSpot = false; break;
                                            }
                                            if (tileData4.isFreeReserved)
                                            {
                                                isValidSpot = false; break; ;
                                            }
                                        }
                                    }
                                    if (isValidSpot)
                                    {
                                        // If the fracture column on the -x side fails, the column
                                        // mirrored to +x is tried, with x negated before rotation;
                                        // only one side has to pass.
                                        foreach (FloorIntVector2 offsetToCheck in mountainMineSideFractureOffsets)
                                        {
                                            FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(offsetToCheck, side.ToRotationInt());
                                            FloorIntVector2 offsetMiddleCoord = midTileData.coord + offsetCoord;
                                            if (offsetMiddleCoord.x < 0 || offsetMiddleCoord.y < 0 || offsetMiddleCoord.x >= width || offsetMiddleCoord.y >= height)
                                            {
                                                isValidSpot = false; break;
                                            }
                                            TerrainGenTileData tileData4 = tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y];
                                            if (tileData4.IsBelowSeaLevel())
                                            {
                                                isValidSpot = false; break;
                                            }
                                            if (tileData4.hasRock)
                                            {
                                                isValidSpot = false; break;
                                            }
                                            if (tileData4.hasMountainMine)
                                            {
                                                isValidSpot = false; break;
                                            }
                                        }

                                        if (! isValidSpot) // Try Opposite Side
                                        {
                                            isValidSpot = true;
                                            foreach (FloorIntVector2 offsetToCheck in mountainMineSideFractureOffsets)
                                            {
                                                FloorIntVector2 rotatedOffsetCoord = offsetToCheck;
                                                rotatedOffsetCoord.x = -rotatedOffsetCoord.x;
                                                
                                                FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(rotatedOffsetCoord, side.ToRotationInt());
                                                FloorIntVector2 offsetMiddleCoord = midTileData.coord + offsetCoord;
                                                if (offsetMiddleCoord.x < 0 || offsetMiddleCoord.y < 0 || offsetMiddleCoord.x >= width || offsetMiddleCoord.y >= height)
                                                {
                                                    isValidSpot = false; break;
                                                }
                                                TerrainGenTileData tileData4 = tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y];
                                                if (tileData4.IsBelowSeaLevel())
                                                {
                                                    isValidSpot = false; break;
                                                }
                                                if (tileData4.hasRock)
                                                {
                                                    isValidSpot = false; break;
                                                }
                                                if (tileData4.hasMountainMine)
                                                {
                                                    isValidSpot = false; break;
                                                }
                                            }
                                        }
                                    }

                                    if (isValidSpot)
                                    {
                                        // On placement, the centre tile gets the mine occupier
                                        // with its side and colour. The base tiles get
                                        // sub-occupiers and hasMountainMine, and the all-offsets
                                        // strip is reserved.
                                        midTileData.AddOccupier(new TerrainGenOccupierMountainMine
                                        {
                                            naturalResourceTypeId = pair.Key,
                                            coord = midTileData.coord,
                                            rotation = side,
                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                        });
                                        foreach (BuildingBaseOffset baseOffset in mountainMineInfo.baseOffsets)
                                        {
                                            FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(baseOffset.coord, side.ToRotationInt());
                                            FloorIntVector2 baseOffsetMiddleCoord = midTileData.coord + rotatedOffset;
                                            TerrainGenTileData tileData3 = tileDatas[baseOffsetMiddleCoord.x, baseOffsetMiddleCoord.y];
                                            tileData3.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            tileData3.hasMountainMine = true;
                                        }

                                        foreach (FloorIntVector2 offsetToCheck in mountainMineAllOffsets)
                                        {
                                            FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(offsetToCheck, side.ToRotationInt());
                                            FloorIntVector2 offsetMiddleCoord = midTileData.coord + offsetCoord;
                                            if (offsetMiddleCoord.x >= 0 && offsetMiddleCoord.y >= 0 && offsetMiddleCoord.x < width && offsetMiddleCoord.y < height)
                                            {
                                                // The reservation keeps later mines out of this
                                                // strip and refuses tall rocks whose footprint would
                                                // reach it.
                                                tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y].isFreeReserved = true;
                                            }
                                        }

                                        resourceAmount--;

                                        // Each tile of mountainMineOffsets is wiped. It gets a
                                        // tall rock only when the rock's whole footprint is on the
                                        // map, holds no natural resource occupier and is not
                                        // reserved.
                                        foreach (FloorIntVector2 offset in mountainMineOffsets)
                                        {
                                            FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(offset, side.ToRotationInt());
                                            FloorIntVector2 offsetMiddleCoord = midTileData.coord + rotatedOffset;
                                            if (offsetMiddleCoord.x >= 0 && offsetMiddleCoord.y >= 0 && offsetMiddleCoord.x < width && offsetMiddleCoord.y < height)
                                            {
                                                TerrainGenTileData tileData2 = tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y];

                                                tileData2.occupiers = null;

                                                bool validSpot = true;
                                                foreach (BuildingBaseOffset mountainRockOffset in mountainBigRockOffset)
                                                {
                                                    FloorIntVector2 mountainRockOffsetCoord = new FloorIntVector2(offsetMiddleCoord.x + mountainRockOffset.coord.x, offsetMiddleCoord.y + mountainRockOffset.coord.y);

                                                    if (mountainRockOffsetCoord.x < 0 || mountainRockOffsetCoord.y < 0 || mountainRockOffsetCoord.x >= width || mountainRockOffsetCoord.y >= height)
                                                    {
                                                        validSpot = false;
                                                        break;
                                                    }

                                                    // A tall rock is refused if any tile of its
                                                    // footprint holds a natural resource occupier.
                                                    if (tileDatas[mountainRockOffsetCoord.x, mountainRockOffsetCoord.y].occupiers != null)
                                                    {
                                                        foreach (TerrainGenOccupier occupier in tileDatas[mountainRockOffsetCoord.x, mountainRockOffsetCoord.y].occupiers)
                                                        {
                                                            if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                            {
                                                                validSpot = false;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (tileDatas[mountainRockOffsetCoord.x, mountainRockOffsetCoord.y].isFreeReserved)
                                                    {
                                                        validSpot = false;
                                                        break;
                                                    }
                                                }

                                                if (validSpot)
                                                {
                                                    tileData2.AddOccupier(new TerrainGenOccupierFlora
                                                    {
                                                        floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                        offsetZ = Random.Range(-20.0f, -30f),
                                                        subRotation = Random.Range(0.0f, 360.0f),
                                                        color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                                    });
                                                }
                                            }
                                        }

                                        // AddShaftMine grows the entry count that raises the
                                        // minimum land size for the next mine on this mass.
                                        landMass.AddShaftMine(pair.Key);

                                        // process all offsets removals
                                        foreach (FloorIntVector2 offset in mountainMineAllOffsets)
                                        {
                                            // These tiles are cleared without a bounds check.
                                            // Placement only gets here after every one of them has
                                            // passed the bounds test above.
                                            FloorIntVector2 rotatedOffset = FloorIntVector2.Rotate(offset, side.ToRotationInt());
                                            FloorIntVector2 offsetMiddleCoord = midTileData.coord + rotatedOffset;
                                            TerrainGenTileData tileData2 = tileDatas[offsetMiddleCoord.x, offsetMiddleCoord.y];

                                            tileData2.occupiers = null;
                                        }

                                        // Ends the y loop after one mine; the isValidSpot check
                                        // below then ends the x loop.
                                        break;
                                    }
                                }
                                if (isValidSpot) break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scatters trees in noise-shaped clusters over land masses with more than 50 playable tiles.
    /// Each mass's tree budget is a fraction of its playable tiles, set by biome and tree amount.
    /// Each of up to 100 attempts picks an unoccupied centre tile and plants trees on the
    /// qualifying tiles in a disc around it.
    /// </summary>
    private void GenerateTrees()
    {
        // Running total across all masses. It feeds the tree colour and is separate from each
        // mass's own treeCount, which the start-location search reads.
        int treeCount = 0;

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {
                int amount = 0;
                // Example: 400 playable tiles in the Default biome with Medium give floor(400 ×
                // 0.3) = 120. Snow and Desert have no default case, so other tree amount types
                // give 0 there, and biomes not listed get no trees.
                switch (settings.biomeType)
                {
                    case BiomeId.Snow:
                    {
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:      amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f); break;
                            case MapGenerationSettings.TreeAmountType.Medium:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f); break;
                            case MapGenerationSettings.TreeAmountType.Plenty:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f); break;
                        }
                    }
                    break;
                    case BiomeId.Desert:
                    {
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:      amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f); break;
                            case MapGenerationSettings.TreeAmountType.Medium:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f); break;
                            case MapGenerationSettings.TreeAmountType.Plenty:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f); break;
                        }
                    }
                    break;
                    case BiomeId.Default:
                    {
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:      amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f); break;
                            case MapGenerationSettings.TreeAmountType.Medium:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f); break;
                            case MapGenerationSettings.TreeAmountType.Plenty:   amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f); break;
                            default:                                            amount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f); break;
                        }
                    }
                    break;
                }

                // The mass's playable tile count, used for the small-island rules below.
                int tileCount = landMass.playableTiles.Count;
                int safetyCount = 100;
                // The budget is checked only between attempts, so a single cluster can plant more
                // trees than remain.
                while (amount > 0 && safetyCount-- > 0)
                {
                    // Attempt centre: a random playable tile with no occupiers. An occupied draw
                    // wastes the attempt.
                    TerrainGenTileData tileData = landMass.playableTiles[Random.Range(0, landMass.playableTiles.Count)];

                    if (tileData.occupiers == null || tileData.occupiers.Count == 0)
                    {
                        // The cluster disc radius is half of minTreeDistance, so 24 gives tiles
                        // within 12 of the centre. seaDistance is the height every corner must
                        // exceed: 91–94, fixed at 94 for masses under 300 playable tiles.
                        int minTreeDistance = 10;
                        float minPerlinNoiseVal = 0.5f;
                        int seaDistance = Random.Range(91, 95);
                        if (tileCount < 300) seaDistance = 94;

                        switch (settings.biomeType)
                        {
                            case BiomeId.Snow: minTreeDistance = Random.Range(8, 30); minPerlinNoiseVal = Random.Range(0.0f, 0.6f); break;
                            case BiomeId.Desert: minTreeDistance = Random.Range(4, 8); minPerlinNoiseVal = Random.Range(0.4f, 0.9f); break;
                            default: minTreeDistance = Random.Range(6, 24); minPerlinNoiseVal = Random.Range(0.0f, 0.8f); break;
                        }

                        FloraID floraType = FloraID.CYPRESS_TREE;

                        // The species for each cluster starts as cypress, or fir with a 40%
                        // chance; the biome switch below can replace it.
                        if (Random.Range(0.0f, 1.0f) < 0.4f) floraType = FloraID.FIR_TREE;

                        for (int x = -minTreeDistance; x <= minTreeDistance; x++)
                        {
                            for (int z = -minTreeDistance; z <= minTreeDistance; z++)
                            {
                                FloorIntVector2 tryCoord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + z);

                                // Only tiles whose Distance from the centre is below
                                // minTreeDistance / 2 are considered; the square loop only bounds
                                // the search.
                                if (FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + z)) < minTreeDistance / 2.0f)
                                {
                                    if (tryCoord.x >= 0 && tryCoord.y >= 0 && tryCoord.x < width && tryCoord.y < height)
                                    {
                                        TerrainGenTileData treeSpotTileData = tileDatas[tryCoord.x, tryCoord.y];

                                        // A tree tile must be above sea level, have all corners
                                        // above seaDistance but not all above 115, and carry no
                                        // rock.
                                        if (! treeSpotTileData.IsBelowSeaLevel() && treeSpotTileData.IsAllAboveHeight(seaDistance) && ! treeSpotTileData.IsAllAboveHeight(115) && ! treeSpotTileData.hasRock)
                                        {
                                            float perlinNoiseVal = 0.0f;

                                            // Noise at 0.2 times the scale (6 tiles) decides which
                                            // tiles in the disc get trees. Adding safetyCount
                                            // moves the sample for each attempt, so clusters at
                                            // nearby centres get different patterns.
                                            double sampleX1 = ((float)(seed % 8888) + tryCoord.x + safetyCount) / (perlinScaleFactor *0.2f);
                                            double sampleY1 = ((float)(seed % 8888) + tryCoord.y + safetyCount) / (perlinScaleFactor *0.2f);
                                            perlinNoiseVal = Mathf.PerlinNoise((float)sampleX1, (float)sampleY1);

                                            // A lower minPerlinNoiseVal lets fewer tiles pass,
                                            // giving sparser clusters; desert thresholds of
                                            // 0.4–0.9 pass more tiles per cluster than snow's
                                            // 0–0.6.
                                            if (perlinNoiseVal <= minPerlinNoiseVal)
                                            {
                                                switch (settings.biomeType)
                                                {
                                                    case BiomeId.Snow: floraType = FloraID.FIR_TREE; break;
                                                    case BiomeId.Desert: floraType = FloraID.PALM_TREE; break;
                                                    default:
                                                    {
                                                        // In the default biome, a tree becomes a palm when
                                                        // its tile does not have all corners above sea level
                                                        // + 4, or when the mass has under 160 playable
                                                        // tiles.
                                                        if (treeSpotTileData.IsAllAboveHeight(FloorData.seaLevel + 4) == false || tileCount < 160)
                                                        {
                                                            floraType = FloraID.PALM_TREE; 
                                                        }

                                                        break;
                                                    }
                                                }
                                                
                                                // Each planted tree lowers the budget and raises
                                                // both the global count and the mass's own tree
                                                // count.
                                                amount--;
                                                treeCount++;
                                                landMass.treeCount++;

                                                // The colour comes from the seed plus the running
                                                // tree count across all masses, so each tree's tint
                                                // is fixed by its order of planting.
                                                treeSpotTileData.AddOccupier(new TerrainGenOccupierFlora
                                                {
                                                    floraTypeId = floraType,
                                                    scale = Random.Range(0.8f, 1.4f),
                                                    subRotation = Random.Range(0, 360),
                                                    offsetX = Random.Range(-0.4f, 0.4f),
                                                    offsetY = Random.Range(-0.4f, 0.4f),
                                                    color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(this.seed + treeCount),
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
    }

    /// <summary>
    /// Game mode only. Finds one headquarters spot per player spec, or one spot if there are none, and
    /// clears the ground around it.
    /// </summary>
    private void GenerateStartingLocations()
    {  
        // Outside Game.Mode.GAME the method returns before settings.players is cleared, so any
        // existing entries stay.
        if (gameMode != Game.Mode.GAME) return;
        // The footprint is the start marker's base offsets plus one tile on each side along x, all
        // rotated with the chosen direction.
        List<BuildingBaseOffset> hqBuildingData = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        hqBuildingData.Add(new BuildingBaseOffset { coord = new FloorIntVector2(-1,0)});
        hqBuildingData.Add(new BuildingBaseOffset { coord = new FloorIntVector2(1,0)});

        // One headquarters per player spec, or a single one when there are none.
        int amount = settings.playerSpecs.Count;
        if (amount == 0) amount = 1;

        // players is cleared and refilled in index order, so player ids run from 0 to amount - 1.
        settings.players.Clear();

        for (int i = 0; i < amount; i++)
        {
            // Up to 250 tile tries per player; each try tests every direction at one tile.
            int safetyCount = 250;
            TerrainGenPlayerData playerData = new TerrainGenPlayerData
            {
                playerId = i,
            };

            // closestFarthestStoneDistance holds the nearest stone distance of the best fallback
            // spot found so far, meaning a spot with no stone group within 25 tiles.
            float closestFarthestStoneDistance = float.MaxValue;
            float closeEnoughStoneDistance = 25.0f;

            bool isValidSpot = false;

            while (! isValidSpot && safetyCount-- > 0)
            {

                TerrainGenLandMass searchLandMass = null;

                int outerSafetyCount = 30;

                // Up to 31 random draws look for a mass with at least 100 land tiles, 20 trees and
                // 50 stone in naturalResourceDict. If none matches, the last mass drawn is used.
                do
                {
                    searchLandMass = landMasses[Random.Range(0, landMasses.Count)];
                    if (searchLandMass.landTiles.Count >= 100
                        && searchLandMass.treeCount >= 20
                        && searchLandMass.naturalResourceDict != null
                        && searchLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE)
                        && searchLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50
                        )
                    {
                        break;
                    }
                }
                while (outerSafetyCount-- > 0);
            
                if (searchLandMass != null)
                {
                    // One random playable tile per try; all directions are tested at it before a
                    // new tile is drawn.
                    FloorIntVector2 rndCoord = searchLandMass.playableTiles[Random.Range(0, searchLandMass.playableTiles.Count)].coord;
                    FloorIntVector2 tryCoord;
                                
                    foreach (FloorIntVector2 dir in FloorIntVector2.directions)
                    {
                        Debug.LogFormat("HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safetyCount, rndCoord, dir);

                        // For each direction, the footprint must be on the map, not below sea
                        // level and free of rock. A tile with all corners above 116 also fails the
                        // direction, but the loop still goes on to the next tile.
                        bool isValid = true;

                        if (isValid == true)
                        {
                            foreach (BuildingBaseOffset hqBaseOffset in hqBuildingData)
                            {
                                FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(hqBaseOffset.coord, dir.ToRotationInt());
                                tryCoord = rndCoord + offsetCoord;

                                if (tryCoord.x < 0 || tryCoord.y < 0 || tryCoord.x >= width || tryCoord.y >= height)
                                {
                                    isValid = false;
                                    break;
                                }

                                TerrainGenTileData tileData = tileDatas[tryCoord.x, tryCoord.y];

                                Debug.LogFormat("---- tileData[{0}]: IsBelowSeaLevel:{1}", tileData.coord, tileData.IsBelowSeaLevel());
                                if (tileData.IsAllAboveHeight(116))
                                {
                                    isValid = false;
                                }

                                if (tileData.IsBelowSeaLevel())
                                {
                                    isValid = false;
                                    break;
                                }
                                if (tileData.hasRock)
                                {
                                    isValid = false;
                                    break;
                                }
                            }
                        }

                        if (isValid == true)
                        {
                            // Measures the distance from the tile to each stone group centre on
                            // this mass. Any centre closer than 25 marks the spot as near stone;
                            // otherwise the smallest distance is kept. With no stone groups, it
                            // stays float.MaxValue.
                            bool tooCloseToStone = false;
                            float searching = float.MaxValue;

                            if (searchLandMass.surfaceNaturalResourceGroupDict != null)
                            {
                                if (searchLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> stoneGroups))
                                {
                                    foreach (TerrainGenSurfaceNaturalResourceGroup stoneGroup in stoneGroups)
                                    {
                                        float d = FloorIntVector2.Distance(rndCoord, stoneGroup.centreCoord);

                                        if (d < closeEnoughStoneDistance)
                                        {
                                            tooCloseToStone = true;
                                            break;
                                        }
                                        else if (d < searching)
                                        {
                                            searching = d;
                                        }
                                    }
                                }
                            }

                            // Keep track of the placement closest to a stone group that is not too close to it.
                            if (tooCloseToStone == false)
                            {
                                // A spot with no stone group within 25 is never accepted here. It
                                // only replaces the fallback when its nearest stone group is
                                // closer than the fallback's, and then isValid is cleared.
                                // Example: fallbacks at 40 and then 30 leave the 30 spot stored.
                                if (searching < closestFarthestStoneDistance)
                                {
                                    playerData.coord = rndCoord;
                                    playerData.rotation = dir;
                                    closestFarthestStoneDistance = searching;
                                }
                                isValid = false;
                            }
                        }
                    
                        // Reached only when some stone group is within 25. The spot is accepted
                        // unless a tile within one step of the footprint has a STONE natural
                        // resource as its first occupier.
                        if (isValid == true)
                        {
                            foreach (BuildingBaseOffset hqBaseOffset in hqBuildingData)
                            {
                                for (int z = -1; z <= 1; z ++)
                                {
                                    for (int y = -1; y <= 1; y++)
                                    {
                                        FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(hqBaseOffset.coord, dir.ToRotationInt());
                                        tryCoord = rndCoord + offsetCoord + new FloorIntVector2(z, y);

                                        if (tryCoord.x >= 0 && tryCoord.y >= 0 && tryCoord.x < width && tryCoord.y < height)
                                        {
                                            TerrainGenTileData tileData = tileDatas[tryCoord.x, tryCoord.y];
                                            if (tileData.occupiers != null && tileData.occupiers.Count > 0)
                                            {
                                                if (tileData.occupiers[0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource)tileData.occupiers[0]).naturalResourceTypeId == NaturalResourceID.STONE)
                                                {
                                                    isValid = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (isValid == false) break;
                                }
                                if (isValid == false) break;
                            }
                        }

                        // Acceptance ends both the direction loop and the try loop. If every try
                        // fails, playerData keeps the best fallback, or its initial coord and
                        // rotation when none was stored.
                        if (isValid == true)
                        {
                            playerData.coord = rndCoord;
                            playerData.rotation = dir;
                            isValidSpot = true;
                            break;
                        }

                    }
                }
            }
                              
            Debug.LogFormat("#TERRAINGEN# HQ: coord:{0}rot:{1}", playerData.coord, playerData.rotation);
            // Clear occupiers
            foreach (BuildingBaseOffset hqBaseOffset in hqBuildingData)
            {
                // Clears a 5 × 5 area around every footprint tile, removing trees, rocks and
                // resources from the start site.
                for (int z = -2; z <= 2; z ++)
                {
                    for (int y = -2; y <= 2; y ++)
                    {
                        FloorIntVector2 offsetCoord = FloorIntVector2.Rotate(hqBaseOffset.coord, playerData.rotation.ToRotationInt());
                        FloorIntVector2 tryCoord = playerData.coord + offsetCoord + new FloorIntVector2(z,y);
                        if (tryCoord.x >= 0 && tryCoord.y >= 0 && tryCoord.x < width && tryCoord.y < height)
                        {
                            TerrainGenTileData tileData = tileDatas[tryCoord.x, tryCoord.y];
                            tileData.ClearOccupiers();
                        }
                    }
                }
            }

            // This 7 × 7 clear is centred on playerData.coord, not on each footprint tile.
            int buffer = 3;
            for (int z = -buffer; z <= buffer; z ++)
            {
                for (int y = -buffer; y <= buffer; y ++)
                {
                    FloorIntVector2 tryCoord = playerData.coord + new FloorIntVector2(z,y);
                    if (tryCoord.x >= 0 && tryCoord.y >= 0 && tryCoord.x < width && tryCoord.y < height)
                    {
                        TerrainGenTileData tileData = tileDatas[tryCoord.x, tryCoord.y];
                        tileData.ClearOccupiers();
                    }              
                }
            }

            // The player entry is added whether or not a valid spot was found.
            settings.players.Add(playerData);
            if (playerData == null)
            {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Calls OnGameGeneration on each floor tile, then copies the tile's four corner heights into
    /// its land layer. Only indices below width and height are copied, so the extra row and column
    /// of tileDatas are dropped.
    /// </summary>
    private void ConfirmHeights()
    {
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                FloorTile floorTile = floorTiles[x, z];
                floorTile.OnGameGeneration();

                FloorTileLayer floorTileLayer = floorTile.landLayer;
                // SetTileHeight receives the corner array built in GenerateTerrain;
                // InitTileHeights runs after it.
                floorTileLayer.SetTileHeight(tileDatas[x,z].heightData);
                floorTileLayer.InitTileHeights();
            }
        }
    }

    /// <summary>
    /// Rebuilds land and water masses by scanning columns 1 to width - 1 and rows 0 to height - 1.
    /// A tile with no mass id seeds a new mass, and the pathfinder call receives that tile and the
    /// mass; tiles left with an id are not seeded again. A count above 0 first clears the ids in
    /// the scanned range, so tiles that held ids from an earlier pass can seed masses again.
    /// </summary>
    private void CalculateLandMasses(int count)
    {
        landMasses.Clear();
        landMassIdDict.Clear();
        waterMasses.Clear();
        waterMassIdDict.Clear();
        currentLandMassId = 0;
        totalWaterTiles = 0;
        totalPlayableTiles = 0;

        if (count > 0)
        {
            for (int x = 1; x < width; x++)
            {
                for (int z = 0; z < height; z++)
                {
                    TerrainGenTileData tileData = tileDatas[x, z];
                    // Resetting both ids lets the scan below treat every tile as unassigned again.
                    tileData.landMassId = 0;
                    tileData.waterMassId = 0;
                }
            }
        }

        for (int x = 1; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                TerrainGenTileData tileData = tileDatas[x, z];
                // ProcessLowHeight runs on each scanned tile before its sea-level test.
                tileData.ProcessLowHeight();

                // A tile starts a land mass when it is above sea level with no land id, or a water
                // mass when it is below sea level with no water id.
                if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
                {
                    currentLandMassId++;

                    TerrainGenLandMass landMass = new TerrainGenLandMass
                    {
                        id = currentLandMassId,
                    };

                    landMass.AddTile(tileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);

                    // Each land mass adds its playable tiles to totalPlayableTiles; each water
                    // mass adds all its tiles to totalWaterTiles.
                    totalPlayableTiles += landMass.playableTiles.Count;

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }
                else if (tileData.waterMassId == 0 && tileData.IsBelowSeaLevel())
                {
                    // Water masses are built the same way as land masses, through their own
                    // pathfinder call.
                    currentWaterMassId++;

                    TerrainGenWaterMass waterMass = new TerrainGenWaterMass
                    {
                        id = currentWaterMassId,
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

    /// <summary>
    /// Land group processing runs only for the Little and Some water amount types.
    /// </summary>
    private void ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
        {
            foreach (TerrainGenLandMass landMass in landMasses)
            {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Turns the occupiers stored in tileDatas into game objects, tile by tile, then records each
    /// land layer's original heights. It reads the width, floor tiles and tile data saved by
    /// Generate; its floorData and settings arguments are not read.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        for (int x = 0; x < width; x++)
        {
            for (int z = 0; z < height; z++)
            {
                FloorTileLayer floorTile = floorTiles[x, z].landLayer;
                List<TerrainGenOccupier> occupiers = tileDatas[x, z].occupiers;

                if (occupiers != null)
                {
                    // Each occupier is handled by its typeId; types not in the switch create
                    // nothing.
                    foreach (TerrainGenOccupier occupier in occupiers)
                    {
                        switch (occupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                            {
                                TerrainGenOccupierNaturalResource naturalResourceOccupier = occupier as TerrainGenOccupierNaturalResource;
                                // After the resource is created, each non-connected top land
                                // neighbour has two of its edge corners set to the resource's
                                // upper corner heights, so the ground meets the resource at
                                // matching heights.
                                NaturalResource naturalResource = Game.instance.CreateNaturalResource(naturalResourceOccupier.naturalResourceTypeId, floorTile);
                                naturalResource.AdjustAmount(naturalResourceOccupier.amount);

                                List<FloorTileLayer> neighbours = ReusableData.GetLayerList();

                                naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(neighbours);

                                foreach (FloorTileLayer neghbourLayer in neighbours)
                                {
                                    // indices is taken from the direction toward the neighbour and
                                    // indices2 from the direction back. They are paired crosswise:
                                    // the neighbour's corner at indices2[0] takes the resource's
                                    // corner at indices[1], and indices2[1] takes indices[0].
                                    int[] indices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neghbourLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
                                    int[] indices2 = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - neghbourLayer.coord);

                                    neghbourLayer.SetCoreCornerHeight(indices2[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[indices[1]], true);
                                    neghbourLayer.SetCoreCornerHeight(indices2[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[indices[0]], true);
                                }
                                ReusableData.Release(neighbours);
                            }
                            break;
                            case EntityInfo.Type.FLORA:
                            {
                                // Flora occupiers are either mountain mines or plain flora. Mines
                                // are created with their rotation, a -3 z offset and their
                                // resource type. Plain flora uses the default rotation with its
                                // stored offsets, spin, scale and colour. Both are created only
                                // when IsValidFloraPosition succeeds.
                                TerrainGenOccupierMountainMine mountainMineOccupier = occupier as TerrainGenOccupierMountainMine;
                                if (mountainMineOccupier != null)
                                {
                                    FloorIntVector2 rotation = mountainMineOccupier.rotation;
                                    EntityDeployResult createReply = Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTile, rotation);
                                    if (createReply.isSuccess)
                                    {
                                        MountainNaturalResourceMine mountainMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorTile, rotation, new Vector3(0.0f, 0.0f, -3.0f), 0.0f, 1.0f, mountainMineOccupier.color) as MountainNaturalResourceMine;
                                        mountainMine.SetNaturalResource(mountainMineOccupier.naturalResourceTypeId);
                                    }
                                }
                                else
                                {
                                    TerrainGenOccupierFlora floraOccupier = occupier as TerrainGenOccupierFlora;
                                    if (floraOccupier != null)
                                    {
                                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
                                        EntityDeployResult createReply = Game.instance.IsValidFloraPosition(null, floraOccupier.floraTypeId, floorTile, rotation);
                                        if (createReply.isSuccess)
                                        {
                                            Game.instance.CreateFlora(floraOccupier.floraTypeId, floorTile, rotation, new Vector3(floraOccupier.offsetX, floraOccupier.offsetY, floraOccupier.offsetZ), floraOccupier.subRotation, floraOccupier.scale, floraOccupier.color, 0.0f);
                                        }
                                    }
                                }
                            }
                            break;
                            case EntityInfo.Type.WATER_CONTENT:
                            {
                                TerrainGenOccupierWaterContent waterContentOccupier = occupier as TerrainGenOccupierWaterContent;
                                if (waterContentOccupier != null)
                                {
                                    // Water content goes on the tile's top water layer, with the
                                    // rotation chosen at placement.
                                    Game.instance.CreateWaterContent(waterContentOccupier.waterContentTypeId, floorTiles[x, z].GetTopWaterLayer(), waterContentOccupier.rotation);
                                }
                            }
                            break;
                        }
                    }
                }
                // Runs for every tile, with or without occupiers.
                floorTile.SetOriginalHeights();
            }
        }
    }

    public void PostGenerate(Game game)
    {

    }

    /// <summary>
    /// Bounds-checked lookup against width and height rather than the array size, so the extra row
    /// and column count as off the map. The out value is null when the method returns false.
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
