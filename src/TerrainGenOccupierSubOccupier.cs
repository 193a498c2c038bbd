/*
 * Occupier subclass with no fields that leaves typeId at its default.
 */
using UnityEngine;

public class TerrainGenOccupierSubOccupier : TerrainGenOccupier
{
    public TerrainGenOccupierSubOccupier()
    {
    }
}
