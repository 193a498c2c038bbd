/*
 * Advances the game simulation by one tick and writes the whole game state into a byte buffer for
 * saving. CustomUpdate first checks whether a networked game may advance, using a host-set maximum
 * tick and a wait on expected future user commands. It then works through dictionaries keyed by
 * gameTick in a fixed order: user commands, sync checks, player actions, item demands, category
 * demands, unit demands and entity actions. Dirty entities are updated last, and then gameTick is
 * incremented. The fog-of-war methods reset every tile and then recompute visibility per player,
 * and Serialise writes sections in a fixed order, so reordering any encoder call changes the byte
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine;

public partial class Game
{
	/// <summary>
	/// Each call simulates at most one tick; every early return leaves gameTick unchanged, so the
	/// same tick is tried again on the next call.
	/// </summary>
	public void CustomUpdate(int gameSpeed)
	{
		if (this.networkMode == Game.NetworkMode.NETWORKED)
		{
			// Reaching mpMaxTick blocks progress. Only an active host can raise the limit, by
			// passing 60 times the current game speed (120 at speed 2) to SendGameTargetTick and
			// storing the returned tick. Clients, and hosts whose game is inactive, simply wait.
			if (this.gameTick >= this.mpMaxTick)
			{
				if (GameNetworkManager.instance.isGameActive && GameNetworkManager.instance.IsHost())
				{
					this.mpMaxTick = GameNetworkManager.instance.SendGameTargetTick(this.gameTick, 60 * CoreManager.instance.GetGameSpeed());
					// The host's new limit may still not be ahead of gameTick, in which case this
					// tick is skipped too.
					if (this.gameTick >= this.mpMaxTick)
					{
						return;
					}
				}
				else
				{
					return;
				}
			}
			// The simulation pauses at the tick where a future user command is expected.
			// float.MinValue means no wait is running, so the first call here stores Time.time and
			// returns.
			if (this.gameTick == this.mpNextFutureUserCommandTick)
			{
				if (this.mpNextFutureUserCommandStartWaitTime < -100f)
				{
					this.mpNextFutureUserCommandStartWaitTime = Time.time;
					return;
				}
				// The wait has gone on longer than mpNextFutureUserCommandStartMaxWaitTime
				// seconds, so diagnostics are logged and a timing desync is registered.
				if (Time.time - this.mpNextFutureUserCommandStartWaitTime > this.mpNextFutureUserCommandStartMaxWaitTime)
				{
					Debug.LogFormat("OOPS - gameTick: {0}", new object[]
					{
						this.gameTick
					});
					Debug.LogFormat("OOPS - CoreManager.instance.GetGameSpeedIndex(): {0}", new object[]
					{
						CoreManager.instance.GetGameSpeedIndex()
					});
					Debug.LogFormat("OOPS - Time.time: {0}, mpNextFutureUserCommandStartWaitTime: {1}", new object[]
					{
						Time.time,
						this.mpNextFutureUserCommandStartWaitTime
					});
					Debug.LogFormat("OOPS - (Time.time - mpNextFutureUserCommandStartWaitTime): {0}, mpNextFutureUserCommandStartMaxWaitTime: {1}", new object[]
					{
						Time.time - this.mpNextFutureUserCommandStartWaitTime,
						this.mpNextFutureUserCommandStartMaxWaitTime
					});
					// -50 is not below -100, so later calls at this tick do not restart the timer
					// at the check above.
					this.mpNextFutureUserCommandStartWaitTime = -50f;
					GameNetworkManager.instance.RegisterTimingDesync();
				}
				// Whether still waiting or just timed out, this tick is not simulated on this
				// call.
				return;
			}
			else
			{
				// Any other tick resets the sentinel, so the next wait starts with a fresh timer.
				this.mpNextFutureUserCommandStartWaitTime = float.MinValue;
			}
		}
		int count = 0;
		int i = 0;
		List<UserCommand> userCommands;
		// Commands for this tick run in list order, and the key is then removed so they cannot run
		// twice.
		if (this.allUserCommandsTimestampDict.TryGetValue(this.gameTick, out userCommands))
		{
			count = userCommands.Count;
			for (i = 0; i < count; i++)
			{
				this.ProcessUserCommand(userCommands[i]);
			}
			this.allUserCommandsTimestampDict.Remove(this.gameTick);
			// In replay, an empty dictionary means every recorded command has been played. The
			// game is paused at speed 0, the replay is cancelled and an alert is shown.
			if (this.playbackMode == Game.PlaybackMode.REPLAY && this.allUserCommandsTimestampDict.Count == 0)
			{
				CoreManager.instance.SetGameSpeed(0, false);
				this.CancelReplay();
				WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams
				{
					message = "Replay has completed, but you can carry on playing",
					closeFunc = delegate()
					{
					}
				});
			}
		}
		// In normal (non-replay) local play, every syncCheckInterval ticks a snapshot of 10 units
		// and 10 items per player is recorded as a user command. Each array holds 10 × playerCount
		// entries, for example 40 with 4 players, and is filled through the ref arguments.
		if (this.playbackMode == Game.PlaybackMode.DEFAULT && this.networkMode == Game.NetworkMode.LOCAL && this.gameTick % this.codex.globalInfo.syncCheckInterval == 0)
		{
			int playerCount = this.playerManager.playerCount;
			int unitCount = 10;
			int itemCount = 10;
			int[] unitUIds = new int[unitCount * playerCount];
			int[] unitPosXs = new int[unitCount * playerCount];
			int[] unitPosYs = new int[unitCount * playerCount];
			int[] itemUIds = new int[itemCount * playerCount];
			int[] itemLastCurrentStorageAddedTicks = new int[itemCount * playerCount];
			this.GetSyncCheckDataV2(unitCount, itemCount, ref unitUIds, ref unitPosXs, ref unitPosYs, ref itemUIds, ref itemLastCurrentStorageAddedTicks);
			this.RecordUserCommand(new SyncCheckUserCommand(unitUIds, unitPosXs, unitPosYs, itemUIds, itemLastCurrentStorageAddedTicks), Player.me);
		}
		else if (this.playbackMode == Game.PlaybackMode.DEFAULT && this.networkMode == Game.NetworkMode.NETWORKED && this.gameTick % this.codex.globalInfo.syncCheckInterval == 0)
		{
			// Networked play builds the same snapshot. The host stores it in MultiplayerManager
			// and records a command that carries the tick. A client keeps its snapshot keyed by
			// tick, and any earlier entry for that tick is overwritten.
			int playerCount2 = this.playerManager.playerCount;
			int unitCount = 10;
			int itemCount = 10;
			int[] unitUIds2 = new int[unitCount * playerCount2];
			int[] unitPosXs2 = new int[unitCount * playerCount2];
			int[] unitPosYs2 = new int[unitCount * playerCount2];
			int[] itemUIds2 = new int[itemCount * playerCount2];
			int[] itemLastCurrentStorageAddedTicks2 = new int[itemCount * playerCount2];
			this.GetSyncCheckDataV2(unitCount, itemCount, ref unitUIds2, ref unitPosXs2, ref unitPosYs2, ref itemUIds2, ref itemLastCurrentStorageAddedTicks2);
			SyncCheckData syncCheckData = new SyncCheckData
			{
				unitUIds = unitUIds2,
				unitPosXs = unitPosXs2,
				unitPosYs = unitPosYs2,
				itemUIds = itemUIds2,
				itemLastCurrentStorageAddedTicks = itemLastCurrentStorageAddedTicks2
			};
			if (GameNetworkManager.instance.IsHost())
			{
				ResourceSingleton<MultiplayerManager>.Instance.SetLastHostSyncCheckData(this.gameTick, syncCheckData);
				this.RecordUserCommand(new MultiplayerSyncCheckUserCommand(this.gameTick, unitUIds2, unitPosXs2, unitPosYs2, itemUIds2, itemLastCurrentStorageAddedTicks2, true), Player.me);
			}
			else
			{
				this.multiplayerSyncCheckDataDict[this.gameTick] = syncCheckData;
			}
		}
		List<PlayerActionTimestamp> playerActionTimestamps;
		// Release is inside the try, so it runs only after ProcessAction returns normally. An
		// exception is registered as a bug and the loop carries on with the next action.
		// Afterwards the list goes back to the ReusableData pool and the key is removed.
		if (this.playerActionTimestampDict.TryGetValue(this.gameTick, out playerActionTimestamps))
		{
			count = playerActionTimestamps.Count;
			for (i = 0; i < count; i++)
			{
				PlayerActionTimestamp playerActionTimestamp = playerActionTimestamps[i];
				try
				{
					playerActionTimestamp.player.ProcessAction(playerActionTimestamp.action);
					playerActionTimestamp.Release();
				}
				catch (Exception exception)
				{
					BugReportManager.RegisterBug(exception, false, "");
				}
			}
			ReusableData.Release(playerActionTimestamps);
			this.playerActionTimestampDict.Remove(this.gameTick);
		}
		List<ItemDemand> itemDemands;
		if (this.itemDemandTimestampDict.TryGetValue(this.gameTick, out itemDemands))
		{
			// Item demands are walked from last to first. A demand that cannot be sourced gets
			// checkTick -1, and an exception from one demand is registered without stopping the
			// others.
			for (i = itemDemands.Count; i-- > 0;)
			{
				ItemDemand itemDemand = itemDemands[i];
				try
				{
					if (!this.TrySourceItem(itemDemand))
					{
						itemDemand.checkTick = -1;
					}
					continue;
				}
				catch (Exception exception2)
				{
					BugReportManager.RegisterBug(exception2, false, "");
					continue;
				}
			}
			// The list is cleared before it returns to the pool, so a later user of the pooled
			// list starts empty.
			itemDemands.Clear();
			ReusableData.Release(itemDemands);
			this.itemDemandTimestampDict.Remove(this.gameTick);
		}
		List<ItemCategoryDemand> itemCategoryDemands;
		// Same handling as item demands, but with no try/catch: an exception from
		// TrySourceCategoryItem leaves CustomUpdate, and this tick's later stages and the gameTick
		// increment are skipped.
		if (this.itemCategoryDemandTimestamps.TryGetValue(this.gameTick, out itemCategoryDemands))
		{
			for (i = itemCategoryDemands.Count; i-- > 0;)
			{
				ItemCategoryDemand itemCategoryDemand = itemCategoryDemands[i];
				if (!this.TrySourceCategoryItem(itemCategoryDemand))
				{
					itemCategoryDemand.checkTick = -1;
				}
			}
			itemCategoryDemands.Clear();
			ReusableData.Release(itemCategoryDemands);
			this.itemCategoryDemandTimestamps.Remove(this.gameTick);
		}
		List<UnitDemand> unitDemands;
		if (this.unitDemandTimestamps.TryGetValue(this.gameTick, out unitDemands))
		{
			foreach (UnitDemand unitDemand in unitDemands)
			{
				// A building demand uses the building itself when it can create the unit, and
				// otherwise asks RoutePathfinder for another building and a deploy flag.
				if (unitDemand.sourcingEntity.type == EntityInfo.Type.BUILDING)
				{
					Building building = unitDemand.sourcingEntity as Building;
					Building dispatchableBot = null;
					Flag deployFlag = null;
					if (building.CanCreateUnit())
					{
						dispatchableBot = building;
					}
					if (dispatchableBot == null)
					{
						RoutePathfinder.SourceUnit(unitDemand.unitTypeId, building, null, out dispatchableBot, out deployFlag);
					}
					// Success deploys the unit and removes the demand. A building with no flag
					// gets checkTick -1. Otherwise the demand is rescheduled
					// unitDemandRecheckFrequency seconds ahead; with a frequency of 2 and 30 ticks
					// per second, that is 60 ticks later.
					if (dispatchableBot != null)
					{
						dispatchableBot.CreateAndDeployUnit(unitDemand, deployFlag);
						this.RemoveUnitDemand(unitDemand, false);
					}
					else if (building.flag == null)
					{
						unitDemand.checkTick = -1;
					}
					else
					{
						this.MarkUnitDemand(unitDemand, this.gameTick + Mathf.RoundToInt(this.codex.globalInfo.unitDemandRecheckFrequency * CoreManager.ticksPerSecond));
					}
				}
				else if (unitDemand.sourcingEntity.type == EntityInfo.Type.LAND_ROUTE)
				{
					// A land-route demand is sourced from the route's flag1. It is deployed only
					// when the source building has a flag, and otherwise it is rescheduled in the
					// same way.
					LandRoute landRoute = unitDemand.sourcingEntity as LandRoute;
					Building sourceBuilding = null;
					Flag deployFlag = null;
					RoutePathfinder.SourceUnit(unitDemand.unitTypeId, null, landRoute.flag1, out sourceBuilding, out deployFlag);
					if (sourceBuilding != null && sourceBuilding.flag != null)
					{
						sourceBuilding.botCreationData.CreateAndDeployUnit(unitDemand, deployFlag);
						this.RemoveUnitDemand(unitDemand, false);
					}
					else
					{
						this.MarkUnitDemand(unitDemand, this.gameTick + Mathf.RoundToInt(this.codex.globalInfo.unitDemandRecheckFrequency * CoreManager.ticksPerSecond));
					}
				}
			}
			this.unitDemandTimestamps.Remove(this.gameTick);
		}
		List<EntityActionTimestamp> entityActionTimestamps;
		if (this.entityActionTimestampDict.TryGetValue(this.gameTick, out entityActionTimestamps))
		{
			// The actions are copied into a reused list, so the loop works on a snapshot. Changes
			// made to the stored list while actions are processed do not affect this pass.
			this.processEntityActionTimestampList.Clear();
			foreach (EntityActionTimestamp timestamp in entityActionTimestamps)
			{
				this.processEntityActionTimestampList.Add(timestamp);
			}
			count = this.processEntityActionTimestampList.Count;
			for (i = 0; i < count; i++)
			{
				EntityActionTimestamp entityActionTimestamp = this.processEntityActionTimestampList[i];
				try
				{
					entityActionTimestamp.Process();
				}
				catch (Exception exception3)
				{
					BugReportManager.RegisterBug(exception3, false, "");
				}
				finally
				{
					// finally returns every action to the pool, even one whose Process threw.
					entityActionTimestamp.Release();
				}
			}
			ReusableData.Release(entityActionTimestamps);
			this.entityActionTimestampDict.Remove(this.gameTick);
		}
		try
		{
			// next is read before CustomUpdate, so an entity that unlinks itself during its update
			// does not break the walk. One try covers the whole loop, so an exception skips the
			// remaining entities for this tick, but the tick still advances.
			LinkedListNode<Entity> linkedListNode = this.dirtyEntities.First;
			while (linkedListNode != null)
			{
				LinkedListNode<Entity> next = linkedListNode.Next;
				linkedListNode.Value.CustomUpdate();
				linkedListNode = next;
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("e:" + ex);
			BugReportManager.RegisterBug(ex, false, "");
		}
		this.gameTick++;
		if (this.gameTick >= this.gameTickLimit)
		{
			// Raising the limit to int.MaxValue makes RegisterTimeUp fire once rather than on
			// every later tick.
			this.gameTickLimit = int.MaxValue;
			this.playerManager.RegisterTimeUp();
		}
	}

	/// <summary>
	/// Initialises fog of war, then refreshes it, and logs how long each step took in seconds.
	/// </summary>
	public void InitAndRefreshFogOfWar()
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		this.InitFogOfWar();
		float realtimeSinceStartup2 = Time.realtimeSinceStartup;
		Debug.LogFormat("TOOK - InitFogOfWar: {0}", new object[]
		{
			realtimeSinceStartup2 - realtimeSinceStartup
		});
		this.RefreshAllFogOfWar();
		float realtimeSinceStartup3 = Time.realtimeSinceStartup;
		Debug.LogFormat("TOOK - RefreshAllFogOfWar: {0}", new object[]
		{
			realtimeSinceStartup3 - realtimeSinceStartup2
		});
	}

	/// <summary>
	/// Runs each player's UpdateFogOfWar once.
	/// </summary>
	private void InitFogOfWar()
	{
		foreach (Player player in this.playerManager.players)
		{
			player.UpdateFogOfWar();
		}
	}

	/// <summary>
	/// Resets every tile. In GAME mode this is done per player, and in MAP_EDITOR mode the scenario
	/// fog is updated instead. With fog enabled, three passes then follow over all players: clear,
	/// update for players whose territory is visible, and post-update. Each pass finishes for every
	/// player before the next one starts.
	/// </summary>
	public void RefreshAllFogOfWar()
	{
		Debug.Log("#FOG# RefreshFogOfWar - enviromentVariables.IsFogWar():" + this.environmentVariables.IsFogWar() + ", player:" + Player.me);
		bool isFogPlay = this.environmentVariables.IsFogWar();
		for (int i = 0; i < this.floorData.width; i++)
		{
			for (int j = 0; j < this.floorData.height; j++)
			{
				if (this.mode == Game.Mode.GAME)
				{
					foreach (Player player in this.playerManager.players)
					{
						// Without fog, every tile is set to VISIBLE for every player. With fog,
						// tiles start as HIDDEN and are then revealed by the
						// clear/update/post-update passes below.
						this.floorData.tiles[i, j].UpdateFogOfWar(player, isFogPlay ? FloorTile.FogOfWar.HIDDEN : FloorTile.FogOfWar.VISIBLE, false);
					}
					continue;
				}
				if (this.mode == Game.Mode.MAP_EDITOR)
				{
					this.floorData.tiles[i, j].UpdateScenarioFogOfWar();
				}
			}
		}
		// The per-player passes run only with fog on; without fog the tiles are already all
		// VISIBLE.
		if (isFogPlay)
		{
			for (int k = 0; k < this.playerManager.playerCount; k++)
			{
				this.playerManager.players[k].ClearFogOfWar();
			}
			for (int l = 0; l < this.playerManager.playerCount; l++)
			{
				Player player = this.playerManager.players[l];
				if (this.environmentVariables.IsPlayerTerritoryVisible(player))
				{
					player.UpdateFogOfWar();
				}
			}
			for (int m = 0; m < this.playerManager.playerCount; m++)
			{
				this.playerManager.players[m].PostUpdateFogOfWar();
			}
		}
	}

	/// <summary>
	/// Adds or removes both space-port building IDs in every player's availability set and shows or
	/// hides the market button to match.
	/// </summary>
	public void ChangeMarketEnabled(bool isOn)
	{
		this.isMarketEnabled = isOn;
		foreach (Player player in this.playerManager.players)
		{
			if (this.isMarketEnabled)
			{
				player.buildingAvailabilityHash.Add(BuildingID.Space_Port);
				player.buildingAvailabilityHash.Add(BuildingID.Space_Port_Large);
			}
			else
			{
				player.buildingAvailabilityHash.Remove(BuildingID.Space_Port);
				player.buildingAvailabilityHash.Remove(BuildingID.Space_Port_Large);
			}
		}
		GameUI.instance.marketBtn.gameObject.SetActive(this.isMarketEnabled);
	}

	/// <summary>
	/// Appends all pending user commands to the caller's list without clearing it. Ticks are sorted
	/// in ascending order, and commands within one tick keep their stored order. Keys come from a
	/// dictionary, so no two sets share a tick.
	/// </summary>
	public void GetFutureCommands(ref List<UserCommand> futureCommands)
	{
		List<Game.TempCommandSet> commandSets = new List<Game.TempCommandSet>();
		foreach (int commandTick in this.allUserCommandsTimestampDict.Keys)
		{
			commandSets.Add(new Game.TempCommandSet
			{
				tick = commandTick,
				commands = this.allUserCommandsTimestampDict[commandTick]
			});
		}
		commandSets.Sort(delegate(Game.TempCommandSet command1, Game.TempCommandSet command2)
		{
			return command1.tick.CompareTo(command2.tick);
		});
		foreach (Game.TempCommandSet tempCommandSet in commandSets)
		{
			futureCommands.AddRange(tempCommandSet.commands);
		}
	}

	/// <summary>
	/// Does nothing for FINAL_CHEAT builds. Otherwise it keeps an exact-length copy of the last
	/// save bytes from SaveGameManager's temp buffer.
	/// </summary>
	public void OnGameSaved(SaveGame saveGame, bool isAutosave, int oldestAutosaveId)
	{
		if (ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.FINAL_CHEAT)
		{
			return;
		}
		Debug.Log(string.Concat(new string[]
		{
			"onGameSaved() - autoSaveId:",
			oldestAutosaveId.ToString(),
			", SaveGameManager.Instance.lastTempGameBufferLength:",
			ResourceSingleton<SaveGameManager>.Instance.lastTempGameBufferLength.ToString()
		}));
		// lastSaveGameData is resized to exactly lastTempGameBufferLength, so its length always
		// matches the copied save.
		Array.Resize<byte>(ref this.lastSaveGameData, ResourceSingleton<SaveGameManager>.Instance.lastTempGameBufferLength);
		Buffer.BlockCopy(ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer, 0, this.lastSaveGameData, 0, ResourceSingleton<SaveGameManager>.Instance.lastTempGameBufferLength);
		if (isAutosave)
		{
			this.doesNeedToClearAutosaveCommands = true;
		}
		// When an autosave slot is reused, the tick recorded for that slot becomes the point for
		// clearing old commands, and the slot is remapped to the current tick. For example, if
		// slot 2 held tick 500 and gameTick is 900, clearOldestAutoSaveCommandTick becomes 500 and
		// slot 2 maps to 900.
		if (isAutosave && oldestAutosaveId > -1)
		{
			this.doesNeedToClearAutosaveCommands = true;
			int value;
			if (this.autosaveIdTickDict.TryGetValue(oldestAutosaveId, out value))
			{
				this.clearOldestAutoSaveCommandTick = value;
			}
			this.autosaveIdTickDict[oldestAutosaveId] = this.gameTick;
		}
	}

	/// <summary>
	/// Serialises from the start of the buffer, and the returned offset equals the number of bytes
	/// written.
	/// </summary>
	public int GetSerialisation(byte[] buffer)
	{
		return this.Serialise(buffer, 0);
	}

	/// <summary>
	/// Each encoder writes at offset and returns the position just after its data, so the return
	/// value is the end of the written state. prevOffset lets RecordSerialiseTimestamp log the size
	/// of each section.
	/// </summary>
	public int Serialise(byte[] buffer, int offset)
	{
		int prevOffset = offset;
		offset = this.settings.Serialise(buffer, offset);
		offset = DataEncoder.EncodeObj(this.creationCodex, buffer, offset);
		offset = DataEncoder.Encode(this.creationBundleVersion, buffer, offset);
		offset = DataEncoder.Encode(this.scenarioBundleVersion, buffer, offset);
		offset = DataEncoder.Encode(this.wasInitiatedAsAI, buffer, offset);
		offset = DataEncoder.Encode(this.isMarketEnabled, buffer, offset);
		offset = DataEncoder.Encode(this.isTerritoryEnabled, buffer, offset);
		offset = DataEncoder.Encode(this.isFogOfWar, buffer, offset);
		offset = DataEncoder.Encode(this.isSandbox, buffer, offset);
		Debug.Log("ENCODE----sandboxGameSettings:" + this.sandboxGameSettings);
		offset = DataEncoder.EncodeObj(this.sandboxGameSettings, buffer, offset);
		offset = DataEncoder.EncodeObj(this.mapGenerationSettings, buffer, offset);
		offset = DataEncoder.EncodeObj(this.multiplayerGameSettings, buffer, offset);
		this.RecordSerialiseTimestamp("settings", ref prevOffset, offset);
		int terrainDataLength = 0;
		Debug.Log("ENCODE----mode:" + this.mode);
		// In the map editor the terrain is re-serialised into a newly allocated 64 MiB buffer,
		// which is stored both statically and on this instance. Only the first terrainDataLength
		// bytes are encoded. In other modes the whole stored buffer length is used.
		if (this.mode == Game.Mode.MAP_EDITOR)
		{
			ScenarioGame.scenarioTerrainDataBuffer = new byte[67108864];
			terrainDataLength = SerialiseUtils.GetSerialisation(this.scenarioTerrainData, ScenarioGame.scenarioTerrainDataBuffer);
			this.scenarioTerrainDataBuffer = ScenarioGame.scenarioTerrainDataBuffer;
		}
		else
		{
			terrainDataLength = this.scenarioTerrainDataBuffer.Length;
		}
		offset = DataEncoder.Encode(this.scenarioTerrainDataBuffer, buffer, offset, terrainDataLength);
		this.RecordSerialiseTimestamp("scenarioTerrainDataBuffer", ref prevOffset, offset);
		// A map-editor save ends after settings and terrain.
		if (this.mode == Game.Mode.MAP_EDITOR)
		{
			return offset;
		}
		offset = DataEncoder.EncodeExtList<UserCommand>(this.processedUserCommands, buffer, offset);
		this.RecordSerialiseTimestamp("processedUserCommands", ref prevOffset, offset);
		offset = DataEncoder.EncodeObj(this.playerManager, buffer, offset);
		this.RecordSerialiseTimestamp("players", ref prevOffset, offset);
		offset = this.floorData.Serialise(buffer, offset);
		this.RecordSerialiseTimestamp("floor", ref prevOffset, offset);
		// Gathers every player's buildings, units, unit demands and items into combined lists in
		// player index order. Clearing them first keeps entries from an earlier save out of this
		// one.
		this.serialiseAllBuildings.Clear();
		this.serialiseAllUnits.Clear();
		this.serialiseAllUnitDemands.Clear();
		this.serialiseAllItems.Clear();
		for (int i = 0; i < this.playerManager.playerCount; i++)
		{
			Player player = this.playerManager.players[i];
			foreach (Building building in player.buildings)
			{
				this.serialiseAllBuildings.Add(building);
			}
			foreach (Unit unit in player.units)
			{
				this.serialiseAllUnits.Add(unit);
			}
			foreach (UnitDemand unitDemand in player.unitDemands)
			{
				this.serialiseAllUnitDemands.Add(unitDemand);
			}
			foreach (Item item in player.items)
			{
				this.serialiseAllItems.Add(item);
			}
		}
		offset = DataEncoder.EncodeExtList<Animal>(this.animals, buffer, offset);
		offset = DataEncoder.EncodeExtList<Boat>(this.boats, buffer, offset);
		offset = DataEncoder.EncodeExtList<Bridge>(this.bridges, buffer, offset);
		offset = DataEncoder.EncodeExtList<Building>(this.serialiseAllBuildings, buffer, offset);
		this.RecordSerialiseTimestamp("serialiseAllBuildings", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<Building>(this.unownedBuildings, buffer, offset);
		offset = DataEncoder.EncodeExtList<Structure>(this.unownedStructures, buffer, offset);
		this.RecordSerialiseTimestamp("unowned", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<Cliff>(this.cliffs, buffer, offset);
		this.RecordSerialiseTimestamp("cliffs", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<WaterContent>(this.waterContents, buffer, offset);
		offset = DataEncoder.EncodeList<WaterContentGroup>(this.waterContentGroups, buffer, offset);
		this.RecordSerialiseTimestamp("fishes", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<Flag>(this.flags, buffer, offset);
		this.RecordSerialiseTimestamp("flags", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<Flora>(this.floras, buffer, offset);
		this.RecordSerialiseTimestamp("flora", ref prevOffset, offset);
		offset = DataEncoder.EncodeExtList<Ice>(this.ices, buffer, offset);
		offset = DataEncoder.EncodeExtList<Item>(this.serialiseAllItems, buffer, offset);
		offset = DataEncoder.EncodeExtList<NaturalResource>(this.naturalResources, buffer, offset);
		offset = DataEncoder.EncodeList<NaturalResourceGroup>(this.naturalResourceGroups, buffer, offset);
		offset = DataEncoder.EncodeExtList<Projectile>(this.projectiles, buffer, offset);
		offset = DataEncoder.EncodeExtList<LandRoute>(this.landRoutes, buffer, offset);
		offset = DataEncoder.EncodeExtList<RoadBridge>(this.roadBridges, buffer, offset);
		offset = DataEncoder.EncodeExtList<RoadBridgeSegment>(this.roadBridgeSegments, buffer, offset);
		offset = DataEncoder.EncodeExtList<Structure>(this.structures, buffer, offset);
		offset = DataEncoder.EncodeExtList<Track>(this.tracks, buffer, offset);
		offset = DataEncoder.EncodeExtList<Train>(this.trains, buffer, offset);
		offset = DataEncoder.EncodeExtList<TrainEngine>(this.trainEngines, buffer, offset);
		offset = DataEncoder.EncodeExtList<TrainHopper>(this.trainHoppers, buffer, offset);
		offset = DataEncoder.EncodeExtList<Tunnel>(this.tunnels, buffer, offset);
		offset = DataEncoder.EncodeExtList<TunnelSegment>(this.tunnelSegments, buffer, offset);
		offset = DataEncoder.EncodeExtList<Unit>(this.serialiseAllUnits, buffer, offset);
		offset = DataEncoder.EncodeList<Track>(this.trackTiles, buffer, offset);
		this.RecordSerialiseTimestamp("entities", ref prevOffset, offset);
		offset = DataEncoder.EncodeList<UnitDemand>(this.serialiseAllUnitDemands, buffer, offset);
		offset = DataEncoder.EncodeIntListDict<BuildingActiveNeedTimestamp>(this.buildingActiveNeedsTimestamps, buffer, offset);
		offset = DataEncoder.EncodeIntListDict<PlayerActionTimestamp>(this.playerActionTimestampDict, buffer, offset);
		offset = DataEncoder.Encode(this.gameTick, buffer, offset);
		offset = DataEncoder.Encode(this.currentEntityUId, buffer, offset);
		offset = DataEncoder.Encode(this.currentUserCommandUId, buffer, offset);
		// environmentVariables is refreshed just before it is written, so the saved values match
		// the current state.
		this.environmentVariables.Refresh();
		offset = this.environmentVariables.Serialise(buffer, offset);
		offset = DataEncoder.EncodeObj(this.victoryData, buffer, offset);
		offset = DataEncoder.EncodeObj(this.marketData, buffer, offset);
		offset = DataEncoder.EncodeObj(this.tutorialManager2, buffer, offset);
		offset = DataEncoder.Encode(this.designMode, buffer, offset);
		offset = DataEncoder.EncodeEntities<Entity>(this.dirtyEntities, buffer, offset);
		offset = DataEncoder.Encode(this.minFixedRoadLength, buffer, offset);
		offset = DataEncoder.Encode(this.maxFixedRoadLength, buffer, offset);
		offset = DataEncoder.EncodeIntListDict<EntityActionTimestamp>(this.entityActionTimestampDict, buffer, offset);
		offset = DataEncoder.Encode(this.customLogs, buffer, offset);
		offset = DataEncoder.Encode(this.currentTransportConnectionUIdCounter, buffer, offset);
		offset = DataEncoder.Encode(this.isFreeConstruction, buffer, offset);
		offset = DataEncoder.Encode(this.isFreeLandRoutes, buffer, offset);
		offset = DataEncoder.Encode(this.publishedFileId, buffer, offset);
		offset = DataEncoder.Encode(this.isSpacePortsUnlimited, buffer, offset);
		offset = DataEncoder.Encode(this.isMonumentUnlimited, buffer, offset);
		offset = DataEncoder.Encode(this.isElevatedRailUnrestricted, buffer, offset);
		offset = DataEncoder.Encode(this.hasShownChallengeCompleteScreen, buffer, offset);
		offset = DataEncoder.Encode(this.isChallengeEnabled, buffer, offset);
		offset = DataEncoder.Encode(this.isFreeResourceCreation, buffer, offset);
		offset = DataEncoder.Encode(this.activeFrontierId, buffer, offset);
		offset = DataEncoder.Encode(this.isFrontierValid, buffer, offset);
		offset = DataEncoder.Encode(this.frontierScoreMode, buffer, offset);
		offset = DataEncoder.Encode(this.activeModIds, buffer, offset);
		offset = DataEncoder.EncodeList<ModInstance>(this.activeModInstances, buffer, offset);
		offset = DataEncoder.Encode(this.gameTickLimit, buffer, offset);
		offset = DataEncoder.Encode(this.networkMode, buffer, offset);
		return offset;
	}

	/// <summary>
	/// Logs how many bytes the section took and moves prevOffset to the end of that section, ready
	/// for the next one.
	/// </summary>
	private void RecordSerialiseTimestamp(string label, ref int prevOffset, int newOffset)
	{
		Debug.LogFormat("Game.Serialise() - {0}: {1}", new object[]
		{
			label,
			newOffset - prevOffset
		});
		prevOffset = newOffset;
	}
}
