/*
 * Shows a road bridge builder. The renders of carried resources are parented to holder transforms,
 * and while it processes, an activity clip loops from elapsed game ticks with builder-hit sounds
 * at its triggers. Carried items are re-attached on creation and on each carry-change event.
 * Completion resets the trigger group and returns the unit to idle.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;

public class RoadBridgeBuilderUnitRender : UnitRender {

    public Transform[] resourceHolderTfms;
    public AnimationClip activityClip;

    private int activityAnimTickCount;

    public override void OnCreation(Entity entity) {
        // The loop length in ticks is the clip length times 60, rounded, so a 1 s clip gives 60.
        // It must be at least 1, because the time calculation divides by it.
        activityAnimTickCount = Mathf.RoundToInt(activityClip.length * 60f);

        if ((entity as Unit).state == Unit.State.WORKER_PROCESSING) {
            curAnimState = anim[activityClip.name];
        }

        base.OnCreation(entity);
        
        UpdateCarryingItems();
    }

    private void UpdateCarryingItems() {
        RoadBridgeBuilderUnit unit = entity as RoadBridgeBuilderUnit;

        // Slot i holds carryingResources[i]. Resources past the last holder, or without a render,
        // are not moved, and holders past the resource count are left alone.
        for (int i = 0; i < resourceHolderTfms.Length; i++) {
            EntityRender render;
            if (i < unit.carryingResources.Count && unit.carryingResources[i].TryGetRender(out render)) {
                Transform tempTfm = render.transform;
                tempTfm.SetParent(resourceHolderTfms[i]);
                // Zeroing the local position and rotation places the render exactly on its holder.
                tempTfm.localPosition = Vector3.zero;
                tempTfm.localRotation = Quaternion.identity;
            }
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.RoadBridgeBuilderCarryResourcesChanged:
                    UpdateCarryingItems();
                    break;
            }
        }

        return false;
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        curAnimState = anim[activityClip.name];
        InstantRefresh();
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();

        animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();
        OnSetToIdle(true);
    }
    
    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION && unit.state == Unit.State.WORKER_PROCESSING) {
                AnimationTriggerGroup triggerGroup = animTriggerDict[Unit.State.WORKER_PROCESSING];

                int completionTicks = Game.instance.gameTick - unit.startedProcessingTick;
                // This counts the rounds begun so far, rounded up: with a 60-tick loop and 75
                // elapsed ticks, totalRounds is 2 and time is 15/60 = 0.25.
                int totalRounds = Mathf.CeilToInt((float)completionTicks / activityAnimTickCount);

                float time = (float)completionTicks % activityAnimTickCount / activityAnimTickCount;
                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // Position within the loop and the round count are checked separately. In the
                // example above, a trigger at round 1 with percent 0.2 fires because 0.25 > 0.2
                // and 1 < 2.
                if (time > triggerGroup.currentCheckTrigger.percent && triggerGroup.currentCheckTrigger.round < totalRounds) {
                    // Only builder-hit triggers that have a sound play one, but every passed
                    // trigger is still processed.
                    if (triggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_BUILDER_HIT && triggerGroup.currentCheckTrigger.triggerSFX != null) {
                        MasterAudio.PlaySound3DAtVector3AndForget(triggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
                    }

                    triggerGroup.ProcessTrigger();
                }
            }

            return true;
        }

        return false;
    }
}
