/*
 * Shows the water part of the map overview. It builds a list of rows, one for each allowed water
 * type plus one for unrevealed spots, and places markers over the map for spots and groups. Open
 * decides whether the fishing-station content is on, rebuilds the per-type on/off table and the
 * allowed set, then draws markers and rows from the codex and the local player's visibility data.
 * Rows report toggle changes back through OnIndicatorToggled, which updates the table and redraws
 * only the markers. Update moves every marker each frame, Refresh updates row counts and marker
 * labels, and Close hands everything back to the shared asset pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class MapOverviewPanelWaterContentsSubPanelUI : MapOverviewPanelSubPanelUI
{
    // NON-SERIALIZABLE
    private List<MapOverviewWaterContentRowUI> fishingRows = new List<MapOverviewWaterContentRowUI>();
    /// <summary>
    /// Known-content markers placed by DrawIndicators. Update moves them each frame, and Refresh
    /// updates their labels.
    /// </summary>
    private List<MapOverviewWaterContentIndicatorUI> fishingIndicators = new List<MapOverviewWaterContentIndicatorUI>();
    /// <summary>
    /// Unknown-spot markers. They are only moved in Update and have no Refresh of their own.
    /// </summary>
    private List<MapOverviewUnknownWaterContentIndicatorUI> unknownFishingSpotIndicators = new List<MapOverviewUnknownWaterContentIndicatorUI>();
    /// <summary>
    /// On/off state of each water type's markers, keyed with the shared comparer. A type with no
    /// entry counts as off, because TryGetValue yields false for it.
    /// </summary>
    private Dictionary<WaterContentID, bool> indicatorStatusDict = new Dictionary<WaterContentID, bool>(WaterContentIDComparer.instance);

    /// <summary>
    /// Scratch list rebuilt on every DrawIndicators call: _HIDDEN first in GAME mode, then every
    /// codex type in codex order.
    /// </summary>
    private List<WaterContentID> waterContentTypeIds = new List<WaterContentID>();
    /// <summary>
    /// Types that get a row. Each Open refills it with ROCK_FISH, plus the set below when the extra
    /// content is on.
    /// </summary>
    private HashSet<WaterContentID> allowedMainWaterContentTypeIdHash = new HashSet<WaterContentID>(WaterContentIDComparer.instance);
    /// <summary>
    /// Extra types added to the allowed set only while wasLastDLCOn is true.
    /// </summary>
    private HashSet<WaterContentID> fishingStationMainWaterContentTypeIdHash = new HashSet<WaterContentID>(WaterContentIDComparer.instance) 
    { 
        WaterContentID.DEEP_SEA_ROCK_FISH,
        WaterContentID.DEEP_SEA_LOBSTER
    };

    private HashSet<WaterContentID> allowedWaterContentGroupTypeIdHash = new HashSet<WaterContentID>(WaterContentIDComparer.instance)
    {
        WaterContentID.ROCK_FISH,
        WaterContentID.DEEP_SEA_ROCK_FISH,
        WaterContentID.DEEP_SEA_LOBSTER
    };
    /// <summary>
    /// Group ids that already have an unknown-spot marker in the current draw, so a group of many
    /// spots gets one marker instead of one per spot.
    /// </summary>
    private HashSet<int> drawnGroupIdIndHash = new HashSet<int>();
    /// <summary>
    /// Flag seen by the previous Open. If it differs on the next Open, the status table is rebuilt
    /// and every toggle goes back to on.
    /// </summary>
    private bool wasLastDLCOn;

    // SERIALIZABLE
    [Header("Rows")]
    public MapOverviewWaterContentRowUI unrevealedWaterContentSpotsRowUI;
    public Transform rowHolder;

    [Header("Indicator")]
    public RectTransform indicatorHolderTfm;

    /* CUSTOM METHODS */
    public override void InitGame()
    {
        base.InitGame();
    }

    public override void Open()
    {
        // In the scenario editor the scenario's own flag decides this. Elsewhere, whether the
        // codex has the fishing station building available decides it.
        bool isLastDLCOn = false;
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            isLastDLCOn = Game.instance.editorCurrentScenarioGame.scenarioData.isDLC1Enabled;
        }
        else
        {
            isLastDLCOn = Game.instance.codex.IsBuildingAvailable(BuildingID.Fishing_Station);
        }

        // The table is rebuilt on the first Open (empty table) or when the flag flipped. Entries
        // go in only for _HIDDEN and for codex types already in the allowed set from the previous
        // Open, all set to on. On the very first Open that set is still empty, so only _HIDDEN is
        // added here.
        if (isLastDLCOn != wasLastDLCOn || indicatorStatusDict.Count == 0)
        {
            indicatorStatusDict.Clear();
            indicatorStatusDict.Add(WaterContentID._HIDDEN, true);
            foreach (WaterContentInfo item in Game.instance.codex.GetWaterContents())
            {
                if (allowedMainWaterContentTypeIdHash.Contains(item.typeId))
                {
                    indicatorStatusDict.Add(item.typeId, true);
                }
            }
        }
        wasLastDLCOn = isLastDLCOn;

        // The allowed set is replaced, then the status table is topped up from it, so every type
        // that gets a row has an entry; types without one start on and existing states are kept.
        allowedMainWaterContentTypeIdHash.Clear();
        allowedMainWaterContentTypeIdHash.Add(WaterContentID.ROCK_FISH);
        if (wasLastDLCOn)
        {
            foreach (WaterContentID item in fishingStationMainWaterContentTypeIdHash)
            {
                allowedMainWaterContentTypeIdHash.Add(item);
            }
        }
        foreach (WaterContentID item in allowedMainWaterContentTypeIdHash)
        {
            if (!indicatorStatusDict.ContainsKey(item))
            {
                indicatorStatusDict.Add(item, true);
            }
        }

        // Markers are drawn before rows, and both read the table completed above, so the table
        // must be full before either call.
        DrawIndicators();
        DrawRows();

        base.Open();
    }

    public override void Close()
    {
        // Rows and markers go back to the pool before base.Close, so nothing from this panel stays
        // active.
        ClearRows();
        ClearIndicators();
        base.Close();
    }

    private void ClearRows()
    {
        // The shared pool takes back its items of the row type, then the local references are
        // dropped so Refresh and toggle-all no longer reach them.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewWaterContentRowUI>();
        fishingRows.Clear();
    }

    private void DrawRows()
    {
        // Clearing first keeps a redraw or a reopen from stacking duplicate rows.
        ClearRows();

        // Runs before any row is built, because each row's Init calls Refresh, which reads group
        // data from the game.
        Game.instance.ForceProcessWaterContentGroups();

        // The unrevealed row appears only in GAME mode and always starts on, whatever the table
        // says. Its Init also reactivates it.
        if (Game.instance.mode == Game.Mode.GAME)
        {
            unrevealedWaterContentSpotsRowUI.Init(this, WaterContentID._HIDDEN, true);
        }
        else
        {
            unrevealedWaterContentSpotsRowUI.gameObject.SetActive(false);
        }

        List<WaterContentInfo> availableWaterContents = Game.instance.codex.GetWaterContents();
        Debug.LogFormat("availableWaterContents: {0}", availableWaterContents.PrintList());
        Debug.LogFormat("allowedMainWaterContentTypeIdHash: {0}", allowedMainWaterContentTypeIdHash.PrintList());
        Debug.LogFormat("allowedWaterContentGroupTypeIdHash: {0}", allowedWaterContentGroupTypeIdHash.PrintList());

        int len = availableWaterContents.Count;
        // Rows follow codex order and skip types outside the allowed set. For example, with the
        // flag off only ROCK_FISH gets a row, even if the codex lists the deep-sea types.
        for (int i = 0; i < len; i++)
        {
            WaterContentInfo waterInfo = availableWaterContents[i];
            if (allowedMainWaterContentTypeIdHash.Contains(waterInfo.typeId))
            {
                MapOverviewWaterContentRowUI fishingRow = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewWaterContentRowUI>();
                bool isIndicatorsOn = false;
                // A missing entry leaves the toggle off, but after Open's top-up every allowed
                // type has an entry.
                indicatorStatusDict.TryGetValue(waterInfo.typeId, out isIndicatorsOn);
                fishingRow.Init(this, waterInfo.typeId, isIndicatorsOn);
                fishingRow.Activate(rowHolder, true);
                fishingRows.Add(fishingRow);
            }
        }
    }

    private void ClearIndicators()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewWaterContentIndicatorUI>();
        fishingIndicators.Clear();

        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewUnknownWaterContentIndicatorUI>();
        unknownFishingSpotIndicators.Clear();

        // Group ids are cleared along with the markers, so the next draw can mark each unrevealed
        // group again.
        drawnGroupIdIndHash.Clear();
    }

    private void DrawIndicators()
    {
        // Every redraw starts with no markers, so toggling one type rebuilds the markers of all
        // types.
        ClearIndicators();

        waterContentTypeIds.Clear();
        // _HIDDEN is only listed in GAME mode, so editors never show unknown-spot markers. After
        // it, every codex type is checked, not only the allowed ones.
        if (Game.instance.mode == Game.Mode.GAME)
        {
            waterContentTypeIds.Add(WaterContentID._HIDDEN);
        }
        foreach (WaterContentInfo item in Game.instance.codex.GetWaterContents())
        {
            waterContentTypeIds.Add(item.typeId);
        }

        foreach (WaterContentID waterContentTypeId in waterContentTypeIds)
        {
            bool isActive;
            indicatorStatusDict.TryGetValue(waterContentTypeId, out isActive);

            // Types that are off, or missing from the table, draw nothing.
            if (isActive)
            {
                if (waterContentTypeId == WaterContentID._HIDDEN)
                {
                    foreach (WaterContent item in Game.instance.GetAllWaterContents())
                    {
                        // If player joined a team, draw only unknown spots not already revealed to any player in the team
                        if (Player.me.team != null)
                        {
                            // For a team, only the members' spot-uid sets are checked, and each
                            // unrevealed spot gets its own marker. Group ids are not consulted
                            // here.
                            bool isAlreadyRevealedInTeam = false;
                            foreach (Player player in Player.me.team.players)
                            {
                                // The indexer needs every member to have an entry for the spot's
                                // type, because a missing key throws.
                                if (player.visibleWaterContentUIdDict[item.typeId].Contains(item.uid))
                                {
                                    isAlreadyRevealedInTeam = true;
                                    break;
                                }
                            }
                            if (!isAlreadyRevealedInTeam)
                            {
                                MapOverviewUnknownWaterContentIndicatorUI unknownFishingSpotIndicatorUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownWaterContentIndicatorUI>();
                                unknownFishingSpotIndicatorUI.Init(item.occupierData.mainBaseLayer.coord, indicatorHolderTfm);
                                unknownFishingSpotIndicatorUI.Activate(indicatorHolderTfm, true);

                                unknownFishingSpotIndicators.Add(unknownFishingSpotIndicatorUI);
                            }
                        }
                        else
                        {
                            // Until the water is part of the group, don't care about group status
                            if (item.groupId == -1)
                            {
                                // Make sure THIS player doesn't already know about the fishing spot
                                if (!Player.me.visibleWaterContentUIdDict[item.typeId].Contains(item.uid))
                                {
                                    MapOverviewUnknownWaterContentIndicatorUI unknownFishingSpotIndicatorUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownWaterContentIndicatorUI>();
                                    unknownFishingSpotIndicatorUI.Init(item.occupierData.mainBaseLayer.coord, indicatorHolderTfm);
                                    unknownFishingSpotIndicatorUI.Activate(indicatorHolderTfm, true);

                                    unknownFishingSpotIndicators.Add(unknownFishingSpotIndicatorUI);
                                }
                            }
                            else
                            {
                                // Make sure group hasn't already been revealed
                                if (!Player.me.visibleWaterContentGroupIdDict[item.typeId].Contains(item.groupId))
                                {
                                    // HashSet.Add returns false for a group already drawn. So only
                                    // the first unrevealed spot met for a group is marked, at that
                                    // spot's own tile rather than the group centre.
                                    if (drawnGroupIdIndHash.Add(item.groupId))
                                    {
                                        MapOverviewUnknownWaterContentIndicatorUI unknownFishingSpotIndicatorUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownWaterContentIndicatorUI>();
                                        unknownFishingSpotIndicatorUI.Init(item.occupierData.mainBaseLayer.coord, indicatorHolderTfm);
                                        unknownFishingSpotIndicatorUI.Activate(indicatorHolderTfm, true);

                                        unknownFishingSpotIndicators.Add(unknownFishingSpotIndicatorUI);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Known-type markers depend on the mode: GAME uses player visibility,
                    // MAP_EDITOR shows every group of the type, and any other mode draws none.
                    if (Game.instance.mode == Game.Mode.GAME)
                    {
                        // If player joined a team, draw indicators of fishing spots revealed by the team
                        if (Player.me.team != null)
                        {
                            // Uids from all members are merged into one set, so a spot seen by
                            // several members gets one marker. For example, members seeing {1,2}
                            // and {2,3} give markers for 1, 2 and 3.
                            HashSet<int> teamVisibleWaterContentUIdHash = new HashSet<int>();
                            foreach (Player player in Player.me.team.players)
                            {
                                HashSet<int> playerVisibleWaterContentUIdHash;
                                bool hasValue = player.visibleWaterContentUIdDict.TryGetValue(waterContentTypeId, out playerVisibleWaterContentUIdHash);
                                if (hasValue)
                                {
                                    foreach (int playerVisibleWaterContentUId in playerVisibleWaterContentUIdHash)
                                    {
                                        teamVisibleWaterContentUIdHash.Add(playerVisibleWaterContentUId);
                                    }
                                }
                            }

                            foreach (int teamVisibleWaterContentUId in teamVisibleWaterContentUIdHash)
                            {
                                // Uids that no longer resolve to an entity are skipped. Team
                                // markers are per spot and pass no group, even for a spot that
                                // belongs to one.
                                WaterContent teamVisibleWaterContent = Game.instance.GetEntityByUId<WaterContent>(teamVisibleWaterContentUId);
                                if (teamVisibleWaterContent != null)
                                {
                                    MapOverviewWaterContentIndicatorUI fishingIndicator = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewWaterContentIndicatorUI>();
                                    fishingIndicator.Init(teamVisibleWaterContent.typeId, null, teamVisibleWaterContent, teamVisibleWaterContent.occupierData.mainBaseLayer.coord, indicatorHolderTfm);
                                    fishingIndicator.Activate(indicatorHolderTfm, true);
                                    fishingIndicators.Add(fishingIndicator);
                                }
                            }
                        }
                        else
                        {
                            // Solo play first draws a marker at the centre of each revealed group
                            // of this type, then one for each revealed spot that is not in a
                            // group.
                            HashSet<int> visibleWaterContentGroupIdHash;
                            bool hasValue = Player.me.visibleWaterContentGroupIdDict.TryGetValue(waterContentTypeId, out visibleWaterContentGroupIdHash);
                            if (hasValue)
                            {
                                foreach (int visibleWaterContentGroupId in visibleWaterContentGroupIdHash)
                                {
                                    WaterContentGroup visibleWaterContentGroup;
                                    // Group ids missing from the game's group table are skipped.
                                    hasValue = Game.instance.waterContentGroupDict.TryGetValue(visibleWaterContentGroupId, out visibleWaterContentGroup);
                                    if (hasValue)
                                    {
                                        MapOverviewWaterContentIndicatorUI fishingIndicatorUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewWaterContentIndicatorUI>();
                                        fishingIndicatorUI.Init(visibleWaterContentGroup.waterContentTypeId, visibleWaterContentGroup, null, visibleWaterContentGroup.GetCentreCoord(), indicatorHolderTfm);
                                        fishingIndicatorUI.Activate(indicatorHolderTfm, true);
                                        fishingIndicators.Add(fishingIndicatorUI);
                                    }
                                }
                            }

                            HashSet<int> visibleWaterContentUIdHash;
                            hasValue = Player.me.visibleWaterContentUIdDict.TryGetValue(waterContentTypeId, out visibleWaterContentUIdHash);
                            if (hasValue)
                            {
                                foreach (int visibleWaterContentUId in visibleWaterContentUIdHash)
                                {
                                    WaterContent visibleWaterContent = Game.instance.GetEntityByUId<WaterContent>(visibleWaterContentUId);
                                    // only draw the indicator if the fishing spot isn't a part of a group (groups already have their own indicator)
                                    if (visibleWaterContent != null && visibleWaterContent.groupId == -1)
                                    {
                                        MapOverviewWaterContentIndicatorUI fishingIndicatorUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewWaterContentIndicatorUI>();
                                        fishingIndicatorUI.Init(visibleWaterContent.typeId, null, visibleWaterContent, visibleWaterContent.occupierData.mainBaseLayer.coord, indicatorHolderTfm);
                                        fishingIndicatorUI.Activate(indicatorHolderTfm, true);
                                        fishingIndicators.Add(fishingIndicatorUI);
                                    }
                                }
                            }
                        }
                    }
                    else if (Game.instance.mode == Game.Mode.MAP_EDITOR)
                    {
                        // In the map editor every group of the type is shown at its centre. Spots
                        // outside groups get no marker.
                        foreach (WaterContentGroup item in Game.instance.waterContentGroups)
                        {
                            if (item.waterContentTypeId == waterContentTypeId)
                            {
                                MapOverviewWaterContentIndicatorUI fishingIndicator = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewWaterContentIndicatorUI>();
                                fishingIndicator.Init(item.waterContentTypeId, item, null, item.GetCentreCoord(), indicatorHolderTfm);
                                fishingIndicator.Activate(indicatorHolderTfm, true);
                                fishingIndicators.Add(fishingIndicator);
                            }
                        }
                    }
                }
            }
        }
    }

    public void OnIndicatorToggled(WaterContentID waterContentTypeId, bool isOn)
    {
        // Adds or overwrites the entry, then redraws only the markers. The rows keep whatever
        // their toggles show.
        if (indicatorStatusDict.ContainsKey(waterContentTypeId))
        {
            indicatorStatusDict[waterContentTypeId] = isOn;
        }
        else
        {
            indicatorStatusDict.Add(waterContentTypeId, isOn);
        }

        DrawIndicators();
    }

    public override void OnToggleAllIndicators()
    {
        // If any entry is off, the result turns everything on; everything is turned off only when
        // every entry is on. For example, {_HIDDEN: on, ROCK_FISH: off} gives a newStatus of true.
        bool areEnabled = true;
        foreach (KeyValuePair<WaterContentID, bool> item in indicatorStatusDict)
        {
            if (item.Value == false)
            {
                areEnabled = false;
                break;
            }
        }
        bool newStatus = !areEnabled;

        // The table is not written here. It changes only if the toggles' change handlers report
        // back through OnIndicatorToggled.
        foreach (MapOverviewWaterContentRowUI item in fishingRows)
        {
            item.indicatorTgl.isOn = newStatus;
        }

        unrevealedWaterContentSpotsRowUI.indicatorTgl.isOn = newStatus;

        DrawIndicators();
    }

    private void Update()
    {
        // Each list is walked backwards, calling CustomUpdate so every marker follows the camera
        // each frame.
        int i = fishingIndicators.Count;
        while (i-- > 0)
        {
            fishingIndicators[i].CustomUpdate();
        }

        i = unknownFishingSpotIndicators.Count;
        while (i-- > 0)
        {
            unknownFishingSpotIndicators[i].CustomUpdate();
        }
    }

    public override void Refresh()
    {
        // Updates row counts, the unrevealed row and known-content labels. Unknown-spot markers
        // have nothing to refresh.
        int i = fishingRows.Count;
        while (i-- > 0)
        {
            fishingRows[i].Refresh();
        }

        unrevealedWaterContentSpotsRowUI.Refresh();

        i = fishingIndicators.Count;
        while (i-- > 0)
        {
            fishingIndicators[i].Refresh();
        }
    }

    /* CAT TOGGLE*/
    public void ChangeResourceCat(bool isOn)
    {
    }
}
