/// <summary>
/// Unit subclass that writes one bool ahead of the base Unit data, and reads it back only for
/// bundle version 251 or later.
/// </summary>
public class OrchardPickerUnit : Unit {

	bool zzz_isCarryingRawMaterial;

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(zzz_isCarryingRawMaterial, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		if (Game.instance.currentBundleVersion >= 251)
			offset = DataEncoder.Decode(out zzz_isCarryingRawMaterial, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

}
