/*
 * Natural resource occupier with type, amount and coordinate, whose amounts
 * TerrainGenSurfaceNaturalResourceGroup sums.
 */
using UnityEngine;

public class TerrainGenOccupierNaturalResource : TerrainGenOccupier
{
    public NaturalResourceID naturalResourceTypeId;
    public int amount;
    public FloorIntVector2 coord;

    public TerrainGenOccupierNaturalResource()
    {
        this.typeId = EntityInfo.Type.NATURAL_RESOURCE;
    }
}
