/*
 * Shows progress toward recovering crashed colony ships, for a player or for a team. Both Init
 * overloads set the title and colours and then call RefreshState. The player overload also picks
 * the human or AI icon and stores isTeamMode. RefreshState counts every crashed colony ship in the
 * game, counts those whose recoveringPlayer is this row's player, and from those two numbers sets
 * the label, the bar and the completion marker.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryRecoverCrashedColonyShipRowEntryRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public Image activePlayerImg;
    public Image inactivePlayerImg;
    public Image activeAIImg;
    public TextMeshProUGUI progressLbl;
    public SlicedFilledImage progressBarImg;
    public float progressImgOpacity;
    public GameObject completeGrp;
    public Image successImg;

    private ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo;
    private Player player;
    private Team team;
    private bool isTeamMode;

    /// <summary>
    /// When isTeamMode is true the label shows only the recovered count. When it is false it shows
    /// "recovered/total".
    /// </summary>
    public void Init(ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo, Player player, bool isTeamMode)
    {
        this.recoverCrashedColonyShipInfo = recoverCrashedColonyShipInfo;
        this.player = player;
        this.isTeamMode = isTeamMode;
        var col = player.colourId.ToColour1();
        activePlayerImg.color = col;
        inactivePlayerImg.color = col;
        activeAIImg.color = col;
        successImg.color = col;
        // Multiplying by the opacity scales every channel, alpha included, so the bar is a dimmer
        // version of the player colour.
        progressBarImg.color = col * this.progressImgOpacity;
        bool isAI = player.ai2 != null;
        this.activePlayerImg.gameObject.SetActive(!isAI);
        this.inactivePlayerImg.gameObject.SetActive(false);
        this.activeAIImg.gameObject.SetActive(isAI);

        titleLbl.text = player.name;
        RefreshState();
    }

    /// <summary>
    /// This overload sets only the title and the three icon colours. It does not touch the success
    /// image, the bar colour or which icon is visible.
    /// </summary>
    public void Init(ScenarioVictoryRecoverCrashedColonyShipInfo recoverCrashedColonyShipInfo, Team team)
    {
        this.recoverCrashedColonyShipInfo = recoverCrashedColonyShipInfo;
        this.team = team;
        this.titleLbl.text = team.name;
        var colour = team.colourId.ToColour1();
        this.activePlayerImg.color = colour;
        this.inactivePlayerImg.color = colour;
        this.activeAIImg.color = colour;

        RefreshState();
    }

    public override void Deactivate()
    {
        base.Deactivate();
        this.recoverCrashedColonyShipInfo = null;
        this.player = null;
        this.team = null;
    }

    public void RefreshState()
    {
        // If no floras exist under the crashed colony ship id, both counters stay at 0.
        int recoveredCrashedColanyShips = 0;
        int totalCrashedColanyShips = 0;
        if (Game.instance.TryGetFlorasById(FloraID.Crashed_Colony_Ship, out List<Flora> crashedColonyShipFloras))
        {
            totalCrashedColanyShips = crashedColonyShipFloras.Count;
            foreach (var floraComponent in crashedColonyShipFloras)
            {
                // The total counts every flora under the id, but only those that are
                // CrashedColonyShip instances can add to the recovered count. For example, with
                // three floras and one recovered by this player, the label reads "1/3" and the bar
                // fills to 0.333.
                if (floraComponent is CrashedColonyShip)
                {
                    var crashedColonyShip = (CrashedColonyShip)floraComponent;

                    if (crashedColonyShip.recoveringPlayer == player)
                    {
                        recoveredCrashedColanyShips++;
                    }
                }
            }
        }

        // Completion means the recovered count has reached the total count.
        bool isComplete = recoveredCrashedColanyShips >= totalCrashedColanyShips;
        completeGrp.SetActive(isComplete);

        if (this.isTeamMode)
        {
            this.progressLbl.text = recoveredCrashedColanyShips.ToString();
        }
        else
        {
            this.progressLbl.text = ReusableData.FormatString("{0}/{1}", recoveredCrashedColanyShips, totalCrashedColanyShips);
        }

        // Min caps the fill at 1.
        float imgValue = Mathf.Min(recoveredCrashedColanyShips / (float)totalCrashedColanyShips, 1.0f);
        progressBarImg.fillAmount = imgValue;
    }
}
