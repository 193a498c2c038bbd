/*
 * Holds an editable scenario (identity, texts, thumbnail, timestamps, workshop publishing fields
 * and scenario data) and converts it to and from a byte buffer and a metadata string. The raw game
 * bytes are not stored on the object: Serialise writes SaveGameManager.tempGameBuffer and
 * Deserialise decodes into it, so that shared buffer must hold this scenario's bytes around each
 * call. Deserialise takes its field set and order from the stored bundleVersion and publishes that
 * version through SaveGame's static.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioGame : ISerialisable
{
	public enum Type : byte
	{
		Core = 0,
		User = 1,
		Workshop = 2,
		Core_Multiplayer_Coop1 = 3,
		Frontier = 4,
		Challenge = 5,
		Core_DLC1 = 6,
		Sandbox = 7,
		Random = 8,
		Core_Multiplayer = 9,
		Core_Multiplayer_DLC1 = 10,
		Unknown = 255
	}

	/// <summary>
	/// RefreshBuiltInTags puts coreTag first in every list it builds, and the constructor sets it
	/// as the only default tag.
	/// </summary>
	public const string coreTag = "Map";
	public const string peacefulPlayerCountTag = "Peaceful";
	public const string militaryPlayerCountTag = "Military";
	public const string designedForMultiplayerTag = "Multiplayer";
	public const string coopTag = "Co-op";
	public ScenarioGame.Type type;
	public int id;
	public string filename;
	public string title;
	public string description;
	public int bundleVersion;
	public Texture2D thumbnail;
	public System.DateTime modifiedTimestamp;
	public System.DateTime createdTimestamp;
	public System.DateTime publishedTimestamp;
	public ScenarioData scenarioData;
	public List<ScenarioGameVerificationError> tempVerificationErrors;
	public bool isVerifiedPlayable;
	public ulong workshopPublishedFileId;
	public bool isValidBundle;
	public byte workshopVisibility;
	public List<string> workshopTags;
	public static byte[] scenarioTerrainDataBuffer;
	public bool isMetaOnly;
	public ScenarioFile scenarioFile;

	/// <summary>
	/// Returns true only when the last change is more than five seconds after publishing. A change
	/// at 10:00:07 against a publish at 10:00:00 gives 7 seconds and true; a change before
	/// publishing gives a negative span and false.
	/// </summary>
	public bool HasUnpublishedChanges()
	{
		return modifiedTimestamp.Subtract(publishedTimestamp).TotalSeconds > 5d;
	}

	/// <summary>
	/// Rebuilds workshopTags from scratch, so tags added anywhere else are lost. Example: a
	/// multiplayer scenario with two teams yields Map, Co-op, Military, Multiplayer. A
	/// non-multiplayer scenario with no players yields only Map. For multiplayer, player count
	/// matters only when there are no teams.
	/// </summary>
	public void RefreshBuiltInTags()
	{
		workshopTags.Clear();
		workshopTags.Add(coreTag);

		int teamCount = scenarioData.teams.Count;
		int playerCount = scenarioData.players.Count;

		if (!scenarioData.isDesignedForMultiplayer)
		{
			if (playerCount == 1)
			{
				workshopTags.Add(peacefulPlayerCountTag);
			}
			else if (playerCount > 1)
			{
				workshopTags.Add(militaryPlayerCountTag);
			}
			return;
		}

		if (teamCount > 0)
		{
			workshopTags.Add(coopTag);
		}

		if (teamCount == 1)
		{
			workshopTags.Add(peacefulPlayerCountTag);
		}
		else if (teamCount > 1)
		{
			workshopTags.Add(militaryPlayerCountTag);
		}
		else if (playerCount == 1)
		{
			workshopTags.Add(peacefulPlayerCountTag);
		}
		else if (playerCount > 1)
		{
			workshopTags.Add(militaryPlayerCountTag);
		}

		workshopTags.Add(designedForMultiplayerTag);
	}

	/// <summary>
	/// The stored bundleVersion is the running build's, not this scenario's. Victory conditions
	/// come only from the NORMAL difficulty, and their description strings are added only when the
	/// scenario requires mods. Teams are added as the same objects, while the two condition-group
	/// lists are copied into new lists.
	/// </summary>
	public string GenerateMetadata()
	{
		ScenarioGameMetadata metadata = new ScenarioGameMetadata();
		metadata.bundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		metadata.playerCount = scenarioData.players.Count;

		if (scenarioData.victoryConditionsDict.ContainsKey(ScenarioDifficulty.NORMAL))
		{
			metadata.victoryConditions = scenarioData.victoryConditionsDict[ScenarioDifficulty.NORMAL];
			if (scenarioData.requiredModIds.Count > 0)
			{
				foreach (ScenarioVictoryConditionInfo conditionInfo in metadata.victoryConditions)
				{
					metadata.victoryConditionStrs.Add(new ScenarioGameMetadata.VictoryConditionStr
					{
						victoryConditionInfo = conditionInfo,
						description = conditionInfo.GetDescription(true, null)
					});
				}
			}
		}

		metadata.needsDLC1 = scenarioData.isDLC1Enabled;
		foreach (ScenarioTeam team in scenarioData.teams)
		{
			metadata.teams.Add(team);
		}
		metadata.isDesignedForMultiplayer = scenarioData.isDesignedForMultiplayer;
		metadata.timeLimitInMonths = scenarioData.timeLimitInMonths;
		metadata.victoryConditionGroups = new List<ScenarioVictoryConditionGroup>(scenarioData.victoryConditionGroups);
		metadata.timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>(scenarioData.timeLimitVictoryConditionGroups);

		// Required mods that GetMod cannot find are skipped. Each mod that is found adds its
		// custom entity names to one shared dictionary, which is logged entry by entry before
		// encoding.
		foreach (string modId in scenarioData.requiredModIds)
		{
			ModEntry mod = ResourceSingleton<ModManager>.Instance.GetMod(modId, 0ul, ModManager.MultiplayerMode.None, "");
			if (mod != null)
			{
				mod.ProcessCustomEntityNames(ref metadata.customEntityUIdNameDict);
			}
		}

		foreach (KeyValuePair<string, string> entry in metadata.customEntityUIdNameDict)
		{
			Debug.LogFormat("---- entry[{0}]: {1}", entry.Key, entry.Value);
		}

		return metadata.EncodeToStr();
	}

	/// <summary>
	/// Decodes a string produced by GenerateMetadata into a fresh object, using no state of this
	/// instance.
	/// </summary>
	public ScenarioGameMetadata GetMetadata(string metadataStr)
	{
		ScenarioGameMetadata metadata = new ScenarioGameMetadata();
		metadata.DecodeFromStr(metadataStr);
		return metadata;
	}

	public int GetSerialisation(byte[] buffer)
	{
		return Serialise(buffer, 0);
	}

	/// <summary>
	/// Writes every field whatever bundleVersion is. The game bytes go at full buffer length:
	/// before the modified timestamp and scenario data when bundleVersion is below 55, and after
	/// them otherwise.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		byte[] gameBuffer = ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer;

		offset = DataEncoder.Encode(id, buffer, offset);
		offset = DataEncoder.Encode(title, buffer, offset);
		offset = DataEncoder.Encode(description, buffer, offset);
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);
		offset = DataEncoder.EncodeNullable(thumbnail, buffer, offset);
		Debug.LogFormat("ScenarioGame.Serialise - workshopPublishedFileId: {0}", workshopPublishedFileId);
		offset = DataEncoder.Encode(workshopPublishedFileId, buffer, offset);
		offset = DataEncoder.Encode(workshopVisibility, buffer, offset);
		offset = DataEncoder.Encode(workshopTags, buffer, offset);
		offset = DataEncoder.Encode(createdTimestamp.Ticks, buffer, offset);
		offset = DataEncoder.Encode(publishedTimestamp.Ticks, buffer, offset);
		offset = DataEncoder.Encode(isVerifiedPlayable, buffer, offset);

		if (bundleVersion < 55)
		{
			offset = DataEncoder.Encode(gameBuffer, buffer, offset, gameBuffer.Length);
			offset = DataEncoder.Encode(modifiedTimestamp.Ticks, buffer, offset);
			offset = DataEncoder.EncodeObj(scenarioData, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Encode(modifiedTimestamp.Ticks, buffer, offset);
			offset = DataEncoder.EncodeObj(scenarioData, buffer, offset);
			offset = DataEncoder.Encode(gameBuffer, buffer, offset, gameBuffer.Length);
		}
		return offset;
	}

	/// <summary>
	/// Sets SaveGame.currentDeserialiseBundleVersion before any version-dependent field is read.
	/// For a scenario from a newer build it returns -1 instead of an offset, with isValidBundle
	/// false and all later fields unchanged.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out id, buffer, offset);
		offset = DataEncoder.Decode(out title, buffer, offset);
		offset = DataEncoder.Decode(out description, buffer, offset);
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);
		SaveGame.currentDeserialiseBundleVersion = bundleVersion;

		isValidBundle = bundleVersion <= ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
		if (!isValidBundle)
		{
			return -1;
		}

		// Example: a scenario at version 538 reads a plain thumbnail (below 550) and the workshop
		// and timestamp fields (from 537). It skips isVerifiedPlayable (from 540) and uses the
		// newer layout below, since 538 is not below 55.
		if (bundleVersion >= 550)
		{
			offset = DataEncoder.DecodeNullable(out thumbnail, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Decode(out thumbnail, buffer, offset);
		}

		if (bundleVersion >= 537)
		{
			offset = DataEncoder.Decode(out workshopPublishedFileId, buffer, offset);
			offset = DataEncoder.Decode(out workshopVisibility, buffer, offset);
			offset = DataEncoder.Decode(out workshopTags, buffer, offset);
			long createdTicks;
			offset = DataEncoder.Decode(out createdTicks, buffer, offset);
			createdTimestamp = new System.DateTime(createdTicks);
			long publishedTicks;
			offset = DataEncoder.Decode(out publishedTicks, buffer, offset);
			publishedTimestamp = new System.DateTime(publishedTicks);
		}

		if (bundleVersion >= 540)
		{
			offset = DataEncoder.Decode(out isVerifiedPlayable, buffer, offset);
		}

		SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
		long modifiedTicks;
		// With isMetaOnly set, pre-55 scenarios stop before the game bytes, leaving
		// modifiedTimestamp and scenarioData unread; newer ones stop only before the trailing game
		// bytes. Only the pre-55 branch updates lastTempGameBufferLength.
		if (bundleVersion < 55)
		{
			if (isMetaOnly)
			{
				return offset;
			}
			int gameBufferStart = offset;
			offset = DataEncoder.DecodeBytes(ref saveGameManager.tempGameBuffer, buffer, offset);
			saveGameManager.lastTempGameBufferLength = offset - gameBufferStart;
			offset = DataEncoder.Decode(out modifiedTicks, buffer, offset);
			modifiedTimestamp = new System.DateTime(modifiedTicks);
			offset = DataEncoder.DecodeObj<ScenarioData>(out scenarioData, buffer, offset);
		}
		else
		{
			offset = DataEncoder.Decode(out modifiedTicks, buffer, offset);
			modifiedTimestamp = new System.DateTime(modifiedTicks);
			offset = DataEncoder.DecodeObj<ScenarioData>(out scenarioData, buffer, offset);
			if (isMetaOnly)
			{
				return offset;
			}
			offset = DataEncoder.DecodeBytes(ref saveGameManager.tempGameBuffer, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// A new scenario starts with empty texts, empty scenario data and the single tag Map.
	/// </summary>
	public ScenarioGame()
	{
		title = "";
		description = "";
		scenarioData = new ScenarioData();
		workshopTags = new List<string> { coreTag };
	}
}
