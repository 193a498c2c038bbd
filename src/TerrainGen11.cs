/*
 * Builds a floor's terrain from the seed and map settings. Layered Perlin noise gives per-vertex
 * corner heights, the grid is flood-filled into land and water masses, and those masses are then
 * decorated with coastal rock, fish, deep-sea content, resource deposits, mountain mines, tree
 * clusters and player start spots. Generate runs these stages in a fixed order because later
 * stages read what earlier ones leave in the shared tile grid: occupier lists, hasRock,
 * hasMountainMine, isFreeReserved, per-mass tree counts and resource totals. ConfirmHeights copies
 * the heights into the floor layers, and GenerateEntities, called separately, turns the recorded
 * occupiers into game entities. Random rolls come from UnityEngine.Random, seeded once in
 * Generate, and from an XXHash reseeded for each land mass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Every stage works on data held in fields rather than passed along, so Generate must run before
/// GenerateEntities; the latter reads tileDatas, floorTiles, width and height as Generate left
/// them.
/// </summary>
public class TerrainGen11 : TerrainGen
{
    /// <summary>
    /// Land masses from the latest CalculateLandMasses call. That method clears and refills this
    /// list, so after GenerateTerrain it holds the second pass.
    /// </summary>
    List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass> ();
    /// <summary>
    /// The same land masses keyed by id, refilled alongside landMasses.
    /// </summary>
    Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass> ();

    /// <summary>
    /// Water masses from the latest CalculateLandMasses call; GenerateSeaFishingLocations reads
    /// their deepSeaTiles.
    /// </summary>
    List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass> ();
    Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass> ();

    /// <summary>
    /// Per-type counts used in two phases of GenerateNaturalResources: first the surface amount to
    /// scatter, then overwritten with the number of mountain mines to place. Keys are compared
    /// through NaturalResourceIDComparer.
    /// </summary>
    Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int> (NaturalResourceIDComparer.instance);
    /// <summary>
    /// Scales the min and max surface amount per type. Only STONE gets an entry (1.5); the other
    /// types use 1.
    /// </summary>
    Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float> (NaturalResourceIDComparer.instance);
    /// <summary>
    /// Extra mines per type, added to the exclusive upper bound of the mine-count roll. STONE and
    /// COAL get 1.
    /// </summary>
    Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int> (NaturalResourceIDComparer.instance);

    /// <summary>
    /// Divisor from tile coordinates to noise coordinates. At 30, the main height layer spans about
    /// 30 tiles per noise unit; the other layers multiply it by 2.5, 0.4 and, for tree clusters,
    /// 0.2.
    /// </summary>
    double perlinScaleFactor = 30;

    /// <summary>
    /// Sized (width+1) × (height+1) so the noise pass can write every tile corner, including the
    /// far edge. The spare row and column also keep the 2×2 rock marks at x+1 and y+1 in range for
    /// edge tiles.
    /// </summary>
    TerrainGenTileData[,] tileDatas;

    /// <summary>
    /// Sum of playableTiles over all land masses; it is the range for picking a land mass by size.
    /// </summary>
    int totalPlayableTiles;
    /// <summary>
    /// Sum of water-mass tile counts. Its share of the map scales fish amounts, and zero skips
    /// deep-sea content.
    /// </summary>
    int totalWaterTiles;

    /// <summary>
    /// Rock colour range chosen per biome in Generate; every coastal rock, mountain and mine colour
    /// is drawn from it.
    /// </summary>
    ColourRange currentColourRange;

    /// <summary>
    /// Running mass ids handed out by CalculateLandMasses; a tile whose id is 0 is not yet in a
    /// mass.
    /// </summary>
    int currentLandMassId;
    int currentWaterMassId;

    Game.Mode gameMode;

    /// <summary>
    /// Floor size from the FloorData given to Generate. Tile loops stop below width and height,
    /// while tileDatas has one more of each.
    /// </summary>
    int width;
    int height;
    FloorTile[,] floorTiles;

    MapGenerationSettings settings;

    /// <summary>
    /// Map seed: it seeds UnityEngine.Random and offsets the Perlin samples, and together with a
    /// land mass id it reseeds xxHash.
    /// </summary>
    int seed;
    XXHash xxHash;

    /// <summary>
    /// Stores the inputs, seeds randomness, rebuilds the layer height boundaries from the chosen
    /// biome, sets the mountain height limits and rock colour, then runs the stages. InitState is
    /// called before any roll, so the whole run draws a sequence fixed by the seed.
    /// </summary>
    public void Generate (FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;

        width = floorData.width;
        height = floorData.height;
        this.gameMode = gameMode;

        var widthMinus1 = width - 1;
        var heightMinus1 = height - 1;
        floorTiles = floorData.tiles;

        seed = settings.seed;
        UnityEngine.Random.InitState (seed);
        xxHash = new XXHash (settings.seed);

        // Cleared first so boundaries from an earlier generation do not remain. If no biome
        // matches settings.biomeType, Find returns null and the list stays empty.
        floorData.layerHeightBoundaries.Clear ();

        var biome = Game.instance.codex.terrainInfo.biomes.Find (delegate (BiomeDataInfo _biome) { return _biome.biomeId == settings.biomeType; });
        if (biome != null) {
            foreach (TerrainHeightBoundary boundary in biome.terrainHeightBoundaries) {
                TerrainHeightBoundary newBoundary = boundary;
                // Boundaries flagged addSeaHeight are given relative to sea level, so
                // FloorData.seaLevel is added before the boundary is stored.
                if (newBoundary.addSeaHeight) {
                    newBoundary.height += FloorData.seaLevel;
                }
                floorData.layerHeightBoundaries.Add (newBoundary);
            }
        }

        // Only the first rock height band is read; with no bands the limits default to 23 and 28.
        // These are static fields on TerrainGenTileData, so they apply to every tile data object
        // until the next Generate sets them again.
        if (settings.rockHeightBands.Count > 0) {
            TerrainGenTileData.mountainMin = settings.rockHeightBands [0].min;
            TerrainGenTileData.mountainMax = settings.rockHeightBands [0].max;
        } else {
            TerrainGenTileData.mountainMin = 23;
            TerrainGenTileData.mountainMax = 28;
        }
        // One extra row and column so corner heights can be written at x = width and y = height.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // A biome without a case of its own uses the ROCK_5 range, the same as Default.
        switch (settings.biomeType) {
            case BiomeId.Default:
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_5];
                break;
            case BiomeId.Desert:
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_6];
                break;
            case BiomeId.Snow:
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_7];
                break;
            default:
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict [ColourRangeID.ROCK_5];
                break;
        }

        // The order matters. Decoration needs the shore and mountain tiles from GenerateTerrain,
        // resources and trees skip tiles that already hold rock or occupiers, and start locations
        // need the per-mass tree counts and stone totals that the two stages before them produce.
        GenerateTerrain ();
        DecorateTerrainAndGenerateFish ();

        GenerateSeaFishingLocations ();

        GenerateNaturalResources ();
        GenerateTrees ();

        GenerateStartingLocations ();

        // Copies the corner heights left in tileDatas into the floor layers.
        ConfirmHeights ();
    }

    /// <summary>
    /// Fills the corner heights from three Perlin layers and remaps them. It then splits the grid
    /// into land and water masses twice: once so land-group processing can run, and again so the
    /// stored masses match the tiles afterwards. Each final land mass is finalised at the end.
    /// </summary>
    void GenerateTerrain ()
    {
        // These defaults of 100 and 70 hold unless the active map generation spec has an entry for
        // the chosen water amount.
        var baseHeight = 100;
        var heightFactor = 70f;

        MapGenerationSpec.WaterAmountHeightTypeSpec spec;
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue (settings.waterAmountType, out spec))
        {
            baseHeight = spec.baseHeight;
            heightFactor = spec.heightRange;
        }

        Debug.LogFormat ("baseHeight: {0}", baseHeight);
        Debug.LogFormat ("heightFactor: {0}", heightFactor);

        #region INIT
        // Each entry gets its grid coordinate and four empty corner heights, which the next loop
        // fills.
        for (var x = 0; x < width + 1; x++) {
            for (var y = 0; y < height + 1; y++) {
                tileDatas [x, y] = new TerrainGenTileData {
                    coord = new FloorIntVector2 (x, y),
                    heightData = new int[4]
                };
            }
        }
        #endregion

        // Each corner height is baseHeight plus three noise terms. With the defaults, perlin1
        // falls in about 0..70 (scale 30), perlin3 in about −70..70 (scale 75, the broadest) and
        // perlin2 in about −21..21 (scale 12, fine detail). Example: noise of 0.5 for perlin1 and
        // perlin2 and 0.75 for perlin3 gives 100 + 35 + 0 + 35 = 170 before remapping.
        for (var x = 0; x < width + 1; x++) {
            for (var y = 0; y < height + 1; y++) {
                // Each layer takes the seed modulo a different number, which shifts where it
                // samples, so the layers differ from each other and from seed to seed.
                var xDouble = (seed % 10000 + x) / perlinScaleFactor;
                var yDouble = (seed % 10000 + y) / perlinScaleFactor;
                var perlin1 = Mathf.FloorToInt (Mathf.PerlinNoise ((float) xDouble, (float) yDouble) * heightFactor);

                xDouble = (seed % 11111 + x) / (perlinScaleFactor * 2.5);
                yDouble = (seed % 11111 + y) / (perlinScaleFactor * 2.5);
                var perlin3 = Mathf.FloorToInt ((Mathf.PerlinNoise ((float) xDouble, (float) yDouble) - 0.5f) * (heightFactor * 2));

                xDouble = (seed % 9999 + x) / (perlinScaleFactor * 0.4f);
                yDouble = (seed % 9999 + y) / (perlinScaleFactor * 0.4f);
                var perlin2Noise = Mathf.PerlinNoise ((float) xDouble, (float) yDouble);
                var perlin2 = Mathf.FloorToInt ((perlin2Noise - 0.5f) * (heightFactor * 0.6f));

                var height = baseHeight + perlin1 + perlin2 + perlin3;

                var seaLevel = FloorData.seaLevel;
                var maxCap = 130;
                var range = 60;
                // Heights above sea level are stretched so that 60 units above sea level maps to
                // 130: height = seaLevel + (130 − seaLevel) × (height − seaLevel) / 60. Heights at
                // or below sea level are left unchanged.
                if (height > seaLevel) {
                    var factor = (height - seaLevel) / (float) range;
                    height = Mathf.FloorToInt (seaLevel + (maxCap - seaLevel) * factor);
                }

                // Above 115 the excess is quadrupled, which steepens the peaks. Example: 120
                // becomes 120 + 5 × 3 = 135.
                if (height > 115) {
                    height += Mathf.FloorToInt ((height - 115) * 3);
                }

                // A sample at vertex (x, y) is the shared corner of up to four tiles: index 2 of
                // tile (x, y), index 3 of (x−1, y), index 0 of (x, y−1) and index 1 of (x−1, y−1).
                // A tile's corners therefore come from vertices (x, y)→2, (x+1, y)→3, (x, y+1)→0
                // and (x+1, y+1)→1, so neighbouring tiles share corner heights exactly.
                tileDatas [x, y].heightData [2] = height;

                if (x > 0) {
                    tileDatas [x - 1, y].heightData [3] = height;
                }

                if (y > 0) {
                    tileDatas [x, y - 1].heightData [0] = height;
                }

                if (x > 0 && y > 0) {
                    tileDatas [x - 1, y - 1].heightData [1] = height;
                }
            }
        }

        // The first pass builds the masses that ProcessLandMassLandGroups works on. The argument 0
        // skips the id reset, since the tile data objects were just created.
        CalculateLandMasses (0);
        ProcessLandMassLandGroups ();

        // The second pass, with 1, resets each scanned tile's mass ids and rebuilds both mass
        // lists from the tiles as they now stand.
        CalculateLandMasses (1);

        // ProcessLowHeight runs again over the same range that CalculateLandMasses scans: x from
        // 1, y below height.
        for (var x = 1; x < width; x++) {
            for (var y = 0; y < height; y++) {
                tileDatas [x, y].ProcessLowHeight ();
            }
        }

        var count = 0;
        // Finalise is called once for each land mass of the second pass.
        foreach (TerrainGenLandMass landMass in landMasses) {
            count += landMass.shoreTiles.Count;
            landMass.Finalise ();
        }
    }

    /// <summary>
    /// Each land mass whose coastline passes a threshold gets alternating runs of coastal rock and
    /// gaps, with rock fish drawn in some gaps. After that, every tile in the mass's mountainTiles
    /// gets a rock.
    /// </summary>
    void DecorateTerrainAndGenerateFish ()
    {
        var landToWaterFactor = totalPlayableTiles / (float) (width * height);
        // Fraction of the map that is water; it scales how many fish a coastline earns.
        var waterToLandFactor = totalWaterTiles / (float) (width * height);
        foreach (TerrainGenLandMass landMass in landMasses) {
            // For a water amount other than Little, Some or Lots the threshold stays 0, so any
            // non-empty coastline qualifies.
            int shoreTileThreshold = 0;
            switch (settings.waterAmountType) {
                case MapGenerationSettings.WaterAmountType.Little:
                    shoreTileThreshold = 10;
                    break;
                case MapGenerationSettings.WaterAmountType.Some:
                case MapGenerationSettings.WaterAmountType.Lots:
                    shoreTileThreshold = 50;
                    break;
            }
            // Only coastlines longer than the threshold get coastal mountains and fish. The
            // threshold is 10 shore tiles when water is Little and 50 otherwise.
            if (landMass.shoreTiles.Count > shoreTileThreshold) {
                // Scales run lengths with coastline size: shore count / 40, rounded and clamped to
                // 1..5. Example: 130 shore tiles give round(3.25) = 3, and 400 give 10, clamped to
                // 5.
                var sizeFactor = Mathf.RoundToInt (landMass.shoreTiles.Count / 40f);
                if (sizeFactor > 5) {
                    sizeFactor = 5;
                }
                if (sizeFactor < 1) {
                    sizeFactor = 1;
                }

                Debug.LogFormat ("#LAND MASS# [0] ---sizeFactor: {0}, landMass.shoreTiles.Count: {1}", sizeFactor, landMass.shoreTiles.Count);
                // Base fish budget for a qualifying coastline, set by the fish setting. Integer
                // Random.Range excludes its upper bound, so Few gives 15..24.
                var fishAllocation = 0;
                switch (settings.fishAmountType) {
                    case MapGenerationSettings.FishAmountType.None:
                        fishAllocation = 0;
                        break;
                    case MapGenerationSettings.FishAmountType.Few:
                        fishAllocation = UnityEngine.Random.Range (15, 25);
                        break;
                    case MapGenerationSettings.FishAmountType.Medium:
                        fishAllocation = UnityEngine.Random.Range (40, 50);
                        break;
                    case MapGenerationSettings.FishAmountType.Plenty:
                        fishAllocation = UnityEngine.Random.Range (70, 100);
                        break;
                }
                Debug.Log ("[0] ---fishAllocation:" + fishAllocation);
                // The budget is multiplied by floor(shoreCount / (80 × waterFraction)). Example: a
                // water fraction of 0.4 gives a divisor of 32, so 100 shore tiles give
                // floor(3.125) = 3 and a base of 45 becomes 135. A coastline shorter than the
                // divisor gets a multiplier of 0 and no fish.
                fishAllocation = Mathf.FloorToInt (fishAllocation * Mathf.FloorToInt (landMass.shoreTiles.Count / (80f * waterToLandFactor)));
                Debug.Log ("[1] ---fishAllocation:" + fishAllocation);

                // Reseeding with seed + land mass id makes the first rock run length depend only
                // on the seed and the mass, not on how many UnityEngine.Random rolls came before.
                xxHash.SetSeed (seed + landMass.id);
                // Length, in shore tiles, of the first rock run; the walk starts in rock mode.
                var mountainGapCountdown = xxHash.Range (20 * sizeFactor, 30 * sizeFactor);

                // fishGapCountdown is the iteration within a gap at which fish are drawn, and
                // fishCountdown is handed to the fish drawing routine. Both stay 0 until the first
                // gap is planned.
                var fishGapCountdown = 0;
                int fishCountdown = 0;

                int iteration = 0;
                bool drawingMountains = true;
                var i = landMass.shoreTiles.Count;
                // Walks the shore tiles from last to first. iteration counts steps since the last
                // switch between rock and gap, and is compared with fishGapCountdown.
                while (i-- > 0) {
                    iteration++;
                    if (drawingMountains) {
                        var shoreTile = landMass.shoreTiles [i];
                        // A rock covers a 2×2 block: the shore tile and its +x, +y and +x+y
                        // neighbours are all flagged hasRock, which later stages treat as blocked.
                        shoreTile.hasRock = true;
                        tileDatas [shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
                        tileDatas [shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
                        tileDatas [shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;

                        // Only the shore tile carries the mountain flora occupier; its neighbours
                        // are just flagged. Each rock gets a random offsetZ between −30 and −20, a
                        // random spin and a colour from the biome's rock range.
                        shoreTile.AddOccupier (new TerrainGenOccupierFlora {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range (-20f, -30f),
                            subRotation = UnityEngine.Random.Range (0f, 360f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
                        });
                    } else if (fishGapCountdown == iteration) {
                        // Reached inside a gap once iteration equals fishGapCountdown. The budget
                        // is passed by ref so the routine can spend from it.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawFish (width, fishCountdown, ref fishAllocation, landMass, tileDatas, landMass.shoreTiles [i], WaterContentID.ROCK_FISH);
                        // Medium and Plenty push the next fish point 100..149 or 50..69 steps
                        // further on, so a long gap can hold more than one fish point. Few leaves
                        // it where it is, so such a gap gets at most one.
                        switch (settings.fishAmountType) {
                            case MapGenerationSettings.FishAmountType.Medium:
                                fishGapCountdown += UnityEngine.Random.Range (100, 150);
                                break;
                            case MapGenerationSettings.FishAmountType.Plenty:
                                fishGapCountdown += UnityEngine.Random.Range (50, 70);
                                break;
                        }
                    }
                    // Counts down in both modes. Reaching 0 flips between rock and gap and resets
                    // iteration.
                    mountainGapCountdown--;

                    if (mountainGapCountdown == 0) {

                        iteration = 0;
                        drawingMountains = !drawingMountains;
                        if (drawingMountains) {
                            // Rock runs after the first are from 20×sizeFactor up to below
                            // 50×sizeFactor long, and are drawn from UnityEngine.Random rather
                            // than xxHash.
                            mountainGapCountdown = UnityEngine.Random.Range (20 * sizeFactor, 50 * sizeFactor);
                        } else {
                            // Gap length runs from 15×sizeFactor up to below 40×sizeFactor. Fish
                            // are only planned for a gap while budget remains.
                            mountainGapCountdown = UnityEngine.Random.Range (15 * sizeFactor, 40 * sizeFactor);

                            if (fishAllocation > 0) {
                                switch (settings.fishAmountType) {
                                    case MapGenerationSettings.FishAmountType.None:
                                        fishCountdown = 0;
                                        break;
                                    case MapGenerationSettings.FishAmountType.Few:
                                        fishCountdown = UnityEngine.Random.Range (4, 8);
                                        break;
                                    case MapGenerationSettings.FishAmountType.Medium:
                                        fishCountdown = UnityEngine.Random.Range (8, 18);
                                        break;
                                    case MapGenerationSettings.FishAmountType.Plenty:
                                        fishCountdown = UnityEngine.Random.Range (20, 40);
                                        break;
                                }

                                // The fish point must sit at least 6 steps into the gap and 6
                                // before the end of the gap or of the shore list, whichever is
                                // nearer. Example: a gap of 40 with 100 tiles left gives maxGap
                                // 34, so Few picks 6..33, Medium 6..19 and Plenty 6..12.
                                int minGap = 6;
                                int maxGap = Mathf.Min (mountainGapCountdown, i) - 6;
                                if (minGap < maxGap) {
                                    switch (settings.fishAmountType) {
                                        case MapGenerationSettings.FishAmountType.Few:
                                            fishGapCountdown = UnityEngine.Random.Range (minGap, minGap + (maxGap - minGap));
                                            break;
                                        case MapGenerationSettings.FishAmountType.Medium:
                                            fishGapCountdown = UnityEngine.Random.Range (minGap, minGap + Mathf.RoundToInt ((maxGap - minGap) / 2f));
                                            break;
                                        case MapGenerationSettings.FishAmountType.Plenty:
                                            fishGapCountdown = UnityEngine.Random.Range (minGap, minGap + Mathf.RoundToInt ((maxGap - minGap) / 4f));
                                            break;
                                    }

                                } else {
                                    // When the gap is too short for the 6-step margins,
                                    // fishCountdown is zeroed.
                                    fishCountdown = 0;
                                }
                            }
                        }
                    }
                }
            }

            // The mass's mountain tiles get the same 2×2 flags and flora whatever the coastline
            // length, since this loop sits outside the threshold check.
            foreach (TerrainGenTileData mountainTile in landMass.mountainTiles) {
                mountainTile.hasRock = true;

                mountainTile.AddOccupier (new TerrainGenOccupierFlora {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range (-20f, -30f),
                    subRotation = UnityEngine.Random.Range (0f, 360f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
                });
                tileDatas [mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
                tileDatas [mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
                tileDatas [mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Runs only with isDLC1Enabled and some water. It rolls amounts of deep-sea rock fish and
    /// lobster, then places each item on a random empty deep-sea tile of a chosen water mass, kept
    /// apart from other occupiers.
    /// </summary>
    void GenerateSeaFishingLocations ()
    {
        if (!settings.isDLC1Enabled) {
            return;
        }

        if (totalWaterTiles == 0) {
            return;
        }

        // Integer Random.Range excludes its upper bound, so Few gives 2 of each type, Medium 3 or
        // 4, and Plenty 6 or 7. None adds no specs.
        var waterContentSpecs = new List<TerrainGenWaterContentSpec> ();
        switch (settings.fishAmountType) {
            case MapGenerationSettings.FishAmountType.Few:
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_ROCK_FISH,
                    amount = UnityEngine.Random.Range (2, 3)
                });
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_LOBSTER,
                    amount = UnityEngine.Random.Range (2, 3)
                });
                break;
            case MapGenerationSettings.FishAmountType.Medium:
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_ROCK_FISH,
                    amount = UnityEngine.Random.Range (3, 5)
                });
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_LOBSTER,
                    amount = UnityEngine.Random.Range (3, 5)
                });
                break;
            case MapGenerationSettings.FishAmountType.Plenty:
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_ROCK_FISH,
                    amount = UnityEngine.Random.Range (6, 8)
                });
                waterContentSpecs.Add (new TerrainGenWaterContentSpec {
                    waterContentTypeId = WaterContentID.DEEP_SEA_LOBSTER,
                    amount = UnityEngine.Random.Range (6, 8)
                });
                break;
        }

        // Only water masses with at least 10 deep-sea tiles are candidates, each weighted by that
        // count.
        var waterMassWeightings = new List<TerrainGenWaterMassWeighting> ();
        foreach (TerrainGenWaterMass waterMass in waterMasses) {
            if (waterMass.deepSeaTiles.Count >= 10) {
                waterMassWeightings.Add (new TerrainGenWaterMassWeighting {
                    waterMass = waterMass,
                        weighting = waterMass.deepSeaTiles.Count
                });
            }
        }

        // With no candidate mass, nothing is placed.
        if (waterMassWeightings.Count == 0) {
            return;
        }

        // spec.amount is decremented in place as items are placed.
        foreach (TerrainGenWaterContentSpec spec in waterContentSpecs) {
            var waterContentInfo = spec.waterContentTypeId.ToInfo ();
            var safetyCount = 30;
            // At most 30 mass picks per spec, each with up to 30 tile tries, bound the work when
            // space runs out; any amount left over is dropped.
            while (spec.amount > 0 && safetyCount-- > 0) {
                var waterMassWeighting = waterMassWeightings.GetWeightingEntry<TerrainGenWaterMassWeighting> ();
                var safetyCount2 = 30;
                while (safetyCount2-- > 0) {
                    var tileIndex = UnityEngine.Random.Range (0, waterMassWeighting.waterMass.deepSeaTiles.Count);
                    var tileData = waterMassWeighting.waterMass.deepSeaTiles [tileIndex];
                    // The candidate tile must hold no occupiers of its own.
                    if (tileData.occupiers == null || tileData.occupiers.Count <= 0) {

                        bool isSuccess = false;
                        // Here isSuccess means a conflict was found. An occupied tile 2 or 4 steps
                        // away in any of allDirections rejects the candidate, which spaces the
                        // items apart. Probes that fall off the map are skipped by TryGetTileData.
                        foreach (FloorIntVector2 direction in FloorIntVector2.allDirections) {
                            var coord = tileData.coord + direction * 2;
                            if (TryGetTileData (coord, out var _tileData)) {
                                if (_tileData.occupiers != null && _tileData.occupiers.Count > 0) {
                                    isSuccess = true;
                                    break;
                                }
                            }

                            coord = tileData.coord + direction * 4;
                            if (TryGetTileData (coord, out var e_tileData)) {
                                if (e_tileData.occupiers != null && e_tileData.occupiers.Count > 0) {
                                    isSuccess = true;
                                    break;
                                }
                            }
                        }

                        if (!isSuccess) {

                            // The rotation is drawn from the first three entries of
                            // FloorIntVector2.directions.
                            var rotation = FloorIntVector2.directions [UnityEngine.Random.Range (0, 3)];

                            tileData.AddOccupier (new TerrainGenOccupierWaterContent {
                                coord = tileData.coord,
                                    rotation = rotation,
                                    waterContentTypeId = spec.waterContentTypeId
                            });
                            // Each base offset of the content, rotated with it, gets a
                            // sub-occupier so the whole footprint counts as occupied in later
                            // checks.
                            foreach (WaterContentBaseOffset baseOffset in waterContentInfo.baseOffsets) {
                                var _coord = FloorIntVector2.Rotate (baseOffset.coord, rotation.ToRotationInt ());
                                var coord = tileData.coord + _coord;

                                tileDatas [coord.x, coord.y].AddOccupier (new TerrainGenOccupierSubOccupier ());
                            }

                            // One item is placed: decrement the amount and leave the tile loop to
                            // pick a water mass again.
                            spec.amount--;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works in two phases. Surface deposit blobs are scattered over land masses in proportion to
    /// their playable size, then mountain mines are built against rock or on open ground with
    /// reserved clearance in front. Both phases draw their counts into naturalResourceAmountDict.
    /// </summary>
    void GenerateNaturalResources ()
    {
        // Amount range per type before multipliers; 200..350 remains for any setting other than
        // Few, Medium or Plenty.
        int min = 200;
        int max = 350;
        switch (settings.naturalResourceAmountType) {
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

        // With no land, both phases are skipped.
        if (landMasses.Count == 0) {
            return;
        }

        naturalResourceMultiplierDict [NaturalResourceID.STONE] = 1.5f;

        var naturalResourceTypeIds = Game.instance.codex.GetNaturalResourceTypeIds ();
        foreach (var naturalResourceTypeId in naturalResourceTypeIds) {
            var multiplier = 1f;
            if (naturalResourceMultiplierDict.TryGetValue (naturalResourceTypeId, out var _multiplier)) {
                multiplier = _multiplier;
            }
            // The amount per type is rolled from floor(min × multiplier) up to below floor(max ×
            // multiplier). Example: Medium stone with its 1.5 multiplier rolls 225..374.
            naturalResourceAmountDict [naturalResourceTypeId] = UnityEngine.Random.Range (Mathf.FloorToInt (min * multiplier), Mathf.FloorToInt (max * multiplier));
        }

        // Places blobs until the type's amount runs out or 100 attempts have passed.
        foreach (var kvp in naturalResourceAmountDict) {
            var amount = kvp.Value;
            int safeCount = 100;
            while (amount > 0 && safeCount-- > 0) {

                // Picks a land mass with probability proportional to its totalPlayableTiles by
                // walking running sums. Example: with masses of 300 and 100 tiles and an index in
                // 0..399, indices 0..299 hit the first and 300..399 the second.
                var landIndex = UnityEngine.Random.Range (0, totalPlayableTiles);

                TerrainGenLandMass landMass = null;
                var cumulative = 0;
                foreach (TerrainGenLandMass _landmass in landMasses) {
                    cumulative += _landmass.totalPlayableTiles;
                    if (landIndex < cumulative) {
                        landMass = _landmass;
                        break;
                    }
                }

                if (landMass != null) {

                    // Masses with 30 or fewer land tiles get no deposits.
                    if (landMass.landTiles.Count > 30) {

                        // Blob size is 20..79 times ceil(min(4, landTiles / 200)), capped at the
                        // remaining amount. Example: 450 land tiles give ceil(2.25) = 3, so a blob
                        // of 60..237.
                        int blobAmount = UnityEngine.Random.Range (20, 80);
                        var groupAmountMultiplier = Mathf.CeilToInt (Mathf.Min (4, landMass.landTiles.Count / 200f));
                        blobAmount *= groupAmountMultiplier;
                        if (blobAmount > amount) {
                            blobAmount = amount;
                        }

                        TerrainGenTileData tileData = null;
                        var isSyccess = false;

                        // Up to 20 random playable tiles are tried for a blob centre that has no
                        // occupier list and passes IsAllAboveHeight(94) but not
                        // IsAllAboveHeight(115).
                        int safeCount2 = 20;
                        while (!isSyccess && safeCount2-- > 0) {

                            var tileIndex = UnityEngine.Random.Range (0, landMass.playableTiles.Count);
                            tileData = landMass.playableTiles [tileIndex];

                            var freeSpace = tileData.occupiers == null;
                            var flatGround = tileData.IsAllAboveHeight (94) && !tileData.IsAllAboveHeight (115);
                            if (freeSpace && flatGround) {
                                isSyccess = true;
                            }
                        }

                        if (tileData != null) {

                            var group = new TerrainGenSurfaceNaturalResourceGroup {
                                naturalResourceTypeId = kvp.Key,
                                    amount = 0,
                                    naturalResources = new List<TerrainGenOccupierNaturalResource> ()
                            };
                            // Spreads the blob out from the centre. The remaining amount is passed
                            // by ref, and the group collects what was placed.
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources (width, group, blobAmount, ref amount, landMass, tileDatas, tileData);
                            // An empty group is discarded; otherwise Complete runs before the
                            // group is added to the mass.
                            if (group.amount > 0) {
                                group.Complete ();
                                landMass.AddNaturalResourceGroup (group);
                            }
                        }
                    }
                }
            }
        }

        // These bound the mine count per type and are picked by the same resource setting.
        int min2 = 0;
        int max2 = 0;
        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                min2 = 1;
                max2 = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                min2 = 2;
                max2 = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                min2 = 3;
                max2 = 4;
                break;
        }

        naturalResourceExtraMountainMineCountDict [NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict [NaturalResourceID.COAL] = 1;
        foreach (var naturalResourceTypeId in naturalResourceTypeIds) {
            naturalResourceExtraMountainMineCountDict.TryGetValue (naturalResourceTypeId, out var extraCount);
            // Mine count per type is Range(min2, max2 + extra), whose integer upper bound is
            // exclusive. Few gives 1 of each type and Medium 2. Plenty gives 3, or 3..4 for STONE
            // and COAL with their extra 1. Any other setting gives 0.
            naturalResourceAmountDict [naturalResourceTypeId] = UnityEngine.Random.Range (min2, max2 + extraCount);
        }

        // Footprint of the mine flora, read from its baseOffsets and rotated for each placement.
        var mountainMineFloraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo ();
        // Tiles, before rotation, that are cleared and topped with a rock once a mine is placed.
        var allowedEntranceOffsets = new List<FloorIntVector2> {
            new FloorIntVector2 (0, 1),
            new FloorIntVector2 (-1, 1),
            new FloorIntVector2 (1, 1),
            new FloorIntVector2 (0, 2),
            new FloorIntVector2 (-1, 2),
            new FloorIntVector2 (1, 2)
        };
        // Clearance before rotation: 13 tiles two to four rows out on the negative y side. They
        // must be land, rock-free, mine-free and unreserved, and they are reserved after
        // placement.
        var frontRequiredSpaceOffsets = new List<FloorIntVector2> {
            new FloorIntVector2 (0, -2),
            new FloorIntVector2 (-1, -2),
            new FloorIntVector2 (-2, -2),
            new FloorIntVector2 (1, -2),
            new FloorIntVector2 (2, -2),

            new FloorIntVector2 (0, -3),
            new FloorIntVector2 (-2, -3),
            new FloorIntVector2 (-1, -3),
            new FloorIntVector2 (1, -3),
            new FloorIntVector2 (2, -3),

            new FloorIntVector2 (0, -4),
            new FloorIntVector2 (-1, -4),
            new FloorIntVector2 (1, -4),
        };
        // A column of four tiles three to one side that must also be clear. The mirrored column at
        // x = +3 is tried when this one fails.
        var requiredSpaceOffsets = new List<FloorIntVector2> {
            new FloorIntVector2 (-3, -1),
            new FloorIntVector2 (-3, -2),
            new FloorIntVector2 (-3, -3),
            new FloorIntVector2 (-3, -4)
        };
        var mountainFloraInfo = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo ();

        // Places mines of each type until its count runs out or 100 attempts have passed.
        foreach (var kvp in naturalResourceAmountDict) {
            var amount = kvp.Value;
            int safeCount = 100;
            while (amount > 0 && safeCount-- > 0) {
                // The land mass is picked uniformly by index, unlike the size-weighted pick in the
                // first phase.
                var landIndex = UnityEngine.Random.Range (0, landMasses.Count);
                var landMass = landMasses [landIndex];

                // Each shaft mine already recorded on a mass raises the size it needs: 80 land
                // tiles plus 60 per entry in shaftMineDict. Example: two entries require more than
                // 200 land tiles.
                var threshold = 80;
                if (landMass.shaftMineDict != null) {
                    threshold += landMass.shaftMineDict.Count * 60;
                }

                if (landMass.landTiles.Count > threshold) {
                    int safeCount2 = 20;
                    bool isSuccess = false;
                    while (!isSuccess && safeCount2-- > 0) {

                        TerrainGenTileData tileData = null;
                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                        // Half of the attempts, and every attempt on a mass without mountain
                        // tiles, start from open ground. Up to 11 random playable tiles are tried,
                        // stopping at one without an occupier list, and a random rotation is taken
                        // from the first three directions.
                        if (UnityEngine.Random.Range (0, 2) == 0 || landMass.mountainTiles.Count == 0) {

                            int tries = 10;
                            do {
                                tileData = landMass.playableTiles [UnityEngine.Random.Range (0, landMass.playableTiles.Count)];
                                if (tileData.occupiers == null) {
                                    break;
                                }
                            } while (tries-- > 0);

                            rotation = FloorIntVector2.directions [UnityEngine.Random.Range (0, 3)];
                        } else {

                            // Otherwise the attempt starts from a mountain tile. One that passes
                            // IsAllAboveHeight(113) is skipped with continue, which spends one of
                            // the 20 tries.
                            var tileDataSource = landMass.mountainTiles [UnityEngine.Random.Range (0, landMass.mountainTiles.Count)];
                            if (tileDataSource.IsAllAboveHeight (113)) {
                                continue;
                            }

                            // Looks 2 tiles out in each direction for rock-free ground that passes
                            // IsAllAboveHeight(93) but not IsAllAboveHeight(115). The first match
                            // becomes the candidate and its direction becomes the rotation.
                            foreach (FloorIntVector2 direction in FloorIntVector2.directions) {
                                var _coord = tileDataSource.coord + direction * 2;
                                if (_coord.x >= 0 && _coord.y >= 0 && _coord.x < width && _coord.y < height) {
                                    var _tileData = tileDatas [_coord.x, _coord.y];
                                    if (_tileData.IsAllAboveHeight (93) && !_tileData.IsAllAboveHeight (115) && !_tileData.hasRock) {
                                        rotation = direction;
                                        tileData = tileDatas [_coord.x, _coord.y];
                                        break;
                                    }
                                }
                            }
                        }

                        // With no candidate, the try ends with isSuccess still false.
                        if (tileData != null) {

                            // Each tile of the 3×3 block around the candidate, from +1 down to −1,
                            // is tried as the mine anchor. A failed check breaks only the current
                            // column, so the next column is still tried; passing every check
                            // places the mine and jumps out.
                            for (int x = 1; x >= -1; x--) {
                                for (int y = 1; y >= -1; y--) {
                                    var checkCoord = new FloorIntVector2 (tileData.coord.x + x, tileData.coord.y + y);
                                    if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height) {
                                        isSuccess = false;
                                        break;
                                    }

                                    var _tileData = tileDatas [checkCoord.x, checkCoord.y];
                                    // The tile 2 steps from the anchor along the rotation must lie
                                    // inside the map and be free of rock.
                                    var __coord = _tileData.coord + rotation * 2;
                                    if (__coord.x < 0 || __coord.y < 0 || __coord.x >= width || __coord.y >= height) {
                                        isSuccess = false;
                                        break;
                                    }

                                    if (tileDatas [__coord.x, __coord.y].hasRock) {
                                        isSuccess = false;
                                        break;
                                    }

                                    isSuccess = true;

                                    // Each rotated footprint tile must be on the map, have no
                                    // occupier list, carry no mine, not be below sea level and not
                                    // be reserved.
                                    foreach (var baseOffset in mountainMineFloraInfo.baseOffsets) {
                                        var _coord = FloorIntVector2.Rotate (baseOffset.coord, rotation.ToRotationInt ());
                                        var coord = _tileData.coord + _coord;
                                        if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                            isSuccess = false;
                                            break;
                                        }
                                        var tileDataForCheck = tileDatas [coord.x, coord.y];
                                        if (tileDataForCheck.occupiers != null) {
                                            isSuccess = false;
                                            break;
                                        }
                                        if (tileDataForCheck.hasMountainMine) {
                                            isSuccess = false;
                                            break;
                                        }
                                        if (tileDataForCheck.IsBelowSeaLevel ()) {
                                            isSuccess = false;
                                            break;
                                        }
                                        if (tileDataForCheck.isFreeReserved) {
                                            isSuccess = false;
                                            break;
                                        }
                                    }

                                    // Front clearance: each rotated offset must be on the map, not
                                    // below sea level, free of rock and mines, and unreserved.
                                    if (isSuccess) {
                                        foreach (var offset in frontRequiredSpaceOffsets) {
                                            var _coord = FloorIntVector2.Rotate (offset, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                                isSuccess = false;
                                                break;
                                            }
                                            var tileDataForCheck = tileDatas [coord.x, coord.y];
                                            if (tileDataForCheck.IsBelowSeaLevel ()) {
                                                isSuccess = false;
                                                break;
                                            }
                                            if (tileDataForCheck.hasRock) {
                                                isSuccess = false;
                                                break;
                                            }
                                            if (tileDataForCheck.hasMountainMine) {
                                                isSuccess = false;
                                                break;
                                            }
                                            if (tileDataForCheck.isFreeReserved) {
                                                isSuccess = false;
                                                break;
                                            }
                                        }
                                    }

                                    // The side column gets the same checks, except reservation.
                                    if (isSuccess) {
                                        foreach (var offset in requiredSpaceOffsets) {
                                            var _coord = FloorIntVector2.Rotate (offset, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                                isSuccess = false;
                                                break;
                                            }
                                            var tileDataForCheck = tileDatas [coord.x, coord.y];
                                            if (tileDataForCheck.IsBelowSeaLevel ()) {
                                                isSuccess = false;
                                                break;
                                            }
                                            if (tileDataForCheck.hasRock) {
                                                isSuccess = false;
                                                break;
                                            }
                                            if (tileDataForCheck.hasMountainMine) {
                                                isSuccess = false;
                                                break;
                                            }
                                        }

                                        // allow mirrored / flipping on X axis
                                        if (!isSuccess) {
                                            // Mirror: x is negated before rotation, which tests
                                            // the column at x = +3.
                                            isSuccess = true;
                                            foreach (var offset in requiredSpaceOffsets) {

                                                var __offset = offset;
                                                __offset.x = -1 * __offset.x;

                                                var _coord = FloorIntVector2.Rotate (__offset, rotation.ToRotationInt ());
                                                var coord = _tileData.coord + _coord;
                                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height) {
                                                    isSuccess = false;
                                                    break;
                                                }
                                                var tileDataForCheck = tileDatas [coord.x, coord.y];
                                                if (tileDataForCheck.IsBelowSeaLevel ()) {
                                                    isSuccess = false;
                                                    break;
                                                }
                                                if (tileDataForCheck.hasRock) {
                                                    isSuccess = false;
                                                    break;
                                                }
                                                if (tileDataForCheck.hasMountainMine) {
                                                    isSuccess = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Every check passed. The anchor takes the mine occupier with
                                    // its rotation and resource type, from which GenerateEntities
                                    // later builds the mine.
                                    if (isSuccess) {
                                        _tileData.AddOccupier (new TerrainGenOccupierMountainMine {
                                            naturalResourceTypeId = kvp.Key,
                                                coord = _tileData.coord,
                                                rotation = rotation,
                                                color = ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
                                        });

                                        // Footprint tiles get sub-occupiers and hasMountainMine so
                                        // later mines avoid them. These offsets were
                                        // bounds-checked above.
                                        foreach (var baseOffset in mountainMineFloraInfo.baseOffsets) {
                                            var _coord = FloorIntVector2.Rotate (baseOffset.coord, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            var tileDataForCheck = tileDatas [coord.x, coord.y];
                                            tileDataForCheck.AddOccupier (new TerrainGenOccupierSubOccupier ());
                                            tileDataForCheck.hasMountainMine = true;
                                        }

                                        // Front clearance is marked isFreeReserved, which later
                                        // blocks mine footprints, front areas and entrance rocks
                                        // from using those tiles.
                                        foreach (var offset in frontRequiredSpaceOffsets) {
                                            var _coord = FloorIntVector2.Rotate (offset, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {
                                                var tileDataForCheck = tileDatas [coord.x, coord.y];
                                                tileDataForCheck.isFreeReserved = true;
                                            }
                                        }

                                        amount--;

                                        // Each entrance tile has its occupiers dropped. It then
                                        // gets a tall mountain unless one of that mountain's base
                                        // tiles holds a natural resource, lies off the map or is
                                        // reserved.
                                        foreach (var offset in allowedEntranceOffsets) {
                                            var _coord = FloorIntVector2.Rotate (offset, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {
                                                var tileDataForCheck = tileDatas [coord.x, coord.y];
                                                tileDataForCheck.occupiers = null;

                                                var canPlaceRock = true;
                                                foreach (var baseOffset in mountainFloraInfo.baseOffsets) {
                                                    var _coord2 = new FloorIntVector2 (coord.x + baseOffset.coord.x, coord.y + baseOffset.coord.y);
                                                    if (tileDatas [_coord2.x, _coord2.y].occupiers != null) {
                                                        foreach (var occupier in tileDatas [_coord2.x, _coord2.y].occupiers) {
                                                            if (occupier.typeId == EntityInfo.Type.NATURAL_RESOURCE) {
                                                                canPlaceRock = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (_coord2.x < 0 || _coord2.y < 0 || _coord2.x >= width || _coord2.y >= height) {
                                                        canPlaceRock = false;
                                                        break;
                                                    }
                                                    if (tileDatas [_coord2.x, _coord2.y].isFreeReserved) {
                                                        canPlaceRock = false;
                                                        break;
                                                    }
                                                }
                                                if (canPlaceRock) {

                                                    tileDataForCheck.AddOccupier (new TerrainGenOccupierFlora {
                                                        floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                        offsetZ = UnityEngine.Random.Range (-20f, -30f),
                                                        subRotation = UnityEngine.Random.Range (0f, 360f),
                                                        color = ResourceSingleton<GameColours>.Instance.GetRandomColor (currentColourRange)
                                                    });

                                                }
                                            }
                                        }

                                        // Records the mine type on the land mass; the size
                                        // threshold above counts the entries in shaftMineDict.
                                        landMass.AddShaftMine (kvp.Key);

                                        // Front clearance tiles lose any occupiers, including
                                        // deposits from the first phase.
                                        foreach (var offset in frontRequiredSpaceOffsets) {
                                            var _coord = FloorIntVector2.Rotate (offset, rotation.ToRotationInt ());
                                            var coord = _tileData.coord + _coord;
                                            var tileDataForCheck = tileDatas [coord.x, coord.y];
                                            tileDataForCheck.occupiers = null;
                                        }

                                        // Leaves the 3×3 anchor search. The enclosing while then
                                        // stops because isSuccess is true.
                                        goto ExitLayerLoop;
                                    }
                                }
                            }
                        }
                        ExitLayerLoop:;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each land mass with more than 50 playable tiles gets a tree budget from the biome and tree
    /// setting. The budget is spent by stamping noisy round clusters around random free tiles.
    /// </summary>
    void GenerateTrees ()
    {
        var totalTreeCount = 0;
        foreach (TerrainGenLandMass landMass in landMasses) {
            if (landMass.playableTiles.Count > 50) {
                var treeAmount = 0;
                // The budget is a fraction of playable tiles. Example: 400 tiles with the Default
                // biome and Medium give 120. Snow and Desert give 0 for settings other than Few,
                // Medium and Plenty, Default falls back to 0.2, and other biomes give 0.
                switch (settings.biomeType) {
                    case BiomeId.Snow:
                        switch (settings.treeAmountType) {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.4f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.7f);
                                break;
                        }
                        break;
                    case BiomeId.Desert:
                        switch (settings.treeAmountType) {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.02f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.3f);
                                break;
                        }
                        break;
                    case BiomeId.Default:
                        switch (settings.treeAmountType) {
                            case MapGenerationSettings.TreeAmountType.Few:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.05f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.3f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.5f);
                                break;
                            default:
                                treeAmount = Mathf.FloorToInt (landMass.playableTiles.Count * 0.2f);
                                break;
                        }
                        break;
                }

                var playableCount = landMass.playableTiles.Count;

                // Up to 100 cluster attempts are made per mass.
                var safetyCount = 100;
                while (treeAmount > 0 && safetyCount-- > 0) {
                    var tileIndex = UnityEngine.Random.Range (0, landMass.playableTiles.Count);
                    var tileData = landMass.playableTiles [tileIndex];

                    // The cluster centre must be free; an occupied pick still costs an attempt.
                    var freeSpace = tileData.occupiers == null || tileData.occupiers.Count == 0;
                    if (freeSpace) {
                        // Minimum height for cluster tiles: 91..94 from integer Range, fixed at 94
                        // on masses with fewer than 300 playable tiles.
                        var blobSize = UnityEngine.Random.Range (91, 95);
                        if (playableCount < 300) {
                            blobSize = 94;
                        }

                        int blobTreeSize;
                        float minNoise;
                        switch (settings.biomeType) {
                            case BiomeId.Snow:
                                // Per biome, a cluster radius roll and a noise cutoff; a higher
                                // cutoff lets more tiles in the cluster pass.
                                blobTreeSize = UnityEngine.Random.Range (8, 30);
                                minNoise = UnityEngine.Random.Range (0f, 0.6f);
                                break;
                            case BiomeId.Desert:
                                blobTreeSize = UnityEngine.Random.Range (4, 8);
                                minNoise = UnityEngine.Random.Range (0.4f, 0.9f);
                                break;
                            default:
                                blobTreeSize = UnityEngine.Random.Range (6, 24);
                                minNoise = UnityEngine.Random.Range (0f, 0.8f);
                                break;
                        }

                        // The default species is 60% cypress and 40% fir; the biome rules below
                        // may replace it.
                        var treeId = FloraID.CYPRESS_TREE;
                        if (UnityEngine.Random.Range (0f, 1f) < 0.4f) {
                            treeId = FloraID.FIR_TREE;
                        }

                        // The scan spans ±blobTreeSize, but only tiles nearer than half of it
                        // pass. Example: blobTreeSize 10 scans 21×21 tiles and keeps a disc of
                        // radius under 5.
                        var halfBlobSize = (blobTreeSize / 2f);

                        for (var x = -blobTreeSize; x <= blobTreeSize; x++) {
                            for (var y = -blobTreeSize; y <= blobTreeSize; y++) {
                                var coord = new FloorIntVector2 (tileData.coord.x + x, tileData.coord.y + y);
                                if (FloorIntVector2.Distance (tileData.coord, new FloorIntVector2 (tileData.coord.x + x, tileData.coord.y + y)) < halfBlobSize) {

                                    if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {
                                        var _tileData = tileDatas [coord.x, coord.y];

                                        // The tile must not be below sea level, must pass the
                                        // blobSize height check but not IsAllAboveHeight(115), and
                                        // must carry no rock.
                                        if (!_tileData.IsBelowSeaLevel () && _tileData.IsAllAboveHeight (blobSize) && !_tileData.IsAllAboveHeight (115) && !_tileData.hasRock) {
                                            // Fine noise at scale 6. Adding safetyCount shifts the
                                            // sample on each attempt, so clusters get different
                                            // patterns.
                                            var xDouble = (seed % 8888 + coord.x + safetyCount) / (perlinScaleFactor * 0.2f);
                                            var yDouble = (seed % 8888 + coord.y + safetyCount) / (perlinScaleFactor * 0.2f);
                                            var noise = Mathf.PerlinNoise ((float) xDouble, (float) yDouble);
                                            // Tiles whose noise is at or below minNoise get a
                                            // tree, which leaves gaps inside the disc.
                                            if (noise <= minNoise) {
                                                switch (settings.biomeType) {
                                                    case BiomeId.Snow:
                                                        treeId = FloraID.FIR_TREE;
                                                        break;
                                                    case BiomeId.Desert:
                                                        treeId = FloraID.PALM_TREE;
                                                        break;
                                                    default:
                                                        // In the Default biome, palms go on tiles not all
                                                        // above seaLevel + 4, or on masses with fewer than
                                                        // 160 playable tiles.
                                                        if (!_tileData.IsAllAboveHeight (FloorData.seaLevel + 4) || playableCount < 160) {
                                                            treeId = FloraID.PALM_TREE;
                                                        }
                                                        break;
                                                }

                                                // The mass's treeCount feeds
                                                // GenerateStartingLocations, which requires at least
                                                // 20.
                                                treeAmount--;
                                                totalTreeCount++;
                                                landMass.treeCount++;

                                                // The colour is seeded by seed + the running tree
                                                // count, so it follows the map seed.
                                                _tileData.AddOccupier (new TerrainGenOccupierFlora {
                                                    floraTypeId = treeId,
                                                    scale = UnityEngine.Random.Range (0.8f, 1.4f),
                                                    subRotation = UnityEngine.Random.Range (0, 360),
                                                    offsetX = UnityEngine.Random.Range (-0.4f, 0.4f),
                                                    offsetY = UnityEngine.Random.Range (-0.4f, 0.4f),
                                                    color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree (seed + totalTreeCount)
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
    /// For each player, samples land masses and tiles until a rotated HQ footprint fits on
    /// rock-free land with a stone deposit within 25 tiles and no stone directly beside it. It then
    /// clears occupiers around the spot and adds the result to settings.players.
    /// </summary>
    void GenerateStartingLocations ()
    {
        // Starting spots are made only in game mode. Other modes leave settings.players as it
        // was.
        if (gameMode != Game.Mode.GAME) {
            return;
        }

        // HQ footprint: the start marker's base offsets plus one tile on either side along x. It
        // is copied into a new list so the marker info is left unchanged.
        var offets = new List<BuildingBaseOffset> (UtilityID.Scenario_Player_Start_Marker.ToInfo ().baseOffsets);
        offets.Add (new BuildingBaseOffset { coord = new FloorIntVector2 (-1, 0) });
        offets.Add (new BuildingBaseOffset { coord = new FloorIntVector2 (1, 0) });

        // At least one start location is made, even with no player specs.
        var playerAmt = settings.playerSpecs.Count;
        if (playerAmt == 0) {
            playerAmt = 1;
        }
        // players is rebuilt from scratch, with player ids running from 0.
        settings.players.Clear ();
        for (int i = 0; i < playerAmt; i++) {

            var safetyCount = 250;

            var playerData = new TerrainGenPlayerData {
                playerId = i
            };

            // Distance to the nearest stone group for the best rejected spot so far; that spot is
            // used when no attempt fully succeeds.
            var residualDistance = float.MaxValue;
            var treesResourceRequiredDistance = 25f;

            var success = false;
            while (!success && safetyCount-- > 0) {
                TerrainGenLandMass landMass = null;
                var safetyCount2 = 30;
                // Up to 31 random land masses are tried for one with 100+ land tiles, 20+ trees
                // and at least 50 stone. If none qualifies, the last one drawn is used.
                do {
                    landMass = landMasses [UnityEngine.Random.Range (0, landMasses.Count)];
                    if (landMass.landTiles.Count >= 100 && landMass.treeCount >= 20 && landMass.naturalResourceDict != null && landMass.naturalResourceDict.ContainsKey (NaturalResourceID.STONE) && landMass.naturalResourceDict [NaturalResourceID.STONE] >= 50) {
                        break;
                    }
                } while (safetyCount2-- > 0);

                if (landMass != null) {

                    // A random playable tile becomes the HQ centre, and each entry of
                    // FloorIntVector2.directions is tried as its rotation.
                    var coordIndex = UnityEngine.Random.Range (0, landMass.playableTiles.Count);
                    var coord = landMass.playableTiles [coordIndex].coord;

                    foreach (FloorIntVector2 direction in FloorIntVector2.directions) {
                        Debug.LogFormat ("HQ attempt - safetyCount:{0}, rndCoord:{1}, rotation: {2}", safetyCount, coord, direction);
                        var canUse = true;
                        if (canUse) {
                            // Each rotated footprint tile must be on the map, not below sea level
                            // and rock-free. A tile that passes IsAllAboveHeight(116) also fails
                            // the footprint.
                            foreach (BuildingBaseOffset baseOffset in offets) {
                                var _coord = FloorIntVector2.Rotate (baseOffset.coord, direction.ToRotationInt ());
                                var offsetCoord = coord + _coord;
                                if (offsetCoord.x < 0 || offsetCoord.y < 0 || offsetCoord.x >= width || offsetCoord.y >= height) {
                                    canUse = false;
                                    break;
                                }
                                var tileData = tileDatas [offsetCoord.x, offsetCoord.y];
                                Debug.LogFormat ("---- tileData[{0}]: IsBelowSeaLevel:{1}", tileData.coord, tileData.IsBelowSeaLevel ());
                                if (tileData.IsAllAboveHeight (116)) {
                                    canUse = false;
                                }
                                if (tileData.IsBelowSeaLevel ()) {
                                    canUse = false;
                                    break;
                                }
                                if (tileData.hasRock) {
                                    canUse = false;
                                    break;
                                }
                            }
                        }
                        if (canUse) {
                            var farEnough = false;
                            var farestDistance = float.MaxValue;
                            // farEnough becomes true when some stone group centre lies under 25
                            // tiles away, and that is what accepts the spot. Otherwise
                            // farestDistance ends as the distance to the nearest group.
                            if (landMass.surfaceNaturalResourceGroupDict != null && landMass.surfaceNaturalResourceGroupDict.TryGetValue (NaturalResourceID.STONE, out var rocks)) {
                                foreach (var rock in rocks) {
                                    var distance = FloorIntVector2.Distance (coord, rock.centreCoord);
                                    if (distance < treesResourceRequiredDistance) {
                                        farEnough = true;
                                        break;
                                    }
                                    if (distance < farestDistance) {
                                        farestDistance = distance;
                                    }
                                }
                            }

                            // With no stone group close enough, the spot is rejected but kept as
                            // the fallback if its nearest stone is closer than the best so far.
                            // With no stone groups at all, the distance stays MaxValue and nothing
                            // is recorded.
                            if (!farEnough) {
                                if (farestDistance < residualDistance) {
                                    playerData.coord = coord;
                                    playerData.rotation = direction;
                                    residualDistance = farestDistance;
                                }
                                canUse = false;
                            }
                        }
                        // Stone must not touch the footprint: any tile within one step whose first
                        // occupier is a stone natural resource rejects this rotation.
                        if (canUse) {
                            foreach (BuildingBaseOffset baseOffset in offets) {
                                for (var xx = -1; xx <= 1; xx++) {
                                    for (var yy = -1; yy <= 1; yy++) {
                                        var _coord = FloorIntVector2.Rotate (baseOffset.coord, direction.ToRotationInt ());
                                        var offsetCoord = coord + _coord + new FloorIntVector2 (xx, yy);
                                        if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) {
                                            var tileData = tileDatas [offsetCoord.x, offsetCoord.y];
                                            if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers [0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource) tileData.occupiers [0]).naturalResourceTypeId == NaturalResourceID.STONE) {
                                                canUse = false;
                                                goto DirectionLoopEnd;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The first accepted rotation wins and ends the attempts for this player.
                        DirectionLoopEnd:
                            if (canUse) {
                            playerData.coord = coord;
                            playerData.rotation = direction;
                            success = true;
                            break;
                        }
                    }
                }
            }

            Debug.Log ($"#TERRAINGEN# HQ: coord:{playerData.coord}rot:{playerData.rotation}");

            // Clears occupiers within 2 tiles of each footprint tile, then a 7×7 square around the
            // centre, so the HQ and its surroundings start empty. This uses whatever coord and
            // rotation playerData holds, including a fallback spot.
            foreach (BuildingBaseOffset baseOffset in offets) {
                for (var x = -2; x <= 2; x++) {
                    for (var y = -2; y <= 2; y++) {
                        var _coord = FloorIntVector2.Rotate (baseOffset.coord, playerData.rotation.ToRotationInt ());
                        var offsetCoord = playerData.coord + _coord + new FloorIntVector2 (x, y);
                        if (offsetCoord.x >= 0 && offsetCoord.y >= 0 && offsetCoord.x < width && offsetCoord.y < height) {
                            var tileData = tileDatas [offsetCoord.x, offsetCoord.y];
                            tileData.ClearOccupiers ();
                        }
                    }
                }
            }

            var xSize = 3;
            var ySize = 3;

            for (var x = -xSize; x <= xSize; x++) {
                for (var y = -ySize; y <= ySize; y++) {
                    var _coord = new FloorIntVector2 (playerData.coord.x + x, playerData.coord.y + y);
                    if (_coord.x >= 0 && _coord.y >= 0 && _coord.x < width && _coord.y < height) {
                        tileDatas [_coord.x, _coord.y].ClearOccupiers ();
                    }
                }
            }

            settings.players.Add (playerData);

            if (playerData == null) {
                Debug.LogError ("#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Hands each floor tile its final four corner heights: OnGameGeneration runs first, then the
    /// land layer takes the heights and initialises from them.
    /// </summary>
    void ConfirmHeights ()
    {
        for (var x = 0; x < width; x++) {
            for (var y = 0; y < height; y++) {
                var floor = floorTiles [x, y];
                floor.OnGameGeneration ();

                var layer = floor.landLayer;
                layer.SetTileHeight (tileDatas [x, y].heightData);
                layer.InitTileHeights ();
            }
        }
    }

    /// <summary>
    /// Flood-fills tiles into land and water masses. Each scanned tile not yet in a mass starts a
    /// new one, and the pathfinder routine spreads the id to connected tiles of the same kind, so
    /// each connected region is counted once. The playable and water tile totals are summed along
    /// the way.
    /// </summary>
    void CalculateLandMasses (int count)
    {
        landMasses.Clear ();
        landMassIdDict.Clear ();

        waterMasses.Clear ();
        waterMassIdDict.Clear ();

        currentLandMassId = 0;

        totalWaterTiles = 0;
        totalPlayableTiles = 0;

        // With count > 0, mass ids are reset first so the second pass does not see marks left by
        // the first.
        if (count > 0) {
            for (var x = 1; x < width; x++) {
                for (var y = 0; y < height; y++) {
                    var tileData = tileDatas [x, y];
                    tileData.landMassId = 0;
                    tileData.waterMassId = 0;
                }
            }
        }

        // Scans x from 1 to width − 1 and y from 0 to height − 1.
        for (var x = 1; x < width; x++) {
            for (var y = 0; y < height; y++) {
                var tileData = tileDatas [x, y];

                // ProcessLowHeight runs on each tile before the sea level test.
                tileData.ProcessLowHeight ();
                // Land is any tile not below sea level; such a tile starts a mass when it has no
                // land mass id yet.
                if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel ()) {
                    currentLandMassId++;

                    var landMass = new TerrainGenLandMass {
                        id = currentLandMassId
                    };

                    landMass.AddTile (tileData);
                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds (width, tileDatas, tileData, landMass);
                    totalPlayableTiles += landMass.playableTiles.Count;

                    landMasses.Add (landMass);
                    landMassIdDict [landMass.id] = landMass;
                } else if (tileData.waterMassId == 0 && tileData.IsBelowSeaLevel ()) {

                    // Below sea level with no water mass id, the tile starts a water mass that is
                    // flood-filled the same way.
                    currentWaterMassId++;

                    var waterMass = new TerrainGenWaterMass {
                        id = currentWaterMassId
                    };

                    waterMass.AddTile (tileData);
                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds (width, tileDatas, tileData, waterMass);
                    totalWaterTiles += waterMass.allTiles.Count;

                    waterMasses.Add (waterMass);
                    waterMassIdDict [waterMass.id] = waterMass;
                }
            }
        }
    }

    /// <summary>
    /// Land-group processing is applied only with Little or Some water.
    /// </summary>
    void ProcessLandMassLandGroups ()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some) {
            foreach (TerrainGenLandMass landMass in landMasses) {
                landMass.ProcessLandGroups (width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Turns the occupiers recorded during Generate into game entities tile by tile, then stores
    /// each land layer's heights as original. Its parameters are not read; the fields set by
    /// Generate are used instead.
    /// </summary>
    public void GenerateEntities (FloorData floorData, MapGenerationSettings settings)
    {
        for (var x = 0; x < width; x++) {
            for (var y = 0; y < height; y++) {
                var floorLayer = floorTiles [x, y].landLayer;

                var occupiers = tileDatas [x, y].occupiers;
                if (occupiers != null) {
                    foreach (TerrainGenOccupier _occupier in occupiers) {
                        switch (_occupier.typeId) {
                            // For a deposit, creates the resource and sets its amount. It then
                            // sets the two entrance corners of each unconnected top land neighbour
                            // to the upper corner heights of the resource's base layer on the
                            // facing side, pairing them crosswise.
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                var naturalResourceOccupier = _occupier as TerrainGenOccupierNaturalResource;
                                var naturalResource = Game.instance.CreateNaturalResource (naturalResourceOccupier.naturalResourceTypeId, floorLayer);
                                naturalResource.AdjustAmount (naturalResourceOccupier.amount);

                                // The layer list is pooled: taken from ReusableData and released
                                // after use.
                                var layers = ReusableData.GetLayerList ();
                                naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours (layers);
                                foreach (FloorTileLayer _layer in layers) {
                                    var coreHeightIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection (_layer.coord - naturalResource.occupierData.mainBaseLayer.coord);
                                    var layerEntranceHeightIndices = FloorIntVector2.GetEntranceCornerIndicesFromDirection (naturalResource.occupierData.mainBaseLayer.coord - _layer.coord);

                                    _layer.SetCoreCornerHeight (layerEntranceHeightIndices [0], naturalResource.occupierData.mainBaseLayer.upperHeightData [coreHeightIndices [1]], true);
                                    _layer.SetCoreCornerHeight (layerEntranceHeightIndices [1], naturalResource.occupierData.mainBaseLayer.upperHeightData [coreHeightIndices [0]], true);

                                }
                                ReusableData.Release (layers);
                                break;
                            case EntityInfo.Type.FLORA:
                                // Mine occupiers are tested first. A mine is created only where
                                // IsValidFloraPosition allows it, with z offset −3 and its
                                // resource type set.
                                if (_occupier is TerrainGenOccupierMountainMine mountainMine) {
                                    var rotation = mountainMine.rotation;

                                    var result = Game.instance.IsValidFloraPosition (null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorLayer, rotation);
                                    if (result.isSuccess) {
                                        (Game.instance.CreateFlora (FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, floorLayer, rotation, new Vector3 (0, 0, -3), 0, 1f, mountainMine.color, 1f) as MountainNaturalResourceMine).SetNaturalResource (mountainMine.naturalResourceTypeId);
                                    }
                                } else if (_occupier is TerrainGenOccupierFlora floraOccupier) {

                                    // Other flora use the default rotation with their stored
                                    // offsets, spin, scale and colour, and are created only where
                                    // the position is valid.
                                    var rotation = FloorIntVector2.DEFAULT_ROTATION;
                                    var result = Game.instance.IsValidFloraPosition (null, floraOccupier.floraTypeId, floorLayer, rotation);
                                    if (result.isSuccess) {
                                        Game.instance.CreateFlora (floraOccupier.floraTypeId, floorLayer, rotation, new Vector3 (floraOccupier.offsetX, floraOccupier.offsetY, floraOccupier.offsetZ), floraOccupier.subRotation, floraOccupier.scale, floraOccupier.color, 0f);
                                    }
                                }
                                break;
                            // Water content goes on the tile's top water layer with its stored
                            // rotation. Occupiers whose type has no case here create nothing.
                            case EntityInfo.Type.WATER_CONTENT:
                                if (_occupier is TerrainGenOccupierWaterContent waterContentOccupier) {
                                    Game.instance.CreateWaterContent (waterContentOccupier.waterContentTypeId, floorTiles [x, y].GetTopWaterLayer (), waterContentOccupier.rotation);
                                }
                                break;
                        }
                    }
                }

                // Runs for every tile after its occupiers are handled, whether or not it had any.
                floorLayer.SetOriginalHeights ();
            }
        }
    }

    /// <summary>
    /// Nothing is done after generation in this generator.
    /// </summary>
    public void PostGenerate (Game game)
    {

    }

    /// <summary>
    /// Coordinate overload that forwards to the integer version.
    /// </summary>
    bool TryGetTileData (FloorIntVector2 coord, out TerrainGenTileData tileData)
    {
        return TryGetTileData (coord.x, coord.y, out tileData);
    }

    /// <summary>
    /// Bounds check covers width × height only, not the extra row and column of tileDatas. An
    /// off-map coordinate returns false with a null tile.
    /// </summary>
    bool TryGetTileData (int x, int y, out TerrainGenTileData tileData)
    {
        tileData = null;
        if (x < 0 || x >= width || y < 0 || y >= height) {
            return false;
        }
        tileData = tileDatas [x, y];
        return true;
    }
}
