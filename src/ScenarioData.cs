/*
 * Holds the editable setup of a scenario: its players and teams, victory conditions and medal time
 * boundaries per difficulty, starting items, feature toggles, time limit, and the fixed coordinate
 * overlays marked on the map. Editor actions change these collections and raise onPlayersChanged
 * or onTeamsChanged so listeners can refresh. Overlay edits set isGridDirty, and CustomUpdate
 * redraws the grid overlay once on its next call, while UI overlay updates go out at once.
 * Serialise writes every field in one fixed order; Deserialise reads that order behind version
 * checks, and OnPostDeserialise then recreates player start markers.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioData : ISerialisable {
    public ScenarioID scenarioId = ScenarioID._WORK_IN_PROGRESS;
    public List<ScenarioPlayer> players = new List<ScenarioPlayer>();

    /// <summary>
    /// Raised with the player that was added, retyped or removed, or with null after ClearPlayers.
    /// </summary>
    public event System.Action<ScenarioPlayer> onPlayersChanged;

    public ScenarioDifficulty difficulty;
    /// <summary>
    /// Victory conditions per difficulty; GetVictoryConditions falls back to the first of
    /// victoryConditionGroups for a difficulty with no entry.
    /// </summary>
    public Dictionary<ScenarioDifficulty, List<ScenarioVictoryConditionInfo>> victoryConditionsDict = new Dictionary<ScenarioDifficulty, List<ScenarioVictoryConditionInfo>>(ScenarioDifficultyComparer.instance);
    /// <summary>
    /// AddStartingItemStack keeps at most one stack per item type and caps the total quantity over
    /// all stacks at 36.
    /// </summary>
    public List<ItemStack> zzz_startingItemStacks = new List<ItemStack>();
    /// <summary>
    /// Per difficulty, the tick boundary of each medal; GetVictoryMedalType awards a medal only
    /// when the elapsed ticks are below its boundary.
    /// </summary>
    public Dictionary<ScenarioDifficulty, Dictionary<VictoryMedalType, int>> victoryMedalTimeBoundariesDict = new Dictionary<ScenarioDifficulty, Dictionary<VictoryMedalType, int>>(ScenarioDifficultyComparer.instance);
    public bool isTerritoryEnabled = true;
    public bool isMarketEnabled;
    public bool isFogOfWarEnabled = true;
    public List<string> requiredModIds = new List<string>();

    /// <summary>
    /// One entry per floor coordinate; every add, change or removal also sets isGridDirty so the
    /// grid overlay is redrawn.
    /// </summary>
    public Dictionary<FloorIntVector2, PlayerFixedOverlayCoordEntry> fixedOverlayCoordDict = new Dictionary<FloorIntVector2, PlayerFixedOverlayCoordEntry>(FloorIntVector2IDComparer.instance);
    /// <summary>
    /// Display and colour types given to entries added from now on; the Toggle methods advance
    /// them.
    /// </summary>
    public PlayerFixedOverlayCoordEntry.DisplayType currentFixedOverlayCoordEntryDisplayType;
    public PlayerFixedOverlayCoordEntry.ColourType currentFixedOverlayCoordEntryColourType;
    public List<ScenarioTeam> teams = new List<ScenarioTeam>();

    /// <summary>
    /// Raised with the team that was added or removed, or whose player list changed.
    /// </summary>
    public event System.Action<ScenarioTeam> onTeamsChanged;

    public bool isDLC1Enabled;
    public MarketOverrideInfo marketOverrideInfo = new MarketOverrideInfo();
    public int timeLimitInMonths; // 0 = No time limit
    public List<ScenarioVictoryConditionGroup> victoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
    public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>(); // This victory condition group takes priority over victoryConditionGroups
    public bool isDesignedForMultiplayer;
    /// <summary>
    /// Id returned by the last DrawOverlay call, used to clear that overlay before the next draw.
    /// </summary>
    private int coordOverlayGridId;
    /// <summary>
    /// Cleared and refilled on each redraw, so one list is reused across calls.
    /// </summary>
    private List<PlayerFixedOverlayCoordEntry> tempEntries = new List<PlayerFixedOverlayCoordEntry>();
    /// <summary>
    /// Set by overlay edits and cleared by CustomUpdate after it redraws.
    /// </summary>
    private bool isGridDirty;

    public void OnCreation() { }

    /// <summary>
    /// Runs after Deserialise: each player recreates its start marker from its stored layer
    /// reference, then each team gets its own post-deserialise step. Both loops walk from the end
    /// of their list.
    /// </summary>
    public void OnPostDeserialise() {
        var playerCount = players.Count;
        while (playerCount-- > 0) {
            players[playerCount].OnPostDeserialise();
        }

        playerCount = teams.Count;
        while (playerCount-- > 0) {
            teams[playerCount].OnPostDeserialise();
        }
    }

    /// <summary>
    /// Numbers the new player by list position: with two players already present it becomes "Player
    /// 3" with colourId 2 and isPlayer false. Only the first player added to an empty list gets
    /// isPlayer true.
    /// </summary>
    public void AddPlayer() {
        var scenarioPlayerNumber = players.Count + 1;
        var scenarioPlayer = new ScenarioPlayer { name = "Player " + scenarioPlayerNumber, colourId = (PlayerColourId)players.Count };
        // By default make the first player a player. A scenario may not have any players.
        scenarioPlayer.isPlayer = players.Count == 0;

        players.Add(scenarioPlayer);
        // This only ever switches territory on; dropping back to one player leaves the flag as it
        // was.
        if (players.Count > 1) {
            // PVP territory should be enabled by default as soon as there are more than 1 player.
            isTerritoryEnabled = true;
        }

        onPlayersChanged?.Invoke(scenarioPlayer);
    }

    /// <summary>
    /// In a scenario not designed for multiplayer every player's isPlayer is cleared first, so
    /// afterwards at most one player, the given one when isPlayer is true, has it set. In
    /// multiplayer scenarios only the given player changes.
    /// </summary>
    public void SetPlayerType(ScenarioPlayer scenarioPlayer, bool isPlayer) {
        if (!isDesignedForMultiplayer) {
            // Only 1 player/nonplayer type at a time
            foreach (var otherScenarioPlayer in players) {
                otherScenarioPlayer.isPlayer = false;
            }
        }


        scenarioPlayer.isPlayer = isPlayer;

        onPlayersChanged?.Invoke(scenarioPlayer);
    }

    /// <summary>
    /// Renumbers all players from their list index so names and colours stay consecutive after a
    /// removal: removing the first of three makes the others "Player 1" with colour 0 and "Player
    /// 2" with colour 1. Each existing start marker is given a ScenarioStartMarkerPropertyChange
    /// event after its player changes.
    /// </summary>
    private void RefreshPlayerNamesAndColours() {
        for (var i = 0; i < players.Count; i++) {
            var scenarioPlayerNumber = i + 1;
            players[i].name = "Player " + scenarioPlayerNumber;
            players[i].colourId = (PlayerColourId)i;

            var startMarker = players[i].GetStartMarker();
            startMarker?.AddEvent(EntityEvent.Type.ScenarioStartMarkerPropertyChange, 0);
        }
    }

    /// <summary>
    /// Destroys the player's start marker before removing it, then renumbers the rest; the event
    /// gets the removed player.
    /// </summary>
    public void RemovePlayer(ScenarioPlayer player) {
        player.OnDestroy();
        players.Remove(player);
        RefreshPlayerNamesAndColours();
        onPlayersChanged?.Invoke(player);
    }

    /// <summary>
    /// Destroys each player's start marker before clearing the list; listeners get null because no
    /// single player is involved.
    /// </summary>
    public void ClearPlayers() {
        var playerCount = players.Count;
        while (playerCount-- > 0) {
            players[playerCount].OnDestroy();
        }

        players.Clear();
        onPlayersChanged?.Invoke(null);
    }

    /// <summary>
    /// The team is appended before AddTeamPlayer runs because that method takes the player colour
    /// from the team's list index, which would be -1 for a team not yet in the list. Listeners see
    /// onTeamsChanged twice: once from AddTeamPlayer and once here.
    /// </summary>
    public void AddTeam() {
        var team = new ScenarioTeam();
        teams.Add(team);
        AddTeamPlayer(team);
        onTeamsChanged?.Invoke(team);
    }

    /// <summary>
    /// Destroys the start markers of all the team's players and empties its player list before
    /// removing the team itself.
    /// </summary>
    public void RemoveTeam(ScenarioTeam doomedTeam) {
        var playerCount = doomedTeam.players.Count;
        while (playerCount-- > 0) {
            doomedTeam.players[playerCount].OnDestroy();
        }

        doomedTeam.players.Clear();
        teams.Remove(doomedTeam);
        onTeamsChanged?.Invoke(doomedTeam);
    }

    /// <summary>
    /// Every player in a team shares the team's index as colourId, while names count within the
    /// team: the third player added to the team at index 1 is "Player 3" with colourId 1.
    /// </summary>
    public void AddTeamPlayer(ScenarioTeam scenarioTeam) {
        var playerNumber = scenarioTeam.players.Count + 1;
        scenarioTeam.players.Add(new ScenarioPlayer { colourId = (PlayerColourId)teams.IndexOf(scenarioTeam), name = "Player " + playerNumber });

        onTeamsChanged?.Invoke(scenarioTeam);
    }

    /// <summary>
    /// Destroys the player's start marker, then drops the player from the team.
    /// </summary>
    public void RemoveTeamPlayer(ScenarioTeam scenarioTeam, ScenarioPlayer scenarioPlayer) {
        scenarioPlayer.OnDestroy();
        scenarioTeam.players.Remove(scenarioPlayer);
        onTeamsChanged?.Invoke(scenarioTeam);
    }

    /// <summary>
    /// True with more than one team or more than one entry in players; the teams' own player lists
    /// are not counted.
    /// </summary>
    public bool IsMilitary() {
        return teams.Count > 1 || players.Count > 1;
    }

    /// <summary>
    /// Returns the stored list itself, so callers that change it change the scenario. With no entry
    /// for the difficulty it returns a new copy of the first group's infos, or a new empty list
    /// when there are no groups.
    /// </summary>
    public List<ScenarioVictoryConditionInfo> GetVictoryConditions(ScenarioDifficulty difficulty) {
        if (victoryConditionsDict.TryGetValue(difficulty, out var conditions)) {
            return conditions;
        }
        else if (victoryConditionGroups != null && victoryConditionGroups.Count > 0) {
            return new List<ScenarioVictoryConditionInfo>(victoryConditionGroups[0].victoryConditionInfos);
        }

        return new List<ScenarioVictoryConditionInfo>();
    }

    /// <summary>
    /// Creates the difficulty's list on first use. A Cash_Money_Balance condition also switches the
    /// market on; removing it later does not switch it off.
    /// </summary>
    public void AddVictoryCondition(ScenarioDifficulty difficulty, ScenarioVictoryConditionInfo victoryConditionInfo) {
        if (victoryConditionsDict.TryGetValue(difficulty, out var conditions)) {
            conditions.Add(victoryConditionInfo);
        }
        else {
            victoryConditionsDict.Add(difficulty, new List<ScenarioVictoryConditionInfo> { victoryConditionInfo });
        }

        if (victoryConditionInfo.typeId == ScenarioVictoryID.Cash_Money_Balance) {
            isMarketEnabled = true;
        }
    }

    /// <summary>
    /// Does nothing when the difficulty has no list or the info is not in it.
    /// </summary>
    public void RemoveVictoryCondition(ScenarioDifficulty difficulty, ScenarioVictoryConditionInfo victoryConditionInfo) {
        if (victoryConditionsDict.TryGetValue(difficulty, out var conditions)) {
            conditions.Remove(victoryConditionInfo);
        }
    }

    /// <summary>
    /// Checks the difficulty's own list first, then only one set of groups: the time-limit groups
    /// when timeLimitInMonths is above 0, otherwise victoryConditionGroups. The groups are checked
    /// whatever the difficulty.
    /// </summary>
    public bool HasVictoryConditionType(ScenarioDifficulty difficulty, ScenarioVictoryID checkTypeId) {
        if (victoryConditionsDict.TryGetValue(difficulty, out var conditionInfos)) {
            foreach (var conditionInfo in conditionInfos) {
                if (conditionInfo.typeId == checkTypeId) {
                    return true;
                }
            }
        }

        if (timeLimitInMonths > 0) {
            foreach (var group in timeLimitVictoryConditionGroups) {
                foreach (var conditionInfo in group.victoryConditionInfos) {
                    if (conditionInfo.typeId == checkTypeId) {
                        return true;
                    }
                }
            }
        }
        else {
            foreach (var group in victoryConditionGroups) {
                foreach (var conditionInfo in group.victoryConditionInfos) {
                    if (conditionInfo.typeId == checkTypeId) {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks only at the first condition of the first time-limit group, and only when a time limit
    /// is set. Most_Cash_Money and Most_Victory_Points each give a one-element measurement list;
    /// every other case returns null, so callers must handle null.
    /// </summary>
    public List<ScenarioVictoryMeasurementInfo> GetVictoryMeasurements() {
        if (timeLimitInMonths > 0 && timeLimitVictoryConditionGroups.Count > 0 && timeLimitVictoryConditionGroups[0].victoryConditionInfos.Count > 0) {
            switch (timeLimitVictoryConditionGroups[0].victoryConditionInfos[0].typeId) {
                case ScenarioVictoryID.Most_Cash_Money: return new List<ScenarioVictoryMeasurementInfo> { new ScenarioVictoryMeasurementCashMoneyInfo() };
                case ScenarioVictoryID.Most_Victory_Points: return new List<ScenarioVictoryMeasurementInfo> { new ScenarioVictoryMeasurementVictoryPointsInfo() };
            }
        }

        return null;
    }

    /// <summary>
    /// Starting from _NONE, each medal whose boundary is above ticks replaces the pick when its
    /// enum value is lower, so the lowest-valued qualifying medal wins. With boundaries A: 100 and
    /// B: 200 and 150 ticks only B qualifies; with 50 ticks both do and the lower-valued one is
    /// returned. A difficulty without boundaries gives _NONE.
    /// </summary>
    public VictoryMedalType GetVictoryMedalType(ScenarioDifficulty difficulty, int ticks) {
        if (!victoryMedalTimeBoundariesDict.ContainsKey(difficulty)) {
            return VictoryMedalType._NONE;
        }

        var victoryMedalType = VictoryMedalType._NONE;
        foreach (var kvp in victoryMedalTimeBoundariesDict[difficulty]) {
            if (ticks < kvp.Value && kvp.Key < victoryMedalType) {
                victoryMedalType = kvp.Key;
            }
        }

        return victoryMedalType;
    }

    /// <summary>
    /// Adds an empty boundary dictionary for a missing difficulty, so even a read leaves an entry
    /// behind that Serialise will write.
    /// </summary>
    public Dictionary<VictoryMedalType, int> GetVictoryMedalBoundaries(ScenarioDifficulty difficulty) {
        if (!victoryMedalTimeBoundariesDict.ContainsKey(difficulty)) {
            victoryMedalTimeBoundariesDict[difficulty] = new Dictionary<VictoryMedalType, int>();
        }
        return victoryMedalTimeBoundariesDict[difficulty];
    }

    /// <summary>
    /// Creates the difficulty's dictionary on first use and overwrites any existing boundary for
    /// the medal.
    /// </summary>
    public void SetVictoryMedalBoundaryTicks(ScenarioDifficulty difficulty, VictoryMedalType victoryMedalType, int ticks) {
        if (!victoryMedalTimeBoundariesDict.ContainsKey(difficulty)) {
            victoryMedalTimeBoundariesDict[difficulty] = new Dictionary<VictoryMedalType, int>(VictoryMedalTypeComparer.instance);
        }
        victoryMedalTimeBoundariesDict[difficulty][victoryMedalType] = ticks;
    }

    /// <summary>
    /// The cap counts total quantity over all stacks, not the number of stacks.
    /// </summary>
    public bool IsStartingItemsAtCapacity() {
        return GetCurrentTotalStartingItems() >= 36;
    }

    public int GetCurrentTotalStartingItems() {
        var totalQuantities = 0;
        var itemStackCount = zzz_startingItemStacks.Count;
        while (itemStackCount-- > 0) {
            totalQuantities += zzz_startingItemStacks[itemStackCount].quantity;
        }

        return totalQuantities;
    }

    /// <summary>
    /// Returns false when the total is already 36 or a stack of this item type exists; otherwise
    /// adds a stack of quantity 1, so each successful call raises the total by one.
    /// </summary>
    public bool AddStartingItemStack(ItemID itemTypeId) {
        if (IsStartingItemsAtCapacity()) {
            return false; // Don't add more starting items when maxed.
        }

        var itemStackCount = zzz_startingItemStacks.Count;
        while (itemStackCount-- > 0) {
            if (zzz_startingItemStacks[itemStackCount].itemTypeId == itemTypeId) {
                return false; // No duplicate stacks
            }
        }

        zzz_startingItemStacks.Add(new ItemStack { itemTypeId = itemTypeId, quantity = 1 });
        return true;
    }

    /// <summary>
    /// Removes the first matching stack found from the end; under AddStartingItemStack's
    /// no-duplicate rule there is at most one.
    /// </summary>
    public void RemoveStartingItemStack(ItemID itemTypeId) {
        var itemStackCount = zzz_startingItemStacks.Count;
        while (itemStackCount-- > 0) {
            if (zzz_startingItemStacks[itemStackCount].itemTypeId == itemTypeId) {
                zzz_startingItemStacks.RemoveAt(itemStackCount);
                return;
            }
        }
    }

    /// <summary>
    /// Reacts only for coordinates that carry an overlay entry, and redraws the grid right away
    /// instead of waiting for CustomUpdate.
    /// </summary>
    public void OnFloorTileLayerHeightChanged(FloorTileLayer layer) {
        if (fixedOverlayCoordDict.ContainsKey(layer.coord)) {
            MapEditorUI.instance.RefreshCoordOverlay(layer.coord);
            UpdateCoordGridOverlay();
        }
    }

    /// <summary>
    /// Adds a UI overlay for every stored entry and leaves the grid redraw to the next
    /// CustomUpdate.
    /// </summary>
    public void LoadCoordOverlays() {
        foreach (var kvp in fixedOverlayCoordDict) {
            MapEditorUI.instance.AddCoordOverlay(kvp.Value);
        }
        isGridDirty = true;
    }

    /// <summary>
    /// Advances the current display type to the next enum value for entries added later; if the
    /// layer's coordinate has an entry, that entry takes the new type too. A null layer only
    /// changes the current type.
    /// </summary>
    public void ToggleFixedCoordOverlayDisplayType(FloorTileLayer layer) {
        // Switch to next type
        currentFixedOverlayCoordEntryDisplayType = EnumUtil.Change(currentFixedOverlayCoordEntryDisplayType, 1);

        // For existing entries
        if (layer != null && fixedOverlayCoordDict.TryGetValue(layer.coord, out var coordEntry)) {
            coordEntry.displayType = currentFixedOverlayCoordEntryDisplayType;
            GameUI.instance.UpdateFixedCoordOverlay(coordEntry);
            isGridDirty = true;
        }
    }

    /// <summary>
    /// Works like the display type toggle, for the colour type.
    /// </summary>
    public void ToggleFixedCoordOverlayColourType(FloorTileLayer layer) {
        // Switch to next type
        currentFixedOverlayCoordEntryColourType = EnumUtil.Change(currentFixedOverlayCoordEntryColourType, 1);

        // For existing entries
        if (layer != null && fixedOverlayCoordDict.TryGetValue(layer.coord, out var coordEntry)) {
            coordEntry.colourType = currentFixedOverlayCoordEntryColourType;
            GameUI.instance.UpdateFixedCoordOverlay(coordEntry);
            isGridDirty = true;
        }
    }

    /// <summary>
    /// Ignores coordinates without an entry; otherwise removes the UI overlay and the entry and
    /// marks the grid for redraw.
    /// </summary>
    public void RemoveFixedCoordGridOverlay(FloorIntVector2 coord) {
        if (!fixedOverlayCoordDict.ContainsKey(coord)) {
            return;
        }

        MapEditorUI.instance.RemoveCoordOverlay(coord);
        fixedOverlayCoordDict.Remove(coord);
        isGridDirty = true;
    }

    /// <summary>
    /// For an existing entry, copies in the current display and colour types only when one differs,
    /// so re-adding an unchanged entry causes no UI update or redraw. A new coordinate gets an
    /// entry with the current types.
    /// </summary>
    public void AddFixedCoordGridOverlay(FloorIntVector2 coord) {
        if (fixedOverlayCoordDict.TryGetValue(coord, out var coordEntry)) {
            if (coordEntry.displayType != currentFixedOverlayCoordEntryDisplayType ||
                coordEntry.colourType != currentFixedOverlayCoordEntryColourType) {
                coordEntry.displayType = currentFixedOverlayCoordEntryDisplayType;
                coordEntry.colourType = currentFixedOverlayCoordEntryColourType;

                MapEditorUI.instance.UpdateFixedCoordOverlay(coordEntry);
                isGridDirty = true;
            }
            return;
        }

        var newCoordEntry = new PlayerFixedOverlayCoordEntry {
            coord = coord,
            displayType = currentFixedOverlayCoordEntryDisplayType,
            colourType = currentFixedOverlayCoordEntryColourType
        };

        fixedOverlayCoordDict.Add(coord, newCoordEntry);
        MapEditorUI.instance.AddCoordOverlay(newCoordEntry);

        isGridDirty = true;
    }

    private void ClearCoordGridOverlay() {
        GameRender.instance.floorRender.gridOverlayRenderManager.ClearById(coordOverlayGridId);
    }

    /// <summary>
    /// Clears the overlay drawn last time by its stored id before drawing all current entries, then
    /// keeps the new id for the next clear. An empty dictionary still clears and draws with an
    /// empty list.
    /// </summary>
    private void UpdateCoordGridOverlay(bool isForce = false) {
        ClearCoordGridOverlay();
        
        tempEntries.Clear();
        foreach (var kvp in fixedOverlayCoordDict) {
            tempEntries.Add(kvp.Value);
        }

        coordOverlayGridId = GameRender.instance.floorRender.gridOverlayRenderManager.DrawOverlay(GridOverlayRender.Type.CoordOverlay, tempEntries, true, 3);
    }

    /// <summary>
    /// Performs the deferred redraw, so any number of overlay edits between calls lead to a single
    /// redraw.
    /// </summary>
    public void CustomUpdate() {
        if (isGridDirty) {
            UpdateCoordGridOverlay();
            isGridDirty = false;
        }
    }

    #region Serialisation

    /// <summary>
    /// Writes fields in the fixed order that Deserialise reads back; a field added here has to be
    /// read at the same position there, behind a version check.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(scenarioId, buffer, offset);
        offset = DataEncoder.EncodeList(players, buffer, offset);
        offset = DataEncoder.Encode(difficulty, buffer, offset);
        offset = DataEncoder.Encode(victoryConditionsDict, buffer, offset);
        offset = DataEncoder.EncodeList(zzz_startingItemStacks, buffer, offset);
        offset = DataEncoder.Encode(victoryMedalTimeBoundariesDict, buffer, offset);
        offset = DataEncoder.Encode(isMarketEnabled, buffer, offset);
        offset = DataEncoder.Encode(isTerritoryEnabled, buffer, offset);
        offset = DataEncoder.Encode(requiredModIds, buffer, offset);
        offset = DataEncoder.Encode(fixedOverlayCoordDict, buffer, offset);
        offset = DataEncoder.Encode(currentFixedOverlayCoordEntryDisplayType, buffer, offset);
        offset = DataEncoder.Encode(currentFixedOverlayCoordEntryColourType, buffer, offset);
        offset = DataEncoder.EncodeList(teams, buffer, offset);
        offset = DataEncoder.Encode(isDLC1Enabled, buffer, offset);
        offset = DataEncoder.EncodeObj(marketOverrideInfo, buffer, offset);
        offset = DataEncoder.Encode(timeLimitInMonths, buffer, offset);
        offset = DataEncoder.EncodeList(victoryConditionGroups, buffer, offset);
        offset = DataEncoder.EncodeList(timeLimitVictoryConditionGroups, buffer, offset);
        offset = DataEncoder.Encode(isDesignedForMultiplayer, buffer, offset);
        offset = DataEncoder.Encode(isFogOfWarEnabled, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Each version check skips fields older bundles lack; skipped fields keep the value they held
    /// before the call, the initialiser's value on a fresh instance, so a bundle below 1690 leaves
    /// isFogOfWarEnabled as it was. The decode calls replace the list and dictionary instances
    /// rather than filling them.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset) {
        if (SaveGame.currentDeserialiseBundleVersion >= 61) {
            offset = DataEncoder.Decode(out scenarioId, buffer, offset);
        }
        offset = DataEncoder.DecodeList(out players, buffer, offset);
        if (SaveGame.currentDeserialiseBundleVersion >= 16) {
            offset = DataEncoder.Decode(out difficulty, buffer, offset);
        }
        // Passes the bundle version on so the victory condition infos decoded in the next step see
        // the same version.
        ScenarioVictoryConditionInfo.currentDeserialiseBundleVersion = SaveGame.currentDeserialiseBundleVersion;
        offset = DataEncoder.Decode(out victoryConditionsDict, buffer, offset);
        if (SaveGame.currentDeserialiseBundleVersion >= 63) {
            offset = DataEncoder.DecodeList(out zzz_startingItemStacks, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 300) {
            offset = DataEncoder.Decode(out victoryMedalTimeBoundariesDict, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 552) {
            offset = DataEncoder.Decode(out isMarketEnabled, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 598) {
            offset = DataEncoder.Decode(out isTerritoryEnabled, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1061) {
            offset = DataEncoder.Decode(out requiredModIds, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1324) {
            offset = DataEncoder.Decode(out fixedOverlayCoordDict, buffer, offset);
            offset = DataEncoder.Decode(out currentFixedOverlayCoordEntryDisplayType, buffer, offset);
            offset = DataEncoder.Decode(out currentFixedOverlayCoordEntryColourType, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1342) {
            offset = DataEncoder.DecodeList(out teams, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1376) {
            offset = DataEncoder.Decode(out isDLC1Enabled, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1396) {
            offset = DataEncoder.DecodeObj(out marketOverrideInfo, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1674) {
            offset = DataEncoder.Decode(out timeLimitInMonths, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1680) {
            offset = DataEncoder.DecodeList(out victoryConditionGroups, buffer, offset);
            offset = DataEncoder.DecodeList(out timeLimitVictoryConditionGroups, buffer, offset);
            offset = DataEncoder.Decode(out isDesignedForMultiplayer, buffer, offset);
        }
        if (SaveGame.currentDeserialiseBundleVersion >= 1690) {
            offset = DataEncoder.Decode(out isFogOfWarEnabled, buffer, offset);
        }
        return offset;
    }

    #endregion
}
