/*
 * Shows the most-victory-points condition as a titled row with pooled entries, one per team when
 * teams exist or one per player otherwise. Init stores the condition info, toggles the background
 * and header, sets the title, enables the object and builds the entries. While enabled, the row
 * listens for point changes and runestone control changes and passes both down to its entries.
 * Deactivate returns every entry to the pool before dropping the info.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameScenarioVictoryMostVictoryPointsRowUI : AssetPoolItem
{
    public GameObject backgroundGrp;
    public GameObject headerGrp;
    public TextMeshProUGUI titleLbl;
    public Transform playerRowHolderTfm;

    private ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo;
    private List<GameScenarioVictoryMostVictoryPointsRowEntryRowUI> rowUIs = new List<GameScenarioVictoryMostVictoryPointsRowEntryRowUI>();
    private List<GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI> teamRowUIs = new List<GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI>();

    public void Init(ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo, bool isFull = true)
    {
        this.victoryMostVictoryPointsInfo = victoryMostVictoryPointsInfo;
        backgroundGrp.SetActive(isFull);
        headerGrp.SetActive(isFull);
        titleLbl.text = victoryMostVictoryPointsInfo.GetDescription();
        gameObject.SetActive(true);
        DrawRows();
    }

    public override void Deactivate()
    {
        ClearRows();
        victoryMostVictoryPointsInfo = null;
        base.Deactivate();
    }

    #region Event aggregator callbacks

    void OnEnable()
    {
        // Both events carry a payload: the player who scored, or the runestone whose control
        // changed.
        GameEventAggregator.Listen<Player>(this, "meVictoryPointsChanged", VictoryPointsData_onPointsChanged);
        GameEventAggregator.Listen<Runestone>(this, "runestoneControlChanged", OnRunestoneControlChanged);
        // Both handlers run once with null so the entries show current data without playing any
        // highlight.
        VictoryPointsData_onPointsChanged(null);
        OnRunestoneControlChanged(null);
    }

    /// <summary>
    /// The sum covers all players, not just the one affected by the event. It is pushed only to the
    /// player rows. Team rows are refreshed and recompute their own totals on refresh.
    /// </summary>
    private void OnRunestoneControlChanged(Runestone obj)
    {
        int totalSmallRunestonesControlled = 0;
        int totalLargeRunestonesControlled = 0;
        // Sums across every player in the game. For example, small counts of 2, 0 and 1 give a
        // total of 3.
        foreach (Player player in Game.instance.playerManager.players)
        {
            player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Small_Runestone, out int smallActiveAmount);
            totalSmallRunestonesControlled += smallActiveAmount;

            player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Large_Runestone, out int largeActiveAmount);
            totalLargeRunestonesControlled += largeActiveAmount;
        }
        foreach (GameScenarioVictoryMostVictoryPointsRowEntryRowUI rowUI in rowUIs)
        {
            rowUI.OnRunestoneControlChanged(totalSmallRunestonesControlled, totalLargeRunestonesControlled);
        }
        foreach (GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI teamRowUI in teamRowUIs)
        {
            // Passing null means no team row plays its highlight for a runestone change.
            teamRowUI.OnPointsChanged(null);
        }
    }

    void OnDisable()
    {
        GameEventAggregator.StopListening(this, "meVictoryPointsChanged");
        GameEventAggregator.StopListening(this, "runestoneControlChanged");
    }

    void VictoryPointsData_onPointsChanged(Player player)
    {
        // The scorer is forwarded to every entry, and each entry decides for itself whether to
        // highlight.
        foreach(GameScenarioVictoryMostVictoryPointsRowEntryRowUI rowUI in rowUIs)
        {
            rowUI.OnPointsChanged(player);
        }

        foreach (GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI rowUI in teamRowUIs)
        {
            rowUI.OnPointsChanged(player);
        }
    }
    #endregion

    #region private

    void ClearRows()
    {
        // Entries are handed back to the pool before the list is cleared, so the lists hold only
        // entries this row owns.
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

        // Team rows work out their own runestone totals when they refresh, so the totals are only
        // computed here for the per-player layout.
        if (Game.instance.playerManager.teams.Count > 0)
        {
            foreach (Team team in Game.instance.playerManager.teams)
            {
                GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI>();
                rowUI.Init(victoryMostVictoryPointsInfo, team);
                rowUI.Activate(playerRowHolderTfm);
                teamRowUIs.Add(rowUI);
            }
        }
        else
        {
            // These totals are summed once before the loop and given unchanged to every player
            // entry.
            int totalSmallRunestonesControlled = 0;
            int totalLargeRunestonesControlled = 0;
            foreach (Player player in Game.instance.playerManager.players)
            {
                player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Small_Runestone, out int smallActiveAmount);
                totalSmallRunestonesControlled += smallActiveAmount;

                player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Large_Runestone, out int largeActiveAmount);
                totalLargeRunestonesControlled += largeActiveAmount;
            }
            foreach (Player player in Game.instance.playerManager.players)
            {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowEntryRowUI>();
                rowUI.Init(victoryMostVictoryPointsInfo, player, totalSmallRunestonesControlled, totalLargeRunestonesControlled);
                rowUI.Activate(playerRowHolderTfm);
                rowUIs.Add(rowUI);
            }
        }

    }
    #endregion
}
