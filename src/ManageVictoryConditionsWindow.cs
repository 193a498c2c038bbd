/*
 * Lists a scenario's victory condition groups as pooled row widgets. It draws the time-limit list
 * when the parameters carry a positive month limit and the regular list otherwise. Every change,
 * whether adding a group or removing one through a row's onRemove event, edits the list in the
 * parameters, saves the user and redraws all rows from scratch. Closing returns to the
 * host-multiplayer window unless the scenario editor is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using MiroRix.Network;
using TMPro;

/// <summary>
/// The window edits these lists in place, so the object that built the parameters sees the
/// additions and removals.
/// </summary>
public class ManageVictoryConditionsWindowParams : WindowParams
{
    public int timeLimitInMonths;
    public List<ScenarioVictoryConditionGroup> victoryConditionGroups;
    public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups;
}

public class ManageVictoryConditionsWindow : ProjectRomeWindow
{
    public Transform victoryConditionRowHolderTfm;
    private List<HostMultiplayerVictoryConditionGroupRowUI> victoryConditionGroupRows = new List<HostMultiplayerVictoryConditionGroupRowUI>();
    private List<HostMultiplayerVictoryConditionGroupSepRowUI> victoryConditionGroupSepRows = new List<HostMultiplayerVictoryConditionGroupSepRowUI>();

    public GameObject emptyVictoryConditionsGrp;
    public Button addFirstVictoryConditionGroupBtn;
    public Button addVictoryConditionGroupBtn;

    private ManageVictoryConditionsWindowParams param;

    /// <summary>
    /// Hands every row and separator back to the pool and empties both lists. Each redraw and the
    /// destruction start here, so no rows are left over or drawn twice.
    /// </summary>
    private void ClearVictoryConditions()
    {
        var n = victoryConditionGroupRows.Count;
        while (n-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupRows[n]);
        }
        victoryConditionGroupRows.Clear();
        
        n = victoryConditionGroupSepRows.Count;
        while (n-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(victoryConditionGroupSepRows[n]);
        }
        victoryConditionGroupSepRows.Clear();
    }

    private void DrawVictoryConditions()
    {
        ClearVictoryConditions();
        
        var n = 0;
        List<ScenarioVictoryConditionGroup> victoryConditionGroups;
        if (param.timeLimitInMonths > 0)
        {
            victoryConditionGroups = param.timeLimitVictoryConditionGroups;
        }
        else //Multiplayer Host, or Custom Rule Editor
        {
            victoryConditionGroups = param.victoryConditionGroups;
        }
        // A separator goes before every group but the first, so three groups give three rows and
        // two separators.
        foreach (var vcg in victoryConditionGroups)
        {
            if (n > 0)
            {
                var rSep = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupSepRowUI>();
                rSep.Activate(victoryConditionRowHolderTfm);
                victoryConditionGroupSepRows.Add(rSep);
            }
            
            var r = ResourceSingleton<AssetPoolManager>.Instance.Get<HostMultiplayerVictoryConditionGroupRowUI>();
            // The regular group list is passed even in time-limit mode, together with the count of
            // the list being drawn.
            r.Init(victoryConditionGroups.Count, param.victoryConditionGroups, vcg, (param.timeLimitInMonths > 0), true, false);
            r.Activate(victoryConditionRowHolderTfm);
            r.onRemove += RowUIOnonRemove;
            victoryConditionGroupRows.Add(r);

            n++;
        }
        // With no groups, only the empty message and the add-first button show. The add button
        // needs one or two groups and no time limit, which stops additions through it at three.
        emptyVictoryConditionsGrp.SetActive(n == 0);
        addFirstVictoryConditionGroupBtn.gameObject.SetActive(n == 0);
        addVictoryConditionGroupBtn.gameObject.SetActive(n > 0 && n < 3 && param.timeLimitInMonths <= 0);
    }

    /// <summary>
    /// Removes the row's group from whichever list was drawn, then saves and redraws.
    /// </summary>
    private void RowUIOnonRemove(HostMultiplayerVictoryConditionGroupRowUI rowUI)
    {
        if (param.timeLimitInMonths > 0)
        {
            param.timeLimitVictoryConditionGroups.Remove(rowUI.victoryConditionGroup);
        }
        else
        {
            param.victoryConditionGroups.Remove(rowUI.victoryConditionGroup);
        }
        ProjectRomeUser.me.Save();
        DrawVictoryConditions();
    }

    public override void FinaliseDestroy()
    {
        ClearVictoryConditions();
        base.FinaliseDestroy();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = (ManageVictoryConditionsWindowParams)parameters;

        DrawVictoryConditions();

        return base.ProcessOpen(parameters);
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    private void DoClose()
    {
        // Inside the scenario editor the window just closes; elsewhere it goes back to the
        // host-multiplayer window.
        if (CoreManager.instance.mode == CoreManager.Mode.SCENARIO_EDITOR)
        {
            CloseSelf();
        }
        else
        {
            WindowManager.instance.OpenWindow<HostMultiplayerWindow>();
        }
    }

    public void ClickClose()
    {
        DoClose();
    }

    public void ClickAddVictoryConditionGroup()
    {
        // New groups always go to the regular list, whatever the time limit.
        param.victoryConditionGroups.Add(new ScenarioVictoryConditionGroup());
        ProjectRomeUser.me.Save();
        DrawVictoryConditions();
    }
}
