/*
 * Builds a procedural map on a FloorData grid. Corner heights come from three layered Perlin noise
 * octaves, and flood fills then group the tiles into land masses and water masses. Later stages
 * place occupiers on a TerrainGenTileData grid: rock bands and fish along shores, deep-sea water
 * content, surface resource groups, mountain shaft mines, tree clusters, runestones and player
 * start spots. Generate must run first, because it fills the shared fields and runs the stages in
 * a fixed order; each stage reads the occupiers, rock flags and land mass data left by earlier
 * ones. GenerateEntities later turns the stored occupiers into game entities, and ConfirmHeights
 * has already written the heights back to the floor tiles.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each instance keeps the whole generation state in fields between Generate and GenerateEntities,
/// so one instance serves one map at a time.
/// </summary>
public class TerrainGen18 : TerrainGen
{
    /// <summary>
    /// Indexed by grid vertex, with one more column and row than the floor. For the tile at (a, b),
    /// heightData[2] is vertex (a, b), [3] is (a+1, b), [0] is (a, b+1) and [1] is (a+1, b+1).
    /// Neighbouring tiles therefore hold equal values for the corners they share. The extra row and
    /// column also keep x+1 and y+1 lookups in range for tiles on the last real column or row.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;

    /// <summary>
    /// Rebuilt from scratch by each CalculateLandMasses call. Every later stage iterates it, so its
    /// order follows the scan order of that flood fill (columns first, then rows).
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    /// <summary>
    /// Maps a land mass id to its mass. Ids start at 1, because 0 on a tile means the tile is not
    /// yet assigned.
    /// </summary>
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Filled by CalculateLandMasses from each mass's playableTiles. Runestone placement samples
    /// random tiles from it across the whole map.
    /// </summary>
    private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();
    /// <summary>
    /// The sum of playableTiles counts over all land masses. Resource placement uses it to pick a
    /// mass with probability proportional to its size, and runestone counts scale with it.
    /// </summary>
    private int totalPlayableTiles = 0;

    /// <summary>
    /// Water masses found by the same flood-fill pass. Sea fishing locations are weighted by their
    /// deep-sea tile counts.
    /// </summary>
    private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
    /// <summary>
    /// Counts every tile of every water mass. The shore fish budget divides by it through
    /// fishAmountModifier, and sea fishing is skipped entirely when it is zero.
    /// </summary>
    private int totalWaterTiles = 0;

    //TEMPDATA
    private ColourRange currentColourRange;
    /// <summary>
    /// Reset to 0 at the start of each CalculateLandMasses call and incremented before use, so the
    /// first mass gets id 1.
    /// </summary>
    private int currentLandMassId = 0;
    /// <summary>
    /// Not reset inside CalculateLandMasses, so water mass ids from the second pass continue
    /// numbering after those of the first.
    /// </summary>
    private int currentWaterMassId = 0;
    /// <summary>
    /// Start spots are only generated when this is Game.Mode.GAME.
    /// </summary>
    private Game.Mode gameMode;
    private int width;
    private int height;
    private FloorTile[,] floorTiles;
    private MapGenerationSettings settings;
    /// <summary>
    /// Copied from settings.seed. It seeds UnityEngine.Random and XXHash, and it offsets every
    /// Perlin sample so that different seeds read different parts of the noise field.
    /// </summary>
    private int seed;
    /// <summary>
    /// Reseeded per land mass in the fish stage, so the first rock band length depends only on the
    /// seed and the mass id.
    /// </summary>
    private XXHash xxHash;

    /// <summary>
    /// Holds the surface amount to place for each resource type at first. The shaft stage later
    /// overwrites every entry with a shaft-mine count, and the start-location stage reads that
    /// later value.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Per-resource surfaceMultiplier from the active generation spec. It scales the min and max
    /// surface amounts, and types without an entry use 1.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Extra shafts added to the upper bound of the shaft count. Only STONE and COAL are given one.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Scales the random surface group size for each resource. Every codex resource type receives
    /// an entry, 1 by default, before any group is drawn.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

    /// <summary>
    /// Divisor that converts tile coordinates into Perlin sample space for the main octave. A
    /// larger value gives broader landforms, and the tree noise mask reuses it.
    /// </summary>
    private double perlinScaleFactorCore = 30;
    /// <summary>
    /// Scale factor of the second octave relative to the core. The default of 2.5 makes its
    /// features 2.5 times wider than the core octave.
    /// </summary>
    private float perlinScaleFactor2 = 2.5f;
    /// <summary>
    /// Amplitude multiplier of the second octave, applied to heightFactor.
    /// </summary>
    private float perlinScaleFactor2Multiplier = 2;
    /// <summary>
    /// Scale factor of the third octave relative to the core. The default of 0.4 makes it a finer
    /// detail layer.
    /// </summary>
    private float perlinScaleFactor3 = 0.4f;
    /// <summary>
    /// Amplitude multiplier of the third octave, applied to heightFactor.
    /// </summary>
    private float perlinScaleFactor3Multiplier = 0.6f;

    /// <summary>
    /// Entry point. It stores the inputs in fields, configures biome height boundaries, noise
    /// scales, mountain bands and rock colour, and then runs every generation stage in order.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        this.width = floorData.width;
        this.height = floorData.height;
        this.gameMode = gameMode;

        // Local copies shadow the fields of the same name for the rest of this method. They hold
        // the same values.
        int width = this.width;
        int height = this.height;
        this.floorTiles = floorData.tiles;

        this.seed = settings.seed;
        // Seeds Unity's global random generator. Every later Random call in the stages draws from
        // this sequence, so reordering stages or adding draws changes every result that follows
        // for the same seed.
        UnityEngine.Random.InitState(seed);

        xxHash = new XXHash(settings.seed);

        // The boundaries are rebuilt from the matching biome entry. If no biome has this id, the
        // list stays empty and the default noise scales remain.
        floorData.layerHeightBoundaries.Clear();
        BiomeDataInfo biomeInfo = Game.instance.codex.terrainInfo.biomes.Find((BiomeDataInfo _biome) => _biome.biomeId == settings.biomeType);
        if (biomeInfo != null)
        {
            foreach (TerrainHeightBoundary terrainHeightBoundary in biomeInfo.terrainHeightBoundaries)
            {
                TerrainHeightBoundary _terrainHeightBoundary = terrainHeightBoundary;
                // Boundaries flagged addSeaHeight are stored relative to sea level, so
                // FloorData.seaLevel is added to their height before the boundary is stored.
                if (_terrainHeightBoundary.addSeaHeight)
                {
                    _terrainHeightBoundary.height += FloorData.seaLevel;
                }

                floorData.layerHeightBoundaries.Add(_terrainHeightBoundary);
            }

            // The five noise values are taken from the biome only when its core scale is positive.
            // Otherwise the field defaults are used for all five, so the values are never mixed
            // between biome and defaults.
            if (biomeInfo.perlinNoiseScaleFactorCore > 0)
            {
                this.perlinScaleFactorCore = biomeInfo.perlinNoiseScaleFactorCore;
                this.perlinScaleFactor2 = biomeInfo.perlinNoiseScaleFactor2;
                this.perlinScaleFactor2Multiplier = biomeInfo.perlinNoiseScaleFactor2Multiplier;
                this.perlinScaleFactor3 = biomeInfo.perlinNoiseScaleFactor3;
                this.perlinScaleFactor3Multiplier = biomeInfo.perlinNoiseScaleFactor3Multiplier;
            }
        }

        // mountainMin and mountainMax are static, so they apply to every TerrainGenTileData. Only
        // the first rock height band is used; with no bands the values fall back to 23 and 28.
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

        // One more entry in each dimension than the floor, so each vertex has a tile entry to hold
        // its corner height.
        this.tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // Selects the rock colour range used for all mountain, rock band and shaft flora colours.
        // Biomes other than Desert and Snow use ROCK_5.
        switch(settings.biomeType)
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

        // Stage order matters. Fish and rock bands need the shore and mountain tiles found by
        // GenerateTerrain. Resources and shafts avoid rock. Starting locations need tree counts,
        // stone groups and shaft counts. Runestones and starts clear occupiers placed before them.
        GenerateTerrain();
        DecorateTerrainAndGenerateFish();
        GenerateSeaFishingLocations();
        GenerateNaturalResources();
        GenerateTrees();
        GenerateRunestones();
        GenerateStartingLocations();

        // Runs last, after every stage that can change heightData, and copies the final corner
        // heights into the floor layers.
        ConfirmHeights();
    }

    /// <summary>
    /// Fills heightData from noise, builds land and water masses twice with a land-group step in
    /// between, runs low-height processing, and finalises each land mass.
    /// </summary>
    private void GenerateTerrain()
    {
        // Defaults that apply when the active spec has no entry for the chosen water amount. A
        // higher base height raises the whole map relative to sea level.
        int baseHeight = 100;
        float heightFactor = 70f;

        MapGenerationSpec.WaterAmountHeightTypeSpec waterAmountTypeHeightSpec;
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null &&
            CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out waterAmountTypeHeightSpec))
        {
            baseHeight = waterAmountTypeHeightSpec.baseHeight;
            heightFactor = waterAmountTypeHeightSpec.heightRange;
        }

        UnityEngine.Debug.LogFormat("baseHeight: {0}", baseHeight);
        UnityEngine.Debug.LogFormat("heightFactor: {0}", heightFactor);
        // Creates a tile for every vertex, including the extra row and column, each with a
        // four-entry corner height array.
        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                tileDatas[x, y] = new TerrainGenTileData()
                {
                    coord = new FloorIntVector2(x, y),
                    heightData = new int[4],
                };
            }
        }

        for (int x = 0; x < width + 1; x++)
        {
            for (int y = 0; y < height + 1; y++)
            {
                // Octave one samples at (seed % 10000 + x) / core. With the default core of 30 and
                // heightFactor of 70, its PerlinNoise result in roughly [0, 1] becomes a 0 to 70
                // lift. The different seed moduli in the other octaves shift their sample origins
                // so the layers do not line up.
                double sampleX = ((seed % 10000) + x) / perlinScaleFactorCore;
                double sampleY = ((seed % 10000) + y) / perlinScaleFactorCore;
                int coreAdjust = Mathf.FloorToInt(Mathf.PerlinNoise((float)sampleX, (float)sampleY) * heightFactor);

                // Octave two uses a divisor of core × factor2 (30 × 2.5 = 75 by default). The
                // noise is centred by subtracting 0.5 and scaled by 70 × 2 = 140, giving roughly
                // −70 to +70.
                double sampleX2 = ((seed % 11111) + x) / (perlinScaleFactorCore * perlinScaleFactor2);
                sampleY = ((seed % 11111) + y) / (perlinScaleFactorCore * perlinScaleFactor2);
                int coreAdjust2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)sampleX2, (float)sampleY) - 0.5f) * (heightFactor * perlinScaleFactor2Multiplier));

                // Octave three uses a divisor of 30 × 0.4 = 12 for fine detail, centred and scaled
                // by 70 × 0.6 = 42, giving roughly −21 to +21.
                double sampleX3 = ((seed % 9999) + x) / (perlinScaleFactorCore * perlinScaleFactor3);
                sampleY = ((seed % 9999) + y) / (perlinScaleFactorCore * perlinScaleFactor3);
                int coreAdjust3 = Mathf.FloorToInt((Mathf.PerlinNoise((float)sampleX3, (float)sampleY) - 0.5f) * (heightFactor * perlinScaleFactor3Multiplier));

                // Base height plus the three octaves. With the defaults the sum spans roughly 100
                // − 91 to 100 + 161 before reshaping.
                int cornerHeight = baseHeight + coreAdjust + coreAdjust3 + coreAdjust2;

                int seaLevel = FloorData.seaLevel;
                // Heights above sea level are stretched so that a point 60 units above sea level
                // lands exactly on 130.
                int mountainMax = 130;

                int transitionSectionHeight = 60;

                // Worked case: a raw height 30 above sea level gives progress 0.5 and maps to
                // seaLevel + (130 − seaLevel) × 0.5. Heights at or below sea level are left
                // unchanged, so underwater shapes keep their raw noise.
                if (cornerHeight > seaLevel)
                {
                    float progress = (cornerHeight - seaLevel) / (float)transitionSectionHeight;
                    cornerHeight = Mathf.FloorToInt(seaLevel + ((mountainMax - seaLevel) * progress));
                }

                // Heights above 115 gain three times their excess, which steepens peaks. For
                // example, 120 becomes 120 + 15 = 135.
                if(cornerHeight > 115)
                {
                    cornerHeight += Mathf.FloorToInt((cornerHeight - 115) * 3);
                }

                // The vertex height is written into all four tiles that share the vertex. The x >
                // 0 and y > 0 guards skip neighbours that would fall outside the grid.
                tileDatas[x, y].heightData[2] = cornerHeight;

                if (x > 0)
                {
                    tileDatas[x - 1, y].heightData[3] = cornerHeight;
                }

                if (y > 0)
                {
                    tileDatas[x, y - 1].heightData[0] = cornerHeight;
                }

                if (x > 0 && y > 0)
                {
                    tileDatas[x - 1, y - 1].heightData[1] = cornerHeight;
                }
            }
        }

        // The first pass assigns land and water mass ids to tiles as they start out.
        CalculateLandMasses(0);

        // Land groups are processed on the first-pass masses, only for the Little and Some water
        // amounts. The second pass then resets the ids and rebuilds every mass from tileDatas as
        // that step leaves it.
        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Same scan range as CalculateLandMasses: column 0 and the extra vertex row and column are
        // skipped.
        for (int x = 1; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                tileDatas[x, y].ProcessLowHeight();
            }
        }

        int totalShoreTiles = 0;
        // Each final land mass is finalised once, after the second pass, so only the masses later
        // stages will use are finalised.
        foreach (TerrainGenLandMass landMass in landMasses)
        {
            totalShoreTiles += landMass.shoreTiles.Count;
            landMass.Finalise();
        }
    }

    //Fish
    private void DecorateTerrainAndGenerateFish()
    {
        // The share of the grid that is water. For example, half the map under water gives 0.5,
        // and the shore fish budget then divides shore length by 80 × 0.5 = 40.
        float fishAmountModifier = totalWaterTiles / (float)(width * height);

        // Falls back to a default-constructed spec when the active spec or its entry for this fish
        // amount type is absent.
        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();
        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            // Rock bands and shore fish are only generated for masses whose shoreline is longer
            // than shoreLimit. The mountain rocks further down are applied to every mass.
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
            {
                // The band scale is proportional to shore length and clamped to 1..5. For example,
                // 300 shore tiles with a multiplier of 0.01 give 3, which makes bands about three
                // times longer.
                int shoreMinDistFromEdge = Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);
                if (shoreMinDistFromEdge > 5)
                {
                    shoreMinDistFromEdge = 5;
                }

                if (shoreMinDistFromEdge < 1)
                {
                    shoreMinDistFromEdge = 1;
                }

                // UnityEngine.Random.Range with int arguments excludes the max.
                int fishAllocationMaxAmount = UnityEngine.Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);
                // The budget is the random base multiplied by the whole number of 80 × modifier
                // blocks in the shoreline. For example, base 4, 400 shore tiles and modifier 0.5
                // give 4 × floor(400 / 40) = 40.
                fishAllocationMaxAmount = Mathf.FloorToInt(fishAllocationMaxAmount * Mathf.FloorToInt(landMass.shoreTiles.Count / (80 * fishAmountModifier)));

                // Seeding by seed + mass id makes the first band length independent of how many
                // Unity random values earlier masses consumed.
                xxHash.SetSeed(seed + landMass.id);
                // Length of the first band. The walk starts in a rock band, so these tiles get
                // rock.
                int count = xxHash.Range(20 * shoreMinDistFromEdge, 30 * shoreMinDistFromEdge);

                int shoalStartIn = 0;
                int shoalCount = 0;

                // currentShoalSize counts tiles since the current band began. rockBand alternates
                // between rock and open shoreline, and shoalStartIn marks the position within an
                // open band where the next shoal starts.
                int currentShoalSize = 0;
                bool rockBand = true;

                //Reverse iterate so we loop clockwise
                for (int i = landMass.shoreTiles.Count; i-- > 0;)
                {
                    // Counts the tile before the band checks, so positions within a band start at
                    // 1 and a shoalStartIn of 0 never triggers.
                    currentShoalSize++;
                    if (rockBand)
                    {
                        TerrainGenTileData shoreTileData = landMass.shoreTiles[i];

                        // Marks the shore tile and its +x, +y and +xy neighbours as rock, covering
                        // the 2×2 footprint of the mountain flora anchored here. Resource and
                        // shaft placement later avoid these tiles.
                        shoreTileData.hasRock = true;
                        this.tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y].hasRock = true;
                        this.tileDatas[shoreTileData.coord.x, shoreTileData.coord.y + 1].hasRock = true;
                        this.tileDatas[shoreTileData.coord.x + 1, shoreTileData.coord.y + 1].hasRock = true;

                        // Random.Range(-20f, -30f) still returns a value between the two bounds,
                        // so the flora sinks between 20 and 30 units.
                        shoreTileData.AddOccupier(new TerrainGenOccupierFlora()
                        {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                            subRotation = UnityEngine.Random.Range(0f, 360),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange),
                        });
                    }
                    else if (shoalStartIn == currentShoalSize)
                    {
                        // Draws a shoal starting at this shore tile. The budget is passed by ref,
                        // so whatever the call uses up is no longer available to later shoals on
                        // this shoreline.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, shoalCount, ref fishAllocationMaxAmount, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH);
                        // Moves the next trigger further into the same open band, so one long band
                        // can hold several shoals.
                        shoalStartIn += UnityEngine.Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
                    }

                    // When the band length runs out, the walk flips between rock and open shore
                    // and draws a new length for the next band.
                    count--;
                    if (count == 0)
                    {
                        currentShoalSize = 0;
                        rockBand = !rockBand;

                        if (rockBand)
                        {
                            // Rock bands after the first are 20×..50× the band scale long, and
                            // open bands 15×..40×, with both maxima excluded.
                            count = UnityEngine.Random.Range(20 * shoreMinDistFromEdge, 50 * shoreMinDistFromEdge);
                        }
                        else
                        {
                            count = UnityEngine.Random.Range(15 * shoreMinDistFromEdge, 40 * shoreMinDistFromEdge);

                            // A new shoal is only planned in an open band while fish budget
                            // remains.
                            if (fishAllocationMaxAmount > 0)
                            {
                                shoalCount = UnityEngine.Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);

                                int minStart = 6;
                                // Keeps the shoal start at least 6 tiles inside the band and 6
                                // tiles before the walk ends, since i counts down to 0. For
                                // example, count 60, i 30 and a multiplier of 0.5 give maxStart 24
                                // and a start in [6, 6 + 9).
                                int maxStart = Mathf.Min(count, i) - 6;

                                if (minStart < maxStart)
                                {
                                    shoalStartIn = UnityEngine.Random.Range(minStart, minStart + Mathf.RoundToInt((maxStart - minStart) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                }
                                else
                                {
                                    // The band or the remaining shoreline is too short for the
                                    // margins, so this band gets a shoal size of zero.
                                    shoalCount = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Every mountain tile gets rock over its 2×2 footprint and a tall mountain flora,
            // whether or not the mass got shore bands.
            foreach(TerrainGenTileData mountainTileData in landMass.mountainTiles)
            {
                mountainTileData.hasRock = true;
                mountainTileData.AddOccupier(new TerrainGenOccupierFlora()
                {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = UnityEngine.Random.Range(0f, 360),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
                });

                this.tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y].hasRock = true;
                this.tileDatas[mountainTileData.coord.x, mountainTileData.coord.y + 1].hasRock = true;
                this.tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Places deep-sea water content in large water masses. It returns early when fishing stations
    /// are unavailable, when there is no water, when the spec lists no content, or when no water
    /// mass has at least 10 deep-sea tiles.
    /// </summary>
    private void GenerateSeaFishingLocations()
    {
        // Deep-sea content is only generated when the codex has an available Fishing_Station
        // building.
        bool hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists((BuildingInfo buildingInfo) => buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable);
        UnityEngine.Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);
        if (hasFishingStation == false)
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

        // One spec per content type in the fish amount spec, each with a random amount in [min,
        // max).
        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
        {
            foreach (var kvp in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
            {
                waterContentSpecs.Add(new TerrainGenWaterContentSpec()
                {
                    waterContentTypeId = kvp.Key,
                    amount = UnityEngine.Random.Range(kvp.Value.min, kvp.Value.max),
                });
            }
        }

        if (waterContentSpecs.Count == 0)
        {
            return;
        }

        List<TerrainGenWaterMassWeighting> waterMassWeightings = new List<TerrainGenWaterMassWeighting>();
        foreach (TerrainGenWaterMass waterMass in waterMasses)
        {
            // Water masses with fewer than 10 deep-sea tiles are excluded. The rest are weighted
            // by their deep-sea tile count, so larger seas receive more picks.
            if (waterMass.deepSeaTiles.Count >= 10)
            {
                waterMassWeightings.Add(new TerrainGenWaterMassWeighting()
                {
                    waterMass = waterMass,
                    weighting = waterMass.deepSeaTiles.Count,
                });
            }
        }

        if (waterMassWeightings.Count == 0)
        {
            return;
        }

        foreach (TerrainGenWaterContentSpec waterContentSpec in waterContentSpecs)
        {
            WaterContentInfo waterContentInfo = waterContentSpec.waterContentTypeId.ToInfo();
            // The outer loop runs at most 30 times per content type and places at most one item
            // per pass, so no more than 30 items of a type are placed whatever the amount.
            int stopIterate = 30;

            while (waterContentSpec.amount > 0 && stopIterate-- > 0)
            {
                TerrainGenWaterMassWeighting waterMassWeighting = waterMassWeightings.GetWeightingEntry<TerrainGenWaterMassWeighting>();

                int stopIterate2 = 30;
                // Up to 30 random tiles are tried within the chosen water mass before another mass
                // is picked.
                while (stopIterate2-- > 0)
                {
                    int randomIndex = UnityEngine.Random.Range(0, waterMassWeighting.waterMass.deepSeaTiles.Count);
                    TerrainGenTileData randomTileData = waterMassWeighting.waterMass.deepSeaTiles[randomIndex];

                    if (randomTileData.occupiers != null && randomTileData.occupiers.Count > 0)
                    {
                        continue; //Try find another tile
                    }

                    //Find free walkable near by 
                    bool isBlocked = false;
                    // Spacing rule: any occupier two or four tiles away in any direction rejects
                    // the tile. Coordinates outside the grid are ignored by TryGetTileData rather
                    // than counted as blocked.
                    foreach (FloorIntVector2 floorIntVector2 in FloorIntVector2.allDirections)
                    {
                        FloorIntVector2 nearCoord = randomTileData.coord + (floorIntVector2 * 2);

                        if (TryGetTileData(nearCoord, out TerrainGenTileData nearTileData) && nearTileData.occupiers != null && nearTileData.occupiers.Count > 0)
                        {
                            isBlocked = true;
                            break;
                        }

                        nearCoord = randomTileData.coord + (floorIntVector2 * 4);

                        if (TryGetTileData(nearCoord, out nearTileData) && nearTileData.occupiers != null && nearTileData.occupiers.Count > 0)
                        {
                            isBlocked = true;
                            break;
                        }
                    }

                    if (isBlocked)
                    {
                        continue; //Find another tile
                    }

                    // Random.Range(0, 3) gives index 0, 1 or 2 of FloorIntVector2.directions.
                    FloorIntVector2 floorIntVector2Rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                    TerrainGenOccupierWaterContent waterContentData = new TerrainGenOccupierWaterContent()
                    {
                        coord = randomTileData.coord,
                        rotation = floorIntVector2Rotation,
                        waterContentTypeId = waterContentSpec.waterContentTypeId,
                    };

                    bool success = true;
                    // Each rotated base offset must land inside the floor bounds. This pass checks
                    // only bounds, not the occupancy of the footprint tiles.
                    foreach(WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets)
                    {
                        FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                        FloorIntVector2 checkCoord = randomTileData.coord + rotatedBaseOffsetCoord;
                        if (checkCoord.x < 0 || checkCoord.x >= width || checkCoord.y < 0 || checkCoord.y >= height)
                        {
                            success = false;
                            break;
                        }
                    }

                    if (success == false)
                    {
                        continue;
                    }

                    // The anchor tile holds the content occupier. Every footprint tile gets a sub
                    // occupier, so later occupancy checks see the whole footprint as taken.
                    randomTileData.AddOccupier(waterContentData);

                    foreach(WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets)
                    {
                        FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                        FloorIntVector2 oCoord = randomTileData.coord + rotatedBaseOffsetCoord;
                        TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];
                        oTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                    }

                    // The amount only decreases on a successful placement, and the break then
                    // starts the next outer pass.
                    waterContentSpec.amount -= 1;

                    break; //Done - find next content
                }
            }
        }
    }

    //Natural resources
    private void GenerateNaturalResources()
    {
        // Defaults that apply when the amount type is not Few, Medium or Plenty.
        int minAmount = 200;
        int maxAmount = 350;

        MapGenerationSettings.NaturalResourceAmountType naturalResourceAmountType = settings.naturalResourceAmountType;
        switch(naturalResourceAmountType)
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

        // Without land masses there is nowhere to place resources, so the surface and shaft steps
        // are both skipped.
        if (landMasses.Count == 0)
        {
            return;
        }

        // Copies the per-resource surface and density multipliers from the active spec before any
        // amounts are drawn.
        if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
        {
            foreach (var kvp in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict)
            {
                naturalResourceMultiplierDict[kvp.Key] = kvp.Value.surfaceMultiplier;
                naturalResourceSurfaceDensityMultiplierDict[kvp.Key] = kvp.Value.surfaceDensityMultiplier;
            }
        }

        //Work out natural resource amounts
        foreach(NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            float useMultiplier = 1;
            if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out float multiplier))
            {
                useMultiplier = multiplier;
            }

            //Add entry for surface multiplier if one is not specified
            if (naturalResourceSurfaceDensityMultiplierDict.ContainsKey(naturalResourceTypeId) == false)
            {
                naturalResourceSurfaceDensityMultiplierDict[naturalResourceTypeId] = 1;
            }

            // For example, Medium (150 to 250) with a multiplier of 1.5 gives Random.Range(225,
            // 375), that is 225 to 374 resource units to place for that type.
            naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(minAmount * useMultiplier), Mathf.FloorToInt(maxAmount * useMultiplier));
            Debug.LogFormat("naturalResourceAmountDict[{1}]: {0}", naturalResourceAmountDict[naturalResourceTypeId], naturalResourceTypeId);
        }

        //Natural resources
        foreach(var kvp in naturalResourceAmountDict)
        {
            int amount = kvp.Value;

            int stopIterateCount = 100;
            // At most 100 placement rounds per resource. If rounds keep failing, the rest of the
            // amount is not placed.
            while(amount > 0 && stopIterateCount-- > 0)
            {
                // Picks a mass weighted by playable tiles through a running sum. For masses of 50
                // and 30 playable tiles and a draw of 60, the first sum of 50 is not above 60, the
                // second of 80 is, so the second mass is chosen. A total of 0 matches no mass.
                int totalCount = UnityEngine.Random.Range(0, totalPlayableTiles);
                TerrainGenLandMass landMass = null;

                int previousCount = 0;
                foreach (TerrainGenLandMass terrainGenLandMass in landMasses)
                {
                    previousCount += terrainGenLandMass.totalPlayableTiles;
                    if (totalCount < previousCount)
                    {
                        landMass = terrainGenLandMass;
                        break;
                    }
                }

                // Masses with 30 or fewer land tiles never get surface resources.
                if (landMass != null && landMass.landTiles.Count > 30)
                {
                    //Group size based on land mass size but how much g is left
                    int groupSize = Mathf.FloorToInt(UnityEngine.Random.Range(20, 80) * naturalResourceSurfaceDensityMultiplierDict[kvp.Key]);

                    //Adjust group size based on land mass size
                    int minGroupSizeMultiplier = Mathf.CeilToInt(Mathf.Min(4, landMass.landTiles.Count / 200.0f));
                    // Larger masses get larger groups. The multiplier is ceil(min(4, land / 200)):
                    // for example, 450 land tiles give ceil(2.25) = 3, and every mass of 201 to
                    // 400 tiles gives 2.
                    groupSize *= minGroupSizeMultiplier;

                    // A group never asks for more than the amount left for this resource.
                    if(groupSize > amount)
                    {
                        groupSize = amount;
                    }

                    //Get start
                    TerrainGenTileData startTileData = null;
                    // Up to 20 random playable tiles are tried for a free start whose corners are
                    // all above 94 but not all above 115.
                    bool canPlace = false;
                    int checkForPlaceStopIterate = 20;
                    while(!canPlace && checkForPlaceStopIterate-- > 0)
                    {
                        startTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
                        if(startTileData.occupiers == null && startTileData.IsAllAboveHeight(94) && !startTileData.IsAllAboveHeight(115))
                        {
                            canPlace = true;
                            break;
                        }
                    }

                    if (startTileData != null)
                    {
                        TerrainGenSurfaceNaturalResourceGroup natureResourceGroup = new TerrainGenSurfaceNaturalResourceGroup()
                        {
                            naturalResourceTypeId = kvp.Key,
                            amount = 0,
                            naturalResources = new List<TerrainGenOccupierNaturalResource>(),
                        };

                        // The remaining amount is passed by ref, so the loop's stop condition
                        // follows whatever this draw deducts.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, natureResourceGroup, groupSize, ref amount, landMass, this.tileDatas, startTileData);

                        // Empty groups are dropped. Only groups that received resource units are
                        // completed and recorded on the mass, where starting-location checks later
                        // look up stone groups.
                        if (natureResourceGroup.amount > 0)
                        {
                            natureResourceGroup.Complete();
                            landMass.AddNaturalResourceGroup(natureResourceGroup);
                        }
                    }
                }
            }
        }

        //Mountain shafts
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        // Stone and coal allow one more shaft than the other resources.
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        //Allocate shaft amounts
        foreach (NaturalResourceID naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            // Amount types other than Few, Medium and Plenty leave both bounds at 0, so those maps
            // get no shafts.
            int min = 0;
            int max = 0;

            MapGenerationSettings.NaturalResourceAmountType _naturalResourceAmountType = settings.naturalResourceAmountType;
            switch(_naturalResourceAmountType)
            {
                case MapGenerationSettings.NaturalResourceAmountType.Few:
                    min = 1;
                    max = 1;
                    break;
                case MapGenerationSettings.NaturalResourceAmountType.Medium:
                    min = 2;
                    max = 2;
                    break;
                case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                    min = 3;
                    max = 4;
                    break;
            }

            int extraMines;
            // TryGetValue leaves extraMines at 0 for resources without an entry.
            naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId, out extraMines); //Supply extra mines for certain minerals
            float mo = 1;
            if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
            {
                if (CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(naturalResourceTypeId, out MapGenerationSpec.NaturalResourceSpec naturalResourceSpec))
                {
                    mo = naturalResourceSpec.shaftMultiplier;
                }
            }

            // This overwrites the surface amounts with shaft counts. For example, Medium stone
            // with a multiplier of 1 gives Range(2, 3), which is always 2, and Plenty coal gives
            // Range(3, 5), which is 3 or 4. Equal bounds return the min.
            naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.RoundToInt(min * mo), Mathf.RoundToInt((max + extraMines) * mo));
        }

        //Draw sections
        FloraInfo shaftInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // Offsets, rotated with the shaft, where the surrounding tiles are cleared and tall
        // mountain flora is regrown after a shaft is placed.
        List<FloorIntVector2> potentialSkipDisabledCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(0, 1),
            new FloorIntVector2(-1, 1),
            new FloorIntVector2(1, 1),
            new FloorIntVector2(0, 2),
            new FloorIntVector2(-1, 2),
            new FloorIntVector2(1, 2),
        };

        // Offsets, rotated with the shaft, that must be dry, rock-free, mine-free and unreserved.
        // They are then marked isFreeReserved and cleared so the area stays open.
        List<FloorIntVector2> disableOffsetCoords = new List<FloorIntVector2>()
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

        // One side column at x = −3. If it fails, the same column mirrored to x = +3 is tried, so
        // at least one side of the open area must be dry land without rock or mines.
        List<FloorIntVector2> disableReleaseOffsetCoords = new List<FloorIntVector2>()
        {
            new FloorIntVector2(-3, -1),
            new FloorIntVector2(-3, -2),
            new FloorIntVector2(-3, -3),
            new FloorIntVector2(-3, -4),
        };

        // Footprint of the 2×2 mountain flora, used to test whether regrown flora would overlap
        // resources or reserved tiles.
        List<BuildingBaseOffset> flora2rx2BaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (var kvp in naturalResourceAmountDict)
        {
            int amount = kvp.Value;

            int stopIterateCount = 100;
            while (amount > 0 && stopIterateCount-- > 0)
            {
                // Unlike surface groups, the mass for a shaft is chosen uniformly, not by size.
                int totalCount = UnityEngine.Random.Range(0, landMasses.Count);
                TerrainGenLandMass landMass = null;

                landMass = landMasses[totalCount];
                // The required land size grows by 60 per entry already in the mass's
                // shaftMineDict: 80, then 140, then 200. This spreads shafts across masses.
                int size = 80; //This will control the land mass size needed to place
                if(landMass.shaftMineDict != null)
                {
                    size += landMass.shaftMineDict.Count * 60; //The land mass size gets bigger as shaft mines are added
                }

                if (landMass.landTiles.Count > size)
                {
                    bool shaftPlaced = false;

                    int attemptToPlaceCount = 20;
                    while (!shaftPlaced && attemptToPlaceCount-- > 0)
                    {
                        TerrainGenTileData startTileData = null;

                        FloorIntVector2 floorIntVector2Rotation = FloorIntVector2.DEFAULT_ROTATION;
                        // Each attempt is a coin flip between open ground and a mountain entrance.
                        // Masses without mountain tiles always use ground.
                        if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0)
                        {
                            //Try on ground
                            int checkCount = 10;
                            // The do-while runs its body up to 11 times and stops at the first
                            // unoccupied playable tile. If none is found, the last sampled tile is
                            // kept and the footprint checks reject it later.
                            do
                            {
                                startTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
                                if (startTileData.occupiers == null)
                                {
                                    break;
                                }
                            }
                            while (checkCount-- > 0);

                            floorIntVector2Rotation = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        }
                        else
                        {
                            //Try in mountain
                            TerrainGenTileData mountainTileData = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count)];
                            // Mountain tiles whose corners are all above 113 are skipped. The
                            // continue uses up one of the 20 attempts.
                            if (mountainTileData.IsAllAboveHeight(113))
                            {
                                continue; //Try get another mountain
                            }

                            //OK will try get enterance?
                            foreach (FloorIntVector2 _floorIntVector2Rotation in FloorIntVector2.directions)
                            {
                                // Looks two tiles out in each direction for ground between heights
                                // 93 and 115 with no rock. The first hit becomes the start and its
                                // direction the shaft rotation; with no hit, the start stays null
                                // and the attempt ends.
                                FloorIntVector2 tryGetCoord = mountainTileData.coord + (_floorIntVector2Rotation * 2);
                                if (tryGetCoord.x >= 0 && tryGetCoord.y >= 0 && tryGetCoord.x < width && tryGetCoord.y < height)
                                {
                                    TerrainGenTileData useMountainTileData = this.tileDatas[tryGetCoord.x, tryGetCoord.y];
                                    if (useMountainTileData.IsAllAboveHeight(93) && !useMountainTileData.IsAllAboveHeight(115) && useMountainTileData.hasRock == false)
                                    {
                                        floorIntVector2Rotation = _floorIntVector2Rotation;
                                        startTileData = this.tileDatas[tryGetCoord.x, tryGetCoord.y];
                                        break;
                                    }
                                }
                            }
                        }

                        if (startTileData != null)
                        {
                            //Do basic checks
                            for (int x = 1; x >= -1; x--)
                            {
                                // The 3×3 cells around the start are tried as shaft centres, from
                                // (+1, +1) down to (−1, −1). The first cell that passes every
                                // check is used.
                                for (int y = 1; y >= -1; y--)
                                {
                                    FloorIntVector2 checkCoord = new FloorIntVector2(startTileData.coord.x + x, startTileData.coord.y + y);
                                    if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
                                    {
                                        //Find another
                                        shaftPlaced = false;
                                        break;
                                    }

                                    TerrainGenTileData checkTileData = this.tileDatas[checkCoord.x, checkCoord.y];

                                    // The cell two steps along the rotation must be inside the
                                    // grid and free of rock, so the shaft has an open approach.
                                    FloorIntVector2 enteranceCoord = checkTileData.coord + (floorIntVector2Rotation * 2);
                                    if (enteranceCoord.x < 0 || enteranceCoord.y < 0 || enteranceCoord.x >= width || enteranceCoord.y >= height)
                                    {
                                        //Find another
                                        shaftPlaced = false;
                                        break;
                                    }

                                    if (this.tileDatas[enteranceCoord.x, enteranceCoord.y].hasRock == true)
                                    {
                                        shaftPlaced = false;
                                        break;
                                    }

                                    // Set optimistically. Each check below clears it, and the
                                    // later blocks only run while it is still true.
                                    shaftPlaced = true;

                                    //Can center be placed?
                                    foreach (BuildingBaseOffset baseOffset in shaftInfo.baseOffsets)
                                    {
                                        // Every rotated footprint tile of the shaft flora must be
                                        // in bounds, unoccupied, free of other mines, above sea
                                        // level and not reserved by an earlier shaft.
                                        FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                                        FloorIntVector2 oCoord = checkTileData.coord + rotatedBaseOffsetCoord;
                                        if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height)
                                        {
                                            shaftPlaced = false;
                                            break;
                                        }

                                        TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];

                                        if (oTileData.occupiers != null)
                                        {
                                            shaftPlaced = false;
                                            break;
                                        }

                                        if (oTileData.hasMountainMine)
                                        {
                                            shaftPlaced = false;
                                            break;
                                        }

                                        if (oTileData.IsBelowSeaLevel())
                                        {
                                            shaftPlaced = false;
                                            break;
                                        }

                                        if (oTileData.isFreeReserved == true)
                                        {
                                            shaftPlaced = false;
                                            break;
                                        }
                                    }

                                    //Can free entrance areas be placed?
                                    if (shaftPlaced == true)
                                    {
                                        // The reserved area must itself be buildable land. It may
                                        // touch no rock and no other mine or reservation, so two
                                        // shafts' open areas cannot overlap.
                                        foreach (FloorIntVector2 disableCoord in disableOffsetCoords)
                                        {
                                            FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(disableCoord, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                            if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];

                                            if (oTileData.IsBelowSeaLevel())
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            if (oTileData.hasRock == true)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            if (oTileData.hasMountainMine)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            if (oTileData.isFreeReserved == true)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }
                                        }
                                    }

                                    //Could not position the shaft - try again
                                    if (shaftPlaced == true)
                                    {
                                        //Can border areas be placed?
                                        foreach (FloorIntVector2 disableCoord in disableReleaseOffsetCoords)
                                        {
                                            // Checks the left side column first. Reservations are
                                            // not tested here, only dry land, rock and mines.
                                            FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(disableCoord, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                            if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];
                                            if (oTileData.IsBelowSeaLevel())
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            if (oTileData.hasRock == true)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }

                                            if (oTileData.hasMountainMine)
                                            {
                                                shaftPlaced = false;
                                                break;
                                            }
                                        }

                                        //Lets try on the right border
                                        if (shaftPlaced == false)
                                        {
                                            // Reset to true so that the mirrored right column
                                            // decides the result on its own.
                                            shaftPlaced = true;
                                            foreach (FloorIntVector2 disableCoord in disableReleaseOffsetCoords)
                                            {
                                                FloorIntVector2 _disableCoord = disableCoord;
                                                // Negating x mirrors the column to x = +3 before it
                                                // is rotated.
                                                _disableCoord.x = -_disableCoord.x;

                                                FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(_disableCoord, floorIntVector2Rotation.ToRotationInt());
                                                FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                                if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height)
                                                {
                                                    shaftPlaced = false;
                                                    break;
                                                }

                                                TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];
                                                if (oTileData.IsBelowSeaLevel())
                                                {
                                                    shaftPlaced = false;
                                                    break;
                                                }

                                                if (oTileData.hasRock == true)
                                                {
                                                    shaftPlaced = false;
                                                    break;
                                                }
                                                
                                                if (oTileData.hasMountainMine)
                                                {
                                                    shaftPlaced = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Placement: the anchor gets the mine occupier, the footprint
                                    // gets sub occupiers plus hasMountainMine, and the open area
                                    // gets isFreeReserved.
                                    if (shaftPlaced == true)
                                    {
                                        //Do placements
                                        checkTileData.AddOccupier(new TerrainGenOccupierMountainMine()
                                        {
                                            naturalResourceTypeId = kvp.Key,
                                            coord = checkTileData.coord,
                                            rotation = floorIntVector2Rotation,
                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(this.currentColourRange)
                                        });
                                        // These coordinates were proven in bounds by the footprint
                                        // check above.
                                        foreach (BuildingBaseOffset baseOffset in shaftInfo.baseOffsets)
                                        {
                                            FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedBaseOffsetCoord;
                                            TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];
                                            oTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            oTileData.hasMountainMine = true;
                                        }

                                        foreach (FloorIntVector2 disableCoord in disableOffsetCoords)
                                        {
                                            FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(disableCoord, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                            if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height)
                                            {
                                                this.tileDatas[oCoord.x, oCoord.y].isFreeReserved = true;
                                            }
                                        }

                                        // One shaft of this resource is placed.
                                        amount -= 1;

                                        // The tiles near the shaft are cleared and get a tall
                                        // mountain flora only if its 2×2 footprint holds no
                                        // natural resource occupier, stays inside the grid and
                                        // touches no reserved tile.
                                        foreach(FloorIntVector2 potentialSkipDisable in potentialSkipDisabledCoords)
                                        {
                                            FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(potentialSkipDisable, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                            if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height)
                                            {
                                                TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];
                                                oTileData.occupiers = null;

                                                bool validCoords = true;

                                                foreach (BuildingBaseOffset disableBaseOffset in flora2rx2BaseOffsets)
                                                {
                                                    FloorIntVector2 checkOtherCoord = new FloorIntVector2(oCoord.x + disableBaseOffset.coord.x, oCoord.y + disableBaseOffset.coord.y);
                                                    if (this.tileDatas[checkOtherCoord.x, checkOtherCoord.y].occupiers != null)
                                                    {
                                                        //Check if the occupier is a natural resource group,if so - dont place
                                                        foreach (TerrainGenOccupier occupier in this.tileDatas[checkOtherCoord.x, checkOtherCoord.y].occupiers)
                                                        {
                                                            if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                            {
                                                                validCoords = false;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    if (checkOtherCoord.x < 0 || checkOtherCoord.y < 0 || checkOtherCoord.x >= width || checkOtherCoord.y >= height)
                                                    {
                                                        validCoords = false;
                                                        break;
                                                    }

                                                    if (this.tileDatas[checkOtherCoord.x, checkOtherCoord.y].isFreeReserved == true)
                                                    {
                                                        validCoords = false;
                                                        break;
                                                    }
                                                }

                                                if (validCoords == true)
                                                {
                                                    oTileData.AddOccupier(new TerrainGenOccupierFlora()
                                                    {
                                                        floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                        offsetZ = UnityEngine.Random.Range(-20f, -30f),
                                                        subRotation = UnityEngine.Random.Range(0f, 360f),
                                                        color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange),
                                                    });
                                                }
                                            }
                                        }

                                        // Recording the shaft raises the land size this mass needs
                                        // before it can take another one.
                                        landMass.AddShaftMine(kvp.Key); //For size

                                        //Reset for shafts
                                        foreach (FloorIntVector2 disableCoord in disableOffsetCoords)
                                        {
                                            // The reserved area passed the bounds check above, so
                                            // it is indexed directly. Clearing it removes anything
                                            // placed there, including flora regrown a moment
                                            // earlier.
                                            FloorIntVector2 rotatedOffsetCoord = FloorIntVector2.Rotate(disableCoord, floorIntVector2Rotation.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rotatedOffsetCoord;
                                            TerrainGenTileData oTileData = this.tileDatas[oCoord.x, oCoord.y];
                                            oTileData.occupiers = null;
                                        }

                                        // Leaves the y loop. The check below then leaves the x
                                        // loop, and the attempt loop ends because shaftPlaced is
                                        // true.
                                        break; //Move to next
                                    }
                                }

                                if (shaftPlaced)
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
    /// Grows tree clusters on each land mass with more than 50 playable tiles. The per-mass tree
    /// budget depends on the biome and the tree amount type.
    /// </summary>
    private void GenerateTrees()
    {
        int totalTrees = 0;

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {
                int treeCount = 0;
                BiomeId biomeType = settings.biomeType;

                // Worked case: 400 playable tiles in the Default biome with Medium gives floor(400
                // × 0.3) = 120 trees. Only Default has a fallback of 0.2 for other amount types;
                // any other biome value leaves the count at 0.
                switch(biomeType)
                {
                    case BiomeId.Snow:
                        switch (settings.treeAmountType)
                        {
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
                        switch (settings.treeAmountType)
                        {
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
                    case BiomeId.Default:
                        switch (settings.treeAmountType)
                        {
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
                }

                int totalPlayablePerLandmass = landMass.playableTiles.Count;

                int stopIterate = 100;
                // Each pass picks a cluster centre, and at most 100 clusters are tried per mass. A
                // cluster stamps its whole disc even after the budget reaches zero, so the final
                // count can overshoot.
                while(treeCount > 0 && stopIterate-- > 0)
                {
                    TerrainGenTileData centreTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    if (centreTileData.occupiers == null || centreTileData.occupiers.Count == 0)
                    {
                        // Trees need every corner at or above this height. Masses with fewer than
                        // 300 playable tiles always use 94, which keeps trees off their lowest
                        // shore.
                        int minHeight = UnityEngine.Random.Range(91, 95);

                        if(totalPlayablePerLandmass < 300)
                        {
                            minHeight = 94;
                        }

                        int maxSize;
                        float minMaxSizeSample;

                        // Biome sets the cluster radius range and the noise cutoff. A lower cutoff
                        // gives sparser clusters, and the desert's 0.4 to 0.9 makes its few small
                        // clusters denser.
                        biomeType = settings.biomeType;
                        switch(biomeType)
                        {
                            case BiomeId.Snow:
                                maxSize = UnityEngine.Random.Range(8, 30);
                                minMaxSizeSample = UnityEngine.Random.Range(0.0f, 0.6f);
                                break;
                            case BiomeId.Desert:
                                maxSize = UnityEngine.Random.Range(4, 8);
                                minMaxSizeSample = UnityEngine.Random.Range(0.4f, 0.9f);
                                break;
                            default:
                                maxSize = UnityEngine.Random.Range(6, 24);
                                minMaxSizeSample = UnityEngine.Random.Range(0.0f, 0.8f);
                                break;
                        }

                        // Outside Snow and Desert the cluster starts as cypress, or fir with 40%
                        // chance. Low tiles and small masses switch it to palm, and treeType is
                        // not reset per tile, so the rest of that cluster stays palm.
                        FloraID treeType = FloraID.CYPRESS_TREE;

                        if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.4f)
                        {
                            treeType = FloraID.FIR_TREE;
                        }

                        for (int x = -maxSize; x <= maxSize; x++)
                        {
                            for (int y = -maxSize; y <= maxSize; y++)
                            {
                                FloorIntVector2 checkCoord = new FloorIntVector2(centreTileData.coord.x + x, centreTileData.coord.y + y);
                                // Keeps a disc of radius maxSize / 2. For example, maxSize 10
                                // keeps cells closer than 5 to the centre.
                                if (FloorIntVector2.Distance(centreTileData.coord, new FloorIntVector2(centreTileData.coord.x + x, centreTileData.coord.y + y)) >= maxSize / 2.0f)
                                {
                                    continue;
                                }

                                if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height)
                                {
                                    TerrainGenTileData tileData = this.tileDatas[checkCoord.x, checkCoord.y];
                                    // Skips water, tiles below the cluster's minimum height, peaks
                                    // where every corner is above 115, and rock.
                                    if (tileData.IsBelowSeaLevel())
                                    {
                                        continue;
                                    }

                                    if (!tileData.IsAllAboveHeight(minHeight))
                                    {
                                        continue;
                                    }

                                    if (tileData.IsAllAboveHeight(115))
                                    {
                                        continue;
                                    }

                                    if (tileData.hasRock == true)
                                    {
                                        continue;
                                    }

                                    // The noise mask adds stopIterate to the sample so each
                                    // cluster reads a different patch. Its scale is core × 0.2,
                                    // which is 6 with the default core, and only cells with noise
                                    // at or below the cutoff get trees.
                                    double sampleX = ((seed % 8888) + checkCoord.x + stopIterate) / (perlinScaleFactorCore * 0.2f);
                                    double sampleY = ((seed % 8888) + checkCoord.y + stopIterate) / (perlinScaleFactorCore * 0.2f);
                                    float value = Mathf.PerlinNoise((float)sampleX, (float)sampleY);
                                    if (value > minMaxSizeSample)
                                    {
                                        continue;
                                    }

                                    biomeType = settings.biomeType;
                                    switch(biomeType)
                                    {
                                        case BiomeId.Snow:
                                            treeType = FloraID.FIR_TREE;
                                            break;
                                        case BiomeId.Desert:
                                            treeType = FloraID.PALM_TREE;
                                            break;
                                        default:
                                            if (!tileData.IsAllAboveHeight(FloorData.seaLevel + 4) || totalPlayablePerLandmass < 160)
                                            {
                                                treeType = FloraID.PALM_TREE;
                                            }
                                            break;
                                    }

                                    treeCount -= 1;
                                    totalTrees++;
                                    // The per-mass tree count is later used to prefer start masses
                                    // with at least 20 trees.
                                    landMass.treeCount++;

                                    // Scale, rotation and position jitter vary each tree. The
                                    // colour seed uses the running tree total, so each tree gets
                                    // its own colour variant.
                                    tileData.AddOccupier(new TerrainGenOccupierFlora()
                                    {
                                        floraTypeId = treeType,
                                        scale = UnityEngine.Random.Range(0.8f, 1.4f),
                                        subRotation = UnityEngine.Random.Range(0, 360),
                                        offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
                                        offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
                                        color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTrees),
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places small and large runestones on random playable tiles. The counts come from the spec's
    /// tiles-per-runestone ranges, and no stones are placed without a spec entry.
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

        //Allocate amount
        int placeSmallCount = 0;
        int placeLargeCount = 5;

        MapGenerationSpec.RunestoneAmountTypeSpec runestoneAmountTypeSpec;
        if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null &&
            CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out runestoneAmountTypeSpec))
        {
            // For example, 6000 playable tiles with a random 2000 tiles per small stone give 3
            // small runestones.
            int randomSmallMinTiles = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForSmallRunestoneMaxAmount);
            int randomLargeMinTiles = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForLargeRunestoneMaxAmount);

            placeSmallCount = Mathf.FloorToInt(totalPlayableTiles / (float)randomSmallMinTiles);
            placeLargeCount = Mathf.FloorToInt(totalPlayableTiles / (float)randomLargeMinTiles);
        }
        else
        {
            return;
        }

        FloraInfo smallRunestoneInfo = FloraID.Small_Runestone.ToInfo();
        // Each runestone gets up to 20 tries. If they all fail, that stone is dropped without
        // notice.
        while (placeSmallCount-- > 0)
        {
            int stopIterate = 20;
            while(stopIterate-- > 0)
            {
                // Only tiles with no occupiers list are taken, and every footprint tile must be
                // inside the floor.
                TerrainGenTileData tileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
                if(tileData.occupiers != null)
                {
                    continue;
                }

                //Do check for distance from edge
                bool tooNearEdge = false;
                foreach(BuildingBaseOffset baseOffset in smallRunestoneInfo.baseOffsets)
                {
                    FloorIntVector2 coord = tileData.coord + baseOffset.coord;
                    if(coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height)
                    {
                        tooNearEdge = true;
                        break;
                    }
                }

                if (tooNearEdge)
                {
                    continue;
                }

                // The footprint is cleared of earlier occupiers such as trees or resources before
                // the stone is added to the anchor.
                foreach (BuildingBaseOffset baseOffset in smallRunestoneInfo.baseOffsets)
                {
                    FloorIntVector2 coord = tileData.coord + baseOffset.coord;
                    tileDatas[coord.x, coord.y].occupiers = null;
                }

                tileData.AddOccupier(new TerrainGenOccupierFlora()
                {
                    floraTypeId = FloraID.Small_Runestone,
                    subRotation = UnityEngine.Random.Range(0, 360)
                });

                break;
            }
        }

        // The same procedure as for small runestones, using the large runestone's footprint.
        FloraInfo largeRunestoneInfo = FloraID.Large_Runestone.ToInfo();
        while (placeLargeCount-- > 0)
        {
            int stopIterate = 20;
            while (stopIterate-- > 0)
            {
                TerrainGenTileData tileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
                if (tileData.occupiers != null)
                {
                    continue;
                }

                //Do check for distance from edge
                bool tooNearEdge = false;
                foreach (BuildingBaseOffset baseOffset in largeRunestoneInfo.baseOffsets)
                {
                    FloorIntVector2 coord = tileData.coord + baseOffset.coord;
                    if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height)
                    {
                        tooNearEdge = true;
                        break;
                    }
                }

                if (tooNearEdge)
                {
                    continue;
                }

                foreach (BuildingBaseOffset baseOffset in largeRunestoneInfo.baseOffsets)
                {
                    FloorIntVector2 coord = tileData.coord + baseOffset.coord;
                    tileDatas[coord.x, coord.y].occupiers = null;
                }

                tileData.AddOccupier(new TerrainGenOccupierFlora()
                {
                    floraTypeId = FloraID.Large_Runestone,
                    subRotation = UnityEngine.Random.Range(0, 360)
                });

                break;
            }
        }
    }

    /// <summary>
    /// Chooses a start coordinate and rotation for each player and clears the ground around it. The
    /// results go into settings.players, which are rebuilt each call.
    /// </summary>
    private void GenerateStartingLocations()
    {
        // Start spots are only chosen when generating in game mode.
        if (gameMode != Game.Mode.GAME)
        {
            // No start spots outside game mode.
            return;
        }

        // The start marker footprint widened by one tile on each side along its local x axis.
        List<BuildingBaseOffset> useBaseOffsets = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        useBaseOffsets.Add(new BuildingBaseOffset()
        {
            coord = new FloorIntVector2(-1, 0),
        });
        useBaseOffsets.Add(new BuildingBaseOffset()
        {
            coord = new FloorIntVector2(1, 0),
        });

        //Players
        int playerCount = settings.playerSpecs.Count;
        // At least one start is generated even when no player specs exist.
        if (playerCount == 0)
        {
            playerCount = 1;
        }

        settings.players.Clear();
        for (int playerId = 0; playerId < playerCount; playerId++)
        {
            // Up to 250 candidate tiles per player. Failing all of them leaves the best
            // stone-distance fallback, or the initial values, as the result.
            int stopIterate = 250;

            TerrainGenPlayerData playerData = new TerrainGenPlayerData()
            {
                playerId = playerId,
            };

            // The nearest stone distance among candidates that failed only the stone test. Its
            // coordinate and rotation are kept as the fallback start.
            float overallClosestDistToStone = float.MaxValue;
            // A candidate counts as close to stone when some stone group centre is within 25
            // tiles.
            float thresholdDistances = 25;

            bool placed = false;
            while (!placed && stopIterate-- > 0)
            {
                TerrainGenLandMass landMass = null;

                int stopIterateLandmass = 30;
                // Up to 31 draws look for a mass with at least 100 land tiles, 20 trees and 50
                // stone. Without a match, the last drawn mass is used anyway.
                do
                {
                    landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
                    if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 &&
                        landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) &&
                        landMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
                        break;
                    }
                }
                while (stopIterateLandmass-- > 0);

                if (landMass != null)
                {
                    int randomIndex = UnityEngine.Random.Range(0, landMass.playableTiles.Count);
                    FloorIntVector2 randomCoord = landMass.playableTiles[randomIndex].coord;

                    // Each of the four directions is tried as the start rotation for the same
                    // tile.
                    foreach (FloorIntVector2 floorIntVector2Rotation in FloorIntVector2.directions)
                    {
                        bool success = true;

                        //First check
                        if (success)
                        {
                            // Every rotated footprint tile must be inside the grid, above sea
                            // level and free of rock, and the tiles may not all be above 116.
                            foreach (BuildingBaseOffset baseOffset in useBaseOffsets)
                            {
                                FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                                FloorIntVector2 checkCoord = randomCoord + rotatedBaseOffsetCoord;
                                if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height)
                                {
                                    success = false;
                                    break;
                                }

                                TerrainGenTileData tileData = this.tileDatas[checkCoord.x, checkCoord.y];
                                if (tileData.IsAllAboveHeight(116))
                                {
                                    success = false;
                                }

                                if (tileData.IsBelowSeaLevel())
                                {
                                    success = false;
                                    break;
                                }

                                if (tileData.hasRock == true)
                                {
                                    success = false;
                                    break;
                                }
                            }
                        }

                        //Check that it has enough stone if at all
                        if (success)
                        {
                            // By this point the dictionary holds shaft counts, so the stone
                            // distance test only applies when stone shafts were allotted.
                            Debug.LogFormat("STONE AMOUNT! - naturalResourceAmountDict[NaturalResourceID.STONE]: {0}", naturalResourceAmountDict[NaturalResourceID.STONE]);
                            if (naturalResourceAmountDict.TryGetValue(NaturalResourceID.STONE, out int amount) && amount > 0)
                            {
                                Debug.LogFormat("STONE AMOUNT! amount: {0}", amount);
                                //Find if at least one is close to a stone group
                                bool isCloseEnoughToStone = false;

                                float closestDistToStone = float.MaxValue;
                                // Checks this mass's stone surface groups. The loop stops at the
                                // first group within the threshold; otherwise it records the
                                // nearest distance.
                                if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out List<TerrainGenSurfaceNaturalResourceGroup> surfaceNaturalResourceGroups))
                                {
                                    foreach (TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in surfaceNaturalResourceGroups)
                                    {
                                        float dist = FloorIntVector2.Distance(randomCoord, surfaceNaturalResourceGroup.centreCoord);
                                        if (dist < thresholdDistances)
                                        {
                                            isCloseEnoughToStone = true;
                                            break;
                                        }

                                        if (dist < closestDistToStone)
                                        {
                                            closestDistToStone = dist;
                                        }
                                    }
                                }

                                Debug.LogFormat("isCloseEnoughToStone: {0}", isCloseEnoughToStone);
                                // Too far from stone: the candidate is rejected, but it is kept as
                                // the fallback if it is nearer than every earlier one.
                                if (isCloseEnoughToStone == false)
                                {
                                    if (closestDistToStone < overallClosestDistToStone)
                                    {
                                        playerData.coord = randomCoord;
                                        playerData.rotation = floorIntVector2Rotation;

                                        overallClosestDistToStone = closestDistToStone;
                                    }

                                    success = false;
                                }
                            }
                        }

                        //Check Area?' Where are we going to put the HQ?
                        if (success)
                        {
                            Debug.LogFormat("IS GOOD!!!  overallClosestDistToStone: {0}", overallClosestDistToStone);

                            //No resources for starting spots - we need to clear that space either way
                            foreach (BuildingBaseOffset baseOffset in useBaseOffsets)
                            {
                                // Rejects the start if any tile within one step of the footprint
                                // has stone as its first occupier, so the start never sits on a
                                // stone deposit.
                                for (int subX = -1; subX <= 1; subX++)
                                {
                                    for (int subY = -1; subY <= 1; subY++)
                                    {
                                        FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, floorIntVector2Rotation.ToRotationInt());
                                        FloorIntVector2 checkCoord = randomCoord + rotatedBaseOffsetCoord + new FloorIntVector2(subX, subY);
                                        if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height)
                                        {
                                            TerrainGenTileData tileData = this.tileDatas[checkCoord.x, checkCoord.y];
                                            if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers[0] is TerrainGenOccupierNaturalResource naturalResource && naturalResource.naturalResourceTypeId == NaturalResourceID.STONE)
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Create HQ
                        if (success)
                        {
                            // All checks passed. This coordinate and rotation replace any
                            // fallback, and the search for this player ends.
                            playerData.coord = randomCoord;
                            playerData.rotation = floorIntVector2Rotation;
                            placed = true;
                            break;
                        }
                    }
                }
            }

            Debug.Log("#TERRAINGEN# HQ: coord:" + playerData.coord.ToString() + "rot:" + playerData.rotation.ToString());

            //Make space
            foreach (BuildingBaseOffset baseOffset in useBaseOffsets)
            {
                // Clears a 5×5 area around each footprint tile using the final coordinate and
                // rotation, whether it came from a success or the fallback.
                for (int subX = -2;subX <= 2; subX++)
                {
                    for (int subY = -2; subY <= 2; subY++)
                    {
                        FloorIntVector2 rotatedBaseOffsetCoord = FloorIntVector2.Rotate(baseOffset.coord, playerData.rotation.ToRotationInt());
                        FloorIntVector2 checkCoord = playerData.coord + rotatedBaseOffsetCoord + new FloorIntVector2(subX, subY);
                        if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height)
                        {
                            tileDatas[checkCoord.x, checkCoord.y].ClearOccupiers();
                        }
                    }
                }
            }

            int horizontalSize = 3;
            int verticalSize = 3;

            // Also clears a 7×7 square centred on the start coordinate, independent of rotation.
            for (int x = -horizontalSize; x <= horizontalSize; x++)
            {
                for (int y = -verticalSize; y <= verticalSize; y++)
                {
                    FloorIntVector2 checkCoord = playerData.coord + new FloorIntVector2(x, y);
                    if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < width && checkCoord.y < height)
                    {
                        tileDatas[checkCoord.x, checkCoord.y].ClearOccupiers();
                    }
                }
            }

            settings.players.Add(playerData);

            if(playerData == null)
            {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Copies the final corner heights of each real tile into its land layer. The extra vertex row
    /// and column are not visited, but their heights are already stored in the corner arrays of the
    /// last real tiles.
    /// </summary>
    private void ConfirmHeights()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTile floorTile = this.floorTiles[x, y];
                // OnGameGeneration is called before the heights are set and initialised for each
                // tile.
                floorTile.OnGameGeneration();

                FloorTileLayer landLayer = floorTile.landLayer;
                landLayer.SetTileHeight(this.tileDatas[x, y].heightData);

                landLayer.InitTileHeights();
            }
        }
    }

    /// <summary>
    /// Rebuilds the land and water mass lists. A count of 0 relies on ids still being 0 from
    /// construction, while any positive count first resets both ids over the scanned range.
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

        // The reset covers only the scanned range, columns 1 to width − 1 and rows 0 to height −
        // 1.
        if (count > 0)
        {
            for (int x = 1; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    TerrainGenTileData terrainGenTileData = this.tileDatas[x, y];
                    terrainGenTileData.landMassId = 0;
                    terrainGenTileData.waterMassId = 0;
                }
            }
        }

        for (int x = 1; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                TerrainGenTileData terrainGenTileData = this.tileDatas[x, y];
                // Low-height processing runs before the sea-level test, so each tile is classified
                // on its processed heights.
                terrainGenTileData.ProcessLowHeight();
                // Each tile not yet claimed starts a new land or water mass, and the pathfinder
                // flood fill is expected to claim the connected tiles. Each connected region is
                // therefore seeded once.
                if (terrainGenTileData.landMassId == 0 && !terrainGenTileData.IsBelowSeaLevel())
                {
                    currentLandMassId++;
                    TerrainGenLandMass landMass = new TerrainGenLandMass()
                    {
                        id = currentLandMassId,
                    };

                    landMass.AddTile(terrainGenTileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, terrainGenTileData, landMass);

                    // The playable tiles of each mass are added to the map-wide totals used for
                    // weighted mass picks and runestone counts.
                    totalPlayableTiles += landMass.playableTiles.Count;
                    foreach (TerrainGenTileData playableTileData in landMass.playableTiles)
                    {
                        allPlayableTiles.Add(playableTileData);
                    }

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }
                else if(terrainGenTileData.waterMassId == 0 && terrainGenTileData.IsBelowSeaLevel())
                {
                    currentWaterMassId++;
                    TerrainGenWaterMass waterMass = new TerrainGenWaterMass()
                    {
                        id = currentWaterMassId,
                    };

                    waterMass.AddTile(terrainGenTileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, terrainGenTileData, waterMass);

                    // Water totals count all tiles of the mass, not just deep sea.
                    totalWaterTiles += waterMass.allTiles.Count;

                    waterMasses.Add(waterMass);
                    waterMassIdDict[waterMass.id] = waterMass;
                }
            }
        }
    }

    /// <summary>
    /// Only the Little and Some water amounts process land groups. Other water amounts keep the
    /// masses exactly as the first flood fill found them.
    /// </summary>
    private void ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType != MapGenerationSettings.WaterAmountType.Little && settings.waterAmountType != MapGenerationSettings.WaterAmountType.Some)
        {
            return;
        }

        foreach (TerrainGenLandMass landMass in landMasses)
        {
            landMass.ProcessLandGroups(width, this.tileDatas);
        }
    }

    /// <summary>
    /// Turns the stored occupiers into game entities tile by tile. It reads the fields set by
    /// Generate, so it must run on the same instance afterwards.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                FloorTileLayer landLayer = this.floorTiles[x, y].landLayer;
                List<TerrainGenOccupier> occupiers = this.tileDatas[x, y].occupiers;
                if (occupiers != null)
                {
                    foreach (TerrainGenOccupier terrainGenOccupier in occupiers)
                    {
                        // Types not listed in this switch create no entity. Sub occupiers only
                        // reserved space during generation.
                        switch(terrainGenOccupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                TerrainGenOccupierNaturalResource terrainGenOccupierNaturalResource = terrainGenOccupier as TerrainGenOccupierNaturalResource;
                                NaturalResource naturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, landLayer);
                                // The resource is created on the tile's land layer, and the amount
                                // set during generation is added to it.
                                naturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);

                                List<FloorTileLayer> floorTileLayerList = ReusableData.GetLayerList();
                                naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(floorTileLayerList);
                                foreach (FloorTileLayer floorTileLayer in floorTileLayerList)
                                {
                                    // Each neighbouring land layer that is not connected gets its
                                    // two corners on the shared edge set to the resource base
                                    // layer's upper heights. The index pairs are crossed because
                                    // the two tiles see the same edge from opposite sides, which
                                    // closes any gap in the terrain.
                                    int[] outerCoordCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(floorTileLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
                                    int[] coreCoordCornerIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - floorTileLayer.coord);
                                    floorTileLayer.SetCoreCornerHeight(coreCoordCornerIndices[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[outerCoordCornerIndices[1]], true, false);
                                    floorTileLayer.SetCoreCornerHeight(coreCoordCornerIndices[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[outerCoordCornerIndices[0]], true, false);
                                }
                                ReusableData.Release(floorTileLayerList);
                                break;
                            case EntityInfo.Type.FLORA:
                                // Mountain mines are also FLORA occupiers, so the more specific
                                // type is tested first.
                                TerrainGenOccupierMountainMine terrainGenOccupierMountainMine = terrainGenOccupier as TerrainGenOccupierMountainMine;
                                if (terrainGenOccupierMountainMine != null)
                                {
                                    FloorIntVector2 rotation = terrainGenOccupierMountainMine.rotation;
                                    // Each flora or mine is created only where the game accepts
                                    // its position, so generation choices that are now invalid are
                                    // silently dropped.
                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation).isSuccess)
                                    {
                                        // Mines use a fixed −3 depth offset and a scale of 1, with
                                        // the rock colour chosen at generation.
                                        Flora flora = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, rotation, new Vector3(0, 0, -3f), 0, 1, terrainGenOccupierMountainMine.color, 1f);
                                        MountainNaturalResourceMine mountainNaturalResourceMine = flora as MountainNaturalResourceMine;
                                        mountainNaturalResourceMine.SetNaturalResource(terrainGenOccupierMountainMine.naturalResourceTypeId);
                                    }
                                }
                                else
                                {
                                    TerrainGenOccupierFlora terrainGenOccupierFlora = terrainGenOccupier as TerrainGenOccupierFlora;
                                    if (terrainGenOccupierFlora != null)
                                    {
                                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;
                                        if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, landLayer, rotation).isSuccess)
                                        {
                                            // Plain flora always uses the default rotation and
                                            // passes its stored offsets, spin, scale and colour.
                                            Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, landLayer, rotation, new Vector3(terrainGenOccupierFlora.offsetX, terrainGenOccupierFlora.offsetY, terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
                                        }
                                    }
                                }
                                break;
                            case EntityInfo.Type.WATER_CONTENT:
                                TerrainGenOccupierWaterContent terrainGenOccupierWaterContent = terrainGenOccupier as TerrainGenOccupierWaterContent;
                                if (terrainGenOccupierWaterContent != null)
                                {
                                    // Water content is created on the top water layer of the tile
                                    // rather than the land layer.
                                    Game.instance.CreateWaterContent(terrainGenOccupierWaterContent.waterContentTypeId, this.floorTiles[x, y].GetTopWaterLayer(), terrainGenOccupierWaterContent.rotation);
                                }
                                break;
                        }
                    }
                }

                // Stores the land heights as original once this tile's entities and any edge
                // adjustments are in place.
                landLayer.SetOriginalHeights();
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
    /// Bounds are the real floor size, excluding the extra vertex row and column. The out value is
    /// null when the coordinate is outside.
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
