/*
 * Sets up a game world from one of three starts: a scenario to play (PlayScenarioCo), a new random
 * or flat map for the editor (CreateRandomScenarioCo) and an existing scenario opened in the
 * editor (LoadScenarioCo). Each start settles the active mod list, builds a codex with
 * GenerateLatestCodex, builds terrain into floorData and then runs per-tile and per-entity passes
 * that depend on that terrain. The passes label land masses, group neighbouring natural resources
 * and water contents, and collect mountain mines. The shared state is Game fields such as
 * floorData, floras, waterContents, naturalResources, activeModIds and codex, so the order of
 * calls within each coroutine matters.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using I2.Loc;
using Newtonsoft.Json;
using UnityEngine;

public partial class Game
{
    /// <summary>
    /// Each coroutine here ends in a single yield break, so its work runs in the first MoveNext.
    /// Play order: deserialise the temp game buffer, settle flags and mod ids, build the codexes
    /// and terrain, set victory, market and time limit, then run the post-deserialise and grouping
    /// passes before players are created.
    /// </summary>
    public IEnumerator PlayScenarioCo(ScenarioGame scenarioGame, ScenarioDifficulty difficulty, bool isScenarioTest, ulong publishedFileId, List<string> injActiveModIds, MultiplayerGameSettings multiplayerGameSettings = null)
    {
        startMode = StartMode.CREATE;

        // A test run keeps the ScenarioGame it started from in currentGameplayScenarioGame; a
        // normal run leaves that field unchanged.
        if (isScenarioTest)
        {
            currentGameplayScenarioGame = scenarioGame;
        }

        this.publishedFileId = publishedFileId;

        scenarioData = scenarioGame.scenarioData;

        scenarioData.difficulty = difficulty;


        Debug.Log($"PlayScenarioCo - scenarioData.scenarioId:{scenarioData.scenarioId}");
        Debug.Log($"PlayScenarioCo - scenarioData.isMarketEnabled:{scenarioData.isMarketEnabled}");
        Debug.Log($"PlayScenarioCo - scenarioData.isTerritoryFogOfWarEnabled:{scenarioData.isTerritoryEnabled}");
        Debug.Log($"PlayScenarioCo - scenarioData.modsRequired:{scenarioData.requiredModIds.PrintList()}");
        Debug.Log($"PlayScenarioCo - injActiveModIds:{injActiveModIds.PrintList()}");

        float time;

        // The scenario's bundle version is set as the current and deserialise version before
        // Deserialise runs, so the saved data is read with the version it was written with. It is
        // switched to the running build's version once the terrain is created.
        currentBundleVersion = scenarioGame.bundleVersion;

        SaveGameManager.currentDeserialiseBundleVersion = currentBundleVersion;

        Debug.Log($"PlayScenarioCo----scenarioGame.bundleVersion:{scenarioGame.bundleVersion}, isScenarioTest:{isScenarioTest}, SaveGameManager.Instance.tempSaveGameBuffer:{ResourceSingleton<SaveGameManager>.Instance.tempSaveGameBuffer.Length}, SaveGameManager.Instance.lastTempGameBufferLength:{ResourceSingleton<SaveGameManager>.Instance.lastTempGameBufferLength}");

        this.isScenarioTest = isScenarioTest;

        time = Time.realtimeSinceStartup;

        Debug.LogFormat("PlayScenarioCo() - SaveGameManager.Instance.tempGameBuffer: {0}", ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer.Length);

        // Deserialise must run before the later steps that read scenarioTerrainDataBuffer,
        // playerOverridesInfo and other loaded fields.
        Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer);

        this.multiplayerGameSettings = multiplayerGameSettings;

        isMarketEnabled = scenarioData.isMarketEnabled;

        // Military scenarios always get a market, whatever the scenario data says.
        if (ResourceSingleton<ScenarioManager>.Instance.IsMilitaryScenario(scenarioData.scenarioId))
        {
            isMarketEnabled = true;
        }

        isTerritoryEnabled = scenarioData.isTerritoryEnabled;

        // The challenge flag is an injected one-shot value: it is read here and reset to false
        // straight away so the next start doesn't inherit it.
        isChallengeEnabled = CoreManager.instance.injectIsChallengeEnabled;

        CoreManager.instance.injectIsChallengeEnabled = false;


        // scenarioBundleVersion keeps the version the scenario was saved with, while
        // creationBundleVersion records the build creating this game.
        scenarioBundleVersion = scenarioGame.bundleVersion;
        creationBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;


        // The DLC core mod id goes at index 0 and only if it isn't already in the list, so a
        // second start with the same list doesn't add it twice.
        if (scenarioData.isDLC1Enabled)
        {
            if(activeModIds == null || activeModIds.Contains("**Core_DLC_1") == false)
            {
                if(activeModIds == null)
                {
                    activeModIds = new List<string>();
                }

                activeModIds.Insert(0, "**Core_DLC_1");
            }
        }


        // Resulting order: DLC core first, then the scenario's required mods, then the injected
        // ids, then the multiplayer core, then teams. The list is appended to rather than rebuilt,
        // so ids already present stay.
        if (scenarioData.requiredModIds != null)
        {
            if (activeModIds == null)
            {
                activeModIds = new List<string>();
            }

            activeModIds.AddRange(scenarioData.requiredModIds);
        }
        if (injActiveModIds != null)
        {
            activeModIds.AddRange(injActiveModIds);
        }

        if (multiplayerGameSettings != null)
        {
            activeModIds.Add("**Core_MP_Core");
        }

        // The teams mod is added only when the multiplayer settings have at least one team spec; a
        // multiplayer game with an empty teamSpecs gets only the multiplayer core.
        if (multiplayerGameSettings != null && multiplayerGameSettings.teamSpecs.Count > 0)
        {
            activeModIds.Add("**Core_MP_Teams");
        }
       
        // creationCodex is a plain codex with no mods; GenerateLatestCodex then builds the live
        // codex with the mod list assembled above.
        creationCodex = new Codex();
        creationCodex.Init();

        GenerateLatestCodex(true);

        // Terrain is read from scenarioTerrainDataBuffer, which the earlier Deserialise call is
        // expected to have filled.
        CreateTerrainFromScenarioData();

        currentBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;

        if (multiplayerGameSettings != null)
        {
            Debug.LogFormat("multiplayerGameSettings.GetVictoryConditionGroups: {0}", multiplayerGameSettings.GetVictoryConditionGroups().PrintList());
        }

        victoryData = new VictoryData(); 
        // Victory conditions and medal boundaries are always read at NORMAL. The chosen difficulty
        // is passed separately for VictoryData to apply. A local game with a time limit takes the
        // scenario's time-limit groups, as the multiplayer settings give them, for the time-up ranking.
        victoryData.OnCreation(difficulty, scenarioData.GetVictoryConditions(ScenarioDifficulty.NORMAL),
            multiplayerGameSettings != null ? multiplayerGameSettings.GetVictoryConditionGroups() : scenarioData.timeLimitInMonths > 0 ? scenarioData.timeLimitVictoryConditionGroups : null,
            scenarioData.GetVictoryMeasurements(), scenarioData.GetVictoryMedalBoundaries(ScenarioDifficulty.NORMAL));

        marketData = new MarketData();
        marketData.OnCreation();

        if(scenarioData.marketOverrideInfo != null)
        {
            marketData.ProcessOverrides(scenarioData.marketOverrideInfo);
        }



        // A scenario with a 12-month limit gets 12 * monthTicks ticks. A limit of 0 months gives
        // 0, which is replaced by int.MaxValue so the tick limit is never reached.
        gameTickLimit = NumberExtensions.monthTicks * scenarioData.timeLimitInMonths;

        if (gameTickLimit == 0)
        {
            gameTickLimit = int.MaxValue;
        }

        Debug.Log("#TIMER# - Deserialise took:" + (Time.realtimeSinceStartup - time));

        // Fog of war resolves in three steps. Territory off forces fog off. Otherwise a
        // multiplayer game uses its own setting. Otherwise the scenario flag stands. For example,
        // a scenario with fog enabled and territory disabled ends with isFogOfWar false.
        isFogOfWar = scenarioData.isFogOfWarEnabled;

        Debug.LogFormat("[0] --- isFogOfWar: {0}", isFogOfWar);
        
        if (scenarioData.isTerritoryEnabled == false)
        {
            isFogOfWar = false;
        }
        else if (multiplayerGameSettings != null)
        {
            isFogOfWar = multiplayerGameSettings.fogOfWar == GameSettingFogOfWar.ON;
        }

        Debug.LogFormat("[1] --- isFogOfWar: {0}", isFogOfWar);

        environmentVariables.SetFogOfWar(isFogOfWar);

        // These passes read floorData and the entity lists built above, so they must follow
        // terrain creation. Land masses are labelled before the resource and water-content groups
        // are built.
        OnPostDeserialise();

        OnProcessTerrainLandMassIDs();

        OnProcessNaturalResourceGroups();

        OnProcessWaterContentGroups();

        codex.terrainInfo.defaultFogOfWarDistance = CoreManager.instance.defaultFogOfWar;

        // The road limits are written both to the codex global info and to the Game fields, so
        // both hold the same CoreManager defaults.
        minFixedRoadLength = codex.globalInfo.minFixedRoadLength = CoreManager.instance.defaultMinFixedPathLength;
        maxFixedRoadLength = codex.globalInfo.maxFixedRoadLength = CoreManager.instance.defaultMaxFixedPathLength;

        // The human player starts as AI only when dev tools are on, the G key is held during
        // loading and playback is in default mode.
        wasInitiatedAsAI = ResourceSingleton<DevTools>.Instance.isOn && Input.GetKey(KeyCode.G) && playbackMode == PlaybackMode.DEFAULT;

        playerManager.CreateScenarioPlayers(scenarioData, wasInitiatedAsAI, null, playerOverridesInfo);

        // Without a market, both space port buildings are removed from every player's available
        // set after the players exist.
        if (isMarketEnabled == false)
        {
            foreach (Player player in playerManager.players)
            {
                player.buildingAvailabilityHash.Remove(BuildingID.Space_Port);
                player.buildingAvailabilityHash.Remove(BuildingID.Space_Port_Large);
            }
        }

        // When the multiplayer setting reveals hidden resources, every player sees every natural
        // resource group and every mountain mine. The indexers assume each player's dictionaries
        // already hold an entry for every resource type id.
        if (multiplayerGameSettings != null && multiplayerGameSettings.mapHiddenNaturalResourceTypeVisible == GameSettingMapHiddenNaturalResourceTypeVisible.ON)
        {
            foreach (NaturalResourceGroup naturalResourceGroup in naturalResourceGroups)
            {
                foreach (Player player in playerManager.players)
                {
                    player.visibleNaturalResourceGroupIdDict[naturalResourceGroup.naturalResourceTypeId].Add(naturalResourceGroup.id);
                    player.visibleNaturalResourceCount[naturalResourceGroup.naturalResourceTypeId] += naturalResourceGroup.GetTotalAmount();
                }
            }

            foreach (MountainNaturalResourceMine mountainNaturalResourceMine in mountainNaturalResourceMines)
            {
                foreach (Player player in playerManager.players)
                {
                    player.visibleMountainNaturalResourceMineUIdDict[mountainNaturalResourceMine.naturalResourceTypeId].Add(mountainNaturalResourceMine.uid);
                }
            }
        }

        // Techs the codex marks as pre-researched are granted to every player, so this must run
        // after CreateScenarioPlayers.
        List<TechInfo> preResearchedTechs = new List<TechInfo>();
        codex.GetPreResearchedTechs(ref preResearchedTechs);

        foreach (TechInfo techInfo in preResearchedTechs)
        {
            foreach (Player player in playerManager.players)
            {
                player.AddResearchedTech(techInfo.typeId, null, false);
            }
        }

        OnProcessInitialTerritorySettings();

        // The terrain data object is dropped once play setup is done; the live lists copied from
        // it stay in use.
        scenarioTerrainData = null;
        
        // A tutorial starts only in a tutorial scenario, for a human local player, outside
        // challenge mode and outside sandbox.
        if(TutorialManager2.IsTutorialScenario(scenarioData.scenarioId) && Player.me.ai == null)
        {
            if(this.isChallengeEnabled == false)
            {
                if(this.isSandbox == false)
                {
                    tutorialManager2 = new TutorialManager2();
                    tutorialManager2.OnCreation(Player.me, scenarioData.scenarioId);
                }
            }

          
        }

        // Buildings hidden by the active tutorial are removed from every player's available set,
        // so they can't be built while it runs.
        if(scenarioGame.scenarioData.scenarioId != ScenarioID._NO_SCENARIO)
        {
            if(tutorialManager2 != null && tutorialManager2.currentTutorial != null)
            {
                foreach(Player player in playerManager.players)
                {
                    foreach(BuildingID hiddenBuildingId in tutorialManager2.currentTutorial.hiddenBuildingsHash)
                    {
                        player.buildingAvailabilityHash.Remove(hiddenBuildingId);
                    }
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Builds an editor map from the scenario creation settings. Terrain type Flat or Random
    /// produces terrain; any other type leaves floorData as it was.
    /// </summary>
    public IEnumerator CreateRandomScenarioCo(List<string> activeModIds)
    {
        // The mod list is copied, so later changes to the caller's list don't reach the game.
        this.activeModIds = new List<string>(activeModIds);

        GenerateLatestCodex(true);

        playerManager.CreateMapEditorPlayer();

        Debug.LogFormat("CreateRandomScenarioCo - noone: {0}", Player.noone);

        Debug.LogFormat("CreateRandomScenarioCo - activeModIds: {0}", activeModIds.PrintList());

        if (CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Flat)
        {
            GenerateFlatTerrain(CoreManager.instance.scenarioCreationSettings.terrainStartHeight);
        }
        else if (CoreManager.instance.scenarioCreationSettings.terrainType == ScenarioCreationSettings.TerrainType.Random)
        {
            GenerateTerrain(CoreManager.instance.scenarioCreationSettings);
        }

        // The new editor scenario gets its own copy of the mod ids as its required mods, and
        // GenerateLatestCodex will use them from then on because editorCurrentScenarioGame is no
        // longer null.
        editorCurrentScenarioGame = new ScenarioGame();

        editorCurrentScenarioGame.scenarioData.requiredModIds = new List<string>(activeModIds);

        currentBundleVersion = ResourceSingleton<ProjectRomeSettings>.Instance.bundleVersion;

        // The terrain data holds the game's own live lists rather than copies, so edits made in
        // the editor are seen through scenarioTerrainData.
        scenarioTerrainData = new ScenarioTerrainData();
        scenarioTerrainData.floorData = floorData;
        scenarioTerrainData.floras = floras;
        scenarioTerrainData.fishes = waterContents;
        scenarioTerrainData.naturalResources = naturalResources;
        scenarioTerrainData.cliffs = cliffs;
        scenarioTerrainData.ices = ices;

        isFogOfWar = false;

        environmentVariables.SetFogOfWar(isFogOfWar);

        StartEditor();

        yield break;
    }

    /// <summary>
    /// Opens a saved scenario in the editor. editorCurrentScenarioGame is set first so that
    /// GenerateLatestCodex loads that scenario's required mods.
    /// </summary>
    public IEnumerator LoadScenarioCo(ScenarioGame scenarioGame)
    {
        playerManager.CreateMapEditorPlayer();

        editorCurrentScenarioGame = scenarioGame;
        Debug.LogFormat("LoadScenarioCo - editorCurrentScenarioGame.scenarioData.modsRequired: {0}", editorCurrentScenarioGame.scenarioData.requiredModIds.PrintList());
        activeModIds = new List<string>(editorCurrentScenarioGame.scenarioData.requiredModIds);

        currentBundleVersion = scenarioGame.bundleVersion;

        Debug.LogFormat("LoadScenarioCo - SaveGameManager.Instance.tempGameBuffer: {0}", ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer.Length);

        Deserialise(ResourceSingleton<SaveGameManager>.Instance.tempGameBuffer);

        GenerateLatestCodex(true);

        CreateTerrainFromScenarioData();

        // CreateTerrainFromScenarioData gave the game copies of these lists; pointing
        // scenarioTerrainData back at the live lists keeps editor changes visible through it.
        scenarioTerrainData.floras = floras;
        scenarioTerrainData.fishes = waterContents;
        scenarioTerrainData.naturalResources = naturalResources;
        scenarioTerrainData.cliffs = cliffs;
        scenarioTerrainData.ices = ices;

        OnPostDeserialise();
        
        // A saved uid of 0 is rebuilt from the loaded entities as the highest key plus one. Keys
        // 3, 7 and 12 give 13; an empty entityDict gives 1.
        if (currentEntityUId == 0)
        {
            foreach(KeyValuePair<int, Entity> keyValuePair in entityDict)
            {
                if(keyValuePair.Key > currentEntityUId)
                {
                    currentEntityUId = keyValuePair.Key;
                }
            }

            currentEntityUId++;
        }
        
        isFogOfWar = false;

        environmentVariables.SetFogOfWar(isFogOfWar);

        StartEditor();
        
        //land fish are bugging this serialisation

        

        int i = waterContents.Count;

        // Water content whose main base layer has a layer above it is treated as sitting on land
        // and destroyed. Walking from the end keeps the indices still to be visited valid if
        // destroying removes the entry from waterContents.
        while (i-- > 0)
        {
            if (waterContents[i].occupierData.mainBaseLayer.layerAbove != null)
            {
                Debug.Log("land fish! - " + waterContents[i]?.ToString());

                instance.DestroyWaterContent(waterContents[i]);
            }
            
        }

        // Metadata is generated last, after the land-placed water content has been removed.
        editorCurrentScenarioGame.GenerateMetadata();

        yield break;
    }

    /// <summary>
    /// Generates random terrain from map generation settings, then runs the per-tile pass and the
    /// floor's post-generation step. Mountain mines found among the floras are appended to
    /// mountainNaturalResourceMines without clearing it first.
    /// </summary>
    void GenerateTerrain(MapGenerationSettings mapGenerationSettings)
    {
        floorData = new FloorData();

        floorData.InitCodexVariables();

        floorData.OnCreation(mapGenerationSettings.GetSize());
        
        floorData.GenerateTerrain(mapGenerationSettings, mode);

        PostCreateTerrain();

        floorData.PostGenerateTerrain(mapGenerationSettings);

        foreach (Flora flora in floras)
        {
            if (flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A)
            {
                mountainNaturalResourceMines.Add(flora as MountainNaturalResourceMine);
            }
        }
    }

    /// <summary>
    /// Random terrain for the editor: the creation settings are copied into a MapGenerationSettings
    /// for the generator.
    /// </summary>
    void GenerateTerrain(ScenarioCreationSettings scenarioCreationSettings)
    {
        floorData = new FloorData();

        Debug.Log("---scenarioCreationSettings.terrainSize:" + scenarioCreationSettings.terrainSize);

        floorData.OnCreation(scenarioCreationSettings.terrainSize);

        floorData.InitCodexVariables();

        MapGenerationSettings mapGenerationSettings = new MapGenerationSettings
        {
            seed = scenarioCreationSettings.seed,
            biomeType = scenarioCreationSettings.biomeId,
            waterAmountType = scenarioCreationSettings.waterAmountType,
            naturalResourceAmountType = scenarioCreationSettings.naturalResourceAmountType,
            treeAmountType = scenarioCreationSettings.treeAmountType,
            fishAmountType = scenarioCreationSettings.fishType
        };
        
        floorData.GenerateTerrain(mapGenerationSettings, mode);

        // Every tile is owned by the map editor player before the per-tile pass runs.
        for (int i = 0; i < floorData.width; i++)
        {
            for (int j = 0; j < floorData.height; j++)
            {
                floorData.tiles[i, j].owner = Player.mapEditor;
            }
        }

        PostCreateTerrain();

        floorData.PostGenerateTerrain(mapGenerationSettings);

        foreach (Flora flora in floras)
        {
            if (flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A)
            {
                mountainNaturalResourceMines.Add(flora as MountainNaturalResourceMine);
            }
        }
    }

    /// <summary>
    /// The starting height is written to the static FloorData.defaultLevel before the floor is
    /// created, so it also applies to FloorData created later. The size comes from
    /// settings.terrainSize.
    /// </summary>
    void GenerateFlatTerrain(int terrainStartHeight)
    {
        floorData = new FloorData();

        FloorData.defaultLevel = terrainStartHeight;

        floorData.InitCodexVariables();

        floorData.OnCreation(settings.terrainSize);
        
        for (int i = 0; i < floorData.width; i++)
        {
            for (int j = 0; j < floorData.height; j++)
            {
                // Each tile runs its own generation step, and PostGenerateTerrain gets null
                // because no generation settings exist for a flat map.
                floorData.tiles[i, j].OnGeneration();
            }
        }

        PostCreateTerrain();

        floorData.PostGenerateTerrain(null);
    }

    /// <summary>
    /// Rebuilds the floor from scenarioTerrainDataBuffer, reading from offset 0. The entity lists
    /// are copied into new lists, so the game's lists and those held by scenarioTerrainData are
    /// separate objects until a caller reassigns them.
    /// </summary>
    void CreateTerrainFromScenarioData()
    {
        floorData = new FloorData();

        floorData.InitCodexVariables();

        floorData.OnCreation(settings.terrainSize);

        scenarioTerrainData = new ScenarioTerrainData();
        scenarioTerrainData.floorData = floorData;
        
        scenarioTerrainData.Deserialise(scenarioTerrainDataBuffer, 0);
        
        floras = new List<Flora>(scenarioTerrainData.floras);
        waterContents = new List<WaterContent>(scenarioTerrainData.fishes);
        naturalResources = new List<NaturalResource>(scenarioTerrainData.naturalResources);
        cliffs = new List<Cliff>(scenarioTerrainData.cliffs);
        ices = new List<Ice>(scenarioTerrainData.ices);

        // The entity uid counter resumes from the value saved with the terrain, so new entities
        // continue after the loaded ones.
        currentEntityUId = scenarioTerrainData.currentEntityUId;

        PostCreateTerrain();
    }

    /// <summary>
    /// Runs each tile's PostCreateTerrain across the whole width by height grid and logs the
    /// elapsed real time.
    /// </summary>
    private void PostCreateTerrain()
    {
        float time = Time.realtimeSinceStartup;

        for (int i = 0; i < floorData.width; i++)
        {
            for (int j = 0; j < floorData.height; j++)
            {
                floorData.tiles[i, j].PostCreateTerrain();
            }
        }

        Debug.Log("PostGenerateTerrain took: " + (Time.realtimeSinceStartup - time));
    }


    /// <summary>
    /// With territory disabled, the human player's headquarters gets power 1 over every tile, and
    /// their fog of war is refreshed afterwards. With territory enabled nothing changes here.
    /// </summary>
    void OnProcessInitialTerritorySettings()
    {
        if (!isTerritoryEnabled)
        {
            for (int i = 0; i < floorData.width; i++)
            {
                for (int j = 0; j < floorData.height; j++)
                {
                    floorData.tiles[i, j].UpdateOwnerPower(Player.me.headquarters, 1f);
                }
            }

            Player.me.UpdateFogOfWar();
        }
    }

    /// <summary>
    /// Land mass ids start at 1, with 0 meaning unassigned. Each tile that is still unassigned, has
    /// a land layer not fully below sea level and is occupied starts a new mass. The pathfinder
    /// then spreads that mass from its top layer. For example, two separate islands would come out
    /// as masses 1 and 2.
    /// </summary>
    void OnProcessTerrainLandMassIDs()
    {
        int landMassIdCounter = 0;

        for (int i = 0; i < floorData.width; i++)
        {
            for (int j = 0; j < floorData.height; j++)
            {
                FloorTile tile = floorData.tiles[i, j];

                FloorTileLayer topLayer = tile.GetLandLayer();

                if(tile.landMassId == 0 && topLayer != null && !topLayer.IsFullyBelowSeaLevel() && topLayer.IsOccupied())
                {
                    landMassIdCounter++;

                    FloorLandMass landMass = new FloorLandMass();
                    landMass.id = landMassIdCounter;

                    tile.landMassId = landMassIdCounter;

                    FloorTileLayerPathfinder.ProcessFloorTileLayerLandMassIds(topLayer, landMass);

                    floorData.landMasses.Add(landMass);
                }
            }
        }
    }

    /// <summary>
    /// Gives landMassId to each non-connected top land neighbour that is unassigned and not fully
    /// below sea level. The pooled layer list is returned to ReusableData when done.
    /// </summary>
    void CheckFloorTileLayerLandMassId(FloorTileLayer layer, int landMassId)
    {
        List<FloorTileLayer> nonConnectedNeighbours = ReusableData.GetLayerList();

        layer.GetNonConnectedTopLandNeighbours(nonConnectedNeighbours);

        foreach (FloorTileLayer nonConnectedNeighbour in nonConnectedNeighbours)
        {
            if(nonConnectedNeighbour.parentTile.landMassId == 0 && !nonConnectedNeighbour.IsFullyBelowSeaLevel())
            {
                nonConnectedNeighbour.parentTile.landMassId = landMassId;
            }
        }

        ReusableData.Release(nonConnectedNeighbours);
    }

    /// <summary>
    /// Rebuilds mountainNaturalResourceMines from scratch by clearing it and collecting every flora
    /// of the mountain mine type.
    /// </summary>
    public void ForceProcessNaturalResourceShaftMines()
    {
        mountainNaturalResourceMines.Clear();

        foreach (Flora flora in floras)
        {
            if (flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A)
            {
                mountainNaturalResourceMines.Add(flora as MountainNaturalResourceMine);
            }
        }
    }

    public void ForceProcessNaturalResourceSurfaceGroups()
    {
        OnProcessNaturalResourceGroups();
    }

    /// <summary>
    /// Every resource's groupId is first reset to -1, so the method can be rerun. Each
    /// still-ungrouped resource then starts a new group, with ids counting up from 0, and a flood
    /// fill pulls in its connected neighbours of the same type.
    /// </summary>
    void OnProcessNaturalResourceGroups()
    {
        int i = naturalResources.Count;

        while (i-- > 0)
        {
            naturalResources[i].groupId = -1;
        }

        naturalResourceGroups.Clear();
        naturalResourceGroupDict.Clear();

        i = naturalResources.Count;
        int groupId = 0;

        while (i-- > 0)
        {
            NaturalResource naturalResource = naturalResources[i];

            if(naturalResource.groupId < 0)
            {
                NaturalResourceGroup naturalResourceGroup = new NaturalResourceGroup();
                naturalResourceGroup.OnCreation(groupId, naturalResource.typeId);
                groupId++;

                naturalResourceGroup.Add(naturalResource);

                CheckNaturalResourceGroupId(naturalResource, naturalResourceGroup);

                naturalResourceGroups.Add(naturalResourceGroup);
                naturalResourceGroupDict.Add(naturalResourceGroup.id, naturalResourceGroup);
            }
        }
    }

    /// <summary>
    /// Recursive flood fill over non-connected top land neighbours. Only same-type resources with a
    /// negative groupId are added. That check is what stops revisits, so it depends on a resource
    /// no longer reporting a negative groupId once added.
    /// </summary>
    void CheckNaturalResourceGroupId(NaturalResource naturalResource, NaturalResourceGroup group)
    {
        List<FloorTileLayer> closeNeighbours = ReusableData.GetLayerList();

        naturalResource.occupierData.mainBaseLayer.GetNonConnectedTopLandNeighbours(closeNeighbours);

        foreach (FloorTileLayer closeNeighbour in closeNeighbours)
        {
            NaturalResource closeNaturalResource;
            if(closeNeighbour.HasOccupier(out closeNaturalResource))
            {
                if(closeNaturalResource.typeId == naturalResource.typeId)
                {
                    if(closeNaturalResource.groupId < 0)
                    {
                        group.Add(closeNaturalResource);
                        CheckNaturalResourceGroupId(closeNaturalResource, group);
                    }
                }
            }
        }

        ReusableData.Release(closeNeighbours);
    }


    public void ForceProcessWaterContentGroups()
    {
        OnProcessWaterContentGroups();
    }

    /// <summary>
    /// Like the natural resource grouping, groupIds are reset to -1 first and new group ids count
    /// up from 0.
    /// </summary>
    void OnProcessWaterContentGroups()
    {
        Debug.LogFormat("OnProcessWaterContentGroups - waterContents: {0}", waterContents.Count);

        int i = waterContents.Count;

        while (i-- > 0)
        {
            waterContents[i].groupId = -1;
        }

        waterContentGroups.Clear();
        waterContentGroupDict.Clear();

        i = waterContents.Count;
        int groupId = 0;

        while (i-- > 0)
        {
            WaterContent waterContent = waterContents[i];

            // Only rock fish and lobster are grouped. Other water content keeps groupId -1.
            if(waterContent.typeId == WaterContentID.ROCK_FISH || waterContent.typeId == WaterContentID.LOBSTER)
            {
                if (waterContent.groupId < 0)
                {
                    WaterContentGroup waterContentGroup = new WaterContentGroup();
                    waterContentGroup.OnCreation(groupId, waterContent.typeId);
                    groupId++;

                    waterContentGroup.Add(waterContent);

                    waterContentGroups.Add(waterContentGroup);
                    waterContentGroupDict.Add(waterContentGroup.id, waterContentGroup);
                }

                // The dictionary lookup uses the content's current groupId. This requires that
                // groupId to name a group in waterContentGroupDict by this point, whether the
                // group was just created or an earlier neighbour scan added it.
                CheckWaterContentGroupId(waterContent, waterContentGroupDict[waterContent.groupId]);
            }
        }
    }

    /// <summary>
    /// Looks at a window of offsets -5 through 4 on each axis, 10 by 10 tiles, around the content's
    /// main base coordinate. Same-type contents with groupId -1 found in a top water layer join the
    /// group. Unlike the natural resource fill, this does not recurse.
    /// </summary>
    void CheckWaterContentGroupId(WaterContent waterContent, WaterContentGroup group)
    {
        FloorIntVector2 coord = waterContent.occupierData.mainBaseLayer.coord;

        for (int i = -5; i < 5; i++)
        {
            for (int j = -5; j < 5; j++)
            {
                FloorIntVector2 newCoord = coord + new FloorIntVector2(i, j);

                FloorTileLayer waterLayer = floorData.GetTopWaterLayer(newCoord);

                if(waterLayer != null)
                {
                    WaterContent neighbourWaterContent;
                    if (waterLayer.TryGetEnvironmentOccupier(out neighbourWaterContent))
                    {
                        if (neighbourWaterContent.typeId == waterContent.typeId)
                        {
                            if (neighbourWaterContent.groupId == -1)
                            {
                                group.Add(neighbourWaterContent);
                            }
                        }
                    }
                }
            }
        }
    }

    public void StartEditor()
    {
        CameraManager.instance.ClearIntroSequence(false);

    }

    /// <summary>
    /// Swaps in the given codex as is; no mod processing or OnComplete is run here.
    /// </summary>
    public void ImportCodex(Codex codex)
    {
        this.codex = codex;
    }

    /// <summary>
    /// A fresh codex is built on each call. With mods, activeModInstances is cleared and refilled.
    /// The editor scenario's required mods take precedence over activeModIds, and with neither set
    /// no mods load. Every player with trader data rebuilds it against the completed codex.
    /// </summary>
    public void GenerateLatestCodex(bool shouldLoadMods)
    {
        codex = new Codex();
        codex.Init();

        if (shouldLoadMods)
        {
            activeModInstances.Clear();

            if (editorCurrentScenarioGame != null)
            {
                ResourceSingleton<ModManager>.Instance.ProcessCodexMods(this, codex, editorCurrentScenarioGame.scenarioData.requiredModIds, ref activeModInstances, publishedFileId);
            }
            else if (activeModIds != null)
            {
                ResourceSingleton<ModManager>.Instance.ProcessCodexMods(this, codex, activeModIds, ref activeModInstances, publishedFileId);
            }
        }

        codex.OnComplete();

        foreach(Player player in playerManager.players)
        {
            player.traderData?.CreateData();
        }
    }

    /// <summary>
    /// Returns null, not an empty list, when every mod is installed and up to date. A mod missing
    /// from the ModManager gives a NotFound entry. An installed mod whose bundle version is higher
    /// than the saved one gives a VersionUpgrade entry, for example installed 5 against saved 4.
    /// Equal or lower versions add nothing.
    /// </summary>
    List<ModLoadGameEntry> VerifyMods(List<ModInstance> modInstances)
    {
        List<ModLoadGameEntry> entries = null;

        foreach (ModInstance modInstance in modInstances)
        {
            ModEntry modEntry = ResourceSingleton<ModManager>.Instance.GetMod(modInstance.id);

            if (modEntry == null)
            {
                if(entries == null)
                {
                    entries = new List<ModLoadGameEntry>();
                }

                entries.Add(new ModLoadGameEntry
                {
                    entryType = ModLoadGameEntry.EntryType.NotFound,
                    id = modInstance.id,
                    name = modInstance.name
                });
            }
            else if(modEntry.metaData.versionBundle > modInstance.versionBundle)
            {
                if (entries == null)
                {
                    entries = new List<ModLoadGameEntry>();
                }

                entries.Add(new ModLoadGameEntry
                {
                    entryType = ModLoadGameEntry.EntryType.VersionUpgrade,
                    id = modInstance.id,
                    name = modInstance.name
                });
            }
        }

        return entries;
    }
}
