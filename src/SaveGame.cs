/*
 * Reads and writes a full save in this order: bundle version, optional metadata block, raw game
 * state, thumbnail, name, tick count, user timestamp, scenario data, active mods and the network
 * flag. Deserialise decides which later sections to read from the stored version, while Serialise
 * always writes the newest layout. The game-state bytes are not kept here; they pass through
 * SaveGameManager.tempGameBuffer, and the length recorded on decode is used as the count on the
 * next Serialise. Setting isMetaOnly before Deserialise stops reading after the metadata.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveGame : ISerialisable
{
	public enum Type
	{
		CORE = 0,
		USER = 1,
		BUG_REPORT = 2
	}

	public string filename;
	public int bundleVersion;
	public SaveGameMeta saveGameMeta;
	public Texture2D thumbnail;
	public string name;
	public int gameTicks;
	public System.DateTime userTimestamp;
	private long ppUserTimestampTicks;
	public ScenarioData scenarioData;
	public PreviousSaveGamesAndReplayData previousGameData = new PreviousSaveGamesAndReplayData();
	public List<ModInstance> activeModInstances = new List<ModInstance>();
	/// <summary>
	/// This field is static, so it is shared by every instance. Deserialise sets it once the header
	/// version is accepted, and ScenarioGame.Deserialise writes it too.
	/// </summary>
	public static int currentDeserialiseBundleVersion;
	public bool isNetworkGame;
	public bool isMetaOnly;

	public int GetSerialisation(byte[] buffer)
	{
		return Serialise(buffer, 0);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);
		offset = DataEncoder.EncodeObj(saveGameMeta, buffer, offset);
		offset = DataEncoder.Encode(saveGameManager.tempGameBuffer, buffer, offset, saveGameManager.lastTempGameBufferLength);
		offset = DataEncoder.Encode(thumbnail, buffer, offset);
		offset = DataEncoder.Encode(name, buffer, offset);
		offset = DataEncoder.Encode(gameTicks, buffer, offset);
		offset = DataEncoder.Encode(userTimestamp.Ticks, buffer, offset);
		offset = DataEncoder.EncodeObj(scenarioData, buffer, offset);
		offset = DataEncoder.EncodeList<ModInstance>(activeModInstances, buffer, offset);
		offset = DataEncoder.Encode(isNetworkGame, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);
		// A save from a newer build than the running one is dropped after its version int. The
		// offset just past that int is returned and every other field keeps its previous value, so
		// callers can detect this only by comparing bundleVersion.
		if (bundleVersion > ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion)
		{
			return offset;
		}
		currentDeserialiseBundleVersion = bundleVersion;
		if (bundleVersion >= 1362)
		{
			offset = DataEncoder.DecodeObj<SaveGameMeta>(out saveGameMeta, buffer, offset);
		}
		if (isMetaOnly)
		{
			return offset;
		}

		Debug.Log("#DESERIALISE# - 0 offset:" + offset);
		SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
		int sectionStart = offset;
		offset = DataEncoder.DecodeBytes(ref saveGameManager.tempGameBuffer, buffer, offset);
		// This records how far the offset advanced while decoding the game-state section, which is
		// the number of input bytes that section consumed.
		saveGameManager.lastTempGameBufferLength = offset - sectionStart;
		Debug.Log("____________________SaveGameManager.Instance.lastTempGameBufferLength:" + saveGameManager.lastTempGameBufferLength);
		Debug.Log("#DESERIALISE# - 1 offset:" + (offset - sectionStart));

		sectionStart = offset;
		offset = DataEncoder.Decode(out thumbnail, buffer, offset);
		Debug.Log("#DESERIALISE# - 2 offset:" + (offset - sectionStart));

		sectionStart = offset;
		offset = DataEncoder.Decode(out name, buffer, offset);
		offset = DataEncoder.Decode(out gameTicks, buffer, offset);
		offset = DataEncoder.Decode(out ppUserTimestampTicks, buffer, offset);
		userTimestamp = new System.DateTime(ppUserTimestampTicks);
		Debug.Log("#DESERIALISE# - 3 offset:" + (offset - sectionStart));

		sectionStart = offset;
		offset = DataEncoder.DecodeObj<ScenarioData>(out scenarioData, buffer, offset);
		Debug.Log("#DESERIALISE# - 4 offset:" + (offset - sectionStart));

		sectionStart = offset;
		// Example: a save at version 1100 skips the previous-game block because it is not below
		// 805. It reads the mod list because it is at least 1084, and it leaves isNetworkGame
		// unread because it is below 1362.
		if (bundleVersion >= 289 && bundleVersion < 805)
		{
			offset = DataEncoder.DecodeObj<PreviousSaveGamesAndReplayData>(out previousGameData, buffer, offset);
		}
		if (bundleVersion >= 1084)
		{
			offset = DataEncoder.DecodeList<ModInstance>(out activeModInstances, buffer, offset);
		}
		if (bundleVersion >= 1362)
		{
			offset = DataEncoder.Decode(out isNetworkGame, buffer, offset);
		}
		Debug.Log("#DESERIALISE# - 5 offset:" + (offset - sectionStart));
		return offset;
	}

	public SaveGame() { }
}
