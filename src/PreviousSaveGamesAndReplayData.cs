/*
 * Keeps the raw bytes and bundle versions of the last loaded game and the last saved game, with
 * the user-command lists recorded for each, and writes or reads them as one block. Serialise and
 * Deserialise share one field order: the two byte arrays, then the two versions, then the two
 * command lists. A new field must go at the same position in both. SaveGame.Deserialise decodes
 * this block only for bundle versions 289 to 804.
 */
using System.Collections.Generic;
using UnityEngine;

public class PreviousSaveGamesAndReplayData : ISerialisable
{
	public int lastLoadGameBundleVersion;
	public int lastSaveGameBundleVersion;
	public byte[] lastLoadGameData = new byte[0];
	public byte[] lastSaveGameData = new byte[0];
	public List<UserCommand> lastLoadReplayUserCommands = new List<UserCommand>();
	public List<UserCommand> lastSaveReplayUserCommands = new List<UserCommand>();

	public int Serialise(byte[] buffer, int offset)
	{
		// Each byte array is encoded at its full length, so with the empty defaults a fresh
		// instance encodes two empty arrays.
		offset = DataEncoder.Encode(lastLoadGameData, buffer, offset, lastLoadGameData.Length);
		offset = DataEncoder.Encode(lastSaveGameData, buffer, offset, lastSaveGameData.Length);
		offset = DataEncoder.Encode(lastLoadGameBundleVersion, buffer, offset);
		offset = DataEncoder.Encode(lastSaveGameBundleVersion, buffer, offset);
		offset = DataEncoder.EncodeExtList<UserCommand>(lastLoadReplayUserCommands, buffer, offset);
		offset = DataEncoder.EncodeExtList<UserCommand>(lastSaveReplayUserCommands, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out lastLoadGameData, buffer, offset);
		offset = DataEncoder.Decode(out lastSaveGameData, buffer, offset);
		Debug.Log("******** lastLoadGameData:" + lastLoadGameData.Length);
		Debug.Log("******** lastSaveGameData:" + lastSaveGameData.Length);
		offset = DataEncoder.Decode(out lastLoadGameBundleVersion, buffer, offset);
		offset = DataEncoder.Decode(out lastSaveGameBundleVersion, buffer, offset);
		Debug.Log("******** SaveGame.currentDeserialiseBundleVersion:" + SaveGame.currentDeserialiseBundleVersion);
		Debug.Log("******** lastLoadGameBundleVersion:" + lastLoadGameBundleVersion);
		Debug.Log("******** lastSaveGameBundleVersion:" + lastSaveGameBundleVersion);
		// The value comes from SaveGame.currentDeserialiseBundleVersion, which
		// SaveGame.Deserialise and ScenarioGame.Deserialise set from the outer header. It does not
		// come from lastLoadGameBundleVersion or lastSaveGameBundleVersion, which were just read.
		SaveGameManager.currentDeserialiseBundleVersion = SaveGame.currentDeserialiseBundleVersion;
		offset = DataEncoder.DecodeExtList<UserCommand>(out lastLoadReplayUserCommands, buffer, offset);
		// This is set again before the second list, so the second list starts from the same
		// version as the first, whatever decoding the first list did.
		SaveGameManager.currentDeserialiseBundleVersion = SaveGame.currentDeserialiseBundleVersion;
		offset = DataEncoder.DecodeExtList<UserCommand>(out lastSaveReplayUserCommands, buffer, offset);
		return offset;
	}

	public PreviousSaveGamesAndReplayData() { }
}
