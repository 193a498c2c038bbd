/*
 * Builds a procedural map for a FloorData grid. Three layers of Perlin noise set corner heights,
 * flood fills split the tiles into land and water masses, and then rocks, fish shoals, deep-sea
 * water content, surface resource groups, mountain shaft mines, tree clusters, runestones and
 * player HQ sites are planned as occupiers on a TerrainGenTileData grid. Generate runs these steps
 * in a fixed order and ends by copying heights to the floor tiles; GenerateEntities, called later
 * on the same instance, turns the planned occupiers into game entities. Every step shares the
 * tileDatas grid, the mass lists and the global UnityEngine.Random stream seeded from
 * settings.seed, so a seed gives the same map only while the order and number of random calls stay
 * the same.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGen17 : TerrainGen
{
    /// <summary>
    /// Grid of corner heights, one entry larger than the floor in each direction. Each vertex
    /// height is written into up to four neighbouring entries, so corners shared by adjacent tiles
    /// always match. ConfirmHeights copies only the first width by height entries to floor tiles.
    /// The extra row and column give the vertices at x = width and y = height an entry to live in.
    /// </summary>
    private TerrainGenTileData[,] tileDatas;
    /// <summary>
    /// Rebuilt from scratch by each CalculateLandMasses pass. The list order is the scan order of
    /// each mass's first tile, and the weighted pick in GenerateNaturalResources walks running sums
    /// in that order.
    /// </summary>
    private List<TerrainGenLandMass> landMasses = new List<TerrainGenLandMass>();
    private Dictionary<int, TerrainGenLandMass> landMassIdDict = new Dictionary<int, TerrainGenLandMass>();
    /// <summary>
    /// Playable tiles collected during the land-mass passes. Runestones sample from it directly, so
    /// each stone's site is drawn from this list rather than from a chosen land mass.
    /// </summary>
    private List<TerrainGenTileData> allPlayableTiles = new List<TerrainGenTileData>();
    /// <summary>
    /// Sum of the playableTiles counts of the current land masses. It is the exclusive upper bound
    /// of the weighted land-mass pick, and it scales the runestone counts.
    /// </summary>
    private int totalPlayableTiles;
    /// <summary>
    /// Sum of the tiles in every water mass. DecorateTerrainAndGenerateFish turns it into a water
    /// ratio, and GenerateSeaFishingLocations returns early when it is zero.
    /// </summary>
    private int totalWaterTiles;
    private List<TerrainGenWaterMass> waterMasses = new List<TerrainGenWaterMass>();
    private Dictionary<int, TerrainGenWaterMass> waterMassIdDict = new Dictionary<int, TerrainGenWaterMass>();
    /// <summary>
    /// Per-resource amount. It first holds the surface total to be placed in groups. The second
    /// half of GenerateNaturalResources overwrites the same keys with shaft-mine counts, and
    /// GenerateStartingLocations reads the STONE entry after that overwrite.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceAmountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Surface total multiplier per resource, copied from the active spec. Resources the spec omits
    /// use 1.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Extra shafts added to the upper bound of the random shaft count. Only STONE and COAL are
    /// given an entry, each 1.
    /// </summary>
    private Dictionary<NaturalResourceID, int> naturalResourceExtraMountainMineCountDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Scale applied to the random 20 to 79 size of each surface group. It is filled with 1 for any
    /// resource the spec omits, so the later indexer lookup always finds its key.
    /// </summary>
    private Dictionary<NaturalResourceID, float> naturalResourceSurfaceDensityMultiplierDict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Rock colour range chosen from the biome in Generate. Every rock and mine colour drawn later
    /// comes from it.
    /// </summary>
    private ColourRange currentColourRange;
    /// <summary>
    /// Counter that hands out land-mass ids. Ids start at 1, so a landMassId of 0 on a tile means
    /// the tile has not been reached yet.
    /// </summary>
    private int currentLandMassId;
    /// <summary>
    /// Not reset by CalculateLandMasses, so water-mass ids from the second pass continue on from
    /// those of the first.
    /// </summary>
    private int currentWaterMassId;
    private Game.Mode gameMode;
    private int width;
    private int height;
    private FloorTile[,] floorTiles;
    private MapGenerationSettings settings;
    private int seed;
    private XXHash xxHash;
    /// <summary>
    /// Divisor applied to tile coordinates before Perlin sampling: 30 means one noise unit spans 30
    /// tiles. The other noise uses scale it by 2.5, 0.4 and 0.2 to get broader or finer features.
    /// </summary>
    private double perlinScaleFactor = 30;

    /// <summary>
    /// Entry point for one map. It stores the inputs in fields, seeds both random streams, and
    /// prepares the layer boundaries, the rock height band and the rock colours. It then runs each
    /// generation step in order and ends by writing heights to the floor tiles.
    /// </summary>
    public void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode)
    {
        this.settings = settings;
        width = floorData.width;
        height = floorData.height;
        this.gameMode = gameMode;
        floorTiles = floorData.tiles;
        seed = settings.seed;
        // Seeding the shared Unity generator makes every later UnityEngine.Random call repeat for
        // the same seed. Adding or removing a random call anywhere below changes every result
        // drawn after it.
        UnityEngine.Random.InitState(seed);
        // Separate hash generator. It is reseeded per land mass when shoals are laid out, so those
        // first stretch lengths do not depend on how many global random draws came before.
        xxHash = new XXHash(settings.seed);

        // Cleared first so that a second Generate on the same FloorData does not keep boundaries
        // from an earlier biome.
        floorData.layerHeightBoundaries.Clear();
        var layerBiomeData =
            Game.instance.codex.terrainInfo.biomes.Find(_biome => _biome.biomeId == settings.biomeType);
        if (layerBiomeData != null)
        {
            foreach (var tempHeightBoundary in layerBiomeData.terrainHeightBoundaries)
            {
                var terrainHeightBoundary = tempHeightBoundary;
                // Boundaries flagged addSeaHeight are given relative to sea level. Adding
                // FloorData.seaLevel makes them absolute, so a height of 10 becomes seaLevel + 10.
                if (terrainHeightBoundary.addSeaHeight) terrainHeightBoundary.height += FloorData.seaLevel;
                floorData.layerHeightBoundaries.Add(terrainHeightBoundary);
            }
        }

        // The first rock height band sets the mountain range on TerrainGenTileData. The range is
        // set through the type name, so it applies to every tile data until it is set again. With
        // no bands the range falls back to 23 to 28.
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

        // One extra column and row, because the noise pass writes heights per vertex and a width
        // by height tile grid has width + 1 by height + 1 vertices.
        tileDatas = new TerrainGenTileData[width + 1, height + 1];

        // Biomes other than Desert and Snow use the same rock range as Default.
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

        // The order matters. Shore and mountain rocks set hasRock, which the resource, mine, tree
        // and HQ checks read. HQ selection needs each land mass's tree count and stone groups, and
        // it clears occupiers around each site, so it comes after all placement steps. Heights are
        // pushed to the floor only at the end.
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
    /// Fills tileDatas with corner heights taken from three Perlin layers and remaps the land
    /// heights. It then splits the grid into land and water masses in two passes, with an optional
    /// land-group step between them.
    /// </summary>
    private void GenerateTerrain()
    {
        // Defaults used when the active spec has no entry for the chosen water amount. A spec
        // entry replaces both values: baseHeight shifts every vertex, and heightRange scales all
        // three noise layers.
        var baseHeight = 100;
        float heightFactor = 70;
        if (CoreManager.instance.activeMapGenerationSpec?.waterAmountTypeHeightDict != null && CoreManager.instance.activeMapGenerationSpec.waterAmountTypeHeightDict.TryGetValue(settings.waterAmountType, out var waterAmountTypeSpec))
        {
            baseHeight = waterAmountTypeSpec.baseHeight;
            heightFactor = waterAmountTypeSpec.heightRange;
        }
        Debug.LogFormat("baseHeight: {0}", baseHeight);
        Debug.LogFormat("heightFactor: {0}", heightFactor);

        // Creates every entry with four corner slots before the noise pass writes into them.
        // Entries in the last row or column keep some corners that no vertex writes, because no
        // vertex lies beyond them.
        for (var x = 0; x < width + 1; x++)
        {
            for (var y = 0; y < height + 1; y++)
            {
                tileDatas[x, y] = new TerrainGenTileData { coord = new FloorIntVector2(x, y), heightData = new int[4] };
            }
        }

        for (var x = 0; x < width + 1; x++)
        {
            for (var y = 0; y < height + 1; y++)
            {
                // First layer: coordinates are offset by seed % 10000, divided by 30 and scaled to
                // roughly 0..heightFactor. For seed 12345 and x = 5 the sample x is (2345 + 5) /
                // 30 ≈ 78.3. The three layers use different seed moduli (10000, 11111, 9999), so
                // each samples a different part of the noise field.
                var perlinX = (seed % 10000 + x) / perlinScaleFactor;
                var perlinY = (seed % 10000 + y) / perlinScaleFactor;
                var heightX = Mathf.FloorToInt(Mathf.PerlinNoise((float)perlinX, (float)perlinY) * heightFactor);
                // Second layer: features 2.5 times broader. Subtracting 0.5 centres it on zero, so
                // it spans about ±heightFactor.
                var perlinX2 = (seed % 11111 + x) / (perlinScaleFactor * 2.5d);
                var perlinY2 = (seed % 11111 + y) / (perlinScaleFactor * 2.5d);
                var heightX2 = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinX2, (float)perlinY2) - 0.5f) * (heightFactor * 2));
                // Third layer: finer detail at 12 tiles per noise unit, centred on zero and
                // spanning about ±0.3 × heightFactor.
                var perlinX3 = (seed % 9999 + x) / (perlinScaleFactor * 0.4f);
                var perlinY3 = (seed % 9999 + y) / (perlinScaleFactor * 0.4f);
                var heightX3Adjusted = Mathf.FloorToInt((Mathf.PerlinNoise((float)perlinX3, (float)perlinY3) - .5f) * (heightFactor * .6f));

                // Sum of the base and the three layers. With the defaults 100 and 70, it can lie
                // roughly between 9 and 261 before remapping.
                var height = baseHeight + heightX + heightX3Adjusted + heightX2;

                var seaLevel = FloorData.seaLevel;
                var maxFinalHeight = 130;
                var relevantHeightRange = 60;
                // Heights above sea level are stretched so that a rise of 60 above sea level maps
                // to 130. For example, a height 30 above sea level becomes seaLevel + (130 −
                // seaLevel) × 0.5. Heights at or below sea level pass through unchanged.
                if (height > seaLevel)
                {
                    var mul = (height - seaLevel) / (float)relevantHeightRange;
                    height = Mathf.FloorToInt(seaLevel + (maxFinalHeight - seaLevel) * mul);
                }
                // Above 115 the excess is multiplied by four, which makes peaks steep: 120 becomes
                // 120 + (5 × 3) = 135.
                if (height > 115)
                {
                    height = height + Mathf.FloorToInt((height - 115) * 3);
                }

                // Vertex (x, y) is corner 2 of tile (x, y), corner 3 of tile (x − 1, y), corner 0
                // of tile (x, y − 1) and corner 1 of tile (x − 1, y − 1). Seen from a tile, corner
                // 2 is its own vertex, 3 is at x + 1, 0 is at y + 1 and 1 is at both. The guards
                // skip neighbours that would fall off the low edges of the grid.
                tileDatas[x, y].heightData[2] = height;
                if (x >= 1)
                {
                    tileDatas[x - 1, y].heightData[3] = height;
                }

                if (y >= 1)
                {
                    tileDatas[x, y - 1].heightData[0] = height;
                }

                if (x >= 1 && y >= 1)
                {
                    tileDatas[x - 1, y - 1].heightData[1] = height;
                }
            }
        }

        // The first pass labels masses on the raw heights. The land-group step then gets the grid,
        // and the second pass, called with 1, resets the ids and labels again so that the masses
        // match the grid as it stands.
        CalculateLandMasses(0);
        ProcessLandMassLandGroups();
        CalculateLandMasses(1);

        // ProcessLowHeight runs once more over the scanned range, columns 1 to width − 1 and rows
        // 0 to height − 1, after the final labelling and before each mass is finalised.
        for (var x = 1; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                tileDatas[x, y].ProcessLowHeight();
            }
        }

        // Finalise runs only on the masses from the last pass. Those from the first pass were
        // dropped by the Clear in CalculateLandMasses.
        foreach (var landMass in landMasses)
        {
            landMass.Finalise();
        }
    }

    /// <summary>
    /// For each land mass, walks the shore tiles in alternating stretches. Land stretches get tall
    /// rocks, and water stretches may get rock-fish shoals drawn by FloorTileLayerPathfinder.
    /// Afterwards every mountain tile of the mass gets a rock as well.
    /// </summary>
    private void DecorateTerrainAndGenerateFish()
    {
        // Share of the map that is water, used to scale shoal amounts: the more of the map is
        // water, the less fish each shore tile yields. It depends on totalWaterTiles from the
        // final labelling pass.
        var totalWaterRatio = (float)totalWaterTiles / (width * height);

        // Starts from a new default spec, which is replaced when the active spec has an entry for
        // the chosen fish amount, so its fields can always be read.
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
            // Only masses whose shore is longer than shoreLimit get shore rocks and shoals.
            // Smaller masses still get their mountain rocks below.
            if (landMass.shoreTiles.Count > fishAmountTypeSpec.shoreLimit)
            {
                // Shoal count, used to scale stretch lengths and clamped to 1..5. For example, 300
                // shore tiles with a multiplier of 0.01 give 3.
                var shoalsCount = Mathf.RoundToInt(landMass.shoreTiles.Count * fishAmountTypeSpec.shoreTileMultiplier);
                if (shoalsCount > 5)
                {
                    shoalsCount = 5;
                }

                if (shoalsCount < 1)
                {
                    shoalsCount = 1;
                }

                // Base fish amount, multiplied by the whole-number factor floor(shore tiles / (80
                // × water ratio)). With 400 shore tiles and a ratio of 0.5 the factor is floor(400
                // / 40) = 10, so a base of 3 becomes 30. The total goes to the fish drawer by ref,
                // and new shoals are sized only while it stays above zero.
                var shoalAmount = UnityEngine.Random.Range(fishAmountTypeSpec.fishAllocationMinAmount, fishAmountTypeSpec.fishAllocationMaxAmount);
                shoalAmount = Mathf.FloorToInt(shoalAmount * Mathf.FloorToInt(landMass.shoreTiles.Count / (80f * totalWaterRatio)));

                // Seeding with seed plus the mass id gives each mass its own first stretch length,
                // independent of earlier global draws.
                xxHash.SetSeed(seed + landMass.id);
                // Length of the first stretch, between 20 and 30 shore tiles per shoal. The walk
                // starts in the land phase, so this first stretch gets rocks.
                var frequency = xxHash.Range(20 * shoalsCount, 30 * shoalsCount);
                // frequencyOffset is the position within a water stretch where the next shoal
                // starts, counted by landIteration from the start of the stretch. frequencyCount
                // is that shoal's size.
                var frequencyOffset = 0;
                var frequencyCount = 0;
                var landIteration = 0;
                var isLand = true;
                var shoalIndex = landMass.shoreTiles.Count;
                // Walks the shore list from its end to its start. shoalIndex is both the countdown
                // and the index of the tile visited.
                while (shoalIndex-- > 0)
                {
                    landIteration++;
                    if (isLand)
                    {
                        // Sets hasRock on a 2 by 2 block anchored at the shore tile, under the
                        // rock flora added to it, and later placement steps avoid those tiles.
                        // offsetZ is drawn between −30 and −20, and the spin is random.
                        var tileData = landMass.shoreTiles[shoalIndex];
                        tileData.hasRock = true;
                        tileDatas[tileData.coord.x + 1, tileData.coord.y].hasRock = true;
                        tileDatas[tileData.coord.x, tileData.coord.y + 1].hasRock = true;
                        tileDatas[tileData.coord.x + 1, tileData.coord.y + 1].hasRock = true;
                        tileData.AddOccupier(new TerrainGenOccupierFlora {floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = UnityEngine.Random.Range(-20f, -30f), subRotation = UnityEngine.Random.Range(0f, 360f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)});
                    }
                    else if (frequencyOffset == landIteration)
                    {
                        // When the walk reaches the planned start of a shoal, the drawer starts it
                        // from this shore tile with frequencyCount as its size and can lower
                        // shoalAmount. The next shoal in the same stretch starts a random gap
                        // further on.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawFish(width, frequencyCount, ref shoalAmount, landMass, tileDatas, landMass.shoreTiles[shoalIndex], WaterContentID.ROCK_FISH);
                        frequencyOffset += UnityEngine.Random.Range(fishAmountTypeSpec.shoalStartOffsetMinAmount, fishAmountTypeSpec.shoalStartOffsetMaxAmount);
                    }

                    // When a stretch runs out, the phase flips and landIteration restarts at 0.
                    // The new stretch length is a random int, with the upper bound excluded: 20 to
                    // 50 times the shoal count for land, 15 to 40 times for water.
                    frequency--;
                    if (frequency == 0)
                    {
                        landIteration = 0;
                        isLand = !isLand;
                        if (isLand)
                        {
                            frequency = UnityEngine.Random.Range(20 * shoalsCount, 50 * shoalsCount);
                        }
                        else
                        {
                            frequency = UnityEngine.Random.Range(15 * shoalsCount, 40 * shoalsCount);
                            // A shoal is planned only while fish remain. It starts at least 6
                            // tiles into the stretch, and offsetMax = min(stretch, tiles left) − 6
                            // is scaled by shoalStartOffsetMultiplier. For a 40-tile stretch with
                            // 100 tiles left, offsetMax is 34, and a multiplier of 0.5 gives
                            // Range(6, 20), a start of 6 to 19. When offsetMax is 6 or less, the
                            // size is set to 0.
                            if (shoalAmount > 0)
                            {
                                frequencyCount = UnityEngine.Random.Range(fishAmountTypeSpec.shoalSizeMinAmount, fishAmountTypeSpec.shoalSizeMaxAmount);
                                var minLandDist = 6;
                                var offsetMax = Mathf.Min(frequency, shoalIndex) - 6;
                                if (minLandDist < offsetMax)
                                {
                                    frequencyOffset = UnityEngine.Random.Range(minLandDist, minLandDist + Mathf.RoundToInt((offsetMax - minLandDist) * fishAmountTypeSpec.shoalStartOffsetMultiplier));
                                }
                                else
                                {
                                    frequencyCount = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Every mountain tile gets the same tall rock and 2 by 2 hasRock block as the shore,
            // whatever the shore limit.
            foreach (var mountainTileData in landMass.mountainTiles)
            {
                mountainTileData.hasRock = true;
                mountainTileData.AddOccupier(new TerrainGenOccupierFlora {  floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL,offsetZ = UnityEngine.Random.Range(-20f, -30f), subRotation = UnityEngine.Random.Range(0f, 360f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)});
                tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y].hasRock = true;
                tileDatas[mountainTileData.coord.x, mountainTileData.coord.y + 1].hasRock = true;
                tileDatas[mountainTileData.coord.x + 1, mountainTileData.coord.y + 1].hasRock = true;
            }
        }
    }

    /// <summary>
    /// Scatters deep-sea water content across the water masses, but only when a Fishing_Station
    /// building is available. Each content type gets a random target count. Each placement then
    /// picks a water mass, weighted by its deep-sea tile count, and tries random deep-sea tiles
    /// that are empty, have no occupiers nearby and can hold the rotated footprint inside the grid.
    /// </summary>
    private void GenerateSeaFishingLocations()
    {
        var hasFishingStation = Game.instance.codex.GetAlphabeticalBuildings().Exists(buildingInfo => buildingInfo.typeId == BuildingID.Fishing_Station && buildingInfo.isAvailable);

        Debug.LogFormat("hasFishingStation: {0}", hasFishingStation);

        if (!hasFishingStation)
        {
            return;
        }

        // With no water tiles there are no water masses to hold content.
        if (totalWaterTiles == 0)
        {
            return;
        }

        List<TerrainGenWaterContentSpec> terrainGenWaterContentSpecs = new List<TerrainGenWaterContentSpec>();

        MapGenerationSpec.FishAmountTypeSpec fishAmountTypeSpec = new MapGenerationSpec.FishAmountTypeSpec();

        if (CoreManager.instance.activeMapGenerationSpec?.fishAmountTypeDict != null)
        {
            if (CoreManager.instance.activeMapGenerationSpec.fishAmountTypeDict.TryGetValue(settings.fishAmountType, out MapGenerationSpec.FishAmountTypeSpec foundSpec))
            {
                fishAmountTypeSpec = foundSpec;
            }
        }

        // One spec per content type listed in the fish spec, each with a random target between its
        // min and max. A missing or empty dictionary ends the step.
        if (fishAmountTypeSpec.deepSeaWaterContentMinMaxDict != null)
        {
            foreach (var keyValuePair in fishAmountTypeSpec.deepSeaWaterContentMinMaxDict)
            {
                terrainGenWaterContentSpecs.Add(new TerrainGenWaterContentSpec() { waterContentTypeId = keyValuePair.Key, amount = UnityEngine.Random.Range(keyValuePair.Value.min, keyValuePair.Value.max) });
            }
        }

        if (terrainGenWaterContentSpecs.Count == 0)
        {
            return;
        }

        List<TerrainGenWaterMassWeighting> terrainGenWaterMassWeightings = new List<TerrainGenWaterMassWeighting>();

        foreach (var terrainGenWaterMass in waterMasses)
        {
            // Water masses with fewer than 10 deep-sea tiles are never chosen. The others are
            // weighted by their deep-sea tile count.
            if (terrainGenWaterMass.deepSeaTiles.Count >= 10)
            {
                terrainGenWaterMassWeightings.Add(new TerrainGenWaterMassWeighting() { waterMass = terrainGenWaterMass, weighting = terrainGenWaterMass.deepSeaTiles.Count });
            }
        }

        if (terrainGenWaterMassWeightings.Count == 0)
        {
            return;
        }

        foreach (var terrainGenWaterContentSpec in terrainGenWaterContentSpecs)
        {
            var waterContentInfo = terrainGenWaterContentSpec.waterContentTypeId.ToInfo();

            // At most 30 water-mass picks per content type, so the target count is a ceiling and
            // not a promise. Each pick gets up to 30 tile tries and stops at the first placement.
            var amountsMadeIterator = 30;
            while (terrainGenWaterContentSpec.amount > 0 && amountsMadeIterator-- > 0)
            {
                var terrainGenWaterMassWeighting = terrainGenWaterMassWeightings.GetWeightingEntry();

                var seaFishingLocationIterator = 30;
                while (seaFishingLocationIterator-- > 0)
                {
                    var randomTileDataIndex = UnityEngine.Random.Range(0, terrainGenWaterMassWeighting.waterMass.deepSeaTiles.Count);
                    var startTileData = terrainGenWaterMassWeighting.waterMass.deepSeaTiles[randomTileDataIndex];
                    if (startTileData.occupiers == null || startTileData.occupiers.Count <= 0)
                    {
                        var validNeighbour = false;
                        // Spacing rule: the tile is rejected if a tile 2 or 4 steps away in any of
                        // allDirections already has an occupier. The tiles in between are not
                        // examined, and TryGetTileData returns false for coordinates off the grid.
                        foreach (var direction in FloorIntVector2.allDirections)
                        {
                            var coord = startTileData.coord + (direction * 2);
                            if (TryGetTileData(coord, out var neighbourTileData) && neighbourTileData.occupiers != null && neighbourTileData.occupiers.Count > 0)
                            {
                                validNeighbour = true;
                                break;
                            }
                            coord = startTileData.coord + (direction * 4);
                            if (TryGetTileData(coord, out neighbourTileData) && neighbourTileData.occupiers != null && neighbourTileData.occupiers.Count > 0)
                            {
                                validNeighbour = true;
                                break;
                            }
                        }

                        if (!validNeighbour)
                        {
                            // Random facing for the content. Its footprint offsets are rotated by
                            // this facing and must all land inside the grid.
                            var rot = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                            var terrainGenOccupierWaterContentsea = new TerrainGenOccupierWaterContent { coord = startTileData.coord, rotation = rot, waterContentTypeId = terrainGenWaterContentSpec.waterContentTypeId };
                            var success = true;
                            foreach (var baseOffset in waterContentInfo.baseOffsets)
                            {
                                var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
                                var coord = startTileData.coord + directionCoord;
                                if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height)
                                {
                                    success = false;
                                    break;
                                }
                            }

                            // The main occupier goes on the start tile and a sub-occupier on each
                            // footprint tile, so these tiles also count for the spacing rule of
                            // later placements. Indexing needs no bounds check here, because the
                            // loop above proved every footprint coordinate in range.
                            if (success)
                            {
                                startTileData.AddOccupier(terrainGenOccupierWaterContentsea);
                                foreach (var baseOffset in waterContentInfo.baseOffsets)
                                {
                                    var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
                                    var coord = startTileData.coord + directionCoord;
                                    var occupierTileData = tileDatas[coord.x, coord.y];
                                    occupierTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                }

                                terrainGenWaterContentSpec.amount--;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places natural resources in two stages that share naturalResourceAmountDict. The first draws
    /// surface groups on land masses using per-resource totals. The second overwrites the same keys
    /// with shaft counts and builds mountain mines, each with a cleared area kept free beside it.
    /// </summary>
    private void GenerateNaturalResources()
    {
        // Surface total per resource before the spec multiplier. Amount types other than Few,
        // Medium and Plenty use 200 to 350.
        var minorNaturalResourceAmountMin = 200;
        var minorNaturalResourceAmountMax = 350;

        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                minorNaturalResourceAmountMin = 100;
                minorNaturalResourceAmountMax = 180;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                minorNaturalResourceAmountMin = 150;
                minorNaturalResourceAmountMax = 250;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                minorNaturalResourceAmountMin = 350;
                minorNaturalResourceAmountMax = 500;
                break;
        }

        // With no land masses there is nowhere to place resources, and the shaft stage is skipped
        // as well.
        if (landMasses.Count == 0)
        {
            return;
        }

        // Copies the spec's per-resource multipliers. Resources missing from the spec get defaults
        // in the next loop.
        if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null)
        {
            foreach (var keyValuePair in CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict)
            {
                naturalResourceMultiplierDict[keyValuePair.Key] = keyValuePair.Value.surfaceMultiplier;
                naturalResourceSurfaceDensityMultiplierDict[keyValuePair.Key] = keyValuePair.Value.surfaceDensityMultiplier;
            }
        }

        foreach (var naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            var multiplier = 1f;
            if (naturalResourceMultiplierDict.TryGetValue(naturalResourceTypeId, out var mul))
            {
                multiplier = mul;
            }

            if (!naturalResourceSurfaceDensityMultiplierDict.ContainsKey(naturalResourceTypeId))
            {
                naturalResourceSurfaceDensityMultiplierDict[naturalResourceTypeId] = 1f;
            }

            // Surface total = a random int from floor(min × multiplier) up to, but not including,
            // floor(max × multiplier). Medium with a multiplier of 2 gives 300 to 499.
            naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.FloorToInt(minorNaturalResourceAmountMin * multiplier), Mathf.FloorToInt(minorNaturalResourceAmountMax * multiplier));
            Debug.LogFormat("naturalResourceAmountDict[{1}]: {0}", naturalResourceAmountDict[naturalResourceTypeId], naturalResourceTypeId);
        }

        // Each resource gets at most 100 group attempts. Attempts that land on small masses or
        // place nothing still count, so part of a total can stay unplaced.
        foreach (var keyValuePair in naturalResourceAmountDict)
        {
            var amount = keyValuePair.Value;
            var resourceIterator = 100;
            while (amount > 0 && resourceIterator-- > 0)
            {
                // Weighted land-mass pick: a random index below totalPlayableTiles is matched
                // against the running sums of each mass's playable tiles. With masses of 300 and
                // 100 tiles, indices 0 to 299 pick the first and 300 to 399 the second.
                var randomIndex = UnityEngine.Random.Range(0, totalPlayableTiles);
                TerrainGenLandMass randomLandMass = null;
                var landMassIterator = 0;
                foreach (var landMass in landMasses)
                {

                    landMassIterator += landMass.totalPlayableTiles;
                    if (randomIndex < landMassIterator)
                    {
                        randomLandMass = landMass;
                        break;
                    }
                }

                // Masses with 30 or fewer land tiles receive no surface groups.
                if (randomLandMass != null && randomLandMass.landTiles.Count > 30)
                {
                    // Group size = floor(random 20..79 × density) × ceil(min(4, landTiles / 200)),
                    // capped at what remains. A mass with 450 land tiles has a factor of
                    // ceil(2.25) = 3, so a roll of 30 at density 1 gives 90.
                    var resourceGroupAmount = Mathf.FloorToInt(UnityEngine.Random.Range(20, 80) * naturalResourceSurfaceDensityMultiplierDict[keyValuePair.Key]);
                    var landMassCountMul = Mathf.CeilToInt(Mathf.Min(4, randomLandMass.landTiles.Count / 200f));
                    resourceGroupAmount *= landMassCountMul;
                    if (resourceGroupAmount > amount)
                    {
                        resourceGroupAmount = amount;
                    }

                    TerrainGenTileData startTileData = null;
                    var startLocationIterator = 20;
                    var isValidStart = false;
                    // Up to 20 tries to find a start tile with no occupiers whose corners are all
                    // above 94 but not all above 115. If none qualifies, the last tile tried is
                    // used anyway, since startTileData is set on the first try.
                    while (!isValidStart && startLocationIterator-- > 0)
                    {
                        startTileData = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];
                        if (startTileData.occupiers == null && startTileData.IsAllAboveHeight(94) && !startTileData.IsAllAboveHeight(115))
                        {
                            isValidStart = true;
                        }
                    }

                    if (startTileData != null)
                    {
                        var terrainGenSurfaceNaturalResourceGroup = new TerrainGenSurfaceNaturalResourceGroup { naturalResourceTypeId = keyValuePair.Key, amount = 0, naturalResources = new List<TerrainGenOccupierNaturalResource>() };
                        // The drawer grows the group from the start tile and can lower amount by
                        // ref. The group is kept only if it received some amount; it is completed
                        // and then registered on the mass, which is where
                        // GenerateStartingLocations looks for stone groups.
                        FloorTileLayerPathfinder.ProcessTerrainGenDrawNaturalResources(width, terrainGenSurfaceNaturalResourceGroup, resourceGroupAmount, ref amount, randomLandMass, tileDatas, startTileData);

                        if (terrainGenSurfaceNaturalResourceGroup.amount > 0)
                        {
                            terrainGenSurfaceNaturalResourceGroup.Complete();
                            randomLandMass.AddNaturalResourceGroup(terrainGenSurfaceNaturalResourceGroup);
                        }
                    }
                }
            }
        }

        // Second stage: shaft-mine counts. Amount types other than Few, Medium and Plenty give a
        // range of 0 to 0.
        var minorExtraShaftAmountMin = 0;
        var minorExtraShaftAmountMax = 0;

        switch (settings.naturalResourceAmountType)
        {
            case MapGenerationSettings.NaturalResourceAmountType.Few:
                minorExtraShaftAmountMin = 1;
                minorExtraShaftAmountMax = 1;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Medium:
                minorExtraShaftAmountMin = 2;
                minorExtraShaftAmountMax = 2;
                break;
            case MapGenerationSettings.NaturalResourceAmountType.Plenty:
                minorExtraShaftAmountMin = 3;
                minorExtraShaftAmountMax = 4;
                break;
        }

        // STONE and COAL add one to the upper bound of their range.
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.STONE] = 1;
        naturalResourceExtraMountainMineCountDict[NaturalResourceID.COAL] = 1;

        foreach (var naturalResourceTypeId in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            naturalResourceExtraMountainMineCountDict.TryGetValue(naturalResourceTypeId, out var extraAmount);
            var minMaxMultiplier = 1f;
            if (CoreManager.instance.activeMapGenerationSpec?.naturalResourceSpecDict != null && CoreManager.instance.activeMapGenerationSpec.naturalResourceSpecDict.TryGetValue(naturalResourceTypeId, out var naturalResourceSpec))
            {
                minMaxMultiplier = naturalResourceSpec.shaftMultiplier;
            }
            // Shaft count = a random int from round(min × shaftMultiplier) up to, but not
            // including, round((max + extra) × shaftMultiplier). With a multiplier of 1, Medium
            // STONE is Range(2, 3), so always 2. Few for a resource with no extra is Range(1, 1),
            // which Unity returns as 1. Another amount type gives STONE Range(0, 1), so 0.
            naturalResourceAmountDict[naturalResourceTypeId] = UnityEngine.Random.Range(Mathf.RoundToInt((minorExtraShaftAmountMin) * minMaxMultiplier), Mathf.RoundToInt((minorExtraShaftAmountMax + extraAmount) * minMaxMultiplier));
        }

        // The offset lists below are in the mine's local frame and are rotated by the facing
        // before use. occupiersToProcess lie at y 1 and 2, and occupiersToClear at y −2 to −4 form
        // the area kept free. armsToCheck is a column at x = −3, tried mirrored at x = 3 when the
        // first side is blocked.
        var floraInfo = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A.ToInfo();
        var occupiersToProcess = new List<FloorIntVector2>() { new FloorIntVector2(0, 1), new FloorIntVector2(-1, 1), new FloorIntVector2(1, 1), new FloorIntVector2(0, 2), new FloorIntVector2(-1, 2), new FloorIntVector2(1, 2), };

        var occupiersToClear = new List<FloorIntVector2>() {
            new FloorIntVector2(0, -2), new FloorIntVector2(-1, -2), new FloorIntVector2(-2, -2), new FloorIntVector2(1, -2), new FloorIntVector2(2, -2),
            new FloorIntVector2(0, -3), new FloorIntVector2(-2, -3), new FloorIntVector2(-1, -3), new FloorIntVector2(1, -3), new FloorIntVector2(2, -3),
            new FloorIntVector2(0, -4), new FloorIntVector2(-1, -4), new FloorIntVector2(1, -4),
        };

        var armsToCheck = new List<FloorIntVector2>() { new FloorIntVector2(-3, -1), new FloorIntVector2(-3, -2), new FloorIntVector2(-3, -3), new FloorIntVector2(-3, -4), };

        // Footprint of the tall rock flora. It decides whether a rock can be put back next to a
        // new mine.
        var clearFloraInfo = FloraID.MOUNTAIN_2_2_C_TALL.ToInfo();
        var clearBaseOffsets = clearFloraInfo.baseOffsets;

        foreach (var keyValuePair in naturalResourceAmountDict)
        {
            var amount = keyValuePair.Value;
            var resourceIterator = 100;
            while (amount > 0 && resourceIterator-- > 0)
            {
                // Mines pick land masses uniformly, not by size. Each shaft already on a mass
                // raises its required land tiles by 60, so a mass needs more than 80 for its first
                // shaft and more than 200 once it has two.
                var randomIndex = UnityEngine.Random.Range(0, landMasses.Count);
                var randomLandMass = landMasses[randomIndex];

                var minLandTiles = 80;
                if (randomLandMass.shaftMineDict != null)
                {
                    minLandTiles += randomLandMass.shaftMineDict.Count * 60;
                }

                if (randomLandMass.landTiles.Count > minLandTiles)
                {
                    var placed = false;

                    // Up to 20 attempts per mine. Each attempt picks a start tile and a facing,
                    // then tests the 3 by 3 block around the start as candidate entrance tiles.
                    var placementIterator = 20;
                    while (!placed && placementIterator-- > 0)
                    {
                        TerrainGenTileData startTileData = null;
                        FloorIntVector2 dir = FloorIntVector2.DEFAULT_ROTATION;

                        // Half the time, or always when the mass has no mountain tiles, the start
                        // is a playable tile with a random facing. Up to 11 draws look for one
                        // without occupiers, and the last draw is kept if none is found.
                        if (UnityEngine.Random.Range(0, 2) == 0 || randomLandMass.mountainTiles.Count == 0)
                        {
                            var playableIteration = 10;
                            do
                            {
                                startTileData = randomLandMass.playableTiles[UnityEngine.Random.Range(0, randomLandMass.playableTiles.Count)];
                                if (startTileData.occupiers == null)
                                {
                                    break;
                                }
                            } while (playableIteration-- > 0);

                            dir = FloorIntVector2.directions[UnityEngine.Random.Range(0, 3)];
                        }
                        else
                        {
                            // Otherwise a mountain tile is picked. If its corners are all above
                            // 113, the attempt ends at once. If not, the first direction whose
                            // tile two steps away has all corners above 93, not all above 115 and
                            // no rock sets the facing and the start. If no direction fits,
                            // startTileData stays null and the attempt is spent.
                            var randomStartData = randomLandMass.mountainTiles[UnityEngine.Random.Range(0, randomLandMass.mountainTiles.Count)];
                            if (randomStartData.IsAllAboveHeight(113))
                            {
                                continue;
                            }

                            foreach (var d in FloorIntVector2.directions)
                            {
                                var coord = randomStartData.coord + (d * 2);
                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                {
                                    continue;
                                }

                                var tileData = tileDatas[coord.x, coord.y];
                                if (tileData.IsAllAboveHeight(93) && !tileData.IsAllAboveHeight(115) && !tileData.hasRock)
                                {
                                    dir = d;
                                    startTileData = tileDatas[coord.x, coord.y];
                                    break;
                                }
                            }
                        }

                        if (startTileData != null)
                        {
                            // Each tile of the 3 by 3 block, running from +1 down to −1 on both
                            // axes, is tried as the entrance tile. A candidate off the grid, a
                            // target two steps ahead off the grid, or rock on that target breaks
                            // the inner loop, skipping the rest of that column. Footprint,
                            // clear-area or arm failures only move on to the next candidate.
                            for (var xOffset = 1; xOffset >= -1; xOffset--)
                            {
                                for (var yOffset = 1; yOffset >= -1; yOffset--)
                                {
                                    var accessCoord = new FloorIntVector2(startTileData.coord.x + xOffset, startTileData.coord.y + yOffset);
                                    if (accessCoord.x < 0 || accessCoord.y < 0 || accessCoord.x >= width || accessCoord.y >= height)
                                    {
                                        placed = false;
                                        break;
                                    }
                                    var accessTileData = tileDatas[accessCoord.x, accessCoord.y];

                                    // The tile two steps ahead of the candidate in the facing
                                    // direction must have no rock.
                                    var placeCoordOffset = accessTileData.coord + dir * 2;
                                    if (placeCoordOffset.x < 0 || placeCoordOffset.y < 0 || placeCoordOffset.x >= width || placeCoordOffset.y >= height)
                                    {
                                        placed = false;
                                        break;
                                    }

                                    if (tileDatas[placeCoordOffset.x, placeCoordOffset.y].hasRock)
                                    {
                                        placed = false;
                                        break;
                                    }

                                    placed = true;

                                    // Every rotated footprint tile of the mine flora must be
                                    // inside the grid, unoccupied, not part of another mine, not
                                    // below sea level and not reserved by an earlier mine's clear
                                    // area.
                                    foreach (var baseOffset in floraInfo.baseOffsets)
                                    {
                                        var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
                                        var coord = accessTileData.coord + directionCoord;
                                        if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                        {
                                            placed = false;
                                            break;
                                        }

                                        var tileData = tileDatas[coord.x, coord.y];
                                        if (tileData.occupiers != null)
                                        {
                                            placed = false;
                                            break;
                                        }

                                        if (tileData.hasMountainMine)
                                        {
                                            placed = false;
                                            break;
                                        }

                                        if (tileData.IsBelowSeaLevel())
                                        {
                                            placed = false;
                                            break;
                                        }
                                        if (tileData.isFreeReserved)
                                        {
                                            placed = false;
                                            break;
                                        }
                                    }

                                    if (placed)
                                    {
                                        // The area kept free must be inside the grid, above sea
                                        // level, and free of rock, mines and reservations.
                                        foreach (var direction in occupiersToClear)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(direction, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                            {
                                                placed = false;
                                                break;
                                            }
                                            var tileData = tileDatas[coord.x, coord.y];
                                            if (tileData.IsBelowSeaLevel())
                                            {
                                                placed = false;
                                                break;
                                            }

                                            if (tileData.hasRock)
                                            {
                                                placed = false;
                                                break;
                                            }

                                            if (tileData.hasMountainMine)
                                            {
                                                placed = false;
                                                break;
                                            }


                                            if (tileData.isFreeReserved)
                                            {
                                                placed = false;
                                                break;
                                            }
                                        }
                                    }

                                    if (placed)
                                    {

                                        // At least one side column must be free. The arm at x = −3
                                        // is checked first, and only if it fails is the mirrored
                                        // arm at x = 3 tried. Reservations are not checked for the
                                        // arms.
                                        foreach (var direction in armsToCheck)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(direction, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                            {
                                                placed = false;
                                                break;
                                            }

                                            var tileData = tileDatas[coord.x, coord.y];
                                            if (tileData.IsBelowSeaLevel())
                                            {
                                                placed = false;
                                                break;
                                            }

                                            if (tileData.hasRock)
                                            {
                                                placed = false;
                                                break;
                                            }

                                            if (tileData.hasMountainMine)
                                            {
                                                placed = false;
                                                break;
                                            }
                                        }

                                        if (!placed)
                                        {
                                            placed = true;
                                            foreach (var direction in armsToCheck)
                                            {
                                                var dirAlt = direction;
                                                dirAlt.x = -dirAlt.x;
                                                var directionCoord = FloorIntVector2.Rotate(dirAlt, dir.ToRotationInt());
                                                var coord = accessTileData.coord + directionCoord;
                                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                                {
                                                    placed = false;
                                                    break;
                                                }

                                                var tileData = tileDatas[coord.x, coord.y];
                                                if (tileData.IsBelowSeaLevel())
                                                {
                                                    placed = false;
                                                    break;
                                                }

                                                if (tileData.hasRock)
                                                {
                                                    placed = false;
                                                    break;
                                                }

                                                if (tileData.hasMountainMine)
                                                {
                                                    placed = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }


                                    if (placed)
                                    {
                                        // Commit: the mine occupier goes on the entrance tile,
                                        // sub-occupiers and hasMountainMine on its footprint, and
                                        // isFreeReserved on the clear area so later mines cannot
                                        // overlap it. The footprint is indexed without bounds
                                        // checks because the check loop proved it in range.
                                        accessTileData.AddOccupier(new TerrainGenOccupierMountainMine { naturalResourceTypeId = keyValuePair.Key, coord = accessTileData.coord, rotation = dir, color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)});

                                        foreach (var baseOffset in floraInfo.baseOffsets)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            var occupierTileData = tileDatas[coord.x, coord.y];
                                            occupierTileData.AddOccupier(new TerrainGenOccupierSubOccupier());
                                            occupierTileData.hasMountainMine = true;
                                        }

                                        foreach (var direction in occupiersToClear)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(direction, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                            {
                                                tileDatas[coord.x, coord.y].isFreeReserved = true;
                                            }
                                        }

                                        amount--;

                                        // Tiles at local y 1 and 2 lose their occupiers and get a
                                        // fresh tall rock. No rock is added when the rock
                                        // footprint from that tile would touch a surface natural
                                        // resource, leave the grid or hit a reserved tile.
                                        foreach (var direction in occupiersToProcess)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(direction, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                            {
                                                var tileData = tileDatas[coord.x, coord.y];
                                                tileData.occupiers = null;

                                                var canPlaceMountainTile = true;
                                                foreach (var baseOffset in clearBaseOffsets)
                                                {
                                                    var location = new FloorIntVector2(coord.x + baseOffset.coord.x, coord.y + baseOffset.coord.y);
                                                    if (tileDatas[location.x, location.y].occupiers != null)
                                                    {
                                                        foreach (var terrainGenOccupier in tileDatas[location.x, location.y].occupiers)
                                                        {
                                                            if (terrainGenOccupier.typeId == EntityInfo.Type.NATURAL_RESOURCE)
                                                            {
                                                                canPlaceMountainTile = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    if (location.x < 0 || location.y < 0 || location.x >= width || location.y >= height)
                                                    {
                                                        canPlaceMountainTile = false;
                                                        break;
                                                    }
                                                    if (tileDatas[location.x, location.y].isFreeReserved)
                                                    {
                                                        canPlaceMountainTile = false;
                                                        break;
                                                    }
                                                }

                                                if (canPlaceMountainTile)
                                                {
                                                    tileData.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = FloraID.MOUNTAIN_2_2_C_TALL, offsetZ = UnityEngine.Random.Range(-20f,-30f), subRotation = UnityEngine.Random.Range(0f,360f), color = ResourceSingleton<GameColours>.Instance.GetRandomColor(currentColourRange)});
                                                }
                                            }
                                        }

                                        // The shaft is recorded on the mass, and minLandTiles for
                                        // later mines grows with shaftMineDict.Count.
                                        randomLandMass.AddShaftMine(keyValuePair.Key);

                                        // The clear area is emptied of occupiers. All these
                                        // coordinates were bounds-checked during testing, so
                                        // indexing them directly stays in range.
                                        foreach (var direction in occupiersToClear)
                                        {
                                            var directionCoord = FloorIntVector2.Rotate(direction, dir.ToRotationInt());
                                            var coord = accessTileData.coord + directionCoord;
                                            tileDatas[coord.x, coord.y].occupiers = null;
                                        }

                                        // A placement leaves the y loop here, the x loop through
                                        // the placed check below, and the attempt loop through its
                                        // !placed condition.
                                        break;
                                    }
                                }

                                if (placed)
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
    /// Grows tree clusters on each land mass with more than 50 playable tiles, up to a per-mass
    /// budget set by biome and tree amount. Each cluster centres on an empty playable tile. Only
    /// tiles within half a random radius, with enough height, no rock and above sea level are
    /// eligible, and Perlin noise thins them further.
    /// </summary>
    private void GenerateTrees()
    {
        var totalTreeCount = 0;

        foreach (var landMass in landMasses)
        {
            if (landMass.playableTiles.Count > 50)
            {

                // Budget is a share of the playable tiles. Default with Medium and 400 playable
                // tiles gives floor(400 × 0.3) = 120. Snow and Desert leave it at 0 for unlisted
                // amount types, and biomes other than these three get no trees.
                var maxTreeCount = 0;
                switch (settings.biomeType)
                {
                    case BiomeId.Snow:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.4f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.7f);
                                break;
                        }

                        break;
                    case BiomeId.Desert:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.02f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.1f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                        }

                        break;
                    case BiomeId.Default:
                        switch (settings.treeAmountType)
                        {
                            case MapGenerationSettings.TreeAmountType.Few:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.05f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Medium:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.3f);
                                break;
                            case MapGenerationSettings.TreeAmountType.Plenty:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.5f);
                                break;
                            default:
                                maxTreeCount = Mathf.FloorToInt(landMass.playableTiles.Count * 0.2f);
                                break;
                        }
                        break;
                }

                // Playable tile count, used to spot small masses: below 300 the soil height is
                // fixed at 94, and below 160 the default biome uses palms.
                var treeLimitCountOffset = landMass.playableTiles.Count;

                // At most 100 cluster attempts per mass. The budget is checked only between
                // clusters, so the last cluster can place more trees than remain in it.
                var iterator = 100;
                while (maxTreeCount > 0 && iterator-- > 0)
                {
                    var startTileData = landMass.playableTiles[UnityEngine.Random.Range(0, landMass.playableTiles.Count)];
                    if ((startTileData.occupiers == null || startTileData.occupiers.Count == 0))
                    {
                        // Minimum corner height for a tree: a random 91 to 94, or always 94 on
                        // small masses.
                        var topSoilHeight = UnityEngine.Random.Range(91, 95);
                        if (treeLimitCountOffset < 300)
                        {
                            topSoilHeight = 94;
                        }

                        // The biome sets the cluster radius and the noise threshold. Integer
                        // ranges exclude their upper bound, so snow radii run from 8 to 29, desert
                        // from 4 to 7 and others from 6 to 23.
                        var treeRadius = 0;
                        var treeChance = 0f;
                        switch (settings.biomeType)
                        {
                            case BiomeId.Snow:
                                treeRadius = UnityEngine.Random.Range(8, 30);
                                treeChance = UnityEngine.Random.Range(0, 0.6f);
                                break;
                            case BiomeId.Desert:
                                treeRadius = UnityEngine.Random.Range(4, 8);
                                treeChance = UnityEngine.Random.Range(0.4f, 0.9f);
                                break;
                            default:
                                treeRadius = UnityEngine.Random.Range(6, 24);
                                treeChance = UnityEngine.Random.Range(0, 0.8f);
                                break;
                        }

                        // Species is chosen once per cluster: fir with a 40% chance, otherwise
                        // cypress. The biome switch below can override it, and in the default
                        // biome a switch to palm persists for the rest of that cluster.
                        var randomTree = FloraID.CYPRESS_TREE;
                        if (UnityEngine.Random.Range(0, 1f) < 0.4f)
                        {
                            randomTree = FloraID.FIR_TREE;
                        }

                        for (var xOffset = -treeRadius; xOffset <= treeRadius; xOffset++)
                        {
                            for (var yOffset = -treeRadius; yOffset <= treeRadius; yOffset++)
                            {
                                var coord = new FloorIntVector2(startTileData.coord.x + xOffset, startTileData.coord.y + yOffset);
                                // Keeps only tiles whose Distance from the centre is below radius
                                // / 2, so a radius of 10 keeps tiles at distance under 5.
                                if (FloorIntVector2.Distance(startTileData.coord, new FloorIntVector2(startTileData.coord.x + xOffset, startTileData.coord.y + yOffset)) >= treeRadius/2f)
                                {
                                    continue;
                                }

                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                {
                                    continue;
                                }

                                var tileData = tileDatas[coord.x, coord.y];
                                if (tileData.IsBelowSeaLevel())
                                {
                                    continue;
                                }

                                if (!tileData.IsAllAboveHeight(topSoilHeight))
                                {
                                    continue;
                                }
                                if (tileData.IsAllAboveHeight(115))
                                {
                                    continue;
                                }
                                if (tileData.hasRock)
                                {
                                    continue;
                                }

                                // Noise is sampled at 6 tiles per unit and offset by the attempt
                                // counter, so each cluster reads a different patch. A tile gets a
                                // tree only where the noise does not exceed treeChance, so a
                                // higher chance gives denser clusters.
                                var noiseX = (double)(((seed % 8888) + coord.x + iterator) / (perlinScaleFactor * 0.2f));
                                var noiseY = (double)(((seed % 8888) + coord.y + iterator) / (perlinScaleFactor * 0.2f));
                                var noiseValue = Mathf.PerlinNoise((float) noiseX, (float) noiseY);
                                if (noiseValue > treeChance)
                                {
                                    continue;
                                }

                                switch (settings.biomeType)
                                {
                                    case BiomeId.Snow:
                                        randomTree = FloraID.FIR_TREE;
                                        break;
                                    case BiomeId.Desert:
                                        randomTree = FloraID.PALM_TREE;
                                        break;
                                    default:
                                        if (!(tileData.IsAllAboveHeight(FloorData.seaLevel + 4)) || treeLimitCountOffset < 160)
                                        {
                                            randomTree = FloraID.PALM_TREE;
                                        }
                                        break;
                                }

                                // The mass's treeCount feeds the HQ land-mass test. totalTreeCount
                                // seeds the tree colour, so colours follow placement order.
                                maxTreeCount--;
                                totalTreeCount++;
                                landMass.treeCount++;
                                tileData.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = randomTree, scale = UnityEngine.Random.Range(0.8f, 1.4f), subRotation = UnityEngine.Random.Range(0, 360), offsetX = UnityEngine.Random.Range(-0.4f, 0.4f), offsetY = UnityEngine.Random.Range(-0.4f, 0.4f), color = ResourceSingleton<GameColours>.Instance.GetRandomCypressTree(seed + totalTreeCount)});
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scatters small and large runestones over all playable tiles, with counts taken from the
    /// total playable area and the spec for the runestone amount. Nothing is placed when there is
    /// no land, when the amount is None, or when the spec has no matching entry.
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

        var smallCount = 0;
        var largeCount = 5;

        if (CoreManager.instance.activeMapGenerationSpec?.runestoneAmountTypeDict != null && CoreManager.instance.activeMapGenerationSpec.runestoneAmountTypeDict.TryGetValue(settings.runestoneAmountType, out var runestoneAmountTypeSpec))
        {
            var playableTilesForSmallRunestoneAmount = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForSmallRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForSmallRunestoneMaxAmount);
            var playableTilesForLargeRunestoneAmount = UnityEngine.Random.Range(runestoneAmountTypeSpec.playableTilesForLargeRunestoneMinAmount, runestoneAmountTypeSpec.playableTilesForLargeRunestoneMaxAmount);
            // Each count is the number of playable tiles divided by a random tiles-per-stone
            // figure. 6000 playable tiles and a draw of 1500 give 4 stones.
            smallCount = Mathf.FloorToInt(totalPlayableTiles / (float)playableTilesForSmallRunestoneAmount);
            largeCount = Mathf.FloorToInt(totalPlayableTiles / (float)playableTilesForLargeRunestoneAmount);
        }
        else
        {
            return;
        }

        var smallRunestoneInfo = FloraID.Small_Runestone.ToInfo();

        for (var i = 0; i < smallCount; i++)
        {
            // Up to 20 draws per stone. The stone is skipped if no draw lands on an unoccupied
            // tile whose footprint fits inside the grid.
            var locationIterator = 20;
            while (locationIterator-- > 0)
            {
                var startTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
                if (startTileData.occupiers == null)
                {
                    var isValid = true;
                    foreach (var baseOffset in smallRunestoneInfo.baseOffsets)
                    {
                        var coord = startTileData.coord + baseOffset.coord;
                        if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                    {
                        // Footprint tiles are emptied of trees or other occupiers before the stone
                        // is added to the start tile. They are not given sub-occupiers.
                        foreach (var baseOffset in smallRunestoneInfo.baseOffsets)
                        {
                            var coord = startTileData.coord + baseOffset.coord;
                            var occupierTileData = tileDatas[coord.x, coord.y];
                            occupierTileData.occupiers = null;
                        }

                        startTileData.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = FloraID.Small_Runestone, subRotation = UnityEngine.Random.Range(0,360) });
                        break;
                    }
                }
            }
        }

        // The large stones follow the same steps with the large footprint.
        var largeRunestoneInfo = FloraID.Large_Runestone.ToInfo();

        for (var i = 0; i < largeCount; i++)
        {
            var locationIterator = 20;
            while (locationIterator-- > 0)
            {
                var startTileData = allPlayableTiles[UnityEngine.Random.Range(0, allPlayableTiles.Count)];
                if (startTileData.occupiers == null)
                {
                    var isValid = true;
                    foreach (var baseOffset in largeRunestoneInfo.baseOffsets)
                    {
                        var coord = startTileData.coord + baseOffset.coord;
                        if (coord.x < 0 || coord.x >= width || coord.y < 0 || coord.y >= height)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                    {
                        foreach (var baseOffset in largeRunestoneInfo.baseOffsets)
                        {
                            var coord = startTileData.coord + baseOffset.coord;
                            var occupierTileData = tileDatas[coord.x, coord.y];
                            occupierTileData.occupiers = null;
                        }

                        startTileData.AddOccupier(new TerrainGenOccupierFlora { floraTypeId = FloraID.Large_Runestone, subRotation = UnityEngine.Random.Range(0,360) });
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks one HQ site per player in game mode only, then strips occupiers around each site.
    /// With no player specs, one start is still made.
    /// </summary>
    private void GenerateStartingLocations()
    {
        if (gameMode != Game.Mode.GAME)
        {
            return;
        }

        // HQ footprint: the start marker's offsets, widened by one tile on each side along x.
        // Every check and clearing below uses this list rotated by the chosen facing.
        var buildingBaseOffsets = new List<BuildingBaseOffset>(UtilityID.Scenario_Player_Start_Marker.ToInfo().baseOffsets);
        buildingBaseOffsets.Add(new BuildingBaseOffset {coord = new FloorIntVector2(-1, 0)});
        buildingBaseOffsets.Add(new BuildingBaseOffset {coord = new FloorIntVector2(1, 0)});

        var playerCount = settings.playerSpecs.Count;
        if (playerCount == 0)
        {
            playerCount = 1;
        }

        // The player list is rebuilt on each generation, with ids 0 to playerCount − 1.
        settings.players.Clear();
        for (var p = 0; p < playerCount; p++)
        {
            // Up to 250 tries per player. The best rejected site, one that passed every check
            // except being within 25 of stone, is kept as a fallback. A player therefore ends up
            // with that site, or with the player data's default coordinate if no such site came
            // up.
            var locationIterator = 250;
            var terrainGenPlayerData = new TerrainGenPlayerData {playerId = p};
            var overallClosestDistToStone = float.MaxValue;
            var minDistToStone = 25f;

            var isValidStart = false;
            while (!isValidStart && locationIterator-- > 0)
            {
                TerrainGenLandMass chosenLandMass = null;

                // Up to 31 random masses are drawn, looking for one with at least 100 land tiles,
                // 20 trees and a STONE entry of at least 50 in its resource dictionary. If none
                // qualifies, the last mass drawn is used anyway.
                var landMassIterator = 30;
                do
                {
                    chosenLandMass = landMasses[UnityEngine.Random.Range(0, landMasses.Count)];
                    if
                    (
                        chosenLandMass.landTiles.Count >= 100 && chosenLandMass.treeCount >= 20 
                        && chosenLandMass.naturalResourceDict != null 
                        && chosenLandMass.naturalResourceDict.ContainsKey(NaturalResourceID.STONE) && chosenLandMass.naturalResourceDict[NaturalResourceID.STONE] >= 50)
                    {
                        break;
                    }
                } while (landMassIterator-- > 0);

                if (chosenLandMass != null)
                {
                    var randomLandTile = chosenLandMass.playableTiles[UnityEngine.Random.Range(0, chosenLandMass.playableTiles.Count)];
                    var randomCoord = randomLandTile.coord;
                    // Each facing is tried at one random playable tile. The footprint must lie
                    // inside the grid, above sea level and off rock. A tile with all corners above
                    // 116 also rejects the facing, but it does not stop the loop.
                    foreach (var rot in FloorIntVector2.directions)
                    {
                        var isValidHq = true;

                        if (isValidHq)
                        {
                            foreach (var baseOffset in buildingBaseOffsets)
                            {
                                var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
                                var coord = randomCoord + directionCoord;
                                if (coord.x < 0 || coord.y < 0 || coord.x >= width || coord.y >= height)
                                {
                                    isValidHq = false;
                                    break;
                                }

                                var tileData = tileDatas[coord.x, coord.y];
                                if (tileData.IsAllAboveHeight(116))
                                {
                                    isValidHq = false;
                                }
                                if (tileData.IsBelowSeaLevel())
                                {
                                    isValidHq = false;
                                    break;
                                }

                                if (tileData.hasRock)
                                {
                                    isValidHq = false;
                                    break;
                                }
                            }
                        }

                        if (isValidHq)
                        {
                            Debug.LogFormat("STONE AMOUNT! - naturalResourceAmountDict[NaturalResourceID.STONE]: {0}", naturalResourceAmountDict[NaturalResourceID.STONE]);
                            // The stone-distance rule applies only when the STONE shaft count left
                            // by GenerateNaturalResources is above 0. Some stone surface-group
                            // centre on the mass must then be within 25; otherwise the site is
                            // rejected, but it is remembered if it is the closest to stone so far.
                            // A mass with no stone groups leaves the distance at float.MaxValue,
                            // which never beats the starting best.
                            if (naturalResourceAmountDict.TryGetValue(NaturalResourceID.STONE, out var amount))
                            {
                                if (amount > 0)
                                {
                                    Debug.LogFormat("STONE AMOUNT! amount: {0}", amount);
                                    var isCloseEnoughToStone = false;
                                    var closestDistToStone = float.MaxValue;
                                    if (chosenLandMass.surfaceNaturalResourceGroupDict != null && chosenLandMass.surfaceNaturalResourceGroupDict.TryGetValue(NaturalResourceID.STONE, out var listStone))
                                    {
                                        foreach (var stoneGroup in listStone)
                                        {
                                            var dist = FloorIntVector2.Distance(randomCoord, stoneGroup.centreCoord);
                                            if (dist < minDistToStone)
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
                                    if (!isCloseEnoughToStone)
                                    {
                                        if (closestDistToStone < overallClosestDistToStone)
                                        {
                                            terrainGenPlayerData.coord = randomCoord;
                                            terrainGenPlayerData.rotation = rot;
                                            overallClosestDistToStone = closestDistToStone;
                                        }
                                        isValidHq = false;
                                    }
                                }
                            }
                        }

                        if (isValidHq)
                        {

                            Debug.LogFormat("IS GOOD!!!  overallClosestDistToStone: {0}", overallClosestDistToStone);
                            // Rejects the site if any tile within one step of the footprint has a
                            // STONE resource as its first occupier. The goto leaves all three
                            // loops at once.
                            foreach (var baseOffset in buildingBaseOffsets)
                            {
                                for (var yOffset = -1; yOffset <= 1; yOffset++)
                                {
                                    for (var xOffset = -1; xOffset <= 1; xOffset++)
                                    {
                                        var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, rot.ToRotationInt());
                                        var coord = randomCoord + directionCoord + new FloorIntVector2(xOffset, yOffset);
                                        if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                                        {
                                            var tileData = tileDatas[coord.x, coord.y];
                                            if (tileData.occupiers != null && tileData.occupiers.Count > 0 && tileData.occupiers[0] is TerrainGenOccupierNaturalResource naturalResourceOccupier && naturalResourceOccupier.naturalResourceTypeId == NaturalResourceID.STONE)
                                            {
                                                isValidHq = false;
                                                goto end;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        end:

                        if (isValidHq)
                        {
                            // A site that passes every check ends both the facing loop and the try
                            // loop.
                            terrainGenPlayerData.coord = randomCoord;
                            terrainGenPlayerData.rotation = rot;
                            isValidStart = true;
                            break;
                        }
                    }
                }
            }

            Debug.Log("#TERRAINGEN# HQ: coord:" + terrainGenPlayerData.coord + "rot:" + terrainGenPlayerData.rotation);
            // Clearing runs whatever the search found: all occupiers within two tiles of the
            // rotated footprint, and in a square around the site, are removed.
            foreach (var baseOffset in buildingBaseOffsets)
            {
                for (var yOffset = -2; yOffset <= 2; yOffset++)
                {
                    for (var xOffset = -2; xOffset <= 2; xOffset++)
                    {
                        var directionCoord = FloorIntVector2.Rotate(baseOffset.coord, terrainGenPlayerData.rotation.ToRotationInt());
                        var coord = terrainGenPlayerData.coord + directionCoord + new FloorIntVector2(xOffset, yOffset);
                        if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                        {
                            tileDatas[coord.x, coord.y].ClearOccupiers();
                        }
                    }
                }
            }

            // Offsets of −3 to 3 on each axis give a 7 by 7 square.
            const int extraRingSize = 3;

            for (var x = -extraRingSize; x <= extraRingSize; x++)
            {
                for (var y = -extraRingSize; y <= extraRingSize; y++)
                {
                    var offset = new FloorIntVector2(x, y);
                    var coord = terrainGenPlayerData.coord + offset;
                    if (coord.x >= 0 && coord.y >= 0 && coord.x < width && coord.y < height)
                    {
                        tileDatas[coord.x, coord.y].ClearOccupiers();
                    }
                }
            }

            settings.players.Add(terrainGenPlayerData);

            if (terrainGenPlayerData == null)
            {
                Debug.LogError("#TERRAINGEN# No HQ!");
            }
        }
    }

    /// <summary>
    /// Copies each tile's four corner heights into its floor tile's land layer after
    /// OnGameGeneration. Only the width by height tiles are copied, not the extra vertex row and
    /// column.
    /// </summary>
    private void ConfirmHeights()
    {
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                var floorTile = floorTiles[x, y];
                floorTile.OnGameGeneration();
                var landLayer = floorTile.landLayer;
                landLayer.SetTileHeight(tileDatas[x, y].heightData);
                landLayer.InitTileHeights();
            }
        }
    }

    /// <summary>
    /// Labels connected land and water regions: it scans the tiles and flood-fills from each
    /// unlabelled one through FloorTileLayerPathfinder. A count of 0 is the first pass on fresh
    /// data. Any other value also resets each scanned tile's ids so the grid can be labelled again.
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
            for (var x = 1; x < width; x++)
            {
                for (var y = 0; y < height; y++)
                {
                    var tileData = tileDatas[x, y];
                    tileData.landMassId = 0;
                    tileData.waterMassId = 0;
                }
            }
        }

        // The scan covers columns 1 to width − 1 and rows 0 to height − 1. ProcessLowHeight runs
        // on each tile before its land or water test.
        for (var x = 1; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                var tileData = tileDatas[x, y];
                tileData.ProcessLowHeight();

                // An unlabelled land tile starts a new mass. The fill gathers the mass's tiles,
                // and its playable tiles are added to the running totals. Tiles already reached by
                // an earlier fill are skipped.
                if (tileData.landMassId == 0 && !tileData.IsBelowSeaLevel())
                {
                    currentLandMassId++;
                    var terrainGenLandMass = new TerrainGenLandMass() { id = currentLandMassId };
                    terrainGenLandMass.AddTile(tileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenLandMassIds(width, tileDatas, tileData, terrainGenLandMass);

                    totalPlayableTiles += terrainGenLandMass.playableTiles.Count;
                    foreach (var testTileData in terrainGenLandMass.playableTiles)
                    {
                        allPlayableTiles.Add(testTileData);
                    }

                    landMasses.Add(terrainGenLandMass);
                    landMassIdDict[terrainGenLandMass.id] = terrainGenLandMass;
                }
                else if (tileData.waterMassId == 0 && tileData.IsBelowSeaLevel())
                {
                    currentWaterMassId++;
                    var terrainGenWaterMass = new TerrainGenWaterMass() { id = currentWaterMassId };
                    terrainGenWaterMass.AddTile(tileData);

                    FloorTileLayerPathfinder.ProcessTerrainGenWaterMassIds(width, tileDatas, tileData, terrainGenWaterMass);

                    totalWaterTiles += terrainGenWaterMass.allTiles.Count;

                    waterMasses.Add(terrainGenWaterMass);
                    waterMassIdDict[terrainGenWaterMass.id] = terrainGenWaterMass;
                }
            }
        }
    }

    /// <summary>
    /// Only the Little and Some water amounts run the land-group step, once on each mass.
    /// </summary>
    private void ProcessLandMassLandGroups()
    {
        if (settings.waterAmountType == MapGenerationSettings.WaterAmountType.Little || settings.waterAmountType == MapGenerationSettings.WaterAmountType.Some)
        {
            foreach (var landMass in landMasses)
            {
                landMass.ProcessLandGroups(width, tileDatas);
            }
        }
    }

    /// <summary>
    /// Second stage, called after Generate on the same instance. It reads the width, floor tiles
    /// and tileDatas stored by Generate rather than its parameters. For each tile it creates an
    /// entity per occupier whose type has a case below, then records the land layer's heights as
    /// original.
    /// </summary>
    public void GenerateEntities(FloorData floorData, MapGenerationSettings settings)
    {
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                var landLayer = floorTiles[x, y].landLayer;
                var tileData = tileDatas[x, y];
                if ((tileData.occupiers != null))
                {
                    foreach (var occupier in tileData.occupiers)
                    {
                        switch (occupier.typeId)
                        {
                            case EntityInfo.Type.NATURAL_RESOURCE:
                                var terrainGenOccupierNaturalResource = (occupier as TerrainGenOccupierNaturalResource);
                                var createdNaturalResource = Game.instance.CreateNaturalResource(terrainGenOccupierNaturalResource.naturalResourceTypeId, landLayer);
                                createdNaturalResource.AdjustAmount(terrainGenOccupierNaturalResource.amount);

                                // After a resource is created, each neighbouring land layer that
                                // is not connected to it has the two corners on their shared edge
                                // set to the resource's upper heights, so both sides meet at the
                                // same height. The pooled list from ReusableData is released after
                                // use.
                                var allNeighbours = ReusableData.GetLayerList();

                                createdNaturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(allNeighbours);

                                foreach (var neighbour in allNeighbours)
                                {
                                    var occupierEntranceCornerIndicesFromDirection = FloorIntVector2.GetEntranceCornerIndicesFromDirection(neighbour.coord - createdNaturalResource.occupierData.mainBaseLayer.coord);
                                    var reverseDir = FloorIntVector2.GetEntranceCornerIndicesFromDirection(createdNaturalResource.occupierData.mainBaseLayer.coord - neighbour.coord);
                                    neighbour.SetCoreCornerHeight(reverseDir[0], createdNaturalResource.occupierData.mainBaseLayer.upperHeightData[occupierEntranceCornerIndicesFromDirection[1]]);
                                    neighbour.SetCoreCornerHeight(reverseDir[1], createdNaturalResource.occupierData.mainBaseLayer.upperHeightData[occupierEntranceCornerIndicesFromDirection[0]]);
                                }
                                ReusableData.Release(allNeighbours);

                                break;
                            case EntityInfo.Type.FLORA:
                                // Mine occupiers report the FLORA type, so a cast tells them
                                // apart. A mine is created only where IsValidFloraPosition
                                // succeeds, with its stored facing and a fixed z offset of −3, and
                                // is then given its resource.
                                var mountainMineOccupier = occupier as TerrainGenOccupierMountainMine;
                                if (mountainMineOccupier != null)
                                {
                                    var dir = mountainMineOccupier.rotation;
                                    if (Game.instance.IsValidFloraPosition(null, FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, dir).isSuccess)
                                    {
                                        var mine = Game.instance.CreateFlora(FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A, landLayer, dir, new Vector3(0, 0, -3), 0, 1f, mountainMineOccupier.color, 1f) as MountainNaturalResourceMine;
                                        mine.SetNaturalResource(mountainMineOccupier.naturalResourceTypeId);
                                    }
                                }
                                else
                                {
                                    var terrainGenOccupierFlora = (occupier as TerrainGenOccupierFlora);
                                    if (terrainGenOccupierFlora != null)
                                    {
                                        // Other flora always use the default rotation, with the
                                        // offset, spin, scale and colour stored at generation.
                                        // Positions that fail validation create nothing.
                                        var dir = FloorIntVector2.DEFAULT_ROTATION;
                                        if (Game.instance.IsValidFloraPosition(null, terrainGenOccupierFlora.floraTypeId, landLayer, dir).isSuccess)
                                        {
                                            Game.instance.CreateFlora(terrainGenOccupierFlora.floraTypeId, landLayer, dir, new Vector3(terrainGenOccupierFlora.offsetX,terrainGenOccupierFlora.offsetY,terrainGenOccupierFlora.offsetZ), terrainGenOccupierFlora.subRotation, terrainGenOccupierFlora.scale, terrainGenOccupierFlora.color, 0f);
                                        }
                                    }
                                }
                                break;
                            case EntityInfo.Type.WATER_CONTENT:
                                var terrainGenOccupierWaterContent = (occupier as TerrainGenOccupierWaterContent);
                                if (terrainGenOccupierWaterContent != null)
                                {
                                    // Water content goes on the tile's top water layer, with its
                                    // generated rotation.
                                    Game.instance.CreateWaterContent(terrainGenOccupierWaterContent.waterContentTypeId, floorTiles[x, y].GetTopWaterLayer(), terrainGenOccupierWaterContent.rotation);
                                }

                                break;
                        }
                    }
                }

                // Runs for every tile, occupied or not, after that tile's occupiers are created.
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
    /// Bounds are the floor's width by height, so the extra vertex row and column of tileDatas are
    /// never returned. On failure, tileData is null.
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
