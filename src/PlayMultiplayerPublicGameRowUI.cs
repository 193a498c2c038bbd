/*
 * Fills one pooled row for a public multiplayer game and passes it to a listener when Join is
 * clicked. Init stores the game, scenario and host names and the settings as read-only properties,
 * writes the title and host labels, and builds a team or player description. It also counts the AI
 * players so the count label shows active players against open human slots. Deactivate drops the
 * onSelect subscribers and the settings before the row goes back to its pool.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayMultiplayerPublicGameRowUI : AssetPoolItem
{
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI hostLbl;
    public GameObject[] playerIconOnGrps;
    public GameObject[] playerIconOffGrps;
    public TextMeshProUGUI playerDescLbl;
    public TextMeshProUGUI playerCountLbl;

    #region Actions
    public event Action<PlayMultiplayerPublicGameRowUI> onSelect;
    #endregion

    #region Properties
    /// <summary>
    /// Stored for the onSelect listener; the row itself does not display it.
    /// </summary>
    public string gameName { get; private set; }
    public string scenarioName { get; private set; }
    public string hostName { get; private set; }
    public MultiplayerGameSettings gameSettings { get; private set; }
    #endregion
    
    public void Init(string gameName, string scenarioName, string hostName, int activePlayerCount, MultiplayerGameSettings multiplayerGameSettings)
    {
        this.gameName = gameName;
        this.scenarioName = scenarioName;
        this.hostName = hostName;
        this.gameSettings = multiplayerGameSettings;

        titleLbl.text = scenarioName;
        hostLbl.text = hostName;

        // Any team specs mean a team game; otherwise the flat playerSpecs list gives the players.
        var isTeamAsset = multiplayerGameSettings.teamSpecs.Count > 0;
        var totalAIPlayerCount = 0;
        var totalPlayerCount = 0;
        if (isTeamAsset)
        {
            if (multiplayerGameSettings.teamSpecs.Count == 1)
            {
                totalPlayerCount = multiplayerGameSettings.teamSpecs[0].playerSpecs.Count;
                playerDescLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), totalPlayerCount);
            }
            else
            {
                var sb = new StringBuilder();
                for (int i = 0; i < multiplayerGameSettings.teamSpecs.Count; ++i)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendFormat(" {0} ", I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
                    }
                    var teamPlayerCount = multiplayerGameSettings.teamSpecs[i].playerSpecs.Count;
                    // The total is built up only for two or more teams; one team is counted above
                    // and no teams uses the player list below.
                    totalPlayerCount += teamPlayerCount;
                    sb.AppendFormat("{0}P", teamPlayerCount.ToString());
                }

                playerDescLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), sb.ToString());
            }

            // AI players are counted over every team, including the single-team case.
            foreach (var team in multiplayerGameSettings.teamSpecs)
            {
                foreach (var playerSpec in team.playerSpecs)
                {
                    if (playerSpec.isAI)
                        totalAIPlayerCount += 1;
                }
            }
        }
        else
        {
            totalPlayerCount = multiplayerGameSettings.playerSpecs.Count;
            playerDescLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), totalPlayerCount);

            foreach (var playerSpec in multiplayerGameSettings.playerSpecs)
            {
                if (playerSpec.isAI)
                    totalAIPlayerCount += 1;
            }
        }

        // Human slots are all players minus the AI ones, e.g. teams of 2 and 3 with one AI and 2
        // joined show "(2/4)".
        playerCountLbl.text = ReusableData.FormatString("({0}/{1})", activePlayerCount, totalPlayerCount - totalAIPlayerCount);
    }

    public override void Deactivate()
    {
        // Dropping the subscribers stops a reused row from calling the listeners of its previous
        // use.
        onSelect = null;
        gameSettings = null;

        base.Deactivate();
    }

    private void DoClick()
    {
        onSelect?.Invoke(this);
    }

    #region Button Events
    /// <summary>
    /// Join button handler; passes this row, so the listener can read gameSettings and the names.
    /// </summary>
    public void ClickJoin()
    {
        DoClick();
    }
    #endregion
}
