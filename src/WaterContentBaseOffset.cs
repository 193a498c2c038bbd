/// <summary>
/// Serialisable wrapper around one floor coordinate that writes and reads only that coordinate.
/// ToString gives a bracketed label for logs.
/// </summary>
public class WaterContentBaseOffset : ISerialisable
{
	public FloorIntVector2 coord;

	public override string ToString()
	{
		// The format string has no closing bracket, so the output ends right after the coordinate.
		return ReusableData.FormatString<FloorIntVector2>("[WaterContentBaseOffset, coord: {0}", this.coord);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.coord, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.coord, buffer, offset);
		return offset;
	}
}
