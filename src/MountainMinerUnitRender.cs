/*
 * Shows a mountain miner. A power pack is tied to the worker building's fuel data; it is
 * recoloured and reset with the unit and refreshed on fuel-update events. The face switches to
 * default when processing starts and to happy when it ends.
 */
using System;
using UnityEngine;

public class MountainMinerUnitRender : UnitRender {

    public UnitPowerPackHolder powerPack;

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        MountainMinerUnit unit = entity as MountainMinerUnit;
        // consumptionData stays null when the entity is not a MountainMinerUnit or has no worker
        // building.
        BuildingFuelConsumptionData consumptionData = unit?.workerBuilding?.fuelConsumptionData;
        powerPack.Init(entity.ownerData?.owner, consumptionData);
    }

    public override void Reset() {
        base.Reset();
        powerPack.Reset();
    }

    protected override void OnChangeColour() {
        base.OnChangeColour();
        powerPack.UpdateColour();
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        ChangeFace(BotFace.FaceType.HAPPY);
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        ChangeFace(BotFace.FaceType.DEFAULT);
    }

    protected override bool IsValidEnergyEffect() {
        return true;
    }
    
    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent) {
        // The fuel event is handled here only when the base returns false for it.
        if (!base.ProcessEvent(entityEvent)) {
            if (entityEvent.type == EntityEvent.Type.UnitOnWorkerBuildingFuelUpdated) {
                powerPack.CustomUpdate();
                return true;
            }
        }

        return false;
    }
    #endregion
}
