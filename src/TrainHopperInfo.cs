using Newtonsoft.Json;

/// <summary>
/// Definition of a train hopper (wagon) type.
/// </summary>
public class TrainHopperInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public TrainHopperID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TrainHopperID)value;
		}
	}
}
