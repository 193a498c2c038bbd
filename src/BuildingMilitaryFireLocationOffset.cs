/*
 * Holds a floor coordinate, a 3D offset and an integer height, and writes them to or reads them
 * from a byte buffer in that order, each call returning the offset just past what it handled.
 */
using UnityEngine;

public class BuildingMilitaryFireLocationOffset : ISerialisable
{
	public override string ToString()
	{
		return "[BuildingMilitaryFireLocationOffset, coord:" + this.coord.ToString() + "]";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = this.coord.Serialise(buffer, offset);
		offset = DataEncoder.Encode(this.offset, buffer, offset);
		offset = DataEncoder.Encode(this.height, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		this.coord = default(FloorIntVector2);
		offset = this.coord.Deserialise(buffer, offset);
		// Bundles below this version carry no offset field, so it is skipped there and keeps its
		// current value; reading it anyway would misalign the height.
		if (Game.instance.currentBundleVersion >= 0xF1)
		{
			offset = DataEncoder.Decode(out this.offset, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.height, buffer, offset);
		return offset;
	}

	public FloorIntVector2 coord;

	public Vector3 offset;

	public int height;
}
