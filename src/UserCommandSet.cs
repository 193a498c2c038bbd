/*
 * Wraps a list of user commands with the bundle version they were recorded under. The version is
 * written first so that Deserialise can publish it before the commands are decoded.
 */
using System.Collections.Generic;

public class UserCommandSet : ISerialisable
{
	public int bundleVersion;
	public List<UserCommand> commands = new List<UserCommand>();

	public int GetSerialisation(byte[] buffer)
	{
		return Serialise(buffer, 0);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);
		offset = DataEncoder.EncodeExtList<UserCommand>(commands, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);
		// The chained assignment gives SaveGameManager's static and CoreManager's field the same
		// version. Because it sits before DecodeExtList, both hold this set's version while the
		// commands are decoded.
		CoreManager.instance.currentDeserialiseBundleVersion = SaveGameManager.currentDeserialiseBundleVersion = bundleVersion;
		offset = DataEncoder.DecodeExtList<UserCommand>(out commands, buffer, offset);
		return offset;
	}

	public UserCommandSet() { }
}
