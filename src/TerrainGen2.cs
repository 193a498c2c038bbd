/*
 * Builds a procedural island map for a floor, then turns it into game terrain and entities.
 * Generate seeds Unity's random generator and an XXHash from the settings seed and fills a grid of
 * per-corner tile data from three Perlin noise layers. It groups land into land masses, then
 * records rocks, fish, surface resource groups, mountain mines, trees and one player start as
 * occupiers on that grid. Last, it copies the corner heights onto the floor's land layers and sets
 * the biome's terrain height bands. GenerateEntities must be called later on the same instance,
 * because it reads the occupiers Generate left in tileDatas to create the game objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen2 : TerrainGen {

    /// <summary>
    /// Per-corner working grid, sized width + 1 by height + 1. The extra column and row hold the
    /// far corners of the last tiles, and let rock marking write to x + 1 and y + 1 for any tile
    /// below width and height.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;

    /// <summary>
    /// Rebuilt by every CalculateLandMasses call, so it always reflects the latest pass.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Holds surface group totals per resource first, and is then overwritten with mountain mine
    /// counts before the mine pass reads it.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

    private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

    private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
    private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

    /// <summary>
    /// Sum of playableTiles counts over all land masses, set by CalculateLandMasses. The surface
    /// resource pass uses it to pick land masses weighted by size.
    /// </summary>
    private int totalPlayableTiles;
    /// <summary>
    /// Count of tiles fully below sea level, set by CalculateLandMasses. It is the numerator of the
    /// water fraction that scales fish numbers.
    /// </summary>
    private int totalWaterTiles;

    /// <summary>
    /// Rock colour range picked by biome. Every rock and mine colour is drawn from it.
    /// </summary>
    private ColourRange currentColourRange;

    /// <summary>
    /// Reset to 0 at the start of each pass and raised before use, so the first land mass gets id 1
    /// and a landMassId of 0 means the tile has no land mass.
    /// </summary>
    private int currentLandMassId;

    private int width;
    private int height;

    private MapGenerationSettings settings;

    /// <summary>
    /// Reseeded per land mass, so the first shore band length depends only on the seed and the land
    /// mass id, not on how far the global random sequence has moved.
    /// </summary>
    private XXHash xxHash;

    /// <summary>
    /// Runs the whole generation in a fixed order: heights, land masses, shore and mountain rocks,
    /// surface resources, mountain mines, trees, player start, then the copy to the floor. Each
    /// later step reads flags such as hasRock, hasMountainMine, isFreeReserved and occupiers set by
    /// earlier steps, so reordering changes which placements succeed.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode) {
        this.settings = settings;

        width = floorData.width;
        height = floorData.height;

        int seaLevel = FloorData.seaLevel;

        FloorTile[,] tiles = floorData.tiles;

        int seed = settings.seed;
        // Seeding the global generator makes the same seed reproduce the same map, but only while
        // the sequence of Random calls stays the same. Adding or removing a call anywhere shifts
        // every later result.
        UnityEngine.Random.InitState(seed);

        xxHash = new XXHash(settings.seed);

        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // An unmatched biome leaves currentColourRange unchanged, which is null on a fresh
        // instance.
        switch(settings.biomeType) {
            case BiomeId.Default: {
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_5];

                break;
            } case BiomeId.Desert: {
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_6];

                break;
            } case BiomeId.Snow: {
                currentColourRange = ResourceSingleton<GameColours>.Instance.rocksColourDict[ColourRangeID.ROCK_7];

                break;
            }
        }

        // Defaults used when waterAmountType matches no case below: scale 30, base 100, noise
        // amplitude 70.
        float scale = 30f;
        int baseHeight = 100;

        float maxAmount = 70f;

        // A lower baseHeight pushes more corners under sea level, so Lots (60) floods far more
        // than Little (110). Some uses 82.
        switch (settings.waterAmountType) {
            case MapGenerationSettings.WaterAmountType.Little: {

                baseHeight = 110;
                maxAmount = 50f;

                break;
            } case MapGenerationSettings.WaterAmountType.Some: {

                baseHeight = 82;
                maxAmount = 50f;

                break;
            } case MapGenerationSettings.WaterAmountType.Lots: {

                baseHeight = 60;
                maxAmount = 60f;

                break;
            }
        }

        // Every corner gets a fresh four-slot height array before any noise is written, because
        // the noise loop writes into neighbours' slots as well as its own.
        for (int x = 0; x < width + 1; x++) {
            for (int y = 0; y < height + 1; y++) {
                tileDatas[x, y] = new TerrainGenTileData() {
                    coord = new FloorIntVector2(x, y),
                    heightData = new int[] { 0, 0, 0, 0 }
                };
            }
        }

        // Inside this body the name height is the local noise value, not the height field. The
        // loop bounds in the for headers use the field.
        for (int x = 0; x < width + 1; x++) {
            for (int y = 0; y < height + 1; y++) {
                // The seed modulo term shifts where each layer samples the noise plane, and
                // dividing by scale sets the feature size. This first layer has a wavelength of
                // about 30 corners and yields roughly 0 up to maxAmount.
                float nx = ((seed % 10000) + x) / scale;
                float ny = ((seed % 10000) + y) / scale;

                int height = Mathf.FloorToInt(Mathf.PerlinNoise(nx, ny) * maxAmount);

                // Broad layer with a wavelength of about 75 corners. Subtracting 0.5 centres it,
                // giving roughly minus to plus maxAmount.
                nx = ((seed % 11111) + x) / (scale * 2.5f);
                ny = ((seed % 11111) + y) / (scale * 2.5f);

                int height2 = Mathf.FloorToInt((Mathf.PerlinNoise(nx, ny) - 0.5f) * (maxAmount * 2f));

                // Fine detail layer with a wavelength of about 12 corners, roughly plus or minus
                // 0.3 times maxAmount.
                nx = ((seed % 9999) + x) / (scale * 0.4f);
                ny = ((seed % 9999) + y) / (scale * 0.4f);

                int height3 = Mathf.FloorToInt((Mathf.PerlinNoise(nx, ny) - 0.5f) * (maxAmount * 0.6f));

                int combinedHeight = baseHeight + height + height3 + height2;

                // Heights above sea level are stretched so that seaLevel + 60 maps to 130. For
                // example, if seaLevel were 90, a combined 120 gives proportion 0.5 and becomes 90
                // + 40 * 0.5 = 110. Heights at or below sea level are left as they are.
                int ogHeight = seaLevel;
                int ogMaxHeight = 130;
                int adjDiff = 60;

                if (combinedHeight > ogHeight) {
                    float proportion = (float)(combinedHeight - ogHeight) / adjDiff;

                    combinedHeight = Mathf.FloorToInt(ogHeight + (ogMaxHeight - ogHeight) * proportion);
                }

                // Steepens peaks: each unit above 115 counts four times, so 120 becomes 120 + 15 =
                // 135.
                if(combinedHeight > 115) {
                    combinedHeight += Mathf.FloorToInt((combinedHeight - 115) * 3f);
                }

                // A corner is shared by up to four tiles. It is slot 2 of tile (x, y), slot 3 of
                // (x-1, y), slot 0 of (x, y-1) and slot 1 of (x-1, y-1). Writing all four keeps
                // neighbouring tiles seamless.
                tileDatas[x, y].heightData[2] = combinedHeight;

                if (x > 0) {
                    tileDatas[x - 1, y].heightData[3] = combinedHeight;
                }

                if (y > 0) {
                    tileDatas[x, y - 1].heightData[0] = combinedHeight;
                }

                if (x > 0 && y > 0) {
                    tileDatas[x - 1, y - 1].heightData[1] = combinedHeight;
                }
            }
        }

        // First pass builds land masses so land groups can be processed. That step only runs for
        // Little or Some water and is given tileDatas. The second pass, with count 1, clears
        // landMassId first so masses are rebuilt from the result.
        CalculateLandMasses(0);

        ProcessLandMassLandGroups();

        CalculateLandMasses(1);

        // Uses the same column range, from 1, and row range as CalculateLandMasses.
        for (int x = 1; x < width; x++) {
            for (int y = 0; y < height; y++) {
                tileDatas[x, y].ProcessLowHeight();
            }
        }

        // Each land mass is finalised before its shore, mountain and playable lists are read
        // below.
        foreach(TerrainGenLandMass landMass in landMasses) {
            landMass.Finalise();
        }

        // Water fraction of the map, from 0 to 1. For example, 2000 water tiles on a 100 by 100
        // map give 0.2.
        float nonPlayablePercentage = (float)totalWaterTiles / (width * height);

        foreach (TerrainGenLandMass landMass in landMasses) {
            // Only land masses with more shore tiles than this get rock and fish bands. The limit
            // is 10 for Little, 50 for Some or Lots, and 0 for any other water setting.
            int minimumGroupShoreTiles = 0;

            switch (settings.waterAmountType) {
                case MapGenerationSettings.WaterAmountType.Little: {
                    minimumGroupShoreTiles = 10;

                    break;
                }
                case MapGenerationSettings.WaterAmountType.Some:
                case MapGenerationSettings.WaterAmountType.Lots: {
                    minimumGroupShoreTiles = 50;

                    break;
                }
            }

            if (landMass.shoreTiles.Count > minimumGroupShoreTiles) {
                // About one band group per 40 shore tiles, clamped to 1 to 5. For example, 130
                // shore tiles give round(3.25) = 3, and 300 give 8, which is clamped to 5.
                int maximumGroups = Mathf.RoundToInt(landMass.shoreTiles.Count / 40f);

                if (maximumGroups > 5) {
                    maximumGroups = 5;
                }

                if (maximumGroups < 1) {
                    maximumGroups = 1;
                }

                int maximumFish = UnityEngine.Random.Range(10, 30);

                // Fish budget is a random 10 to 29 times the whole number of shore tiles per 80
                // times the water fraction. For example, 200 shore tiles at 0.5 water give
                // floor(200 / 40) = 5, so 50 to 145 fish.
                maximumFish = Mathf.FloorToInt(maximumFish * Mathf.FloorToInt(landMass.shoreTiles.Count / (80 * nonPlayablePercentage)));

                xxHash.SetSeed(seed + landMass.id);

                // Length of the first band, between 20 and 30 times maximumGroups shore tiles.
                int shoreTilesCountdown = xxHash.Range(20 * maximumGroups, 30 * maximumGroups);

                int currentFishCounter = 0;
                int fishCounterCountdown = 0;
                int fishCountdown = 0;

                // The walk starts in a rock band. It then alternates rock and water bands whenever
                // shoreTilesCountdown reaches zero.
                bool isLand = true;

                int shoreCount = landMass.shoreTiles.Count;

                // Walks shoreTiles from last to first. After the decrement, shoreCount is the
                // index of the current tile and also the number of tiles still to come.
                while(shoreCount-- > 0) {
                    currentFishCounter++;

                    if (isLand) {
                        TerrainGenTileData shoreTile = landMass.shoreTiles[shoreCount];
                        // Marks a 2 by 2 block starting at the shore tile as rock, which later
                        // stops trees, mines and the player start from using it.
                        shoreTile.hasRock = true;

                        tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y].hasRock = true;
                        tileDatas[shoreTile.coord.x, shoreTile.coord.y + 1].hasRock = true;
                        tileDatas[shoreTile.coord.x + 1, shoreTile.coord.y + 1].hasRock = true;

                        // Tall mountain flora sunk by between 20 and 30 units and randomly turned.
                        // Only the anchor tile gets the occupier; the other three tiles only get
                        // the rock flag.
                        shoreTile.AddOccupier(new TerrainGenOccupierFlora() {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,

                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                            subRotation = UnityEngine.Random.Range(0f, 360f),

                            color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                        });
                    } else {
                        // A fish group is drawn at most once per water band, on the step whose
                        // position in the band equals fishCountdown. The counter is reset to 0 at
                        // each band change and raised first in each step, so the band's first tile
                        // is step 1. maximumFish is passed by reference so the call can spend from
                        // it.
                        if (fishCountdown == currentFishCounter) {
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, fishCounterCountdown, ref maximumFish, landMass, tileDatas, landMass.shoreTiles[shoreCount], WaterContentID.ROCK_FISH);
                        }
                    }

                    shoreTilesCountdown--;

                    if (shoreTilesCountdown == 0) {
                        currentFishCounter = 0;

                        isLand = !isLand;

                        if (isLand) {
                            // Unity's integer Range excludes its maximum, so rock bands last 30 to
                            // 100 times maximumGroups minus one tiles, and water bands 15 to 60
                            // times maximumGroups minus one.
                            shoreTilesCountdown = UnityEngine.Random.Range(30 * maximumGroups, 100 * maximumGroups);
                        } else {
                            shoreTilesCountdown = UnityEngine.Random.Range(15 * maximumGroups, 60 * maximumGroups);

                            // Space this out a bit.
                            if (maximumFish > 0) {
                                // fishCountdown is chosen to leave at least 6 tiles before the
                                // fish and 6 before the end of the band or of the shore list. For
                                // example, a 40 tile band with 100 tiles left gives maxA 34, so
                                // fish land on step 6 to 33. If the band is too short,
                                // fishCounterCountdown is set to 0 instead.
                                fishCounterCountdown = UnityEngine.Random.Range(6, 14);

                                int minA = 6;
                                int maxA = Mathf.Min(shoreTilesCountdown, shoreCount) - minA;

                                if (minA < maxA) {
                                    fishCountdown = UnityEngine.Random.Range(minA, maxA);
                                } else {
                                    fishCounterCountdown = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Every mountain tile gets the same 2 by 2 rock block and tall flora as the rock shore
            // bands, with no band pattern.
            foreach (TerrainGenTileData mountainTile in landMass.mountainTiles) {
                mountainTile.hasRock = true;

                mountainTile.AddOccupier(new TerrainGenOccupierFlora() {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,

                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = UnityEngine.Random.Range(0f, 360f),

                    color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                });

                tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y].hasRock = true;
                tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
                tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
            }
        }

        // Per-resource surface totals. The defaults of 200 to 350 apply when the amount type
        // matches none of the cases.
        int naturalResourceMinThreshold = 200;
        int naturalResourceMaxThreshold = 350;

        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few: {
                naturalResourceMinThreshold = 100;
                naturalResourceMaxThreshold = 180;
            break;
            } case MapGenerationSettings.NaturalResourceAmountType.Medium: {
                naturalResourceMinThreshold = 150;
                naturalResourceMaxThreshold = 250;

                break;
            } case MapGenerationSettings.NaturalResourceAmountType.Plenty: {
                naturalResourceMinThreshold = 350;
                naturalResourceMaxThreshold = 500;

                break;
            }
        }

        // Stone gets one and a half times the range. With Few that is 150 to 269, as the integer
        // maximum is excluded.
        naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(Mathf.FloorToInt(naturalResourceMinThreshold * 1.5f), Mathf.FloorToInt(naturalResourceMaxThreshold * 1.5f));
        naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);

        // Places resource groups until that resource's total is spent or 100 rounds pass, so a
        // total can be left partly unplaced.
        foreach (KeyValuePair<NaturalResourceID, int> naturalResourceKV in this.naturalResourceAmountDict) {
            int remaining = naturalResourceKV.Value;
            int maxLoops = 100;

            while (remaining > 0 && maxLoops-- > 0) {
                // Picks a land mass with probability in proportion to its playable tiles by
                // walking cumulative sums. For example, with masses of 300 and 100 tiles, indices
                // 0 to 299 pick the first and 300 to 399 the second.
                int landMassMinIndex = UnityEngine.Random.Range(0, totalPlayableTiles);

                TerrainGenLandMass targetLandMass = null;
                int currentIndex = 0;

                foreach (TerrainGenLandMass landMass in landMasses) {
                    currentIndex += landMass.totalPlayableTiles;

                    if (landMassMinIndex < currentIndex) {
                        targetLandMass = landMass;

                        break;
                    }
                }

                // Land masses with 30 or fewer land tiles get no surface groups, but the round
                // still counts toward the 100 limit.
                if (targetLandMass.landTiles.Count > 30) {
                    int max = UnityEngine.Random.Range(20, 80);

                    // Group size is a random 20 to 79 times ceil(min(4, landTiles / 200)), then
                    // capped at what is left. For example, 500 land tiles give a factor of 3, so
                    // 60 to 237.
                    int mathFactor = Mathf.CeilToInt(Mathf.Min(4f, targetLandMass.landTiles.Count / 200f));

                    max *= mathFactor;

                    if (max > remaining) {
                        max = remaining;
                    }

                    TerrainGenTileData targetTile = null;

                    bool isFound = false;
                    int maximumFindTime = 20;

                    // Up to 20 random tries for an empty tile whose corners are all above 94 but
                    // not all above 115.
                    while (!isFound && maximumFindTime-- > 0) {
                        targetTile = targetLandMass.playableTiles[UnityEngine.Random.Range(0, targetLandMass.playableTiles.Count - 1)];

                        if (targetTile.occupiers == null && targetTile.IsAllAboveHeight(94) && !targetTile.IsAllAboveHeight(115)) {
                            isFound = true;
                        }
                    }

                    if (targetTile != null) {
                        TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup() {
                            naturalResourceTypeId = naturalResourceKV.Key,
                            amount = 0,
                            naturalResources = new List<TerrainGenOccupierNaturalResource>()
                        };

                        // The call fills the group starting from targetTile, limited to max, and
                        // can lower remaining through the reference.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, naturalResourceGroup, max, ref remaining, targetLandMass, tileDatas, targetTile);

                        // A group that gained nothing is dropped. Otherwise it is completed before
                        // being added to the land mass.
                        if (naturalResourceGroup.amount > 0) {
                            naturalResourceGroup.Complete();

                            targetLandMass.AddNaturalResourceGroup(naturalResourceGroup);
                        }
                    }
                }
            }
        }

        // Now go through and add mountain mines.

        naturalResourceMinThreshold = 0;
        // Mine counts per resource: 1 for Few, 2 for Medium, 3 to 4 for Plenty, and 0 otherwise,
        // which places no mines.
        naturalResourceMaxThreshold = 0;

        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few: {
                naturalResourceMinThreshold = 1;
                naturalResourceMaxThreshold = 1;

                break;
            } case MapGenerationSettings.NaturalResourceAmountType.Medium: {
                naturalResourceMinThreshold = 2;
                naturalResourceMaxThreshold = 2;

                break;
            } case MapGenerationSettings.NaturalResourceAmountType.Plenty: {
                naturalResourceMinThreshold = 3;
                naturalResourceMaxThreshold = 4;

                break;
            }
        }

        // Only stone and coal add 1 to the maximum. With the integer Range excluding its maximum,
        // the others get exactly the minimum whenever min equals max, and only 3 under Plenty,
        // while stone and coal get 3 or 4.
        naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold + 1);
        naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold + 1);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(naturalResourceMinThreshold, naturalResourceMaxThreshold);

        // Footprint of the mine, rotated by the chosen direction for every check and placement
        // below.
        FloraInfo outputInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
        
        // Six tiles one and two rows in front of the mine (positive y before rotation). After
        // placement their occupiers are replaced with tall rock where it fits.
        List<FloorIntVector2> boxDirs = new List<FloorIntVector2>() {
            new FloorIntVector2(0, 1),
            new FloorIntVector2(-1, 1),
            new FloorIntVector2(1, 1),

            new FloorIntVector2(0, 2),
            new FloorIntVector2(-1, 2),
            new FloorIntVector2(1, 2)
        };

        // Thirteen tiles two to four rows behind the mine (negative y before rotation). They must
        // be dry open land, and after placement they are reserved and emptied.
        List<FloorIntVector2> reservedDirs = new List<FloorIntVector2>() {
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
            new FloorIntVector2(1, -4)
        };

        // A column of tiles three to the left, rows 1 to 4 behind. At least this column or its
        // mirror on the right must be clear.
        List<FloorIntVector2> reservedSideDirs = new List<FloorIntVector2>() {
            new FloorIntVector2(-3, -1),
            new FloorIntVector2(-3, -2),
            new FloorIntVector2(-3, -3),
            new FloorIntVector2(-3, -4)
        };

        // Footprint of the tall rock flora, used to keep refilled box rocks off reserved tiles.
        // These offsets are not rotated.
        List<BuildingBaseOffset> innerBaseOffsets = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo().baseOffsets;

        foreach (KeyValuePair<NaturalResourceID, int> naturalResourceKV in this.naturalResourceAmountDict) {
            int remaining = naturalResourceKV.Value;
            int maxLoops = 100;

            // Each round picks one land mass at random and makes up to 20 placement attempts on
            // it, so a resource can end with fewer mines than planned.
            while (remaining > 0 && maxLoops-- > 0) {
                int landMassIndex = UnityEngine.Random.Range(0, landMasses.Count - 1);

                TerrainGenLandMass targetLandMass = landMasses[landMassIndex];

                // Every existing entry in shaftMineDict raises the land tile count the mass needs
                // by 60. For example, a mass with two entries needs more than 200 land tiles.
                int playableTilesThreshold = 80;

                if (targetLandMass.shaftMineDict != null) {
                    playableTilesThreshold += targetLandMass.shaftMineDict.Count * 60;
                }

                if (targetLandMass.landTiles.Count > playableTilesThreshold) {
                    bool isValid = false;

                    int maxAttempts = 20;

                    while (!isValid && maxAttempts-- > 0) {
                        TerrainGenTileData targetTile = null;
                        FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or always when the mass has no mountains, a random
                        // playable tile is used with a random one of the first three directions.
                        // Otherwise the candidate is found next to a mountain.
                        if (UnityEngine.Random.Range(0, 2) == 0 || targetLandMass.mountainTiles.Count == 0) {
                            // Up to 11 tries for an empty tile. If all are occupied, the last one
                            // is kept and the footprint checks below reject it.
                            for (int i = 10; i >= 0; i--) {
                                targetTile = targetLandMass.playableTiles[UnityEngine.Random.Range(0, targetLandMass.playableTiles.Count - 1)];

                                if (targetTile.occupiers == null) {
                                    break;
                                }
                            }

                            dir = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        } else {
                            TerrainGenTileData sourceTile = targetLandMass.mountainTiles[UnityEngine.Random.Range(0, targetLandMass.mountainTiles.Count - 1)];

                            // Mountain tiles with every corner above 113 are skipped. The attempt
                            // is still spent, as maxAttempts was lowered in the loop condition.
                            if (sourceTile.IsAllAboveHeight(113)) {
                                continue;
                            }

                            // Looks two tiles out from the mountain tile in each direction for a
                            // rock-free tile with corners in the 93 to 115 band. The mine then
                            // faces from the mountain toward that tile.
                            foreach (FloorIntVector2 posDir in FloorIntVector2.directions) {
                                FloorIntVector2 pos = sourceTile.coord + posDir * 2;

                                if (pos.x < 0 || pos.y < 0 || pos.x >= width || pos.y >= height) {
                                    continue;
                                }

                                TerrainGenTileData mountainTile = tileDatas[pos.x, pos.y];

                                if (mountainTile.IsAllAboveHeight(93) && !mountainTile.IsAllAboveHeight(115) && !mountainTile.hasRock) {
                                    dir = posDir;
                                    targetTile = tileDatas[pos.x, pos.y];

                                    break;
                                }
                            }
                        }

                        // Tries each tile of the 3 by 3 square around the candidate as the mine
                        // origin. A failed check breaks only the inner y loop, so the search moves
                        // on to the next x column. The first origin that passes everything gets
                        // the mine.
                        if (targetTile != null) {
                            for (int innerX = 1; innerX >= -1; innerX--) {
                                for (int innerY = 1; innerY >= -1; innerY--) {
                                    FloorIntVector2 newBoxCoord = new FloorIntVector2(targetTile.coord.x + innerX, targetTile.coord.y + innerY);

                                    if (newBoxCoord.x < 0 || newBoxCoord.y < 0 || newBoxCoord.x >= width || newBoxCoord.y >= height) {
                                        isValid = false;

                                        break;
                                    }

                                    TerrainGenTileData innerTargetTile = tileDatas[newBoxCoord.x, newBoxCoord.y];
                                    
                                    // The tile two steps along the facing direction must be in
                                    // bounds and free of rock.
                                    FloorIntVector2 reservedCoord = innerTargetTile.coord + dir * 2;

                                    if (reservedCoord.x < 0 || reservedCoord.y < 0 || reservedCoord.x >= width || reservedCoord.y >= height) {
                                        isValid = false;

                                        break;
                                    }

                                    TerrainGenTileData reservedTile = tileDatas[reservedCoord.x, reservedCoord.y];
                                    if (reservedTile.hasRock) {
                                        isValid = false;

                                        break;
                                    }

                                    // Set before the footprint checks so each check below can only
                                    // clear it.
                                    isValid = true;

                                    // Width & length checks.
                                    foreach (BuildingBaseOffset baseOffset in outputInfo.baseOffsets) {
                                        // Each rotated footprint tile must be in bounds, empty,
                                        // not under another mine, not below sea level and not
                                        // reserved for another mine.
                                        FloorIntVector2 checkCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
                                        FloorIntVector2 fullCheckCoord = innerTargetTile.coord + checkCoord;

                                        if (fullCheckCoord.x < 0 || fullCheckCoord.y < 0 || fullCheckCoord.x >= width || fullCheckCoord.y >= height) {
                                            isValid = false;

                                            break;
                                        }

                                        TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                        if (checkTile.occupiers != null) {
                                            isValid = false;

                                            break;
                                        }

                                        if (checkTile.hasMountainMine) {
                                            isValid = false;

                                            break;
                                        }

                                        if (checkTile.IsBelowSeaLevel()) {
                                            isValid = false;

                                            break;
                                        }

                                        if (checkTile.isFreeReserved) {
                                            isValid = false;

                                            break;
                                        }
                                    }

                                    if (isValid) {
                                        // The rear area must be in bounds, not below sea level,
                                        // rock-free, mine-free and not already reserved. Its
                                        // occupiers are not checked, because they are cleared
                                        // after placement.
                                        foreach (FloorIntVector2 checkDir in reservedDirs) {
                                            FloorIntVector2 reversedCheckCoord = FloorIntVector2.Rotate(checkDir, dir.ToRotationInt());
                                            FloorIntVector2 fullCheckCoord = innerTargetTile.coord + reversedCheckCoord;

                                            if (fullCheckCoord.x < 0 || fullCheckCoord.y < 0 || fullCheckCoord.x >= width || fullCheckCoord.y >= height) {
                                                isValid = false;

                                                break;
                                            }

                                            TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                            if (checkTile.IsBelowSeaLevel()) {
                                                isValid = false;

                                                break;
                                            }

                                            if (checkTile.hasRock) {
                                                isValid = false;

                                                break;
                                            }

                                            if (checkTile.hasMountainMine) {
                                                isValid = false;

                                                break;
                                            }

                                            if (checkTile.isFreeReserved) {
                                                isValid = false;

                                                break;
                                            }
                                        }
                                    }

                                    // Side offset checks.

                                    if (isValid) {
                                        // The side column is checked only for bounds, sea level,
                                        // rock and mines. If the left side fails, the mirrored
                                        // right side gets a fresh chance, and passing either one
                                        // is enough.
                                        foreach (FloorIntVector2 checkDir in reservedSideDirs) {
                                            FloorIntVector2 reversedCheckCoord = FloorIntVector2.Rotate(checkDir, dir.ToRotationInt());
                                            FloorIntVector2 fullCheckCoord = innerTargetTile.coord + reversedCheckCoord;

                                            if (fullCheckCoord.x < 0 || fullCheckCoord.y < 0 || fullCheckCoord.x >= width || fullCheckCoord.y >= height) {
                                                isValid = false;

                                                break;
                                            }

                                            TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                            if (checkTile.IsBelowSeaLevel()) {
                                                isValid = false;

                                                break;
                                            }

                                            if (checkTile.hasRock) {
                                                isValid = false;

                                                break;
                                            }

                                            if (checkTile.hasMountainMine) {
                                                isValid = false;

                                                break;
                                            }
                                        }

                                        if (!isValid) {
                                            isValid = true;

                                            foreach (FloorIntVector2 checkDir in reservedSideDirs) {
                                                FloorIntVector2 checkDirNew = checkDir;
                                                checkDirNew.x = -checkDirNew.x;

                                                FloorIntVector2 reversedCheckCoord = FloorIntVector2.Rotate(checkDirNew, dir.ToRotationInt());
                                                FloorIntVector2 fullCheckCoord = innerTargetTile.coord + reversedCheckCoord;

                                                if (fullCheckCoord.x < 0 || fullCheckCoord.y < 0 || fullCheckCoord.x >= width || fullCheckCoord.y >= height) {
                                                    isValid = false;

                                                    break;
                                                }

                                                TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                                if (checkTile.IsBelowSeaLevel()) {
                                                    isValid = false;

                                                    break;
                                                }

                                                if (checkTile.hasRock) {
                                                    isValid = false;

                                                    break;
                                                }

                                                if (checkTile.hasMountainMine) {
                                                    isValid = false;

                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (isValid) {
                                        // The mine occupier sits only on the origin tile. The
                                        // footprint tiles get sub-occupiers and hasMountainMine,
                                        // so later mine and tree checks treat them as taken.
                                        innerTargetTile.AddOccupier(new TerrainGenOccupierMountainMine() {
                                            naturalResourceTypeId = naturalResourceKV.Key,
                                            coord = innerTargetTile.coord,
                                            rotation = dir,
                                            color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                        });

                                        foreach (BuildingBaseOffset baseOffset in outputInfo.baseOffsets) {
                                            FloorIntVector2 checkCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
                                            FloorIntVector2 fullCheckCoord = innerTargetTile.coord + checkCoord;

                                            // Needs no bounds check, since every footprint tile
                                            // passed the checks above for this origin and
                                            // direction.
                                            TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                            checkTile.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            checkTile.hasMountainMine = true;
                                        }

                                        foreach (FloorIntVector2 checkDir in reservedDirs) {
                                            FloorIntVector2 reversedCheckCoord = FloorIntVector2.Rotate(checkDir, dir.ToRotationInt());
                                            FloorIntVector2 fullCheckCoord = innerTargetTile.coord + reversedCheckCoord;

                                            if (fullCheckCoord.x < 0 || fullCheckCoord.y < 0 || fullCheckCoord.x >= width || fullCheckCoord.y >= height) {
                                                continue;
                                            }

                                            TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];
                                            // Reserving the rear area stops later mines from
                                            // overlapping it and keeps refilled rocks off it.
                                            checkTile.isFreeReserved = true;
                                        }

                                        remaining--;

                                        foreach (FloorIntVector2 bDir in boxDirs) {
                                            FloorIntVector2 newBDir = FloorIntVector2.Rotate(bDir, dir.ToRotationInt());
                                            FloorIntVector2 newFullBCoord = innerTargetTile.coord + newBDir;

                                            if (newFullBCoord.x < 0 || newFullBCoord.y < 0 || newFullBCoord.x >= width || newFullBCoord.y >= height) {
                                                continue;
                                            }

                                            TerrainGenTileData checkTile = tileDatas[newFullBCoord.x, newFullBCoord.y];
                                            // Box tiles lose whatever they held before tall rock
                                            // is offered again.
                                            checkTile.occupiers = null;

                                            bool isOK = true;

                                            // Rock goes back on a box tile only if its whole
                                            // unrotated footprint is in bounds and avoids reserved
                                            // tiles.
                                            foreach (BuildingBaseOffset innerBaseOffset in innerBaseOffsets) {
                                                FloorIntVector2 checkPos = new FloorIntVector2(newFullBCoord.x + innerBaseOffset.coord.x, newFullBCoord.y + innerBaseOffset.coord.y);

                                                if (checkPos.x < 0 || checkPos.y < 0 || checkPos.x >= width || checkPos.y >= height) {
                                                    isOK = false;

                                                    break;
                                                }

                                                if (tileDatas[checkPos.x, checkPos.y].isFreeReserved) {
                                                    isOK = false;

                                                    break;
                                                }
                                            }

                                            if (isOK) {
                                                checkTile.AddOccupier(new TerrainGenOccupierFlora() {
                                                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,

                                                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                                                    subRotation = UnityEngine.Random.Range(0f, 360f),

                                                    color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                                });
                                            }
                                        }

                                        // Recorded on the land mass, which raises the land tile
                                        // threshold for its next mine.
                                        targetLandMass.AddShaftMine(naturalResourceKV.Key);

                                        // Empties the reserved rear area, removing any surface
                                        // resources placed there earlier. It has no bounds check
                                        // because every one of these tiles passed the bounds check
                                        // above.
                                        foreach (FloorIntVector2 checkDir in reservedDirs) {
                                            FloorIntVector2 reversedCheckCoord = FloorIntVector2.Rotate(checkDir, dir.ToRotationInt());
                                            FloorIntVector2 fullCheckCoord = innerTargetTile.coord + reversedCheckCoord;

                                            TerrainGenTileData checkTile = tileDatas[fullCheckCoord.x, fullCheckCoord.y];

                                            checkTile.occupiers = null;
                                        }

                                        // Leaves the y loop. The matching isValid check below
                                        // leaves the x loop, and the attempt loop then ends
                                        // because isValid is true.
                                        break;
                                    }
                                }

                                if (isValid) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        int totalTrees = 0;

        // Trees
        foreach (TerrainGenLandMass landMass in landMasses) {
            // Only land masses with more than 50 playable tiles get trees.
            if (landMass.playableTiles.Count > 50) {
                // Tree budget as a share of playable tiles: 0.5 for Snow, 0.3 for Default, 0.1 for
                // Desert, and none for any other biome. For example, 400 Default tiles allow 120
                // trees.
                int maxTrees = 0;

                switch(settings.biomeType) {
                    case BiomeId.Snow:
                        maxTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                        break;
                    
                    case BiomeId.Desert:
                        maxTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                        break;

                    case BiomeId.Default:
                        maxTrees = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                        break;
                }

                // Local copy that hides the field of the same name for the rest of this loop body.
                int totalPlayableTiles = landMass.playableTiles.Count;

                int searchAttempts = 100;

                // Each round plants one cluster around a random empty tile. maxTrees is only
                // checked between clusters, so the last cluster can overshoot it.
                while (maxTrees > 0 && searchAttempts-- > 0) {
                    TerrainGenTileData treeTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    if (treeTile.occupiers == null || treeTile.occupiers.Count == 0) {
                        int randomTreeBaseSize;
                        float randomTreeOffset;

                        // Minimum corner height for trees, 91 to 94, fixed at 94 on masses under
                        // 300 playable tiles.
                        int minHeight = UnityEngine.Random.Range(91, 95);

                        if (totalPlayableTiles < 300) {
                            minHeight = 94;
                        }

                        // Cluster size and density by biome: Snow 8 to 29 with a density limit of
                        // 0 to 0.6, Desert 4 to 7 with 0.4 to 0.9, and others 6 to 23 with 0 to
                        // 0.8.
                        switch(settings.biomeType) {
                            case BiomeId.Snow: {
                                randomTreeBaseSize = UnityEngine.Random.Range(8, 30);

                                randomTreeOffset = UnityEngine.Random.Range(0f, 0.6f);

                                break;
                            }
                            case BiomeId.Desert: {
                                randomTreeBaseSize = UnityEngine.Random.Range(4, 8);

                                randomTreeOffset = UnityEngine.Random.Range(0.4f, 0.9f);

                                break;
                            }
                            default: {
                                randomTreeBaseSize = UnityEngine.Random.Range(6, 24);

                                randomTreeOffset = UnityEngine.Random.Range(0f, 0.8f);

                                break;
                            }
                        }

                        FloraID treeTypeId = FloraID.CYPRESS_TREE;

                        if (UnityEngine.Random.Range(0f, 1f) < 0.4f) {
                            treeTypeId = FloraID.FIR_TREE;
                        }

                        // Scans a square but keeps only tiles closer than half the size, which
                        // gives a disc. For example, a size of 10 covers tiles within 5 of the
                        // centre.
                        for (int x = -randomTreeBaseSize; x <= randomTreeBaseSize; x++) {
                            for (int y = -randomTreeBaseSize; y <= randomTreeBaseSize; y++) {
                                FloorIntVector2 pos = new FloorIntVector2(treeTile.coord.x + x, treeTile.coord.y + y);

                                if (FloorIntVector2.Distance(treeTile.coord, new FloorIntVector2(treeTile.coord.x + x, treeTile.coord.y + y)) < randomTreeBaseSize / 2f && pos.x >= 0 && pos.y >= 0 && pos.x < width && pos.y < height) {
                                    TerrainGenTileData tileData = tileDatas[pos.x, pos.y];

                                    // Trees need dry tiles with every corner above minHeight, not
                                    // all corners above 115, and no rock.
                                    if (!tileData.IsBelowSeaLevel() && tileData.IsAllAboveHeight(minHeight) && !tileData.IsAllAboveHeight(115) && !tileData.hasRock) {
                                        // Short-wavelength noise (about 6 tiles) shifted by the
                                        // current search count, so each cluster samples a
                                        // different patch. A tile gets a tree when the noise is at
                                        // most randomTreeOffset, so a limit near 0 gives almost
                                        // none and one near 1 gives nearly full cover.
                                        float noiseX = ((seed % 8888) + pos.x + searchAttempts) / (scale * 0.2f);
                                        float noiseY = ((seed % 8888) + pos.y + searchAttempts) / (scale * 0.2f);

                                        if (!(Mathf.PerlinNoise(noiseX, noiseY) > randomTreeOffset)) {
                                            switch(settings.biomeType) {
                                                case BiomeId.Snow: {
                                                    treeTypeId = FloraID.FIR_TREE;

                                                    break;
                                                } case BiomeId.Desert: {
                                                    treeTypeId = FloraID.PALM_TREE;

                                                    break;
                                                } default: {
                                                    // In the default biome, tiles with any corner within
                                                    // 4 of sea level, or masses under 160 playable
                                                    // tiles, get palms.
                                                    if (!tileData.IsAllAboveHeight(FloorData.seaLevel + 4) || totalPlayableTiles < 160) {
                                                        treeTypeId = FloraID.PALM_TREE;
                                                    }

                                                    break;
                                                }
                                            }

                                            maxTrees--;
                                            totalTrees++;
                                            landMass.treeCount++;

                                            tileData.AddOccupier(new TerrainGenOccupierFlora() {
                                                floraTypeId = treeTypeId,

                                                scale = UnityEngine.Random.Range(0.8f, 1.4f),
                                                subRotation = UnityEngine.Random.Range(0, 360),

                                                offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
                                                offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),

                                                color = (Color)ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTrees)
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

        List<BuildingBaseOffset> startBaseOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;

        // Existing players are discarded; only the start chosen below is kept.
        settings.players.Clear();

        // Places exactly one player, id 0, with up to 200 tries.
        for (int player = 0; player < 1; player++) {
            int count = 200;

            TerrainGenPlayerData playerData = null;
            
            while(playerData == null && count-- > 0) {
                TerrainGenLandMass targetLandMass = null;

                // Repeats until it finds a land mass with at least 100 land tiles, 20 trees and a
                // stone total of 50 or more.
                do {
                    targetLandMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count - 1)];

                } while (targetLandMass.landTiles.Count < 100 || targetLandMass.treeCount < 20 || targetLandMass.naturalResourceDict == null || !targetLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) ||
                    targetLandMass.naturalResourceDict[NaturalResourceID.STONE] < 50);

                if (targetLandMass != null) {
                    // Random anchor tile. Each direction is tried in turn, with the start centre
                    // one step from the anchor in that direction.
                    FloorIntVector2 targetCoord = targetLandMass.playableTiles[UnityEngine.Random.Range(0, targetLandMass.playableTiles.Count - 1)].coord;

                    foreach (FloorIntVector2 dirCoord in FloorIntVector2.directions) {
                        // Check the centre
                        bool directionOK = true;

                        FloorIntVector2 centreCoord = targetCoord + dirCoord;

                        if (centreCoord.x < 0 || centreCoord.y < 0 || centreCoord.x >= width || centreCoord.y >= height) {
                            directionOK = false;
                        }

                        if (directionOK) {
                            TerrainGenTileData centreTileData = tileDatas[centreCoord.x, centreCoord.y];

                            if (centreTileData.IsBelowSeaLevel()) {
                                directionOK = false;
                            }

                            if (centreTileData.hasRock) {
                                directionOK = false;
                            }
                        }

                        if (directionOK) {
                            // The rotated start marker footprint must be in bounds, not below sea
                            // level and free of rock. A tile with every corner above 116 also
                            // fails it, though that case does not stop the scan.
                            foreach (BuildingBaseOffset baseOffset in startBaseOffsets) {
                                FloorIntVector2 absoluteCoord = FloorIntVector2.Rotate(baseOffset.coord, dirCoord.ToRotationInt());

                                FloorIntVector2 posCoord = targetCoord + absoluteCoord;

                                if (posCoord.x < 0 || posCoord.y < 0 || posCoord.x >= width || posCoord.y >= height) {
                                    directionOK = false;

                                    break;
                                }

                                TerrainGenTileData tileData = tileDatas[posCoord.x, posCoord.y];

                                if (tileData.IsAllAboveHeight(116)) {
                                    directionOK = false;
                                }

                                if (tileData.IsBelowSeaLevel()) {
                                    directionOK = false;

                                    break;
                                }

                                if (tileData.hasRock) {
                                    directionOK = false;

                                    break;
                                }
                            }
                        }

                        if (directionOK) {
                            bool stoneOK = false;
                            // Needs a stone group centred within 25 tiles of the start centre.
                            foreach (TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup in targetLandMass.surfaceNaturalResourceGroupDict[NaturalResourceID.STONE]) {
                                if (FloorIntVector2.Distance(centreCoord, surfaceNaturalResourceGroup.centreCoord) < 25) {
                                    stoneOK = true;

                                    break;
                                }
                            }

                            if (!stoneOK) {
                                directionOK = false;
                            }
                        }

                        if (directionOK) {
                            // No tile within one tile of the footprint may have stone as its first
                            // occupier. A hit breaks only the inner y loop, but the direction is
                            // already rejected.
                            foreach (BuildingBaseOffset baseOffset in startBaseOffsets) {
                                for (int innerX = -1; innerX <= 1; innerX++) {
                                    for (int innerY = -1; innerY <= 1; innerY++) {
                                        FloorIntVector2 absoluteCoord = FloorIntVector2.Rotate(baseOffset.coord, dirCoord.ToRotationInt());

                                        FloorIntVector2 posCoord = targetCoord + absoluteCoord + new FloorIntVector2(innerX, innerY);

                                        if (posCoord.x < 0 || posCoord.y < 0 || posCoord.x >= width || posCoord.y >= height) {
                                            continue;
                                        }

                                        TerrainGenTileData tileData = tileDatas[posCoord.x, posCoord.y];

                                        if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers[0] is TerrainGenOccupierNaturalResource && (tileData.occupiers[0] as TerrainGenOccupierNaturalResource).naturalResourceTypeId == NaturalResourceID.STONE) {
                                            directionOK = false;

                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (directionOK) {
                            // Clear stuff
                            foreach (BuildingBaseOffset baseOffset in startBaseOffsets) {
                                for (int innerX = -2; innerX <= 2; innerX++) {
                                    for (int innerY = -2; innerY <= 2; innerY++) {
                                        FloorIntVector2 absoluteCoord = FloorIntVector2.Rotate(baseOffset.coord, dirCoord.ToRotationInt());

                                        FloorIntVector2 posCoord = targetCoord + absoluteCoord + new FloorIntVector2(innerX, innerY);

                                        if (posCoord.x < 0 || posCoord.y < 0 || posCoord.x >= width || posCoord.y >= height) {
                                            continue;
                                        }

                                        TerrainGenTileData tileData = tileDatas[posCoord.x, posCoord.y];
                                        tileData.ClearOccupiers();
                                    }
                                }
                            }

                            int radiusWidth = 3;
                            int radiusLength = 3;

                            for (int x = -radiusWidth; x <= radiusWidth; x++) {
                                for (int y = -radiusLength; y <= radiusLength; y++) {
                                    FloorIntVector2 tileCoord = targetCoord + new FloorIntVector2(x, y);

                                    if (tileCoord.x < 0 || tileCoord.y < 0 || tileCoord.x >= width || tileCoord.y >= height) {
                                        continue;
                                    }

                                    TerrainGenTileData tileData = tileDatas[tileCoord.x, tileCoord.y];
                                    tileData.ClearOccupiers();
                                }
                            }

                            // The stored coord is the start centre, one step from the anchor, with
                            // the facing direction as its rotation.
                            playerData = new TerrainGenPlayerData() {
                                playerId = player,
                                coord = centreCoord,
                                rotation = dirCoord
                            };

                            // The first direction that passes is used, and the remaining
                            // directions are not tried.
                            break;
                        }
                    }
                }

                if (playerData != null) {
                    this.settings.players.Add(playerData);
                }
            }

            // Logged only after all 200 tries fail, leaving settings.players empty.
            if (playerData == null) {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }

        // Only the first width by height corners become tile heights. The extra column and row of
        // tileDatas only supply the far corners through each tile's heightData.
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                FloorTile tile = tiles[x, y];
                tile.OnGameGeneration();

                FloorTileLayer mainLayer = tile.landLayer;

                mainLayer.SetTileHeight(tileDatas[x, y].heightData);
                mainLayer.ConfirmUpperHeights(true);
            }
        }

        // Height bands are rebuilt per biome in rising order. Biomes without a case leave the list
        // empty.
        floorData.layerHeightBoundaries.Clear();

        switch (settings.biomeType) {
            case BiomeId.Default: {
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = TerrainTileBorderType.SharedGround,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = TerrainTileBorderType.SharedGround,
                    height = 4 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = TerrainTileBorderType.SharedGround,
                    height = 16 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 23 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 70 + FloorData.seaLevel
                });

                break;
            } case BiomeId.Snow: {
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = TerrainTileBorderType.SharedGround,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 9 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 23 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 50 + FloorData.seaLevel
                });

                break;
            } case BiomeId.Desert: {
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = TerrainTileBorderType.SharedGround,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Desert2,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 4 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 13 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary() {
                    terrainId = TerrainId.Desert3,
                    terrainTileBorderType = TerrainTileBorderType.SharedMountain,
                    height = 23 + FloorData.seaLevel
                });

                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds every land mass and both tile totals from the current heights. Only the tiles from
    /// column 1 to width - 1 and row 0 to height - 1 are scanned.
    /// </summary>
    private void CalculateLandMasses(int count) {
        landMasses.Clear();
        landMassIdDict.Clear();

        currentLandMassId = 0;

        totalWaterTiles = 0;
        totalPlayableTiles = 0;

        // Later passes must reset landMassId, or tiles tagged in an earlier pass would never start
        // a new mass.
        if (count > 0) {
            for (int x = 1; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    tileDatas[x, y].landMassId = 0;
                }
            }
        }

        for (int x = 1; x < width; x++) {
            for (int y = 0; y < height; y++) {
                TerrainGenTileData mainTileData = tileDatas[x, y];

                mainTileData.ProcessLowHeight();

                // A dry tile whose landMassId is still 0 starts a new mass. The mass is then
                // expanded from that tile by the pathfinder call, and its playable tiles are added
                // to the total.
                if (mainTileData.landMassId == 0 && !mainTileData.IsBelowSeaLevel()) {
                    currentLandMassId++;

                    TerrainGenLandMass landMass = new TerrainGenLandMass() {
                        id = currentLandMassId
                    };

                    landMass.AddTile(mainTileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, mainTileData, landMass);

                    totalPlayableTiles += landMass.playableTiles.Count;

                    landMasses.Add(landMass);
                    landMassIdDict[landMass.id] = landMass;
                }

                // Counted separately from land masses, so a tile can be counted as water whatever
                // its landMassId.
                if (mainTileData.IsFullyBelowSeaLevel()) {
                    totalWaterTiles++;
                }
            }
        }
    }

    /// <summary>
    /// Land group processing only runs for Little or Some water. It always returns true.
    /// </summary>
    private bool ProcessLandMassLandGroups() {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some) {
            foreach (TerrainGenLandMass landMass in landMasses) {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }

        return true;
    }

    /// <summary>
    /// Turns the occupiers recorded by Generate into game objects, tile by tile, then stores each
    /// land layer's heights as its original heights. It must run after Generate on this instance,
    /// since tileDatas comes from there.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings) {
        int width = floorData.width;
        int height = floorData.height;
        FloorTile[,] tiles = floorData.tiles;

        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                FloorTileLayer firstLayer = tiles[x, y].landLayer;

                List<TerrainGenOccupier> occupiers = tileDatas[x, y].occupiers;

                if (occupiers != null) {
                    foreach (TerrainGenOccupier terrainOccupier in occupiers) {
                        switch (terrainOccupier.typeId) {
                            case EntityInfo.Type.NATURAL_RESOURCE: {
                                TerrainGenOccupierNaturalResource naturalResourceData = terrainOccupier as TerrainGenOccupierNaturalResource;
                                // Creates the resource on the tile's land layer and sets its
                                // amount from the value recorded during generation.
                                NaturalResource naturalResource = Game.instance.CreateNaturalResource(naturalResourceData.naturalResourceTypeId, firstLayer);
                                naturalResource.AdjustAmount(naturalResourceData.amount);

                                // This is a hack to make sure the blocks' tops match the surroundings.
                                List<FloorTileLayer> covered = ReusableData.GetLayerList();

                                naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(covered);

                                foreach (FloorTileLayer nTallLayer in covered) {
                                    // For each neighbouring top land layer not connected to the
                                    // block, the two corners on their shared edge are set to the
                                    // block's upper heights. The corner index pairs are crossed,
                                    // [0] of one side with [1] of the other.
                                    int[] groundCornerIndats = FloorIntVector2.GetEntranceCornerIndicesFromDirection(nTallLayer.coord - naturalResource.occupierData.mainBaseLayer.coord);
                                    int[] blockCornerIndats = FloorIntVector2.GetEntranceCornerIndicesFromDirection(naturalResource.occupierData.mainBaseLayer.coord - nTallLayer.coord);

                                    nTallLayer.SetCoreCornerHeight(blockCornerIndats[0], naturalResource.occupierData.mainBaseLayer.upperHeightData[groundCornerIndats[1]], true, false);
                                    nTallLayer.SetCoreCornerHeight(blockCornerIndats[1], naturalResource.occupierData.mainBaseLayer.upperHeightData[groundCornerIndats[0]], true, false);
                                }

                                ReusableData.Release(covered);

                                break;
                            } case EntityInfo.Type.FLORA: {
                                // Mine occupiers are tested before plain flora and created facing
                                // their stored rotation, lowered by 3. Either kind is only created
                                // if the position check succeeds.
                                if (terrainOccupier is TerrainGenOccupierMountainMine) {
                                    TerrainGenOccupierMountainMine terrainOccupierMountainMine = terrainOccupier as TerrainGenOccupierMountainMine;
                                    FloorIntVector2 dirCoord = terrainOccupierMountainMine.rotation;

                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, firstLayer, dirCoord).isSuccess) {
                                        MountainNaturalResourceMine result = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, firstLayer, dirCoord, new Vector3(0f, 0f, -3f), 0f, 1f, terrainOccupierMountainMine.color, 1f) as MountainNaturalResourceMine;
                                        result.SetNaturalResource(terrainOccupierMountainMine.naturalResourceTypeId);
                                    }
                                } else if (terrainOccupier is TerrainGenOccupierFlora) {
                                    TerrainGenOccupierFlora terrainOccupierFlora = terrainOccupier as TerrainGenOccupierFlora;
                                    // Plain flora always uses the default rotation. Its recorded
                                    // subRotation, offsets, scale and colour are passed to
                                    // CreateFlora.
                                    FloorIntVector2 dirCoord = FloorIntVector2.DEFAULT_ROTATION;

                                    if (Game.instance.IsValidFloraPosition(null, terrainOccupierFlora.floraTypeId, firstLayer, dirCoord).isSuccess) {
                                        Game.instance.CreateFlora(terrainOccupierFlora.floraTypeId, firstLayer, dirCoord, new Vector3(terrainOccupierFlora.offsetX, terrainOccupierFlora.offsetY, terrainOccupierFlora.offsetZ), terrainOccupierFlora.subRotation, terrainOccupierFlora.scale, terrainOccupierFlora.color);
                                    }
                                }

                                break;
                            } case EntityInfo.Type.WATER_CONTENT: {
                                // Every water content occupier becomes rock fish on the tile's top
                                // water layer.
                                Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[x, y].GetTopWaterLayer());

                                break;
                            }
                        }
                    }
                }

                // Runs after the tile's entities are created, so any corner heights they changed
                // on this tile are included.
                firstLayer.SetOriginalHeights();
            }
        }
    }

    public void PostGenerate(Game game) {
    }
}
