/*
 * Defines a tunnel segment type; byteTypeId reads and writes typeId as a single byte.
 */
using Newtonsoft.Json;

public class TunnelSegmentInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public TunnelSegmentID typeId;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (TunnelSegmentID)value;
		}
	}
}
