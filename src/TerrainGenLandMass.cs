/*
 * Collects the tiles of one land mass during terrain generation and sorts them into land,
 * mountain, playable and shore lists. It also tallies natural resources, resource groups and shaft
 * mines per resource type, creating each dictionary on first use. ProcessLandGroups splits the
 * playable tiles into land groups through FloorTileLayerPathfinder. When there is more than one
 * group, it pulls tile heights toward 105 along a path from each smaller group to a tile the
 * pathfinder finds. Finalise records the playable tile count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGenLandMass
{
    public int id;
    /// <summary>
    /// Bounds start inverted, with min at 5000 and max at 0. GetCentreCoord and ToString read them,
    /// but this class does not update them.
    /// </summary>
    public int minX = 5000;
    public int minY = 5000;
    public int maxX;
    public int maxY;
    public List<TerrainGenTileData> landTiles = new List<TerrainGenTileData>();
    public List<TerrainGenTileData> playableTiles = new List<TerrainGenTileData>();
    public List<TerrainGenTileData> shoreTiles = new List<TerrainGenTileData>();
    public List<TerrainGenTileData> mountainTiles = new List<TerrainGenTileData>();
    public int totalPlayableTiles;
    public Dictionary<NaturalResourceID, List<TerrainGenSurfaceNaturalResourceGroup>> surfaceNaturalResourceGroupDict;
    public Dictionary<NaturalResourceID, int> naturalResourceDict;
    public int totalNaturalResources;
    public Dictionary<NaturalResourceID, int> shaftMineDict;
    public int treeCount;
    List<TerrainGenLandMassLandGroup> landGroups = new List<TerrainGenLandMassLandGroup>();
    /// <summary>
    /// ProcessLandGroups loads every playable tile into this set and keeps creating land groups
    /// until the set is empty or 50 groups have been made.
    /// </summary>
    public HashSet<TerrainGenTileData> usedPlayableTileHash = new HashSet<TerrainGenTileData>();
    /// <summary>
    /// Cleared before the connection pass, then handed to ProcessNearestOtherLandMassLandGroup for
    /// every smaller group.
    /// </summary>
    public HashSet<int> usedLandMassIdHash = new HashSet<int>();

    public void AddTile(TerrainGenTileData tile)
    {
        tile.landMassId = id;
        landTiles.Add(tile);
        // Every tile goes into landTiles and into at most one of mountainTiles and playableTiles.
        // A non-mountain tile with all four heights above 115, for example 120, 118, 116 and 117,
        // goes into neither. With heights of 120, 115, 118 and 119 it is playable, because 115 is
        // not above 115.
        if (tile.IsMountain())
        {
            mountainTiles.Add(tile);
        }
        else if (!tile.IsAllAboveHeight(115))
        {
            playableTiles.Add(tile);
        }
    }

    public void AddNaturalResource(NaturalResourceID naturalResourceTypeId, int amount)
    {
        if (naturalResourceDict == null)
        {
            naturalResourceDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
        }
        // TryGetValue leaves value at 0 for a new type, so the first call stores just the amount.
        // totalNaturalResources grows by the same amount on every call.
        int value = 0;
        naturalResourceDict.TryGetValue(naturalResourceTypeId, out value);
        value += amount;
        naturalResourceDict[naturalResourceTypeId] = value;
        totalNaturalResources += amount;
    }

    public void AddNaturalResourceGroup(TerrainGenSurfaceNaturalResourceGroup naturalResourceGroup)
    {
        if (surfaceNaturalResourceGroupDict == null)
        {
            surfaceNaturalResourceGroupDict = new Dictionary<NaturalResourceID, List<TerrainGenSurfaceNaturalResourceGroup>>(NaturalResourceIDComparer.instance);
        }
        List<TerrainGenSurfaceNaturalResourceGroup> naturalResourceGroupList = null;
        // Groups are bucketed by resource type, and a list is created the first time a type
        // appears.
        if (!surfaceNaturalResourceGroupDict.TryGetValue(naturalResourceGroup.naturalResourceTypeId, out naturalResourceGroupList))
        {
            naturalResourceGroupList = new List<TerrainGenSurfaceNaturalResourceGroup>();
            surfaceNaturalResourceGroupDict[naturalResourceGroup.naturalResourceTypeId] = naturalResourceGroupList;
        }
        naturalResourceGroupList.Add(naturalResourceGroup);
    }

    public void AddShaftMine(NaturalResourceID naturalResourceTypeId)
    {
        if (shaftMineDict == null)
        {
            shaftMineDict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);
        }
        int value = 0;
        // Each call counts one more shaft mine of the given type, starting from 0.
        shaftMineDict.TryGetValue(naturalResourceTypeId, out value);
        value++;
        shaftMineDict[naturalResourceTypeId] = value;
    }

    public void AddShoreTile(TerrainGenTileData tile)
    {
        shoreTiles.Add(tile);
    }

    public void Finalise()
    {
        // A snapshot: playable tiles added afterwards are not counted until Finalise runs again.
        totalPlayableTiles = playableTiles.Count;
    }

    public void ProcessLandGroups(int terrainSize, TerrainGenTileData[,] tileDatas)
    {
        this.landGroups.Clear();
        this.usedPlayableTileHash.Clear();

        foreach (TerrainGenTileData playableTile in playableTiles)
        {
            usedPlayableTileHash.Add(playableTile);
        }

        // Caps the number of land groups at 50. Any playable tiles still in the set after that are
        // left ungrouped.
        int safety = 50;
        while (usedPlayableTileHash.Count > 0 && safety-- > 0)
        {
            TerrainGenLandMassLandGroup landGroup = new TerrainGenLandMassLandGroup();
            landGroup.id = landGroups.Count;
            this.landGroups.Add(landGroup);
            // Takes one element from the set as the seed and breaks straight away. The set is
            // passed into the pathfinder, and a HashSet enumerator must not advance after its set
            // is changed.
            foreach (TerrainGenTileData tile in usedPlayableTileHash)
            {
                FloorTileLayerPathfinder.ProcessTerrainGenLandMassLandGroups(terrainSize, landGroup, tileDatas, usedPlayableTileHash, tile);
                break;
            }
        }

        this.usedLandMassIdHash.Clear();
        if (landGroups.Count > 1)
        {
            // Sorting ascending by tile count leaves the largest group last. The loop stops before
            // that group, so only the smaller groups get heights changed toward another group.
            this.landGroups.Sort((TerrainGenLandMassLandGroup group1, TerrainGenLandMassLandGroup group2) =>
            {
                return group1.landTiles.Count.CompareTo(group2.landTiles.Count);
            });

            for (int i = 0; i < landGroups.Count - 1; i++)
            {
                TerrainGenLandMassLandGroup landGroup = landGroups[i];
                Debug.Log("---landGroup:" + landGroup);
                TerrainGenTileData resultTileData = null;
                List<TerrainGenTileData> centreTileDataList = new List<TerrainGenTileData>();
                // The group's four extreme tiles are the candidate starting points for the search
                // and the path.
                centreTileDataList.Add(tileDatas[landGroup.mostNorth.x, landGroup.mostNorth.y]);
                centreTileDataList.Add(tileDatas[landGroup.mostSouth.x, landGroup.mostSouth.y]);
                centreTileDataList.Add(tileDatas[landGroup.mostWest.x, landGroup.mostWest.y]);
                centreTileDataList.Add(tileDatas[landGroup.mostEast.x, landGroup.mostEast.y]);
                FloorTileLayerPathfinder.ProcessNearestOtherLandMassLandGroup(terrainSize, landGroup.id, tileDatas, centreTileDataList, out resultTileData, usedLandMassIdHash);
                Debug.Log("        resultTileData:" + resultTileData);
                FloorIntVector2 startPos = FloorIntVector2.ZERO;
                float startDist = float.MaxValue;
                // The candidate closest to the found tile becomes startPos, and that distance
                // becomes the length to cover. For example, candidates at distances 30, 12, 40 and
                // 25 give a start at the 12 one and a length of 12.
                foreach (TerrainGenTileData centreTileData in centreTileDataList)
                {
                    float dist = FloorIntVector2.Distance(centreTileData.coord, resultTileData.coord);
                    if (dist < startDist)
                    {
                        startDist = dist;
                        startPos = centreTileData.coord;
                    }
                }
                Debug.Log(" WE NEED TO GO FROM: " + startPos + " to " + resultTileData.coord);
                FloorVector2 curPos = startPos.ToFloorVector2();
                FloorVector2 curDir = (resultTileData.coord - startPos).ToFloorVector2();
                curDir.Normalise();
                Debug.Log("--------dir:" + curDir);
                float lengthCovered = startDist;
                while (lengthCovered > 0)
                {
                    // UnityEngine.Random.Range with ints excludes the maximum, so steps run from 8
                    // to 19. Each pass advances half the step along the unit direction and
                    // subtracts that half from the remaining length. From 12, a step of 10 moves 5
                    // and leaves 7, then a step of 16 moves 8 and leaves -1, ending the loop past
                    // the target.
                    int stepLength = UnityEngine.Random.Range(8, 20);
                    curPos += new FloorVector2(curDir.x * (stepLength / 2f), curDir.y * (stepLength / 2f));
                    lengthCovered -= stepLength / 2f;
                    // The brush radius is the full stepLength, twice the distance advanced per
                    // pass, so successive discs overlap.
                    int halfStepLength = stepLength;
                    for (int x = -halfStepLength; x <= halfStepLength; x++)
                    {
                        for (int z = -halfStepLength; z <= halfStepLength; z++)
                        {
                            FloorIntVector2 drawPos = new FloorIntVector2(Mathf.RoundToInt(curPos.x + x), Mathf.RoundToInt(curPos.y + z));
                            // Cells outside 0 to terrainSize-1 on either axis are skipped.
                            if (drawPos.x >= 0 && drawPos.y >= 0 && drawPos.x < terrainSize && drawPos.y < terrainSize)
                            {
                                // Distance from the brush centre is divided by the radius. Only
                                // cells with a result of at most 1 change, and the flip makes the
                                // weight 1 at the centre and 0 at the rim.
                                float dist = Vector2.Distance(new Vector2(0, 0), new Vector2(x, z)) / halfStepLength;
                                if (dist <= 1)
                                {
                                    dist = 1 - dist;
                                    int sea = tileDatas[drawPos.x, drawPos.y].heightData[2];
                                    // The height moves toward 105 by the weight. A height of 120
                                    // at weight 0.5 gives 120 - 15*0.5 = 112.5, floored to 112. A
                                    // height of 100 at weight 0.5 is raised to 102.
                                    int sea2 = Mathf.FloorToInt(sea - ((sea - 105) * dist));
                                    tileDatas[drawPos.x, drawPos.y].heightData[2] = sea2;
                                    // The same value goes into index 3 of the tile at x-1, index 0
                                    // of the tile at y-1 and index 1 of the tile at x-1,y-1, so
                                    // those heights stay equal to this one.
                                    if (drawPos.x > 0)
                                    {
                                        tileDatas[drawPos.x - 1, drawPos.y].heightData[3] = sea2;
                                    }
                                    if (drawPos.y > 0)
                                    {
                                        tileDatas[drawPos.x, drawPos.y - 1].heightData[0] = sea2;
                                    }
                                    if (drawPos.x > 0 && drawPos.y > 0)
                                    {
                                        tileDatas[drawPos.x - 1, drawPos.y - 1].heightData[1] = sea2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public FloorIntVector2 GetCentreCoord()
    {
        // The midpoint is rounded down: with minX 10 and maxX 15 the result is 10 + floor(2.5) =
        // 12.
        return new FloorIntVector2(minX + Mathf.FloorToInt((maxX - minX) / 2f), minY + Mathf.FloorToInt((maxY - minY) / 2f));
    }

    public override string ToString()
    {
        // The value labelled coords is the number of land tiles.
        return ReusableData.FormatString("TerrainGenLandMass[{0}], coords:{1}, shoreTiles:{2}, centre:{3}, minX:{4}, maxX:{5}, minY:{6}, maxY:{7}", id, landTiles.Count, shoreTiles.Count, GetCentreCoord(), minX, maxX, minY, maxY);
    }
}
