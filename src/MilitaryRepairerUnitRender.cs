/*
 * Shows a military repairer whose activity clip is posed from elapsed game ticks while it
 * processes, looping every activityAnimTickCount ticks. Completion returns the unit to idle.
 */
using UnityEngine;

public class MilitaryRepairerUnitRender : UnitRender {

    public AnimationClip activityClip;

    private int activityAnimTickCount;

    public override void OnCreation(Entity entity) {
        // Clip length times 60, rounded, gives the loop length in ticks, so a 1.5 s clip gives 90.
        // The value must be at least 1, because the time calculation divides by it.
        activityAnimTickCount = Mathf.RoundToInt(activityClip.length * 60f);

        base.OnCreation(entity);
    }

    protected override void InstantRefresh() {
        base.InstantRefresh();
        
        if ((entity as Unit).state == Unit.State.WORKER_PROCESSING) {
            curAnimState = anim[activityClip.name];
        }
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        curAnimState = anim[activityClip.name];
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        OnSetToIdle(true);
    }

    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION && unit.state == Unit.State.WORKER_PROCESSING) {
                // Elapsed ticks wrap at the loop length: 135 ticks on a 90-tick loop gives 45/90 =
                // 0.5.
                float time = (float)(Game.instance.gameTick - unit.startedProcessingTick) % activityAnimTickCount / activityAnimTickCount;
                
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
