/*
 * Defines a tunnel type; byteTypeId reads and writes typeId as a single byte.
 */
using Newtonsoft.Json;

public class TunnelInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public TunnelID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TunnelID)value;
		}
	}
}
