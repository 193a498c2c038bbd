/*
 * Shows a team's combined victory points as a number and a bar relative to the best team, and
 * lists one pooled player entry per team member underneath. Init sets the title and tints the
 * icon, background and bar with the team colour, then refreshes. Each Refresh throws away the
 * member entries and builds them again, so Init followed by Activate builds them twice.
 * OnPointsChanged plays a highlight when the scorer belongs to this team.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryMostVictoryPointsRowEntryTeamRowUI : AssetPoolItem {

    public Image backgroundImg;
    public SlicedFilledImage progressImg;
    public Image teamIconImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI progressLbl;
    public GameObject progressGrp;
    private float maxWidth;
    public Transform playerHolderTfm;
    public Animator highlightAnimator;

    private ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo;
    private Team team;

    private List<GameScenarioVictoryMostVictoryPointsRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryMostVictoryPointsRowEntryRowUI>();

    public void Init(ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo, Team team)
    {
        this.victoryMostVictoryPointsInfo = victoryMostVictoryPointsInfo;
        this.team = team;
        this.titleLbl.text = team.name;
        var colour = team.colourId.ToColour1();
        this.teamIconImg.color = colour;
        // Scaling the colour by 0.4 in every channel makes the background darker and more
        // transparent than the icon and bar.
        this.backgroundImg.color = colour * 0.4f;
        this.progressImg.color = colour;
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
        this.victoryMostVictoryPointsInfo = null;
        this.team = null;
        // The member entries go back to the pool here, so a pooled team row never keeps entries
        // from its last team.
        ClearPlayerRows();
    }

    public void OnPointsChanged(Player scoringPlayer)
    {
        // A null scorer, sent by the parent when it is enabled or when runestone control changes,
        // skips the highlight and only redraws.
        if (scoringPlayer != null && scoringPlayer.team == this.team)
        {
            TriggerPointGainedHighlight();
        }

        Refresh();
    }

    private void TriggerPointGainedHighlight()
    {
        highlightAnimator.SetTrigger("Prompt");
    }

    void ClearPlayerRows()
    {
        for(var i = playerEntryRowUIs.Count - 1; i >= 0; i--)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(playerEntryRowUIs[i]);
        }
        playerEntryRowUIs.Clear();
    }

    public void Refresh()
    {
        // Clearing and rebuilding means each refresh takes fresh entries from the pool and runs
        // their Init with current totals.
        ClearPlayerRows();
        // Finds the best team sum, starting from 0, across every team in the game.
        float highestPoints = 0f;
        foreach (Team team in Game.instance.playerManager.teams)
        {
            float totalPoints = 0f;

            foreach (Player player in team.players)
            {
                totalPoints += player.victoryPointData.GetAmount();
            }

            if (totalPoints > highestPoints)
            {
                highestPoints = totalPoints;
            }
        }

        float teamPoints = 0f;
        // These runestone totals cover every player of every team, not just this team, and the
        // same totals go to each member entry.
        int totalSmallRunestonesControlled = 0;
        int totalLargeRunestonesControlled = 0;
        foreach (Team team in Game.instance.playerManager.teams)
        {
            foreach (Player player in team.players)
            {
                // TryGetValue sets the out value to 0 when the key is missing, so adding it to the
                // total has no effect in that case.
                player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Small_Runestone, out int smallActiveAmount);
                totalSmallRunestonesControlled += smallActiveAmount;

                player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Large_Runestone, out int largeActiveAmount);
                totalLargeRunestonesControlled += largeActiveAmount;
            }
        }
        foreach (Player player in this.team.players)
        {
            teamPoints += player.victoryPointData.GetAmount();
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<GameScenarioVictoryMostVictoryPointsRowEntryRowUI>();
            rowUI.Init(this.victoryMostVictoryPointsInfo, player, totalSmallRunestonesControlled, totalLargeRunestonesControlled);
            rowUI.Activate(playerHolderTfm);
            playerEntryRowUIs.Add(rowUI);
        }
        // For example, a team with 8 points when the best team has 10 gets a fill of 0.8. With no
        // positive best score the fill is 0.
        float security = highestPoints > 0f ? teamPoints / highestPoints : 0f;
        progressLbl.text = teamPoints.ToString(CultureInfo.InvariantCulture);
        progressImg.fillAmount = security;

    }
}
