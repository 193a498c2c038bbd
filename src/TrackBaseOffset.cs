/*
 * Holds a floor coordinate, four height changes and a list of requirements, and writes them to a
 * byte buffer and reads them back in a fixed field order.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class TrackBaseOffset : ISerialisable
{
	// save
	public FloorIntVector2 coord;
	public int[] heightChanges = new int[4];

	/// <summary>
	/// The requirements are left out of JSON, but Serialise still writes them into the binary form.
	/// </summary>
	[JsonIgnore]
	public List<Requirement> zzz_requirements = new List<Requirement>();

	#region Render

	public override string ToString()
	{
		return ReusableData.FormatString("[TrackBaseOffset, coord: {0}", coord);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// Each call returns the position just past what it wrote, so Deserialise must read the
		// coordinate, the requirements and then the heights in this same order.
		offset = coord.Serialise(buffer, offset);
		offset = DataEncoder.EncodeList(zzz_requirements, buffer, offset);
		offset = DataEncoder.Encode(heightChanges, buffer, offset);

		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		coord = new FloorIntVector2();
		offset = coord.Deserialise(buffer, offset);
		offset = DataEncoder.DecodeList(out this.zzz_requirements, buffer, offset);
		offset = DataEncoder.Decode(out this.heightChanges, buffer, offset);
		
		return offset;
	}
	#endregion
}
