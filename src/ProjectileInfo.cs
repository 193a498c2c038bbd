using Newtonsoft.Json;

/// <summary>
/// Definition of a projectile; damage is the base multiplier before the owner's boosts.
/// </summary>
public class ProjectileInfo : EntityInfo
{
	[JsonProperty(Order = -100)]
	public ProjectileID typeId;

	public float damage = 1f;

	[JsonIgnore]
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (ProjectileID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(damage, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out damage, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
