/*
 * A saved support placement within a bridge base offset. It stores the support id, a corner index,
 * a planar offset and a height change, read back in the same order as written.
 */
using UnityEngine;

public class BridgeBaseOffsetSupportInfo : ISerialisable
{
	public int id;
	/// <summary>
	/// -1 is the initial value used when no corner has been assigned.
	/// </summary>
	public int cornerIndex = -1;
	public FloorVector2 offset;
	public int heightChange;

	public override string ToString()
	{
		return "[BridgeBaseOffsetSupport]";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.Encode(cornerIndex, buffer, offset);
		offset = DataEncoder.Encode(offset, buffer, offset);
		offset = DataEncoder.Encode(heightChange, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out id, buffer, offset);
		offset = DataEncoder.Decode(out cornerIndex, buffer, offset);
		offset = DataEncoder.Decode(out offset, buffer, offset);
		offset = DataEncoder.Decode(out heightChange, buffer, offset);
		return offset;
	}
}
