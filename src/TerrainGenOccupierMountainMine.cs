/*
 * Mountain mine occupier with resource type, coordinate, rotation and colour, whose constructor
 * sets typeId to FLORA.
 */
using UnityEngine;

public class TerrainGenOccupierMountainMine : TerrainGenOccupier
{
    public NaturalResourceID naturalResourceTypeId;
    public FloorIntVector2 coord;
    public FloorIntVector2 rotation;
    public Color color;

    public TerrainGenOccupierMountainMine()
    {
        this.typeId = EntityInfo.Type.FLORA;
    }
}
