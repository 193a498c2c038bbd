/*
 * A small header describing a save: bundle and version string, thumbnail, tick count, game kind,
 * title, scenario id, sandbox and network flags, and multiplayer settings. SaveGame writes it
 * ahead of the game state, so it can be read on its own. Serialise always writes every field.
 * Deserialise reads its own bundleVersion first and uses it to skip fields that older headers
 * lack.
 */
using UnityEngine;

public class SaveGameMeta : ISerialisable
{
	public enum GameType
	{
		Core = 0,
		DLC = 1,
		Frontier = 2,
		Challenge = 3,
		Random = 4,
		Workshop = 5,
		Local = 6,
		Sandbox = 7,
		CoopCampaign = 8
	}

	public int bundleVersion;
	public string version;
	public Texture2D thumbnail;
	public int gameTicks;
	public GameType gameType;
	public string gameTitle;
	public ScenarioID scenarioId;
	public bool isSandbox;
	public bool isNetworkGame;
	public MultiplayerGameSettings multiplayerGameSettings;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);
		offset = DataEncoder.Encode(version, buffer, offset);
		offset = DataEncoder.Encode(thumbnail, buffer, offset);
		offset = DataEncoder.Encode(gameTicks, buffer, offset);
		offset = DataEncoder.Encode(gameType, buffer, offset);
		offset = DataEncoder.EncodeNullable(gameTitle, buffer, offset);
		offset = DataEncoder.Encode(scenarioId, buffer, offset);
		offset = DataEncoder.Encode(isSandbox, buffer, offset);
		offset = DataEncoder.Encode(isNetworkGame, buffer, offset);
		offset = DataEncoder.EncodeObj(multiplayerGameSettings, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);
		offset = DataEncoder.Decode(out version, buffer, offset);
		offset = DataEncoder.Decode(out thumbnail, buffer, offset);
		offset = DataEncoder.Decode(out gameTicks, buffer, offset);
		offset = DataEncoder.Decode(out gameType, buffer, offset);
		// Example: a header stored at version 1364 reads gameTitle but not
		// multiplayerGameSettings, which starts at 1365. Skipped fields keep their previous
		// values.
		if (bundleVersion >= 1364)
		{
			offset = DataEncoder.DecodeNullable(out gameTitle, buffer, offset);
		}
		offset = DataEncoder.Decode(out scenarioId, buffer, offset);
		offset = DataEncoder.Decode(out isSandbox, buffer, offset);
		offset = DataEncoder.Decode(out isNetworkGame, buffer, offset);
		if (bundleVersion >= 1365)
		{
			offset = DataEncoder.DecodeObj<MultiplayerGameSettings>(out multiplayerGameSettings, buffer, offset);
		}
		return offset;
	}

	public SaveGameMeta() { }
}
