/// <summary>
/// A tile offset paired with a direction from it, for example an entrance tile and the way out
/// of it. Both are authored for rotation 0.
/// </summary>
public class FloorIntVector2Direction : ISerialisable
{
	public FloorIntVector2 coord;

	public FloorIntVector2 dir;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.Encode(dir, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.Decode(out dir, buffer, offset);
		return offset;
	}
}
