/*
 * Shows a lumberjack unit: its power pack, the log it carries, and a chop animation posed from
 * work progress. OnCreation wires the power pack and runs RefreshRawMaterials, which ProcessEvent
 * repeats whenever the carried raw material toggles. While the unit is processing and its
 * animation is dirty, CustomUpdate poses the chop clip and, at each chop trigger it passes, shakes
 * the tree, spawns strike effects, plays a sound and shows a struggling face. Completion resets
 * that trigger group and plays the felling sounds.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;

public class LumberjackUnitRender : UnitRender {

    [Header("Lumberjack")]
    public Transform axeStrikeHolder;
    public GameObject log;
    public UnitPowerPackHolder powerPack;

    [SoundGroup]
    public string fellTreeStartSFX;
    [SoundGroup]
    public string fellTreeWoodSFX;
    [SoundGroup]
    public string fellTreeLeavesSFX;

    private const string ANIM_IDLE = "Lumberjack_Idle";
    private const string ANIM_CARRYING_ITEM = "Lumberjack_Carry";

    public override void OnCreation(Entity entity) {
        base.OnCreation(entity);

        LumberjackUnit lumberjackUnit = entity as LumberjackUnit;
        // consumptionData stays null when the entity is not a LumberjackUnit or has no worker
        // building, and Init receives that null.
        BuildingFuelConsumptionData consumptionData = lumberjackUnit?.workerBuilding?.fuelConsumptionData;
        powerPack.Init(entity.ownerData?.owner, consumptionData);

        RefreshRawMaterials();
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

        // Resets the same WORKER_PROCESSING trigger group that CustomUpdate checks, once per
        // completed run.
        animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();

        MasterAudio.PlaySound3DAtVector3AndForget(fellTreeStartSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());

        MasterAudio.PlaySound3DAtVector3AndForget(fellTreeWoodSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
        MasterAudio.PlaySound3DAtVector3AndForget(fellTreeLeavesSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());

        ChangeFace(BotFace.FaceType.HAPPY);
    }

    private void RefreshRawMaterials() {
        bool isCarryingLog = (entity as LumberjackUnit).IsCarryingLog();

        log.SetActive(isCarryingLog);

        // The carry or idle clip follows the same flag as the log, and ResetToCurrentAnim applies
        // the choice.
        curAnimState = isCarryingLog ? anim[ANIM_CARRYING_ITEM] : anim[ANIM_IDLE];
        ResetToCurrentAnim();
    }

    protected override bool IsValidEnergyEffect() {
        return true;
    }
    
    #region Events
    public override bool ProcessEvent(EntityEvent entityEvent) {
        // Only events the base leaves unhandled reach this switch; the two handled types return
        // true, and all others return false.
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitToggleRawMaterial:
                    RefreshRawMaterials();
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

                // Progress is stretched over numRounds loops of the clip: progress 0.5 with 3
                // rounds gives time 1.5, halfway through the second loop.
                float time = unit.GetProgress() * triggerGroup.numRounds;
                curAnimState = anim[triggerGroup.animClip.name];
                if (curAnimState != null) {
                    // Enabling the state only around anim.Sample() poses the model at that time,
                    // and disabling it afterwards keeps the Animation component from playing the
                    // clip onward by itself.
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // A trigger is due once time passes its round plus percent, so round 1 with
                // percent 0.4 fires above 1.4. Only currentCheckTrigger is compared in each
                // update.
                if (time > (triggerGroup.currentCheckTrigger.percent + triggerGroup.currentCheckTrigger.round)) {
                    if (triggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_LUMBERJACK_CHOP) {
                        Tree targetTree = (unit.workerBuilding.productionData as BuildingProductionLumberjackData).targetTree;

                        EntityRender treeRender = targetTree.GetRender();

                        // Without a tree render, the visual effects and sound are skipped, but the
                        // face still changes and the trigger is still processed.
                        if (treeRender != null) {
                            iTween.PunchRotation(treeRender.gameObject, iTween.Hash("time", 0.3f, "x", 2f));

                            // Cypress trees also get a pooled shake effect placed at the tree.
                            if (targetTree.typeId == FloraID.CYPRESS_TREE) {
                                CypressTreeShakeRender cypressTreeShakeRender = ResourceSingleton<AssetPoolManager>.Instance.Get<CypressTreeShakeRender>();
                                cypressTreeShakeRender.Activate();
                                cypressTreeShakeRender.transform.position = treeRender.transform.position;
                                cypressTreeShakeRender.transform.localScale = Vector3.one;
                                cypressTreeShakeRender.AutoPlayAndDestroy();
                            }

                            AxeStrikeEffectRender axeStrikeEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<AxeStrikeEffectRender>();
                            axeStrikeEffectRender.Activate();
                            // The strike effect faces opposite the unit's right vector and appears
                            // at axeStrikeHolder.
                            axeStrikeEffectRender.transform.forward = -transform.right;
                            axeStrikeEffectRender.transform.position = axeStrikeHolder.transform.position;
                            axeStrikeEffectRender.AutoPlayAndDestroy();

                            if (triggerGroup.currentCheckTrigger.triggerSFX != null) {
                                MasterAudio.PlaySound3DAtVector3AndForget(triggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
                            }
                        }

                        ChangeFace(BotFace.FaceType.STRUGGLING);
                    }

                    // Runs for every passed trigger, whether or not it is a chop.
                    triggerGroup.ProcessTrigger();
                }
            }

            return true;
        }

        return false;
    }
    #endregion
}
