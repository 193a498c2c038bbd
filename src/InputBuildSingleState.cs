/*
 * Places one building of a given type outside the normal build flow, such as a harbour for an
 * expedition boat. SetSingleBuilding stores the type, age, boat and land rule, then creates and
 * positions the preview. BuildDeployCommand then turns placement into a command that starts free
 * construction and queues a command handing the boat to the new building.
 */
using UnityEngine;
using System.Linq;


public class InputBuildSingleState : InputBuildState
{
    // For use from outside building, like Expedition Boat placement
    TransportBoat boat;
    public InputBuildSingleState(InputManager.InputMode inputMode, bool isDebug)
        : base(inputMode, isDebug)
    {

    }

    public override void UnInitGame()
    {
        base.UnInitGame();
        // Drop the boat so a later session cannot reuse it.
        boat = null;
    }


    /// <summary>
    /// Scrolling is ignored, so the single building type cannot be cycled.
    /// </summary>
    override public void OnScrollLeft()
    {
    }

    override public void OnScrollRight()
    {
    }

    public void SetSingleBuilding(BuildingID buildingTypeId, TransportBoat boat, Age newAge)
    {
        currentBuildingTypeId = buildingTypeId;

        this._currentAge = newAge;

        currentBuildingInfo = currentBuildingTypeId.ToInfo();

        this.boat = boat;

        // A beach landing harbour may also go on unowned land; every other type requires
        // owned land.
        this.territoryOwnershipRequirementType = buildingTypeId == BuildingID.Harbour_Beach_Landing ? TerritoryOwnershipRequirementType.PlayerOwnerOrUnowned : TerritoryOwnershipRequirementType.PlayerOwned;
        // The preview needs the type and land rule set above, and the forced update places it at
        // once.
        CreateTempBuilding();
        UpdateBuilding(isForce: true);
    }
    protected override CreateBuildingUserCommand BuildDeployCommand(FloorTileLayer useFloorTileLayer, bool isFlipped, bool isCreateFlag)
    {
        // The caller's isCreateFlag is replaced with whether the type is a harbour.
        CreateBuildingUserCommand cmd = base.BuildDeployCommand(useFloorTileLayer, isFlipped, currentBuildingTypeId.IsHarbour());

        cmd.initialState = Building.State.UNDER_FREE_CONSTRUCTION;
        cmd.queuedCmd = new AssignExpeditionBoatNewHarbourUserCommand(null, this.boat);
        return cmd;
    }

}
