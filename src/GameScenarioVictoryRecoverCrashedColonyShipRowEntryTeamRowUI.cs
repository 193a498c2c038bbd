/*
 * Shows a team's title and colour and lists one pooled recovery entry for each team member
 * underneath. Init stores the info and team, then refreshes. Activate refreshes again, so each
 * activation rebuilds the member entries from the current team list. Deactivate returns the member
 * entries to the pool after clearing the references.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryRecoverCrashedColonyShipRowEntryTeamRowUI : AssetPoolItem {

    public Image backgroundImg;
    public Image teamIconImg;
    public TextMeshProUGUI titleLbl;
    public Transform playerHolderTfm;

    private ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo;
    private Team team;

    private List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI>();

    public void Init(ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo, Team team)
    {
        this.recoverCrashedColonyShipInfo = recoverCrashedColonyShipInfo;
        this.team = team;
        this.titleLbl.text = team.name;
        var colour = team.colourId.ToColour1();
        this.teamIconImg.color = colour;

        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
        Refresh();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        this.recoverCrashedColonyShipInfo = null;
        this.team = null;
        ClearPlayerRows();
    }

    void ClearPlayerRows()
    {
        for (var i = playerEntryRowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(playerEntryRowUIs[i]);
        }
        playerEntryRowUIs.Clear();
    }

    public void Refresh()
    {
        // Rebuilding clears the old entries first, so repeated refreshes never stack duplicate
        // member entries.
        ClearPlayerRows();
        foreach (Player player in team.players)
        {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI>();
            // Passing true makes each member entry show only a bare count instead of a
            // "recovered/total" fraction.
            rowUI.Init(this.recoverCrashedColonyShipInfo, player, true);
            rowUI.Activate(playerHolderTfm);
            playerEntryRowUIs.Add(rowUI);
        }
    }
}
