/*
 * Animates a builder unit while it constructs or deconstructs. The building clip is sampled from
 * game ticks since processing began and loops once per clip length. Triggers from the
 * worker-processing trigger group play a hit sound at set points in each loop. OnCreation first
 * derives the clip length in ticks. Starting processing or an instant refresh selects the building
 * clip, and completing processing resets the trigger group and returns to idle.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

/**
 * Renders UNIT BUILDER.
 **/
public class UnitBuilderRender : UnitRender {
    [Header("Builder")]
    public AnimationClip buildingClip;

    private int buildAnimTickCount;

    public override void OnCreation(Entity entity) {
        // Clip seconds times 60 gives ticks; it is set before the base runs.
        buildAnimTickCount = Mathf.RoundToInt(buildingClip.length * 60f);

        base.OnCreation(entity);
    }
    
    protected override void InstantRefresh() {
        base.InstantRefresh();
        
        Unit.State unitState = (entity as Unit).state;
        if (unitState == Unit.State.CONSTRUCTION_PROCESSING || unitState == Unit.State.DECONSTRUCTION_PROCESSING) {
            curAnimState = anim[buildingClip.name];
        }
    }
    
    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        base.OnStartWorkerProcessing(entityEvent);

        curAnimState = anim[buildingClip.name];
    }

    protected override void OnCompleteWorkerProcessing() {
        base.OnCompleteWorkerProcessing();
        
        // Resets the group after the base completion step, so the next job checks triggers afresh.
        animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();
        OnSetToIdle(true);
    }
    
    public override bool CustomUpdate() {
        if (!base.CustomUpdate()) {
            return false;
        }

        if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
            Unit.State unitState = unit.state;
            if (unitState == Unit.State.CONSTRUCTION_PROCESSING || unitState == Unit.State.DECONSTRUCTION_PROCESSING) {
                AnimationTriggerGroup currentTriggerGroup = animTriggerDict[Unit.State.WORKER_PROCESSING];
                int overflowTick = Game.instance.gameTick - unit.startedProcessingTick;
                // Example with 60 ticks per loop and 150 ticks elapsed: round = ceil(2.5) = 3 and
                // weight = 30 / 60 = 0.5; at exactly 120 ticks, round = 2 and weight = 0.
                int round = Mathf.CeilToInt((float) overflowTick / buildAnimTickCount);
                float animWeight = (overflowTick % (float) buildAnimTickCount) / buildAnimTickCount;
                
                curAnimState = anim[buildingClip.name];
                if (curAnimState != null) {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1f;
                    curAnimState.normalizedTime = animWeight;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
                
                // A trigger fires once the loop has passed its percent and its round is behind the
                // current loop count.
                if (animWeight > currentTriggerGroup.currentCheckTrigger.percent && currentTriggerGroup.currentCheckTrigger.round < round) {
                    if (currentTriggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_BUILDER_HIT && currentTriggerGroup.currentCheckTrigger.triggerSFX != null) {
                        // Plays at the unit's position with full volume, passing the game-speed
                        // audio value as pitch.
                        MasterAudio.PlaySound3DAtVector3AndForget(currentTriggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1, CoreManager.instance.GetAudioGameSpeed());
                    }
                    
                    currentTriggerGroup.ProcessTrigger();
                }
            }
        }

        return true;
    }
}
