/*
 * Flora occupier with rotation, offsets, scale and tint. Scale defaults to 1 and the colour to
 * white.
 */
using UnityEngine;

public class TerrainGenOccupierFlora : TerrainGenOccupier
{
    public FloraID floraTypeId;
    public float subRotation;
    public float offsetX;
    public float offsetY;
    public float offsetZ;
    public float scale = 1;
    public Color color = Color.white;

    public TerrainGenOccupierFlora()
    {
        this.typeId = EntityInfo.Type.FLORA;
    }
}
