/*
 * Shows one player's victory points as a number and a bar scaled against the best score in the
 * game, plus that player's counts of active small and large runestones. Init tints the icons and
 * bar with the player colour, picks the human or AI icon and then refreshes. Refresh reads live
 * player data each time, so Activate and both change handlers just call it again. OnPointsChanged
 * also plays a highlight when the scoring player is the one this row shows.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryMostVictoryPointsRowEntryRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public Image activePlayerImg;
    public Image inactivePlayerImg;
    public Image activeAIImg;
    public TextMeshProUGUI progressLbl;
    public SlicedFilledImage progressBar;

    /// <summary>
    /// Multiplies the player colour for the bar. Unity scales every channel, alpha included, so 0.5
    /// gives a half-bright, half-opaque bar.
    /// </summary>
    public float progressImgOpacity;
    public GameObject smallRunestoneCountContentGrp;
    public GameObject largeRunestoneCountContentGrp;
    public TextMeshProUGUI activeSmallRunestoneCountLbl;
    public TextMeshProUGUI activeLargeRunestoneCountLbl;
    public Animator highlightAnimator;

    private ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo;
    private Player player;
    private int totalSmallRunestonesAmount;
    private int totalLargeRunestonesAmount;

    public void Init(ScenarioVictoryMostVictoryPointsInfo victoryMostVictoryPointsInfo, Player player
        , int totalSmallRunestonesControlled, int totalLargeRunestonesControlled)
    {
        this.victoryMostVictoryPointsInfo = victoryMostVictoryPointsInfo;
        this.player = player;
        this.totalSmallRunestonesAmount = totalSmallRunestonesControlled;
        this.totalLargeRunestonesAmount = totalLargeRunestonesControlled;
        this.titleLbl.text = ReusableData.FormatString("{0}", player.name);
        Debug.LogFormat("Init() - player.name: {0}", player.name);
        this.progressBar.color = player.colourId.ToColour1() * this.progressImgOpacity;

        this.activePlayerImg.color = player.colourId.ToColour1();
        this.inactivePlayerImg.color = player.colourId.ToColour1();
        this.activeAIImg.color = player.colourId.ToColour1();
        // A player counts as AI when ai2 is set. The inactive icon is always hidden here, so
        // exactly one of the two remaining icons shows.
        bool isAI = player.ai2 != null;
        this.activePlayerImg.gameObject.SetActive(!isAI);
        this.inactivePlayerImg.gameObject.SetActive(false);
        this.activeAIImg.gameObject.SetActive(isAI);

        Refresh();
    }

    public override void Activate()
    {
        // Refreshes after base activation so a row reused from the pool shows current values
        // rather than those from its last use.
        base.Activate();
        Refresh();
    }

    public override void Deactivate()
    {            
        base.Deactivate();
        this.victoryMostVictoryPointsInfo = null;
        this.player = null;
    }

    /// <summary>
    /// Stores the totals and redraws. Refresh itself reads this player's runestone counts directly.
    /// </summary>
    public void OnRunestoneControlChanged(int totalSmallRunestonesAmount, int totalLargeRunestonesAmount)
    {
        this.totalSmallRunestonesAmount = totalSmallRunestonesAmount;
        this.totalLargeRunestonesAmount = totalLargeRunestonesAmount;
        Refresh();
    }

    public void OnPointsChanged(Player scoringPlayer)
    {
        // Only the row of the player who scored plays the highlight. A null scorer, which the
        // parent sends when it is enabled, just redraws.
        if (scoringPlayer == this.player)
        {
            TriggerPoints();
        }

        Refresh();
    }

    private void TriggerPoints()
    {
        highlightAnimator.SetTrigger("Prompt");
    }

    public void Refresh()
    {
        // Starts at 0, so if every total is 0 or less the guard below leaves the bar empty.
        float highestPoints = 0f;
        // In team mode the bar is measured against the best team's summed points, not the best
        // single player. For example, team A has players with 3 and 5 points (8) and team B has 6,
        // so the highest is 8 and a player with 5 fills 5/8 = 0.625 of the bar.
        if (Game.instance.playerManager.isTeamMode)
        {
            foreach(Team team in Game.instance.playerManager.teams)
            {
                float totalPoints = 0f;

                foreach (Player player in team.players)
                {
                    totalPoints += player.victoryPointData.GetAmount();
                }

                if(totalPoints > highestPoints)
                {
                    highestPoints = totalPoints;
                }
            }
        }
        else
        {
            foreach (Player player in Game.instance.playerManager.players)
            {
                float points = player.victoryPointData.GetAmount();

                if (points > highestPoints)
                {
                    highestPoints = points;
                }
            }
        }

        float playerPoints = player.victoryPointData.GetAmount();
        // The guard avoids dividing by zero when nobody has points, and Min keeps the fill at 1 or
        // below.
        float poinsPercentage = highestPoints > 0f ? Mathf.Min(playerPoints / highestPoints, 1f) : 0f;

        // Invariant culture keeps the number's format the same on every locale.
        progressLbl.text = playerPoints.ToString(CultureInfo.InvariantCulture);
        progressBar.fillAmount = poinsPercentage;

        // A missing entry, or a count of 0 or less, shows "0" rather than the stored value.
        if (player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Small_Runestone, out int activeSmallAmount) && activeSmallAmount > 0)
        {
            activeSmallRunestoneCountLbl.text = activeSmallAmount.ToString();
        }
        else
        {
            activeSmallRunestoneCountLbl.text = "0";
        }

        if (player.victoryPointData.activeRunestoneDict.TryGetValue(FloraID.Large_Runestone, out int activeLargeAmount) 
            && activeLargeAmount > 0)
        {
            activeLargeRunestoneCountLbl.text = activeLargeAmount.ToString();
        }
        else
        {
            activeLargeRunestoneCountLbl.text = "0";
        }
    }
}
