/*
 * Builds the runestone part of the map overview: rows for small and large runestones, each with an
 * indicator toggle, plus pooled markers for the runestones of enabled types. InitGame limits the
 * panel to those two types and turns both on. Open draws the rows and then the markers, and a row
 * toggle redraws every marker through OnIndicatorToggled. The markers come from TryGetFlorasById
 * in both game and editor modes, and Close returns everything to the AssetPoolManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapOverviewPanelRunestonesSubPanelUI : MapOverviewPanelSubPanelUI
{
    [Header("Rows")]
    public MapOverviewRunestoneRowUI unrevealedRunestonesSpotsRowUI;
    public Transform rowHolder;
    private List<MapOverviewRunestoneRowUI> runestoneRowUIs = new List<MapOverviewRunestoneRowUI>();
    
    [Header("Indicator")]
    public RectTransform indicatorHolderTfm;
    private List<MapOverviewRunestoneIndicatorUI> runestoneIndicators = new List<MapOverviewRunestoneIndicatorUI>();
    private List<MapOverviewUnknownRunestoneIndicatorUI> unknownRunestoneIndicators = new List<MapOverviewUnknownRunestoneIndicatorUI>();
    
    /// <summary>
    /// Only Small_Runestone and Large_Runestone are seeded, so any other key reads as off unless a
    /// toggle adds it.
    /// </summary>
    private Dictionary<FloraID, bool> indicatorStatusDict = new Dictionary<FloraID, bool>(FloraIDComparer.instance);
    private List<FloraID> runestoneTypeIds = new List<FloraID>();
    /// <summary>
    /// Limits both the rows and the marker types; it stays empty until InitGame runs, so no rows
    /// are drawn before then.
    /// </summary>
    private HashSet<FloraID> allowedMainRunestoneTypeIdHash = new HashSet<FloraID>(FloraIDComparer.instance);
    private HashSet<int> drawnGroupIdIndHash = new HashSet<int>();

    public override void InitGame()
    {
        base.InitGame();

        this.allowedMainRunestoneTypeIdHash.Clear();
        this.allowedMainRunestoneTypeIdHash.Add(FloraID.Small_Runestone);
        this.allowedMainRunestoneTypeIdHash.Add(FloraID.Large_Runestone);

        // Clearing first lets InitGame run again without Dictionary.Add throwing on the existing
        // keys.
        indicatorStatusDict.Clear();
        indicatorStatusDict.Add(FloraID.Small_Runestone, true);
        indicatorStatusDict.Add(FloraID.Large_Runestone, true);
    }

    public override void Open()
    {
        DrawRows();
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
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewRunestoneRowUI>();
        this.runestoneRowUIs.Clear();
    }

    private void DrawRows()
    {
        ClearRows();

        // The unrevealed row is hidden in every mode in this panel.
        this.unrevealedRunestonesSpotsRowUI.gameObject.SetActive(false);

        // Fixed order, so the small row comes before the large one; types missing from the allowed
        // set are skipped.
        var groupTypes = new List<FloraID>() {
            FloraID.Small_Runestone, FloraID.Large_Runestone
        };
        for(int i = 0; i < groupTypes.Count; i++)
        {
            var groupType = groupTypes[i];
            if (!this.allowedMainRunestoneTypeIdHash.Contains(groupType))
            {
                continue;
            }
            var row = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewRunestoneRowUI>();

            bool isIndOn = false;
            // A missing key leaves isIndOn false, so that row starts unchecked.
            indicatorStatusDict.TryGetValue(groupType, out isIndOn);
            row.Init(this,groupType, isIndOn);
            row.Activate(this.rowHolder);
            runestoneRowUIs.Add(row);
        }

    }

    private void ClearIndicators()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewRunestoneIndicatorUI>();
        this.runestoneIndicators.Clear();
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapOverviewUnknownRunestoneIndicatorUI>();
        this.unknownRunestoneIndicators.Clear();
        this.drawnGroupIdIndHash.Clear();
    }

    private void DrawIndicators()
    {
        ClearIndicators();

        this.runestoneTypeIds.Clear();
        if (Game.instance.mode == Game.Mode.GAME)
        {
            this.runestoneTypeIds.Add(FloraID._HIDDEN);
        }

        foreach (var v in this.allowedMainRunestoneTypeIdHash)
        {
            runestoneTypeIds.Add(v);
        }

        // _HIDDEN enters the list in game mode, but it has no seeded status and draws nothing in
        // this method.
        foreach (var runestonesGroupTypeId in this.runestoneTypeIds)
        {
            bool indOn = false;
            indicatorStatusDict.TryGetValue(runestonesGroupTypeId, out indOn);
            if (!indOn)
            {
                continue;
            }
            if(runestonesGroupTypeId == FloraID._HIDDEN)
            {
                continue;
            }

            if (Game.instance.mode == Game.Mode.GAME)
            {
                if(Player.me.team != null)
                {
                    // Every flora of this type has its uid collected into a set, so each runestone
                    // is drawn once whatever the team size.
                    HashSet<int> hash2 = new HashSet<int>();
                    foreach(var p in Player.me.team.players)
                    {
                        List<Flora> f;
                        if (Game.instance.TryGetFlorasById(runestonesGroupTypeId, out f))
                        {
                            foreach (var ff in f)
                            {
                                hash2.Add(ff.uid);
                            }
                        }
                    }

                    foreach(var t in hash2)
                    {
                        // Uids that GetEntityByUId<Runestone> does not resolve give null and are
                        // skipped.
                        var rs = Game.instance.GetEntityByUId<Runestone>(t);
                        if(rs != null)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewRunestoneIndicatorUI>();
                            ind.Init(rs.typeId, rs, rs.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.runestoneIndicators.Add(ind);
                        }
                    }
                }
                else
                {
                    if (Game.instance.TryGetFlorasById(runestonesGroupTypeId, out var fs))
                    {
                        foreach (var f in fs)
                        {
                            var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewRunestoneIndicatorUI>();
                            // The as cast yields null for a flora that is not a Runestone; the
                            // marker is still placed at its coordinate.
                            ind.Init(f.typeId, f as Runestone, f.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                            ind.Activate(this.indicatorHolderTfm);
                            this.runestoneIndicators.Add(ind);
                        }
                    }
                }
            }
            else if (Game.instance.mode == Game.Mode.MAP_EDITOR)
            {
                // The map editor draws every flora of the type, the same way as the no-team case.
                if (Game.instance.TryGetFlorasById(runestonesGroupTypeId, out var fs))
                {
                    foreach (var f in fs)
                    {
                        var ind = ResourceSingleton<AssetPoolManager>.Instance.Get<MapOverviewRunestoneIndicatorUI>();
                        ind.Init(f.typeId, f as Runestone, f.occupierData.mainBaseLayer.coord, this.indicatorHolderTfm);
                        ind.Activate(this.indicatorHolderTfm);
                        this.runestoneIndicators.Add(ind);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores isOn under waterContentTypeId, adding the key when it is new, then redraws all
    /// markers.
    /// </summary>
    public void OnIndicatorToggled(FloraID waterContentTypeId, bool isOn)
    {
        indicatorStatusDict[waterContentTypeId] = isOn;
        DrawIndicators();
    }

    public override void OnToggleAllIndicators()
    {
        // Any off entry among the stored statuses turns every toggle on; if all are on, every
        // toggle is turned off.
        bool hasOff = false;
        foreach (var v in indicatorStatusDict)
        {
            if (!v.Value)
            {
                hasOff = true;
                break;
            }
        }
        bool shouldToggleOn = hasOff;
        foreach (var v in this.runestoneRowUIs)
        {
            v.indicatorTgl.isOn = shouldToggleOn;
        }
        // The unrevealed row's toggle is set too, even though DrawRows keeps that row hidden.
        unrevealedRunestonesSpotsRowUI.indicatorTgl.isOn = shouldToggleOn;

        DrawIndicators();
    }

    private void Update()
    {
        // Counts down through both marker lists and calls CustomUpdate on each one every frame.
        int i = this.runestoneIndicators.Count;
        while (i-- > 0)
        {
            this.runestoneIndicators[i].CustomUpdate();
        }

        i = this.unknownRunestoneIndicators.Count;
        while (i-- > 0)
        {
            this.unknownRunestoneIndicators[i].CustomUpdate();
        }
    }

    public override void Refresh()
    {
        // Rows, the unrevealed row and the runestone markers are refreshed; the unknown markers
        // are not.
        int i = runestoneRowUIs.Count;
        while (i-- > 0)
        {
            runestoneRowUIs[i].Refresh();
        }
        unrevealedRunestonesSpotsRowUI.Refresh();

        i = this.runestoneIndicators.Count;
        while (i-- > 0)
        {
            runestoneIndicators[i].Refresh();
        }
    }

    #region
    public void ChangeResourceCat(bool isOn)
    {
        
    }
    #endregion
}
