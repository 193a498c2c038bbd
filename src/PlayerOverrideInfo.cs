using System;

/// <summary>
/// Starting values that a map generation preset, frontier or mod sets for one player.
/// </summary>
[Serializable]
public class PlayerOverrideInfo : ISerialisable
{
    public float startingMoney;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.startingMoney, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.startingMoney, buffer, offset);
        return offset;
    }
}
