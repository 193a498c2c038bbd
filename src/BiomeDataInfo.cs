/*
 * Holds one biome's id, its list of terrain height boundaries and five Perlin noise scale
 * settings, and writes them to or reads them from a byte buffer through DataEncoder. Each encode
 * or decode call returns the offset just past what it handled, and the next call continues from
 * there. Serialise always writes every field. Deserialise reads the noise settings only when the
 * loaded bundle version is 1710 or later.
 */
using System.Collections.Generic;

public class BiomeDataInfo : ISerialisable
{
    public BiomeId biomeId;
    public List<TerrainHeightBoundary> terrainHeightBoundaries;
    /// <summary>
    /// These initial values stay in place when the data comes from a bundle older than 1710,
    /// because Deserialise then skips the five noise fields.
    /// </summary>
    public float perlinNoiseScaleFactorCore = 30f;
    public float perlinNoiseScaleFactor2 = 2.5f;
    public float perlinNoiseScaleFactor2Multiplier = 2f;
    public float perlinNoiseScaleFactor3 = 0.4f;
    public float perlinNoiseScaleFactor3Multiplier = 0.6f;

    /// <summary>
    /// The write order here is the byte layout, so Deserialise must read the fields in exactly the
    /// same sequence.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.biomeId, buffer, offset);
        offset = DataEncoder.EncodeList<TerrainHeightBoundary>(this.terrainHeightBoundaries, buffer, offset);
        offset = DataEncoder.Encode(this.perlinNoiseScaleFactorCore, buffer, offset);
        offset = DataEncoder.Encode(this.perlinNoiseScaleFactor2, buffer, offset);
        offset = DataEncoder.Encode(this.perlinNoiseScaleFactor2Multiplier, buffer, offset);
        offset = DataEncoder.Encode(this.perlinNoiseScaleFactor3, buffer, offset);
        offset = DataEncoder.Encode(this.perlinNoiseScaleFactor3Multiplier, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.biomeId, buffer, offset);
        offset = DataEncoder.DecodeList<TerrainHeightBoundary>(out this.terrainHeightBoundaries, buffer, offset);
        // Bundles older than 1710 do not hold these five floats. Reading them anyway would consume
        // bytes that belong to whatever comes next in the buffer.
        if (Game.instance.currentBundleVersion >= 1710)
        {
            offset = DataEncoder.Decode(out this.perlinNoiseScaleFactorCore, buffer, offset);
            offset = DataEncoder.Decode(out this.perlinNoiseScaleFactor2, buffer, offset);
            offset = DataEncoder.Decode(out this.perlinNoiseScaleFactor2Multiplier, buffer, offset);
            offset = DataEncoder.Decode(out this.perlinNoiseScaleFactor3, buffer, offset);
            offset = DataEncoder.Decode(out this.perlinNoiseScaleFactor3Multiplier, buffer, offset);
        }
        return offset;
    }
}
