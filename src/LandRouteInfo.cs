using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Definition of a road or path type: whether it is a road or a path and how much faster units move
/// along it.
/// </summary>
public class LandRouteInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public LandRouteID typeId;

	public LandRoute.RouteType routeType = LandRoute.RouteType._None;

	/// <summary>
	/// Movement and handling times on the route are divided by this, so 2 halves them.
	/// </summary>
	public float speedMultiplier = 1f;

	public List<Requirement> requirements = new List<Requirement>();

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (LandRouteID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((byte)routeType, buffer, offset);
		offset = DataEncoder.Encode(speedMultiplier, buffer, offset);
		offset = DataEncoder.EncodeList(requirements, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		byte _routeType;
		offset = DataEncoder.Decode(out _routeType, buffer, offset);
		routeType = (LandRoute.RouteType)_routeType;
		offset = DataEncoder.Decode(out speedMultiplier, buffer, offset);
		offset = DataEncoder.DecodeList(out requirements, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
