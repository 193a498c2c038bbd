/*
 * Holds the settings of a multiplayer game lobby, fills them from scenario data, and moves them
 * between machines as a versioned byte stream. A host calls Init or InitCampaign, which store the
 * local user's unique id and put one generated value into both gameId and the private password.
 * InitCampaign also derives player or team specs and victory conditions from the ScenarioData.
 * Serialise writes the fields in a fixed order, GetSerialisationStr turns that into Base64 text,
 * and Deserialise reads the same order back, skipping fields newer than the stream's
 * bundleVersion. Clone builds a copy with its own mod and victory-condition lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Serialization;

public class MultiplayerGameSettings : ISerialisable
{
	public enum GameType
	{
		Scenario,
		Random
	}

	/// <summary>
	/// Stream format version, written first so Deserialise knows which later fields exist before it
	/// reads them.
	/// </summary>
	public int bundleVersion;

	public string version = "";

	public int requiredBundleVersion;

	public string requiredVersion = "";

	/// <summary>
	/// Still written and read in the stream, though no other code in this class reads it; dropping
	/// it from only one side would shift every later field.
	/// </summary>
	public GameType zzz_gameType;

	public ScenarioGame.Type scenarioGameType;

	public ScenarioID scenarioId = ScenarioID.SCENARIO_B;

	// Note: Reading from scenarioId is preferred if this is a scenario game
	public string scenarioFilename = "";

	public ulong scenarioPublishedFileId;

	public MapGenerationSettings mapGenerationSettings;

	public ScenarioDifficulty difficulty = ScenarioDifficulty.NORMAL;
	public GameSettingMarket marketSetting;
	public GameSettingFogOfWar fogOfWar = GameSettingFogOfWar.OFF;
	public GameSettingMapHiddenNaturalResourceTypeVisible mapHiddenNaturalResourceTypeVisible;

	[FormerlySerializedAs("timeLimit")]
	public int timeLimitInMonths;
	public bool isPrivateGame;
	public bool isDLC1Enabled;

	public List<string> modIds = new List<string>();
	/// <summary>
	/// Only read from streams with bundleVersion 1368 or later; older streams leave this list as it
	/// was.
	/// </summary>
	public List<ModEntry.Type> modTypes = new List<ModEntry.Type>();

	public List<ScenarioVictoryConditionGroup> victoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
	public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>();

	public string privateGamePassword = "";

	// Same as lobby id
	public string gameId = "";

	public string hostUId = "";

	public List<MultiplayerPlayerSpec> playerSpecs = new List<MultiplayerPlayerSpec>();
	public List<int> zzz_teamPlayerCounts = new List<int>();

	// Set by host, cached here so that clients can display it
	public string scenarioName = "";

	public List<int> scenarioPlayerCountOrder = new List<int>();

	public List<MultiplayerTeamSpec> teamSpecs = new List<MultiplayerTeamSpec>();

	public string serverRegion = "";

	/// <summary>
	/// Static, so it holds the version of the last stream passed to Deserialise and is shared by
	/// all instances.
	/// </summary>
	public static int currentDeserialiseBundleVersion;

	/// <summary>Initialises scenario stuff</summary>
	public void InitCampaign(ScenarioData scenarioData)
	{
		fogOfWar = GameSettingFogOfWar.ON;

		scenarioId = scenarioData.scenarioId;
		scenarioName = Lexicon.GetName(scenarioId);

		hostUId = ProjectRomeUser.me.GetUniqueId();

		// The same generated value becomes both the lobby id and the password, so the invite code
		// built from gameId matches the password until either is changed.
		gameId = privateGamePassword = ResourceSingleton<MultiplayerManager>.Instance.GeneratePrivatePassword();

		// Players are processed before victory conditions; the victory-condition fallback reads
		// the current difficulty field, so difficulty must be set before this call.
		ProcessScenarioPlayers(scenarioData);
		ProcessScenarioVictoryConditions(scenarioData);
	}

	public void Init()
	{
		// Cleared first so that calling Init again replaces the mod list instead of appending to
		// it.
		modIds.Clear();
		var mods = ProjectRomeUser.me.GetLastSelectedMultiplayerModIds();
		modIds.AddRange(mods);

		hostUId = ProjectRomeUser.me.GetUniqueId();
		gameId = privateGamePassword = ResourceSingleton<MultiplayerManager>.Instance.GeneratePrivatePassword();
	}

	/// <summary>
	/// Fills exactly one source of victory conditions. A time limit above zero copies the
	/// scenario's time-limit groups. Otherwise, any explicit groups are copied. With neither, one
	/// group is built from GetVictoryConditions(difficulty). Each condition goes through Clone
	/// before it is added.
	/// </summary>
	public void ProcessScenarioVictoryConditions(ScenarioData scenarioData)
	{
		victoryConditionGroups.Clear();
		timeLimitVictoryConditionGroups.Clear();

		timeLimitInMonths = scenarioData.timeLimitInMonths;

		if (scenarioData.timeLimitInMonths > 0)
		{
			foreach (var t in scenarioData.timeLimitVictoryConditionGroups)
			{
				var group = new ScenarioVictoryConditionGroup();
				foreach (var v in t.victoryConditionInfos)
				{
					group.victoryConditionInfos.Add(v.Clone());
				}

				timeLimitVictoryConditionGroups.Add(group);
			}
		}
		else if (scenarioData.victoryConditionGroups.Count > 0)
		{
			foreach (var t in scenarioData.victoryConditionGroups)
			{
				var group = new ScenarioVictoryConditionGroup();
				foreach (var v in t.victoryConditionInfos)
				{
					group.victoryConditionInfos.Add(v.Clone());
				}

				victoryConditionGroups.Add(group);
			}
		}
		else
		{
			// Fallback: a single empty group at index 0 that the loop below fills.
			victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());

			foreach (var victoryConditionInfo in scenarioData.GetVictoryConditions(difficulty)) 
				victoryConditionGroups[0].victoryConditionInfos.Add(victoryConditionInfo.Clone());
		}
	}

	/// <summary>
	/// With teams defined, specs go into teamSpecs with one MultiplayerTeamSpec per scenario team
	/// and playerSpecs left empty. Without teams, the legacy path fills playerSpecs directly with
	/// each player's own teamId.
	/// </summary>
	public void ProcessScenarioPlayers(ScenarioData scenarioData)
	{
		Debug.LogFormat("ProcessScenarioPlayers");

		playerSpecs.Clear();
		teamSpecs.Clear();

		bool isCoopGameType = CustomEnumExt.GetScenarioGameType(scenarioData.scenarioId) == ScenarioGame.Type.Core_Multiplayer_Coop1;

		// Ensure that we're using team based specs, if defined in the scenario. Currently most teams only have 1 player, but this won't always be
		// the case, so we're ready for it
		if (scenarioData.teams.Count > 0)
		{
			// Becomes true if any player in any team has isPlayer set; only then does a false
			// isPlayer make a slot AI.
			bool hasAnyPlayerNonTeamDefined = false;

			for (int t = 0; t < scenarioData.teams.Count; t++)
			{
				for (int p = 0; p < scenarioData.teams[t].players.Count; p++)
				{
					if (scenarioData.teams[t].players[p].isPlayer)
					{
						hasAnyPlayerNonTeamDefined = true;
					}
				}
			}

			for (int t = 0; t < scenarioData.teams.Count; t++)
			{
				var teamSpec = new MultiplayerTeamSpec();
				teamSpecs.Add(teamSpec);

				for (int p = 0; p < scenarioData.teams[t].players.Count; p++)
				{
					// isAI is (t > 0 and coop) or (some isPlayer flag exists and this one is
					// false). In a coop scenario every team after team 0 is AI. In a non-coop
					// scenario with no isPlayer flags set anywhere, no slot is AI.
					teamSpec.playerSpecs.Add(new MultiplayerPlayerSpec
					{
						playerIndex = p,
						teamId = t,
						// Coop vs AI team check AI first
						isAI = t > 0 && isCoopGameType || (hasAnyPlayerNonTeamDefined && !scenarioData.teams[t].players[p].isPlayer)
					});
				}
			}

			// Returning here means the summary log at the end only runs for the legacy path.
			return;
		}
		// Legacy non team based
		else
		{
			for (int p = 0; p < scenarioData.players.Count; p++)
			{
				var sp = scenarioData.players[p];

				// Legacy slots are AI only when the scenario is designed for multiplayer and the
				// slot is not marked as a player.
				playerSpecs.Add(new MultiplayerPlayerSpec
				{
					playerIndex = p,
					teamId = sp.teamId,
					isAI = scenarioData.isDesignedForMultiplayer && !sp.isPlayer
				});
			}
		}

		Debug.LogFormat("ProcessScenarioPlayers - teams: {0}, players: {1}", teamSpecs.Count, playerSpecs.Count);
	}

	/// <summary>
	/// Picks the list by the same timeLimitInMonths &gt; 0 test that
	/// ProcessScenarioVictoryConditions uses to decide which list it fills.
	/// </summary>
	public List<ScenarioVictoryConditionGroup> GetVictoryConditionGroups()
	{
		if (timeLimitInMonths <= 0)
		{
			return victoryConditionGroups;
		}

		return timeLimitVictoryConditionGroups;
	}

	public string GetScenarioName()
	{
		// Built-in scenario types take their name from scenarioId and random maps from a
		// localisation key. Any other type falls through to the name the host cached in
		// scenarioName.
		switch (scenarioGameType)
		{
			case ScenarioGame.Type.Core:
			case ScenarioGame.Type.Core_Multiplayer_Coop1:
			case ScenarioGame.Type.Core_DLC1:
			case ScenarioGame.Type.Core_Multiplayer:
				return Lexicon.GetName(scenarioId);
			case ScenarioGame.Type.Random:
				return I2.Loc.LocalizationManager.GetTranslation("NewScenario_TerrainTypeRandom");
		}

		// If we have a cached version, use that
		if (string.IsNullOrEmpty(scenarioName) == false)
		{
			return scenarioName;
		}

		// Reached only for a type not handled above with no cached name.
		return "[Unknown scenario]";
	}

	public const string INVITE_PREFIX = "mpInvite_";
	public string GetInviteCode()
	{
		// For example, a gameId of "abc" gives "mpInvite_abc".
		return ReusableData.FormatString("{0}{1}", INVITE_PREFIX, gameId);
	}

	public MultiplayerGameSettings Clone()
	{
		// Copies settings, versions and mod lists into new lists. Player specs, team specs, ids
		// and the password are not set in the initializer.
		var newSettings = new MultiplayerGameSettings
		{
			bundleVersion = bundleVersion,
			version = version,
			requiredBundleVersion = requiredBundleVersion,
			requiredVersion = requiredVersion,

			scenarioGameType = scenarioGameType,
			scenarioId = scenarioId,
			scenarioFilename = scenarioFilename,
			scenarioPublishedFileId = scenarioPublishedFileId,

			mapGenerationSettings = mapGenerationSettings,
			difficulty = difficulty,
			marketSetting = marketSetting,
			fogOfWar = fogOfWar,
			mapHiddenNaturalResourceTypeVisible = mapHiddenNaturalResourceTypeVisible,
			timeLimitInMonths = timeLimitInMonths,

			//Mods
			modIds = new List<string>(modIds),
			modTypes = new List<ModEntry.Type>(modTypes),

			victoryConditionGroups = new List<ScenarioVictoryConditionGroup>(),
			timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>()
		};

		// Each group and condition is rebuilt through Clone so edits to the copy's victory
		// conditions do not reach into the original's groups.
		foreach (var scenarioVictoryConditionGroup in victoryConditionGroups)
		{
			var group = new ScenarioVictoryConditionGroup();

			foreach (var v in scenarioVictoryConditionGroup.victoryConditionInfos)
			{
				group.victoryConditionInfos.Add(v.Clone());
			}

			newSettings.victoryConditionGroups.Add(group);
		}

		foreach (var scenarioVictoryConditionGroup in timeLimitVictoryConditionGroups)
		{
			var group = new ScenarioVictoryConditionGroup();

			foreach (var v in scenarioVictoryConditionGroup.victoryConditionInfos)
			{
				group.victoryConditionInfos.Add(v.Clone());
			}

			newSettings.timeLimitVictoryConditionGroups.Add(group);
		}

		return newSettings;
	}

	public string GetSerialisationStr()
	{
		// Serialises into a shared temporary buffer, then copies only the bufferPos bytes written
		// before Base64 encoding, so the returned text does not depend on that buffer's later
		// contents.
		var buffer = ResourceSingleton<SaveGameManager>.Instance.tempMultiplayerUploadBuffer;
		var bufferPos = SerialiseUtils.GetSerialisation(this, buffer);

		var outBuf = new byte[bufferPos];
		Array.Copy(buffer, 0, outBuf, 0, bufferPos);

		var ret = Convert.ToBase64String(outBuf);

		return ret;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// Always serialise bundle version first
		offset = DataEncoder.Encode(bundleVersion, buffer, offset);
		// This order must match Deserialise exactly, including version-gated fields, because the
		// stream carries no field names.
		offset = DataEncoder.Encode(version, buffer, offset);
		offset = DataEncoder.Encode(requiredBundleVersion, buffer, offset);
		offset = DataEncoder.Encode(requiredVersion, buffer, offset);

		offset = DataEncoder.Encode(gameId, buffer, offset);

		offset = DataEncoder.Encode(zzz_gameType, buffer, offset);
		offset = DataEncoder.Encode(scenarioGameType, buffer, offset);

		offset = DataEncoder.Encode(scenarioId, buffer, offset);
		offset = DataEncoder.Encode(scenarioFilename, buffer, offset);
		offset = DataEncoder.Encode(scenarioPublishedFileId, buffer, offset);

		offset = DataEncoder.EncodeObj(mapGenerationSettings, buffer, offset);

		offset = DataEncoder.Encode(modIds, buffer, offset);
		offset = DataEncoder.Encode(modTypes, buffer, offset);

		offset = DataEncoder.EncodeList(playerSpecs, buffer, offset);

		offset = DataEncoder.Encode(scenarioName, buffer, offset);

		offset = DataEncoder.EncodeList(victoryConditionGroups, buffer, offset);
		offset = DataEncoder.EncodeList(timeLimitVictoryConditionGroups, buffer, offset);
		offset = DataEncoder.Encode(difficulty, buffer, offset);
		offset = DataEncoder.Encode(marketSetting, buffer, offset);
		offset = DataEncoder.Encode(fogOfWar, buffer, offset);
		offset = DataEncoder.Encode(mapHiddenNaturalResourceTypeVisible, buffer, offset);
		offset = DataEncoder.Encode(timeLimitInMonths, buffer, offset);
		offset = DataEncoder.Encode(isPrivateGame, buffer, offset);

		offset = DataEncoder.Encode(scenarioPlayerCountOrder, buffer, offset);

		offset = DataEncoder.Encode(privateGamePassword, buffer, offset);
		offset = DataEncoder.Encode(hostUId, buffer, offset);

		offset = DataEncoder.EncodeList(teamSpecs, buffer, offset);

		offset = DataEncoder.Encode(isDLC1Enabled, buffer, offset);

		offset = DataEncoder.Encode(serverRegion, buffer, offset);

		return offset;
	}

	/// <summary>
	/// Each version-gated read that is skipped leaves that field at the value it had before this
	/// call.
	/// </summary>
	public int Deserialise(byte[] buffer, int offset)
	{
		// Always deserialise bundle version first
		offset = DataEncoder.Decode(out bundleVersion, buffer, offset);
		offset = DataEncoder.Decode(out version, buffer, offset);

		// Set before any nested decoding so nested readers see this stream's version.
		currentDeserialiseBundleVersion = bundleVersion;
		// The nested map generation settings read the version from CoreManager.
		CoreManager.instance.currentDeserialiseBundleVersion = bundleVersion;

		// For example, bundleVersion 1500 reads modTypes, time-limit groups, timeLimitInMonths and
		// isDLC1Enabled. It skips requiredBundleVersion, requiredVersion,
		// mapHiddenNaturalResourceTypeVisible and serverRegion.
		if (bundleVersion >= 1603)
		{
			offset = DataEncoder.Decode(out requiredBundleVersion, buffer, offset);
		}

		if (bundleVersion >= 1609)
		{
			offset = DataEncoder.Decode(out requiredVersion, buffer, offset);
		}

		offset = DataEncoder.Decode(out gameId, buffer, offset);

		offset = DataEncoder.Decode(out zzz_gameType, buffer, offset);
		offset = DataEncoder.Decode(out scenarioGameType, buffer, offset);

		offset = DataEncoder.Decode(out scenarioId, buffer, offset);
		offset = DataEncoder.Decode(out scenarioFilename, buffer, offset);
		offset = DataEncoder.Decode(out scenarioPublishedFileId, buffer, offset);

		offset = DataEncoder.DecodeObj(out mapGenerationSettings, buffer, offset);

		offset = DataEncoder.Decode(out modIds, buffer, offset);
		if (bundleVersion >= 1368)
		{
			offset = DataEncoder.Decode(out modTypes, buffer, offset);
		}

		offset = DataEncoder.DecodeList(out playerSpecs, buffer, offset);

		offset = DataEncoder.Decode(out scenarioName, buffer, offset);

		// Set before the victory-condition lists are decoded so their entries can read this
		// stream's version.
		ScenarioVictoryConditionInfo.currentDeserialiseBundleVersion = bundleVersion;

		offset = DataEncoder.DecodeList(out victoryConditionGroups, buffer, offset);

		if (bundleVersion >= 1470)
		{
			offset = DataEncoder.DecodeList(out timeLimitVictoryConditionGroups, buffer, offset);
		}

		offset = DataEncoder.Decode(out difficulty, buffer, offset);
		offset = DataEncoder.Decode(out marketSetting, buffer, offset);
		offset = DataEncoder.Decode(out fogOfWar, buffer, offset);

		if (bundleVersion >= 1600)
		{
			offset = DataEncoder.Decode(out mapHiddenNaturalResourceTypeVisible, buffer, offset);
		}

		if (bundleVersion >= 1465)
		{
			offset = DataEncoder.Decode(out timeLimitInMonths, buffer, offset);
		}

		offset = DataEncoder.Decode(out isPrivateGame, buffer, offset);

		offset = DataEncoder.Decode(out scenarioPlayerCountOrder, buffer, offset);

		offset = DataEncoder.Decode(out privateGamePassword, buffer, offset);
		offset = DataEncoder.Decode(out hostUId, buffer, offset);

		offset = DataEncoder.DecodeList(out teamSpecs, buffer, offset);

		if (bundleVersion >= 1390)
		{
			offset = DataEncoder.Decode(out isDLC1Enabled, buffer, offset);
		}

		if (bundleVersion >= 1636)
		{
			offset = DataEncoder.Decode(out serverRegion, buffer, offset);
		}

		// Returns the offset after the last field read, so a caller can continue decoding from
		// there.
		return offset;
	}
}
