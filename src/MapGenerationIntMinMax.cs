/// <summary>
/// Pairs an integer min and max and writes or reads them in that order through DataEncoder, each
/// call returning the offset the next one starts at; FishAmountTypeSpec uses it as a dictionary
/// value.
/// </summary>
[System.Serializable]
public class MapGenerationIntMinMax : ISerialisable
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
