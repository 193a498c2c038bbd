using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using Priority_Queue;

public class FloorTileLayerPathfinder
{
    [Flags]
    public enum SearchParams
    {
        NONE = 1,
        UNOCCUPIED = 2,
        GOAL_OCCUPIED = 4,
        OVER_LAND = 8,
        OVER_WATER = 16
    }

    public static StringBuilder debugStrBuilder;
    public static StringBuilder debugTree;
    public static StringBuilder debugResource;
    public static bool isDebug = true;

    static FastPriorityQueue<TerrainGenTileData> terrainGenTileDataFrontier = new FastPriorityQueue<TerrainGenTileData>(1000);
    static Dictionary<TerrainGenTileData, int> terrainGenTileDataCostSoFar = new Dictionary<TerrainGenTileData, int>();

    static List<FloorTileLayer> neighbours = new List<FloorTileLayer>();
    static List<FloorTileLayer> unconnectedNeighbours = new List<FloorTileLayer>();
    static List<FloorTileLayer> solution = new List<FloorTileLayer>();
    private static List<FloorTileLayer> neighbours2 = new List<FloorTileLayer>();
    private static List<FloorTileLayer> neighbours3 = new List<FloorTileLayer>();
    private static List<FloorTileLayer> solution2 = new List<FloorTileLayer>();

    static Dictionary<FloorTileLayer, FloorTileLayer> cameFrom = new Dictionary<FloorTileLayer, FloorTileLayer>();
    static Dictionary<FloorTileLayer, int> costSoFar = new Dictionary<FloorTileLayer, int>();

    private static Dictionary<FloorTileLayer, FloorTileLayer> cameFrom2 = new Dictionary<FloorTileLayer, FloorTileLayer>();
    private static Dictionary<FloorTileLayer, int> costSoFar2 = new Dictionary<FloorTileLayer, int>();

    static FastPriorityQueue<FloorTileLayer> frontier = new FastPriorityQueue<FloorTileLayer>(1500);
    static FastPriorityQueue<FloorTileLayer> cowFieldsFrontier = new FastPriorityQueue<FloorTileLayer>(1000);
    static Dictionary<FloorTileLayer, FloorTileLayer> cowFieldsCameFrom = new Dictionary<FloorTileLayer, FloorTileLayer>();
    static Dictionary<FloorTileLayer, int> cowFieldsCostSoFar = new Dictionary<FloorTileLayer, int>();

    static int checkCount = 0;
    public static int debugCount = 0;
    private static HashSet<FloorTileLayer> successLayersHash = new HashSet<FloorTileLayer>();

    private static Queue<FloorTileLayer> buildClosestOrchardFieldFrontier = new Queue<FloorTileLayer>();
    private static HashSet<FloorTileLayer> buildClosestOrchardFieldHash = new HashSet<FloorTileLayer>();
    private static List<FloorTileLayer> buildClosestOrchardFieldNeighbours = new List<FloorTileLayer>();

    public static int buildClosestTryCount = 0;

    private static Queue<FloorTileLayer> buildClosestFrontier = new Queue<FloorTileLayer>();
    private static HashSet<FloorTileLayer> buildClosestHash = new HashSet<FloorTileLayer>();
    private static List<FloorTileLayer> buildClosestNeighbours = new List<FloorTileLayer>();

    private static HashSet<FloorIntVector2> resultCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

    private static Queue<FloorTileLayer> farmFieldEntranceFrontier = new Queue<FloorTileLayer>();
    private static HashSet<FloorTileLayer> farmFieldEntranceHash = new HashSet<FloorTileLayer>();
    private static List<FloorTileLayer> farmFieldEntranceNeighbours = new List<FloorTileLayer>();

    private static HashSet<FloorTileLayer> isPathConnectedHash = new HashSet<FloorTileLayer>();
    private static Queue<FloorTileLayer> isPathConnectedFrontier = new Queue<FloorTileLayer>();

    private static List<FloorTileLayer> foundLayers = new List<FloorTileLayer>();
    private static HashSet<Flag> foundFlagsHash = new HashSet<Flag>();
    private static HashSet<Building> foundBuildingsHash = new HashSet<Building>();

    private static Flag tempFlag;

    public static void Clear()
    {
        terrainGenTileDataFrontier.Clear();

        neighbours.Clear();
        unconnectedNeighbours.Clear();
        solution.Clear();
        neighbours2.Clear();
        neighbours3.Clear();
        solution2.Clear();

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom2.Clear();
        costSoFar2.Clear();

        frontier.Clear();
        cowFieldsFrontier.Clear();
        cowFieldsCameFrom.Clear();
        cowFieldsCostSoFar.Clear();

        successLayersHash.Clear();
        buildClosestOrchardFieldFrontier.Clear();
        buildClosestOrchardFieldHash.Clear();
        buildClosestOrchardFieldNeighbours.Clear();
        buildClosestFrontier.Clear();
        buildClosestHash.Clear();
        buildClosestNeighbours.Clear();
        resultCoordsHash.Clear();
        farmFieldEntranceFrontier.Clear();
        farmFieldEntranceHash.Clear();
        farmFieldEntranceNeighbours.Clear();
        isPathConnectedHash.Clear();
        isPathConnectedFrontier.Clear();
        tempNextLayer = null;
        tempCurrentLayer = null;
        tempNextLayer2 = null;
        tempCurrentLayer2 = null;

        foundFlagsHash.Clear();
        foundBuildingsHash.Clear();
        foundLayers.Clear();
        terrainGenNeighbours.Clear();

        tempFlag = null;
    }

    private static List<TerrainGenTileData> terrainGenNeighbours = new List<TerrainGenTileData>();

    private static FloorTileLayer tempNextLayer;
    private static FloorTileLayer tempCurrentLayer;
    private static FloorTileLayer tempNextLayer2;
    private static FloorTileLayer tempCurrentLayer2;

    public static void ProcessTerrainGenDrawFish(int terrainSize, int amount, ref int totalAmount, TerrainGenLandMass landMass, TerrainGenTileData[,] tileDatas, TerrainGenTileData aStartTileData, WaterContentID waterContentTypeId = WaterContentID.ROCK_FISH)
    {
        terrainGenTileDataCostSoFar.Clear();
        terrainGenTileDataCostSoFar[aStartTileData] = 0;

        terrainGenTileDataFrontier.Clear();
        terrainGenTileDataFrontier.Enqueue(aStartTileData, 0);

        while (terrainGenTileDataFrontier.Count > 0)
        {
            TerrainGenTileData currentTileData = terrainGenTileDataFrontier.Dequeue();
            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    terrainGenNeighbours.Add(tileDatas[neighbourCoord.x, neighbourCoord.y]);
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                var neighbourTileData = terrainGenNeighbours[i];
                if (neighbourTileData.IsBelowSeaLevel())
                {
                    if (neighbourTileData.occupiers == null)
                    {
                        if (neighbourTileData.IsFullyBelowSeaLevel() && !neighbourTileData.IsAllAboveHeight(FloorData.seaLevel - 5))
                        {
                            bool isValid = false;

                            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
                            {
                                FloorIntVector2 checkCoord = neighbourTileData.coord + (direction * 4) - direction;
                                if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < terrainSize && checkCoord.y < terrainSize)
                                {
                                    var checkTileData = tileDatas[checkCoord.x, checkCoord.y];
                                    if (!checkTileData.IsBelowOrEqualSeaLevel() && !checkTileData.IsAnyAboveHeight(FloorData.seaLevel + 4) && !checkTileData.hasRock)
                                    {
                                        isValid = true;
                                    }
                                    else
                                    {
                                        if (checkTileData.IsAllAboveHeight(FloorData.seaLevel + 10))
                                        {
                                            isValid = false;
                                            break;
                                        }
                                    }

                                    checkCoord = neighbourTileData.coord + (direction * 4) + direction;
                                    if (checkCoord.x >= 0 && checkCoord.y >= 0 && checkCoord.x < terrainSize && checkCoord.y < terrainSize)
                                    {
                                        checkTileData = tileDatas[checkCoord.x, checkCoord.y];
                                        if (!checkTileData.IsBelowOrEqualSeaLevel() && !checkTileData.IsAnyAboveHeight(FloorData.seaLevel + 4) && !checkTileData.hasRock)
                                        {
                                            isValid = true;
                                        }
                                        else
                                        {
                                            if (checkTileData.IsAllAboveHeight(FloorData.seaLevel + 10))
                                            {
                                                isValid = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (isValid)
                            {
                                neighbourTileData.AddOccupier(new TerrainGenOccupierWaterContent { typeId = EntityInfo.Type.WATER_CONTENT, waterContentTypeId = waterContentTypeId});
                                amount--;
                                totalAmount--;
                                if (amount <= 0)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    var nextCostSoFar = terrainGenTileDataCostSoFar[currentTileData] + 10;
                    if (!terrainGenTileDataCostSoFar.ContainsKey(neighbourTileData) || nextCostSoFar < terrainGenTileDataCostSoFar[neighbourTileData])
                    {
                        terrainGenTileDataCostSoFar[neighbourTileData] = nextCostSoFar;

                        if (terrainGenTileDataCostSoFar[neighbourTileData] < 150)
                        {
                            int priority = nextCostSoFar + (FloorIntVector2.CheapIntDistance(neighbourTileData.coord, aStartTileData.coord) * 100);
                            if (!terrainGenTileDataFrontier.Contains(neighbourTileData))
                            {
                                terrainGenTileDataFrontier.Enqueue(neighbourTileData, priority);
                            }
                            else
                            {
                                terrainGenTileDataFrontier.UpdatePriority(neighbourTileData, priority);
                            }
                        }
                    }
                }
            }
        }
    }

    public static void ProcessTerrainGenDrawNaturalResources(int terrainSize, TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup, int amount, ref int totalAmount, TerrainGenLandMass landMass, TerrainGenTileData[,] tileDatas, TerrainGenTileData aStartTileData)
    {
        var naturalResourceTypeId = naturalResourceGroup.naturalResourceTypeId;
        var size = UnityEngine.Random.Range(5, 10);
        var naturalResource = new TerrainGenOccupierNaturalResource { naturalResourceTypeId = naturalResourceTypeId, amount = size, coord = aStartTileData.coord };
        aStartTileData.AddOccupier(naturalResource);
        naturalResourceGroup.AddNaturalResource(naturalResource);
        landMass.AddNaturalResource(naturalResourceTypeId, size);
        amount -= size;
        totalAmount -= size;
        if (amount <= 0)
        {
            return;
        }

        terrainGenTileDataCostSoFar.Clear();

        terrainGenTileDataFrontier.Clear();
        terrainGenTileDataFrontier.Enqueue(aStartTileData, 0);

        while (terrainGenTileDataFrontier.Count > 0)
        {
            TerrainGenTileData currentTileData = terrainGenTileDataFrontier.Dequeue();
            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    terrainGenNeighbours.Add(tileDatas[neighbourCoord.x, neighbourCoord.y]);
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                TerrainGenTileData neighbourTileData = terrainGenNeighbours[i];

                if (neighbourTileData.occupiers == null)
                {
                    if (neighbourTileData.IsAllAboveHeight(94) && !neighbourTileData.IsAllAboveHeight(115) && !neighbourTileData.hasRock)
                    {
                        size = UnityEngine.Random.Range(5, 10);
                        naturalResource = new TerrainGenOccupierNaturalResource { naturalResourceTypeId = naturalResourceTypeId, amount = size, coord = neighbourTileData.coord };
                        neighbourTileData.AddOccupier(naturalResource);
                        naturalResourceGroup.AddNaturalResource(naturalResource);
                        landMass.AddNaturalResource(naturalResourceTypeId, size);
                        amount -= size;
                        totalAmount -= size;
                        if (amount <= 0)
                        {
                            return;
                        }

                        var nextCostSoFar = 10 + UnityEngine.Random.Range(0, 50);
                        if (!terrainGenTileDataCostSoFar.ContainsKey(neighbourTileData))
                        {
                            terrainGenTileDataCostSoFar[neighbourTileData] = nextCostSoFar;
                            var priority = nextCostSoFar + (FloorIntVector2.CheapIntDistance(neighbourTileData.coord, aStartTileData.coord) * 20);
                            if (!terrainGenTileDataFrontier.Contains(neighbourTileData))
                                terrainGenTileDataFrontier.Enqueue(neighbourTileData, priority);
                            else
                                terrainGenTileDataFrontier.UpdatePriority(neighbourTileData, priority);
                        }
                    }
                }
            }
        }
    }

    public static void ProcessTerrainGenLandMassLandGroups(int terrainSize, TerrainGenLandMassLandGroup landGroup, TerrainGenTileData[,] tileDatas, HashSet<TerrainGenTileData> availablePlayableTileHash, TerrainGenTileData aStartTileData)
    {
        var currentTilesDataHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        currentTilesDataHash.Add(aStartTileData.coord);
        var frontier = new Queue<TerrainGenTileData>();
        frontier.Clear();
        landGroup.mostWest = aStartTileData.coord;
        landGroup.mostEast = aStartTileData.coord;
        landGroup.mostNorth = aStartTileData.coord;
        landGroup.mostSouth = aStartTileData.coord;
        availablePlayableTileHash.Remove(aStartTileData);
        landGroup.AddTile(aStartTileData);
        frontier.Enqueue(aStartTileData);
        while (frontier.Count > 0)
        {
            TerrainGenTileData currentTileData = frontier.Dequeue();
            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    TerrainGenTileData neighbourTileData = tileDatas[neighbourCoord.x, neighbourCoord.y];
                    if (availablePlayableTileHash.Remove(neighbourTileData))
                    {
                        terrainGenNeighbours.Add(neighbourTileData);
                    }
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                TerrainGenTileData neighbourTileData = terrainGenNeighbours[i];
                landGroup.AddTile(neighbourTileData);
                if (neighbourTileData.coord.x < landGroup.minX)
                {
                    landGroup.minX = neighbourTileData.coord.x;
                }
                if (neighbourTileData.coord.x > landGroup.maxX)
                {
                    landGroup.maxX = neighbourTileData.coord.x;
                }
                if (neighbourTileData.coord.y < landGroup.minY)
                {
                    landGroup.minY = neighbourTileData.coord.y;
                }
                if (neighbourTileData.coord.y > landGroup.maxY)
                {
                    landGroup.maxY = neighbourTileData.coord.y;
                }

                if (neighbourTileData.coord.x < landGroup.mostWest.x)
                {
                    landGroup.mostWest = neighbourTileData.coord;
                }
                if (neighbourTileData.coord.x > landGroup.mostEast.x)
                {
                    landGroup.mostEast = neighbourTileData.coord;
                }
                if (neighbourTileData.coord.y < landGroup.mostNorth.y)
                {
                    landGroup.mostNorth = neighbourTileData.coord;
                }
                if (neighbourTileData.coord.y > landGroup.mostSouth.y)
                {
                    landGroup.mostSouth = neighbourTileData.coord;
                }

                if (currentTilesDataHash.Add(neighbourTileData.coord))
                {
                    frontier.Enqueue(neighbourTileData);
                }
            }
        }
    }

    public static void ProcessNearestOtherLandMassLandGroup(int terrainSize, int landGroupId,
        TerrainGenTileData[,] tileDatas, List<TerrainGenTileData> aStartTileDatas, out TerrainGenTileData resultTileData, HashSet<int> connectedLandMassIdHash)
    {
        resultTileData = null;

        terrainGenTileDataFrontier.Clear();

        terrainGenTileDataCostSoFar.Clear();

        for (int j = 0, jLen = aStartTileDatas.Count; j < jLen; j++)
        {
            var aStartTileData = aStartTileDatas[j];
            if (!terrainGenTileDataCostSoFar.ContainsKey(aStartTileData))
            {
                terrainGenTileDataCostSoFar[aStartTileData] = 0;
                terrainGenTileDataFrontier.Enqueue(aStartTileData, 0);
            }
        }

        while (terrainGenTileDataFrontier.Count > 0)
        {
            TerrainGenTileData currentTileData = terrainGenTileDataFrontier.Dequeue();

            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    terrainGenNeighbours.Add(tileDatas[neighbourCoord.x, neighbourCoord.y]);
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                TerrainGenTileData neighbourTileData = terrainGenNeighbours[i];
                if (neighbourTileData.landMassLandGroupId != -1 && !connectedLandMassIdHash.Contains(neighbourTileData.landMassLandGroupId) && neighbourTileData.landMassLandGroupId != landGroupId)
                {
                    resultTileData = neighbourTileData;
                    connectedLandMassIdHash.Add(landGroupId);
                    return;
                }

                var nextCostSoFar = terrainGenTileDataCostSoFar[currentTileData] + 10;
                if (!terrainGenTileDataCostSoFar.ContainsKey(neighbourTileData) || nextCostSoFar < terrainGenTileDataCostSoFar[neighbourTileData])
                {
                    terrainGenTileDataCostSoFar[neighbourTileData] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar;

                    var priority = estimatedCostToTarget;
                    if (!terrainGenTileDataFrontier.Contains(neighbourTileData))
                        terrainGenTileDataFrontier.Enqueue(neighbourTileData, priority);
                    else
                        terrainGenTileDataFrontier.UpdatePriority(neighbourTileData, priority);
                }
            }
        }
    }

    public static void ProcessTerrainGenLandMassIds(int terrainSize, TerrainGenTileData[,] tileDatas, TerrainGenTileData aStartTileData, TerrainGenLandMass landMass)
    {
        var currentTilesData = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        currentTilesData.Add(aStartTileData.coord);
        var frontier = new Queue<TerrainGenTileData>();
        frontier.Clear();
        frontier.Enqueue(aStartTileData);
        while (frontier.Count > 0)
        {
            TerrainGenTileData currentTileData = frontier.Dequeue();
            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    terrainGenNeighbours.Add(tileDatas[neighbourCoord.x, neighbourCoord.y]);
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                TerrainGenTileData neighbourTileData = terrainGenNeighbours[i];
                if (neighbourTileData.IsBelowSeaLevel())
                {
                    landMass.AddShoreTile(neighbourTileData);
                }
                else if (neighbourTileData.landMassId <= 0)
                {
                    neighbourTileData.landMassId = landMass.id;
                    landMass.AddTile(neighbourTileData);
                    if (neighbourTileData.coord.x < landMass.minX)
                    {
                        landMass.minX = neighbourTileData.coord.x;
                    }
                    if (neighbourTileData.coord.x > landMass.maxX)
                    {
                        landMass.maxX = neighbourTileData.coord.x;
                    }
                    if (neighbourTileData.coord.y < landMass.minY)
                    {
                        landMass.minY = neighbourTileData.coord.y;
                    }
                    if (neighbourTileData.coord.y > landMass.maxY)
                    {
                        landMass.maxY = neighbourTileData.coord.y;
                    }

                    if (currentTilesData.Add(neighbourTileData.coord))
                    {
                        frontier.Enqueue(neighbourTileData);
                    }
                }
            }
        }
    }

    public static void ProcessTerrainGenWaterMassIds(int terrainSize, TerrainGenTileData[,] tileDatas, TerrainGenTileData aStartTileData, TerrainGenWaterMass waterMass)
    {
        var currentTilesData = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        currentTilesData.Add(aStartTileData.coord);
        var frontier = new Queue<TerrainGenTileData>();
        frontier.Clear();
        frontier.Enqueue(aStartTileData);
        while (frontier.Count > 0)
        {
            TerrainGenTileData currentTileData = frontier.Dequeue();
            terrainGenNeighbours.Clear();
            foreach (FloorIntVector2 direction in FloorIntVector2.directions)
            {
                FloorIntVector2 neighbourCoord = currentTileData.coord + direction;
                if (neighbourCoord.x >= 0 && neighbourCoord.y >= 0 && neighbourCoord.x < terrainSize && neighbourCoord.y < terrainSize)
                {
                    terrainGenNeighbours.Add(tileDatas[neighbourCoord.x, neighbourCoord.y]);
                }
            }

            for (int i = 0, iLen = terrainGenNeighbours.Count; i < iLen; i++)
            {
                TerrainGenTileData neighbourTileData = terrainGenNeighbours[i];
                if (!neighbourTileData.IsBelowSeaLevel())
                {
                    waterMass.AddShoreTile(neighbourTileData);
                }
                else if (neighbourTileData.waterMassId <= 0)
                {
                    neighbourTileData.waterMassId = waterMass.id;
                    waterMass.AddTile(neighbourTileData);

                    if (currentTilesData.Add(neighbourTileData.coord))
                    {
                        frontier.Enqueue(neighbourTileData);
                    }
                }
            }
        }
    }

    public static void ProcessFloorTileLayerLandMassIds(FloorTileLayer aStartTileLayer, FloorLandMass landMass)
    {
        var currentFloorTileLayersHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
        currentFloorTileLayersHash.Add(aStartTileLayer.coord);
        var frontier = new Queue<FloorTileLayer>();
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer);
        while (frontier.Count > 0)
        {
            FloorTileLayer currentLayer = frontier.Dequeue();
            neighbours.Clear();
            currentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbourLayer = neighbours[i];
                if (neighbourLayer.parentTile.landMassId <= 0 && !neighbourLayer.IsFullyBelowSeaLevel())
                {
                    neighbourLayer.parentTile.landMassId = landMass.id;
                    if (neighbourLayer.coord.x < landMass.minX)
                    {
                        landMass.minX = neighbourLayer.coord.x;
                    }
                    if (neighbourLayer.coord.x > landMass.maxX)
                    {
                        landMass.maxX = neighbourLayer.coord.x;
                    }
                    if (neighbourLayer.coord.y < landMass.minY)
                    {
                        landMass.minY = neighbourLayer.coord.y;
                    }
                    if (neighbourLayer.coord.y > landMass.maxY)
                    {
                        landMass.maxY = neighbourLayer.coord.y;
                    }

                    if (currentFloorTileLayersHash.Add(neighbourLayer.coord))
                    {
                        frontier.Enqueue(neighbourLayer);
                    }
                }
            }
        }
    }

    public static int CalculateFloorTileLayerRoute(List<FloorTileLayer> _solution, FloorTileLayer startLayer, FloorTileLayer goalLayer, int maxDistance = 25000)
    {
        CalculateFloorTileLayerRouteProc(_solution, startLayer, goalLayer, maxDistance);
        return checkCount;
    }

    public static List<FloorTileLayer> CalculateFloorTileLayerRoute(FloorTileLayer startLayer, FloorTileLayer goalLayer, int maxDistance = 25000, bool isDebug = false)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateFloorTileLayerRouteProc(solution, startLayer, goalLayer, maxDistance, isDebug);

        float timeEnd = Time.realtimeSinceStartup;
        return solution;
    }

    static void CalculateFloorTileLayerRouteProc(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer, int maxDistance = 25000, bool isDebug = false)
    {
        if (aStartTileLayer == aGoalTileLayer)
        {
            _solution.Add(aStartTileLayer);
            return;
        }

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        checkCount = 0;

        if (isDebug)
        {
            debugStrBuilder = new StringBuilder();
        }

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            checkCount++;
            if (checkCount > 1000)
            {
#if UNITY_EDITOR
                UnityEngine.Debug.LogFormat("End of {6} - {4}, frontier:{5} checkCount > 1000 from {0} to {1}, distance: {2},[{3}], / {7} - {8} - {9} - {10}",
                    aStartTileLayer, aGoalTileLayer,
                    FloorIntVector2.CheapIntDistance(aStartTileLayer.coord, aGoalTileLayer.coord),
                    Game.instance.isNewGame, checkCount, frontier.Count, Game.instance.floorLogicFramesSinceStartup,
                    aStartTileLayer.occupier?.type, aStartTileLayer.occupier?.uid, aStartTileLayer.environmentOccupiers?.Count,
                    aStartTileLayer.environmentOccupiers?.Select(e => e.type));
#endif
                return;
            }

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }

                    _solution.Reverse();
                    isDebug = false;
                    return;
                }

                if (!nextTileLayer.isPassable)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope >= FloorData.maxRoamSlope)
                {
                    continue;
                }

                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }
                var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                if (heuristicCostToGoal < 0)
                {
#if UNITY_EDITOR
                    UnityEngine.Debug.LogFormat("Speed changer found! {0} - {1} / {2} - {3}",
                        aStartTileLayer.occupier?.type, aStartTileLayer.occupier?.uid,
                        aStartTileLayer.environmentOccupiers?.Count,
                        aStartTileLayer.environmentOccupiers?.Select(e => e.type), heuristicCostToGoal);
#endif
                }

                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > maxDistance)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }

        isDebug = false;
    }

    public static void CalculateFloorTileLayerInternalRoute(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        if (aStartTileLayer == aGoalTileLayer)
        {
            _solution.Add(aStartTileLayer);
            return;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                int heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                int nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > 5000)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    int estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculateFloorTileLayerNoChecksRoute(FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer)
    {
        solution.Clear();

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        if (aStartTileLayer == aGoalTileLayer)
        {
            solution.Add(aStartTileLayer);
            return solution;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    solution.Reverse();
                    return solution;
                }

                int heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                int nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > 5000)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    int estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
        return solution;
    }

    public static List<FloorTileLayer> CalculateFloorTileLayerRouteOverLandRoutes(FloorTileLayer startLayer,
        FloorTileLayer goalLayer, HashSet<int> occupierUIdHash = null)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateFloorTileLayerRouteOverLandRoutesProc(solution, startLayer, goalLayer, occupierUIdHash);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    public static List<FloorTileLayer> CalculateFloorTileLayerRouteOverLandRoutesHackFix(FloorTileLayer startLayer,
        FloorTileLayer goalLayer, HashSet<int> occupierUIdHash = null)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateFloorTileLayerRouteOverLandRoutesHackFixProc(solution, startLayer, goalLayer, occupierUIdHash);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    public static void CalculateFloorTileLayerRouteOverLandRoutes(List<FloorTileLayer> _solution,
        FloorTileLayer startLayer, FloorTileLayer goalLayer, HashSet<int> occupierUIdHash = null)
    {
        float timeStart = Time.realtimeSinceStartup;
        CalculateFloorTileLayerRouteOverLandRoutesProc(_solution, startLayer, goalLayer, occupierUIdHash);
        float timeEnd = Time.realtimeSinceStartup;
    }

    static void CalculateFloorTileLayerRouteOverLandRoutesProc(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer,
        FloorTileLayer aGoalTileLayer, HashSet<int> occupierUIdHash = null)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetPathNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                if (occupierUIdHash != null && nextTileLayer.occupier != null)
                {
                    if (nextTileLayer.occupier.type == EntityInfo.Type.FLAG
                    || nextTileLayer.occupier.type == EntityInfo.Type.TRACK
                    || occupierUIdHash.Contains(nextTileLayer.occupier.uid))
                    {
                        var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                        var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                        if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                        {
                            costSoFar[nextTileLayer] = nextCostSoFar;
                            var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                            if (!frontier.Contains(nextTileLayer))
                            {
                                frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                            }
                            else
                            {
                                frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                            }
                            cameFrom[nextTileLayer] = currentTileLayer;
                        }
                    }

                    continue;
                }

                {
                    var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                    var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                    {
                        costSoFar[nextTileLayer] = nextCostSoFar;
                        var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                        if (!frontier.Contains(nextTileLayer))
                        {
                            frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                        }
                        cameFrom[nextTileLayer] = currentTileLayer;
                    }
                }
            }
        }
    }

    static void CalculateFloorTileLayerRouteOverLandRoutesHackFixProc(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer,
        FloorTileLayer aGoalTileLayer, HashSet<int> occupierUIdHash = null)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetPathNeighboursHackFix(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                if (occupierUIdHash != null && nextTileLayer.occupier != null)
                {
                    if (nextTileLayer.occupier.type == EntityInfo.Type.FLAG
                    || nextTileLayer.occupier.type == EntityInfo.Type.TRACK
                    || occupierUIdHash.Contains(nextTileLayer.occupier.uid))
                    {
                        var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                        var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                        if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                        {
                            costSoFar[nextTileLayer] = nextCostSoFar;
                            var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                            if (!frontier.Contains(nextTileLayer))
                            {
                                frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                            }
                            else
                            {
                                frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                            }
                            cameFrom[nextTileLayer] = currentTileLayer;
                        }
                    }

                    continue;
                }

                {
                    var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                    var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                    {
                        costSoFar[nextTileLayer] = nextCostSoFar;
                        var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                        if (!frontier.Contains(nextTileLayer))
                        {
                            frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                        }
                        cameFrom[nextTileLayer] = currentTileLayer;
                    }
                }
            }
        }
    }

    public static void CalculateFloorTileLayerRouteOverPaths(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetPathNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }
                if (nextTileLayer.flag != null)
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                int heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                int nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > 30000)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    int estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateFloorTileLayerRouteOverLandRoutesNoFlags(List<FloorTileLayer> _solution, FloorTileLayer aStartTileLayer,
        FloorTileLayer aGoalTileLayer)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);
        if (aStartTileLayer == aGoalTileLayer)
        {
            _solution.Add(aStartTileLayer);
            return;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetPathNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.flag != null)
                {
                    continue;
                }
                if (nextTileLayer == aGoalTileLayer)
                {
                    _solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                int heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                int nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > 30000)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    int estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateFloorTileLayerSeaRoute(FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer,
        FloorIntVector2 currentDirection, int boatHeight, HashSet<FloorIntVector2> goalDirectionsHash, List<FloorTileLayer> _solution)
    {
        if (aStartTileLayer == aGoalTileLayer)
        {
            _solution.Add(aStartTileLayer);
            return;
        }

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        int count = 0;
        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            if (count > 0)
            {
                currentDirection = currentTileLayer.coord - cameFrom[currentTileLayer].coord;
            }

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.upperHeightLeeway < boatHeight)
                {
                    continue;
                }
                if (nextTileLayer.lowerHeightLeeway < 0)
                {
                    continue;
                }

                var cost = 100;
                var directionToNext = nextTileLayer.coord - currentTileLayer.coord;
                if (directionToNext.x != 0 && directionToNext.y != 0)
                {
                    cost += 30;
                }
                if (nextTileLayer.lowerHeightLeeway < 3)
                {
                    cost += 90;
                }

                var nextCostSoFar = costSoFar[currentTileLayer] + cost;
                if (nextTileLayer == aGoalTileLayer)
                {
                    if (goalDirectionsHash != null)
                    {
                        if (!goalDirectionsHash.Contains(directionToNext))
                        {
                            continue;
                        }
                    }

                    cameFrom[nextTileLayer] = currentTileLayer;
                    FloorTileLayer current = nextTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;

                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
            count++;
        }
    }

    public static void CalculateFloorTileLayerHarbourSeaRoute(FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer,
        int boatHeight, List<FloorTileLayer> _solution)
    {
        if (aStartTileLayer == aGoalTileLayer)
        {
            return;
        }

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        int count = 0;
        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                FloorIntVector2 directionToNext = nextTileLayer.coord - currentTileLayer.coord;
                if (nextTileLayer.upperHeightLeeway < boatHeight)
                {
                    continue;
                }
                if (nextTileLayer.lowerHeightLeeway < 0)
                {
                    continue;
                }

                var cost = 100;
                if (directionToNext.x != 0 && directionToNext.y != 0)
                {
                    cost += 30;
                }
                if (nextTileLayer.lowerHeightLeeway <= 3)
                {
                    cost += 90;
                }

                var nextCostSoFar = costSoFar[currentTileLayer] + cost;
                if (nextTileLayer == aGoalTileLayer)
                {
                    cameFrom[nextTileLayer] = currentTileLayer;
                    FloorTileLayer current = nextTileLayer;
                    _solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        _solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    _solution.Reverse();
                    return;
                }

                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;

                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
            count++;
        }
    }

    public static void CalculateInitialMarkerBuoy(FloorTileLayer aStartTileLayer, out FloorTileLayer resultsTile)
    {
        resultsTile = null;

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                FloorIntVector2 directionToNext = nextTileLayer.coord - currentTileLayer.coord;
                if (nextTileLayer.upperHeightLeeway < 10)
                {
                    continue;
                }

                var cost = 100;
                if (directionToNext.x != 0 && directionToNext.y != 0)
                {
                    cost += 30;
                }

                var nextCostSoFar = costSoFar[currentTileLayer] + cost;
                if (nextCostSoFar > 150)
                {
                    if (nextTileLayer.layerBelow == null || nextTileLayer.layerBelow.IsFullyBelowSeaLevel())
                    {
                        resultsTile = nextTileLayer;
                        return;
                    }
                }

                if (!costSoFar.ContainsKey(nextTileLayer))
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aStartTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateFloorTileLayerMarkerBuoys(FloorTileLayer aStartTileLayer, FloorTileLayer dockingLayer,
        bool isCustom, int numRequired, List<FloorTileLayer> resultsTiles)
    {
        if (aStartTileLayer == null)
        {
            return;
        }

        var dockingCoord = dockingLayer.coord;

        successLayersHash.Clear();

        if (aStartTileLayer.layerBelow == null || aStartTileLayer.layerBelow.IsFullyBelowWater())
        {
            successLayersHash.Add(aStartTileLayer);

            if (!isCustom)
            {
                resultsTiles.Add(aStartTileLayer);
            }

            numRequired--;
            if (numRequired <= 0)
            {
                return;
            }
        }

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        int count = 0;
        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                FloorIntVector2 directionToNext = nextTileLayer.coord - currentTileLayer.coord;
                if (nextTileLayer.upperHeightLeeway < 10)
                {
                    continue;
                }

                var cost = 100;
                if (directionToNext.x != 0 && directionToNext.y != 0)
                {
                    cost += 30;
                }

                var nextCostSoFar = costSoFar[currentTileLayer] + cost;
                if (nextCostSoFar > 4000)
                {
                    continue;
                }

                if (FloorIntVector2.Distance(nextTileLayer.coord, dockingCoord) > 1.5f)
                {
                    if (!successLayersHash.Contains(nextTileLayer))
                    {
                        if (nextTileLayer.layerBelow == null || nextTileLayer.layerBelow.IsFullyBelowSeaLevel())
                        {
                            resultsTiles.Add(nextTileLayer);
                            successLayersHash.Add(nextTileLayer);

                            numRequired--;
                            if (numRequired == 0)
                            {
                                return;
                            }
                        }
                    }
                }

                if (!costSoFar.ContainsKey(nextTileLayer))
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aStartTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
            count++;
        }
    }

    public static FloorTileLayer FindConnectedFloorTileLayerByCoord(FloorTileLayer startLayer, FloorIntVector2 goalCoord, int maxSearch = 200)
    {
        float timeStart = Time.realtimeSinceStartup;

        FloorTileLayer resultTile = FindConnectedFloorTileLayerByCoordProc(startLayer, goalCoord);

        float timeEnd = Time.realtimeSinceStartup;

        return resultTile;
    }

    private static FloorTileLayer FindConnectedFloorTileLayerByCoordProc(FloorTileLayer aStartTileLayer, FloorIntVector2 aGoalCoord)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom2.Clear();
        costSoFar2.Clear();

        neighbours2.Clear();

        cameFrom2[aStartTileLayer] = aStartTileLayer;
        costSoFar2[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            tempCurrentLayer2 = frontier.Dequeue();
            if (tempCurrentLayer2.coord == aGoalCoord)
            {
                return tempCurrentLayer2;
            }

            neighbours2.Clear();
            tempCurrentLayer2.GetNeighbours(neighbours2);
            for (int i = 0, iLen = neighbours2.Count; i < iLen; i++)
            {
                tempNextLayer2 = neighbours2[i];

                if (tempNextLayer2.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                var nextCostSoFar = costSoFar2[tempCurrentLayer2];
                var estimatedCostToTarget = FloorIntVector2.VeryCheapDistance(aGoalCoord, tempNextLayer2.coord);
                if (estimatedCostToTarget > 5)
                {
                    continue;
                }

                if (!costSoFar2.ContainsKey(tempNextLayer2) || nextCostSoFar < costSoFar2[tempNextLayer2])
                {
                    costSoFar2[tempNextLayer2] = nextCostSoFar;
                    var priority = nextCostSoFar + estimatedCostToTarget * 10;

                    if (!frontier.Contains(tempNextLayer2))
                    {
                        frontier.Enqueue(tempNextLayer2, priority);
                    }
                    else
                    {
                        frontier.UpdatePriority(tempNextLayer2, priority);
                    }
                    cameFrom2[tempNextLayer2] = tempCurrentLayer2;
                }
            }
        }

        return null;
    }

    public static List<FloorTileLayer> FindAllConnectedFloorTileLayerByCoord(FloorTileLayer startLayer)
    {
        float timeStart = Time.realtimeSinceStartup;

        List<FloorTileLayer> resultTiles = FindAllConnectedFloorTileLayerByCoordProc(startLayer);

        float timeEnd = Time.realtimeSinceStartup;

        return resultTiles;
    }

    private static List<FloorTileLayer> FindAllConnectedFloorTileLayerByCoordProc(FloorTileLayer aStartTileLayer)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        HashSet<FloorTileLayer> hashedTileLayers = new HashSet<FloorTileLayer>() { aStartTileLayer };
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentLayer = frontier.Dequeue();

            neighbours.Clear();
            currentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbour = neighbours[i];

                if(!hashedTileLayers.Contains(neighbour))
                {
                    hashedTileLayers.Add(neighbour);
                    frontier.Enqueue(neighbour, 0);
                }
            }
        }

        return new List<FloorTileLayer>(hashedTileLayers);
    }

    public static List<FloorTileLayer> CalculateFloorTileLayerRouteForRoads(Player player, AI2LogicData ai2LogicData,
        FloorTileLayer startLayer, FloorTileLayer goalLayer, int drawingPathUId)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateFloorTileLayerRouteForRoads(solution, player, ai2LogicData, startLayer, goalLayer, drawingPathUId);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    public static void CalculateFloorTileLayerRouteForRoads(List<FloorTileLayer> _solution,
        Player player, AI2LogicData ai2LogicData, FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer, int drawingPathUId)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        if (aStartTileLayer.maxSlope > FloorData.maxPathSlope)
        {
            return;
        }

        if (aGoalTileLayer.maxSlope > FloorData.maxPathSlope)
        {
            return;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            if (currentTileLayer == aGoalTileLayer)
            {
                FloorTileLayer current = currentTileLayer;
                _solution.Add(current);
                int x = 0;
                while ((cameFrom[current] != current) && x < 1000)
                {
                    _solution.Add(cameFrom[current]);
                    current = cameFrom[current];
                    x++;
                }
                _solution.Reverse();
                return;
            }

            neighbours.Clear();
            currentTileLayer.GetNeighboursForPath(neighbours);
            if (currentTileLayer.type == FloorTileLayer.Type.LAND)
            {
                unconnectedNeighbours.Clear();
                currentTileLayer.GetNonConnectedTopLandNeighbours(unconnectedNeighbours);

                foreach (var nextLayer in unconnectedNeighbours)
                {
                    if (nextLayer.IsBelowWater())
                    {
                        continue;
                    }

                    bool bridgeNeighbourExists = false;
                    foreach (var neighbour in nextLayer.GetNeighbours())
                    {
                        if (neighbour.type == FloorTileLayer.Type.ROAD_BRIDGE || neighbour.type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION)
                        {
                            bridgeNeighbourExists = true;
                            break;
                        }
                    }
                    if (bridgeNeighbourExists)
                    {
                        continue;
                    }

                    if (nextLayer.HasBannedNeighbourDirection(currentTileLayer.coord - nextLayer.coord))
                    {
                        continue;
                    }

                    var append = true;
                    foreach (var existedNeighbour in neighbours)
                    {
                        if (nextLayer == existedNeighbour)
                        {
                            append = false;
                            break;
                        }
                    }

                    if (!append)
                    {
                        continue;
                    }

                    var direction = (nextLayer.coord - currentTileLayer.coord);
                    var heightDiff = 0;
                    var heightDiffMax = 10;
                    bool isHeightDiffTooBig = false;
                    if (direction == FloorIntVector2.NORTH)
                    {
                        heightDiff = nextLayer.upperHeightData[2] - currentTileLayer.upperHeightData[0];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[3] - currentTileLayer.upperHeightData[1];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(2, currentTileLayer.upperHeightData[0]))
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(3, currentTileLayer.upperHeightData[1]))
                        {
                            isHeightDiffTooBig = true;
                        }
                    }
                    else if (direction == FloorIntVector2.EAST)
                    {
                        heightDiff = nextLayer.upperHeightData[0] - currentTileLayer.upperHeightData[1];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[2] - currentTileLayer.upperHeightData[3];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(0, currentTileLayer.upperHeightData[1]))
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(2, currentTileLayer.upperHeightData[3]))
                        {
                            isHeightDiffTooBig = true;
                        }
                    }
                    else if (direction == FloorIntVector2.SOUTH)
                    {
                        heightDiff = nextLayer.upperHeightData[0] - currentTileLayer.upperHeightData[2];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[1] - currentTileLayer.upperHeightData[3];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(0, currentTileLayer.upperHeightData[2]))
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(1, currentTileLayer.upperHeightData[3]))
                        {
                            isHeightDiffTooBig = true;

                        }
                    }
                    else if (direction == FloorIntVector2.WEST)
                    {
                        heightDiff = nextLayer.upperHeightData[1] - currentTileLayer.upperHeightData[0];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[3] - currentTileLayer.upperHeightData[2];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(1, currentTileLayer.upperHeightData[0]))
                        {
                            isHeightDiffTooBig = true;
                        }

                        if (nextLayer.WouldCornerHeightChangeOtherCorners(3, currentTileLayer.upperHeightData[2]))
                        {
                            isHeightDiffTooBig = true;
                        }
                    }

                    if (!isHeightDiffTooBig)
                    {
                        neighbours.Add(nextLayer);
                    }
                }
            }

            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];

                var occupier = nextTileLayer.occupier;
                if (ai2LogicData != null && ai2LogicData.IsCoordReservationBlockingRoadPath(nextTileLayer.coord))
                {
                    continue;
                }

                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope > FloorData.maxPathSlope)
                {
                    continue;
                }

                if (nextTileLayer.waypointedLandRouteTypeId != LandRouteID._None)
                {
                    continue;
                }

                if(occupier != null)
                {
                    if (nextTileLayer == aGoalTileLayer)
                    {
                        if (nextTileLayer.flag == null)
                        {
                            continue;
                        }
                    }
                    else if (occupier.type != EntityInfo.Type.TRACK)
                    {
                        continue;
                    }
                    else if(occupier.type == EntityInfo.Type.TRACK)
                    {
                        if(currentTileLayer.occupier != null && currentTileLayer.occupier.type == EntityInfo.Type.TRACK)
                        {
                            continue;
                        }
                        bool adjacentToStation = false;
                        var smallTrainStations = player.buildingsDict[BuildingID.Small_Train_Station];
                        foreach(var station in smallTrainStations)
                        {
                            foreach(var structure in station.structuresData.structures)
                            {
                                if((structure as TrainPlatformLayer).IsTrackAdjacent(nextTileLayer))
                                {
                                    adjacentToStation = true;
                                    break;
                                }
                            }
                        }
                        if(adjacentToStation)
                        {
                            continue;
                        }
                    }
                }
                else if(nextTileLayer.landRouteTypeId.IsRoad() || nextTileLayer.preparedLandRouteTypeId.IsRoad() || nextTileLayer.IsPreparedOccupied())
                {
                    continue;
                }

                var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateFloorTileLayerRouteForPaths(List<FloorTileLayer> _solution,
        Player player, AI2LogicData ai2LogicData, FloorTileLayer aStartTileLayer, FloorTileLayer aGoalTileLayer, int drawingPathUId, List<FloorTileLayer> excludes = null)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        if (aStartTileLayer.maxSlope > FloorData.maxPathSlope)
        {
            return;
        }

        if (aGoalTileLayer.maxSlope > FloorData.maxPathSlope)
        {
            return;
        }

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            if (currentTileLayer == aGoalTileLayer)
            {
                FloorTileLayer current = currentTileLayer;
                _solution.Add(current);
                int x = 0;
                while ((cameFrom[current] != current) && x < 1000)
                {
                    _solution.Add(cameFrom[current]);
                    current = cameFrom[current];
                    x++;
                }
                _solution.Reverse();
                return;
            }

            neighbours.Clear();
            currentTileLayer.GetNeighboursForPath(neighbours);
            if (currentTileLayer.type == FloorTileLayer.Type.LAND)
            {
                unconnectedNeighbours.Clear();
                currentTileLayer.GetNonConnectedTopLandNeighbours(unconnectedNeighbours);

                foreach (var nextLayer in unconnectedNeighbours)
                {
                    if (nextLayer.IsBelowWater())
                    {
                        continue;
                    }

                    bool bridgeNeighbourExists = false;
                    foreach (var neighbour in nextLayer.GetNeighbours())
                    {
                        if (neighbour.type == FloorTileLayer.Type.ROAD_BRIDGE || neighbour.type == FloorTileLayer.Type.ROAD_BRIDGE_CONSTRUCTION)
                        {
                            bridgeNeighbourExists = true;
                            break;
                        }
                    }
                    if (bridgeNeighbourExists)
                    {
                        continue;
                    }

                    if (currentTileLayer.HasNeighbour(currentTileLayer.coord - nextLayer.coord))
                    {
                        continue;
                    }

                    if (nextLayer.HasBannedNeighbourDirection(currentTileLayer.coord - nextLayer.coord))
                    {
                        continue;
                    }

                    var append = true;
                    foreach (var existedNeighbour in neighbours)
                    {
                        if (nextLayer == existedNeighbour)
                        {
                            append = false;
                            break;
                        }
                    }

                    if (!append)
                    {
                        continue;
                    }

                    var direction = (nextLayer.coord - currentTileLayer.coord);
                    var heightDiff = 0;
                    var heightDiffMax = 10;
                    bool isHeightDiffTooBig = false;
                    if (direction == FloorIntVector2.NORTH)
                    {
                        heightDiff = nextLayer.upperHeightData[2] - currentTileLayer.upperHeightData[0];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[3] - currentTileLayer.upperHeightData[1];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }
                    }
                    else if (direction == FloorIntVector2.EAST)
                    {
                        heightDiff = nextLayer.upperHeightData[0] - currentTileLayer.upperHeightData[1];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[2] - currentTileLayer.upperHeightData[3];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }
                    }
                    else if (direction == FloorIntVector2.SOUTH)
                    {
                        heightDiff = nextLayer.upperHeightData[0] - currentTileLayer.upperHeightData[2];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[1] - currentTileLayer.upperHeightData[3];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }
                    }
                    else if (direction == FloorIntVector2.WEST)
                    {
                        heightDiff = nextLayer.upperHeightData[1] - currentTileLayer.upperHeightData[0];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }

                        heightDiff = nextLayer.upperHeightData[3] - currentTileLayer.upperHeightData[2];
                        if (heightDiff > heightDiffMax || heightDiff < -heightDiffMax)
                        {
                            isHeightDiffTooBig = true;
                        }
                    }

                    if (!isHeightDiffTooBig)
                    {
                        neighbours.Add(nextLayer);
                    }
                }
            }

            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];

                if (excludes != null && excludes.Contains(nextTileLayer))
                {
                    continue;
                }

                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (ai2LogicData != null && ai2LogicData.IsCoordReservationBlockingRoadPath(nextTileLayer.coord))
                {
                    continue;
                }

                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope > FloorData.maxPathSlope)
                {
                    continue;
                }

                if(nextTileLayer.isPassable == false)
                {
                    continue;
                }

                if(nextTileLayer.occupier != null)
                {
                    if (nextTileLayer == aGoalTileLayer)
                    {
                        if (nextTileLayer.flag == null)
                        {
                            continue;
                        }
                    }
                    else if (nextTileLayer.occupier.type != EntityInfo.Type.TRACK)
                    {
                        continue;
                    }
                    else if (nextTileLayer.occupier.type == EntityInfo.Type.TRACK)
                    {
                        if (currentTileLayer.occupier != null && currentTileLayer.occupier.type == EntityInfo.Type.TRACK)
                        {
                            continue;
                        }
                    }
                }

                var heuristicCostToGoal = (100 + currentTileLayer.GetCostToNeighbour(nextTileLayer));
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + (FloorTileLayer.Distance(nextTileLayer, aGoalTileLayer) * 100);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateNearestTree(List<FloorTileLayer> _solution, Player player, FloorTileLayer startLayer,
        int maxDistance, HashSet<FloraID> matchFloraIdHash, ref Tree foundTree)
    {
        float timeStart = Time.realtimeSinceStartup;
        CalculateNearestTreeProc(_solution, player, startLayer, maxDistance, matchFloraIdHash, ref foundTree);

        float timeEnd = Time.realtimeSinceStartup;
    }

    public static List<FloorTileLayer> CalculateNearestTree(Player player, FloorTileLayer startLayer,
        int maxDistance, ref Tree foundTree)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateNearestTreeProc(solution, player, startLayer, maxDistance, null, ref foundTree);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    private static void CalculateNearestTreeProc(List<FloorTileLayer> _solution, Player player,
        FloorTileLayer aStartTileLayer, int maxDistance, HashSet<FloraID> matchFloraIdHash, ref Tree foundTree)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.HasOccupier(out Tree tree))
                {
                    if (tree.CanChopDown())
                    {
                        if (matchFloraIdHash == null || matchFloraIdHash.Contains(tree.typeId))
                        {
                            foundTree = tree;
                            _solution.Add(nextTileLayer);
                            FloorTileLayer current = currentTileLayer;
                            _solution.Add(current);
                            int x = 0;
                            while ((cameFrom[current] != current) && x < 1000)
                            {
                                _solution.Add(cameFrom[current]);
                                current = cameFrom[current];
                                x++;
                            }
                            _solution.Reverse();
                            return;
                        }
                    }
                }

                if (nextTileLayer.IsFullyBelowWater())
                {
                    continue;
                }

                if (!nextTileLayer.isPassable)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope >= FloorData.maxRoamSlope)
                {
                    continue;
                }

                if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance)
                {
                    continue;
                }

                var heuristicCostToGoal = 100;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateNearestWaterContent(Player player, FloorTileLayer aStartTileLayer,
        int maxDistance, int boatHeight, ref WaterContent foundWaterContent, ref List<FloorTileLayer> route)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        route.Clear();

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != null && nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT))
                {
                    var waterContent = nextTileLayer.environmentOccupiers[0] as WaterContent;
                    if (waterContent.occupierData.mainBaseLayer == nextTileLayer)
                    {
                        var fishProviderData = waterContent.fishProviderData;
                        if (fishProviderData != null && fishProviderData.locationType == WaterContentFishProviderDataInfo.LocationType.Deep)
                        {
                            foundWaterContent = waterContent;
                            route.Add(nextTileLayer);
                            FloorTileLayer current = currentTileLayer;
                            route.Add(current);
                            int x = 0;
                            while ((cameFrom[current] != current) && x < 1000)
                            {
                                route.Add(cameFrom[current]);
                                current = cameFrom[current];
                                x++;
                            }
                            route.Reverse();
                            return;
                        }
                    }
                }

                if (nextTileLayer.upperHeightLeeway < boatHeight)
                {
                    continue;
                }
                if (nextTileLayer.lowerHeightLeeway < 0)
                {
                    continue;
                }

                var cost = 100;
                var directionToNext = nextTileLayer.coord - currentTileLayer.coord;
                if (directionToNext.x != 0 && directionToNext.y != 0)
                {
                    cost += 30;
                }
                if (nextTileLayer.lowerHeightLeeway < 3)
                {
                    cost += 90;
                }

                if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance)
                {
                    continue;
                }

                int nextCostSoFar = costSoFar[currentTileLayer] + cost;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    int estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateEntitiesOnPathFromLayer(Player player, FloorTileLayer aStartTileLayer,
        int maxDistance, ref List<Building> foundBuildings, ref List<RoadBridge> foundRoadBridges)
    {
        frontier.Clear();

        cameFrom.Clear();
        costSoFar.Clear();

        if (aStartTileLayer.type == FloorTileLayer.Type.LAND)
        {
            neighbours.Clear();
            aStartTileLayer.GetNonConnectedTopLandNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];

                if (nextTileLayer.occupier != null)
                {
                    if (nextTileLayer.HasOccupier(out Building building))
                    {
                        foundBuildings.Add(building);
                    }
                }
                else if (nextTileLayer.landRouteTypeId != LandRouteID._None && nextTileLayer.landRouteTypeId != LandRouteID._INTERNAL)
                {
                    frontier.Enqueue(nextTileLayer, i);
                    cameFrom[nextTileLayer] = nextTileLayer;
                    costSoFar[nextTileLayer] = 0;
                }
            }

            neighbours.Clear();
            aStartTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (!cameFrom.ContainsKey(nextTileLayer))
                {
                    if (nextTileLayer.TryGetSoftOccupier(out RoadBridgeSegment roadBridgeSegment))
                    {
                        foundRoadBridges.Add(roadBridgeSegment.parentRoadBridge);
                    }
                    else if (nextTileLayer.landRouteTypeId != LandRouteID._None && nextTileLayer.landRouteTypeId != LandRouteID._INTERNAL)
                    {
                        frontier.Enqueue(nextTileLayer, i);
                        cameFrom[nextTileLayer] = nextTileLayer;
                        costSoFar[nextTileLayer] = 0;
                    }
                }
            }
        }

        debugCount = 0;
        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetPathNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.occupier != null)
                {
                    if (nextTileLayer.HasOccupier(out Building building))
                    {
                        foundBuildings.Add(building);
                    }
                }
                else if (nextTileLayer.TryGetSoftOccupier(out RoadBridgeSegment roadBridgeSegment))
                {
                    foundRoadBridges.Add(roadBridgeSegment.parentRoadBridge);
                }
                else if (nextTileLayer.landRouteTypeId != LandRouteID._None && nextTileLayer.landRouteTypeId != LandRouteID._INTERNAL)
                {
                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                    if (nextCostSoFar > maxDistance)
                    {
                        continue;
                    }
                    if (!costSoFar.ContainsKey(nextTileLayer))
                    {
                        costSoFar[nextTileLayer] = nextCostSoFar;
                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                        if (!frontier.Contains(nextTileLayer))
                        {
                            frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                        }
                        cameFrom[nextTileLayer] = currentTileLayer;
                    }
                }
            }
        }
    }

    public static void CalculateFlagsAndBuildingsOnPath(Player player, FloorTileLayer aStartTileLayer,
        int maxDistance, ref List<BuildingTransportConnectionResult> results)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        foundFlagsHash.Clear();
        foundBuildingsHash.Clear();

        if (aStartTileLayer.occupier != null && aStartTileLayer.occupier.type == EntityInfo.Type.FLAG)
        {
            var startFlag = aStartTileLayer.occupier as Flag;
            if (foundFlagsHash.Add(startFlag))
            {
                if (startFlag.ownerData.owner == player)
                {
                    var newBuildingTransportConnectionResult = ReusableData.GetBuildingTransportConnectionResult();
                    newBuildingTransportConnectionResult.flag = startFlag;
                    newBuildingTransportConnectionResult.cost = 60;
                    newBuildingTransportConnectionResult.route.Add(aStartTileLayer);
                    results.Add(newBuildingTransportConnectionResult);
                    return;
                }
            }
        }

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetPathNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.occupier != null && nextTileLayer.occupier.type == EntityInfo.Type.FLAG)
                {
                    var flag = nextTileLayer.occupier as Flag;
                    if (foundFlagsHash.Add(flag))
                    {
                        if (flag.ownerData.owner == player)
                        {
                            var newBuildingTransportConnectionResult = ReusableData.GetBuildingTransportConnectionResult();
                            newBuildingTransportConnectionResult.flag = flag;
                            newBuildingTransportConnectionResult.cost = (costSoFar[currentTileLayer] + 1) * 60;
                            newBuildingTransportConnectionResult.route.Add(nextTileLayer);
                            FloorTileLayer current = currentTileLayer;
                            newBuildingTransportConnectionResult.route.Add(current);
                            int x = 0;
                            while ((cameFrom[current] != current) && x < 1000)
                            {
                                newBuildingTransportConnectionResult.route.Add(cameFrom[current]);
                                current = cameFrom[current];
                                x++;
                            }
                            results.Add(newBuildingTransportConnectionResult);
                        }
                    }
                }
                else if (nextTileLayer.occupier != null && nextTileLayer.occupier.type == EntityInfo.Type.BUILDING &&
                    (nextTileLayer.occupier as Building).state != Building.State.DESTROYED)
                {
                    var building = nextTileLayer.occupier as Building;
                    if (building.occupierData.IsEntranceLayer(currentTileLayer))
                    {
                        if (foundBuildingsHash.Add(building))
                        {
                            if (building.ownerData.owner == player)
                            {
                                var newBuildingTransportConnectionResult = ReusableData.GetBuildingTransportConnectionResult();
                                newBuildingTransportConnectionResult.building = building;
                                newBuildingTransportConnectionResult.cost = (costSoFar[currentTileLayer] + 1) * 60;
                                newBuildingTransportConnectionResult.route.Add(nextTileLayer);
                                FloorTileLayer current = currentTileLayer;
                                newBuildingTransportConnectionResult.route.Add(current);
                                int x = 0;
                                while ((cameFrom[current] != current) && x < 1000)
                                {
                                    newBuildingTransportConnectionResult.route.Add(cameFrom[current]);
                                    current = cameFrom[current];
                                    x++;
                                }
                                results.Add(newBuildingTransportConnectionResult);
                            }
                        }
                    }
                }
                else
                {
                    if (nextTileLayer.landRouteTypeId.IsRoad())
                    {
                        var route = nextTileLayer.roads[0];
                        if (foundFlagsHash.Add(route.flag1))
                        {
                            ReusableData.tempLayers.Clear();
                            route.GetTilesToFlag(ReusableData.tempLayers, route.flag1, nextTileLayer);

                            var newBuildingTransportConnectionResult = ReusableData.GetBuildingTransportConnectionResult();
                            newBuildingTransportConnectionResult.flag = route.flag1;
                            newBuildingTransportConnectionResult.cost = (costSoFar[currentTileLayer] + 1 + ReusableData.tempLayers.Count) * 60;
                            newBuildingTransportConnectionResult.route.Add(nextTileLayer);
                            FloorTileLayer current = currentTileLayer;
                            newBuildingTransportConnectionResult.route.Add(current);
                            int x = 0;
                            while ((cameFrom[current] != current) && x < 1000)
                            {
                                newBuildingTransportConnectionResult.route.Add(cameFrom[current]);
                                current = cameFrom[current];
                                x++;
                            }
                            results.Add(newBuildingTransportConnectionResult);
                        }

                        if (foundFlagsHash.Add(route.flag2))
                        {
                            ReusableData.tempLayers.Clear();
                            route.GetTilesToFlag(ReusableData.tempLayers, route.flag2, nextTileLayer);

                            var newBuildingTransportConnectionResult = ReusableData.GetBuildingTransportConnectionResult();
                            newBuildingTransportConnectionResult.flag = route.flag2;
                            newBuildingTransportConnectionResult.cost = (costSoFar[currentTileLayer] + 1 + ReusableData.tempLayers.Count) * 60;
                            newBuildingTransportConnectionResult.route.Add(nextTileLayer);
                            FloorTileLayer current = currentTileLayer;
                            newBuildingTransportConnectionResult.route.Add(current);
                            int x = 0;
                            while ((cameFrom[current] != current) && x < 1000)
                            {
                                newBuildingTransportConnectionResult.route.Add(cameFrom[current]);
                                current = cameFrom[current];
                                x++;
                            }
                            results.Add(newBuildingTransportConnectionResult);
                        }
                    }

                    if (nextTileLayer.landRouteTypeId.IsPath() || nextTileLayer.landRouteTypeId.IsRoad())
                    {
                        var heuristicCostToGoal = 1;
                        var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                        if (nextCostSoFar <= maxDistance)
                        {
                            if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                            {
                                costSoFar[nextTileLayer] = nextCostSoFar;
                                var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                                if (!frontier.Contains(nextTileLayer))
                                {
                                    frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                                }
                                else
                                {
                                    frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                                }
                                cameFrom[nextTileLayer] = currentTileLayer;
                            }
                        }
                    }
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculateBuildingAccessibleOnDirtPath(Player player, FloorTileLayer startLayer,
        Building targetBuilding, int maxDistance)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculateBuildingAccessibleOnDirtPathProc(player, startLayer, targetBuilding, maxDistance);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    private static void CalculateBuildingAccessibleOnDirtPathProc(Player player, FloorTileLayer aStartTileLayer, Building targetBuildng, int maxDistance)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.occupier != null)
                {
                    if (nextTileLayer.occupier == targetBuildng)
                    {
                        solution.Add(nextTileLayer);
                        FloorTileLayer current = currentTileLayer;
                        solution.Add(current);
                        int x = 0;
                        while ((cameFrom[current] != current) && x < 1000)
                        {
                            solution.Add(cameFrom[current]);
                            current = cameFrom[current];
                            x++;
                        }
                        solution.Reverse();
                        return;
                    }
                    else
                    {
                        if (nextTileLayer.occupier.type == EntityInfo.Type.FLAG)
                        {
                            continue;
                        }
                    }
                }

                if (nextTileLayer.landRouteTypeId == LandRouteID._None)
                {
                    continue;
                }

                if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance)
                {
                    continue;
                }

                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateNearestAvailableRoad(List<FloorTileLayer> _solution, Player player, AI2LogicData ai2LogicData,
        FloorTileLayer aStartTileLayer, int maxDistance, int minDistanceForFlag, HashSet<FloorTileLayer> excludeLayerHash, ref Flag resultFlag)
    {
        _solution.Clear();

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }
                if (excludeLayerHash.Contains(nextTileLayer))
                {
                    continue;
                }

                if (nextTileLayer.landRouteTypeId.IsRoad() && nextTileLayer != aStartTileLayer)
                {
                    if (costSoFar[currentTileLayer] <= minDistanceForFlag || nextTileLayer.flag != null)
                    {
                        resultFlag = nextTileLayer.flag;
                        _solution.Add(nextTileLayer);
                        FloorTileLayer current = currentTileLayer;
                        _solution.Add(current);
                        int x = 0;
                        while ((cameFrom[current] != current) && x < 1000)
                        {
                            _solution.Add(cameFrom[current]);
                            current = cameFrom[current];
                            x++;
                        }
                        _solution.Reverse();
                        return;
                    }

                    continue;
                }

                if(ai2LogicData.IsCoordReservationBlockingRoadPath(nextTileLayer.coord))
                {
                    continue;
                }

                if(nextTileLayer.IsBelowWater())
                {
                    continue;
                }

                if(nextTileLayer.CanPlaceLandRoute(ref ReusableData.tempFloorTileLayerLandRoutePlacementError) == false)
                {
                    continue;
                }

                if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance)
                {
                    continue;
                }
                
                if(nextTileLayer.maxSlope >= FloorData.maxPathSlope)
                {
                    continue;
                }

                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateNearestAvailableFlag(List<FloorTileLayer> _solution, Player player, AI2LogicData ai2LogicData,
        FloorTileLayer aStartTileLayer, int maxDistance, int minDistanceForFlag, HashSet<FloorTileLayer> excludeLayerHash, ref Flag resultFlag)
    {
        _solution.Clear();

        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }
                if (!excludeLayerHash.Contains(nextTileLayer))
                {
                    if (nextTileLayer.landRouteTypeId.IsRoad() && nextTileLayer.flag == null)
                    {
                    }
                    else if (nextTileLayer.flag != null && nextTileLayer != aStartTileLayer && !nextTileLayer.flag.isDestroyed)
                    {
                        resultFlag = nextTileLayer.flag;
                        _solution.Add(nextTileLayer);
                        FloorTileLayer current = currentTileLayer;
                        _solution.Add(current);
                        int x = 0;
                        while ((cameFrom[current] != current) && x < 1000)
                        {
                            _solution.Add(cameFrom[current]);
                            current = cameFrom[current];
                            x++;
                        }
                        _solution.Reverse();
                        return;
                    }
                    else
                    {
                        if (ai2LogicData != null)
                        {
                            if (ai2LogicData.IsCoordReservationBlockingRoadPath(nextTileLayer.coord))
                            {
                                continue;
                            }
                        }

                        if (nextTileLayer.IsBelowWater() ||
                            nextTileLayer.CanPlaceLandRoute(ref ReusableData.tempFloorTileLayerLandRoutePlacementError) == false ||
                            FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance ||
                            nextTileLayer.maxSlope >= FloorData.maxPathSlope)
                        {
                            continue;
                        }

                        var heuristicCostToGoal = 1;
                        var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                        if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                        {
                            costSoFar[nextTileLayer] = nextCostSoFar;
                            var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                            if (!frontier.Contains(nextTileLayer))
                            {
                                frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                            }
                            else
                            {
                                frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                            }
                            cameFrom[nextTileLayer] = currentTileLayer;
                        }
                    }
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculateNearestAvailableLandRouteToUpgrade(Player player,
        LandRouteID upgradeLandRouteTypeId, LandRouteID upgradePathTypeId, FloorTileLayer startLayer,
        int maxDistance, ref List<FloorTileLayer> resultLayerList)
    {
        float timeStart = Time.realtimeSinceStartup;

        resultLayerList.Clear();
        CalculateNearestAvailableRoadToUpgradeProc(player, upgradeLandRouteTypeId,
            upgradePathTypeId, startLayer, maxDistance, ref resultLayerList);

        float timeEnd = Time.realtimeSinceStartup;

        return resultLayerList;
    }

    static void CalculateNearestAvailableRoadToUpgradeProc(Player player, LandRouteID upgradeLandRouteTypeId,
        LandRouteID upgradePathTypeId, FloorTileLayer aStartTileLayer, int maxDistance, ref List<FloorTileLayer> resultLayerList)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.CanImproveLandRoute(player, upgradeLandRouteTypeId, upgradePathTypeId) && !nextTileLayer.IsReservedBy())
                {
                    resultLayerList.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    resultLayerList.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        resultLayerList.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    resultLayerList.Reverse();
                    return;
                }

                if (nextTileLayer.landRouteTypeId != LandRouteID._None && nextTileLayer.isPassable)
                {
                    var nextCostSoFar = costSoFar[currentTileLayer] + 1;
                    if (nextCostSoFar > maxDistance)
                    {
                        continue;
                    }
                    if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                    {
                        costSoFar[nextTileLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                        if (!frontier.Contains(nextTileLayer))
                        {
                            frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                        }

                        cameFrom[nextTileLayer] = currentTileLayer;
                    }
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculateNearestAvailablePath(Player player, AI2LogicData ai2LogicData,
        FloorTileLayer startLayer, int maxDistance, HashSet<FloorIntVector2> tempCoordBannedHash)
    {
        solution.Clear();
        CalculateNearestAvailablePathProc(player, ai2LogicData, startLayer, maxDistance, tempCoordBannedHash);
        return solution;
    }

    private static void CalculateNearestAvailablePathProc(Player player, AI2LogicData ai2LogicData, FloorTileLayer aStartTileLayer,
        int maxDistance, HashSet<FloorIntVector2> tempCoordBannedHash)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.landRouteTypeId != LandRouteID._None && nextTileLayer.landRouteTypeId != LandRouteID._INTERNAL
                    && nextTileLayer != aStartTileLayer)
                {
                    solution.Add(nextTileLayer);
                    FloorTileLayer current = currentTileLayer;
                    solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    solution.Reverse();
                    return;
                }

                if (tempCoordBannedHash.Contains(nextTileLayer.coord))
                {
                    continue;
                }

                if (ai2LogicData.IsCoordReservationBlockingRoadPath(nextTileLayer.coord))
                {
                    continue;
                }

                if (nextTileLayer.IsBelowWater())
                {
                    continue;
                }

                if (nextTileLayer.CanPlaceLandRoute(ref ReusableData.tempFloorTileLayerLandRoutePlacementError) == false)
                {
                    continue;
                }

                if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, nextTileLayer.coord) > maxDistance)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope >= FloorData.maxPathSlope)
                {
                    continue;
                }

                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;
                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }
                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static void CalculateNearestEmptyPlantingLayer(Player player, AI2LogicData ai2LogicData,
        Building forestry, HashSet<TerrainCategory> validTerrainCategoryHash,
        int heightLeewayNeeded, FloorTileLayer aStartTileLayer, int maxCost,
        int targetCount, List<FloorTileLayer> successLayers, 
        HashSet<FloorTileLayer> existingPlantingLayersHash)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        successLayersHash.Clear();

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        string addErrorMessage = "";
        while (frontier.Count > 0)
        {
            debugCount++;
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }
                if (nextTileLayer.IsFullyBelowWater())
                {
                    continue;
                }
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.maxSlope >= FloorData.maxRoamSlope)
                {
                    continue;
                }

                if(!existingPlantingLayersHash.Contains(nextTileLayer)
                    && nextTileLayer.CanReserveForPlantingTree(validTerrainCategoryHash, player, heightLeewayNeeded)
                    && !ai2LogicData.IsCoordReservationBlockingTreePlanting(nextTileLayer.coord)
                    && !successLayersHash.Contains(nextTileLayer)
                    && forestry.priorityLayersData.CanAddPriorityLayer(nextTileLayer, ref addErrorMessage))
                {
                    var needExtraSpace = false;
                    foreach(var direction in FloorIntVector2.allDirections)
                    {
                        var extraLayerCoord = nextTileLayer.coord + (direction * 2);
                        var extraLayer = Game.instance.floorData.GetLandLayer(extraLayerCoord);
                        if(extraLayer != null)
                        {
                            if(extraLayer.parentTile.owner != player)
                            {
                                needExtraSpace = true;
                                break;
                            }
                        }
                    }

                    if(!needExtraSpace)
                    {
                        successLayers.Add(nextTileLayer);
                        successLayersHash.Add(nextTileLayer);

                        if (successLayers.Count >= targetCount)
                        {
                            return;
                        }
                    }
                }

                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar > maxCost)
                {
                    continue;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;

                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }

                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static bool CalculatePotentialSheepFieldLayers(Player player, AI2LogicData ai2LogicData,
        FloorTileLayer aStartTileLayer, HashSet<TerrainCategory> validTerrainCategoryHash, 
        int targetAmount, int maxDistance, HashSet<FloorIntVector2> reservedCoordsHash2, HashSet<FloorIntVector2> reservedCoordsHash3,
        HashSet<FloorTileLayer> existingLayerHash, List<FloorTileLayer> resultLayers, int parentBuildingUId, ref AI2BuildingPlacementSpec.LimitedReason limitedReason)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        bool useAi2Checks = player.ai2 != null;
        while (frontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = frontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];
                if(existingLayerHash.Contains(tempNextLayer))
                {
                    continue;
                }

                if(ai2LogicData.IsCoordReservationBlockingSheepField(tempNextLayer.coord))
                {
                    continue;
                }

                if (reservedCoordsHash2.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (reservedCoordsHash3.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if(tempNextLayer.IsLandTerrainCategory(validTerrainCategoryHash) == false)
                {
                    continue;
                }
                if(tempNextLayer.parentTile.owner != player)
                {
                    continue;
                }
                if(tempNextLayer.IsBelowWater())
                {
                    continue;
                }

                if (tempNextLayer.occupier != null)
                {
                    if (tempNextLayer.occupier is Tree)
                    {
                        if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                        {
                            limitedReason = AI2BuildingPlacementSpec.LimitedReason.Border;
                        }
                    }
                    else if (tempNextLayer.occupier is NaturalResource)
                    {
                        if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                        {
                            limitedReason = AI2BuildingPlacementSpec.LimitedReason.NaturalResource;
                        }
                    }

                    if (tempNextLayer.occupier.type != EntityInfo.Type.STRUCTURE)
                    {
                        continue;
                    }

                    var structure = tempNextLayer.occupier as Structure;
                    if (structure.parentBuilding != null && structure.parentBuilding.uid != parentBuildingUId)
                    {
                        continue;
                    }
                }
                else if (tempNextLayer.HasAnyLandRoutes())
                {
                    continue;
                }

                if (FloorIntVector2.CheapIntDistance(aStartTileLayer.coord, tempNextLayer.coord) <= maxDistance)
                {
                    neighbours2.Clear();
                    tempNextLayer.GetNeighbours(neighbours2);
                    var neighboursCount = neighbours2.Count;

                    bool checkOkay = true;
                    if (useAi2Checks)
                    {
                        var extraLayers = ReusableData.GetLayerList();
                        tempNextLayer.GetNonConnectedTopLandNeighbours(extraLayers);
                        tempNextLayer.GetNonConnectedLandCornerNeighbours(extraLayers);
                        foreach (var extraNeighbour in extraLayers)
                        {
                            if (extraNeighbour.parentTile.owner != player)
                            {
                                checkOkay = false;
                                if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                                {
                                    limitedReason = AI2BuildingPlacementSpec.LimitedReason.Border;
                                }
                                break;
                            }
                        }
                        ReusableData.Release(extraLayers);
                    }

                    if (checkOkay)
                    {
                        neighboursCount = neighbours2.Count;
                        while (neighboursCount-- > 0)
                        {
                            var neighbourLayer = neighbours2[neighboursCount];
                            if (existingLayerHash.Contains(neighbourLayer))
                            {
                                existingLayerHash.Add(tempNextLayer);
                                resultLayers.Add(tempNextLayer);
                                if (existingLayerHash.Count == targetAmount)
                                {
                                    return true;
                                }
                                break;
                            }
                        }

                        var heuristicCostToGoal = 1;
                        var nextCostSoFar = costSoFar[tempCurrentLayer] + heuristicCostToGoal;
                        if (!costSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < costSoFar[tempNextLayer])
                        {
                            costSoFar[tempNextLayer] = nextCostSoFar;

                            var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                            if (!frontier.Contains(tempNextLayer))
                            {
                                frontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                            }
                            else
                            {
                                frontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                            }

                            cameFrom[tempNextLayer] = tempCurrentLayer;
                        }
                    }
                }
            }
        }

        return false;
    }

    public static bool CalculatePotentialCowFieldLayers(Player player, AI2LogicData ai2LogicData, StructureInfo structureInfo,
        FloorTileLayer aStartTileLayer, int targetAmount, int maxDistance, HashSet<FloorIntVector2> reservedCoordsHash2,
        HashSet<FloorIntVector2> reservedCoordsHash3, HashSet<FloorTileLayer> existingLayerHash, List<FloorTileLayer> resultMainLayers,
        HashSet<FloorTileLayer> resultMainLayerHash, List<FloorTileLayer> resultAllLayers, int parentBuildingUId, ref AI2BuildingPlacementSpec.LimitedReason limitedReason)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        bool useAi2Checks = player.ai2 != null;
        List<FloorTileLayer> reservedLayers = ReusableData.GetLayerList();
        while (frontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = frontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];

                if (reservedCoordsHash2.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (FloorIntVector2.CheapIntDistance(aStartTileLayer.coord, tempNextLayer.coord) <= maxDistance)
                {
                    reservedLayers.Clear();

                    var checkOkay = true;
                    var hasNeighbour = false;
                    foreach(var layerOffset in structureInfo.baseOffsets)
                    {
                        var coord = tempNextLayer.coord + layerOffset.coord;
                        var requirements = layerOffset.requirements;

                        var layer = Game.instance.floorData.GetLandLayer(coord);
                        reservedLayers.Add(layer);

                        if (existingLayerHash.Contains(layer))
                        {
                            checkOkay = false;
                            break;
                        }

                        if(ai2LogicData.IsCoordReservationBlockingOrchardField(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash2.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash3.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.parentTile.owner != player)
                        {
                            checkOkay = false;
                            break;
                        }

                        if(!Requirement.CheckRequirements(player, layer, requirements))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.occupier != null)
                        {
                            if (layer.occupier is Tree)
                            {
                                if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                                {
                                    limitedReason = AI2BuildingPlacementSpec.LimitedReason.Tree;
                                }
                            }
                            else if (layer.occupier is NaturalResource)
                            {
                                if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                                {
                                    limitedReason = AI2BuildingPlacementSpec.LimitedReason.NaturalResource;
                                }
                            }

                            if (layer.occupier.type != EntityInfo.Type.STRUCTURE)
                            {
                                checkOkay = false;
                                break;
                            }

                            var structure = layer.occupier as Structure;
                            if (structure.parentBuilding != null && structure.parentBuilding.uid != parentBuildingUId)
                            {
                                checkOkay = false;
                                break;
                            }
                        }
                        else if (layer.HasAnyLandRoutes())
                        {
                            checkOkay = false;
                            break;
                        }

                        if (!hasNeighbour)
                        {
                            neighbours3.Clear();
                            layer.GetNeighbours(neighbours3);
                            foreach (var nLayer in neighbours3)
                            {
                                if (existingLayerHash.Contains(nLayer))
                                {
                                    hasNeighbour = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (checkOkay && hasNeighbour)
                    {
                        resultMainLayers.Add(tempNextLayer);
                        resultMainLayerHash.Add(tempNextLayer);

                        foreach(var reservedLayer in reservedLayers)
                        {
                            existingLayerHash.Add(reservedLayer);
                            resultAllLayers.Add(reservedLayer);
                        }

                        if (resultAllLayers.Count == targetAmount)
                        {
                            ReusableData.Release(reservedLayers);
                            return false;
                        }
                    }

                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = costSoFar[tempCurrentLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < costSoFar[tempNextLayer])
                    {
                        costSoFar[tempNextLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                        if (!frontier.Contains(tempNextLayer))
                        {
                            frontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                        }

                        cameFrom[tempNextLayer] = tempCurrentLayer;
                    }
                }
            }
        }

        ReusableData.Release(reservedLayers);
        return false;
    }

    public static bool CalculatePotentialOrchardFieldLayers(Player player, AI2LogicData ai2LogicData, StructureInfo structureInfo,
        FloorTileLayer aStartTileLayer, int targetAmount, int maxDistance, HashSet<FloorIntVector2> reservedCoordsHash2,
        HashSet<FloorIntVector2> reservedCoordsHash3, HashSet<FloorTileLayer> existingLayerHash, List<FloorTileLayer> resultMainLayers,
        HashSet<FloorTileLayer> resultMainLayerHash, List<FloorTileLayer> resultAllLayers, int parentBuildingUId, ref AI2BuildingPlacementSpec.LimitedReason limitedReason)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        List<FloorTileLayer> reservedLayers = ReusableData.GetLayerList();

        bool useAi2Checks = player.ai2 != null;
        while (frontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = frontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];

                if (reservedCoordsHash2.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (FloorIntVector2.CheapIntDistance(aStartTileLayer.coord, tempNextLayer.coord) <= maxDistance)
                {
                    reservedLayers.Clear();

                    var checkOkay = true;
                    foreach (var layerOffset in structureInfo.baseOffsets)
                    {
                        var coord = tempNextLayer.coord + layerOffset.coord;
                        var requirements = layerOffset.requirements;

                        var layer = Game.instance.floorData.GetLandLayer(coord);
                        reservedLayers.Add(layer);

                        if (existingLayerHash.Contains(layer))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (ai2LogicData.IsCoordReservationBlockingOrchardField(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash2.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash3.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.parentTile.owner != player)
                        {
                            checkOkay = false;
                            break;
                        }

                        if (!Requirement.CheckRequirements(player, layer, requirements))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.occupier != null)
                        {
                            if (layer.occupier is Tree)
                            {
                                if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                                {
                                    limitedReason = AI2BuildingPlacementSpec.LimitedReason.Border;
                                }
                            }

                            if (layer.occupier.type != EntityInfo.Type.STRUCTURE)
                            {
                                checkOkay = false;
                                break;
                            }

                            var structure = layer.occupier as Structure;
                            if (structure.parentBuilding != null && structure.parentBuilding.uid != parentBuildingUId)
                            {
                                checkOkay = false;
                                break;
                            }
                        }
                        else if (layer.HasAnyLandRoutes())
                        {
                            checkOkay = false;
                            break;
                        }
                    }

                    if (checkOkay)
                    {
                        resultMainLayers.Add(tempNextLayer);
                        resultMainLayerHash.Add(tempNextLayer);

                        foreach (var reservedLayer in reservedLayers)
                        {
                            existingLayerHash.Add(reservedLayer);
                            resultAllLayers.Add(reservedLayer);
                        }

                        if (resultMainLayers.Count == targetAmount)
                        {
                            ReusableData.Release(reservedLayers);
                            return false;
                        }
                    }

                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = costSoFar[tempCurrentLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < costSoFar[tempNextLayer])
                    {
                        costSoFar[tempNextLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                        if (!frontier.Contains(tempNextLayer))
                        {
                            frontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                        }

                        cameFrom[tempNextLayer] = tempCurrentLayer;
                    }
                }
            }
        }

        ReusableData.Release(reservedLayers);
        return false;
    }

    public static bool CalculatePotentialWheatFieldLayers(Player player, AI2LogicData ai2LogicData, StructureInfo structureInfo,
        FloorTileLayer aStartTileLayer, int targetAmount, int maxDistance, HashSet<FloorIntVector2> reservedCoordsHash2,
        HashSet<FloorIntVector2> reservedCoordsHash3, HashSet<FloorTileLayer> existingLayerHash, List<FloorTileLayer> resultMainLayers,
        HashSet<FloorTileLayer> resultMainLayerHash, List<FloorTileLayer> resultAllLayers, int parentBuildingUId, ref AI2BuildingPlacementSpec.LimitedReason limitedReason)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        List<FloorTileLayer> reservedLayers = ReusableData.GetLayerList();

        bool useAi2Checks = player.ai2 != null;
        while (frontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = frontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];

                if (reservedCoordsHash2.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (FloorIntVector2.CheapIntDistance(aStartTileLayer.coord, tempNextLayer.coord) <= maxDistance)
                {
                    reservedLayers.Clear();

                    var checkOkay = true;
                    foreach (var layerOffset in structureInfo.baseOffsets)
                    {
                        var coord = tempNextLayer.coord + layerOffset.coord;
                        var requirements = layerOffset.requirements;

                        var layer = Game.instance.floorData.GetLandLayer(coord);
                        reservedLayers.Add(layer);

                        if (existingLayerHash.Contains(layer))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (ai2LogicData.IsCoordReservationBlockingOrchardField(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash2.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (reservedCoordsHash3.Contains(layer.coord))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.parentTile.owner != player)
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.IsBelowWater())
                        {
                            checkOkay = false;
                            break;
                        }

                        if (!Requirement.CheckRequirements(player, layer, requirements))
                        {
                            checkOkay = false;
                            break;
                        }

                        if (layer.occupier != null)
                        {
                            if (layer.occupier is Tree)
                            {
                                if (limitedReason == AI2BuildingPlacementSpec.LimitedReason._Unset)
                                {
                                    limitedReason = AI2BuildingPlacementSpec.LimitedReason.Border;
                                }
                            }

                            if (layer.occupier.type != EntityInfo.Type.STRUCTURE)
                            {
                                checkOkay = false;
                                break;
                            }

                            var structure = layer.occupier as Structure;
                            if (structure.parentBuilding != null && structure.parentBuilding.uid != parentBuildingUId)
                            {
                                checkOkay = false;
                                break;
                            }
                        }
                        else if (layer.HasAnyLandRoutes())
                        {
                            checkOkay = false;
                            break;
                        }
                    }

                    if (checkOkay)
                    {
                        resultMainLayers.Add(tempNextLayer);
                        resultMainLayerHash.Add(tempNextLayer);

                        foreach (var reservedLayer in reservedLayers)
                        {
                            existingLayerHash.Add(reservedLayer);
                            resultAllLayers.Add(reservedLayer);
                        }

                        if (resultMainLayers.Count == targetAmount)
                        {
                            ReusableData.Release(reservedLayers);
                            return false;
                        }
                    }

                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = costSoFar[tempCurrentLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < costSoFar[tempNextLayer])
                    {
                        costSoFar[tempNextLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                        if (!frontier.Contains(tempNextLayer))
                        {
                            frontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                        }

                        cameFrom[tempNextLayer] = tempCurrentLayer;
                    }
                }
            }
        }

        ReusableData.Release(reservedLayers);
        return false;
    }

    public static List<FloorTileLayer> CalculateNearestEmptySheepFieldLayer(Player player, Building building,
        FloorTileLayer startLayer, HashSet<TerrainCategory> validTerrainCategoryHash,
        int maxDistance, ref FloorTileLayer foundLayer, HashSet<FloorIntVector2> reservedCoordsHash,
        HashSet<FloorIntVector2> futureCoordHash)
    {
        float timeStart = Time.realtimeSinceStartup;
        solution.Clear();

        CalculateNearestEmptySheepFieldLayerProc(player, building, startLayer, validTerrainCategoryHash, maxDistance, ref foundLayer,
            reservedCoordsHash, futureCoordHash);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    static void CalculateNearestEmptySheepFieldLayerProc(Player player, Building building, FloorTileLayer aStartTileLayer,
        HashSet<TerrainCategory> validTerrainCategoryHash, int maxDistance, ref FloorTileLayer foundLayer,
        HashSet<FloorIntVector2> reservedCoordsHash, HashSet<FloorIntVector2> futureCoordHash)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        AnimalField animalFiekd = null;

        bool useAi2Checks = player.ai2 != null;
        while (frontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = frontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];
                if (reservedCoordsHash != null && reservedCoordsHash.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (tempNextLayer.IsLandTerrainCategory(validTerrainCategoryHash) == false)
                {
                    continue;
                }

                if (tempNextLayer.parentTile.owner != player)
                {
                    continue;
                }
                if (tempNextLayer.IsBelowWater())
                {
                    continue;
                }

                if (tempNextLayer.occupier != null)
                {
                    if (tempNextLayer.HasOccupier(out animalFiekd) == false)
                    {
                        continue;
                    }
                }
                if (tempNextLayer.HasAnyLandRoutes())
                {
                    continue;
                }

                {
                    if (tempNextLayer.occupier == null)
                    {
                        neighbours2.Clear();
                        tempNextLayer.GetNeighbours(neighbours2);
                        var neighbourCount = neighbours2.Count;

                        bool checkOkay = true;
                        if (useAi2Checks)
                        {
                            var extraLayers = ReusableData.GetLayerList();
                            tempNextLayer.GetNonConnectedTopLandNeighbours(extraLayers);
                            tempNextLayer.GetNonConnectedLandCornerNeighbours(extraLayers);
                            foreach (var extraNeighbour in extraLayers)
                            {
                                if (extraNeighbour.parentTile.owner != player)
                                {
                                    checkOkay = false;
                                    break;
                                }
                            }
                            ReusableData.Release(extraLayers);
                        }

                        if (!checkOkay)
                        {
                            continue;
                        }

                        neighbourCount = neighbours2.Count;
                        while (neighbourCount-- > 0)
                        {
                            var neighbourLayer = neighbours2[neighbourCount];
                            if (neighbourLayer.HasOccupier(out animalFiekd) && animalFiekd.parentBuilding == building
                                || (futureCoordHash != null && futureCoordHash.Contains(neighbourLayer.coord))
                                )
                            {
                                if (futureCoordHash == null || !futureCoordHash.Contains(tempNextLayer.coord))
                                {
                                    foundLayer = tempNextLayer;
                                    solution.Add(tempNextLayer);
                                    FloorTileLayer current = tempCurrentLayer;
                                    solution.Add(current);
                                    int x = 0;
                                    while ((cameFrom[current] != current) && x < 1000)
                                    {
                                        solution.Add(cameFrom[current]);
                                        current = cameFrom[current];
                                        x++;
                                    }
                                    solution.Reverse();
                                    return;
                                }
                            }
                        }
                    }

                    if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, tempNextLayer.coord) > maxDistance)
                    {
                        continue;
                    }

                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = costSoFar[tempCurrentLayer] + heuristicCostToGoal;
                    if (!costSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < costSoFar[tempNextLayer])
                    {
                        costSoFar[tempNextLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                        if (!frontier.Contains(tempNextLayer))
                        {
                            frontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            frontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                        }

                        cameFrom[tempNextLayer] = tempCurrentLayer;
                    }
                }
            }
        }
    }

    public static void CalculateNearestEmptyCowFieldLayer(Player player, Building cowFarm, 
        FloorTileLayer aStartTileLayer, int maxDistance, ref FloorTileLayer foundLayer, 
        HashSet<FloorIntVector2> reservedCoordsHash, HashSet<FloorIntVector2> futureCoordHash)
    {
        cowFieldsFrontier.Clear();
        cowFieldsFrontier.Enqueue(aStartTileLayer, 0);

        debugCount = 0;
        cowFieldsCameFrom.Clear();
        cowFieldsCostSoFar.Clear();

        cowFieldsCameFrom[aStartTileLayer] = aStartTileLayer;
        cowFieldsCostSoFar[aStartTileLayer] = 0;

        while (cowFieldsFrontier.Count > 0)
        {
            debugCount++;
            tempCurrentLayer = cowFieldsFrontier.Dequeue();

            neighbours.Clear();
            tempCurrentLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                tempNextLayer = neighbours[i];
                if (reservedCoordsHash != null && reservedCoordsHash.Contains(tempNextLayer.coord))
                {
                    continue;
                }

                if (tempNextLayer.parentTile.owner != player)
                {
                    continue;
                }
                if (tempNextLayer.IsBelowWater())
                {
                    continue;
                }

                if (tempNextLayer.occupier != null)
                {
                    if (tempNextLayer.HasOccupier(out AnimalField animalFiekd) == false)
                    {
                        continue;
                    }
                }
                if (tempNextLayer.HasAnyLandRoutes())
                {
                    continue;
                }

                {
                    if (tempNextLayer.occupier == null
                        && Game.instance.IsValidStructurePosition(player, StructureID.Cow_Field, cowFarm, tempNextLayer, FloorIntVector2.DEFAULT_ROTATION, false, ref ReusableData.tempValidityResult, reservedCoordsHash))
                    {
                        neighbours2.Clear();
                        tempNextLayer.GetNeighbours(neighbours2);
                        var neighbourCount = neighbours2.Count;

                        while (neighbourCount-- > 0)
                        {
                            var neighbourLayer = neighbours2[neighbourCount];
                            if (neighbourLayer.HasOccupier(out AnimalField animalFiekd) && animalFiekd.parentBuilding == cowFarm
                                || (futureCoordHash != null && futureCoordHash.Contains(neighbourLayer.coord))
                                )
                            {
                                if (futureCoordHash == null || !futureCoordHash.Contains(tempNextLayer.coord))
                                {
                                    foundLayer = tempNextLayer;
                                    solution.Add(tempNextLayer);
                                    FloorTileLayer current = tempCurrentLayer;
                                    solution.Add(current);
                                    int x = 0;
                                    while ((cowFieldsCameFrom[current] != current) && x < 1000)
                                    {
                                        solution.Add(cowFieldsCameFrom[current]);
                                        current = cowFieldsCameFrom[current];
                                        x++;
                                    }
                                    solution.Reverse();
                                    return;
                                }
                            }
                        }
                    }

                    if (FloorIntVector2.VeryCheapDistance(aStartTileLayer.coord, tempNextLayer.coord) > maxDistance)
                    {
                        continue;
                    }

                    var heuristicCostToGoal = 1;
                    var nextCostSoFar = cowFieldsCostSoFar[tempCurrentLayer] + heuristicCostToGoal;
                    if (!cowFieldsCostSoFar.ContainsKey(tempNextLayer) || nextCostSoFar < cowFieldsCostSoFar[tempNextLayer])
                    {
                        cowFieldsCostSoFar[tempNextLayer] = nextCostSoFar;

                        var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(tempNextLayer, aStartTileLayer);
                        if (!cowFieldsFrontier.Contains(tempNextLayer))
                        {
                            cowFieldsFrontier.Enqueue(tempNextLayer, estimatedCostToTarget);
                        }
                        else
                        {
                            cowFieldsFrontier.UpdatePriority(tempNextLayer, estimatedCostToTarget);
                        }

                        cowFieldsCameFrom[tempNextLayer] = tempCurrentLayer;
                    }
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculateNearestResource(Player player, FloorTileLayer startLayer, NaturalResourceID type, 
        int maxDistance, HashSet<NaturalResourceID> availableNaturalResourceTypeIdsHash, out NaturalResource foundNaturalResource,
        ref List<FloorTileLayer> route)
    {
        float timeStart = Time.realtimeSinceStartup;

        CalculateNearestResourceProc(player, startLayer, type, maxDistance, availableNaturalResourceTypeIdsHash, out foundNaturalResource, ref route);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    static void CalculateNearestResourceProc(Player player, FloorTileLayer aStartTileLayer, NaturalResourceID type, 
        int maxDistance, HashSet<NaturalResourceID> availableNaturalResourceTypeIdsHash, out NaturalResource foundNaturalResource, ref List<FloorTileLayer> _solution)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        FloorTileLayer resultLayer = null;
        bool found = false;
        foundLayers.Clear();
        foundNaturalResource = null;
        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();

            List<FloorTile> neighbourTiles = Game.instance.floorData.GetNeighbouringFloorTiles(currentTileLayer.parentTile);
            for (int v = 0, vLen = neighbourTiles.Count; v< vLen; v++)
            {
                var neighbourTile = neighbourTiles[v];
                if (neighbourTile.owner == player)
                {
                    FloorIntVector2 dir = currentTileLayer.coord - neighbourTile.coord;
                    FloorTileLayer layer = neighbourTile.landLayer;
                    if (layer.occupier != null)
                    {
                        if (layer.occupier.Is(type) || (type == NaturalResourceID._ANY 
                            && layer.occupier.type == EntityInfo.Type.NATURAL_RESOURCE
                            && availableNaturalResourceTypeIdsHash.Contains((layer.occupier as NaturalResource).typeId)))
                        {
                            if (dir.x == 0 && dir.y == 1)
                            {
                                if ((layer.upperHeightData[0] >= currentTileLayer.upperHeightData[2] ||
                                    layer.upperHeightData[1] >= currentTileLayer.upperHeightData[3])
                                    && (layer.lowerHeightData[0] <= currentTileLayer.upperHeightData[2] ||
                                    layer.lowerHeightData[1] <= currentTileLayer.upperHeightData[3]))
                                {
                                    found = true;
                                    foundLayers.Add(layer);
                                }
                            }
                            else if (dir.x == 0 && dir.y == -1)
                            {
                                if ((layer.upperHeightData[2] >= currentTileLayer.upperHeightData[0] ||
                                    layer.upperHeightData[3] >= currentTileLayer.upperHeightData[1])
                                    && (layer.lowerHeightData[2] <= currentTileLayer.upperHeightData[0] ||
                                    layer.lowerHeightData[3] <= currentTileLayer.upperHeightData[1]))
                                {
                                    found = true;
                                    foundLayers.Add(layer);
                                }
                            }
                            else if (dir.x == -1 && dir.y == 0)
                            {
                                if ((layer.upperHeightData[0] >= currentTileLayer.upperHeightData[1] ||
                                    layer.upperHeightData[2] >= currentTileLayer.upperHeightData[3])
                                    && (layer.lowerHeightData[0] <= currentTileLayer.upperHeightData[1] ||
                                    layer.lowerHeightData[2] <= currentTileLayer.upperHeightData[3]))
                                {
                                    found = true;
                                    foundLayers.Add(layer);
                                }
                            }
                            else if (dir.x == 1 && dir.y == 0)
                            {
                                if (layer.upperHeightData[1] >= currentTileLayer.upperHeightData[0] ||
                                    layer.upperHeightData[3] >= currentTileLayer.upperHeightData[2])
                                {
                                    if (layer.lowerHeightData[1] <= currentTileLayer.upperHeightData[0] ||
                                        layer.lowerHeightData[3] <= currentTileLayer.upperHeightData[2])
                                    {
                                        found = true;
                                        foundLayers.Add(layer);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (found)
            {
                float leastCost = float.MaxValue;
                foreach (var resultOption in foundLayers)
                {
                    var cost = FloorIntVector2.Distance(aStartTileLayer.coord, resultOption.coord);
                    if (cost < leastCost)
                    {
                        leastCost = cost;
                        resultLayer = resultOption;
                    }
                }

                foundNaturalResource = resultLayer.occupier as NaturalResource;

                _solution.Add(resultLayer);
                FloorTileLayer current = currentTileLayer;
                _solution.Add(current);
                int x = 0;
                while ((cameFrom[current] != current) && x < 1000)
                {
                    _solution.Add(cameFrom[current]);
                    current = cameFrom[current];
                    x++;
                }
                _solution.Reverse();
                return;
            }

            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (!nextTileLayer.isPassable)
                {
                    continue;
                }
                if (nextTileLayer.parentTile.owner != player)
                {
                    continue;
                }

                if (nextTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
                {
                    continue;
                }

                if (FloorTileLayer.Distance(aStartTileLayer, nextTileLayer) > maxDistance)
                {
                    continue;
                }

                if (nextTileLayer.maxSlope >= FloorData.maxRoamSlope)
                {
                    continue;
                }

                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;

                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }

                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static List<FloorTileLayer> CalculatePierDocking(int length, FloorTileLayer startTileLayer, HashSet<FloorTileLayer> pierDockingLayers)
    {
        float timeStart = Time.realtimeSinceStartup;

        solution.Clear();
        CalculatePierDockingProc(length, startTileLayer, pierDockingLayers);

        float timeEnd = Time.realtimeSinceStartup;

        return solution;
    }

    static void CalculatePierDockingProc(int length, FloorTileLayer aStartTileLayer, HashSet<FloorTileLayer> pierDockingLayersHash)
    {
        frontier.Clear();
        frontier.Enqueue(aStartTileLayer, 0);

        cameFrom.Clear();
        costSoFar.Clear();

        cameFrom[aStartTileLayer] = aStartTileLayer;
        costSoFar[aStartTileLayer] = 0;

        while (frontier.Count > 0)
        {
            FloorTileLayer currentTileLayer = frontier.Dequeue();
            neighbours.Clear();
            currentTileLayer.GetNeighbours(neighbours);
            for (int i = 0, iLen = neighbours.Count; i < iLen; i++)
            {
                FloorTileLayer nextTileLayer = neighbours[i];
                if (!pierDockingLayersHash.Contains(nextTileLayer))
                {
                    continue;
                }
                var heuristicCostToGoal = 1;
                var nextCostSoFar = costSoFar[currentTileLayer] + heuristicCostToGoal;
                if (nextCostSoFar == length)
                {
                    FloorTileLayer current = currentTileLayer;
                    solution.Add(current);
                    int x = 0;
                    while ((cameFrom[current] != current) && x < 1000)
                    {
                        solution.Add(cameFrom[current]);
                        current = cameFrom[current];
                        x++;
                    }
                    solution.Reverse();
                    return;
                }
                if (!costSoFar.ContainsKey(nextTileLayer) || nextCostSoFar < costSoFar[nextTileLayer])
                {
                    costSoFar[nextTileLayer] = nextCostSoFar;

                    var estimatedCostToTarget = nextCostSoFar + FloorTileLayer.Distance(nextTileLayer, aStartTileLayer);
                    if (!frontier.Contains(nextTileLayer))
                    {
                        frontier.Enqueue(nextTileLayer, estimatedCostToTarget);
                    }
                    else
                    {
                        frontier.UpdatePriority(nextTileLayer, estimatedCostToTarget);
                    }

                    cameFrom[nextTileLayer] = currentTileLayer;
                }
            }
        }
    }

    public static bool TryBuildOrchardFieldClosestTo(Player player, Building orchard, StructureID structureTypeId, FloorTileLayer startLayer,
        int maxDistance, ref FloorTileLayer resultantFlagLayer, HashSet<FloorIntVector2> reservedCoordHash,
        HashSet<FloorIntVector2> futureCoordHash)
    {
        Debug.LogFormat("#TryBuildClosestTo# TryBuildOrchardFieldClosestTo  futureCoordHash: {0}", futureCoordHash.PrintInlineList());


        if (Game.instance.IsValidStructurePosition(player, structureTypeId, orchard, startLayer, FloorIntVector2.DEFAULT_ROTATION,
                   false, ref ReusableData.tempValidityResult, futureCoordHash))
        {
            resultantFlagLayer = startLayer;
            return true;
        }

        buildClosestOrchardFieldFrontier.Clear();
        buildClosestOrchardFieldFrontier.Enqueue(startLayer);

        buildClosestOrchardFieldHash.Clear();

        while (buildClosestOrchardFieldFrontier.Count > 0)
        {
            FloorTileLayer currentLayer = buildClosestOrchardFieldFrontier.Dequeue();

            buildClosestOrchardFieldNeighbours.Clear();
            currentLayer.GetNeighbours(buildClosestOrchardFieldNeighbours);
            for (int i = 0, iLen = buildClosestOrchardFieldNeighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbourLayer = buildClosestOrchardFieldNeighbours[i];

                if (Game.instance.IsValidStructurePosition(player, structureTypeId, orchard, neighbourLayer, FloorIntVector2.DEFAULT_ROTATION,
                   false, ref ReusableData.tempValidityResult, futureCoordHash))
                {
                    resultantFlagLayer = neighbourLayer;
                    return true;
                }

                if (!neighbourLayer.isPassable)
                {
                    continue;
                }

                if (FloorIntVector2.VeryCheapDistance(startLayer.coord, neighbourLayer.coord) > maxDistance)
                {
                    continue;
                }

                if (buildClosestOrchardFieldHash.Add(neighbourLayer))
                {
                    buildClosestOrchardFieldFrontier.Enqueue(neighbourLayer);
                }
            }
        }

        return false;
    }

    public static bool TryBuildClosestTo(AI2LogicData ai2LogicData, BuildingID buildingTypeId, Age age, FloorTileLayer startLayer,
        int maxDistance, ref FloorTileLayer resultantFlagLayer, List<ValidityResultType> tempValidityResultTypes, List<int> tempValidityResultEntityUIds)
    {
        var debugStructure = buildingTypeId == BuildingID.Orchard;
        if (startLayer == null)
        {
            return false;
        }

        if (ai2LogicData.TryBuildAt(buildingTypeId, age, startLayer))
        {
            resultantFlagLayer = startLayer;
            return true;
        }

        buildClosestFrontier.Clear();
        buildClosestFrontier.Enqueue(startLayer);

        buildClosestHash.Clear();

        buildClosestTryCount = 0;
        while (buildClosestFrontier.Count > 0)
        {
            FloorTileLayer currentFloorTileLayer = buildClosestFrontier.Dequeue();

            buildClosestNeighbours.Clear();
            currentFloorTileLayer.GetNeighbours(buildClosestNeighbours);
            for (int i = 0, iLen = buildClosestNeighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbourLayer = buildClosestNeighbours[i];
                if (!buildClosestHash.Contains(neighbourLayer))
                {
                    if (debugStructure)
                    {
                        Debug.Log("#TRYBUILDCLOSESTTO# next[" + neighbourLayer.coord + "]:" + neighbourLayer);
                    }

                    var isTried = false;
                    if (neighbourLayer.occupier == null || neighbourLayer.occupier.type == EntityInfo.Type.FLAG)
                    {
                        if (!neighbourLayer.IsPreparedOccupied())
                        {
                            buildClosestTryCount++;
                            if (ai2LogicData.TryBuildAt(buildingTypeId, age, neighbourLayer))
                            {
                                resultantFlagLayer = neighbourLayer;
                                return true;
                            }
                            isTried = true;
                        }
                    }

                    if (!isTried)
                    {
                        if (debugStructure)
                        {
                            UnityEngine.Debug.LogFormat("#TRYBUILDCLOSESTTO#   next[{0}].occupier:{1}", neighbourLayer.coord, neighbourLayer.occupier);
                        }

                        if (neighbourLayer.occupier is Tree || neighbourLayer.occupier is NaturalResource)
                        {
                            tempValidityResultTypes.Add(ValidityResultType.Entrance_Occupied);
                            tempValidityResultEntityUIds.Add(neighbourLayer.occupier.uid);
                        }
                    }

                    if (FloorIntVector2.CheapDistanceCheck(startLayer.coord, neighbourLayer.coord, maxDistance))
                    {
                        if (buildClosestHash.Add(neighbourLayer))
                        {
                            buildClosestFrontier.Enqueue(neighbourLayer);
                        }
                    }
                }
            }
        }

        return false;
    }

    public static bool TryBuildSheepFarmClosestTo(AILogic ai, FloorTileLayer startLayer,
        int maxDistance, HashSet<FloorIntVector2> bannedCoordsHash, ref FloorTileLayer resultantFlagLayer)
    {
        var buildingTypeId = BuildingID.Sheep_Farm;
        var age = Age.LEVEL_1;

        FloorIntVector2 rotation = FloorIntVector2.DEFAULT_ROTATION;

        buildClosestFrontier.Clear();
        buildClosestFrontier.Enqueue(startLayer);

        buildClosestHash.Clear();
        while (buildClosestFrontier.Count > 0)
        {
            FloorTileLayer currentFloorTileLayer = buildClosestFrontier.Dequeue();

            buildClosestNeighbours.Clear();
            currentFloorTileLayer.GetNeighbours(buildClosestNeighbours);
            for (int i = 0, iLen = buildClosestNeighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbourLayer = buildClosestNeighbours[i];
                if (!buildClosestHash.Contains(neighbourLayer))
                {
                    if (ai.TryBuildAt(buildingTypeId, age, neighbourLayer))
                    {
                        resultantFlagLayer = neighbourLayer;
                        return true;
                    }

                    if (neighbourLayer.isPassable)
                    {
                        if (FloorIntVector2.CheapDistanceCheck(startLayer.coord, neighbourLayer.coord, maxDistance))
                        {
                            if (buildClosestHash.Add(neighbourLayer))
                            {
                                buildClosestFrontier.Enqueue(neighbourLayer);
                            }
                        }
                    }
                }
            }
        }

        return false;
    }

    public static bool IsFarmFieldConnectedToEntrance(Building building, StructureID structureTypeId,
        FloorTileLayer startLayer, FloorTileLayer entranceLayer, HashSet<FloorTileLayer> excludedLayerHash)
    {
        if (startLayer == entranceLayer)
        {
            return true;
        }

        farmFieldEntranceFrontier.Clear();
        farmFieldEntranceFrontier.Enqueue(startLayer);

        farmFieldEntranceHash.Clear();
        while (farmFieldEntranceFrontier.Count > 0)
        {
            FloorTileLayer currentLayer = farmFieldEntranceFrontier.Dequeue();
            farmFieldEntranceNeighbours.Clear();
            currentLayer.GetNeighbours(farmFieldEntranceNeighbours);
            for (int i = 0, iLen = farmFieldEntranceNeighbours.Count; i < iLen; i++)
            {
                FloorTileLayer neighbourLayer = farmFieldEntranceNeighbours[i];
                if (neighbourLayer == entranceLayer)
                {
                    return true;
                }

                if (excludedLayerHash.Contains(neighbourLayer))
                {
                    continue;
                }

                if (neighbourLayer.HasOccupier(out Structure structure) && structure.typeId == structureTypeId
                    && structure.parentBuilding == building)
                {
                    if (farmFieldEntranceHash.Add(neighbourLayer))
                    {
                        farmFieldEntranceFrontier.Enqueue(neighbourLayer);
                    }
                }
            }
        }

        return false;
    }

    public static bool IsPathTileConnectedToBuildingOrBorderOrHarvestable(Player player, FloorTileLayer startLayer)
    {
        isPathConnectedHash.Clear();
        isPathConnectedFrontier.Clear();
        isPathConnectedFrontier.Enqueue(startLayer);
        while(isPathConnectedFrontier.Count > 0)
        {
            var currentFloorTileLayer = isPathConnectedFrontier.Dequeue();
            neighbours.Clear();
            currentFloorTileLayer.GetNeighbours(neighbours);
            for(var i = 0; i < neighbours.Count; i++)
            {
                var neighbourFloorTileLayer = neighbours[i];
                if(neighbourFloorTileLayer.parentTile.owner != player)
                {
                    return true;
                }

                if(neighbourFloorTileLayer.occupier != null)
                {
                    if(neighbourFloorTileLayer.occupier.type == EntityInfo.Type.NATURAL_RESOURCE
                        || neighbourFloorTileLayer.occupier is Tree)
                    {
                        return true;
                    }
                }

                if (neighbourFloorTileLayer.occupier != null && neighbourFloorTileLayer.occupier is Building)
                {
                    return true;
                }

                if (neighbourFloorTileLayer.landRouteTypeId.IsPath() && isPathConnectedHash.Add(neighbourFloorTileLayer))
                {
                    isPathConnectedFrontier.Enqueue(neighbourFloorTileLayer);
                }
            }
        }

        checkCount = isPathConnectedHash.Count;
        return false;
    }
}
