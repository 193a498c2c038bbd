/*
 * Fisher visuals across three worker states. The into-processing and out-of-processing clips are
 * scrubbed by unit progress, and each state has a trigger group that plays a sound when progress
 * passes the current trigger. The processing clip loops by ticks. The empty basket shows on
 * heading to work and the full one once the fill-basket trigger fires. Both are hidden on
 * creation, reset and event creation, except that creation in WORKER_OUT_OF_PROCESSING shows the
 * full basket.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FisherUnitRender : UnitRender {
    public GameObject emptyFishBasketGrp;
    public GameObject fullFishBasketGrp;

    [Header("animation")]
	public AnimationClip intoProcessingClip;
    public AnimationClip processingClip;
    public AnimationClip outOfProcessingClip;

    private int processingTickCount;
    public override void OnCreation(Entity entity) {
	    // Loop length of the processing clip in ticks, at 60 ticks per second.
	    processingTickCount = Mathf.RoundToInt(processingClip.length * 60);
	    
        base.OnCreation(entity);

        emptyFishBasketGrp.SetActive(false);
        fullFishBasketGrp.SetActive(false);

        // A unit created in the out-of-processing state shows the full basket straight away,
        // without waiting for the fill trigger.
        if ((entity as Unit).state == Unit.State.WORKER_OUT_OF_PROCESSING) {
            fullFishBasketGrp.SetActive(true);
        }
    }

    public override void Reset() {
	    base.Reset();
	    emptyFishBasketGrp.SetActive(false);
        fullFishBasketGrp.SetActive(false);
    }

    protected override void OnEventCreation() {
	    base.OnEventCreation();
	    emptyFishBasketGrp.SetActive(false);
	    fullFishBasketGrp.SetActive(false);
    }

    private void OnHeadToWork() {
        emptyFishBasketGrp.SetActive(true);
        fullFishBasketGrp.SetActive(false);
    }

    private void OnCaughtFish() {
        emptyFishBasketGrp.SetActive(false);
        fullFishBasketGrp.SetActive(true);
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        // Rearms the into-processing triggers as processing begins, so they can fire on the next
        // approach.
        animTriggerDict[Unit.State.WORKER_INTO_PROCESSING].Reset();
    }
    
    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        // Likewise rearms the out-of-processing triggers at completion.
        animTriggerDict[Unit.State.WORKER_OUT_OF_PROCESSING].Reset();
        ChangeFace(BotFace.FaceType.HAPPY);
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitHeadToWork:
                    OnHeadToWork();
                    return true;
            }
        }
        return false;
    }

    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
                switch (unit.state) {
                    case Unit.State.WORKER_INTO_PROCESSING: {
                        AnimationTriggerGroup animationTriggerGroup = animTriggerDict[Unit.State.WORKER_INTO_PROCESSING];
                        float percent = unit.GetProgress();
                        curAnimState = anim[intoProcessingClip.name];
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = percent;
                        anim.Sample();
                        curAnimState.enabled = false;

                        // The current trigger fires once progress exceeds its percent plus round.
                        // Its sound, if any, plays at the game's audio speed before the group
                        // processes it. Only one trigger is checked per update.
                        if (percent > animationTriggerGroup.currentCheckTrigger.percent + animationTriggerGroup.currentCheckTrigger.round) {
                            if (animationTriggerGroup.currentCheckTrigger.triggerSFX != null) {
                                MasterAudio.PlaySound3DAtVector3AndForget(animationTriggerGroup.currentCheckTrigger.triggerSFX, transform.position
                                    , 1, CoreManager.instance.GetAudioGameSpeed());
                            }
                                
                            animationTriggerGroup.ProcessTrigger();
                        }
                        break;
                    }
                    case Unit.State.WORKER_OUT_OF_PROCESSING: {
                        AnimationTriggerGroup animationTriggerGroup = animTriggerDict[Unit.State.WORKER_OUT_OF_PROCESSING];
                        float percent = unit.GetProgress();
                        curAnimState = anim[outOfProcessingClip.name];
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = percent;
                        anim.Sample();
                        curAnimState.enabled = false;

                        if (percent > animationTriggerGroup.currentCheckTrigger.percent + animationTriggerGroup.currentCheckTrigger.round) {
                            if (animationTriggerGroup.currentCheckTrigger.triggerSFX != null) {
                                MasterAudio.PlaySound3DAtVector3AndForget(animationTriggerGroup.currentCheckTrigger.triggerSFX, transform.position
                                    , 1, CoreManager.instance.GetAudioGameSpeed());
                            }
                            
                            // The fill-basket trigger swaps the empty basket for the full one.
                            if (animationTriggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_FISHER_FILL_BASKET) {
                                OnCaughtFish();
                            }
                                
                            animationTriggerGroup.ProcessTrigger();
                        }
                        break;
                    }
                    case Unit.State.WORKER_PROCESSING: {
                        // Loops the processing clip by ticks since processing started; at 180
                        // ticks per loop, 450 elapsed ticks give 90/180 = 0.5.
                        float percent = (Game.instance.gameTick - unit.startedProcessingTick) % (float)processingTickCount /processingTickCount;
                        
                        curAnimState = anim[processingClip.name];
                        if (curAnimState != null) {
                            curAnimState.enabled = true;
                            curAnimState.weight = 1;
                            curAnimState.normalizedTime = percent;
                            anim.Sample();
                            curAnimState.enabled = false;
                        }
                        
                        break;
                    }
                    
                }
                
                return true;
            }
		}
        return false;
    }
}
