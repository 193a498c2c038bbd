/// <summary>
/// A point inside a tile given as a tile offset (coord) plus a sub position from the tile centre
/// (subX, subY from -0.5 to 0.5), with the facing in degrees around the vertical axis.
/// </summary>
public class FloorIntVector2SubLocation : ISerialisable
{
	public FloorIntVector2 coord;

	public float subX;

	public float subY;

	public float rotationY;

	public override string ToString()
	{
		return ReusableData.FormatString("{0} sub({1}, {2}) rot: {3}", coord, subX, subY, rotationY);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(coord, buffer, offset);
		offset = DataEncoder.Encode(subX, buffer, offset);
		offset = DataEncoder.Encode(subY, buffer, offset);
		offset = DataEncoder.Encode(rotationY, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out coord, buffer, offset);
		offset = DataEncoder.Decode(out subX, buffer, offset);
		offset = DataEncoder.Decode(out subY, buffer, offset);
		offset = DataEncoder.Decode(out rotationY, buffer, offset);
		return offset;
	}
}
