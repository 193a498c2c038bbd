/// <summary>
/// Pairs a terrain id with its category and writes or reads both through DataEncoder, id first and
/// category second, returning the offset just past the category.
/// </summary>
public class TerrainDataInfo : ISerialisable
{
    public TerrainId terrainId;
    public TerrainCategory terrainCategory;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.terrainId, buffer, offset);
        offset = DataEncoder.Encode(this.terrainCategory, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.terrainId, buffer, offset);
        offset = DataEncoder.Decode(out this.terrainCategory, buffer, offset);

        return offset;
    }
}
