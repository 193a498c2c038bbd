/*
 * Shows a road layer whose activity clip loops from elapsed game ticks while it processes, playing
 * builder-hit sounds as its triggers pass. A unit already processing at creation starts on that
 * clip, and completion resets the trigger group and returns the unit to idle.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class RoadLayerUnitRender : UnitRender {

    public AnimationClip activityClip;

    private int activityAnimTickCount;

    public override void OnCreation(Entity entity) {
        // Clip length times 60, rounded, gives the loop length in ticks. It must be at least 1,
        // because the calculations below divide by it.
        activityAnimTickCount = Mathf.RoundToInt(activityClip.length * 60f);

        if ((entity as Unit).state == Unit.State.WORKER_PROCESSING) {
            curAnimState = anim[activityClip.name];
        }

        base.OnCreation(entity);
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        curAnimState = anim[activityClip.name];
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
                // With a 90-tick loop and 200 elapsed ticks, totalRounds is ceil(2.22) = 3, and
                // time is 20/90, about 0.22.
                int totalRounds = Mathf.CeilToInt((float)completionTicks / activityAnimTickCount);

                float time = (float)completionTicks % activityAnimTickCount / activityAnimTickCount;
                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = time;

                    anim.Sample();
                    curAnimState.enabled = false;
                }

                // In that example, a trigger at round 2 with percent 0.1 is due, since 0.22 > 0.1
                // and 2 < 3.
                if (time > triggerGroup.currentCheckTrigger.percent && triggerGroup.currentCheckTrigger.round < totalRounds) {
                    if (triggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_BUILDER_HIT && triggerGroup.currentCheckTrigger.triggerSFX != null) {
                        MasterAudio.PlaySound3DAtVector3AndForget(triggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
                    }

                    // Every passed trigger is processed, whether or not a sound played.
                    triggerGroup.ProcessTrigger();
                }
            }

            return true;
        }

        return false;
    }
}
