/// <summary>
/// Farmer unit that writes only base unit data, but when reading first consumes extra leading
/// fields for certain bundle version ranges, then reads the base data.
/// </summary>
public class VegetableFarmerUnit : Unit
{
	private bool zzz_isCarryingRawMaterial;

	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// The bool is read for bundle versions 251 through 1034. For example, version 800 reads
		// it, while 1035 does not.
		if (Game.instance.currentBundleVersion >= 251 && Game.instance.currentBundleVersion < 1035)
		{
			offset = DataEncoder.Decode(out this.zzz_isCarryingRawMaterial, buffer, offset);
		}
		// An int is read and discarded for versions 700 through 1034, keeping the offset aligned
		// with the data that follows.
		if (Game.instance.currentBundleVersion >= 700 && Game.instance.currentBundleVersion < 1035)
		{
			int skippedValue;
			offset = DataEncoder.Decode(out skippedValue, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
