/*
 * Declares Game's enums and debug counters and rebuilds a whole game from a save or match buffer.
 * Deserialise advances a single offset, and each decoder returns the position just after what it
 * read. Each field is gated by currentBundleVersion, so older saves skip fields they never wrote
 * and a few fields fall back to defaults. Creating a match stops after the settings, terrain and
 * optional command block. Loading continues through the players, the floor, every entity list, the
 * timestamps and the flags added in later versions.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Game
{
	public enum DesignMode
	{
		ENERGY_SUPPLY,
		SPENDABLE_ENERGY,
		AGE_UNLOCKING,
		SPENDABLE_ENERGY_AND_AGE_UNLOCKING
	}

	public enum MiscellaneousCategory
	{
		FISH,
		WATER_SOURCE,
		TREES,
		WHEAT_FIELD,
		SEEDS,
		ROAD_IMPROVEMENT_STONE,
		ORCHARD_FIELD,
		VARIOUS_ITEMS,
		TECH_RESEARCH,
		ROAD_IMPROVEMENT_BRICK,
		MINING_L1,
		MINING_L2,
		MINING_L3,
		VEGETABLE_FIELD,
		COCOA_FARM_FIELD,
		DEEP_SEA_FISH,
		CHURCH_BLESSING,
		ROAD_BRIDGES,
		DESERT_WATER_SOURCE,
		LARGE_SNOWBOT,
		/// <summary>
		/// Set to 255, apart from the consecutive values above it.
		/// </summary>
		_NONE = 255
	}

	public enum Mode
	{
		GAME,
		MAP_EDITOR
	}

	public enum NetworkMode
	{
		LOCAL,
		NETWORKED
	}

	public enum PlaybackMode
	{
		DEFAULT,
		REPLAY
	}

	public enum StartMode
	{
		CREATE,
		LOAD
	}

	private class TempCommandSet
	{
		public int tick;

		public List<UserCommand> commands;
	}

	public static int debugFloorChunkRenderCreation;

	public static int debugFloorChunkRenderRemoved;

	public static int debugFTLRenderCreation;

	public static int debugFTLRenderRemoved;

	public static int debugUnInitCount;

	public static HashSet<FloorIntVector2> debugCoordsHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);

	/// <summary>
	/// Reads fields in the exact order they were written, each gated by the save's bundle version,
	/// so any reorder or wrong threshold shifts every later read. Settings come first because their
	/// checks refuse newer saves and too-old replays before anything else is decoded.
	/// </summary>
	private void Deserialise(byte[] buffer, int offset)
	{
		// Settings are rebuilt on every load, so nothing from a previous game's settings remains.
		this.settings = new GameSettings();
		offset = this.settings.Deserialise(buffer, offset);
		// Each gated block exists only in saves at or above its threshold. A save at version 240
		// skips the codex but reads creationBundleVersion, which starts at 235.
		if (this.currentBundleVersion >= 242)
		{
			offset = DataEncoder.DecodeObj<Codex>(out this.creationCodex, buffer, offset);
		}
		if (this.currentBundleVersion >= 235)
		{
			offset = DataEncoder.Decode(out this.creationBundleVersion, buffer, offset);
		}
		if (this.currentBundleVersion >= 243)
		{
			offset = DataEncoder.Decode(out this.scenarioBundleVersion, buffer, offset);
		}
		if (this.currentBundleVersion >= 248)
		{
			offset = DataEncoder.Decode(out this.wasInitiatedAsAI, buffer, offset);
		}
		Debug.LogFormat("*** creationBundleVersion: {0}", new object[]
		{
			this.creationBundleVersion
		});
		Debug.LogFormat("*** scenarioBundleVersion: {0}", new object[]
		{
			this.scenarioBundleVersion
		});
		Debug.LogFormat("*** currentBundleVersion: {0}", new object[]
		{
			this.currentBundleVersion
		});
		// From 575 the market and territory flags are read here. Saves from 420 to 574 hold them
		// further down, after the world state.
		if (this.currentBundleVersion >= 575)
		{
			offset = DataEncoder.Decode(out this.isMarketEnabled, buffer, offset);
		}
		if (this.currentBundleVersion >= 575)
		{
			offset = DataEncoder.Decode(out this.isTerritoryEnabled, buffer, offset);
		}
		bool decodedFlag = false;
		// Reset on every load so the marker from an earlier load never carries over.
		SaveGameManager.isWeird1164CustomScenarioBug = false;
		if (this.currentBundleVersion >= 1136)
		{
			offset = DataEncoder.Decode(out decodedFlag, buffer, offset);
			// Decides how the flag just read is used by peeking at the next byte without consuming
			// it. If that byte is 4 the flag is fog of war and the sandbox flag follows; otherwise
			// the save has no fog flag, the value read is the sandbox flag, and a static marker is
			// set for later handling.
			if (buffer[offset] == 4)
			{
				this.isFogOfWar = decodedFlag;
				if (this.currentBundleVersion >= 575)
				{
					offset = DataEncoder.Decode(out this.isSandbox, buffer, offset);
				}
			}
			else
			{
				SaveGameManager.isWeird1164CustomScenarioBug = true;
				this.isSandbox = decodedFlag;
			}
		}
		else if (this.currentBundleVersion >= 575)
		{
			offset = DataEncoder.Decode(out this.isSandbox, buffer, offset);
		}
		// Sandbox settings sit here from 575 on. Saves from 425 to 574 hold them later in the
		// buffer.
		if (this.currentBundleVersion >= 575)
		{
			offset = DataEncoder.DecodeObj<SandboxGameSettings>(out this.sandboxGameSettings, buffer, offset);
		}
		if (this.currentBundleVersion >= 944)
		{
			offset = DataEncoder.DecodeObj<MapGenerationSettings>(out this.mapGenerationSettings, buffer, offset);
		}
		// Multiplayer settings exist only in versions 1253 to 1299 and from 1338 on; a save at
		// 1300 to 1337 has no such block here.
		if ((this.currentBundleVersion >= 1253 && this.currentBundleVersion < 1300) || this.currentBundleVersion >= 1338)
		{
			offset = DataEncoder.DecodeObj<MultiplayerGameSettings>(out this.multiplayerGameSettings, buffer, offset);
		}
		// The terrain buffer is read in every version.
		offset = DataEncoder.Decode(out this.scenarioTerrainDataBuffer, buffer, offset);
		Debug.LogFormat("Game.Des() - scenarioTerrainDataBuffer: {0}", new object[]
		{
			this.scenarioTerrainDataBuffer.Length
		});
		// Versions 805 to 890 store no command list at this point. In the other versions, creating
		// a match reads the commands only for a replay and stops, while loading reads them and
		// continues on to the world state.
		if (this.currentBundleVersion <= 804 || this.currentBundleVersion >= 891)
		{
			// For example, creating from a version 850 buffer returns before any command list.
			// Creating from version 900 reads the commands only for a replay and then returns.
			if (this.startMode == Game.StartMode.CREATE)
			{
				if (this.playbackMode == Game.PlaybackMode.REPLAY)
				{
					offset = DataEncoder.DecodeExtList<UserCommand>(out this.processedUserCommands, buffer, offset);
				}
				return;
			}
			offset = DataEncoder.DecodeExtList<UserCommand>(out this.processedUserCommands, buffer, offset);
		}
		else if (this.startMode == Game.StartMode.CREATE)
		{
			return;
		}
		// Everything from here on runs only for StartMode.LOAD.
		offset = DataEncoder.DecodeObj<PlayerManager>(out this.playerManager, buffer, offset);
		// Floor data is sized from the terrain size in settings before its own data is read.
		this.floorData = new FloorData();
		// OnCreation sizes the floor before Deserialise fills it.
		this.floorData.OnCreation(this.settings.terrainSize);
		offset = this.floorData.Deserialise(buffer, offset);
		// The entity lists follow in a fixed order. A gated list is left unread in older saves;
		// for example, a version 1300 save has no road bridges or tunnels.
		offset = DataEncoder.DecodeExtList<Animal>(out this.animals, buffer, offset);
		offset = DataEncoder.DecodeExtList<Boat>(out this.boats, buffer, offset);
		offset = DataEncoder.DecodeExtList<Bridge>(out this.bridges, buffer, offset);
		offset = DataEncoder.DecodeExtList<Building>(out this.allLoadedBuildings, buffer, offset);
		if (this.currentBundleVersion >= 294)
		{
			offset = DataEncoder.DecodeExtList<Building>(out this.unownedBuildings, buffer, offset);
		}
		if (this.currentBundleVersion >= 358)
		{
			offset = DataEncoder.DecodeExtList<Structure>(out this.unownedStructures, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Cliff>(out this.cliffs, buffer, offset);
		if (this.currentBundleVersion >= 129)
		{
			offset = DataEncoder.DecodeExtList<WaterContent>(out this.waterContents, buffer, offset);
		}
		if (this.currentBundleVersion >= 1451)
		{
			offset = DataEncoder.DecodeList<WaterContentGroup>(out this.waterContentGroups, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Flag>(out this.flags, buffer, offset);
		// Before 1053 floras use a separate list decoder, so the encoding changed at that version.
		if (this.currentBundleVersion < 1053)
		{
			offset = DataEncoder.DecodeExtListFlora<Flora>(out this.floras, buffer, offset);
		}
		else
		{
			offset = DataEncoder.DecodeExtList<Flora>(out this.floras, buffer, offset);
		}
		if (this.currentBundleVersion >= 653)
		{
			offset = DataEncoder.DecodeExtList<Ice>(out this.ices, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Item>(out this.allLoadedItems, buffer, offset);
		offset = DataEncoder.DecodeExtList<NaturalResource>(out this.naturalResources, buffer, offset);
		if (this.currentBundleVersion >= 236)
		{
			offset = DataEncoder.DecodeList<NaturalResourceGroup>(out this.naturalResourceGroups, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Projectile>(out this.projectiles, buffer, offset);
		offset = DataEncoder.DecodeExtList<LandRoute>(out this.landRoutes, buffer, offset);
		if (this.currentBundleVersion >= 1302)
		{
			offset = DataEncoder.DecodeExtList<RoadBridge>(out this.roadBridges, buffer, offset);
			offset = DataEncoder.DecodeExtList<RoadBridgeSegment>(out this.roadBridgeSegments, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Structure>(out this.structures, buffer, offset);
		offset = DataEncoder.DecodeExtList<Track>(out this.tracks, buffer, offset);
		offset = DataEncoder.DecodeExtList<Train>(out this.trains, buffer, offset);
		offset = DataEncoder.DecodeExtList<TrainEngine>(out this.trainEngines, buffer, offset);
		offset = DataEncoder.DecodeExtList<TrainHopper>(out this.trainHoppers, buffer, offset);
		if (this.currentBundleVersion >= 1352)
		{
			offset = DataEncoder.DecodeExtList<Tunnel>(out this.tunnels, buffer, offset);
			offset = DataEncoder.DecodeExtList<TunnelSegment>(out this.tunnelSegments, buffer, offset);
		}
		offset = DataEncoder.DecodeExtList<Unit>(out this.allLoadedUnits, buffer, offset);
		offset = DataEncoder.DecodeList<Track>(out this.trackTiles, buffer, offset);
		offset = DataEncoder.DecodeList<UnitDemand>(out this.allLoadedUnitDemands, buffer, offset);
		offset = DataEncoder.DecodeIntListDict<BuildingActiveNeedTimestamp>(out this.buildingActiveNeedsTimestamps, buffer, offset);
		offset = DataEncoder.DecodeIntListDict<PlayerActionTimestamp>(out this.playerActionTimestampDict, buffer, offset);
		offset = DataEncoder.Decode(out this.gameTick, buffer, offset);
		offset = DataEncoder.Decode(out this.currentEntityUId, buffer, offset);
		offset = DataEncoder.Decode(out this.currentUserCommandUId, buffer, offset);
		// environmentVariables is an existing object filled in place, unlike the DecodeObj fields,
		// which receive new objects.
		offset = this.environmentVariables.Deserialise(buffer, offset);
		offset = DataEncoder.DecodeObj<VictoryData>(out this.victoryData, buffer, offset);
		offset = DataEncoder.DecodeObj<MarketData>(out this.marketData, buffer, offset);
		offset = DataEncoder.DecodeObj<TutorialManager2>(out this.tutorialManager2, buffer, offset);
		if (this.currentBundleVersion >= 131)
		{
			offset = DataEncoder.Decode(out this.designMode, buffer, offset);
		}
		if (this.currentBundleVersion >= 131)
		{
			offset = DataEncoder.DecodeLinkedListEntities(out this.ppDirtyEntitiesUIds, buffer, offset);
		}
		if (this.currentBundleVersion >= 220)
		{
			offset = DataEncoder.Decode(out this.minFixedRoadLength, buffer, offset);
			offset = DataEncoder.Decode(out this.maxFixedRoadLength, buffer, offset);
		}
		else
		{
			// Saves before 220 carry no road length limits, so the codex's global values are used.
			this.minFixedRoadLength = this.codex.globalInfo.minFixedRoadLength;
			this.maxFixedRoadLength = this.codex.globalInfo.maxFixedRoadLength;
		}
		if (Game.instance.currentBundleVersion >= 260)
		{
			offset = DataEncoder.DecodeIntListDict<EntityActionTimestamp>(out this.entityActionTimestampDict, buffer, offset);
		}
		if (this.currentBundleVersion >= 281)
		{
			offset = DataEncoder.Decode(out this.customLogs, buffer, offset);
		}
		if (this.currentBundleVersion >= 400)
		{
			offset = DataEncoder.Decode(out this.currentTransportConnectionUIdCounter, buffer, offset);
		}
		else
		{
			// Saves before 400 have no counter, so it starts at 10000.
			this.currentTransportConnectionUIdCounter = 10000;
		}
		// Versions 420 to 574 stored these flags here. From 575 they are read near the start
		// instead, so the ranges must not overlap or a flag would be read twice.
		if (this.currentBundleVersion >= 447 && this.currentBundleVersion < 575)
		{
			offset = DataEncoder.Decode(out this.isMarketEnabled, buffer, offset);
		}
		if (this.currentBundleVersion >= 420 && this.currentBundleVersion < 575)
		{
			offset = DataEncoder.Decode(out this.isTerritoryEnabled, buffer, offset);
		}
		if (this.currentBundleVersion >= 424 && this.currentBundleVersion < 575)
		{
			offset = DataEncoder.Decode(out this.isSandbox, buffer, offset);
		}
		if (this.currentBundleVersion >= 425 && this.currentBundleVersion < 575)
		{
			offset = DataEncoder.DecodeObj<SandboxGameSettings>(out this.sandboxGameSettings, buffer, offset);
		}
		// The free construction flag did not move at 575, so it is read here in every version from
		// 425 on.
		if (this.currentBundleVersion >= 425)
		{
			offset = DataEncoder.Decode(out this.isFreeConstruction, buffer, offset);
		}
		if (this.currentBundleVersion >= 578)
		{
			offset = DataEncoder.Decode(out this.isFreeLandRoutes, buffer, offset);
		}
		if (this.currentBundleVersion >= 598)
		{
			offset = DataEncoder.Decode(out this.publishedFileId, buffer, offset);
		}
		if (this.currentBundleVersion >= 638)
		{
			// Both unlimited flags were added together at 638 and are read as a pair.
			offset = DataEncoder.Decode(out this.isSpacePortsUnlimited, buffer, offset);
			offset = DataEncoder.Decode(out this.isMonumentUnlimited, buffer, offset);
		}
		if (this.currentBundleVersion >= 696)
		{
			offset = DataEncoder.Decode(out this.isElevatedRailUnrestricted, buffer, offset);
		}
		if (this.currentBundleVersion >= 803)
		{
			offset = DataEncoder.Decode(out this.hasShownChallengeCompleteScreen, buffer, offset);
		}
		if (this.currentBundleVersion >= 806)
		{
			offset = DataEncoder.Decode(out this.isChallengeEnabled, buffer, offset);
		}
		if (this.currentBundleVersion >= 821)
		{
			offset = DataEncoder.Decode(out this.isFreeResourceCreation, buffer, offset);
		}
		// Map generation settings moved to the start from 944, so only 851 to 943 read them here.
		if (this.currentBundleVersion >= 851 && this.currentBundleVersion < 944)
		{
			offset = DataEncoder.DecodeObj<MapGenerationSettings>(out this.mapGenerationSettings, buffer, offset);
		}
		if (this.currentBundleVersion >= 867)
		{
			// The frontier id and its validity flag were added together at 867.
			offset = DataEncoder.Decode(out this.activeFrontierId, buffer, offset);
			offset = DataEncoder.Decode(out this.isFrontierValid, buffer, offset);
		}
		if (this.currentBundleVersion >= 1113)
		{
			offset = DataEncoder.Decode(out this.frontierScoreMode, buffer, offset);
		}
		if (this.currentBundleVersion >= 1062)
		{
			offset = DataEncoder.Decode(out this.activeModIds, buffer, offset);
		}
		if (this.currentBundleVersion >= 1080)
		{
			offset = DataEncoder.DecodeList<ModInstance>(out this.activeModInstances, buffer, offset);
		}
		if (this.currentBundleVersion >= 1115)
		{
			offset = DataEncoder.Decode(out this.gameTickLimit, buffer, offset);
		}
		if (this.currentBundleVersion >= 1362)
		{
			// The network mode is read only from 1362 on. Older saves leave networkMode untouched
			// by this method.
			offset = DataEncoder.Decode(out this.networkMode, buffer, offset);
		}
	}
}
