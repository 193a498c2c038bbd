/*
 * Loops activityClip while the unit is in WORKER_PROCESSING, driving its time by game ticks since
 * processing started, and returns to idle when processing completes.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class DefaultWorkerUnitRender : UnitRender {
    
	public AnimationClip activityClip;
	private int activityAnimTickCount;

    public override void OnCreation(Entity entity) {
	    // The clip length becomes ticks at 60 per second and sets the loop period.
	    activityAnimTickCount = Mathf.RoundToInt(activityClip.length * 60f);

        base.OnCreation(entity);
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
                // Elapsed ticks modulo the clip's tick length, divided by that length, give the
                // loop position. A 2 s clip is 120 ticks, so 300 elapsed ticks give 60/120 = 0.5.
                float percent = (Game.instance.gameTick - unit.startedProcessingTick) % (float)activityAnimTickCount /activityAnimTickCount;
                
                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1;
                    curAnimState.normalizedTime = percent;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }
            return true;
        }
        return false;
    }
}
