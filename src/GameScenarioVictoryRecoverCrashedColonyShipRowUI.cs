/*
 * Shows the recover-crashed-colony-ship condition as a titled row, with team entries when any team
 * exists and player entries otherwise. Init stores the condition info, sets the title, enables the
 * object and builds the entries. While enabled, the row listens for "meCrashedColonyShipRecovered"
 * and updates the entries. Unlike the sibling rows, enabling does not run an immediate refresh, so
 * entries show what they computed when they were built.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioVictoryRecoverCrashedColonyShipRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public Transform playerRowHolderTfm;

    /// <summary>
    /// Holds the condition info from Init and passes it to every entry this row builds.
    /// </summary>
    private ScenarioVictoryRecoverCrashedColonyShipInfo victoryDominationInfo;
    private List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI> rowUIs = new List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI>();
    private List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryTeamRowUI>();

    public void Init(ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo)
    {
        this.victoryDominationInfo = recoverCrashedColonyShipInfo;
        titleLbl.text = recoverCrashedColonyShipInfo.GetDescription();
        gameObject.SetActive(true);
        DrawRows();
    }

    public override void Deactivate()
    {
        ClearRows();
        victoryDominationInfo = null;
        base.Deactivate();
    }

    #region Event aggregator callbacks

    void OnEnable()
    {
        GameEventAggregator.Listen(this, "meCrashedColonyShipRecovered", this.OnCrashedColonyShipRecovered);
    }

    void OnDisable()
    {
        GameEventAggregator.StopListening(this, "meCrashedColonyShipRecovered");
    }

    /// <summary>
    /// Top-level player rows are refreshed; team rows are rebuilt. Team member rows update when
    /// their team row refreshes or activates.
    /// </summary>
    void OnCrashedColonyShipRecovered()
    {
        if (teamRowUIs.Count > 0)
        {
            // DrawRows runs Init on fresh team rows, and each team row's refresh rebuilds its
            // member entries with new counts.
            DrawRows();
            return;
        }
        foreach (GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI rowUI in rowUIs)
        {
            rowUI.RefreshState();
        }
    }
    #endregion

    #region private

    void ClearRows()
    {
        // Team rows are returned first, and their own Deactivate returns their member entries to
        // the pool.
        for (var i = teamRowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]);
        }
        this.teamRowUIs.Clear();

        for (var i = rowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUIs[i]);
        }
        this.rowUIs.Clear();
    }

    void DrawRows()
    {
        ClearRows();

        if (Game.instance.playerManager.teams.Count > 0)
        {
            foreach (Team team in Game.instance.playerManager.teams)
            {
                GameScenarioVictoryRecoverCrashedColonyShipRowEntryTeamRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryRecoverCrashedColonyShipRowEntryTeamRowUI>();
                rowUI.Init(victoryDominationInfo, team);
                rowUI.Activate(playerRowHolderTfm);
                teamRowUIs.Add(rowUI);
            }
        }
        else
        {
            foreach (Player player in Game.instance.playerManager.players)
            {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI>();
                // Passing false makes each top-level player entry show "recovered/total" rather
                // than a bare count.
                rowUI.Init(victoryDominationInfo, player, false);
                rowUI.Activate(playerRowHolderTfm);
                rowUIs.Add(rowUI);
            }
        }
    }
    #endregion
}
