/*
 * Shows one scenario victory condition as a titled row with one pooled entry row per team, or per
 * player when there are no teams, and keeps those entries current while cash changes. Init stores
 * the condition info, shows or hides the background and header, sets the title, enables the object
 * and then builds the entries with DrawRows. While enabled, the row listens for
 * "meCashMoneyChanged" and tells every entry to refresh. Deactivate hands all entries back to the
 * pool before dropping the info and deactivating itself.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioVictoryMostCashMoneyRowUI : AssetPoolItem
{
    public GameObject backgroundGrp;
    public GameObject headerGrp;
    public TextMeshProUGUI titleLbl;
    public Transform playerRowHolderTfm;

    private ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo;
    private List<GameScenarioVictoryMostCashMoneyRowEntryRowUI> rowUIs = new List<GameScenarioVictoryMostCashMoneyRowEntryRowUI>();
    private List<GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI>();

    /// <summary>
    /// Passing isFull as false hides the background and header, giving a bare list of entries under
    /// the title. If the object was inactive, SetActive(true) runs OnEnable before DrawRows, so
    /// that first refresh may touch stale or empty lists.
    /// </summary>
    public void Init(ScenarioVictoryMostCashMoneyInfo victoryMostCashMoneyInfo, bool isFull = true)
    {
        this.victoryMostCashMoneyInfo = victoryMostCashMoneyInfo;
        backgroundGrp.SetActive(isFull);
        headerGrp.SetActive(isFull);
        titleLbl.text = victoryMostCashMoneyInfo.GetDescription();
        gameObject.SetActive(true);
        DrawRows();
    }

    public override void Deactivate()
    {
        // Entries are returned to the pool first, while the lists still hold them, so none stay
        // attached to this row once it goes back to the pool.
        ClearRows();
        victoryMostCashMoneyInfo = null;
        base.Deactivate();
    }

    #region Event aggregator callbacks

    void OnEnable()
    {
        GameEventAggregator.Listen(this, "meCashMoneyChanged", CashMoneyData_onCashChanged);
        // Refreshes at once so the entries show the current cash when the row becomes visible,
        // without waiting for the next change event.
        CashMoneyData_onCashChanged();
    }

    void OnDisable() {
        GameEventAggregator.StopListening(this, "meCashMoneyChanged");
    }

    void CashMoneyData_onCashChanged()
    {
        foreach (GameScenarioVictoryMostCashMoneyRowEntryRowUI rowUI in this.rowUIs)
        {
            rowUI.Refresh();
        }

        foreach (GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI teamRowUI in this.teamRowUIs)
        {
            teamRowUI.Refresh();
        }
    }
    #endregion

    #region private

    void ClearRows()
    {
        // Each pooled entry is handed back to the pool manager before the list is emptied, so the
        // lists only ever hold entries this row currently owns.
        for (var i = rowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rowUIs[i]);
        }
        this.rowUIs.Clear();

        for (var i = teamRowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(teamRowUIs[i]);
        }
        this.teamRowUIs.Clear();
    }

    void DrawRows()
    {
        ClearRows();

        // Any team at all switches the whole row to team entries, and then no player entries are
        // built. For example, two teams give two team entries even if there are six players.
        if (Game.instance.playerManager.teams.Count > 0)
        {
            foreach (Team team in Game.instance.playerManager.teams)
            {
                GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowEntryTeamRowUI>();
                rowUI.Init(victoryMostCashMoneyInfo, team);
                // Init runs before Activate, so the entry already has its data when it is placed
                // under the holder transform.
                rowUI.Activate(playerRowHolderTfm);
                teamRowUIs.Add(rowUI);
            }
        }
        else
        {
            foreach (Player player in Game.instance.playerManager.players)
            {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostCashMoneyRowEntryRowUI>();
                rowUI.Init(victoryMostCashMoneyInfo, player);
                rowUI.Activate(playerRowHolderTfm);
                rowUIs.Add(rowUI);
            }
        }
    }
    #endregion
}
