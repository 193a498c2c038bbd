/*
 * Holds one land group's tiles inside a land mass and stamps each added tile with the group id. It
 * also keeps bounds and the four extreme coordinates that ProcessLandGroups uses as starting
 * points when linking groups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TerrainGenLandMassLandGroup
{
    public int id;
    /// <summary>
    /// AddTile updates neither the bounds nor the extreme coordinates.
    /// </summary>
    public int minX = 5000;
    public int minY = 5000;
    public int maxX;
    public int maxY;
    public List<TerrainGenTileData> landTiles = new List<TerrainGenTileData>();
    public FloorIntVector2 mostNorth;
    public FloorIntVector2 mostEast;
    public FloorIntVector2 mostWest;
    public FloorIntVector2 mostSouth;

    public void AddTile(TerrainGenTileData tile)
    {
        tile.landMassLandGroupId = id;
        landTiles.Add(tile);
    }

    public FloorIntVector2 GetCentreCoord()
    {
        return new FloorIntVector2(minX + Mathf.FloorToInt((maxX - minX) / 2f), minY + Mathf.FloorToInt((maxY - minY) / 2f));
    }

    public override string ToString()
    {
        return ReusableData.FormatString("TerrainGenLandMass[{0}], coords:{1}, centre:{2}", id, landTiles.Count, GetCentreCoord());
    }
}
