/*
 * Shows a resource collector with a power pack, one carried-resource model per natural resource
 * type, and a pick-axe strike animation posed from work progress. OnCreation maps each item by its
 * type id and hides them all. RefreshRawMaterial then shows the model for the carried type and
 * picks the carry or idle clip, and the raw-material toggle event repeats this. While the unit
 * processes and its animation is dirty, CustomUpdate poses the strike clip and, at each chop
 * trigger it passes, spawns a clay or general strike effect with a sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class ResourceCollectorUnitRender : UnitRender {

    [Header("Resource Collector")]
    public Transform axeStrikeHolder;
    public List<ResourceCollectorUnitRenderNaturalResourceItem> naturalResourceItems;
    public UnitPowerPackHolder powerPack;

    /// <summary>
    /// OnCreation fills this map, and Reset does not clear it, so a later OnCreation writes the
    /// same keys again. When two items share a type id, the later one in the list wins.
    /// </summary>
    private Dictionary<NaturalResourceID, ResourceCollectorUnitRenderNaturalResourceItem> naturalResourceItemDict = new Dictionary<NaturalResourceID, ResourceCollectorUnitRenderNaturalResourceItem>(NaturalResourceIDComparer.instance);

    private NaturalResourceID targetNaturalResourceTypeId;
    
    private const string ANIM_IDLE = "ResourceCollector_Idle";
    private const string ANIM_CARRYING_ITEM = "ResourceCollector_Carry";

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        foreach (var naturalResourceItem in naturalResourceItems) {
            naturalResourceItemDict[naturalResourceItem.naturalResourceTypeId] = naturalResourceItem;
            // Every model starts hidden, so a model shows only once a carried type selects it.
            naturalResourceItem.gameObject.SetActive(false);
        }

        ResourceCollectorUnit unit = entity as ResourceCollectorUnit;
        BuildingFuelConsumptionData consumptionData = unit?.workerBuilding?.fuelConsumptionData;
        powerPack.Init(entity.ownerData?.owner, consumptionData);

        RefreshRawMaterial();
    }

    public override void Reset() {
        base.Reset();

        foreach (var naturalResourceItem in naturalResourceItems) {
            naturalResourceItem.gameObject.SetActive(false);
        }
        
        powerPack.Reset();
    }

    protected override void OnChangeColour() {
        base.OnChangeColour();
        powerPack.UpdateColour();
    }

    protected override void InstantRefresh() {
        base.InstantRefresh();

        // This refresh only turns a model on and never hides one.
        if ((entity as ResourceCollectorUnit).IsCarryingRawMaterial()) {
            ToggleNaturalResource(true, (entity as ResourceCollectorUnit).GetCarryingNaturalResourceTypeId());
        }
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();

        animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();
        ChangeFace(BotFace.FaceType.HAPPY);
    }

    private void ToggleNaturalResource(bool isOn, NaturalResourceID naturalResourceTypeId) {
        if (isOn) {
            // A carried type with no matching item shows nothing. Turning one model on leaves the
            // others as they are; only the off branch hides them all.
            if (naturalResourceItemDict.ContainsKey(naturalResourceTypeId)) {
                naturalResourceItemDict[naturalResourceTypeId].gameObject.SetActive(isOn);
            }
        } else {
            foreach (var naturalResourceItem in naturalResourceItems) {
                naturalResourceItem.gameObject.SetActive(false);
            }
        }
    }

    private void RefreshRawMaterial() {
        bool isCarryingLog = (entity as ResourceCollectorUnit).IsCarryingRawMaterial();
        NaturalResourceID naturalResourceTypeId = (entity as ResourceCollectorUnit).GetCarryingNaturalResourceTypeId();

        ToggleNaturalResource(isCarryingLog, naturalResourceTypeId);

        curAnimState = isCarryingLog ? anim[ANIM_CARRYING_ITEM] : anim[ANIM_IDLE];
        ResetToCurrentAnim();
    }

    protected override bool IsValidEnergyEffect() {
        return true;
    }

    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitToggleRawMaterial:
                    RefreshRawMaterial();
                    return true;
                
                case EntityEvent.Type.UnitOnWorkerBuildingFuelUpdated:
                    powerPack.CustomUpdate();
                    return true;
            }
        }

        return false;
    }
    #endregion

    #region Updates
    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            // The pack updates on every update the base accepts, as well as on fuel-update events.
            powerPack.CustomUpdate();
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION && unit.state == Unit.State.WORKER_PROCESSING) {
                AnimationTriggerGroup triggerGroup = animTriggerDict[Unit.State.WORKER_PROCESSING];

                // Progress 0.25 with 4 rounds gives time 1.0, so normalizedTime runs past 1 across
                // the rounds.
                float time = unit.GetProgress() * triggerGroup.numRounds;
                curAnimState = anim[triggerGroup.animClip.name];
                // Enabling the state only around anim.Sample() poses the model at that time, and
                // disabling it afterwards keeps the Animation component from advancing it by
                // itself.
                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // A trigger at round 2 with percent 0.3 fires once time exceeds 2.3. Only
                // currentCheckTrigger is compared in each update.
                if (time > (triggerGroup.currentCheckTrigger.percent + triggerGroup.currentCheckTrigger.round)) {
                    if (triggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_RESOURCE_COLLECTOR_CHOP) {
                        EffectMultiRender pickAxeStrikeEffectRender;
                        // Clay targets get the clay strike effect and every other resource gets
                        // the general one, placed at axeStrikeHolder without rotation.
                        if ((entity as ResourceCollectorUnit).workerBuilding.productionData.targetNaturalResourceTypeId == NaturalResourceID.CLAY) {
                            pickAxeStrikeEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<PickAxeStrikeClayEffectRender>();
                        } else {
                            pickAxeStrikeEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<PickAxeStrikeEffectRender>();
                        }
                        
                        pickAxeStrikeEffectRender.Activate();
                        pickAxeStrikeEffectRender.transform.position = axeStrikeHolder.transform.position;
                        pickAxeStrikeEffectRender.AutoPlayAndDestroy();

                        if (triggerGroup.currentCheckTrigger.triggerSFX != null) {
                            MasterAudio.PlaySound3DAtVector3AndForget(triggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
                        }

                        ChangeFace(BotFace.FaceType.STRUGGLING);
                    }

                    // Runs for any passed trigger, whether or not it is a chop.
                    triggerGroup.ProcessTrigger();
                }
            }

            return true;
        }

        return false;
    }
    #endregion
}
