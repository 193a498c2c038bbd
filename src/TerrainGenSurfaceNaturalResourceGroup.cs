/*
 * Groups natural resource occupiers of one type and keeps a running total of their amounts. Once
 * Complete is called, it also records the average of their coordinates as the centre.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGenSurfaceNaturalResourceGroup
{
    public NaturalResourceID naturalResourceTypeId;
    public FloorIntVector2 centreCoord;
    /// <summary>
    /// Not created in this class, so it must be assigned before AddNaturalResource or Complete
    /// runs.
    /// </summary>
    public List<TerrainGenOccupierNaturalResource> naturalResources;
    public int amount;

    public void AddNaturalResource(TerrainGenOccupierNaturalResource naturalResource)
    {
        naturalResources.Add(naturalResource);
        amount += naturalResource.amount;
    }

    public void Complete()
    {
        int totalX = 0;
        int totalY = 0;
        foreach (TerrainGenOccupierNaturalResource naturalResource in naturalResources)
        {
            totalX += naturalResource.coord.x;
            totalY += naturalResource.coord.y;
        }
        // The centre is the mean rounded down: coordinates (2,3) and (5,4) average to (3.5,3.5)
        // and give (3,3).
        centreCoord = new FloorIntVector2()
        {
            x = Mathf.FloorToInt(totalX / (float)naturalResources.Count),
            y = Mathf.FloorToInt(totalY / (float)naturalResources.Count),
        };
    }

    public override string ToString()
    {
        return ReusableData.FormatString("NatResGroup[{0}], centre:{1}, amount:{2}", naturalResourceTypeId, centreCoord, amount);
    }
}
