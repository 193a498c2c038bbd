/*
 * Shows one enemy building in range of a military building: its owner's colour, its name and uid,
 * whether it is the nearest or the priority target, and a button to make it the priority. Refresh
 * reads the parent building's military data on every call, so the indicators follow priority
 * changes whenever the list calls it. Clicks move the camera or record priority commands.
 */
#region --- using ---
using UnityEngine;
using UnityEngine.UI;
using TMPro;
#endregion

public class EntityBuildingMilitaryDataRangeBuildingsRowUI : AssetPoolItem
{
    #region --- VARIABLES ---
    #region --- Public ---

    public RawImage iconImg;
    public RawImage playerColImg;
    public TextMeshProUGUI buildingLbl;

    public GameObject nearestIndGrp;
    public RawImage nearestIndImg;

    public GameObject priorityIndGrp;
    public RawImage priorityIndImg;
    public Button priorityBtn;

    #endregion

    #region --- Private ---

    private Building parentBuilding;
    private Building building;
    private int proximityIndex;

    #endregion
    #endregion

    #region --- INITIALISE ---
    public void Init(Building parentBuilding, Building building, int proximityIndex)
    {
        this.parentBuilding = parentBuilding;
        this.building = building;
        this.proximityIndex = proximityIndex;

        // The colour is set only if the owner's colour id is in the dictionary; otherwise the
        // image keeps its current colour.
        if (ResourceSingleton<GlobalAssetManager>.Instance.playerColourPrimaryColDict.TryGetValue(building.ownerData.owner.colourId, out Color col))
        {
            playerColImg.color = col;
        }
        
        Refresh();
    }
    #endregion

    #region --- DEINITIALISE ---
    public override void Deactivate()
    {
        parentBuilding = null;
        building = null;
        base.Deactivate();
    }
    #endregion

    #region --- REFRESH ---
    public void Refresh()
    {
        buildingLbl.text = ReusableData.FormatString("{0} [{1}]", building.GetName(), building.uid);
        // The nearest marker appears only on the first row, and only while no priority building is
        // set; both markers turn red while the parent is attacking.
        nearestIndGrp.SetActive(parentBuilding.militaryData.priorityBuildingToAttack == null && proximityIndex == 0);
        nearestIndImg.color = parentBuilding.militaryData.IsAttacking() ? Color.red : Color.white;
        priorityIndGrp.gameObject.SetActive(parentBuilding.militaryData.priorityBuildingToAttack == building);
        priorityIndImg.color = parentBuilding.militaryData.IsAttacking() ? Color.red : Color.white;
        // The make-priority button is hidden on the current priority row and on the first row.
        priorityBtn.gameObject.SetActive(parentBuilding.militaryData.priorityBuildingToAttack != building && proximityIndex != 0);
    }
    #endregion

    #region --- UI EVENTS ---

    public void ClickGoToBuilding()
    {
        if (building != null)
        {
            // Centres on the ground position of the building's main base layer.
            CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer), 0.35f);
        }
    }

    public void ClickMakePriority()
    {
        Game.instance.RecordUserCommand(new SetBuildingMilitaryPriorityBuildingUserCommand(parentBuilding, building), Player.me);
    }
    /// <summary>
    /// Sends only the parent building, so it clears whatever priority is set, not this row's
    /// building specifically.
    /// </summary>
    public void ClickRemovePriority()
    {
        Game.instance.RecordUserCommand(new RemoveBuildingMilitaryPriorityBuildingUserCommand(parentBuilding), Player.me);
    }
    #endregion
}
