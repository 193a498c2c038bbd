/*
 * Holds one team's player specs and moves them to and from a byte buffer as one encoded list.
 * Serialise and Deserialise each return the offset just past that list, and Deserialise replaces
 * the list object rather than filling the existing one.
 */
using System.Collections.Generic;

public class MultiplayerTeamSpec : ISerialisable
{
	public List<MultiplayerPlayerSpec> playerSpecs = new List<MultiplayerPlayerSpec>();

	public override string ToString()
	{
		return ReusableData.FormatString<string>("playerSpecs: {0}", ArrayExtensions.PrintList<MultiplayerPlayerSpec>(playerSpecs));
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList<MultiplayerPlayerSpec>(playerSpecs, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList<MultiplayerPlayerSpec>(out playerSpecs, buffer, offset);
		return offset;
	}

	public MultiplayerTeamSpec() { }
}
