/*
 * Animal entity description that stores an AnimalID and exposes it as the byte type id;
 * serialisation adds nothing beyond EntityInfo.
 */
using Newtonsoft.Json;

public class AnimalInfo : EntityInfo
{
	public AnimalID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (AnimalID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}
}
