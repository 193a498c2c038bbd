/*
 * Holds a train engine's type and driver unit type and writes them to the byte stream, the driver
 * type before the base entity data.
 */
using Newtonsoft.Json;

/// <summary>
/// Definition of a train engine; the engine creates its driver unit of driverUnitTypeId.
/// </summary>
public class TrainEngineInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public TrainEngineID typeId;

	public UnitID driverUnitTypeId = UnitID.TRAIN_DRIVER;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TrainEngineID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((byte)driverUnitTypeId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		byte _driverUnitTypeId;
		// Decoding must follow the same order as Serialise: driver byte first, then the base data.
		offset = DataEncoder.Decode(out _driverUnitTypeId, buffer, offset);
		driverUnitTypeId = (UnitID)_driverUnitTypeId;
		return base.Deserialise(buffer, offset);
	}
}
