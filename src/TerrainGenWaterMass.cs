/*
 * Gathers the tiles of one water mass and stamps each with the mass id. A tile is also listed as
 * deep sea when its first height value is more than 12 below sea level.
 */
using System.Collections.Generic;

public class TerrainGenWaterMass
{
    public int id;
    public List<TerrainGenTileData> allTiles = new List<TerrainGenTileData>();
    public List<TerrainGenTileData> deepSeaTiles = new List<TerrainGenTileData>();

    public void AddTile(TerrainGenTileData tile)
    {
        tile.waterMassId = id;
        // Only heightData[0] is tested, so seaLevel-13 counts as deep and seaLevel-12 does not.
        if (tile.heightData[0] < FloorData.seaLevel - 12)
        {
            deepSeaTiles.Add(tile);
        }
        allTiles.Add(tile);
    }

    public void AddShoreTile(TerrainGenTileData tile)
    {
    }

    public override string ToString()
    {
        return ReusableData.FormatString("TerrainGenWaterMass[{0}], allTiles:{1}", id, allTiles.Count);
    }
}
