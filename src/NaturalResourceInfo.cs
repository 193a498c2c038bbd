using Newtonsoft.Json;

/// <summary>
/// Definition of a natural resource deposit (stone, ore, clay...): how much one deposit holds and
/// how high it stands on its tile.
/// </summary>
public class NaturalResourceInfo : EntityInfo
{
	/// <summary>
	/// Order -100 puts typeId first in the JSON output.
	/// </summary>
	[JsonProperty(Order = -100)]
	public NaturalResourceID typeId;

	/// <summary>
	/// A deposit never holds more than this; NaturalResource clamps its amount to it.
	/// </summary>
	public int maxAmount = 100;

	public float heightOccupation = 1f;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (NaturalResourceID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(maxAmount, buffer, offset);
		offset = DataEncoder.Encode(heightOccupation, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out maxAmount, buffer, offset);
		offset = DataEncoder.Decode(out heightOccupation, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
