/*
 * Shows one enemy player and that player's buildings within range of a military building, with
 * controls to declare war. Init takes the building, the enemy buildings and the enemy player, sets
 * the title and status, and fills pooled range rows whose index is their position in the list.
 * Activate listens for playerRelationshipChanged through GameEventAggregator to refresh the
 * status, and Deactivate stops listening. Button clicks record user commands rather than changing
 * game state directly.
 */
#region --- using ---
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MiroRix.UI;
#endregion

public class EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI : AssetPoolItem
{
    #region --- VARIABLES ---
    #region --- Public ---
    public Image titleColourImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI statusLbl;

    public Transform buildingsRowHolder;

    public Button declareWarBtn;
    public Button startAttackingBtn;
    public Button stopAttackingBtn;
    #endregion

    #region --- Private ---

    private Building building;
    /// <summary>
    /// Stored by reference, so the Clear in Deactivate empties the list the caller passed in.
    /// </summary>
    private List<Building> enemyBuildings;
    private Player enemyPlayer;

    private List<EntityBuildingMilitaryDataRangeBuildingsRowUI> rangeBuildingsRows = new List<EntityBuildingMilitaryDataRangeBuildingsRowUI>();

    #endregion
    #endregion

    #region --- METHODS ---

    //================= INITIALISE =================
    #region --- Initialise ---
    public void Init(Building parentBuilding, List<Building> enemyBuildings, Player enemyPlayer)
    {
        building = parentBuilding;
        this.enemyBuildings = enemyBuildings;
        this.enemyPlayer = enemyPlayer;

        // The status text uses enemyBuildings.Count, so enemyBuildings must be set before this
        // call.
        RefreshStatus();
        DrawBuildings();
        Refresh();
    }

    public override void Activate()
    {
        base.Activate();
        GameEventAggregator.Listen(this, "playerRelationshipChanged", () =>
        {
            RefreshStatus();
        });
    }
    public override void Deactivate()
    {
        building = null;
        enemyBuildings.Clear();
        enemyPlayer = null;
        GameEventAggregator.StopListening(this, "playerRelationshipChanged");
        base.Deactivate();
    }
    #endregion

    #region  --- Rows ---
    private void ClearRows()
    {
        int numRows = rangeBuildingsRows.Count;
        // Counts down from the last row, returning each to the pool before the list is cleared.
        while (numRows-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(rangeBuildingsRows[numRows]);
        }
        rangeBuildingsRows.Clear();
    }

    private void DrawBuildings()
    {
        ClearRows();
        for (int i = 0; i < enemyBuildings.Count; i++)
        {
            EntityBuildingMilitaryDataRangeBuildingsRowUI rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingMilitaryDataRangeBuildingsRowUI>();
            // The loop index becomes the row's proximity index, so the order of enemyBuildings
            // decides which row counts as nearest (index 0).
            rowUI.Init(building, enemyBuildings[i], i);
            rowUI.Activate(buildingsRowHolder);
            rangeBuildingsRows.Add(rowUI);
        }
    }
    #endregion

    #region --- OnGameEvents

    private void RefreshStatus()
    {
        // Relationship as seen by the building's owner toward the enemy player.
        PlayerRelationship.Status status = building.ownerData.owner.GetRelationship(enemyPlayer).status;
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(enemyPlayer.colourId, out Color col))
        {
            titleColourImg.color = col;
        }
        titleLbl.text = enemyPlayer.name + " (" + status.ToString() + ")";
        // The declare-war button is hidden once the two players are at war.
        declareWarBtn.gameObject.SetActive(status != PlayerRelationship.Status.WAR);

        switch (status)
        {
            case PlayerRelationship.Status.WAR:
            {
                statusLbl.text = "Enemy engaged!";
                break;
            }
            case PlayerRelationship.Status.PEACE:
            {
                statusLbl.text = "Declare war to attack!";
                break;
            }
            case PlayerRelationship.Status.ALLIES:
            {
                statusLbl.text = "You are allies with " + enemyPlayer.name;
                break;
            }
        }

        // Shows the count with a plural suffix: 1 gives "1 building in range:", 3 gives "3
        // buildings in range:".
        statusLbl.text = enemyBuildings.Count + " building" + (enemyBuildings.Count != 1 ? "s" : "") + " in range:";
    }
    #endregion

    #region --- REFRESH ---
    public void Refresh()
    {
        startAttackingBtn.gameObject.SetActive(false);
        stopAttackingBtn.gameObject.SetActive(false);

        int numRows = rangeBuildingsRows.Count;
        while (numRows-- > 0)
        {
            rangeBuildingsRows[numRows].Refresh();
        }
    }
    #endregion

    #region --- UI EVENTS ---
    public void ClickStartAttacking()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingMilitaryFireUserCommand(building, enemyPlayer, true), Player.me);
    }
    public void ClickStopAttacking()
    {
        Game.instance.RecordUserCommand(new ChangeBuildingMilitaryFireUserCommand(building, enemyPlayer, false), Player.me);
    }
    public void ClickDeclareWar()
    {
        // In a tutorial that locks war, an alert is shown and no command is recorded.
        if (Game.instance.tutorialManager2 != null)
        {
            if (Game.instance.tutorialManager2.isDeclareWarLocked)
            {
                WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
                {
                    message = "You can't declare war in this scenario."
                });
		        return;
            }
        }
        // Recorded on behalf of the building's owner, whereas the attack commands are recorded for
        // Player.me.
        Game.instance.RecordUserCommand(new ChangePlayerRelationshipUserCommand(building.ownerData.owner, enemyPlayer, PlayerRelationship.Status.WAR), building.ownerData.owner);
    }
    #endregion

    #endregion
}
