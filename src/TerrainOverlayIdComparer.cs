/*
 * Two equality comparers, one for TerrainOverlayId and one for TerrainOverlayTypeId. Each compares
 * with == and hashes by the enum's integer value, and each is shared through a static instance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TerrainOverlayIdComparer : IEqualityComparer<TerrainOverlayId>
{
    /// <summary>
    /// Not readonly, unlike TerrainIdComparer.instance, so this field can be reassigned.
    /// </summary>
    public static TerrainOverlayIdComparer instance = new TerrainOverlayIdComparer();

    public bool Equals(TerrainOverlayId x, TerrainOverlayId y)
    {
        return x == y;
    }

    public int GetHashCode(TerrainOverlayId x)
    {
        return (int)x;
    }
}

public class TerrainOverlayOldIdComparer : IEqualityComparer<TerrainOverlayTypeId>
{
    public static TerrainOverlayOldIdComparer instance = new TerrainOverlayOldIdComparer();

    public bool Equals(TerrainOverlayTypeId x, TerrainOverlayTypeId y)
    {
        return x == y;
    }

    public int GetHashCode(TerrainOverlayTypeId x)
    {
        return (int)x;
    }
}
