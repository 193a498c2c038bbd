/// <summary>
/// A place the (first) AI keeps for one building: the flag's coord, the build rotation and whether
/// it is flipped.
/// </summary>
public class BuildingPlacementSpec : ISerialisable
{
	public FloorIntVector2 mainCoord;

	public FloorIntVector2 rotation;

	public bool isFlipped;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(mainCoord, buffer, offset);
		offset = DataEncoder.Encode(rotation, buffer, offset);
		offset = DataEncoder.Encode(isFlipped, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out mainCoord, buffer, offset);
		offset = DataEncoder.Decode(out rotation, buffer, offset);
		offset = DataEncoder.Decode(out isFlipped, buffer, offset);
		return offset;
	}
}
