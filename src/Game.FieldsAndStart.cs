using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running simulation: its settings, entity lists, timestamp queues, user command history and
/// the coroutines that create, load or replay a game. CoreManager creates one per session.
/// </summary>
public partial class Game
{
    public static Game instance;

    /// <summary>
    /// Player action codes (Player.Action) that are rescheduled at a fixed interval.
    /// </summary>
    public enum NextPlayerTimestampIntervals
    {
        NOTIFICATIONS = 3,
        ADVICE = 8,
        CALCULATE_GLOBAL_PRODUCTIVITY = 9,
        CASH_MONEY_RECORDS = 10
    }

    #region settings

    public Mode mode;
    public StartMode startMode = StartMode.CREATE;
    public NetworkMode networkMode = NetworkMode.LOCAL;
    public PlaybackMode playbackMode = PlaybackMode.DEFAULT;
    public DesignMode designMode;

    public GameSettings settings;
    public Codex codex;
    public Codex creationCodex;

    public int currentBundleVersion;
    public int creationBundleVersion;
    public int scenarioBundleVersion;

    public ScenarioData scenarioData;
    public ScenarioGame editorCurrentScenarioGame;
    public ScenarioGame currentGameplayScenarioGame;
    public ScenarioTerrainData scenarioTerrainData;
    public byte[] scenarioTerrainDataBuffer = new byte[0];
    public MapGenerationSettings mapGenerationSettings;
    public SandboxGameSettings sandboxGameSettings;
    public MultiplayerGameSettings multiplayerGameSettings;
    public PlayerOverridesInfo playerOverridesInfo;

    public List<string> activeModIds = new List<string>();
    public List<ModInstance> activeModInstances = new List<ModInstance>();
    public ulong publishedFileId;

    public string activeFrontierId = "";
    public bool isFrontierValid;
    public int frontierScoreMode;

    public bool isScenarioTest;
    public bool isSandbox;
    public bool isChallengeEnabled;
    public bool hasShownChallengeCompleteScreen;
    public bool wasInitiatedAsAI;
    public bool isFogOfWar;
    public bool isMarketEnabled;
    public bool isTerritoryEnabled = true;
    public bool isFreeConstruction;
    public bool isFreeLandRoutes;
    public bool isFreeResourceCreation;
    public bool isSpacePortsUnlimited;
    public bool isMonumentUnlimited;
    public bool isElevatedRailUnrestricted;

    public string lastLoadFileName = "";

    #endregion

    #region state

    public int gameTick = -1;
    public int gameTickLimit = int.MaxValue;
    public int currentEntityUId;
    public int currentUserCommandUId;
    public int currentTransportConnectionUIdCounter = 10000;
    public int minFixedRoadLength;
    public int maxFixedRoadLength;

    public PlayerManager playerManager;
    public FloorData floorData;
    public GameEnvironmentVariables environmentVariables = new GameEnvironmentVariables();
    public VictoryData victoryData;
    public MarketData marketData;
    public TutorialManager2 tutorialManager2;

    public Dictionary<int, Entity> entityDict = new Dictionary<int, Entity>();

    public List<Animal> animals = new List<Animal>();
    public List<Boat> boats = new List<Boat>();
    public List<Bridge> bridges = new List<Bridge>();
    public List<Building> allLoadedBuildings = new List<Building>();
    public List<Building> unownedBuildings = new List<Building>();
    public List<Structure> unownedStructures = new List<Structure>();
    public List<Cliff> cliffs = new List<Cliff>();
    public List<WaterContent> waterContents = new List<WaterContent>();
    public List<WaterContentGroup> waterContentGroups = new List<WaterContentGroup>();
    public Dictionary<int, WaterContentGroup> waterContentGroupDict = new Dictionary<int, WaterContentGroup>();
    public List<Flag> flags = new List<Flag>();
    public List<Flora> floras = new List<Flora>();
    public Dictionary<FloraID, List<Flora>> floraDict = new Dictionary<FloraID, List<Flora>>(FloraIDComparer.instance);
    public List<MountainNaturalResourceMine> mountainNaturalResourceMines = new List<MountainNaturalResourceMine>();
    public List<Ice> ices = new List<Ice>();
    public List<Item> allLoadedItems = new List<Item>();
    public List<NaturalResource> naturalResources = new List<NaturalResource>();
    public List<NaturalResourceGroup> naturalResourceGroups = new List<NaturalResourceGroup>();
    public Dictionary<int, NaturalResourceGroup> naturalResourceGroupDict = new Dictionary<int, NaturalResourceGroup>();
    public List<Projectile> projectiles = new List<Projectile>();
    public List<LandRoute> landRoutes = new List<LandRoute>();
    public List<RoadBridge> roadBridges = new List<RoadBridge>();
    public List<RoadBridgeSegment> roadBridgeSegments = new List<RoadBridgeSegment>();
    public List<Structure> structures = new List<Structure>();
    public List<Track> tracks = new List<Track>();
    public List<Track> trackTiles = new List<Track>();
    public List<Train> trains = new List<Train>();
    public List<TrainEngine> trainEngines = new List<TrainEngine>();
    public List<TrainHopper> trainHoppers = new List<TrainHopper>();
    public List<Tunnel> tunnels = new List<Tunnel>();
    public List<TunnelSegment> tunnelSegments = new List<TunnelSegment>();
    public List<Unit> allLoadedUnits = new List<Unit>();
    public List<UnitDemand> allLoadedUnitDemands = new List<UnitDemand>();
    public List<Utility> utilities = new List<Utility>();

    // Flattened per-player lists, refilled on every Serialise.
    public List<Building> serialiseAllBuildings = new List<Building>();
    public List<Unit> serialiseAllUnits = new List<Unit>();
    public List<UnitDemand> serialiseAllUnitDemands = new List<UnitDemand>();
    public List<Item> serialiseAllItems = new List<Item>();

    public Dictionary<int, List<PlayerActionTimestamp>> playerActionTimestampDict = new Dictionary<int, List<PlayerActionTimestamp>>();
    public Dictionary<int, List<EntityActionTimestamp>> entityActionTimestampDict = new Dictionary<int, List<EntityActionTimestamp>>();
    public Dictionary<int, List<BuildingActiveNeedTimestamp>> buildingActiveNeedsTimestamps = new Dictionary<int, List<BuildingActiveNeedTimestamp>>();
    public Dictionary<int, List<ItemDemand>> itemDemandTimestampDict = new Dictionary<int, List<ItemDemand>>();
    public Dictionary<int, List<ItemCategoryDemand>> itemCategoryDemandTimestamps = new Dictionary<int, List<ItemCategoryDemand>>();
    public Dictionary<int, List<UnitDemand>> unitDemandTimestamps = new Dictionary<int, List<UnitDemand>>();
    public List<EntityActionTimestamp> processEntityActionTimestampList = new List<EntityActionTimestamp>();

    public LinkedList<Entity> dirtyEntities = new LinkedList<Entity>();
    public int[] ppDirtyEntitiesUIds = new int[0];

    public Dictionary<int, HashSet<string>> customLogs = new Dictionary<int, HashSet<string>>();
    public List<DebugGameCustomLogCommand.Entry> customLogFrameEntries = new List<DebugGameCustomLogCommand.Entry>();
    public List<DebugGameCustomLogCommand.Entry> replayCustomLogFrameEntries = new List<DebugGameCustomLogCommand.Entry>();

    #endregion

    #region user commands

    public List<UserCommand> processedUserCommands = new List<UserCommand>();
    public List<UserCommand> sinceLastLoadProcessedUserCommands = new List<UserCommand>();
    public List<UserCommand> sinceLastAutoSaveProcessedUserCommands = new List<UserCommand>();
    public List<UserCommand> sinceOldestAutoSaveProcessedUserCommands = new List<UserCommand>();
    public Dictionary<int, List<UserCommand>> allUserCommandsTimestampDict = new Dictionary<int, List<UserCommand>>();
    public Dictionary<int, List<Entity>> preparedCommandUIdPreparedEntityDict = new Dictionary<int, List<Entity>>();

    public bool doesNeedToClearAutosaveCommands;
    public int clearOldestAutoSaveCommandTick = -1;
    public Dictionary<int, int> autosaveIdTickDict = new Dictionary<int, int>();
    public byte[] lastLoadGameData = new byte[0];
    public byte[] lastSaveGameData = new byte[0];

    public bool isReplayFollow;
    public bool hasRegisteredMismatch;
    public event Action<PlaybackMode> onPlaybackModeChanged;

    // Lockstep: the simulation never runs past mpMaxTick, and waits at the earliest tick that
    // still has a command announced but not yet received.
    public int mpMaxTick;
    public int mpNextFutureUserCommandTick = int.MaxValue;
    public float mpNextFutureUserCommandStartWaitTime = float.MinValue;
    public float mpNextFutureUserCommandStartMaxWaitTime = 10f;
    public Dictionary<int, int> mpFutureUserCommandTimestampDict = new Dictionary<int, int>();
    public Dictionary<int, SyncCheckData> multiplayerSyncCheckDataDict = new Dictionary<int, SyncCheckData>();

    #endregion

    #region scratch data for validation and drawing

    public LandRoute tempDrawingLandRoute = new LandRoute { typeId = LandRouteID._None };
    public List<FloorTileLayer> waypointedPathDrawingFloorTileLayers = new List<FloorTileLayer>();
    public FloorTileLayer pathfindEndTileLayer;
    public bool hasSplitPath;

    public BuildingInfo tempBuildingInfo;
    public List<FloorTileLayer> tempLayers = new List<FloorTileLayer>();
    public HashSet<FloorIntVector2> tempCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    public HashSet<FloorIntVector2> tempErrorCoordHash = new HashSet<FloorIntVector2>(FloorIntVector2IDComparer.instance);
    public List<Requirement> tempRequirements = new List<Requirement>();
    public List<Requirement> tempTerrainRequirements = new List<Requirement>();
    public Dictionary<int, int> tempOccupierUIdCountDict = new Dictionary<int, int>();
    public List<int> sculptingCorners = new List<int>();

    // Offsets with no terrain rule must stand on dry land that is not mud.
    public Requirement defaultBuildingLandReq = new Requirement
    {
        type = Requirement.Type.Terrain_Type,
        targetId = (int)Requirement.TerrainType.LAND,
        amount = 2
    };
    public Requirement defaultBuildingIsNotMudReq = new Requirement
    {
        type = Requirement.Type.IsNotTerrainCategory,
        matchIdHash = new HashSet<int> { (int)TerrainCategory.Mud }
    };

    public Dictionary<int, List<AutoAdjustLandRouteFloorTileLayerCorner>> autoAdjustLandRouteCornerDict = new Dictionary<int, List<AutoAdjustLandRouteFloorTileLayerCorner>>();
    public List<FloorTileLayerAdjustment> autoAdjustLandRouteConfirmedLayerAdjustments = new List<FloorTileLayerAdjustment>();
    public List<int> autoAdjustLandRouteHeightPreferences = new List<int>();
    public List<int> autoAdjustLandRouteFromCorners = new List<int>();
    public List<int> autoAdjustLandRouteToCorners = new List<int>();
    public HashSet<int> autoAdjustLandRouteProcessedCornerCoordHash = new HashSet<int>();

    #endregion

    public Game()
    {
        playerManager = new PlayerManager();
    }

    /// <summary>
    /// Called by CoreManager.CreateGame straight after construction. Settings may be null when
    /// the loaded buffer supplies them.
    /// </summary>
    public void OnCreation(Mode mode, GameSettings settings)
    {
        instance = this;

        this.mode = mode;
        this.settings = settings ?? new GameSettings();

        Player.me = null;
        Player.mapEditor = null;

        currentBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
        creationBundleVersion = currentBundleVersion;

        scenarioData = new ScenarioData();

        gameTick = -1;
        gameTickLimit = int.MaxValue;
    }

    /// <summary>
    /// Called by CoreManager.DestroyGame. Drops every reference the game holds so nothing from
    /// this session leaks into the next one.
    /// </summary>
    public void UnInit()
    {
        debugUnInitCount++;

        onPlaybackModeChanged = null;

        entityDict.Clear();
        dirtyEntities.Clear();
        playerActionTimestampDict.Clear();
        entityActionTimestampDict.Clear();
        buildingActiveNeedsTimestamps.Clear();
        itemDemandTimestampDict.Clear();
        itemCategoryDemandTimestamps.Clear();
        unitDemandTimestamps.Clear();
        allUserCommandsTimestampDict.Clear();
        mpFutureUserCommandTimestampDict.Clear();
        preparedCommandUIdPreparedEntityDict.Clear();

        floorData = null;
        codex = null;
        creationCodex = null;
        tutorialManager2 = null;
        scenarioTerrainData = null;

        Player.me = null;
        Player.mapEditor = null;

        if (instance == this)
        {
            instance = null;
        }
    }

    void Deserialise(byte[] buffer)
    {
        Deserialise(buffer, 0);
    }

    #region start coroutines

    /// <summary>
    /// A new game on a generated map. The frontier id (if any) brings the frontier's score mode and
    /// time limit; mods and DLC are applied to the codex before the terrain is generated.
    /// </summary>
    public IEnumerator PlayRandomGameCo(MapGenerationSettings mapGenerationSettings, string frontierId, bool isFogOfWar, List<string> activeModIds, bool isDLC1Enabled)
    {
        startMode = StartMode.CREATE;

        this.mapGenerationSettings = mapGenerationSettings;
        activeFrontierId = frontierId ?? "";
        isFrontierValid = !string.IsNullOrEmpty(activeFrontierId);

        this.activeModIds = activeModIds != null ? new List<string>(activeModIds) : new List<string>();

        if ((isDLC1Enabled || mapGenerationSettings.isDLC1Enabled) && this.activeModIds.Contains("**Core_DLC_1") == false)
        {
            this.activeModIds.Insert(0, "**Core_DLC_1");
        }

        scenarioData = new ScenarioData();
        scenarioData.scenarioId = ScenarioID._RANDOM;
        scenarioData.isFogOfWarEnabled = isFogOfWar;
        scenarioData.isDLC1Enabled = isDLC1Enabled || mapGenerationSettings.isDLC1Enabled;
        scenarioData.requiredModIds = new List<string>(this.activeModIds);

        frontierScoreMode = 0;
        if (mapGenerationSettings.victoryMeasurements != null && mapGenerationSettings.victoryMeasurements.Exists(_measurement => _measurement.typeId == ScenarioVictoryMeasurementId.VictoryPoints))
        {
            frontierScoreMode = 2;
        }
        else if (mapGenerationSettings.victoryMeasurements != null && mapGenerationSettings.victoryMeasurements.Exists(_measurement => _measurement.typeId == ScenarioVictoryMeasurementId.CashMoney))
        {
            frontierScoreMode = 1;
        }

        CreateRandomGame(isFogOfWar, null);

        yield break;
    }

    /// <summary>
    /// A sandbox game on a scenario map, or on a generated map when no scenario is given. The
    /// sandbox options are folded into the scenario data before the shared scenario set-up runs;
    /// the flags the scenario set-up does not know about are set first, the techs and colour after.
    /// </summary>
    public IEnumerator PlaySandbox(ScenarioGame scenarioGame, SandboxGameSettings sandboxGameSettings, ulong publishedFileId, List<string> activeModIds, bool isScenarioTest)
    {
        isSandbox = true;
        this.sandboxGameSettings = sandboxGameSettings;

        // Set before the players are created: their building limits are taken from these flags.
        ApplySandboxFlags(sandboxGameSettings);

        bool isSandboxFogOfWar = sandboxGameSettings.fogOfWarSetting == GameSettingFogOfWar.ON;
        bool isSandboxDLC1Enabled = sandboxGameSettings.dlc1EnabledSetting == GameSettingDLC1Enabled.ON;

        if (scenarioGame != null)
        {
            ScenarioData sandboxScenarioData = scenarioGame.scenarioData;
            sandboxScenarioData.isFogOfWarEnabled = isSandboxFogOfWar;
            sandboxScenarioData.isTerritoryEnabled = sandboxGameSettings.territorySetting != GameSettingTerritory.OFF;
            sandboxScenarioData.isMarketEnabled = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
            sandboxScenarioData.isDLC1Enabled = sandboxScenarioData.isDLC1Enabled || isSandboxDLC1Enabled;

            // Without AI only the human player's start is kept.
            if (sandboxGameSettings.aiSetting == GameSettingAI.OFF)
            {
                sandboxScenarioData.players.RemoveAll(_scenarioPlayer => !_scenarioPlayer.isPlayer);
            }

            // The AI level picks the difficulty the AI players are created at.
            ScenarioDifficulty difficulty = ScenarioDifficulty.NORMAL;
            if (sandboxGameSettings.aiSetting == GameSettingAI.CASUAL)
            {
                difficulty = ScenarioDifficulty.CASUAL;
            }
            else if (sandboxGameSettings.aiSetting == GameSettingAI.HARD)
            {
                difficulty = ScenarioDifficulty.HARD;
            }

            // Run in place so an error in the nested start reaches this coroutine's caller.
            IEnumerator nestedCo = PlayScenarioCo(scenarioGame, difficulty, isScenarioTest, publishedFileId, activeModIds);
            while (nestedCo.MoveNext())
            {
                yield return nestedCo.Current;
            }

            // The scenario file's own flags were decoded over these; the game stays a sandbox.
            isSandbox = true;
            this.sandboxGameSettings = sandboxGameSettings;
        }
        else
        {
            startMode = StartMode.CREATE;

            mapGenerationSettings = sandboxGameSettings.mapGenerationSettings;

            this.activeModIds = activeModIds != null ? new List<string>(activeModIds) : new List<string>();
            if (isSandboxDLC1Enabled && this.activeModIds.Contains("**Core_DLC_1") == false)
            {
                this.activeModIds.Insert(0, "**Core_DLC_1");
            }

            scenarioData = new ScenarioData();
            scenarioData.scenarioId = ScenarioID._RANDOM;
            scenarioData.isFogOfWarEnabled = isSandboxFogOfWar;
            scenarioData.isTerritoryEnabled = sandboxGameSettings.territorySetting != GameSettingTerritory.OFF;
            scenarioData.isMarketEnabled = sandboxGameSettings.marketSetting == GameSettingMarket.ON;
            scenarioData.isDLC1Enabled = isSandboxDLC1Enabled;
            scenarioData.requiredModIds = new List<string>(this.activeModIds);

            CreateRandomGame(isSandboxFogOfWar, sandboxGameSettings);
        }

        ApplySandboxSettings(sandboxGameSettings);

        yield break;
    }

    /// <summary>
    /// Resumes a saved game. The save's mods are applied to the codex before the world is decoded,
    /// so decoding sees the same definitions the save was written with. A save from a newer build
    /// is refused by GameSettings.Deserialise, which sets GameSettings.errorType.
    /// </summary>
    public IEnumerator LoadSaveGameCo(SaveGame saveGame, bool isForceSandbox)
    {
        LoadSaveGame(saveGame);

        if (isForceSandbox)
        {
            isSandbox = true;
        }

        // The load itself is recorded, so a replay of this save's history shows where it resumed.
        RecordUserCommand(new LoadGameUserCommand(), null);

        yield break;
    }

    /// <summary>
    /// Loads a saved game (typically one from a bug report) and then replays the given commands on
    /// top of it, from the save's tick onwards.
    /// </summary>
    public IEnumerator LoadSaveGameAndReplayCo2(SaveGame saveGame, List<UserCommand> userCommands)
    {
        playbackMode = PlaybackMode.REPLAY;

        LoadSaveGame(saveGame);

        if (userCommands != null)
        {
            foreach (UserCommand userCommand in userCommands)
            {
                if (userCommand.timestamp < gameTick)
                {
                    continue;
                }

                QueueReplayUserCommand(userCommand);
            }
        }

        // Nothing left to replay: the game simply carries on.
        if (allUserCommandsTimestampDict.Count == 0)
        {
            playbackMode = PlaybackMode.DEFAULT;
        }

        OnPlaybackModeChanged();

        yield break;
    }

    /// <summary>
    /// Re-runs a saved game from its creation: the start state is rebuilt from the save's creation
    /// data (scenario terrain or map generation settings) and the recorded user commands are
    /// queued at their ticks. A save older than the last supported replay version is refused by
    /// GameSettings.Deserialise.
    /// </summary>
    public IEnumerator ReplaySaveGameCo(SaveGame saveGame)
    {
        playbackMode = PlaybackMode.REPLAY;
        startMode = StartMode.CREATE;

        currentBundleVersion = saveGame.bundleVersion;
        CoreManager.instance.currentDeserialiseBundleVersion = SaveGameManager.currentDeserialiseBundleVersion = currentBundleVersion;

        byte[] gameBuffer = ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer;

        // In creation and replay mode this reads the creation settings and the command history
        // only, then stops.
        Deserialise(gameBuffer);

        List<UserCommand> recordedUserCommands = processedUserCommands;
        bool wasSandbox = isSandbox;
        SandboxGameSettings replaySandboxGameSettings = sandboxGameSettings;
        MapGenerationSettings replayMapGenerationSettings = mapGenerationSettings;

        List<string> replayModIds = new List<string>();
        foreach (ModInstance modInstance in saveGame.activeModInstances)
        {
            if (saveGame.scenarioData != null && saveGame.scenarioData.requiredModIds.Contains(modInstance.id))
            {
                continue;
            }
            if (modInstance.id == "**Core_DLC_1" || modInstance.id == "**Core_MP_Core" || modInstance.id == "**Core_MP_Teams")
            {
                continue;
            }
            replayModIds.Add(modInstance.id);
        }

        bool isRandomMap = replayMapGenerationSettings != null && (saveGame.scenarioData == null || saveGame.scenarioData.scenarioId == ScenarioID._RANDOM);

        if (isRandomMap)
        {
            settings.seed = replayMapGenerationSettings.seed;

            if (wasSandbox && replaySandboxGameSettings != null)
            {
                // Run in place so an error in the nested start reaches this coroutine's caller.
                IEnumerator nestedCo = PlaySandbox(null, replaySandboxGameSettings, 0, replayModIds, false);
                while (nestedCo.MoveNext())
                {
                    yield return nestedCo.Current;
                }
            }
            else
            {
                List<string> randomModIds = new List<string>(replayModIds);
                if (saveGame.scenarioData != null)
                {
                    randomModIds.InsertRange(0, saveGame.scenarioData.requiredModIds.FindAll(_id => !randomModIds.Contains(_id)));
                }
                string frontierId = activeFrontierId;
                // Run in place so an error in the nested start reaches this coroutine's caller.
                IEnumerator nestedCo = PlayRandomGameCo(replayMapGenerationSettings, frontierId, isFogOfWar, randomModIds, saveGame.scenarioData != null && saveGame.scenarioData.isDLC1Enabled);
                while (nestedCo.MoveNext())
                {
                    yield return nestedCo.Current;
                }
            }
        }
        else
        {
            ScenarioGame replayScenarioGame = new ScenarioGame();
            replayScenarioGame.bundleVersion = saveGame.bundleVersion;
            replayScenarioGame.scenarioData = saveGame.scenarioData;

            if (wasSandbox && replaySandboxGameSettings != null)
            {
                // Run in place so an error in the nested start reaches this coroutine's caller.
                IEnumerator nestedCo = PlaySandbox(replayScenarioGame, replaySandboxGameSettings, publishedFileId, replayModIds, false);
                while (nestedCo.MoveNext())
                {
                    yield return nestedCo.Current;
                }
            }
            else
            {
                // Run in place so an error in the nested start reaches this coroutine's caller.
                IEnumerator nestedCo = PlayScenarioCo(replayScenarioGame, saveGame.scenarioData.difficulty, false, publishedFileId, replayModIds);
                while (nestedCo.MoveNext())
                {
                    yield return nestedCo.Current;
                }
            }
        }

        // The history is processed again as it is replayed, so it starts empty.
        processedUserCommands = new List<UserCommand>();

        foreach (UserCommand userCommand in recordedUserCommands)
        {
            QueueReplayUserCommand(userCommand);
        }

        OnPlaybackModeChanged();

        yield break;
    }

    /// <summary>
    /// A networked game loaded from a save. The room's settings replace the ones stored in the
    /// save, and the mods come from the room's downloaded files.
    /// </summary>
    public IEnumerator LoadMultiplayerSaveGameCo(MultiplayerGameSettings multiplayerGameSettings, SaveGame saveGame)
    {
        networkMode = NetworkMode.NETWORKED;
        this.multiplayerGameSettings = multiplayerGameSettings;

        LoadSaveGame(saveGame);

        yield break;
    }

    /// <summary>
    /// A networked game on the room's scenario (or generated map). The room's settings override
    /// the scenario's time limit, market and DLC flags before the shared scenario set-up runs.
    /// </summary>
    public IEnumerator PlayMultiplayerScenarioCo(MultiplayerGameSettings multiplayerGameSettings)
    {
        networkMode = NetworkMode.NETWORKED;
        this.multiplayerGameSettings = multiplayerGameSettings;

        mpMaxTick = 0;
        mpNextFutureUserCommandTick = int.MaxValue;

        if (multiplayerGameSettings.scenarioGameType == ScenarioGame.Type.Random && multiplayerGameSettings.mapGenerationSettings != null)
        {
            settings.seed = multiplayerGameSettings.mapGenerationSettings.seed;
            settings.terrainSize = multiplayerGameSettings.mapGenerationSettings.GetSize();

            // The confirm gives the generator a start per free-for-all seat only; each team seat gets its start here.
            List<MultiplayerPlayerSpec> seats = new List<MultiplayerPlayerSpec>();
            PlayMultiplayerRoomWindow.GetSeats(multiplayerGameSettings, seats);
            while (multiplayerGameSettings.mapGenerationSettings.playerSpecs.Count < seats.Count)
            {
                multiplayerGameSettings.mapGenerationSettings.playerSpecs.Add(new MapGenerationSettings.PlayerSpec());
            }

            // Run in place so an error in the nested start reaches this coroutine's caller.
            // Every multiplayer match gets the MP core mod, and the teams mod when there are teams.
            List<string> randomModIds = new List<string>(multiplayerGameSettings.modIds) { "**Core_MP_Core" };
            if (multiplayerGameSettings.teamSpecs.Count > 0)
            {
                randomModIds.Add("**Core_MP_Teams");
            }

            IEnumerator nestedCo = PlayRandomGameCo(multiplayerGameSettings.mapGenerationSettings, "", multiplayerGameSettings.fogOfWar == GameSettingFogOfWar.ON, randomModIds, multiplayerGameSettings.isDLC1Enabled);
            while (nestedCo.MoveNext())
            {
                yield return nestedCo.Current;
            }
            yield break;
        }

        ScenarioGame scenarioGame = ResourceSingleton<MultiplayerManager>.Instance.activeScenarioGame;

        if (scenarioGame == null)
        {
            throw new Exception("No multiplayer scenario downloaded for game: " + multiplayerGameSettings.gameId);
        }

        ScenarioData multiplayerScenarioData = scenarioGame.scenarioData;
        multiplayerScenarioData.timeLimitInMonths = multiplayerGameSettings.timeLimitInMonths;
        multiplayerScenarioData.isMarketEnabled = multiplayerGameSettings.marketSetting == GameSettingMarket.ON;
        multiplayerScenarioData.isDLC1Enabled = multiplayerScenarioData.isDLC1Enabled || multiplayerGameSettings.isDLC1Enabled;

        List<string> injModIds = multiplayerGameSettings.modIds.FindAll(_modId => !multiplayerScenarioData.requiredModIds.Contains(_modId) && _modId != "**Core_DLC_1");

        // Run in place so an error in the nested start reaches this coroutine's caller.
        IEnumerator scenarioCo = PlayScenarioCo(scenarioGame, multiplayerGameSettings.difficulty, false, multiplayerGameSettings.scenarioPublishedFileId, injModIds, multiplayerGameSettings);
        while (scenarioCo.MoveNext())
        {
            yield return scenarioCo.Current;
        }
    }

    #endregion

    #region start helpers

    /// <summary>
    /// The shared part of a generated-map start: codex, terrain, players, post-processing, rules.
    /// mapGenerationSettings and scenarioData must already be set.
    /// </summary>
    void CreateRandomGame(bool isFogOfWar, SandboxGameSettings sandboxGameSettings)
    {
        creationBundleVersion = currentBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
        scenarioBundleVersion = currentBundleVersion;
        SaveGameManager.currentDeserialiseBundleVersion = currentBundleVersion;

        settings.seed = mapGenerationSettings.seed;
        settings.terrainSize = mapGenerationSettings.GetSize();
        settings.terrainGenVersion = mapGenerationSettings.terrainGenVersion;

        isChallengeEnabled = CoreManager.instance.injectIsChallengeEnabled;
        CoreManager.instance.injectIsChallengeEnabled = false;

        creationCodex = new Codex();
        creationCodex.Init();

        GenerateLatestCodex(true);

        // Terrain generation adds the player start positions to this list.
        mapGenerationSettings.players = new List<TerrainGenPlayerData>();

        GenerateTerrain(mapGenerationSettings);

        isMarketEnabled = scenarioData.isMarketEnabled || sandboxGameSettings == null;
        isTerritoryEnabled = scenarioData.isTerritoryEnabled && !mapGenerationSettings.isTerritoryDisabled;

        this.isFogOfWar = isFogOfWar && isTerritoryEnabled;
        environmentVariables.SetFogOfWar(this.isFogOfWar);

        victoryData = new VictoryData();
        victoryData.OnCreation(ScenarioDifficulty.NORMAL, mapGenerationSettings.victoryConditions, null, mapGenerationSettings.victoryMeasurements, null);

        marketData = new MarketData();
        marketData.OnCreation();

        if (mapGenerationSettings.marketOverrideInfo != null)
        {
            marketData.ProcessOverrides(mapGenerationSettings.marketOverrideInfo);
        }

        gameTickLimit = mapGenerationSettings.tickLimit > 0 ? mapGenerationSettings.tickLimit : int.MaxValue;

        OnProcessTerrainLandMassIDs();

        OnProcessNaturalResourceGroups();

        OnProcessWaterContentGroups();

        codex.terrainInfo.defaultFogOfWarDistance = CoreManager.instance.defaultFogOfWar;

        minFixedRoadLength = codex.globalInfo.minFixedRoadLength = CoreManager.instance.defaultMinFixedPathLength;
        maxFixedRoadLength = codex.globalInfo.maxFixedRoadLength = CoreManager.instance.defaultMaxFixedPathLength;

        List<TerrainGenPlayerData> playerDatas = mapGenerationSettings.players;

        // Without AI only the local player's start is used.
        if (sandboxGameSettings != null && sandboxGameSettings.aiSetting == GameSettingAI.OFF)
        {
            playerDatas = playerDatas.FindAll(_playerData => _playerData.playerId == 0);
        }

        if (networkMode == NetworkMode.NETWORKED)
        {
            // The room's seats take the generated starts in order; the scenario players carry the
            // seats to the players, as on a scenario map.
            int start = 0;
            if (multiplayerGameSettings.teamSpecs.Count > 0)
            {
                foreach (MultiplayerTeamSpec teamSpec in multiplayerGameSettings.teamSpecs)
                {
                    ScenarioTeam scenarioTeam = new ScenarioTeam();
                    for (int p = 0; p < teamSpec.playerSpecs.Count; p++)
                    {
                        scenarioTeam.players.Add(CreateRandomScenarioPlayer(playerDatas[start++]));
                    }
                    scenarioData.teams.Add(scenarioTeam);
                }
            }
            else
            {
                for (int p = 0; p < multiplayerGameSettings.playerSpecs.Count; p++)
                {
                    scenarioData.players.Add(CreateRandomScenarioPlayer(playerDatas[start++]));
                }
            }

            playerManager.CreateScenarioPlayers(scenarioData, false, null, playerOverridesInfo);
        }
        else
        {
            playerManager.CreateRandomPlayers(playerDatas, mapGenerationSettings.playerOverrideInfo, playerOverridesInfo);

            // Every start other than the local player's is played by the AI.
            for (int i = 0; i < playerManager.players.Count; i++)
            {
                if (!playerManager.players[i].IsMe())
                {
                    playerManager.ReplaceNetworkPlayerWithAI(i);
                }
            }
        }

        if (isMarketEnabled == false)
        {
            foreach (Player player in playerManager.players)
            {
                player.buildingAvailabilityHash.Remove(BuildingID.Space_Port);
                player.buildingAvailabilityHash.Remove(BuildingID.Space_Port_Large);
            }
        }

        if (mapGenerationSettings.buildingOverrideInfo != null)
        {
            foreach (BuildingOverrideBuildingInfo overrideBuilding in mapGenerationSettings.buildingOverrideInfo.overrideBuildings)
            {
                if (overrideBuilding.presetState != BuildingOverrideBuildingInfo.BuildingPresetState.Disabled)
                {
                    continue;
                }

                foreach (Player player in playerManager.players)
                {
                    player.buildingAvailabilityHash.Remove(overrideBuilding.buildingTypeId);
                }
            }
        }

        List<TechInfo> preResearchedTechs = new List<TechInfo>();
        codex.GetPreResearchedTechs(ref preResearchedTechs);

        if (mapGenerationSettings.techOverrideInfo != null)
        {
            foreach (TechOverrideTechInfo overrideTech in mapGenerationSettings.techOverrideInfo.overrideTechs)
            {
                if (overrideTech.presetType != TechOverrideTechInfo.TechPresetType.Researched)
                {
                    continue;
                }

                TechInfo techInfo = codex.GetTech(overrideTech.techTypeId);
                if (techInfo != null && !preResearchedTechs.Contains(techInfo))
                {
                    preResearchedTechs.Add(techInfo);
                }
            }
        }

        foreach (TechInfo techInfo in preResearchedTechs)
        {
            foreach (Player player in playerManager.players)
            {
                player.AddResearchedTech(techInfo.typeId, null, false);
            }
        }

        OnProcessInitialTerritorySettings();
    }

    /// <summary>
    /// A seat's start on a generated map: the headquarters site the terrain generation chose.
    /// </summary>
    ScenarioPlayer CreateRandomScenarioPlayer(TerrainGenPlayerData playerData)
    {
        return new ScenarioPlayer
        {
            name = "Player " + (playerData.playerId + 1),
            colourId = (PlayerColourId)playerData.playerId,
            hqStartingLayerRef = floorData.GetLandLayer(playerData.coord).GetRef(),
            hqRotation = playerData.rotation,
        };
    }

    /// <summary>
    /// The sandbox flags that the scenario and map set-up do not cover.
    /// </summary>
    void ApplySandboxFlags(SandboxGameSettings sandboxGameSettings)
    {
        isFreeConstruction = sandboxGameSettings.freeConstructionSetting == GameSettingFreeConstruction.ON;
        isFreeLandRoutes = sandboxGameSettings.freeLandRoutesSetting == GameSettingFreeLandRoutes.ON;
        isSpacePortsUnlimited = sandboxGameSettings.unlimitedSpacePortsSetting == GameSettingUnlimitedSpacePorts.ON;
        isMonumentUnlimited = sandboxGameSettings.unlimitedMonumentsSetting == GameSettingUnlimitedMonuments.ON;
        isElevatedRailUnrestricted = sandboxGameSettings.unrestrictedElevatedRail == GameSettingUnrestrictedElevatedRail.ON;
        isFreeResourceCreation = sandboxGameSettings.freeResourceCreation == GameSettingFreeResourceCreation.ON;
    }

    /// <summary>
    /// The sandbox options applied to the players once they exist: the techs and the local colour.
    /// </summary>
    void ApplySandboxSettings(SandboxGameSettings sandboxGameSettings)
    {
        if (sandboxGameSettings.techResearchSetting == GameSettingTechResearch.ALL)
        {
            foreach (TechInfo techInfo in codex.GetTechs())
            {
                if (!techInfo.isAvailable)
                {
                    continue;
                }

                foreach (Player player in playerManager.players)
                {
                    if (!player.HasResearchedTech(techInfo.typeId))
                    {
                        player.AddResearchedTech(techInfo.typeId, null, false);
                    }
                }
            }
        }

        if (Player.me != null)
        {
            Player.me.SetInitialColour(sandboxGameSettings.playerPlayerColourId);
        }
    }

    /// <summary>
    /// Decodes a save's game buffer (left in SaveGameManager.tempGameBuffer by SaveGame.Deserialise)
    /// into this game and relinks it.
    /// </summary>
    void LoadSaveGame(SaveGame saveGame)
    {
        startMode = StartMode.LOAD;

        currentBundleVersion = saveGame.bundleVersion;
        CoreManager.instance.currentDeserialiseBundleVersion = SaveGameManager.currentDeserialiseBundleVersion = currentBundleVersion;

        lastLoadFileName = saveGame.filename ?? "";

        scenarioData = saveGame.scenarioData ?? new ScenarioData();

        // The codex is built from the save's mods before decoding, since decoding looks up
        // definitions.
        activeModIds = new List<string>();
        foreach (ModInstance modInstance in saveGame.activeModInstances)
        {
            activeModIds.Add(modInstance.id);
        }

        GenerateLatestCodex(true);

        MultiplayerGameSettings roomSettings = multiplayerGameSettings;
        NetworkMode roomNetworkMode = networkMode;

        SaveGameManager saveGameManager = ResourceSingleton<SaveGameManager>.Instance;
        Deserialise(saveGameManager.tempGameBuffer);

        // A copy of the loaded state goes with bug reports.
        lastLoadGameData = new byte[saveGameManager.lastTempGameBufferLength];
        Buffer.BlockCopy(saveGameManager.tempGameBuffer, 0, lastLoadGameData, 0, Math.Min(lastLoadGameData.Length, saveGameManager.tempGameBuffer.Length));

        if (roomNetworkMode == NetworkMode.NETWORKED)
        {
            networkMode = NetworkMode.NETWORKED;
            multiplayerGameSettings = roomSettings;
        }
        else
        {
            networkMode = NetworkMode.LOCAL;
        }

        // Installed mods that are missing or newer than the save's open the mods window first.
        List<ModLoadGameEntry> modEntries = VerifyMods(activeModInstances);
        if (modEntries != null)
        {
            CoreManager.instance.queuedChangedModInstances = new List<ModInstance>(activeModInstances);
        }

        if (scenarioTerrainDataBuffer == null)
        {
            scenarioTerrainDataBuffer = new byte[0];
        }

        OnPostDeserialise();

        currentBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;
    }

    void QueueReplayUserCommand(UserCommand userCommand)
    {
        List<UserCommand> tickCommands;
        if (!allUserCommandsTimestampDict.TryGetValue(userCommand.timestamp, out tickCommands))
        {
            tickCommands = new List<UserCommand>();
            allUserCommandsTimestampDict.Add(userCommand.timestamp, tickCommands);
        }
        tickCommands.Add(userCommand);

        if (userCommand.uid > currentUserCommandUId)
        {
            currentUserCommandUId = userCommand.uid;
        }
    }

    #endregion
}
