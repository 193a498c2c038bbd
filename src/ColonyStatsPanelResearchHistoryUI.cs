/*
 * A panel listing research history rows built from the player's researchStatEntries. On each draw,
 * the pooled rows of this type are reset and one fresh row is built for each entry that is
 * included. While the panel is open, the researched-tech event triggers a redraw.
 */
using System.Collections.Generic;
using ChartAndGraph;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class ColonyStatsPanelResearchHistoryUI : CorePanelUI
{
    public GameObject emptyGrp;
    public Transform rowHolderTfm;

    bool isOpen = false;

    List<ColonyStatsPanelResearchHistoryRowUI> rowUIs = new List<ColonyStatsPanelResearchHistoryRowUI>();

    public override void InitGame()
    {
        GameEventAggregator.Listen(this, "meResearchedTech", OnResearchedTech);

        base.InitGame();
    }

    public void Open()
    {
        DrawRows();
        Refresh();
        gameObject.SetActive(true);

        isOpen = true;
    }

    public override void Close()
    {
        base.Close();
        isOpen = false;
    }

    void OnResearchedTech()
    {
        if (!isOpen)
            return;

        DrawRows();
    }

    void ClearRows()
    {
        // Resets the pooled rows of this type through the pool manager and empties the local list,
        // so each draw starts with no rows.
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ColonyStatsPanelResearchHistoryRowUI>();
        rowUIs.Clear();
    }

    void DrawRows()
    {
        ClearRows();

        foreach (PlayerResearchStatsEntry researchStatsEntry in Player.me.researchStatEntries)
        {
            Debug.LogFormat("researchStatsEntry: {0}", researchStatsEntry.techId);
            // An entry is listed when it has a completion tick, or when its start tick is zero or
            // less. An entry that started at a positive tick and has not completed is skipped.
            if (researchStatsEntry.completeResearchTick != 0 || researchStatsEntry.startResearchTick <= 0)
            {
                ColonyStatsPanelResearchHistoryRowUI itemArrivalRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ColonyStatsPanelResearchHistoryRowUI>();
                itemArrivalRowUI.Init(researchStatsEntry);
                itemArrivalRowUI.Activate(rowHolderTfm);
                rowUIs.Add(itemArrivalRowUI);
            }
        }

        // The empty group shows only when no entry passed the check.
        emptyGrp.SetActive(rowUIs.Count == 0);
    }

    public void Refresh()
    {
    }
}
