/*
 * Forester worker visuals. Starting processing selects the plant clip and notes whether the unit's
 * current layer is snow on both terrain categories. It also sets a struggling face. CustomUpdate
 * loops the clip by ticks and tests the trigger group against completed loops. A dig trigger
 * spawns a pooled planting effect (the snow variant when isSnow is set) with its sound. Completion
 * and cancel restore the default face and rearm the triggers, and dummyTree follows
 * IsCarryingSapling.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class ForesterUnitRender : UnitRender {

    [Header("Forester")]
    public AnimationClip idleClip;
    public AnimationClip pickUpItemClip;
    public AnimationClip putDownItemClip;

    public GameObject dummyTree;
    public Transform digEffectTfm;


    public Transform plantLocationTfm;
    public AnimationClip plantClip;

    [SoundGroup]
    public string plantTreeAudioSFX;

	private string animPickUpItemClp;
	private string animPutDownItemClp;
	private int plantAnimTickCount;

    private Vector3 itemStartPos;
    private Vector3 itemEndPos;
    public override void OnCreation(Entity entity) {
	    
	    animPickUpItemClp = pickUpItemClip.name;
	    animPutDownItemClp = putDownItemClip.name;
	    // Plant clip length in ticks at 60 per second, the loop period in CustomUpdate.
	    plantAnimTickCount = Mathf.RoundToInt(plantClip.length * 60f);
	    
        base.OnCreation(entity);
	    
    }

    public override void Reset() {
	    base.Reset();
	    isSnow = false;
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);
        curAnimState = anim[plantClip.name];
        isSnow = false;
        var forestLayer = unit.locomotorData.currentLayer;
        if (forestLayer != null) {
	        // Both categories must be Snow; a mixed layer or a missing layer gives the normal
	        // effect.
	        isSnow = forestLayer.terrainCategory1 == TerrainCategory.Snow 
	                 && forestLayer.terrainCategory2 == TerrainCategory.Snow;
        }
        ChangeFace(BotFace.FaceType.STRUGGLING);
    }
    
    /// <summary>
    /// Completion returns to idle, plays the planting sound, restores the face and rearms the dig
    /// triggers for the next cycle.
    /// </summary>
    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        OnSetToIdle(true);
        MasterAudio.PlaySound3DAtVector3AndForget(plantTreeAudioSFX, transform.position, 1,  CoreManager.instance.GetAudioGameSpeed());
        ChangeFace(BotFace.FaceType.DEFAULT);
        animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();
    }

    protected override void OnCancelWorkerProcessing() {
	    base.OnCancelWorkerProcessing();
	    ChangeFace(BotFace.FaceType.DEFAULT);
	    animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();
    }

    private void RefreshRawMaterial() {
	    dummyTree.SetActive((unit as ForesterUnit).IsCarryingSapling());
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitToggleRawMaterial:
                    RefreshRawMaterial();
                    return true;
            }
        }
        return false;
    }

    private bool isSnow;
    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
                if (unit.state == Unit.State.WORKER_PROCESSING) {
                    AnimationTriggerGroup animationTriggerGroup = animTriggerDict[Unit.State.WORKER_PROCESSING];
                    // animTicks is the position inside the current loop, and loopCounts is the
                    // number of loops done, including the fraction. With 90 ticks per loop and 135
                    // elapsed, the clip is at 0.5 and loopCounts is 1.5. A trigger with percent
                    // 0.4 and round 1 then fires, because 1.5 > 1.4.
                    int subtick = Game.instance.gameTick - unit.startedProcessingTick;
                    float  animTicks = subtick % (float)plantAnimTickCount;
                    float  loopCounts = subtick / (float)plantAnimTickCount;
                    
                    float percent = (float)animTicks / plantAnimTickCount;
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = percent;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }
                    if (loopCounts > animationTriggerGroup.currentCheckTrigger.percent + animationTriggerGroup.currentCheckTrigger.round) {
                        // Triggers other than the dig one are processed with no effect or sound.
                        if (animationTriggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_FORESTER_DIG) {
                            EffectRender plancTreeEffect;

                            if (isSnow) {
                                plancTreeEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<ForesterPlantTreeSnowEffectRender>();
                            }
                            else {
                                plancTreeEffect = ResourceSingleton<AssetPoolManager>.Instance.Get<ForesterPlantTreeEffectRender>();
                            }

                            plancTreeEffect.Activate();
                            // The effect faces the unit's forward, sits at digEffectTfm and plays
                            // itself out through AutoPlayAndDestroy.
                            plancTreeEffect.transform.forward = transform.forward;
                            plancTreeEffect.transform.position = digEffectTfm.position;
                            plancTreeEffect.AutoPlayAndDestroy();
                            
                            if (animationTriggerGroup.currentCheckTrigger.triggerSFX != null) {
                                MasterAudio.PlaySound3DAtVector3AndForget(animationTriggerGroup.currentCheckTrigger.triggerSFX, transform.position
                                    , 1, CoreManager.instance.GetAudioGameSpeed());
                            }
                        }
                        animationTriggerGroup.ProcessTrigger();
                    }
                }
            }
            return true;
        }
        return false;
    }
}
