using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Definition of a train: the engine it runs with, the hopper type and count behind it, and how
/// long it may wait docked at a station.
/// </summary>
public class TrainInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public TrainID typeId;

	public List<Requirement> requirements = new List<Requirement>();

	public List<Cost> buildCosts = new List<Cost>();

	public TrainEngineID engineId;

	public TrainHopperID hopperId;

	public int amountOfHoppers;

	/// <summary>
	/// In seconds; a docked train departs at the latest after this long.
	/// </summary>
	public int defaultMaximumDockedLength = 30;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TrainID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		offset = DataEncoder.EncodeList(buildCosts, buffer, offset);
		offset = DataEncoder.Encode((byte)engineId, buffer, offset);
		offset = DataEncoder.Encode((byte)hopperId, buffer, offset);
		offset = DataEncoder.Encode(amountOfHoppers, buffer, offset);
		offset = DataEncoder.Encode(defaultMaximumDockedLength, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		offset = DataEncoder.DecodeList(out buildCosts, buffer, offset);
		byte _engineId;
		offset = DataEncoder.Decode(out _engineId, buffer, offset);
		engineId = (TrainEngineID)_engineId;
		byte _hopperId;
		offset = DataEncoder.Decode(out _hopperId, buffer, offset);
		hopperId = (TrainHopperID)_hopperId;
		offset = DataEncoder.Decode(out amountOfHoppers, buffer, offset);
		offset = DataEncoder.Decode(out defaultMaximumDockedLength, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
