/*
 * Pairs a direction with an offset coordinate and stores both in a byte buffer, the offset first
 * and then the direction through the rotation encoder.
 */
using UnityEngine;
using Newtonsoft.Json;

public class TrackDirection : ISerialisable
{
	// save
	public FloorIntVector2 direction;
	public FloorIntVector2 offset;

	#region Render

	public override string ToString()
	{
		return "[TrackDirection, direction:" + direction + ", coord:" + offset + "]";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// this.offset is the field, while the bare offset is the buffer position parameter that
		// hides it.
		offset = DataEncoder.EncodeObj(this.offset, buffer, offset);
		offset = DataEncoder.EncodeRotation(direction, buffer, offset);
		
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeObj(out this.offset, buffer, offset);
		offset = DataEncoder.DecodeRotation(out this.direction, buffer, offset);
		
		return offset;
	}
	#endregion
}
