/*
 * Holds the world-generation settings of a game and converts them to and from a byte buffer.
 * Serialise always writes the current layout. Deserialise first rejects saves it cannot use and
 * records why in the static errorType before throwing. It then reads fields gated on
 * Game.instance.currentBundleVersion, so older layouts still parse. That version must be set
 * before Deserialise runs.
 */
using System;
using UnityEngine;

public class GameSettings : ISerialisable
{
	public enum ErrorType
	{
		GAME_FROM_NEWER_VERSION,
		GAME_VERSION_TOO_OLD_TO_REPLAY,
		MOD_UPDATES,
		/// <summary>
		/// 255 marks that no error occurred.
		/// </summary>
		_NONE = 255
	}

	public int bundleVersion;

	/// <summary>
	/// -1 until a scenario id is decoded.
	/// </summary>
	public int scenarioId = -1;

	public int seed;

	public int terrainGenVersion;

	public int terrainSize;

	public float latitude;

	public float latitudeSpread;

	public bool hasAutoPlaceHQ;

	/// <summary>
	/// -1 remains for saves older than bundle version 496.
	/// </summary>
	public int terrainStartHeight = -1;

	/// <summary>
	/// Static, so the reason survives the thrown exception and can be read by whoever catches it.
	/// </summary>
	public static GameSettings.ErrorType errorType = GameSettings.ErrorType._NONE;

	public GameSettingFogOfWar fogOfWarSetting;

	/// <summary>
	/// Filled only when reading old saves that embed a Codex block; decoding it moves the offset
	/// past that block.
	/// </summary>
	private Codex zzz_codex;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.scenarioId, buffer, offset);
		offset = DataEncoder.Encode(this.seed, buffer, offset);
		offset = DataEncoder.Encode(this.terrainGenVersion, buffer, offset);
		offset = DataEncoder.Encode(this.terrainSize, buffer, offset);
		offset = DataEncoder.Encode(this.latitude, buffer, offset);
		offset = DataEncoder.Encode(this.latitudeSpread, buffer, offset);
		offset = DataEncoder.Encode(this.hasAutoPlaceHQ, buffer, offset);
		offset = DataEncoder.Encode(this.fogOfWarSetting, buffer, offset);
		offset = DataEncoder.Encode(this.terrainStartHeight, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		Debug.Log("---SaveGame.currentDeserialiseBundleVersion:" + SaveGame.currentDeserialiseBundleVersion);
		Debug.Log("---Game.instance.currentBundleVersion:" + Game.instance.currentBundleVersion);
		// Cleared first so a reason from an earlier failed load doesn't linger.
		GameSettings.errorType = GameSettings.ErrorType._NONE;
		if (Game.instance.currentBundleVersion > ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion)
		{
			GameSettings.errorType = GameSettings.ErrorType.GAME_FROM_NEWER_VERSION;
			// For example, a running build at version 500 given a save stamped 510 ends here.
			throw new Exception("Couldn't load game as was from newer version. Save version:" + Game.instance.currentBundleVersion);
		}
		if (Game.instance.playbackMode == Game.PlaybackMode.REPLAY && Game.instance.currentBundleVersion < ResourceSingleton<ProjectRomeSettings>.Instance.lastSupportedReplayVersion)
		{
			GameSettings.errorType = GameSettings.ErrorType.GAME_VERSION_TOO_OLD_TO_REPLAY;
			throw new Exception("Couldn't replay game, too old. Save version:" + Game.instance.currentBundleVersion);
		}
		// Only streams from version 25 or lower contain bundleVersion; otherwise the field keeps
		// its prior value.
		if (Game.instance.currentBundleVersion <= 25)
		{
			offset = DataEncoder.Decode(out this.bundleVersion, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.scenarioId, buffer, offset);
		offset = DataEncoder.Decode(out this.seed, buffer, offset);
		offset = DataEncoder.Decode(out this.terrainGenVersion, buffer, offset);
		offset = DataEncoder.Decode(out this.terrainSize, buffer, offset);
		offset = DataEncoder.Decode(out this.latitude, buffer, offset);
		offset = DataEncoder.Decode(out this.latitudeSpread, buffer, offset);
		// Saves below version 241 carry a Codex block, read only when loading a game or replaying.
		if (Game.instance.currentBundleVersion < 241)
		{
			if ((Game.instance.mode == Game.Mode.GAME && Game.instance.startMode == Game.StartMode.LOAD) || Game.instance.playbackMode == Game.PlaybackMode.REPLAY)
			{
				this.zzz_codex = new Codex();
				offset = this.zzz_codex.Deserialise(buffer, offset);
			}
		}
		offset = DataEncoder.Decode(out this.hasAutoPlaceHQ, buffer, offset);
		// Saves below version 420 leave fogOfWarSetting at its default.
		if (Game.instance.currentBundleVersion >= 420)
		{
			offset = DataEncoder.Decode(out this.fogOfWarSetting, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 496)
		{
			offset = DataEncoder.Decode(out this.terrainStartHeight, buffer, offset);
		}
		return offset;
	}
}
