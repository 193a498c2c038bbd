/*
 * Stores a mod's workshop metadata and converts it to and from a Base64 string for text storage.
 */
using System;

public class ModWorkshopMetaData : ISerialisable
{
	public int gameBundleVersion;

	public string version = "";

	public int versionBundle;

	/// <summary>
	/// Serialises into a 1024-byte scratch buffer and encodes only the bytes written, using the
	/// length that GetSerialisation returns.
	/// </summary>
	public string EncodeToStr()
	{
		byte[] buffer = new byte[1024];
		int serialisation = SerialiseUtils.GetSerialisation(this, buffer);
		return Convert.ToBase64String(buffer, 0, serialisation);
	}

	public void DecodeFromStr(string data)
	{
		Deserialise(Convert.FromBase64String(data), 0);
	}

	public override string ToString()
	{
		return ReusableData.FormatString("ModWorkshopMetadata - gameBundleVersion: {0}, version: {1}, bundleVersion: {2}", gameBundleVersion, version, versionBundle);
	}

	/// <summary>
	/// The first value is the current metadata format version from settings; Deserialise reads it
	/// into a local and does not otherwise use it.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(ResourceSingleton<ProjectRomeSettings>.Instance.currentModWorkshopMetadataVersion, buffer, offset);
		offset = DataEncoder.Encode(gameBundleVersion, buffer, offset);
		offset = DataEncoder.Encode(version, buffer, offset);
		offset = DataEncoder.Encode(versionBundle, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out int data, buffer, offset);
		offset = DataEncoder.Decode(out gameBundleVersion, buffer, offset);
		offset = DataEncoder.Decode(out version, buffer, offset);
		offset = DataEncoder.Decode(out versionBundle, buffer, offset);
		return offset;
	}
}
