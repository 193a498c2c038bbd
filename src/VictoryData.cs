/*
 * Holds a scenario's victory conditions, optional condition groups, measurements, medal time
 * boundaries and the players who have completed it, and decides when a player has won. OnCreation
 * copies the scenario's lists in and fills a set of the condition types in use. That set is not
 * serialised, so OnPostDeserialise rebuilds it after Deserialise, resolves completed players from
 * their stored game ids and may swap in current conditions for two scenarios. The Recheck methods
 * use the set to skip irrelevant checks and call Player.RegisterVictory once the conditions are
 * met.
 */
using System.Collections.Generic;
using UnityEngine;

// Stores Victory Conditions
public class VictoryData : ISerialisable
{
	public List<ScenarioVictoryConditionInfo> victoryConditions = new List<ScenarioVictoryConditionInfo>();
	public List<ScenarioVictoryConditionGroup> victoryConditionGroups;
    public List<ScenarioVictoryMeasurementInfo> victoryMeasurements = new List<ScenarioVictoryMeasurementInfo>();
    /// <summary>
    /// Holds the types of every condition, flat or grouped, and RecheckVictoryConditions skips any
    /// type not in it. Entries are only ever added.
    /// </summary>
    private HashSet<ScenarioVictoryID> scenarioVictoryHash = new HashSet<ScenarioVictoryID>(ScenarioVictoryIDComparer.instance);

    public Dictionary<VictoryMedalType, int> victoryMedalTimeBoundariesDict = new Dictionary<VictoryMedalType, int>();

	public List<Player> completedPlayers = new List<Player>();
	/// <summary>
	/// Holds the completed players' game ids as read by Deserialise; OnPostDeserialise turns them
	/// into Player objects.
	/// </summary>
	byte[] ppCompletedPlayerGamesIds = new byte[0];

	public ScenarioDifficulty zzz_Difficulty;

    /// <summary>
    /// Inputs are copied into new lists and a new dictionary, and a null argument leaves the
    /// current default in place. A construct-building condition for a monument or trade terminal
    /// sets that building type's maxAmount to the required amount, so a condition needing 3 sets
    /// maxAmount to 3.
    /// </summary>
    public void OnCreation(ScenarioDifficulty difficulty, List<ScenarioVictoryConditionInfo> victoryConditions, List<ScenarioVictoryConditionGroup> victoryConditionGroups, List<ScenarioVictoryMeasurementInfo> victoryMeasurements, Dictionary<VictoryMedalType, int> victoryMedalTimeBoundariesDict)
    {
        zzz_Difficulty = difficulty;
		if (victoryConditions != null)
        {
			this.victoryConditions = new List<ScenarioVictoryConditionInfo>(victoryConditions);
		}
		if (victoryConditionGroups != null)
		{
			this.victoryConditionGroups = new List<ScenarioVictoryConditionGroup>(victoryConditionGroups);
		}
        if (victoryMeasurements != null)
        {
			this.victoryMeasurements = new List<ScenarioVictoryMeasurementInfo>(victoryMeasurements);
        }
        if (victoryMedalTimeBoundariesDict != null)
        {
			this.victoryMedalTimeBoundariesDict = new Dictionary<VictoryMedalType, int>(victoryMedalTimeBoundariesDict);
        }

		foreach(var victCond in this.victoryConditions)
		{
			if (victCond.typeId == ScenarioVictoryID.Construct_Building)
			{
				ScenarioVictoryConstructBuildingsInfo buildCondition = victCond as ScenarioVictoryConstructBuildingsInfo;
				BuildingInfo info = buildCondition.buildingTypeId.ToInfo();
				Debug.LogFormat("buildingInfo: {0}", info);

				if (buildCondition.buildingTypeId.IsMonument() || info != null && info.GetCompInfo<BuildingTradeTerminalDataInfo>(EntityDataComponent.TypeID.Building_Trade_Terminal) != null)
				{
					buildCondition.buildingTypeId.ToInfo().maxAmount = buildCondition.amount;
				}
			}
			this.scenarioVictoryHash.Add(victCond.typeId);
		}

		// Groups are read from the argument rather than the copy, but both hold the same elements.
		if (victoryConditionGroups != null)
		{
			foreach (var victGroup in victoryConditionGroups)
			{
				foreach (var victCond in victGroup.victoryConditionInfos)
				{
					if (victCond.typeId == ScenarioVictoryID.Construct_Building)
					{
						ScenarioVictoryConstructBuildingsInfo buildCondition = victCond as ScenarioVictoryConstructBuildingsInfo;

						if (buildCondition.buildingTypeId.IsMonument() || buildCondition.buildingTypeId.ToInfo().GetCompInfo<BuildingTradeTerminalDataInfo>(EntityDataComponent.TypeID.Building_Trade_Terminal) != null)
						{
							buildCondition.buildingTypeId.ToInfo().maxAmount = buildCondition.amount;
						}
					}
					this.scenarioVictoryHash.Add(victCond.typeId);
				}
			}
		}
	}
	public void OnPostDeserialise()
    {
		Debug.Log("VictoryData.OnPostDeserialise() - victoryConditions:" + victoryConditions.PrintInlineList());
        // Both ungrouped and group conditions are added to the hash here.
        foreach(var victCond in victoryConditions)
		{
			this.scenarioVictoryHash.Add(victCond.typeId);
		}
		if (victoryConditionGroups != null)
		{
			foreach (var victGroup in victoryConditionGroups)
			{
				foreach (var victCond in victGroup.victoryConditionInfos)
				{
					this.scenarioVictoryHash.Add(victCond.typeId);
				}
			}
		}
        // Each stored id is resolved through the player manager, and the list is appended to
        // rather than cleared.
        foreach (byte playerGameId in ppCompletedPlayerGamesIds)
        {
			this.completedPlayers.Add(Game.instance.playerManager.GetPlayerByGameId(playerGameId));
		}

		// For these two scenarios, finding the listed condition type replaces the conditions with
		// the scenario's current ones for this difficulty. It then marks a player timestamp on the
		// next tick.
		if(Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_F)
		{
			if (victoryConditions.Exists(_cond => _cond.typeId == ScenarioVictoryID.Trader_Reputation))
			{
				Debug.Log("Reassigning victory conditions for " + Game.instance.scenarioData.scenarioId.ToString() + "!");
				this.ReassignVictoryConditionsFromLatestScenarioGame();
				Game.instance.MarkNextPlayerTimestamp(Player.me, Game.instance.gameTick + 1, 60);
			}
		}
		else if (Game.instance.scenarioData.scenarioId == ScenarioID.SCENARIO_J)
		{
			if (victoryConditions.Exists(_cond => _cond.typeId == ScenarioVictoryID.Construct_Building))
			{
				Debug.Log("Reassigning victory conditions for " + Game.instance.scenarioData.scenarioId.ToString() + "!");
				this.ReassignVictoryConditionsFromLatestScenarioGame();
				Game.instance.MarkNextPlayerTimestamp(Player.me, Game.instance.gameTick + 1, 60);
			}
		}
	}
	/// <summary>
	/// Replaces the flat list with the core scenario's conditions for the game's difficulty. Groups
	/// and maxAmount settings are not touched, and the old types stay in the set.
	/// </summary>
	public void ReassignVictoryConditionsFromLatestScenarioGame()
	{
		var latestVictoryConditions = ResourceSingleton<ScenarioManager>.Instance.GetCoreScenario(Game.instance.scenarioData.scenarioId).scenarioData.victoryConditionsDict[Game.instance.scenarioData.difficulty];
		victoryConditions.Clear();

		foreach(var victCondition in latestVictoryConditions)
		{
			victoryConditions.Add(victCondition);
			this.scenarioVictoryHash.Add(victCondition.typeId);
		}
	}
	public void RecheckVictoryConditions(Player player, ScenarioVictoryID victoryTypeId)
    {
		// ScenarioVictoryID.None forces a full recheck, while any other type is checked only if
		// some condition uses it.
		if (victoryTypeId != ScenarioVictoryID.None && !this.scenarioVictoryHash.Contains(victoryTypeId))
		{
			return;
		}

		if (player.gameCompleteData.HasFinished())
		{
			return;
		}

		// When groups exist they replace the flat list entirely.
		if (victoryConditionGroups != null)
		{
			RecheckVictoryConditionGroups(player);
			return;
		}

		if (victoryConditions.Count == 0)
		{
			return;
		}

		bool metAllConditions = true;
		Entity victoryEntity = null;

		// Walks backwards without stopping, so every condition is evaluated. If conditions 0–2 are
		// all met, the entity comes from condition 0, the last one visited. Team mode tests the
		// player's team, but the entity is still taken for the player.
		for (int i = victoryConditions.Count; i-- > 0;)
		{
			bool hasMet;
			if (Game.instance.playerManager.isTeamMode)
			{
				hasMet = victoryConditions[i].HasMet(player.team);
			}
			else
			{
				hasMet = victoryConditions[i].HasMet(player);
			}

			if (!hasMet)
			{
				metAllConditions = false;
			}
			else
			{
				victoryEntity = victoryConditions[i].GetFinalEntity(player);
			}
		}

		// Ensure that all conditions have been met for this player
		if (metAllConditions)
		{
			player.RegisterVictory(victoryEntity);
		}
	}

	/// <summary>
	/// Gives the player a victory with no entity once no other player is Active. This includes a
	/// game in which the player is alone.
	/// </summary>
	public void RecheckDefaultVictory (Player player)
    {
		if(player.gameCompleteData.HasFinished())
        {
			return;
        }

		bool playerExists = false;
		foreach(var p in Game.instance.playerManager.players)
        {
			if(player != p && (p.gameplayState == Player.GameplayState.Active))
            {
				playerExists = true;
				break;
            }
        }

		if (!playerExists)
		{
			player.RegisterVictory(null);
		}
    }
	/// <summary>
	/// A player wins if any one group has all its conditions met. Groups are tried in order, and
	/// each group stops at its first unmet condition.
	/// </summary>
	private void RecheckVictoryConditionGroups(Player player)
	{
		bool metGroupVictoryConditions = false;
		Entity victEntity = null;
		foreach (var victGroup in victoryConditionGroups)
		{
			bool metAllConditions = true;
			for (int i = victGroup.victoryConditionInfos.Count; i-- > 0;)
			{
				ScenarioVictoryConditionInfo victCondInfo = victGroup.victoryConditionInfos[i];
				UnityEngine.Debug.LogFormat("*** victCondInfo: {0}", victCondInfo);
				bool hasMet = false;
				if (Game.instance.playerManager.isTeamMode)
				{
					hasMet = victCondInfo.HasMet(player.team);
				}
				else
				{
					hasMet = victCondInfo.HasMet(player);
				}

				if (!hasMet)
				{
					metAllConditions = false;
					break;
				}
				else
				{
					victEntity = victCondInfo.GetFinalEntity(player);
				}
			}

			if (metAllConditions)
			{
				metGroupVictoryConditions = true;
				break;
			}
		}

		// Ensure that all conditions have been met for this player
		if (metGroupVictoryConditions)
		{
			player.RegisterVictory(victEntity);
		}
	}
	/// <summary>
	/// Time running out counts as a victory with no entity.
	/// </summary>
	public void RegisterTimeUp(Player player)
	{
		player.RegisterVictory(null);
	}
    public virtual int Serialise(byte[] buffer, int offset)
    {
		offset = DataEncoder.Encode(zzz_Difficulty, buffer, offset);
		offset = DataEncoder.EncodeExtList(victoryConditions, buffer, offset);


		// Extract all Player Game Ids
		byte[] gameIds = new byte[completedPlayers.Count];
		for(int i = 0; i < completedPlayers.Count; i++)
		{
			gameIds[i] = completedPlayers[i].gameId;
		}
		// Written with an explicit length. Deserialise reads it back into
		// ppCompletedPlayerGamesIds, and OnPostDeserialise rebuilds the players from it.
		offset = DataEncoder.Encode(gameIds, buffer, offset, gameIds.Length);
		offset = DataEncoder.Encode(victoryMedalTimeBoundariesDict, buffer, offset);
		offset = DataEncoder.EncodeExtList(victoryMeasurements, buffer, offset);
		offset = DataEncoder.EncodeNullableList(victoryConditionGroups, buffer, offset);


		return offset;
    }

    /// <summary>
    /// Fields added later are read only from newer data; otherwise they keep their defaults, which
    /// are an empty medal dictionary, empty measurements and null groups. The medal check uses
    /// Game.instance.currentBundleVersion, while the other two use CoreManager's deserialise
    /// version.
    /// </summary>
    public virtual int Deserialise(byte[] buffer, int offset)
    {
		offset = DataEncoder.Decode(out zzz_Difficulty, buffer, offset);
		offset = DataEncoder.DecodeExtList(out victoryConditions, buffer, offset);

		offset = DataEncoder.Decode(out ppCompletedPlayerGamesIds, buffer, offset);
		if (Game.instance.currentBundleVersion >= 301)
        {
			offset = DataEncoder.Decode(out victoryMedalTimeBoundariesDict, buffer, offset);
        }
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1113)
        {
			offset = DataEncoder.DecodeExtList(out victoryMeasurements, buffer, offset);
		}
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 1338)
        {
			offset = DataEncoder.DecodeNullableList(out victoryConditionGroups, buffer, offset);
		}
		return offset;
    }
}
