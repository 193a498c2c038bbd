/*
 * Part of Player that detaches transport connections from their endpoints, draws seeded random
 * numbers, pushes a colour change out to the player's entities, keeps per-tick debug logs, and
 * manages fixed coordinate overlays. The overlay entries live in fixedOverlayCoordDict. Each
 * change is mirrored to a GameUI overlay, and then the whole grid overlay is cleared and redrawn
 * from the dictionary. In non-release builds, PopulateDebugFloorTileLayerEntries takes a snapshot
 * of every floor tile layer. RunDebugFloorTileLayerLoadVerification later compares that snapshot
 * against the live floor data and collects the differences into mismatches.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class Player : ISerialisable
{
    /// <summary>
    /// Acts only when the connection was still in transportConnections. It unhooks the connection
    /// from the flags or buildings at its ends according to its type, then drops its uid lookup
    /// entry. A second call for the same connection only logs.
    /// </summary>
    public void DestroyTransportConnection(TransportConnection transportConnection, TransportConnectionRemovalSource removalSource)
    {
        if (transportConnections.Remove(transportConnection))
        {
            switch (transportConnection.type)
            {
                // A building-flag connection runs either flag to building or building to flag. A
                // null start flag selects the building-to-flag case. In that case the end flag is
                // null-checked but the start building is not.
                case TransportConnection.Type.BUILDING_FLAG:
                    {
                        Flag startFlag = transportConnection.GetStartFlag();

                        if (startFlag != null)
                        {
                            startFlag.RemoveOutgoingTransportConnection(transportConnection);
                            
                            transportConnection.GetEndBuilding().RemoveIncomingTransportConnection(transportConnection);
                        }
                        else
                        {
                            transportConnection.GetEndFlag()?.RemoveIncomingTransportConnection(transportConnection);
                            
                            transportConnection.GetStartBuilding().RemoveOutgoingTransportConnection(transportConnection);
                        }
                    }

                    break;
                case TransportConnection.Type.BUILDING:
                    {
                        // Either end of a building-to-building connection may be null; each end is
                        // detached only if present.
                        Building startBuilding = transportConnection.GetStartBuilding();
                        Building endBuilding = transportConnection.GetEndBuilding();
                        if (startBuilding != null)
                        {
                            startBuilding.RemoveOutgoingTransportConnection(transportConnection);
                        }
                        if (endBuilding != null)
                        {
                            endBuilding.RemoveIncomingTransportConnection(transportConnection);
                        }
                    }
                    break;
                case TransportConnection.Type.ROAD:
                    {
                        // A ROAD-typed connection is expected to be a RoadConnection; the as-cast
                        // result is used without a null check, while each end flag is optional.
                        RoadConnection roadConnection = transportConnection as RoadConnection;
                        Flag startFlag = roadConnection.GetStartFlag();
                        Flag endFlag = roadConnection.GetEndFlag();
                        if (startFlag != null)
                        {
                            startFlag.RemoveOutgoingTransportConnection(roadConnection);
                        }
                        if (endFlag != null)
                        {
                            endFlag.RemoveIncomingTransportConnection(roadConnection);
                        }
                    }
                    break;
                case TransportConnection.Type.SEA:
                    {
                        // Ports are optional, like road flags, but the cast result and, on
                        // building removal, its boat are used directly.
                        SeaConnection seaConnection = transportConnection as SeaConnection;
                        Building startPort = seaConnection.startPort;
                        Building endPort = seaConnection.endPort;
                        if (startPort != null)
                        {
                            startPort.RemoveOutgoingTransportConnection(seaConnection);
                        }
                        endPort?.RemoveIncomingTransportConnection(seaConnection);
                        // Only a removal by a building tells the boat. Other removal sources
                        // leave the boat alone; the boat here is never null-checked.
                        if (removalSource == TransportConnectionRemovalSource.BUILDING)
                        {
                            seaConnection.boat.OnSeaConnectionDestroyed(seaConnection);
                        }
                    }
                    break;
                case TransportConnection.Type.TRACK:
                    {
                        // Unlike the other types, both stations are dereferenced without checks,
                        // so a track connection must have both ends set when it is destroyed.
                        TrackConnection trackConnection = transportConnection as TrackConnection;
                        Building startStation = trackConnection.startStation;
                        Building endStation = trackConnection.endStation;
                        startStation.RemoveOutgoingTransportConnection(trackConnection);
                        endStation.RemoveIncomingTransportConnection(trackConnection);

                        // As with boats, the train is only notified when a building removed the
                        // track, and only if a train is assigned.
                        if (removalSource == TransportConnectionRemovalSource.BUILDING)
                        {
                            if (trackConnection.train != null)
                            {
                                trackConnection.train.OnTrackConnectionDestroyed(trackConnection);
                            }
                        }
                    }
                    break;
            }

            // Runs for every connection that was in the list, including any whose type matches
            // none of the cases above.
            transportConnectionUIdDict.Remove(transportConnection.uid);
        }
        else
        {
            // Reached when Remove returned false, meaning the connection was not in the list.
            Debug.Log($"---------transportConnection already destroyed!");
        }
    }

    /// <summary>
    /// Seeds xxHash with the caller's seed alone, unlike the overloads below, which mix in the
    /// player seed and the game tick.
    /// </summary>
    public int GetRandomRangeWithSeed(int min, int max, int seed)
    {
        xxHash.SetSeed(seed);
        return xxHash.Range(min, max);
    }

    /// <summary>
    /// The seed is player seed plus game tick plus additionalId. For example, seed 1000 at tick 50
    /// gives 1050. Two calls in the same tick with the same additionalId both reseed to 1050, so
    /// callers pass different additionalId values to tell draws within a tick apart.
    /// </summary>
    public int GetRandomRange(int min, int max, int additionalId = 0)
    {
        xxHash.SetSeed(seed + Game.instance.gameTick + additionalId);
        return xxHash.Range(min, max);
    }

    /// <summary>
    /// Float overload with the same seed mix as the int version above.
    /// </summary>
    public float GetRandomRange(float min, float max, int additionalId = 0)
    {
        xxHash.SetSeed(seed + Game.instance.gameTick + additionalId);
        return xxHash.Range(min, max);
    }
    
    /// <summary>
    /// Only sets the field; unlike ChangeColour it sends no entity events, raises no callback and
    /// does not touch the user's default colour.
    /// </summary>
    public void SetInitialColour(PlayerColourId initPlayerColourId)
    {
        colourId = initPlayerColourId;
    }

    /// <summary>
    /// Sets the colour, saves it as the default colour of the user held in me, and raises
    /// onColourChanged. It then queues a PlayerChangeColour event on every building, unit and flag,
    /// and with fog of war on, refreshes owner rendering along the territory edge.
    /// </summary>
    public void ChangeColour(PlayerColourId newPlayerColourId)
    {
        colourId = newPlayerColourId;
        
        ProjectRomeUser.me.ChangeDefaultColour(colourId);
        
        onColourChanged?.Invoke(colourId);

        // The event payload is the enum's integer value, computed once for all entities.
        int colourIdInt = (int)colourId;

        foreach (Building building in buildings)
        {
            building.AddEvent(EntityEvent.Type.PlayerChangeColour, colourIdInt);
        }

        foreach (Unit unit in units)
        {
            unit.AddEvent(EntityEvent.Type.PlayerChangeColour, colourIdInt);
        }

        foreach (Flag flag in flags)
        {
            flag.AddEvent(EntityEvent.Type.PlayerChangeColour, colourIdInt);
        }

        // Border tiles are re-rendered only when fog of war is ON; with any other setting this
        // loop is skipped.
        bool updateTileOwner = Game.instance.settings.fogOfWarSetting == GameSettingFogOfWar.ON;
        if (updateTileOwner)
        {
            List<FloorTileLayer> changedLayers = ReusableData.GetLayerList();

            foreach (FloorIntVector2 coord in ccOwnedTileCoords)
            {
                FloorTile floorTile = Game.instance.floorData.GetFloorTile(coord);

                // A tile counts as a border tile when any neighbour that exists is owned by
                // another player. Off-map neighbours return null and do not count, so inner tiles
                // are skipped.
                bool isBorderTile = false;
                //check if it is a border tile
                foreach (FloorIntVector2 hexCoord in FloorIntVector2.allDirections)
                {
                    FloorTile neighbour = Game.instance.floorData.GetFloorTile(coord + hexCoord);
                    if (neighbour != null && neighbour.owner != this)
                    {
                        isBorderTile = true;
                        break;
                    }
                }
                
                if (isBorderTile)
                {
                    // Every layer of a border tile is flagged for an OWNER refresh, not just the
                    // top one.
                    foreach(FloorTileLayer layer in floorTile.layers)
                        layer.OnChanged(FloorTileLayerRender.RefreshTypes.OWNER);
                }
            }
            
            ReusableData.Release(changedLayers);
        }
    }

    public void ChangeColonyName(string newColonyName)
    {
        colonyName = newColonyName;
    }

    /// <summary>
    /// False forces verificationNum to 1; true leaves the current value untouched.
    /// </summary>
    public void SetVerification(bool isVer)
    {
        if (!isVer)
            verificationNum = 1;
    }

    /// <summary>
    /// Stores the argument minus five, so a check of 12 is stored and later returned by
    /// GetVerification as 7.
    /// </summary>
    public void SetVerification(int check)
    {
        verificationNum = check - 5;
    }

    public int GetVerification()
    {
        return verificationNum;
    }
    
    /// <summary>
    /// Does nothing in Release builds. Messages are grouped per game tick in a set, so the same
    /// message logged twice in one tick is kept once. In DEFAULT playback the message is also
    /// recorded as a user command; in other playback modes it is only stored and optionally
    /// printed.
    /// </summary>
    public void AddCustomLog(string message)
    {
        if (ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Release)
            return;
        
        if (customLogs.ContainsKey(Game.instance.gameTick))
        {
            customLogs[Game.instance.gameTick].Add(message);
        }
        else
        {
            customLogs.Add(Game.instance.gameTick, new HashSet<string> { message });   
        }

        if (Game.instance.playbackMode == Game.PlaybackMode.DEFAULT)
        {
            Game.instance.RecordUserCommand(new DebugPlayerCustomLogCommand(message), this);

            if (ResourceSingleton<DevTools>.Instance.IsOutputCustomLogs())
            {
                Debug.Log($"[{Game.instance.gameTick}] {message}");
            }
        }
        else
        {
            if (ResourceSingleton<DevTools>.Instance.IsOutputCustomLogs())
            {
                Debug.Log($"[{Game.instance.gameTick}] {message}");
            }
        }
    }

    /// <summary>
    /// True only when that exact message was stored under that exact tick.
    /// </summary>
    public bool HasCustomLog(int gameTick, string message)
    {
        return customLogs.TryGetValue(gameTick, out HashSet<string> messages) && messages.Contains(message);
    }

    /// <summary>
    /// In GAME mode, refreshes the UI overlay and grid only when the changed layer's coordinate has
    /// a fixed overlay. In MAP_EDITOR mode, forwards the change to the open scenario's data if
    /// there is one. Other modes ignore it.
    /// </summary>
    public void OnFloorTileLayerHeightChanged(FloorTileLayer layer)
    {
        switch (Game.instance.mode)
        {
            case Game.Mode.GAME:

                if (fixedOverlayCoordDict.ContainsKey(layer.coord))
                {
                    GameUI.instance.RefreshCoordOverlay(layer.coord);
                    UpdateCoordGridOverlay();
                }

                break;
            
            case Game.Mode.MAP_EDITOR:
                
                Game.instance.editorCurrentScenarioGame?.scenarioData.OnFloorTileLayerHeightChanged(layer);
                
                break;
        }
    }

    /// <summary>
    /// Recreates a UI overlay for each stored entry, then rebuilds the grid overlay once from the
    /// whole dictionary.
    /// </summary>
    void LoadCoordOverlays()
    {
        foreach (var kvp in fixedOverlayCoordDict)
        {
            GameUI.instance.AddCoordOverlay(kvp.Value);
        }

        UpdateCoordGridOverlay(true);
    }
    
    /// <summary>
    /// With shift held, every entry and UI overlay is cleared and the method returns at once.
    /// Otherwise a click removes an existing entry or adds a new one.
    /// </summary>
    public void ToggleFixedCoordOverlayEntry(FloorIntVector2 coord, bool isShiftDown)
    {
        if (isShiftDown)
        {
            Debug.LogFormat($"try clear");
            fixedOverlayCoordDict.Clear();
            GameUI.instance.ClearCoordOverlays();
            return;
        }
        else if (fixedOverlayCoordDict.ContainsKey(coord))
        {
            RemoveFixedCoordGridOverlay(coord);
        }
        else
        {
            AddFixedCoordGridOverlay(coord);
        }

        UpdateCoordGridOverlay(true);
    }

    /// <summary>
    /// Advances the current display type with EnumUtil.Change. New entries take the current type.
    /// If the given layer's coordinate already has an entry, that entry takes the new type too and
    /// the grid is redrawn.
    /// </summary>
    public void ToggleFixedCoordOverlayDisplayType(FloorTileLayer layer)
    {
        currentFixedOverlayCoordEntryDisplayType = EnumUtil.Change(currentFixedOverlayCoordEntryDisplayType);

        if (layer != null && fixedOverlayCoordDict.TryGetValue(layer.coord, out PlayerFixedOverlayCoordEntry fixedEntry))
        {
            fixedEntry.displayType = currentFixedOverlayCoordEntryDisplayType;

            GameUI.instance.UpdateFixedCoordOverlay(fixedEntry);
            UpdateCoordGridOverlay();
        }
    }
    
    /// <summary>
    /// Same as the display-type toggle, but for the colour type.
    /// </summary>
    public void ToggleFixedCoordOverlayColourType(FloorTileLayer layer)
    {
        currentFixedOverlayCoordEntryColourType = EnumUtil.Change(currentFixedOverlayCoordEntryColourType);

        if (layer != null && fixedOverlayCoordDict.TryGetValue(layer.coord, out PlayerFixedOverlayCoordEntry fixedEntry))
        {
            fixedEntry.colourType = currentFixedOverlayCoordEntryColourType;

            GameUI.instance.UpdateFixedCoordOverlay(fixedEntry);
            UpdateCoordGridOverlay();
        }
    }

    /// <summary>
    /// An existing entry is rewritten and redrawn only when its display or colour type differs from
    /// the current ones. A new entry takes both current types and gets its own UI overlay.
    /// </summary>
    public void AddFixedCoordGridOverlay(FloorIntVector2 coord)
    {
        if (fixedOverlayCoordDict.TryGetValue(coord, out PlayerFixedOverlayCoordEntry fixedCoordEntry))
        {
            if (fixedCoordEntry.displayType != currentFixedOverlayCoordEntryDisplayType || fixedCoordEntry.colourType != currentFixedOverlayCoordEntryColourType)
            {
                fixedCoordEntry.displayType = currentFixedOverlayCoordEntryDisplayType;
                fixedCoordEntry.colourType  = currentFixedOverlayCoordEntryColourType;

                GameUI.instance.UpdateFixedCoordOverlay(fixedCoordEntry);
                UpdateCoordGridOverlay();
            }

            // else just do nth cos has no changes
        }
        else
        {
            PlayerFixedOverlayCoordEntry entry = new PlayerFixedOverlayCoordEntry
            {
                coord      = coord,
                displayType = currentFixedOverlayCoordEntryDisplayType,
                colourType  = currentFixedOverlayCoordEntryColourType
            };

            fixedOverlayCoordDict.Add(coord, entry);
            
            GameUI.instance.AddCoordOverlay(entry);
            UpdateCoordGridOverlay(true);
        }
    }

    /// <summary>
    /// The call is logged first, so it is logged even when the coordinate has no entry and nothing
    /// else happens.
    /// </summary>
    public void RemoveFixedCoordGridOverlay(FloorIntVector2 coord)
    {
        Debug.LogFormat("RemoveFixedCoordGridOverlay - coord: {0}", coord);
        
        if (!fixedOverlayCoordDict.ContainsKey(coord)) return;

        GameUI.instance.RemoveCoordOverlay(coord);
        fixedOverlayCoordDict.Remove(coord);

        UpdateCoordGridOverlay(true);
    }

    void ClearCoordGridOverlay()
    {
        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(coordOverlayGridId);
    }

    /// <summary>
    /// Clears the previous grid overlay by its stored id, copies all entries into the reused
    /// tempEntries list and draws one new overlay. Its id is kept so the next call can clear it.
    /// Clearing must come first because the old id is overwritten by the new draw.
    /// </summary>
    void UpdateCoordGridOverlay(bool isForce = false)
    {
        ClearCoordGridOverlay();
        
        tempEntries.Clear();
        foreach (var kvp in fixedOverlayCoordDict)
        {
            tempEntries.Add(kvp.Value);
        }

        coordOverlayGridId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.CoordOverlay, tempEntries, true, 3);
    }

    public void OnTradeTerminalItemSupplied(ItemID itemTypeId)
    {
        // TryGetValue leaves totalSupplied at 0 for an item type not yet seen, so the first supply
        // stores 1.
        tradeTerminalItemSuppliedDict.TryGetValue(itemTypeId, out int totalSupplied);
        tradeTerminalItemSuppliedDict[itemTypeId] = totalSupplied + 1;
        
        // Victory is rechecked on every single supplied item, only for the supply-task condition.
        Game.instance.victoryData.RecheckVictoryConditions(this, ScenarioVictoryID.Fulfil_Supply_Task);
        
        GameEventAggregator.Emit("meTradeTerminalResourceSupplied");
    }
    
    //save without depending on serialiser, just incase.
    public void PopulateDebugFloorTileLayerEntries()
    {
        // The list is cleared before the Release check, so Release builds end with an empty
        // snapshot instead of a stale one.
        debugFloorTileLayerEntries.Clear();
        
        //do nth for Release build
        if (ResourceSingleton<ProjectRomeSettings>.Instance.buildType == ProjectRomeSettings.BuildType.Release)
            return;
        
        // Walks every tile of the width by height grid and records one entry per layer, with its
        // heights, slopes, four upper and four lower height samples, and references to the layers
        // above and below and to its neighbours.
        FloorData floorData = Game.instance.floorData;
        int width = floorData.width;
        int height = floorData.height;
            
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                FloorTile floorTile = floorData.GetFloorTile(i, j);

                foreach (FloorTileLayer layer in floorTile.layers)
                {
                    PlayerDebugFloorTileLayerEntry entry = new PlayerDebugFloorTileLayerEntry
                    {
                        coord              = layer.coord,
                        type               = layer.type,
                        topHeight          = layer.topHeight,
                        lowHeight          = layer.lowHeight,
                        avgUpperHeight     = layer.avgUpperHeight,
                        heightOccupation   = layer.heightOccupation,
                        upperHeightLeeway  = layer.upperHeightLeeway,
                        lowerHeightLeeway  = layer.lowerHeightLeeway,
                        slopeWE            = layer.slopeWE,
                        slopeNS            = layer.slopeNS,
                        layerAboveRef      = layer.layerAbove?.GetRef(),
                        layerBelowRef      = layer.layerBelow?.GetRef()
                    };

                    // Copies into arrays that the entry must already hold with at least four
                    // slots; entry creation here does not allocate them.
                    for (int k = 0; k < 4; k++)
                    {
                        entry.upperHeightData[k] = layer.upperHeightData[k];
                        entry.lowerHeightData[k] = layer.lowerHeightData[k];
                    }

                    // A fresh list per entry, so entries never share neighbour lists.
                    entry.neighbourRefs = new List<FloorTileLayerRef>();
                    foreach (FloorTileLayer layerNeighbour in layer.GetNeighbours())
                    {
                        entry.neighbourRefs.Add(layerNeighbour.GetRef());
                    }

                    debugFloorTileLayerEntries.Add(entry);
                }
            }
        }
    }

    /// <summary>
    /// One difference found by the load verification. Missing has no live layer; the other types
    /// carry both the saved entry and the live layer.
    /// </summary>
    public class DebugFloorTileLayerLoadMismatch
    {
        public enum Type
        {
            Missing,
            HeightData,
            LayerAboveBelow,
            NeighbourCount,
            Neighbours
        }

        public Type type;
        public PlayerDebugFloorTileLayerEntry entry;
        public FloorTileLayer layer;
    }
    
    /// <summary>
    /// For each saved entry, checks are run in a fixed order: layer exists, height data, above and
    /// below refs, neighbour count, neighbour identities. The first failing check adds one mismatch
    /// and skips the rest. The exception is the last check, which adds one mismatch for each live
    /// neighbour not found among the saved refs.
    /// </summary>
    public void RunDebugFloorTileLayerLoadVerification()
    {
        mismatches.Clear();
        
        FloorData floorData = Game.instance.floorData;

        foreach (PlayerDebugFloorTileLayerEntry entry in debugFloorTileLayerEntries)
        {
            if (!floorData.GetFloorTile(entry.coord).TryGetLayer(entry.type, out FloorTileLayer layer))
            {
                mismatches.Add(new DebugFloorTileLayerLoadMismatch
                {
                    type  = DebugFloorTileLayerLoadMismatch.Type.Missing,
                    entry = entry
                });
                continue;
            }

            // Slopes are floats and compared with Mathf.Approximately; every other height value
            // must match exactly.
            if (entry.topHeight != layer.topHeight ||
                entry.lowHeight != layer.lowHeight ||
                entry.avgUpperHeight != layer.avgUpperHeight ||
                entry.heightOccupation != layer.heightOccupation ||
                entry.upperHeightLeeway != layer.upperHeightLeeway ||
                entry.lowerHeightLeeway != layer.lowerHeightLeeway ||
                !Mathf.Approximately(entry.slopeWE, layer.slopeWE) ||
                !Mathf.Approximately(entry.slopeNS, layer.slopeNS) ||
                entry.upperHeightData[0] != layer.upperHeightData[0] ||
                entry.upperHeightData[1] != layer.upperHeightData[1] ||
                entry.upperHeightData[2] != layer.upperHeightData[2] ||
                entry.upperHeightData[3] != layer.upperHeightData[3] ||
                entry.lowerHeightData[0] != layer.lowerHeightData[0] ||
                entry.lowerHeightData[1] != layer.lowerHeightData[1] ||
                entry.lowerHeightData[2] != layer.lowerHeightData[2] ||
                entry.lowerHeightData[3] != layer.lowerHeightData[3])
            {
                mismatches.Add(new DebugFloorTileLayerLoadMismatch
                {
                    type  = DebugFloorTileLayerLoadMismatch.Type.HeightData,
                    entry = entry,
                    layer = layer
                });
                continue;
            }

            if (entry.layerAboveRef != layer.layerAbove?.GetRef() ||
                entry.layerBelowRef != layer.layerBelow?.GetRef())
            {
                mismatches.Add(new DebugFloorTileLayerLoadMismatch
                {
                    type  = DebugFloorTileLayerLoadMismatch.Type.LayerAboveBelow,
                    entry = entry,
                    layer = layer
                });
                continue;
            }

            // Counts are compared first, so the identity check below only runs when both lists
            // have the same length.
            List<FloorTileLayer> layerNeighbours = layer.GetNeighbours();
            if (entry.neighbourRefs.Count != layerNeighbours.Count)
            {
                mismatches.Add(new DebugFloorTileLayerLoadMismatch
                {
                    type  = DebugFloorTileLayerLoadMismatch.Type.NeighbourCount,
                    entry = entry,
                    layer = layer
                });
                continue;
            }

            foreach (FloorTileLayer layerNeighbour in layerNeighbours)
            {
                // A saved neighbour matches on both coordinate and layer id.
                if (!entry.neighbourRefs.Exists(_ref => _ref.coord == layerNeighbour.coord && _ref.layerId == layerNeighbour.id))
                {
                    mismatches.Add(new DebugFloorTileLayerLoadMismatch
                    {
                        type  = DebugFloorTileLayerLoadMismatch.Type.Neighbours,
                        entry = entry,
                        layer = layer
                    });
                }
            }
        }
        
        // Logs the total count but details only the first mismatch.
        Debug.LogFormat("Player[{0}] MISMATCH CHECK: {1}", name, mismatches.Count);
        if (mismatches.Count > 0)
        {
            Debug.LogFormat("MISMATCH 0");
            Debug.LogFormat("MISMATCH -type: {0}", mismatches[0].type);
            Debug.LogFormat("MISMATCH -layer: {0}", mismatches[0].entry);
            Debug.LogFormat("MISMATCH -layer: {0}", mismatches[0].layer);
        }
    }

    /// <summary>
    /// For example, gameId 2 with name North gives "P[2] North".
    /// </summary>
    public override string ToString()
    {
        return ReusableData.FormatString("P[{0}] {1}", gameId, name);
    }

    /// <summary>
    /// Logs the difference since the previous mark and advances prevOffset. For example, prev 100
    /// and new 340 logs 240 and leaves prevOffset at 340, so successive calls report the size of
    /// each section.
    /// </summary>
    void RecordSerialiseTimestamp(string label, ref int prevOffset, int newOffset)
    {
        Debug.Log("Player.Serialise() - " + label + ": " + (newOffset - prevOffset));
        prevOffset = newOffset;
    }
}
