/*
 * Rebuilds the runtime lookup tables after a saved game is deserialised, then runs each entity
 * kind's post-load hooks in a fixed order, and also routes user commands either to local
 * processing or to the multiplayer network path. OnPostDeserialise first fills entityDict from the
 * entity lists so that later hooks can resolve uids. It then calls the staged hooks
 * (OnPostDeserialise0, OnPostDeserialise, OnPostDeserialise2) across those lists, with
 * player-manager steps placed between the stages. RecordUserCommand either hands a command to
 * GameNetworkManager or numbers and processes it at once. Queued networked commands land in
 * allUserCommandsTimestampDict keyed by tick, while mpNextFutureUserCommandTick holds the earliest
 * pending tick. The remaining regions create and destroy water contents, flags, animals and boats,
 * keeping each list in step with OnEntityDestroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiroRix.Network;
using MiroRix.UI;
using UnityEngine.Profiling;
using ChartAndGraph;

public partial class Game
{
    #region global

    /// <summary>
    /// Expects entityDict, floraDict, mountainNaturalResourceMines and the group dictionaries to be
    /// empty of these entries on entry, because it fills them with Dictionary.Add and list Add
    /// calls.
    /// </summary>
    void OnPostDeserialise()
    {
        Debug.Log("OnPostDeserialise");

        // For this frontier with no limit set yet (Int32.MaxValue), a limit of 120 * 60 * 28 =
        // 201600 ticks is applied. A save already past that tick, for example gameTick 250000, has
        // the limit reset to Int32.MaxValue, so only saves not yet beyond 201600 keep it.
        if (activeFrontierId.Equals("frontier_202301") && gameTickLimit == Int32.MaxValue)
        {
            gameTickLimit = (120 * 60) * 28;
            if (gameTick > gameTickLimit)
            {
                gameTickLimit = Int32.MaxValue;
            }
        }

        // Filled by the map-editor duplicate scan further down and destroyed only after that scan
        // ends, so naturalResources is not changed while it is being walked.
        var removeNaturalResources = new List<NaturalResource>();

        // Runs before entityDict is filled, ahead of every other player-manager post-load step in
        // this method.
        playerManager.OnPrePostDeserialise();

        #region cache all container references before we call onPostDeserialise on all loaded objects

        // Dictionary.Add throws on a uid already present, so uids must be unique across the lists
        // added this way. Buildings, tracks, unowned buildings, unowned structures and projectiles
        // use the indexer instead, where a repeated uid replaces the earlier entry rather than
        // throwing.
        var i = 0;
        var count = flags.Count;
        for (; i < count; i++)
        {
            var flag = flags[i];
            this.entityDict.Add(flag.uid, flag);
        }

        i = 0;
        count = boats.Count;
        for (; i < count; i++)
        {
            var boat = boats[i];
            this.entityDict.Add(boat.uid, boat);
        }

        i = 0;
        count = trainEngines.Count;
        for (; i < count; i++)
        {
            var trainEngine = trainEngines[i];
            this.entityDict.Add(trainEngine.uid, trainEngine);
        }

        i = 0;
        count = trainHoppers.Count;
        for (; i < count; i++)
        {
            var trainHopper = trainHoppers[i];
            this.entityDict.Add(trainHopper.uid, trainHopper);
        }

        i = 0;
        count = allLoadedBuildings.Count;
        for (; i < count; i++)
        {
            var building = allLoadedBuildings[i];
            this.entityDict[building.uid] = building;
        }

        i = 0;
        count = structures.Count;
        for (; i < count; i++)
        {
            var structure = structures[i];
            this.entityDict.Add(structure.uid, structure);
        }

        i = 0;
        count = roadBridges.Count;
        for (; i < count; i++)
        {
            var roadBridge = roadBridges[i];
            this.entityDict.Add(roadBridge.uid, roadBridge);
        }

        i = 0;
        count = roadBridgeSegments.Count;
        for (; i < count; i++)
        {
            var roadBridgeSegment = roadBridgeSegments[i];
            this.entityDict.Add(roadBridgeSegment.uid, roadBridgeSegment);
        }

        i = 0;
        count = allLoadedUnits.Count;
        for (; i < count; i++)
        {
            var unit = allLoadedUnits[i];
            this.entityDict.Add(unit.uid, unit);
        }

        i = 0;
        count = animals.Count;
        for (; i < count; i++)
        {
            var animal = animals[i];
            this.entityDict.Add(animal.uid, animal);
        }

        i = 0;
        count = tracks.Count;
        for (; i < count; i++)
        {
            var track = tracks[i];
            this.entityDict[track.uid] = track;
        }

        i = 0;
        count = trains.Count;
        for (; i < count; i++)
        {
            var train = trains[i];
            this.entityDict.Add(train.uid, train);
        }

        i = 0;
        count = floras.Count;
        for (; i < count; i++)
        {
            var flora = floras[i];
            this.entityDict.Add(flora.uid, flora);

            // Floras of this type id are also gathered into mountainNaturalResourceMines so they
            // can be reached without scanning every flora.
            if (flora.typeId == FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A)
            {
                mountainNaturalResourceMines.Add(flora as MountainNaturalResourceMine);
            }

            // floraDict groups floras by typeId, and each list is created when the first flora of
            // its type appears.
            if (!floraDict.TryGetValue(flora.typeId, out var floraList))
            {
                floraList = floraDict[flora.typeId] = new List<Flora>();
            }
            floraList.Add(flora);
        }

        i = 0;
        count = waterContents.Count;
        for (; i < count; i++)
        {
            var waterContent = waterContents[i];

            this.entityDict.Add(waterContent.uid, waterContent);
        }

        i = 0;
        count = landRoutes.Count;
        for (; i < count; i++)
        {
            var landRoute = landRoutes[i];
            this.entityDict.Add(landRoute.uid, landRoute);
        }

        i = 0;
        count = allLoadedItems.Count;
        for (; i < count; i++)
        {
            var item = allLoadedItems[i];
            this.entityDict.Add(item.uid, item);
        }

        i = 0;
        count = naturalResources.Count;
        for (; i < count; i++)
        {
            var naturalResource = naturalResources[i];
            this.entityDict.Add(naturalResource.uid, naturalResource);
        }

        i = 0;
        count = cliffs.Count;
        for (; i < count; i++)
        {
            var cliff = cliffs[i];
            this.entityDict.Add(cliff.uid, cliff);
        }

        i = 0;
        count = ices.Count;
        for (; i < count; i++)
        {
            var ice = ices[i];
            this.entityDict.Add(ice.uid, ice);
        }

        i = 0;
        count = bridges.Count;
        for (; i < count; i++)
        {
            var bridge = bridges[i];
            this.entityDict.Add(bridge.uid, bridge);
        }

        i = 0;
        count = tunnels.Count;
        for (; i < count; i++)
        {
            var tunnel = tunnels[i];
            this.entityDict.Add(tunnel.uid, tunnel);
        }

        i = 0;
        count = tunnelSegments.Count;
        for (; i < count; i++)
        {
            var tunnelSegment = tunnelSegments[i];
            this.entityDict.Add(tunnelSegment.uid, tunnelSegment);
        }

        i = 0;
        count = unownedBuildings.Count;
        for (; i < count; i++)
        {
            var building = unownedBuildings[i];
            this.entityDict[building.uid] = building;
        }

        i = 0;
        count = unownedStructures.Count;
        for (; i < count; i++)
        {
            var structure = unownedStructures[i];
            this.entityDict[structure.uid] = structure;
        }

        i = 0;
        count = projectiles.Count;
        for (; i < count; i++)
        {
            var projectile = projectiles[i];
            this.entityDict[projectile.uid] = projectile;
        }

        i = 0;
        count = utilities.Count;
        for (; i < count; i++)
        {
            var utility = utilities[i];
            this.entityDict.Add(utility.uid, utility);
        }

        #endregion

        // Floor data is restored once the uid cache is complete and before any entity hook runs.
        floorData.OnPostDeserialise();

        // Each loaded tile runs its hook, and in the map editor it also gets its editor owner set.
        // The list is emptied afterwards.
        i = 0;
        count = floorData.loadedFloorTiles.Count;
        for (; i < count; i++)
        {
            floorData.loadedFloorTiles[i].OnPostDeserialise();
            if (mode == Mode.MAP_EDITOR)
            {
                floorData.loadedFloorTiles[i].SetMapEditorOwner();
            }
        }
        floorData.loadedFloorTiles.Clear();

        // Players' stage 0 and then the buildings' OnPostDeserialise0 both come before any
        // entity's main OnPostDeserialise.
        this.playerManager.OnPostDeserialise0();

        // Reused by the dirty-entity lookup near the end of this method.
        var entity = default(Entity);

        i = 0;
        count = allLoadedBuildings.Count;
        for (; i < count; i++)
        {
            allLoadedBuildings[i].OnPostDeserialise0();
        }

        // The main hooks run in a fixed order: boats, tracks and trains; then buildings,
        // structures, flags, land routes, track tiles, units, animals and items; then natural
        // resources and terrain features; then floras, projectiles and unit demands.
        i = 0;
        count = boats.Count;
        for (; i < count; i++)
        {
            boats[i].OnPostDeserialise();
        }

        i = 0;
        count = tracks.Count;
        for (; i < count; i++)
        {
            tracks[i].OnPostDeserialise();
        }

        i = 0;
        count = trains.Count;
        for (; i < count; i++)
        {
            trains[i].OnPostDeserialise();
        }

        i = 0;
        count = allLoadedBuildings.Count;
        for (; i < count; i++)
        {
            allLoadedBuildings[i].OnPostDeserialise();
        }

        i = 0;
        count = structures.Count;
        for (; i < count; i++)
        {
            structures[i].OnPostDeserialise();
        }

        i = 0;
        count = flags.Count;
        for (; i < count; i++)
        {
            flags[i].OnPostDeserialise();
        }

        i = 0;
        count = landRoutes.Count;
        for (; i < count; i++)
        {
            landRoutes[i].OnPostDeserialise();
        }

        i = 0;
        count = trackTiles.Count;
        for (; i < count; i++)
        {
            trackTiles[i].OnPostDeserialise();
        }

        i = 0;
        count = allLoadedUnits.Count;
        for (; i < count; i++)
        {
            allLoadedUnits[i].OnPostDeserialise();
        }

        i = 0;
        count = animals.Count;
        for (; i < count; i++)
        {
            animals[i].OnPostDeserialise();
        }

        i = 0;
        count = allLoadedItems.Count;
        var itemsToDestroy = new List<Item>(); //HACK - items that are missing item id have been created by bug - delete regardless
        for (; i < count; i++)
        {
            allLoadedItems[i].OnPostDeserialise();
            if (allLoadedItems[i].typeId == ItemID._NONE)
            {
                itemsToDestroy.Add(allLoadedItems[i]);
            }
        }
        // Destruction of items with typeId _NONE is put off until the pass has finished, so the
        // list that the loop walks with a cached count stays unchanged while it runs.
        foreach (var item in itemsToDestroy)
        {
            DestroyItem(item.ownerData.owner, item, false);
        }
        

        i = 0;
        count = naturalResources.Count;
        for (; i < count; i++)
        {
            naturalResources[i].OnPostDeserialise();
        }

        // A resource counts as a duplicate only in the map editor, and only when it is not the
        // occupier of its own main base layer. Outside the editor nothing is queued.
        i = 0;
        count = naturalResources.Count;
        for (; i < count; i++)
        {
            var naturalResource = naturalResources[i];

            //remove duplicate natural resources
            if (mode == Mode.MAP_EDITOR && naturalResource.occupierData.mainBaseLayer.occupier != naturalResource)
            {
                removeNaturalResources.Add(naturalResource);
                continue;
            }
        }

        // The queued resources are destroyed from last to first, once the scan is complete.
        i = removeNaturalResources.Count;
        while (i-- > 0)
        {
            instance.DestroyNaturalResource(removeNaturalResources[i]);
        }

        // After its hook runs, each group is registered in naturalResourceGroupDict by id. If two
        // groups share an id, the later one wins.
        i = 0;
        count = naturalResourceGroups.Count;
        for (; i < count; i++)
        {
            naturalResourceGroups[i].OnPostDeserialise();
            naturalResourceGroupDict[naturalResourceGroups[i].id] = naturalResourceGroups[i];
        }

        i = 0;
        count = ices.Count;
        for (; i < count; i++)
        {
            ices[i].OnPostDeserialise();
        }

        i = 0;
        count = cliffs.Count;
        for (; i < count; i++)
        {
            cliffs[i].OnPostDeserialise();
        }

        i = 0;
        count = bridges.Count;
        for (; i < count; i++)
        {
            bridges[i].OnPostDeserialise();
        }

        i = 0;
        count = roadBridges.Count;
        for (; i < count; i++)
        {
            roadBridges[i].OnPostDeserialise();
        }

        i = 0;
        count = roadBridgeSegments.Count;
        for (; i < count; i++)
        {
            roadBridgeSegments[i].OnPostDeserialise();
        }

        i = 0;
        count = tunnels.Count;
        for (; i < count; i++)
        {
            tunnels[i].OnPostDeserialise();
        }

        i = 0;
        count = tunnelSegments.Count;
        for (; i < count; i++)
        {
            tunnelSegments[i].OnPostDeserialise();
        }

        i = 0;
        count = unownedBuildings.Count;
        for (; i < count; i++)
        {
            unownedBuildings[i].OnPostDeserialise();
        }

        i = 0;
        count = unownedStructures.Count;
        for (; i < count; i++)
        {
            unownedStructures[i].OnPostDeserialise();
        }

        i = 0;
        count = waterContents.Count;
        for (; i < count; i++)
        {
            var waterContent = waterContents[i];

            waterContent.OnPostDeserialise();
        }

        // Registered by id after its hook, the same way as natural resource groups. A repeated id
        // keeps the later group.
        i = 0;
        count = waterContentGroups.Count;
        for (; i < count; i++)
        {
            waterContentGroups[i].OnPostDeserialise();
            waterContentGroupDict[waterContentGroups[i].id] = waterContentGroups[i];
        }

        i = 0;
        count = floras.Count;
        for (; i < count; i++)
        {
            floras[i].OnPostDeserialise();
        }

        i = 0;
        count = projectiles.Count;
        for (; i < count; i++)
        {
            projectiles[i].OnPostDeserialise();
        }

        // Only demands that have a sourcing entity are back-filled. Such a demand is added to its
        // player, also added to the building when the source is of type BUILDING, and scheduled
        // through MarkUnitDemand at its checkTick. Demands without a source only run their hook.
        i = 0;
        count = allLoadedUnitDemands.Count;
        for (; i < count; i++)
        {
            var unitDemand = allLoadedUnitDemands[i];
            unitDemand.OnPostDeserialise();

            // Back fill in unit demands
            if (unitDemand.sourcingEntity != null) {
                unitDemand.player.AddUnitDemand(unitDemand);
                if (unitDemand.sourcingEntity.type == EntityInfo.Type.BUILDING) {
                    (unitDemand.sourcingEntity as Building).AddUnitDemand(unitDemand);
                }
                MarkUnitDemand(unitDemand, unitDemand.checkTick);
            }
        }

        // Each restored timestamp is linked to its building's active need, through the item
        // dictionary when itemTypeId is set and through the category dictionary otherwise. The
        // indexer read throws if the key is absent, so the buildings' earlier hooks must already
        // have filled activeNeedsData for that item or category.
        foreach (var kvp in buildingActiveNeedsTimestamps)
        {
            i = 0;
            count = kvp.Value.Count;
            for (; i < count; i++)
            {
                kvp.Value[i].OnPostDeserialise();
                if (kvp.Value[i].itemTypeId != ItemID._NONE)
                {
                    kvp.Value[i].building.activeNeedsData.activeNeedItemDict[kvp.Value[i].itemTypeId].timestamp = kvp.Value[i];
                }
                else
                {
                    kvp.Value[i].building.activeNeedsData.activeNeedCategoryDict[kvp.Value[i].category].timestamp = kvp.Value[i];
                }
            }
        }

        // The player manager's main hook runs only after every entity's main hook and before the
        // stage-2 passes.
        this.playerManager.OnPostDeserialise();

        #region OnPostDeserialise1

        // Stage 2 for buildings and trains runs only once every entity has had its main hook.
        i = 0;
        count = allLoadedBuildings.Count;
        for (; i < count; i++)
        {
            allLoadedBuildings[i].OnPostDeserialise2();
        }
        
        i = 0;
        count = trains.Count;
        for (; i < count; i++)
        {
            trains[i].OnPostDeserialise2();
        }

        // Player action timestamps are restored before playerManager.OnTempFixTimestamps runs, and
        // entity action timestamps after it.
        foreach (var kvp in playerActionTimestampDict)
        {
            i = 0;
            count = kvp.Value.Count;
            for (; i < count; i++)
            {
                kvp.Value[i].OnPostDeserialise();
            }
        }

        playerManager.OnTempFixTimestamps();

        foreach (var kvp in entityActionTimestampDict)
        {
            i = 0;
            count = kvp.Value.Count;
            for (; i < count; i++)
            {
                kvp.Value[i].OnPostDeserialise();
            }
        }

        #endregion

        // Uids saved in ppDirtyEntitiesUIds are turned back into entities and appended to
        // dirtyEntities in their saved order. A uid that resolves to null is logged and skipped.
        count = ppDirtyEntitiesUIds.Length;
        for (i = 0; i < count; i++)
        {
            entity = GetEntityByUId<Entity>(ppDirtyEntitiesUIds[i]);
            if (entity != null)
            {
                dirtyEntities.AddLast(entity);
            }
            else
            {
                Debug.LogError("NULL DIRTY ENTITY - uid:" + ppDirtyEntitiesUIds[i]);
            }
        }

        // Scenario, terrain, victory and tutorial data exist only in some saves, so each of these
        // hooks runs only when its object is not null.
        if (editorCurrentScenarioGame != null)
        {
            editorCurrentScenarioGame.scenarioData.OnPostDeserialise();
        }

        // v1.930 - territory removal/addition events for scenario save version 2.1 or more recent
        if (scenarioTerrainData != null)
        {
            scenarioTerrainData.OnPostDeserialise();
        }

        // v1.962
        if (victoryData != null)
        {
            victoryData.OnPostDeserialise();
        }

        // v1.989
        if (tutorialManager2 != null)
        {
            tutorialManager2.OnPostDeserialise(scenarioData.scenarioId);
        }

        // Outside production builds, the full list of processed commands is logged at load time.
        if (ResourceSingleton<ProjectRomeSettings>.Instance.buildType != ProjectRomeSettings.BuildType.Production)
        {
            Debug.LogFormat("#LOAD# ----processedUserCommands: {0}", processedUserCommands.PrintList());
        }

        // Once everything else has been restored, every small and every large runestone that
        // exists clears the entities overlapping it.
        if (TryGetFlorasById(FloraID.Small_Runestone, out var smallRuneStones))
        {
            foreach (var flora in smallRuneStones)
            {
                (flora as Runestone).ClearOverlappingEntities();
            }
        }

        if (TryGetFlorasById(FloraID.Large_Runestone, out var largeRunestones))
        {
            foreach (var flora in largeRunestones)
            {
                (flora as Runestone).ClearOverlappingEntities();
            }
        }

        // Forces a full garbage collection after load, wrapped in a profiler sample so its cost
        // shows up under that label.
        Profiler.BeginSample("#MEMORY# Load - GC.Collect");
        System.GC.Collect();
        Profiler.EndSample();

    }

    /// <summary>
    /// In networked games vSync is switched off and its previous count is stored in CoreManager. In
    /// local games -1 is stored instead.
    /// </summary>
    public void OnStartGame()
    {
        if (networkMode == NetworkMode.NETWORKED)
        {
            GameNetworkManager.instance.OnStartGame();
            CoreManager.instance.prevVSyncCount = UnityEngine.QualitySettings.vSyncCount;
            UnityEngine.QualitySettings.vSyncCount = 0;
        }
        else
        {
            CoreManager.instance.prevVSyncCount = -1;
        }

        this.playerManager.OnStartGame();

        // when loading game, registered data mismatch, and has no tracked bug reported after creation bundle version...being flagged, display alert to user (only in single player)
        if (hasRegisteredMismatch && creationBundleVersion >= 1464 && networkMode == NetworkMode.LOCAL)
        {
            WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
            {
                message = "A small data mismatch has been detected between the save game and the loaded game. This won't affect the gameplay but if could affect replays.\n\nPlease generate a bug report and send it mirorix on Discord or at dev@mirorix.example - thanks!"
            });
        }
    }

    /// <summary>
    /// Drops every queued command whose tick is later than gameTick and keeps the commands at the
    /// current tick. For example, at gameTick 500 the entries at 500 stay and those at 501 and
    /// later go. Keys are collected first, because a Dictionary cannot be modified while it is
    /// being enumerated. Playback then returns to DEFAULT and listeners are told.
    /// </summary>
    public void CancelReplay()
    {
        //Cancel future timetsamps
        var removeTicks = new List<int>();
        foreach (var kvp in allUserCommandsTimestampDict)
        {
            if (kvp.Key > gameTick) removeTicks.Add(kvp.Key);
        }

        var i = removeTicks.Count;
        while (i-- > 0)
        {
            allUserCommandsTimestampDict.Remove(removeTicks[i]);
        }

        playbackMode = PlaybackMode.DEFAULT;
        OnPlaybackModeChanged();
    }

    private void OnPlaybackModeChanged()
    {
        // Passes the new mode to every subscriber, and does nothing when there are none.
        onPlaybackModeChanged?.Invoke(playbackMode);
    }

    /// <summary>
    /// Read by ProcessUserCommand during replay to decide whether the camera centres on each
    /// command's focus layer.
    /// </summary>
    public void SetReplayFollow(bool isOn)
    {
        isReplayFollow = isOn;
    }

    #endregion

    #region user commands

    public void RegisterUserCommand(UserCommand userCommand)
    {
        // The uid is one more than the previous counter value. For example, a counter of 41 gives
        // the command uid 42.
        currentUserCommandUId++;
        userCommand.uid = currentUserCommandUId;
    }

    public void RecordUserCommand(UserCommand userCommand, Player player)
    {
        // Commands from a player who is not Active, and every command during REPLAY, are dropped
        // without being stamped, sent or processed.
        if (player != null && player.gameplayState != Player.GameplayState.Active) return;

        if (playbackMode == PlaybackMode.REPLAY) return;

        // Stamped with the current gameTick. A null player gets playerId 253.
        userCommand.timestamp = gameTick;
        userCommand.playerId = (player != null) ? player.gameId : (byte)253;

        // With a live connection and more than one real player, the command goes to the network
        // manager, but only while the game is not paused. Otherwise it is numbered and processed
        // at once.
        if (networkMode == NetworkMode.NETWORKED && GameNetworkManager.instance.IsConnected() && GameNetworkManager.instance.realPlayerCount > 1)
        {
            if (!CoreManager.instance.IsPaused())
            {
                // Only the local player's own commands are prepared before sending.
                // ProcessUserCommand unprepares them again on the same networked path.
                if (player != null && player.IsMe())
                {
                    userCommand.Prepare();
                }
                GameNetworkManager.instance.RecordUserCommand(userCommand);
            }
        }
        else
        {
            RegisterUserCommand(userCommand);
            ProcessUserCommand(userCommand);
        }
    }

    //Multiplayer specific
    public void RegisterTargetMultiplayerTick(int tick)
    {
        // Stores the target tick that GetMPMaxTick returns.
        mpMaxTick = tick;
    }

    public void StartMultiplayerGame()
    {
        // The first target is 60 times the game speed. For example, a speed of 2 gives tick 120.
        mpMaxTick = 60 * CoreManager.instance.GetGameSpeed();
    }

    public void RegisterFutureMultiplayerUserCommand(int userCommandUId, int userCommandTick)
    {
        Debug.LogFormat("RegisterFutureMultiplayerUserCommand - mpFutureUserCommandTimestampDict: {0}", mpFutureUserCommandTimestampDict.Count);

        // A repeated uid is logged and then overwritten with the new tick.
        if (mpFutureUserCommandTimestampDict.ContainsKey(userCommandUId))
        {
            Debug.LogError("Warning, already had timestamp for: " + userCommandUId);
        }
        mpFutureUserCommandTimestampDict[userCommandUId] = userCommandTick;
        // The earliest-tick marker only moves down here, and only when there is more than one real
        // player.
        if (userCommandTick < mpNextFutureUserCommandTick && GameNetworkManager.instance.realPlayerCount > 1)
        {
            mpNextFutureUserCommandTick = userCommandTick;
        }

        Debug.LogFormat("userCommandTick: {0}, mpNextFutureUserCommandTick: {1}", userCommandTick, mpNextFutureUserCommandTick);
    }

    public int GetMPMaxTick()
    {
        return mpMaxTick;
    }

    public int GetMPNextFutureUserCommandTick()
    {
        return mpNextFutureUserCommandTick;
    }

    public void CancelMultiplayerUserCommand(int userCommandUId)
    {
        // An unknown uid leaves both the dictionary and the marker unchanged. The recompute has to
        // skip the cancelled uid, because that entry is removed only afterwards. For example, with
        // A at 100 and B at 140 and the marker at 100, cancelling A sets the marker to 140.
        if (mpFutureUserCommandTimestampDict.TryGetValue(userCommandUId, out var userCommandTick))
        {
            // When the cancelled command held the earliest tick, the marker is recomputed from
            // the remaining entries. With none left it becomes Int32.MaxValue.
            if (userCommandTick == mpNextFutureUserCommandTick)
            {
                mpNextFutureUserCommandTick = Int32.MaxValue;
                foreach (var kvp in mpFutureUserCommandTimestampDict)
                {
                    if (kvp.Key != userCommandUId && kvp.Value < mpNextFutureUserCommandTick)
                    {
                        mpNextFutureUserCommandTick = kvp.Value;
                    }
                }
            }
            mpFutureUserCommandTimestampDict.Remove(userCommandUId);
        }
    }

    public void QueueMultiplayerUserCommand(UserCommand userCommand)
    {
        // The command's own pending entry is removed first, so the recompute only sees the entries
        // still waiting.
        mpFutureUserCommandTimestampDict.Remove(userCommand.uid);
        // The marker is rebuilt whenever this command's tick is at or before it. For example, with
        // B pending at 140 and the marker at 100, queuing a command at 100 moves the marker to
        // 140, or to Int32.MaxValue when nothing is pending.
        if (userCommand.timestamp <= mpNextFutureUserCommandTick)
        {
            mpNextFutureUserCommandTick = Int32.MaxValue;
            foreach (var kvp in mpFutureUserCommandTimestampDict)
            {
                if (kvp.Value < mpNextFutureUserCommandTick)
                {
                    mpNextFutureUserCommandTick = kvp.Value;
                }
            }
        }

        // Commands are grouped by tick, and several commands at one tick keep their arrival order
        // within the list.
        if (allUserCommandsTimestampDict.TryGetValue(userCommand.timestamp, out var userCommandTickList))
        {
            userCommandTickList.Add(userCommand);
        }
        else
        {
            allUserCommandsTimestampDict.Add(userCommand.timestamp, new List<UserCommand>()
            {
                userCommand
            });
        }
    }

    private bool ProcessUserCommand(UserCommand userCommand)
    {
        // Pairs with the Prepare call in RecordUserCommand, applied only to commands whose
        // playerId is the local player's.
        if (networkMode == NetworkMode.NETWORKED && GameNetworkManager.instance.realPlayerCount > 1 && userCommand.playerId == Player.me.gameId)
        {
            userCommand.Unprepare();
        }

        // Added before Process runs and removed again if Process returns false, so after the call
        // the list holds only the commands that succeeded.
        processedUserCommands.Add(userCommand);
        if (userCommand.Process())
        {
            // A LoadGameUserCommand is kept in processedUserCommands but stays out of the
            // since-load and autosave lists.
            if (!(userCommand is LoadGameUserCommand))
            {
                sinceLastLoadProcessedUserCommands.Add(userCommand);

                // when we want to clear the autosave user commands
                if (doesNeedToClearAutosaveCommands)
                {
                    // The flag is used up by the next successful command, which becomes the first
                    // entry of the freshly cleared list.
                    sinceLastAutoSaveProcessedUserCommands.Clear();
                    doesNeedToClearAutosaveCommands = false;
                }

                sinceLastAutoSaveProcessedUserCommands.Add(userCommand);

                // A pending clear tick trims this list of commands stamped before that tick,
                // walking backwards so that RemoveAt keeps the remaining indices valid, and then
                // resets to -1. For example, a clear tick of 1000 drops a command at 999 and keeps
                // one at 1000.
                if (clearOldestAutoSaveCommandTick > -1)
                {
                    var i = sinceOldestAutoSaveProcessedUserCommands.Count;
                    while (i-- > 0)
                    {
                        if (sinceOldestAutoSaveProcessedUserCommands[i].timestamp < clearOldestAutoSaveCommandTick)
                        {
                            sinceOldestAutoSaveProcessedUserCommands.RemoveAt(i);
                        }
                    }
                    clearOldestAutoSaveCommandTick = -1;
                }
                sinceOldestAutoSaveProcessedUserCommands.Add(userCommand);
            }

            // In replay, each command runs its replay step. With follow turned on, the camera
            // centres on the ground location of the command's focus layer, and a command with no
            // focus layer leaves the camera where it is.
            if (playbackMode == PlaybackMode.REPLAY)
            {
                    if (userCommand is LoadGameUserCommand)
                    {
                        Debug.Log("#REPLAY# - userCommand:" + userCommand);
                    }

                    userCommand.ProcessReplay();

                    if (isReplayFollow)
                    {
                        var layer = userCommand.GetFocusLayer();
                        if (layer != null)
                        {
                            CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(layer), 0.35f);
                        }
                    }
            }

            // Runs last, after the list bookkeeping and the replay handling.
            userCommand.OnProcessed();

            return true;
        }
        else
        {
            processedUserCommands.Remove(userCommand);
            Debug.LogFormat("ERROR: Command failed: {0}", userCommand);
        }
        return false;
    }

    #endregion

    #region water content
    public WaterContent CreateWaterContent(WaterContentID waterContentTypeId, FloorTileLayer floorTileLayer)
    {
        return CreateWaterContent(waterContentTypeId, floorTileLayer, FloorIntVector2.DEFAULT_ROTATION);
    }

    /// <summary>
    /// Looks up the tile at each of the info's base offsets from the anchor coord, takes its top
    /// water layer and marks it for a FLOOR refresh. Offsets whose tile lookup returns null are
    /// skipped. The collected layers go to OnCreation, and the water content is added to the list
    /// afterwards.
    /// </summary>
    public WaterContent CreateWaterContent(WaterContentID waterContentTypeId, FloorTileLayer floorTileLayer, FloorIntVector2 rotation)
    {
        var waterContent = CreateEntity<WaterContent>((byte)waterContentTypeId);

        var coord = floorTileLayer.coord;

        var floorTileLayers = new List<FloorTileLayer>();
        var waterContentInfo = waterContent.GetInfo<WaterContentInfo>();
        for (int i = 0, count = waterContentInfo.baseOffsets.Count; i < count; i++)
        {
            var incrCoord = waterContentInfo.baseOffsets[i].coord;
            var floorTile = floorData.GetFloorTile(coord + incrCoord);
            if (floorTile != null)
            {
                var floorTileLayer2 = floorTile.GetTopWaterLayer();
                floorTileLayers.Add(floorTileLayer2);
                floorTileLayer2.OnChanged(FloorTileLayerRender.RefreshTypes.FLOOR);
            }
        }
        waterContent.OnCreation(floorTileLayer, floorTileLayers, rotation);
        waterContents.Add(waterContent);
        return waterContent;
    }

    public void DestroyWaterContent(WaterContent waterContent)
    {
        // The entity leaves the list before the shared destruction handler runs.
        waterContents.Remove(waterContent);
        OnEntityDestroyed(waterContent);
    }

    public int GetFishCount()
    {
        // Counts every water content entity, since the list is not filtered by type.
        return this.waterContents.Count;
    }

    public List<WaterContent> GetAllWaterContents()
    {
        // Returns the game's own list rather than a copy, so changes made by a caller affect the
        // game state.
        return this.waterContents;
    }
    #endregion

    #region flag
    public Flag CreateFlag(FloorTileLayer floorTileLayer, Player player, bool isDummy = false)
    {
        // A flag is created only when the layer has none. In both cases the return value is read
        // from floorTileLayer.flag, not from the local variable.
        if (floorTileLayer.flag == null)
        {
            Flag flag = null;
            if (isDummy)
            {
                // Dummy flags come from CreateDummyEntity and are set to PLACEHOLDER before
                // OnCreation runs.
                flag = CreateDummyEntity<Flag>(0);
                flag.state = Flag.State.PLACEHOLDER;
            }
            else
            {
                flag = CreateEntity<Flag>(0);
            }
            flag.OnCreation(player, floorTileLayer);

            flags.Add(flag);
        }
        return floorTileLayer.flag;
    }

    public bool DestroyFlag(Flag flag)
    {
        flags.Remove(flag);
        OnEntityDestroyed(flag);
        // Always returns true.
        return true;
    }

    /// <summary>
    /// The checks run in order and the first failure decides the result. Some failures leave
    /// validityResult.type untouched, so the caller sees whatever value it already held.
    /// </summary>
    public bool IsValidFlagPosition(Player player, FloorTileLayer floorTileLayer, ref ValidityResult validityResult)
    {
        if (floorTileLayer.parentTile.owner != player)
        {
            validityResult.type = ValidityResultType.Outside_Territory;
            return false;
        }

        // An occupied layer passes only when its occupier is a flag. Any other occupier fails at
        // this point.
        if (floorTileLayer.IsOccupied())
        {
            if (floorTileLayer.occupier.type == EntityInfo.Type.FLAG) // I assume you can build a new flag at an existing flag's position
            {
                return true;
            }

            // no ValidityResult assigned, to not cause an error window from hovering over a rotateable building
            return false;
        }

        if (floorTileLayer.IsPreparedOccupied())
        {
            return false;
        }

        if (floorTileLayer.type != FloorTileLayer.Type.LAND && floorTileLayer.type != FloorTileLayer.Type.ROAD_BRIDGE)
        {
            validityResult.type = ValidityResultType.Incorrect_Land_Type;
            return false;
        }

        // A layer without enough headroom for units fails without setting a result type.
        if (floorTileLayer.upperHeightLeeway < FloorData.unitHeightLeewayNeeded)
        {
            return false;
        }
        if (floorTileLayer.IsBelowWater())
        {
            validityResult.type = ValidityResultType.Below_Water;
            return false;
        }
        if (floorTileLayer.maxSlope > FloorData.maxPathSlope)
        {
            validityResult.type = ValidityResultType.Too_Steep;
            return false;
        }
        if (floorTileLayer.occupier != null && floorTileLayer.occupier.type != EntityInfo.Type.FLAG)
        {
            validityResult.type = ValidityResultType.Tile_Occupied;
            validityResult.coord = floorTileLayer.coord;
            validityResult.entityUId = floorTileLayer.occupier.uid;
            return false;
        }
        return true;
    }
    #endregion

    #region animals

    public Animal CreateAnimal(AnimalID animalId, FloorTileLayer layer, Building ownerBuilding, Structure parentStructure)
    {
        // Uses OnCustomCreation, passing the owning building and the parent structure, before the
        // animal is added to the list.
        var animal = CreateEntity<Animal>((byte)animalId);
        animal.OnCustomCreation(ownerBuilding, parentStructure, layer);
        animals.Add(animal);
        return animal;
    }

    public void DestroyAnimal(Animal animal)
    {
        animals.Remove(animal);
        OnEntityDestroyed(animal);
    }

    #endregion

    #region transport boats

    public TransportBoat CreateTestTransportBoat(Building port)
    {
        // Builds a Lugger at the port's main base layer with the port's rotation and owner. A
        // carrier unit is created on the same layer, parented to the boat and added as its worker,
        // and the boat is then sent to the port and docked at once.
        var transportBoat = (TransportBoat)CreateBoat(BoatID.Lugger, port.occupierData.mainBaseLayer, port.occupierData.rotation, port.ownerData.owner, Boat.State.UNDER_CONSTRUCTION);
        var carrierUnit = CreateUnit(UnitID.CARRIER, port.occupierData.mainBaseLayer, port.ownerData.owner, port, -1); 

        carrierUnit.SetParentEntity(transportBoat);
        transportBoat.AddWorkerUnit(carrierUnit);

        transportBoat.HeadToPort(port);
        transportBoat.DockAtPort();
        return transportBoat;
    }

    public Boat CreateBoat(BoatID boatId, FloorTileLayer layer, FloorIntVector2 direction, Player owner, Boat.State initialState = Boat.State.UNDER_CONSTRUCTION)
    {
        // The boat is added to boats only after OnCreation and the log line. The initial state
        // defaults to UNDER_CONSTRUCTION.
        var boat = CreateEntity<Boat>((byte)boatId);
        boat.OnCreation(owner, layer, direction, initialState);

        Debug.Log(ReusableData.FormatString<Boat>("CreateBoat() - boat:{0}", boat));

        boats.Add(boat);
        return boat;
    }

    public void DestroyBoat(Boat boat)
    {
        // The boat leaves the list before the shared destruction handler runs.
        boats.Remove(boat);
        OnEntityDestroyed(boat);
    }
    #endregion
}
