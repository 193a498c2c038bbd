/// <summary>
/// Prefixes the base Unit save data with one bool field, which is written first and read back
/// first.
/// </summary>
public class CocoaFarmPickerUnit : Unit
{
	bool zzz_isCarryingRawMaterial;

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(zzz_isCarryingRawMaterial, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Saves before version 251 lack the bool, and decoding it there would shift every base
		// field after it.
		if (Game.instance.currentBundleVersion >= 251)
			offset = DataEncoder.Decode(out zzz_isCarryingRawMaterial, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

}
