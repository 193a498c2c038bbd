/*
 * Defines a road bridge type that is read from JSON and also written to and read from a byte
 * buffer. Serialise and Deserialise walk the fields in the same order and then pass the advanced
 * offset to EntityInfo, so this class's fields come before the base fields in the buffer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Definition of a road bridge type: its length range, the cost and time of each segment, and the
/// height it keeps clear below itself.
/// </summary>
public class RoadBridgeInfo : EntityInfo
{
	/// <summary>
	/// An Order of -100 makes Newtonsoft write typeId ahead of the other properties.
	/// </summary>
	[JsonProperty(Order = -100)]
	public RoadBridgeID typeId;

	public List<Requirement> requirements = new List<Requirement>();

	public int minLength;

	/// <summary>
	/// -1 means no maximum length.
	/// </summary>
	public int maxLength = -1;

	public List<Cost> costsPerSegment = new List<Cost>();

	public float timePerSegment;

	public int lowerHeightOccupation;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			// The byte form holds only ids from 0 to 255; the setter casts back to RoadBridgeID.
			return (byte)typeId;
		}
		set
		{
			typeId = (RoadBridgeID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Deserialise reads in this exact order, so a new field must go at the same position in
		// both methods.
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		offset = DataEncoder.Encode(minLength, buffer, offset);
		offset = DataEncoder.Encode(maxLength, buffer, offset);
		offset = DataEncoder.EncodeList(costsPerSegment, buffer, offset);
		offset = DataEncoder.Encode(timePerSegment, buffer, offset);
		offset = DataEncoder.Encode(lowerHeightOccupation, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		offset = DataEncoder.Decode(out minLength, buffer, offset);
		offset = DataEncoder.Decode(out maxLength, buffer, offset);
		offset = DataEncoder.DecodeList(out costsPerSegment, buffer, offset);
		offset = DataEncoder.Decode(out timePerSegment, buffer, offset);
		offset = DataEncoder.Decode(out lowerHeightOccupation, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
