/*
 * Working data for one tile during terrain generation. It holds four height values, the ids of its
 * land mass, water mass and land group, at most one occupier, and some flags. The height tests
 * compare the four values against a given height or FloorData.seaLevel, each as either an any-of
 * or an all-of check. Deriving from FastPriorityQueueNode lets tiles be queued directly in a
 * Priority_Queue priority queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainGenTileData : Priority_Queue.FastPriorityQueueNode
{
    public FloorIntVector2 coord;
    public int[] heightData;
    /// <summary>
    /// Starts at int.MaxValue so the first ProcessLowHeight call takes the smallest height. It is
    /// not reset, so later calls can only lower it.
    /// </summary>
    public int lowHeight = int.MaxValue;
    public int landMassId;
    public int waterMassId;
    /// <summary>
    /// Stays -1 until a land group's AddTile assigns it.
    /// </summary>
    public int landMassLandGroupId = -1;
    static List<int> allInts = new List<int>() { 0, 1, 2, 3 };
    static List<int> useInts = new List<int>() { 0, 1, 2, 3 };
    public List<TerrainGenOccupier> occupiers;
    public bool hasRock;
    public bool hasMountainMine;

    public static int mountainMin = 23;
    public static int mountainMax = 28;
    public bool isFreeReserved;

    public void AddOccupier(TerrainGenOccupier occupier)
    {
        // Only one occupier is kept: the list is created on demand, and once it holds an entry,
        // further calls are ignored.
        if (occupiers == null)
        {
            occupiers = new List<TerrainGenOccupier>();
        }

        if (occupiers.Count == 0)
        {
            occupiers.Add(occupier);
        }
    }

    public void ClearOccupiers()
    {
        // Drops the whole list and the rock flag but leaves hasMountainMine untouched.
        hasRock = false;
        occupiers = null;
    }

    public void ProcessLowHeight()
    {
        for (int i = 0; i < 4; i++)
        {
            if (heightData[i] < lowHeight)
            {
                lowHeight = heightData[i];
            }
        }
    }

    public bool IsAnyAboveHeight(int height)
    {
        return heightData[0] > height || heightData[1] > height ||
            heightData[2] > height || heightData[3] > height;
    }

    public bool IsAllAboveHeight(int height)
    {
        return heightData[0] > height && heightData[1] > height &&
            heightData[2] > height && heightData[3] > height;
    }

    public bool IsBelowSeaLevel()
    {
        // True when any height is strictly below sea level. The OrEqual variant also counts
        // equality, and the Fully variant needs all four heights below.
        return heightData[0] < FloorData.seaLevel || heightData[1] < FloorData.seaLevel ||
            heightData[2] < FloorData.seaLevel || heightData[3] < FloorData.seaLevel;
    }

    public bool IsBelowOrEqualSeaLevel()
    {
        return heightData[0] <= FloorData.seaLevel || heightData[1] <= FloorData.seaLevel ||
            heightData[2] <= FloorData.seaLevel || heightData[3] <= FloorData.seaLevel;
    }

    public bool IsFullyBelowSeaLevel()
    {
        return heightData[0] < FloorData.seaLevel && heightData[1] < FloorData.seaLevel &&
            heightData[2] < FloorData.seaLevel && heightData[3] < FloorData.seaLevel;
    }

    public bool IsShore()
    {
        for (int i = 0; i < 4; i++)
        {
            // A tile is shore when any height is exactly one or two below sea level. Heights at
            // sea level, or three or more below, do not count.
            if (heightData[i] >= FloorData.seaLevel - 2 && heightData[i] <= FloorData.seaLevel - 1)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsMountain()
    {
        for (int i = 0; i < 4; i++)
        {
            // mountainMin and mountainMax are offsets above sea level. A height of seaLevel+25
            // marks a mountain, while seaLevel+30 does not unless another height falls in the
            // range.
            if (heightData[i] >= FloorData.seaLevel + mountainMin && heightData[i] <= FloorData.seaLevel + mountainMax)
            {
                return true;
            }
        }
        return false;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("TerrainGenTileData[{0}:{1}]", coord.x, coord.y);
    }
}
