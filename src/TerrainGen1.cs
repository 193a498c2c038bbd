/*
 * Builds a procedural island map in two stages on one instance. Generate turns seeded Perlin noise
 * into corner heights on a (width + 1) by (height + 1) grid of TerrainGenTileData and flood-fills
 * dry tiles into land masses. It then plans occupiers in tileDatas (shore rocks and fish, surface
 * resource groups, mountain mines, tree clusters) and one player start, copies the heights onto
 * the FloorTile land layers and sets the biome height boundaries. GenerateEntities must run
 * afterwards on the same instance, because it reads the occupier lists left in the tileDatas field
 * and turns them into game objects. Randomness comes from UnityEngine.Random seeded with
 * settings.seed, plus an XXHash reseeded per land mass, so the map for a seed depends on the order
 * of every Random call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class TerrainGen1 : TerrainGen {
    /// <summary>
    /// Runs every planning stage in a fixed order, and each stage needs the ones before it: masses
    /// need heights, fish and rocks read the shore and mountain lists after Finalise, mines avoid
    /// those rocks, trees avoid rock, and the player start needs tree counts and stone groups.
    /// Nothing here creates game entities; the results stay in tileDatas until GenerateEntities.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode) {
        // Kept in a field because ProcessLandMassLandGroups reads the water setting from it.
        this.settings = settings;

        width = floorData.width;
        height = floorData.height;

        FloorTile[,] tiles = floorData.tiles;

        int seedVary = settings.seed;

        // Every later UnityEngine.Random call draws from this seeded sequence, so adding, removing
        // or reordering any Random call below changes the whole map produced for the same seed.
        UnityEngine.Random.InitState(seedVary);

        // A separate generator, reseeded per land mass in the fish pass, so the first shore
        // segment length of each mass does not depend on the shared Random sequence.
        xxHash = new XXHash(settings.seed);

        // One larger than the map in each axis, because entries serve as grid vertices as well as
        // tiles: the extra row and column hold the far-edge vertices whose heights feed the last
        // real tiles' corners.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        #region Biomes

        // Picks the rock colour range used for every rock, mountain flora and mine colour below; a
        // biome not listed leaves currentColourRange as it was.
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
        }

        #endregion Biomes

        #region PerlinSettings

        // perlinLarge is the base noise wavelength in tiles, perlinHeightBase the starting height
        // before noise and perlinAdd the noise amplitude; a lower base gives lower terrain and so
        // more vertices under sea level.
        float perlinLarge = 30;
        int perlinHeightBase = 100;
        float perlinAdd = 70;

        // Any water setting not listed keeps the defaults of base 100 and amplitude 70.
        switch (settings.waterAmountType) {
            case MapGenerationSettings.WaterAmountType.Little:
                perlinHeightBase = 110;
                perlinAdd = 50;
                break;
            case MapGenerationSettings.WaterAmountType.Some:
                perlinHeightBase = 82;
                perlinAdd = 50;
                break;
            case MapGenerationSettings.WaterAmountType.Lots:
                perlinHeightBase = 60;
                perlinAdd = 60;
                break;
        }

        #endregion PerlinSettings

        // Allocates every entry first, so the height loop can write into a neighbour's corner
        // array before the loop reaches that neighbour.
        for (int x = 0; x < width + 1; x++) {
            for (int z = 0; z < height + 1; z++) {
                tileDatas[x, z] = new TerrainGenTileData {
                    coord = new FloorIntVector2(x, z),
                    heightData = new int[4]
                };
            }
        }

        // Each iteration samples one grid vertex and writes its height into the corners of the up
        // to four tiles that share it.
        for (int tileCoordX = 0; tileCoordX < width + 1; tileCoordX++) {
            for (int tileCoordZ = 0; tileCoordZ < height + 1; tileCoordZ++) {
                // Three noise layers at different scales, each shifted by a different remainder of
                // the seed so they sample different noise areas; this common layer has a
                // wavelength of 30 tiles and gives 0 up to perlinAdd.
                float sampleXCommon = (seedVary % 10000 + tileCoordX) / (perlinLarge);
                float sampleZCommon = (seedVary % 10000 + tileCoordZ) / (perlinLarge);

                int heightCommon = Mathf.FloorToInt(Mathf.PerlinNoise(sampleXCommon, sampleZCommon) * (perlinAdd));

                // Broad variation layer with a wavelength of 75 tiles, centred on zero: (noise -
                // 0.5) times twice perlinAdd gives roughly -perlinAdd to +perlinAdd.
                float sampleXVary = (seedVary % 11111 + tileCoordX) / (perlinLarge * 2.5f);
                float sampleZVary = (seedVary % 11111 + tileCoordZ) / (perlinLarge * 2.5f);

                int heightVary = Mathf.FloorToInt((Mathf.PerlinNoise(sampleXVary, sampleZVary) - 0.5f) * ((perlinAdd) * 2));

                // Fine detail layer with a wavelength of 12 tiles, centred on zero with a spread
                // of about plus or minus 0.3 times perlinAdd.
                float sampleXUnder = (seedVary % 9999 + tileCoordX) / (perlinLarge * 0.4f);
                float sampleZUnder = (seedVary % 9999 + tileCoordZ) / (perlinLarge * 0.4f);

                int heightUnder = Mathf.FloorToInt((Mathf.PerlinNoise(sampleXUnder, sampleZUnder) - 0.5f) * ((perlinAdd) * 0.6f));

                // This local height hides the height field only inside this loop body. Example
                // with the defaults: common noise 0.5 gives 35, vary noise 0.6 gives 14, under
                // noise 0.4 gives -4.2 floored to -5, so 100 + 35 - 5 + 14 = 144.
                int height = perlinHeightBase + heightCommon + heightUnder + heightVary;

                int seaLevel = FloorData.seaLevel;
                int maxLevel = 130;
                int diff = 60;

                // Stretches land upward: the excess over sea level is scaled by (130 - seaLevel) /
                // 60, so a vertex 60 above sea level lands exactly at 130 and one 30 above lands
                // halfway between sea level and 130. Vertices at or below sea level are left as
                // they are.
                if (height > seaLevel) {
                    float ratio = (height - seaLevel) / (float) diff;

                    height = Mathf.FloorToInt(seaLevel + (maxLevel - seaLevel) * ratio);
                }

                // Steepens peaks: every unit above 115 becomes four, so 120 becomes 135 and 130
                // becomes 175.
                if (height > 115) {
                    height += Mathf.FloorToInt((height - 115) * 3);
                }

                // Corner indices by vertex: tile (x,z) takes it as corner 2, tile (x-1,z) as
                // corner 3, tile (x,z-1) as corner 0 and tile (x-1,z-1) as corner 1, so
                // neighbouring tiles agree on shared corners. The guards skip tiles at negative
                // coordinates.
                tileDatas[tileCoordX, tileCoordZ].heightData[2] = height;

                if (tileCoordX > 0) {
                    tileDatas[tileCoordX - 1, tileCoordZ].heightData[3] = height;
                }

                if (tileCoordZ > 0) {
                    tileDatas[tileCoordX, tileCoordZ - 1].heightData[0] = height;
                }

                if (tileCoordX > 0 && tileCoordZ > 0) {
                    tileDatas[tileCoordX - 1, tileCoordZ - 1].heightData[1] = height;
                }
            }
        }

        // The first flood fill builds land masses so that ProcessLandMassLandGroups has masses to
        // work on.
        CalculateLandMasses(0);

        // Acts only for Little or Some water; its return value is ignored.
        ProcessLandMassLandGroups();

        // Rebuilds the masses from scratch, clearing every scanned tile's landMassId first, so
        // ids, tile lists and the playable and water totals reflect the state after the land group
        // step.
        CalculateLandMasses(1);

        // Same range as CalculateLandMasses: x starts at 1, so column 0 and the extra column are
        // not processed. The bound height here is the field again, not the loop-local height
        // above.
        for (int x = 1; x < width; x++) {
            for (int z = 0; z < height; z++) {
                tileDatas[x, z].ProcessLowHeight();
            }
        }

        // Finalise runs before shoreTiles and mountainTiles are read below.
        foreach (TerrainGenLandMass landMass in landMasses) {
            landMass.Finalise();
        }

        // Fraction of map tiles fully below sea level, from the last CalculateLandMasses count; it
        // divides into the fish budget, so wetter maps get fewer fish per shore tile.
        float percentWater = (float) totalWaterTiles / (width * height);

        #region FishPass1

        // Each mass gets shore rocks and fish only if its shore is long enough, but its mountain
        // tiles get rocks either way.
        foreach (TerrainGenLandMass landMass in landMasses) {
            // With "Lots" of water every mass with at least one shore tile qualifies. With other
            // settings a mass needs more than 50 shore tiles.
            int shoreMin = 0;

            switch (settings.waterAmountType) {
                case MapGenerationSettings.WaterAmountType.Little:
                case MapGenerationSettings.WaterAmountType.Some:
                    shoreMin = 50;
                    break;
            }

            // sizeRating is shore length in steps of 40, clamped to 1..5: 130 shore tiles give
            // 3.25, rounded to 3, and 250 give 6.25, clamped to 5. It scales every segment length
            // in the walk below.
            if (landMass.shoreTiles.Count > shoreMin) {
                int sizeRating = Mathf.RoundToInt(landMass.shoreTiles.Count / (40f));

                if (sizeRating > 5) {
                    sizeRating = 5;
                }

                if (sizeRating < 1) {
                    sizeRating = 1;
                }

                // Fish budget: a Random base of 10..29 times the whole-number part of shoreCount /
                // (80 × percentWater). Example: 130 shore tiles at 50% water give 130 / 40 = 3.25,
                // floored to 3, so maxFish is 30..87. The budget is passed by ref to the fish
                // drawing call.
                int maxFish = UnityEngine.Random.Range(10, 30);

                maxFish = Mathf.FloorToInt((float) maxFish * Mathf.FloorToInt(landMass.shoreTiles.Count / (80 * percentWater)));

                // Seed plus mass id makes the first segment length differ between masses while
                // staying fixed for a given seed; later lengths come from UnityEngine.Random.
                xxHash.SetSeed(seedVary + landMass.id);

                // Length of the first segment in shore tiles; with sizeRating 3 it is drawn
                // between 60 and 90.
                int nextCount = xxHash.Range(20 * sizeRating, 30 * sizeRating);

                // fishSpawnStart and fishSpawnLength describe one fish run inside the current open
                // segment; fishSpawnCounter counts tiles since that segment began.
                int fishSpawnStart = 0;
                int fishSpawnLength = 0;
                int fishSpawnCounter = 0;

                // The walk alternates rock segments, where every shore tile gets a rock, and open
                // segments, where at most one fish run starts; it begins with rock.
                bool isRockNext = true;

                // Walks the shore list from the end backwards, so i is also the number of tiles
                // still to come after this one, which bounds the fish start below.
                for (int i = landMass.shoreTiles.Count - 1; i >= 0; i--) {
                    // Incremented before the test, so positions in a segment run 1, 2, 3 and the
                    // initial start of 0 never matches.
                    fishSpawnCounter++;

                    if (isRockNext) {
                        TerrainGenTileData tileData = landMass.shoreTiles[i];

                        tileData.hasRock = true;

                        tileData.AddOccupier(new TerrainGenOccupierFlora() {
                            floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                            offsetZ = UnityEngine.Random.Range(-20f, -30f),
                            subRotation = UnityEngine.Random.Range(0f, 360f),
                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                        });
                    } else {
                        // Fires on the tile whose position in the open segment equals the chosen
                        // start; the drawing call gets the run length and maxFish by ref. When no
                        // start could be chosen, the previous start stays and a length of 0 is
                        // passed.
                        if (fishSpawnStart == fishSpawnCounter) {
                            FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, fishSpawnLength, ref maxFish, landMass, tileDatas, landMass.shoreTiles[i], WaterContentID.ROCK_FISH);
                        }
                    }

                    // When the segment's count runs out, the position counter resets and the walk
                    // switches between rock and open, drawing a new length for the segment just
                    // entered.
                    nextCount--;

                    if (nextCount == 0) {
                        fishSpawnCounter = 0;

                        isRockNext = !isRockNext;

                        if (isRockNext) {
                            // Rock segments are 30 to 100 times sizeRating tiles long and open
                            // segments 15 to 60 times, with the top value excluded.
                            nextCount = UnityEngine.Random.Range(30 * sizeRating, 100 * sizeRating);
                        } else {
                            nextCount = UnityEngine.Random.Range(15 * sizeRating, 60 * sizeRating);

                            // A fish run is planned only while budget remains. The start is drawn
                            // from 6 up to min(segment length, tiles left) - 6, exclusive: a
                            // segment of 40 with 100 tiles left gives 6..33, while with only 10
                            // tiles left maxStart is 4, not above 6, so the run length becomes 0.
                            if (maxFish > 0) {
                                int min = 6;

                                fishSpawnLength = UnityEngine.Random.Range(min, 14);

                                int maxStart = Mathf.Min(nextCount, i) - min;

                                if (min < maxStart) {
                                    fishSpawnStart = UnityEngine.Random.Range(min, maxStart);
                                } else {
                                    fishSpawnLength = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Each mountain tile gets a rock flora, and it and the tiles at +z and at +x+z are
            // flagged hasRock, which the mine, tree and player start passes test.
            foreach (TerrainGenTileData mountainTile in landMass.mountainTiles) {
                mountainTile.hasRock = true;

                mountainTile.AddOccupier(new TerrainGenOccupierFlora() {
                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                    subRotation = UnityEngine.Random.Range(0f, 360f),
                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                });

                tileDatas[mountainTile.coord.x, mountainTile.coord.y].hasRock = true;
                tileDatas[mountainTile.coord.x, mountainTile.coord.y + 1].hasRock = true;
                tileDatas[mountainTile.coord.x + 1, mountainTile.coord.y + 1].hasRock = true;
            }
        }

        #endregion FishPass1

        #region Resources

        // Surface resource budgets per type; the defaults 200..350 apply to any setting not
        // listed.
        int min2 = 200;
        int max = 350;

        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                min2 = 100;
                max = 180;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                min2 = 150;
                max = 250;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                min2 = 350;
                max = 500;
                break;
        }

        // Stone gets 1.5 times the range: with Medium that is 225 up to 374, while the others draw
        // 150 up to 249, since Random.Range on ints excludes the maximum.
        naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(Mathf.FloorToInt(min2 * 1.5f), Mathf.FloorToInt(max * 1.5f));
        naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(min2, max);

        // For each resource, up to 100 attempts each try to place one group until the budget is
        // used; whatever is left after 100 attempts is not placed.
        foreach (KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict) {
            int amountLeft = kvp.Value;

            for (int safety1 = 100; amountLeft > 0 && safety1-- > 0;) {
                //Choose Land Mass
                int chosenTileIndex = UnityEngine.Random.Range(0, totalPlayableTiles);
                // The mass is chosen in proportion to its playable tile count: a random index
                // below the total is matched against running sums. With masses of 100 and 300
                // playable tiles, index 250 passes 100 and falls below 400, so the second mass is
                // chosen.
                TerrainGenLandMass chosenLandMass = null;

                int counter = 0;

                foreach (TerrainGenLandMass landMass in landMasses) {
                    counter += landMass.totalPlayableTiles;

                    if (chosenTileIndex < counter) {
                        chosenLandMass = landMass;
                        break;
                    }
                }

                // Masses with 30 land tiles or fewer get no group, but the attempt still counts
                // against the 100.
                if (chosenLandMass.landTiles.Count > 30) {
                    // Group size 20..79, multiplied by land tiles / 200 rounded up and capped at
                    // 4: 450 land tiles give 2.25, so a factor of 3 and 60..237, then cut to what
                    // the budget has left.
                    int amount = UnityEngine.Random.Range(20, 80);
                    int factor = Mathf.CeilToInt(Mathf.Min(4, chosenLandMass.landTiles.Count / 200f));

                    amount *= factor;

                    if (amount > amountLeft) {
                        amount = amountLeft;
                    }

                    TerrainGenTileData tileData = null;

                    // Tries up to 20 random playable tiles for one that is unoccupied and passes
                    // IsAllAboveHeight(94) but not IsAllAboveHeight(115), which keeps groups off
                    // low shore and high peaks.
                    bool isGood = false;

                    for (int loopSafety = 20; isGood == false && loopSafety-- > 0;) {
                        tileData = chosenLandMass.playableTiles[UnityEngine.Random.Range(0, chosenLandMass.playableTiles.Count - 1)];

                        if (tileData.occupiers == null && tileData.IsAllAboveHeight(94) && tileData.IsAllAboveHeight(115) == false) {
                            isGood = true;
                        }
                    }

                    // tileData is set on every pass of the search, so it holds the accepted tile
                    // or, after 20 failures, the last one tried.
                    if (tileData != null) {
                        // The group starts empty and the drawing call grows it from tileData,
                        // receiving amountLeft by ref; only a group that ends with a positive
                        // amount is completed and recorded on the mass.
                        TerrainGenSurfaceNaturalResourceGroup surfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup {
                            naturalResourceTypeId = kvp.Key,
                            amount = 0,
                            naturalResources = new List<TerrainGenOccupierNaturalResource>()
                        };

                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, surfaceNaturalResourceGroup, amount, ref amountLeft, chosenLandMass, tileDatas, tileData);

                        if (surfaceNaturalResourceGroup.amount > 0) {
                            surfaceNaturalResourceGroup.Complete();

                            chosenLandMass.AddNaturalResourceGroup(surfaceNaturalResourceGroup);
                        }
                    }
                }
            }
        }

        // The same dictionary is reused for mountain mine counts: Few gives 1 per type, Medium 2,
        // Plenty 3, with stone and coal 3 or 4. Any other setting gives 0 and places no mines.
        min2 = max = 0;

        switch (settings.naturalResourceAmountType) {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                min2 = 1;
                max = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                min2 = 2;
                max = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                min2 = 3;
                max = 4;
                break;
        }

        naturalResourceAmountDict[NaturalResourceID.STONE] = UnityEngine.Random.Range(min2, max + 1);
        naturalResourceAmountDict[NaturalResourceID.CLAY] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.IRON_ORE] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.COAL] = UnityEngine.Random.Range(min2, max + 1);
        naturalResourceAmountDict[NaturalResourceID.QUARTZ] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.SALT] = UnityEngine.Random.Range(min2, max);
        naturalResourceAmountDict[NaturalResourceID.GOLD] = UnityEngine.Random.Range(min2, max);

        // Mine footprint; its baseOffsets, rotated by the mine's facing, give the tiles the mine
        // covers.
        FloraInfo info = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();

        // Offsets from the mine tile in its unrotated frame; these six tiles in rows +1 and +2 are
        // turned into rock after placement.
        List<FloorIntVector2> mineEntrance = new List<FloorIntVector2> {
            new FloorIntVector2(0, 1),
            new FloorIntVector2(-1, 1),
            new FloorIntVector2(1, 1),
            new FloorIntVector2(0, 2),
            new FloorIntVector2(-1, 2),
            new FloorIntVector2(1, 2),
        };

        // Thirteen offsets in rows -2 to -4 on the opposite side; they must be dry land free of
        // rock, mines and reservations, and after placement they are cleared and reserved.
        List<FloorIntVector2> checkedClear = new List<FloorIntVector2> {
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

        // Up to 100 attempts per resource, each trying to place one mine until the count is met.
        foreach (KeyValuePair<NaturalResourceID, int> kvp in naturalResourceAmountDict) {
            int amountLeft = kvp.Value;
            int safety = 100;
            while (amountLeft > 0 && safety-- > 0) {
                int landMassIndex = UnityEngine.Random.Range(0, landMasses.Count - 1);
                TerrainGenLandMass landMass = landMasses[landMassIndex];
                // A mass must have more than 80 land tiles, plus 60 more for each entry already in
                // its shaftMineDict: with 2 entries it needs over 200.
                int extraForShaft = 80;
                if (landMass.shaftMineDict != null) {
                    extraForShaft += landMass.shaftMineDict.Count * 60;
                }

                if (landMass.landTiles.Count > extraForShaft) {
                    bool isGood = false;
                    int mineTryCount = 20;
                    // Up to 20 placement tries in this mass; each chooses an origin and a facing,
                    // then tests the 3x3 block around the origin.
                    while (!isGood && mineTryCount-- > 0) {
                        TerrainGenTileData originTile = null;
                        FloorIntVector2 direction = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or always when the mass has no mountain tiles, the origin
                        // is a random playable tile, drawn up to 11 times while occupied and kept
                        // even if the last draw is occupied, with a random direction.
                        if (UnityEngine.Random.Range(0, 2) == 0 || landMass.mountainTiles.Count == 0) {
                            int loopSafety = 10;
                            do {
                                originTile = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count - 1)];
                            } while (originTile.occupiers != null && loopSafety-- > 0);

                            direction = FloorIntVector2.directions[UnityEngine.Random.Range((int) FloorIntVector2.DirectionType.RIGHT, (int) FloorIntVector2.DirectionType.BACK)];
                        } else {
                            // Otherwise the origin lies two tiles out from a random mountain tile,
                            // in the first direction whose tile is in bounds, passes
                            // IsAllAboveHeight(93) but not IsAllAboveHeight(115), and has no rock;
                            // that direction becomes the facing.
                            TerrainGenTileData potentialOriginTile = landMass.mountainTiles[UnityEngine.Random.Range(0, landMass.mountainTiles.Count - 1)];

                            // continue moves to the next try of the while loop, so a mountain tile
                            // passing IsAllAboveHeight(113) still uses up one of the 20 tries.
                            if (potentialOriginTile.IsAllAboveHeight(113)) {
                                continue;
                            }

                            foreach (FloorIntVector2 dir in FloorIntVector2.directions) {
                                FloorIntVector2 coord = potentialOriginTile.coord + dir * (2);

                                if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {
                                    TerrainGenTileData tileData = tileDatas[coord.x, coord.y];

                                    if (tileData.IsAllAboveHeight(93) && tileData.IsAllAboveHeight(115) == false && tileData.hasRock == false) {
                                        direction = dir;
                                        originTile = tileDatas[coord.x, coord.y];
                                        break;
                                    }
                                }
                            }
                        }

                        // originTile stays null when no direction qualified, and the try ends.
                        // Otherwise each tile of the 3x3 block around it is tested as the mine
                        // tile, from (+1,+1) down to (-1,-1).
                        if (originTile != null) {
                            for (int x = 1; x >= -1; x--) {
                                for (int z = 1; z >= -1; z--) {
                                    FloorIntVector2 baseCoord = new FloorIntVector2(originTile.coord.x + x, originTile.coord.y + z);

                                    // A failing bounds or rock test breaks only the z loop; isGood
                                    // is false, so the x loop goes on with the next column.
                                    if (baseCoord.x < 0 || baseCoord.y < 0 || baseCoord.x >= width || baseCoord.y >= height) {
                                        isGood = false;
                                        break;
                                    }

                                    TerrainGenTileData checkTileData = tileDatas[baseCoord.x, baseCoord.y];
                                    // The tile two steps along the facing from the candidate must
                                    // be in bounds and free of rock.
                                    FloorIntVector2 checkCoord = checkTileData.coord + direction * 2;

                                    if (checkCoord.x < 0 || checkCoord.y < 0 || checkCoord.x >= width || checkCoord.y >= height) {
                                        isGood = false;
                                        break;
                                    }

                                    TerrainGenTileData checkTileData2 = tileDatas[checkCoord.x, checkCoord.y];

                                    if (checkTileData2.hasRock) {
                                        isGood = false;
                                        break;
                                    }

                                    // Set before the footprint and clear-area checks, which can
                                    // only turn it false. The candidate passes only if every
                                    // footprint tile is in bounds, unoccupied, unmined and not
                                    // below sea level, and every clear-area tile is in bounds, not
                                    // below sea level and free of rock, mines and reservations.
                                    isGood = true;

                                    foreach (BuildingBaseOffset offset in info.baseOffsets) {
                                        // Offsets are rotated by the facing's rotation value, so
                                        // one footprint serves every facing.
                                        FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset.coord, direction.ToRotationInt());
                                        FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                        if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height) {
                                            isGood = false;
                                            break;
                                        }

                                        TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                        if (oTileData.occupiers != null) {
                                            isGood = false;
                                            break;
                                        }

                                        if (oTileData.hasMountainMine) {
                                            isGood = false;
                                            break;
                                        }

                                        if (oTileData.IsBelowSeaLevel()) {
                                            isGood = false;
                                            break;
                                        }
                                    }

                                    foreach (FloorIntVector2 offset in checkedClear) {
                                        FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset, direction.ToRotationInt());
                                        FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                        if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height) {
                                            isGood = false;
                                            break;
                                        }

                                        TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                        if (oTileData.IsBelowSeaLevel()) {
                                            isGood = false;
                                            break;
                                        }

                                        if (oTileData.hasRock) {
                                            isGood = false;
                                            break;
                                        }

                                        if (oTileData.hasMountainMine) {
                                            isGood = false;
                                            break;
                                        }

                                        if (oTileData.isFreeReserved) {
                                            isGood = false;
                                            break;
                                        }
                                    }

                                    if (isGood) {
                                        // The mine occupier goes on the candidate tile with its
                                        // facing and resource; every footprint tile then gets a
                                        // sub-occupier and hasMountainMine, which later mines'
                                        // checks reject.
                                        checkTileData.AddOccupier(new TerrainGenOccupierMountainMine() {
                                            naturalResourceTypeId = kvp.Key,
                                            coord = checkTileData.coord,
                                            rotation = direction,
                                            color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                        });

                                        foreach (BuildingBaseOffset baseOffset in info.baseOffsets) {
                                            FloorIntVector2 rOffset = FloorIntVector2.Rotate(baseOffset.coord, direction.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                            TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                            oTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            oTileData.hasMountainMine = true;
                                        }

                                        // Reserving the clear area makes later mines reject any
                                        // clear area that overlaps this one.
                                        foreach (FloorIntVector2 offset in checkedClear) {
                                            FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset, direction.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                            if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height) {
                                                TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                                oTileData.isFreeReserved = true;
                                            }
                                        }

                                        // One mine placed; the entrance and clear-area steps below
                                        // still run before the loops are left.
                                        amountLeft--;

                                        // Each in-bounds entrance tile loses its occupiers and
                                        // gets a rock flora, and AddShaftMine is called once per
                                        // such tile, so one mine can make up to six calls for its
                                        // resource.
                                        foreach (FloorIntVector2 offset in mineEntrance) {
                                            FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset, direction.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                            if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height) {
                                                TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                                oTileData.occupiers = null;

                                                oTileData.AddOccupier(new TerrainGenOccupierFlora() {
                                                    floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,
                                                    offsetZ = UnityEngine.Random.Range(-20f, -30f),
                                                    subRotation = UnityEngine.Random.Range(0f, 360f),
                                                    color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)
                                                });

                                                landMass.AddShaftMine(kvp.Key);
                                            }
                                        }

                                        // Clears whatever sat in the clear area; these offsets
                                        // passed the bounds check during validation, so none is
                                        // repeated here.
                                        foreach (FloorIntVector2 offset in checkedClear) {
                                            FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset, direction.ToRotationInt());
                                            FloorIntVector2 oCoord = checkTileData.coord + rOffset;

                                            TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                            oTileData.occupiers = null;
                                        }

                                        // Leaves the z loop; the isGood tests then leave the x
                                        // loop and the try loop.
                                        break;
                                    }
                                }

                                if (isGood) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Resources

        #region Trees

        // Running tree total across all masses; it varies the seed of each tree's colour.
        int totalTreeCount = 0;

        foreach (TerrainGenLandMass landMass in landMasses) {
            // Only masses with more than 50 playable tiles get trees. The target is a share of
            // playable tiles by biome, half for Snow, a tenth for Desert and three tenths for
            // Default, so 400 playable tiles in Default aim for 120 trees; other biomes get 0.
            if (landMass.playableTiles.Count > 50) {
                int treeCount = 0;

                switch (settings.biomeType) {
                    case BiomeId.Snow:
                        treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                        break;

                    case BiomeId.Desert:
                        treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                        break;

                    case BiomeId.Default:
                        treeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                        break;
                }

                int tileCount = landMass.playableTiles.Count;

                // Up to 100 clusters per mass; the target is checked only between clusters, so the
                // last cluster can overshoot it.
                for (int safety = 100; treeCount > 0 && safety-- > 0;) {
                    TerrainGenTileData tileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];

                    // A cluster is centred only on an unoccupied tile; an occupied pick still uses
                    // one of the 100 attempts.
                    if (tileData.occupiers == null || tileData.occupiers.Count == 0) {
                        // Minimum height for trees in this cluster, 91..94; masses under 300
                        // playable tiles always use 94, which keeps their trees higher up.
                        int seed = UnityEngine.Random.Range(91, 95);

                        if (tileCount < 300) {
                            seed = 94;
                        }

                        // size sets the cluster's extent and chance the noise cutoff, where a
                        // larger cutoff lets more tiles through; Desert clusters are small with
                        // high cutoffs, Snow clusters the widest.
                        int size = 0;
                        float chance = 0;

                        switch (settings.biomeType) {
                            case BiomeId.Snow:
                                size = UnityEngine.Random.Range(8, 30);
                                chance = UnityEngine.Random.Range(0f, 0.6f);
                                break;

                            case BiomeId.Desert:
                                size = UnityEngine.Random.Range(4, 8);
                                chance = UnityEngine.Random.Range(0.4f, 0.9f);
                                break;

                            default:
                                size = UnityEngine.Random.Range(6, 24);
                                chance = UnityEngine.Random.Range(0f, 0.8f);
                                break;
                        }

                        // Species is drawn once per cluster: cypress, or fir with probability 0.4;
                        // the biome switch below can replace it.
                        FloraID floraID = FloraID.CYPRESS_TREE;

                        if (UnityEngine.Random.Range(0f, 1f) < 0.4f) {
                            floraID = FloraID.FIR_TREE;
                        }

                        // Scans a square of side 2 × size + 1 but keeps only tiles closer than
                        // size / 2 to the centre, so a cluster with size 10 covers tiles less than
                        // 5 away.
                        for (int x = -size; x <= size; x++) {
                            for (int z = -size; z <= size; z++) {
                                FloorIntVector2 coord = new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + z);

                                if (FloorIntVector2.Distance(tileData.coord, new FloorIntVector2(tileData.coord.x + x, tileData.coord.y + z)) >= size / 2f) {
                                    continue;
                                }

                                if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height) {
                                    TerrainGenTileData checkData = tileDatas[coord.x, coord.y];

                                    if (checkData.IsBelowSeaLevel()) {
                                        continue;
                                    }

                                    if (checkData.IsAllAboveHeight(seed) == false) {
                                        continue;
                                    }

                                    if (checkData.IsAllAboveHeight(115)) {
                                        continue;
                                    }

                                    if (checkData.hasRock) {
                                        continue;
                                    }

                                    // Noise with a wavelength of 6 tiles picks which tiles get a
                                    // tree, only where it is at most chance; adding the attempt
                                    // counter safety shifts the sample per cluster so clusters do
                                    // not repeat one pattern.
                                    float xF = (seedVary % 8888 + coord.x + safety) / (perlinLarge * 0.2f);
                                    float zF = (seedVary % 8888 + coord.y + safety) / (perlinLarge * 0.2f);

                                    if (Mathf.PerlinNoise(xF, zF) > chance) {
                                        continue;
                                    }

                                    // floraID is not reset per tile: in the Default biome, once a
                                    // tile not all above seaLevel + 4, or a mass under 160
                                    // playable tiles, switches it to palm, the rest of the cluster
                                    // stays palm.
                                    switch (settings.biomeType) {
                                        case BiomeId.Snow:
                                            floraID = FloraID.FIR_TREE;

                                            break;

                                        case BiomeId.Desert:
                                            floraID = FloraID.PALM_TREE;

                                            break;

                                        default:
                                            if (!checkData.IsAllAboveHeight(FloorData.seaLevel + 4) || tileCount < 160) {
                                                floraID = FloraID.PALM_TREE;
                                            }

                                            break;
                                    }

                                    // Each placed tree lowers the mass target, raises the global
                                    // count that seeds the colour, and raises landMass.treeCount,
                                    // which the player start requires to be at least 20.
                                    treeCount--;
                                    totalTreeCount++;

                                    landMass.treeCount++;

                                    checkData.AddOccupier(new TerrainGenOccupierFlora() {
                                        floraTypeId = floraID,
                                        scale = UnityEngine.Random.Range(0.8f, 1.4f),
                                        subRotation = UnityEngine.Random.Range(0, 360),
                                        offsetX = UnityEngine.Random.Range(-0.4f, 0.4f),
                                        offsetY = UnityEngine.Random.Range(-0.4f, 0.4f),
                                        color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seedVary + totalTreeCount)
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Trees

        #region Player Start

        // Footprint offsets of the start marker, rotated by the chosen facing below.
        List<BuildingBaseOffset> playerStartOffsets = UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets;

        // Players are rebuilt here; the loop places a single player with id 0.
        settings.players.Clear();

        for (int i = 0; i < 1; i++) {
            // Up to 200 attempts to find a start; each picks a mass and one playable tile and
            // tries each facing in FloorIntVector2.directions around it.
            int loopSafety2 = 200;

            TerrainGenPlayerData playerData = null;

            while (playerData == null && loopSafety2-- > 0) {
                TerrainGenLandMass landMass = null;

                // Keeps drawing masses until one has at least 100 land tiles, at least 20 trees
                // and at least 50 stone in naturalResourceDict.
                do {
                    landMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count - 1)];
                } while (landMass.landTiles.Count < 100 ||
                         landMass.treeCount < 20 ||
                         landMass.naturalResourceDict == null ||
                         landMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) == false ||
                         landMass.naturalResourceDict[NaturalResourceID.STONE] < 50);

                if (landMass != null) {
                    // coord is the marker's pivot; rCoord, its neighbour in the facing direction,
                    // must be in bounds, dry and free of rock, and becomes the stored start
                    // position.
                    FloorIntVector2 coord = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count - 1)].coord;

                    foreach (FloorIntVector2 dir in FloorIntVector2.directions) {
                        bool isGood = true;

                        FloorIntVector2 rCoord = coord + dir;

                        if (rCoord.x < 0 || rCoord.y < 0 || rCoord.x >= width || rCoord.y >= height) {
                            isGood = false;
                        }

                        if (isGood) {
                            TerrainGenTileData tileData = tileDatas[rCoord.x, rCoord.y];

                            if (tileData.IsBelowSeaLevel()) {
                                isGood = false;
                            }

                            if (tileData.hasRock) {
                                isGood = false;
                            }
                        }

                        if (isGood) {
                            // Every rotated footprint tile must be in bounds, not below sea level,
                            // free of rock and not pass IsAllAboveHeight(116); that last test
                            // marks failure without breaking, so later offsets are still checked.
                            foreach (BuildingBaseOffset offset in playerStartOffsets) {
                                FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset.coord, dir.ToRotationInt());
                                FloorIntVector2 oCoord = coord + rOffset;

                                if (oCoord.x < 0 || oCoord.y < 0 || oCoord.x >= width || oCoord.y >= height) {
                                    isGood = false;
                                    break;
                                }

                                TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                if (oTileData.IsAllAboveHeight(116)) {
                                    isGood = false;
                                }

                                if (oTileData.IsBelowSeaLevel()) {
                                    isGood = false;
                                    break;
                                }

                                if (oTileData.hasRock) {
                                    isGood = false;
                                    break;
                                }
                            }
                        }

                        // Requires at least one stone surface group centred within 25 tiles of
                        // rCoord, so the start has stone nearby.
                        if (isGood) {
                            bool found = false;

                            foreach (TerrainGenSurfaceNaturalResourceGroup group in landMass.surfaceNaturalResourceGroupDict[NaturalResourceID.STONE]) {
                                if (FloorIntVector2.Distance(rCoord, group.centreCoord) < 25f) {
                                    found = true;
                                    break;
                                }
                            }

                            if (found == false) {
                                isGood = false;
                            }
                        }

                        // No stone may sit under or right beside the marker: a footprint tile or
                        // any tile in the 3x3 around it whose first occupier is a stone resource
                        // rejects this facing.
                        if (isGood) {
                            foreach (BuildingBaseOffset offset in playerStartOffsets) {
                                for (int x = -1; x <= 1; x++) {
                                    for (int z = -1; z <= 1; z++) {
                                        FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset.coord, dir.ToRotationInt());
                                        FloorIntVector2 oCoord = coord + rOffset + new FloorIntVector2(x, z);

                                        if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height) {
                                            TerrainGenTileData oTileData = tileDatas[oCoord.x, oCoord.y];

                                            if (oTileData.occupiers != null && oTileData.occupiers.Count > 0 &&
                                                oTileData.occupiers[0] is TerrainGenOccupierNaturalResource && ((TerrainGenOccupierNaturalResource) oTileData.occupiers[0]).naturalResourceTypeId == NaturalResourceID.STONE) {
                                                isGood = false;

                                                break;
                                            }
                                        }
                                    }

                                    if (isGood == false) {
                                        break;
                                    }
                                }

                                if (isGood == false) {
                                    break;
                                }
                            }
                        }

                        // Accepted: occupiers are cleared within 2 tiles of every footprint tile
                        // and in the 7 by 7 square around coord, so nothing from earlier passes is
                        // left on the start area.
                        if (isGood) {
                            foreach (BuildingBaseOffset offset in playerStartOffsets) {
                                for (int x = -2; x <= 2; x++) {
                                    for (int z = -2; z <= 2; z++) {
                                        FloorIntVector2 rOffset = FloorIntVector2.Rotate(offset.coord, dir.ToRotationInt());
                                        FloorIntVector2 oCoord = coord + rOffset + new FloorIntVector2(x, z);

                                        if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height) {
                                            tileDatas[oCoord.x, oCoord.y].ClearOccupiers();
                                        }
                                    }
                                }
                            }

                            int radiusX = 3;
                            int radiusZ = 3;

                            for (int x = -radiusX; x <= radiusX; x++) {
                                for (int z = -radiusZ; z <= radiusZ; z++) {
                                    FloorIntVector2 oCoord = coord + new FloorIntVector2(x, z);

                                    if (oCoord.x >= 0 && oCoord.y >= 0 && oCoord.x < width && oCoord.y < height) {
                                        tileDatas[oCoord.x, oCoord.y].ClearOccupiers();
                                    }
                                }
                            }

                            // Stores rCoord, not coord, with the facing; the break ends the
                            // direction loop, and the non-null playerData ends the attempt loop.
                            playerData = new TerrainGenPlayerData() {
                                playerId = i,
                                coord = rCoord,
                                rotation = dir
                            };

                            break;
                        }
                    }
                }

                if (playerData != null) {
                    settings.players.Add(playerData);
                }
            }

            // Only logged; generation goes on without a player start.
            if (playerData == null) {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }

        #endregion Player Start

        #region Assign Tiles

        // Copies the planned corner heights onto each real tile's land layer; the extra row and
        // column of tileDatas are not copied.
        for (int x = 0; x < width; x++) {
            for (int z = 0; z < height; z++) {
                FloorTile tile = tiles[x, z];

                tile.OnGameGeneration();

                FloorTileLayer layer = tile.landLayer;

                layer.SetTileHeight(tileDatas[x, z].heightData);

                layer.ConfirmUpperHeights(true);
            }
        }

        #endregion Assign Tiles

        #region Biomes

        // Height boundaries are rebuilt per biome, each list added in ascending height from 0; the
        // Default grass boundary at seaLevel + 4 matches the height below which the tree pass uses
        // palms.
        floorData.layerHeightBoundaries.Clear();

        switch (settings.biomeType) {
            case BiomeId.Default:
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = TerrainTileBorderType.AVERAGE,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = TerrainTileBorderType.AVERAGE,
                    height = 4 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = TerrainTileBorderType.AVERAGE,
                    height = 16 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 18 + 5
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 70
                });

                break;

            // Snow appears twice in this list, at seaLevel + 9 and again above Rock at seaLevel +
            // 50.
            case BiomeId.Snow:
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Grass,
                    terrainTileBorderType = TerrainTileBorderType.AVERAGE,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 9
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Rock,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 18 + 5
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Snow,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 50
                });

                break;

            // Desert stops at seaLevel + 23 with no boundary above it.
            case BiomeId.Desert:
                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Sand,
                    terrainTileBorderType = TerrainTileBorderType.AVERAGE,
                    height = 0
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Desert2,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = 4 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Meadow,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = 13 + FloorData.seaLevel
                });

                floorData.layerHeightBoundaries.Add(new TerrainHeightBoundary {
                    terrainId = TerrainId.Desert3,
                    terrainTileBorderType = TerrainTileBorderType.ROCK,
                    height = FloorData.seaLevel + 18 + 5
                });

                break;
        }

        #endregion Biomes
    }

    /// <summary>
    /// Turns the occupiers planned by Generate into game objects; it reads the tileDatas field, so
    /// it must run on the same instance after Generate. Each real tile's occupiers are handled by
    /// type, then the land layer's current heights are recorded with SetOriginalHeights.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings) {
        int width = floorData.width;
        int height = floorData.height;

        FloorTile[,] tiles = floorData.tiles;

        for (int x = 0; x < width; x++) {
            for (int z = 0; z < height; z++) {
                FloorTileLayer layer = tiles[x, z].landLayer;

                // Null when the passes left the tile empty.
                List<TerrainGenOccupier> occupiers = tileDatas[x, z].occupiers;

                if (occupiers != null) {
                    foreach (TerrainGenOccupier occupier in occupiers) {
                        switch (occupier.typeId) {
                            case EntityInfo.Type.NATURAL_RESOURCE: {
                                TerrainGenOccupierNaturalResource nrOccupier = occupier as TerrainGenOccupierNaturalResource;

                                // Creates the resource and sets its amount; the land tiles around
                                // the resource tile are then reshaped to meet it.
                                NaturalResource nr = Game.instance.CreateNaturalResource(nrOccupier.naturalResourceTypeId, layer);

                                nr.AdjustAmount(nrOccupier.amount);

                                // Pooled list from ReusableData, handed back by Release once the
                                // neighbours are adjusted.
                                List<FloorTileLayer> landNeighbours = ReusableData.GetLayerList();

                                nr.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(landNeighbours);

                                foreach (FloorTileLayer neighbour in landNeighbours) {
                                    // Corner indices are looked up in both directions: the
                                    // neighbour's two corners on the shared edge (indices) take
                                    // heights from the resource tile's corners on that edge
                                    // (neighbourHeightIndex), paired crosswise so index 0 takes
                                    // the other side's index 1 and index 1 takes index 0.
                                    int[] neighbourHeightIndex = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbour.coord - nr.occupierData.mainBaseLayer.coord);
                                    int[] indices = FloorIntVector2.GetEntranceCornerIndicesFromDirection(nr.occupierData.mainBaseLayer.coord - neighbour.coord);

                                    neighbour.SetCoreCornerHeight(indices[0], nr.occupierData.mainBaseLayer.upperHeightData[neighbourHeightIndex[1]], true, false);
                                    neighbour.SetCoreCornerHeight(indices[1], nr.occupierData.mainBaseLayer.upperHeightData[neighbourHeightIndex[0]], true, false);
                                }

                                ReusableData.Release(landNeighbours);
                            }
                            break;

                            case EntityInfo.Type.FLORA: {
                                // Mine occupiers are flora-typed too, so they are tested first; a
                                // mine is created only where IsValidFloraPosition succeeds, with
                                // its stored facing and a fixed z offset of -3, and is then given
                                // its resource.
                                if (occupier is TerrainGenOccupierMountainMine) {
                                    TerrainGenOccupierMountainMine mmOccupier = occupier as TerrainGenOccupierMountainMine;

                                    FloorIntVector2 rotation = mmOccupier.rotation;

                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, layer, rotation).isSuccess) {
                                        MountainNaturalResourceMine mountainMine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, layer, rotation, new Vector3(0, 0, -3), 0, 1, mmOccupier.color, 1f) as
                                            MountainNaturalResourceMine;

                                        mountainMine.SetNaturalResource(mmOccupier.naturalResourceTypeId);
                                    }
                                } else {
                                    // Plain flora uses the default rotation with its stored
                                    // offsets, spin, scale and colour; at an invalid position it
                                    // is not created.
                                    if (occupier is TerrainGenOccupierFlora) {
                                        TerrainGenOccupierFlora floraOccupier = occupier as TerrainGenOccupierFlora;

                                        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

                                        if (Game.instance.IsValidFloraPosition(null, floraOccupier.floraTypeId, layer, rotation).isSuccess) {
                                            Game.instance.CreateFlora(floraOccupier.floraTypeId, layer, rotation,
                                                new Vector3(floraOccupier.offsetX, floraOccupier.offsetY, floraOccupier.offsetZ),
                                                floraOccupier.subRotation, floraOccupier.scale, floraOccupier.color);
                                        }
                                    }
                                }
                            }
                            break;

                            case EntityInfo.Type.WATER_CONTENT: {
                                // The content id is fixed to ROCK_FISH here and placed on the
                                // tile's top water layer.
                                Game.instance.CreateWaterContent(WaterContentID.ROCK_FISH, tiles[x, z].GetTopWaterLayer());
                            }
                            break;
                        }
                    }
                }

                // Runs for every tile, with or without occupiers, after that tile's entities are
                // created.
                layer.SetOriginalHeights();
            }
        }
    }

    /// <summary>
    /// Flood-fills tiles into land masses and recounts playable and water tiles. count 0 leaves
    /// landMassId as it is; any other value first resets every scanned tile's id so the fill runs
    /// anew. Ids count up from 1, leaving 0 to mean unassigned.
    /// </summary>
    private void CalculateLandMasses(int count) {
        landMasses.Clear();
        landMassIdDict.Clear();

        currentLandMassId = 0;

        totalWaterTiles = 0;
        totalPlayableTiles = 0;

        if (count > 0) {
            for (int x = 1; x < width; x++) {
                for (int z = 0; z < height; z++) {
                    tileDatas[x, z].landMassId = 0;
                }
            }
        }

        // Scans columns 1 to width - 1 and rows 0 to height - 1.
        for (int x = 1; x < width; x++) {
            for (int z = 0; z < height; z++) {
                TerrainGenTileData tileData = tileDatas[x, z];

                // ProcessLowHeight runs before the sea level tests on every scanned tile.
                tileData.ProcessLowHeight();

                // The first dry tile with no mass seeds a new one and the pathfinder fill extends
                // it through connected tiles; tiles already reached by a fill carry a non-zero id
                // and are skipped here.
                if (tileData.landMassId == 0) {
                    if (!tileData.IsBelowSeaLevel()) {
                        currentLandMassId++;

                        TerrainGenLandMass landMass = new TerrainGenLandMass {
                            id = currentLandMassId
                        };

                        landMass.AddTile(tileData);

                        FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, landMass);

                        totalPlayableTiles += landMass.playableTiles.Count;

                        landMasses.Add(landMass);
                        landMassIdDict[landMass.id] = landMass;
                    }
                }

                // Counted for every scanned tile, whether or not it belongs to a mass; this total
                // feeds percentWater.
                if (tileData.IsFullyBelowSeaLevel()) {
                    totalWaterTiles++;
                }
            }
        }
    }

    /// <summary>
    /// Processes land groups on each mass only for Little or Some water and does nothing for other
    /// settings; it always returns true.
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
    /// Rebuilt by each CalculateLandMasses call in scan order; the dictionary maps the same masses
    /// by id.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();

    /// <summary>
    /// Filled twice in Generate: first with surface resource amounts, then overwritten with
    /// mountain mine counts.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    private Dictionary<NaturalResourceID, int> naturalResourceMountainMineAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

    private List<TerrainGenHeadquarterPos> headquarterPositions = new List<TerrainGenHeadquarterPos>();

    private List<FloorIntVector2> allDirs = new List<FloorIntVector2>();
    private List<FloorIntVector2> useDirs = new List<FloorIntVector2>();

    /// <summary>
    /// Indexed [x, z] and sized (width + 1) by (height + 1).
    /// </summary>
    private TerrainGenTileData[,] tileDatas;

    /// <summary>
    /// Sum of playableTiles counts over all masses; the range for weighted mass selection in the
    /// resource pass.
    /// </summary>
    private int totalPlayableTiles;
    private int totalWaterTiles;

    /// <summary>
    /// Rock colour range chosen by biome, used for rocks, mountain flora and mine colours.
    /// </summary>
    private ColourRange currentColourRange;
    /// <summary>
    /// Last land mass id handed out; reset to 0 by each CalculateLandMasses call.
    /// </summary>
    private int currentLandMassId;

    /// <summary>
    /// Map size in tiles, copied from floorData by Generate.
    /// </summary>
    private int width;
    private int height;

    private MapGenerationSettings settings;

    /// <summary>
    /// Reseeded per land mass in the fish pass.
    /// </summary>
    private XXHash xxHash;

    public void PostGenerate(Game game) {
    }
}
