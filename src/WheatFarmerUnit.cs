/// <summary>
/// Farmer unit that writes one bool ahead of the base unit data and reads it back in the same
/// place.
/// </summary>
public class WheatFarmerUnit : Unit
{
	private bool zzz_isCarryingRawMaterial;

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.zzz_isCarryingRawMaterial, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the bool unconditionally, whatever the bundle version, so it must always come
		// first.
		offset = DataEncoder.Decode(out this.zzz_isCarryingRawMaterial, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
