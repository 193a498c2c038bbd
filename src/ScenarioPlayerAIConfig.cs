/// <summary>
/// Holds two integer AI settings, intelligence and belligerence, and writes and reads them in that
/// fixed order, each call returning the offset just past the last value.
/// </summary>
public class ScenarioPlayerAIConfig: ISerialisable
{
    public int intelligence;
    public int belligerence;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(intelligence, buffer, offset);
        offset = DataEncoder.Encode(belligerence, buffer, offset);
        return offset;
    }
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out intelligence, buffer, offset);
        offset = DataEncoder.Decode(out belligerence, buffer, offset);
        return offset;
    }
}
