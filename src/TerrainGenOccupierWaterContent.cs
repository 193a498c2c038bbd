/*
 * Water content occupier with type, coordinate and rotation, tagged WATER_CONTENT.
 */
using UnityEngine;

public class TerrainGenOccupierWaterContent : TerrainGenOccupier
{
    public WaterContentID waterContentTypeId;
    public FloorIntVector2 coord;
    public FloorIntVector2 rotation;

    public TerrainGenOccupierWaterContent()
    {
        this.typeId = EntityInfo.Type.WATER_CONTENT;
    }
}
