/*
 * Shows a researcher with a power pack and a research clip posed from elapsed game ticks while it
 * processes. Before base setup, OnCreation measures the clip in ticks, selects the clip if the
 * unit is already processing, and initialises the power pack. CustomUpdate refreshes the pack on
 * each accepted update and on fuel events, and poses the clip while the animation is dirty.
 * Completion sends the unit back to idle.
 */
using System;
using UnityEngine;

public class ResearcherUnitRender : UnitRender {

    public UnitPowerPackHolder powerPack;

    [Header("Custom Animation")]
    public AnimationClip researchClip;

    private int researchAnimTickCount;

    public override void OnCreation(Entity entity) {
        // The loop length in ticks is the clip length times 60, rounded, so a 2 s clip gives 120
        // ticks. It must be at least 1, because the time calculation divides by it.
        researchAnimTickCount = Mathf.RoundToInt(researchClip.length * 60f);

        if ((entity as Unit).state == Unit.State.WORKER_PROCESSING) {
            curAnimState = anim[researchClip.name];
        }

        // consumptionData stays null when the unit has no worker building.
        BuildingFuelConsumptionData consumptionData = (entity as Unit)?.workerBuilding?.fuelConsumptionData;
        powerPack.Init(entity.ownerData?.owner, consumptionData);

        base.OnCreation(entity);
    }

    public override void Reset() {
        base.Reset();
        powerPack.Reset();
    }

    protected override void OnChangeColour() {
        base.OnChangeColour();
        powerPack.UpdateColour();
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        curAnimState = anim[researchClip.name];
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        OnSetToIdle(true);
    }

    protected override bool IsValidEnergyEffect() {
        return true;
    }
    
    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            if (entityEvent.type == EntityEvent.Type.UnitOnWorkerBuildingFuelUpdated) {
                powerPack.CustomUpdate();
                return true;
            }
        }

        return false;
    }
    #endregion

    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            powerPack.CustomUpdate();
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION && unit.state == Unit.State.WORKER_PROCESSING) {
                // 250 elapsed ticks on a 120-tick loop wrap to 10, so normalizedTime is about
                // 0.083.
                float time = (float)(Game.instance.gameTick - unit.startedProcessingTick) % researchAnimTickCount / researchAnimTickCount;

                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }

            return true;
        }

        return false;
    }
}
