/*
 * Pairs a player id with a tile coordinate on the generated terrain.
 */
using UnityEngine;

public class TerrainGenHeadquarterPos
{
    public int playerId;
    public FloorIntVector2 coord;
}
