/// <summary>
/// Pairs an integer min and max and is used as the items of MapGenerationSettings.rockHeightBands.
/// It writes or reads min and then max through DataEncoder, returning the offset past both.
/// </summary>
[System.Serializable]
public class MapGenerationSpecRockHeightBand : ISerialisable
{
    public int min;
    public int max;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(min, buffer, offset);
        offset = DataEncoder.Encode(max, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out min, buffer, offset);
        offset = DataEncoder.Decode(out max, buffer, offset);
        return offset;
    }
}
