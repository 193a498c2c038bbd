/*
 * Builds the natural-resources part of the map overview: one row per resource type with an
 * indicator toggle, plus pooled markers on the map for the enabled types. InitGame seeds
 * indicatorStatusDict, which stays in place across Close and Open, so each type's on or off choice
 * carries over between openings. Open draws the rows from the codex and then the markers, and a
 * row toggle goes through OnIndicatorToggled, which records the choice and redraws every marker.
 * In game mode the markers come from what the local player or any teammate has seen, and the
 * _HIDDEN entry adds unknown markers for unseen groups and mines; in map editor mode every group
 * and mine of an enabled type gets a marker. Close hands rows and markers back to the
 * AssetPoolManager, and Update ticks the live markers each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapOverviewPanelNaturalResourcesSubPanelUI : MapOverviewPanelSubPanelUI
{
    [Header("Rows")]
    public MapOverviewNaturalResourceRowUI unrevealedNaturalResourceRowUI;
    public Transform rowHolder;
    [Header("Indicator")]
    public RectTransform indicatorHolderTfm;
    /// <summary>
    /// Rows built by DrawResources; OnToggleAllIndicators and Refresh reach them through this list,
    /// and ClearRows empties it.
    /// </summary>
    private List<MapOverviewNaturalResourceRowUI> naturalResourceRows = new List<MapOverviewNaturalResourceRowUI>();
    /// <summary>
    /// Markers for groups and mines that are shown by type; unlike the unknown markers, these also
    /// get Refresh calls.
    /// </summary>
    private List<MapOverviewNaturalResourceIndicatorUI> resourceIndicators = new List<MapOverviewNaturalResourceIndicatorUI>();
    /// <summary>
    /// Markers placed for groups and mines that no one has seen; they are filled only while _HIDDEN
    /// is on in game mode.
    /// </summary>
    private List<MapOverviewUnknownNaturalResourceIndicatorUI> unknownResourceIndicators = new List<MapOverviewUnknownNaturalResourceIndicatorUI>();
    
    /// <summary>
    /// Per type, whether its markers are drawn. A type missing from the dictionary reads as off,
    /// through the false default of TryGetValue.
    /// </summary>
    private Dictionary<NaturalResourceID, bool> indicatorStatusDict = new Dictionary<NaturalResourceID, bool>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// Scratch list of the types DrawIndicators walks; it is cleared and refilled on every redraw.
    /// </summary>
    private List<NaturalResourceID> naturalResourceTypeIds = new List<NaturalResourceID>();
    public override void InitGame()
    {
        base.InitGame();

        // Dictionary.Add throws on a duplicate key, so a second InitGame would fail at this point
        // without the Clear.
        indicatorStatusDict.Clear();
        // _HIDDEN starts on, so unknown markers appear on the first open in game mode.
        indicatorStatusDict.Add(NaturalResourceID._HIDDEN, true);
        foreach (var v in Game.instance.codex.GetNaturalResourceTypeIds())
        {
            // Only STONE starts on; with codex types STONE, A and B the dictionary becomes _HIDDEN
            // true, STONE true, A false, B false.
            indicatorStatusDict.Add(v, v == NaturalResourceID.STONE);
        }
    }

    public override void Open()
    {
        // Rows and markers are built before base.Open runs, so the panel already has its content
        // when it opens.
        DrawResources();
        DrawIndicators();
        base.Open();
    }

    public override void Close()
    {
        ClearRows();
        ClearIndicators();
        base.Close();
    }

    private void ClearRows()
    {
        // Resets the pooled row items of this type in the AssetPoolManager, then drops this
        // panel's references to them.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewNaturalResourceRowUI>();
        this.naturalResourceRows.Clear();
    }

    private void DrawResources()
    {
        ClearRows();

        // The unrevealed row is set up only in game mode, and it is always passed true as its
        // indicator state; in the map editor it is hidden.
        if (Game.instance.mode == Game.Mode.GAME)
        {
            this.unrevealedNaturalResourceRowUI.Init(this, NaturalResourceID._HIDDEN, true);
        }
        else
        {
            this.unrevealedNaturalResourceRowUI.gameObject.SetActive(false);
        }

        // One pooled row per codex entry, in codex order, each parented under rowHolder.
        List<NaturalResourceInfo> naturalResources = Game.instance.codex.GetNaturalResources();
        for (int i = 0; i < naturalResources.Count; i++)
        {
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceRowUI>();

            bool isIndOn = false;
            // isIndOn stays false when the type has no entry, so that row starts unchecked.
            indicatorStatusDict.TryGetValue(naturalResources[i].typeId, out isIndOn);
            row.Init(this,naturalResources[i].typeId, isIndOn);
            row.Activate(this.rowHolder);
            naturalResourceRows.Add(row);
        }
    }

    private void ClearIndicators()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewNaturalResourceIndicatorUI>();
        this.resourceIndicators.Clear();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewUnknownNaturalResourceIndicatorUI>();
        this.unknownResourceIndicators.Clear();
    }

    private void DrawIndicators()
    {
        // Every redraw starts from scratch, so the markers always match the current toggles and
        // visibility.
        ClearIndicators();

        naturalResourceTypeIds.Clear();
        // _HIDDEN comes first and only in game mode; after it, every codex type is added.
        if (Game.instance.mode == Game.Mode.GAME)
        {
            naturalResourceTypeIds.Add(NaturalResourceID._HIDDEN);
        }

        var lastVisNaturalResources = Game.instance.codex.GetNaturalResources();
        foreach (var v in lastVisNaturalResources)
        {
            naturalResourceTypeIds.Add(v.typeId);
        }

        foreach(var naturalResourceTypeId in naturalResourceTypeIds)
        {
            bool indOn = false;
            indicatorStatusDict.TryGetValue(naturalResourceTypeId, out indOn);
            // Types that are toggled off produce no markers of any kind.
            if (!indOn)
            {
                continue;
            }

            // The _HIDDEN entry never draws markers for seen items. It marks every mine and group
            // that is not in the visible sets, then skips the normal path through the continue
            // below.
            bool isHiddenNaturalResource = naturalResourceTypeId == NaturalResourceID._HIDDEN;
            if (isHiddenNaturalResource)
            {
                foreach (var mountainNaturalResourceMine in Game.instance.mountainNaturalResourceMines)
                {
                    // With a team, a mine counts as seen once any teammate has its uid in the set
                    // for its type, so it gets an unknown marker only when no teammate has it. The
                    // indexer needs every player's dictionary to hold a set for each mine type.
                    if(Player.me.team != null)
                    {
                        bool any = false;
                        foreach(var p in Player.me.team.players)
                        {
                            if (p.visibleMountainNaturalResourceMineUIdDict[mountainNaturalResourceMine.naturalResourceTypeId].Contains(mountainNaturalResourceMine.uid))
                            {
                                any = true;
                                break;
                            }
                        }
                        if (!any)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownNaturalResourceIndicatorUI>();
                            ind.Init(mountainNaturalResourceMine.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.unknownResourceIndicators.Add(ind);
                        }
                    }
                    else
                    {
                        // Without a team, the local player's set for the mine's type alone decides
                        // whether the mine is seen.
                        var mountainNaturalResourceMineUIdHash = Player.me.visibleMountainNaturalResourceMineUIdDict[mountainNaturalResourceMine.naturalResourceTypeId];
                        if (!mountainNaturalResourceMineUIdHash.Contains(mountainNaturalResourceMine.uid))
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownNaturalResourceIndicatorUI>();
                            ind.Init(mountainNaturalResourceMine.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.unknownResourceIndicators.Add(ind);
                        }
                    }
                }

                // Groups are keyed by group id, and their unknown markers sit at the group's
                // centre coordinate rather than at a base layer coordinate.
                foreach(var pair in Game.instance.naturalResourceGroupDict)
                {
                    if(Player.me.team != null)
                    {
                        bool any = false;
                        foreach (var p in Player.me.team.players)
                        {
                            if (p.visibleNaturalResourceGroupIdDict[pair.Value.naturalResourceTypeId].Contains(pair.Key))
                            {
                                any = true;
                                break;
                            }
                        }
                        if (!any)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownNaturalResourceIndicatorUI>();
                            ind.Init(pair.Value.GetCentreCoord(), this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.unknownResourceIndicators.Add(ind);
                        }
                    }
                    else
                    {
                        var naturalResourceGroupIdHash = Player.me.visibleNaturalResourceGroupIdDict[pair.Value.naturalResourceTypeId];
                        if (!naturalResourceGroupIdHash.Contains(pair.Key))
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewUnknownNaturalResourceIndicatorUI>();
                            ind.Init(pair.Value.GetCentreCoord(), this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.unknownResourceIndicators.Add(ind);
                        }
                    }
                }

                continue;
            }

            // With a team, the teammates' visible ids are merged into sets, so an item seen by
            // several teammates gets one marker. For example, players seeing groups {3,5} and
            // {5,8} produce markers for 3, 5 and 8.
            if (Game.instance.mode == Game.Mode.GAME)
            {
                if(Player.me.team != null)
                {
                    // shared with team
                    HashSet<int> naturalResourceGroupIdHash = new HashSet<int>();
                    HashSet<int> mountainNaturalResourceMineUIdHash = new HashSet<int>();
                    foreach (var player in Player.me.team.players)
                    {
                        HashSet<int> t0;
                        // TryGetValue is used here, so a player with no entry for this type simply
                        // adds nothing.
                        if(player.visibleNaturalResourceGroupIdDict.TryGetValue(naturalResourceTypeId, out t0))
                        {
                            foreach (var t in t0)
                            {
                                naturalResourceGroupIdHash.Add(t);
                            }
                        }

                        HashSet<int> t1;
                        if(player.visibleMountainNaturalResourceMineUIdDict.TryGetValue(naturalResourceTypeId, out t1))
                        {
                            foreach (var t in t1)
                            {
                                mountainNaturalResourceMineUIdHash.Add(t);
                            }
                        }
                    }

                    foreach (var t in naturalResourceGroupIdHash)
                    {
                        // Ids that no longer resolve to a group leave ng null and are skipped.
                        Game.instance.naturalResourceGroupDict.TryGetValue(t, out var ng);
                        if (ng != null)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                            ind.Init(ng.naturalResourceTypeId, ng, null, ng.GetCentreCoord(), this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.resourceIndicators.Add(ind);
                        }
                    }

                    foreach(var t in mountainNaturalResourceMineUIdHash)
                    {
                        // A uid that does not resolve to a MountainNaturalResourceMine returns
                        // null, and no marker is made for it.
                        var mnrm = Game.instance.GetEntityByUId<MountainNaturalResourceMine>(t);
                        if(mnrm != null)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                            ind.Init(mnrm.naturalResourceTypeId, null, mnrm, mnrm.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.resourceIndicators.Add(ind);
                        }
                    }
                }
                else
                {
                    // Without a team, only the local player's sets are read, and a type missing
                    // from them draws nothing.
                    HashSet<int> hash1;
                    if (Player.me.visibleNaturalResourceGroupIdDict.TryGetValue(naturalResourceTypeId, out hash1))
                    {
                        foreach (var t in hash1)
                        {
                            Game.instance.naturalResourceGroupDict.TryGetValue(t, out var ng);
                            if (ng != null)
                            {
                                var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                                ind.Init(ng.naturalResourceTypeId, ng, null, ng.GetCentreCoord(), this.indicatorHolderTfm);
                                ind.Activate(this.indicatorHolderTfm);
                                this.resourceIndicators.Add(ind);
                            }
                        }
                    }
                    HashSet<int> hash2;
                    if (Player.me.visibleMountainNaturalResourceMineUIdDict.TryGetValue(naturalResourceTypeId, out hash2))
                    {
                        foreach (var t in hash2)
                        {
                            var mnrm = Game.instance.GetEntityByUId<MountainNaturalResourceMine>(t);
                            if (mnrm != null)
                            {
                                var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                                ind.Init(mnrm.naturalResourceTypeId, null, mnrm, mnrm.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                                ind.Activate(this.indicatorHolderTfm);
                                this.resourceIndicators.Add(ind);
                            }
                        }
                    }
                }
            }
            else if (Game.instance.mode == Game.Mode.MAP_EDITOR)
            {
                // In the map editor, visibility is ignored: every group and mine whose type
                // matches gets a marker.
                foreach (var v in Game.instance.naturalResourceGroups)
                {
                    if (v.naturalResourceTypeId == naturalResourceTypeId)
                    {
                        var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                        ind.Init(v.naturalResourceTypeId, v, null, v.GetCentreCoord(), this.indicatorHolderTfm);
                        ind.Activate(this.indicatorHolderTfm);
                        this.resourceIndicators.Add(ind);
                    }
                }

                foreach (var mnrm in Game.instance.mountainNaturalResourceMines)
                {
                    if(mnrm.naturalResourceTypeId == naturalResourceTypeId)
                    {
                        var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewNaturalResourceIndicatorUI>();
                        ind.Init(mnrm.naturalResourceTypeId, null, mnrm, mnrm.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                        ind.Activate(this.indicatorHolderTfm);
                        this.resourceIndicators.Add(ind);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called with a row's type and toggle state. The indexer adds the key when it is new, and then
    /// all markers are redrawn, not only those of this type.
    /// </summary>
    public void OnIndicatorToggled(NaturalResourceID naturalResourceTypeId, bool isOn)
    {
        indicatorStatusDict[naturalResourceTypeId] = isOn;
        DrawIndicators();
    }

    public override void OnToggleAllIndicators()
    {
        // If any stored status is off, including _HIDDEN, every toggle is set on; if all are on,
        // every toggle is set off.
        bool hasOff = false;
        foreach(var v in indicatorStatusDict)
        {
            if (!v.Value)
            {
                hasOff = true;
                break;
            }
        }
        bool shouldToggleOn = hasOff;
        foreach (var v in this.naturalResourceRows)
        {
            // Only the toggles are set here. DrawIndicators then reads whatever
            // indicatorStatusDict holds after those toggle changes.
            v.indicatorTgl.isOn = shouldToggleOn;
        }
        unrevealedNaturalResourceRowUI.indicatorTgl.isOn = shouldToggleOn;

        DrawIndicators();
    }

    private void Update()
    {
        // Counts down from Count-1 to 0 and calls CustomUpdate on every live marker each frame.
        int i = this.resourceIndicators.Count;
        while (i-- > 0)
        {
            this.resourceIndicators[i].CustomUpdate();
        }
        
        i = this.unknownResourceIndicators.Count;
        while (i-- > 0)
        {
            this.unknownResourceIndicators[i].CustomUpdate();
        }
    }

    public override void Refresh()
    {
        // Rows, the unrevealed row and the resource markers are refreshed here; the unknown
        // markers only receive the per-frame CustomUpdate.
        int i = naturalResourceRows.Count;
        while (i-- > 0)
        {
            naturalResourceRows[i].Refresh();
        }
        unrevealedNaturalResourceRowUI.Refresh();

        i = this.resourceIndicators.Count;
        while (i-- > 0)
        {
            resourceIndicators[i].Refresh();
        }
    }

    #region
    public void ChangeResourceCat(bool isOn)
    {
        
    }
    #endregion
}
