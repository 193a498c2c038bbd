using Newtonsoft.Json;

/// <summary>
/// Definition of a unit kind; the locomotor speed sits in its component infos, the handling times
/// (in seconds) here.
/// </summary>
public class UnitInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public UnitID typeId;

	public float pickUpTime = 1f;

	public float dropOffTime = 1f;

	/// <summary>
	/// Drop-off and pick-up times of a utility unit at shelf level 0, 1 and 2.
	/// </summary>
	public float utilityDropOff0Time = 0.5f;

	public float utilityDropOff1Time = 1f;

	public float utilityDropOff2Time = 1.5f;

	/// <summary>
	/// Seconds between checks of a blocked unit's blocked time.
	/// </summary>
	public float blockedCheckInterval = 1f;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (UnitID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(pickUpTime, buffer, offset);
		offset = DataEncoder.Encode(dropOffTime, buffer, offset);
		offset = DataEncoder.Encode(utilityDropOff0Time, buffer, offset);
		offset = DataEncoder.Encode(utilityDropOff1Time, buffer, offset);
		offset = DataEncoder.Encode(utilityDropOff2Time, buffer, offset);
		offset = DataEncoder.Encode(blockedCheckInterval, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out pickUpTime, buffer, offset);
		offset = DataEncoder.Decode(out dropOffTime, buffer, offset);
		offset = DataEncoder.Decode(out utilityDropOff0Time, buffer, offset);
		offset = DataEncoder.Decode(out utilityDropOff1Time, buffer, offset);
		offset = DataEncoder.Decode(out utilityDropOff2Time, buffer, offset);
		offset = DataEncoder.Decode(out blockedCheckInterval, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
