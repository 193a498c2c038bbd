/// <summary>
/// Describes a mod by id, name, creator and version; Serialise writes id, name, version and
/// versionBundle through DataEncoder in that order and Deserialise reads the same four back in the
/// same order, so creator is not part of the encoded data.
/// </summary>
public class ModInstance : ISerialisable
{
	public string id = "";

	public string name = "";

	public string creator = "";

	public string version = "";

	public int versionBundle;

	public override string ToString()
	{
		return ReusableData.FormatString("ModInstance Id: {0}, Name: {1}, version: {2}:{3}", id, name, version, versionBundle);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.Encode(name, buffer, offset);
		offset = DataEncoder.Encode(version, buffer, offset);
		offset = DataEncoder.Encode(versionBundle, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out id, buffer, offset);
		offset = DataEncoder.Decode(out name, buffer, offset);
		offset = DataEncoder.Decode(out version, buffer, offset);
		offset = DataEncoder.Decode(out versionBundle, buffer, offset);
		return offset;
	}
}
