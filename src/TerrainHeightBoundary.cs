/*
 * A value type pairing a terrain id with a height, an addSeaHeight flag and a tile border type,
 * written to and read from a byte buffer in a fixed order. The file also holds an equality
 * comparer for TerrainId.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct TerrainHeightBoundary : ISerialisable
{
    public TerrainId terrainId;
    public int height;
    public bool addSeaHeight;
    public int terrainTileBorderType;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.terrainId, buffer, offset);
        offset = DataEncoder.Encode(this.height, buffer, offset);
        offset = DataEncoder.Encode(this.addSeaHeight, buffer, offset);
        offset = DataEncoder.Encode(terrainTileBorderType, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Decodes in the same order Serialise encodes. Because this is a struct, Deserialise fills
        // the instance it is called on, so calling it on a copy leaves the original unchanged.
        offset = DataEncoder.Decode(out this.terrainId, buffer, offset);
        offset = DataEncoder.Decode(out this.height, buffer, offset);
        offset = DataEncoder.Decode(out this.addSeaHeight, buffer, offset);
        offset = DataEncoder.Decode(out this.terrainTileBorderType, buffer, offset);
        return offset;
    }
}

public class TerrainIdComparer : IEqualityComparer<TerrainId>
{
    public static readonly TerrainIdComparer instance = new TerrainIdComparer();

    public bool Equals(TerrainId x, TerrainId y)
    {
        return x == y;
    }

    public int GetHashCode(TerrainId x)
    {
        // Hashes by the enum's integer value, so ids that are equal under == always produce equal
        // hashes.
        return (int)x;
    }
}
