/*
 * Drives the visuals of a soldier unit. It picks animation clips and bot faces from the unit's
 * sub-state, turns the model toward its building's current target, and raises height clearance
 * when it is the soldier of a military building. Entity events reach this class through
 * ProcessEvent only after the base class has declined them. During worker processing, clips are
 * posed by hand from game ticks or unit progress instead of playing freely, so the pose follows
 * simulation time. OnCreation must run first because it derives the loading clip's length in
 * ticks.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

/*****************************
 * Script to render the a Infantry/Soldier unit
 ****************************/
public class SoldierUnitRender : UnitRender {

    [Header("Custom Animations")]
    public AnimationClip gainTerritoryClp;
    public AnimationClip attackLoadingClp;
    public AnimationClip attackPreparingFireClp;
    public AnimationClip attackFiringClp;
    public AnimationClip hitClp;

    /// <summary>
    /// Loading clip length in game ticks, used to loop that clip against elapsed ticks in
    /// CustomUpdate.
    /// </summary>
    private int attackLoadingAnimTickCount;

    [Header("Audio")]
    [SoundGroup]
    public string reloadingSFX;
    
    private PlaySoundResult curSoundRes;

    public override void OnCreation(Entity entity) {
        // Converts clip seconds to ticks at 60 per second before the base runs; a 1.5 s clip gives
        // 90 ticks.
        attackLoadingAnimTickCount = Mathf.RoundToInt(attackLoadingClp.length * 60f);
        base.OnCreation(entity);
    }

    protected override void InstantRefresh() {
        base.InstantRefresh();

        Unit unit = entity as Unit;

        // The null-conditional chain gives no target when the unit has no worker building or that
        // building has no military data, so the facing is left unchanged.
        Building targetBuilding = unit.workerBuilding?.militaryData?.GetCurrentTargetEnemyBuilding();
        if (targetBuilding != null) {
            OnUpdateTarget(targetBuilding.militaryData.GetTargetFireLocation());
        }

        SetSoldierAnim(unit.subState);
    }

    public override void Reset() {
        if (curSoundRes != null) {
            curSoundRes.ActingVariation.Stop(false, false);
        }
        
        base.Reset();
    }

    protected override void RefreshHeightRoomNeeded() {
        base.RefreshHeightRoomNeeded();
        
        // Applies only when this unit is the soldier assigned to its own building, not to other
        // units working there.
        if ((entity as Unit).workerBuilding?.militaryData?.soldierUnit == entity) {
            // Military-Soldiers can enter buildings and therefore their height need to be adjusted quite a bit
            heightRoomNeeded = FloorData.unitHeightLeewayNeeded + 15;
        }
    }

    private void OnUpdateTarget(FloorVector3 targetPos) {
        // Flattens the target to the soldier's own height so LookAt only turns the model around
        // the vertical axis, with no tilt up or down.
        targetPos.y = transform.position.y;
        transform.LookAt(targetPos.ToVector3());
    }

    private void OnTakeHit(bool isFirst) {
        // A hit shows the angry face whether or not it is the first hit.
        ChangeFace(BotFace.FaceType.ANGRY);
    }

    private void SetSoldierAnim(Unit.SubState subState) {
        switch (subState) {
            case Unit.SubState.SOLDIER_GAINING_TERRITORY: SetToAnim(gainTerritoryClp); break;
            case Unit.SubState.SOLDIER_LOADING: SetToAnim(attackLoadingClp); break;
            case Unit.SubState.SOLDIER_PREPARING_FIRE: SetToAnim(attackPreparingFireClp); break;
            case Unit.SubState.SOLDIER_FIRING:
                ChangeFace(BotFace.FaceType.ANGRY);
                SetToAnim(attackFiringClp);
                break;
            case Unit.SubState.SOLDIER_HIT:
                ChangeFace(BotFace.FaceType.ANGRY);
                SetToAnim(hitClp);
                break;
            default: SetToAnim(idleClp); break;
        }
    }

    public override bool ProcessEvent(EntityEvent entityEvent) {
        // Returns true when the base class already consumed the event, so callers see it as
        // handled.
        if (base.ProcessEvent(entityEvent)) {
            return true;
        }

        switch (entityEvent.type) {
            case EntityEvent.Type.MilitaryChangeTarget:
                // Assumes every MilitaryChangeTarget event is a BuildingMilitaryChangeTargetEvent;
                // any other type would make the cast null.
                OnUpdateTarget((entityEvent as BuildingMilitaryChangeTargetEvent).pos);
                return true;
            case EntityEvent.Type.MilitaryTakeHit:
                OnTakeHit((entityEvent as BuildingMilitaryTakeHitEvent).isFirst);
                return true;
            case EntityEvent.Type.UnitSoldierArriveAtWork:
                // Arriving at work can make this unit its building's soldier, which changes the
                // clearance chosen in RefreshHeightRoomNeeded.
                RefreshHeightRoomNeeded();
                return true;
            default:
                return false;
        }
    }
    
    protected override void OnStartWorkerProcessing(EntityEvent entityEvent) {
        // The event's targetInt carries the Unit.SubState that selects the clip.
        SetSoldierAnim((Unit.SubState) entityEvent.targetInt);
        ResetHeadRotation();
    }

    protected override void OnCompleteWorkerProcessing() {
        ChangeFace(BotFace.FaceType.DEFAULT);
        OnSetToIdle(true);
    }

    protected override bool OnStartIdleAnim(Unit.SubState subState) {
        switch (subState) {
            case Unit.SubState.IDLING_1:
                startHeadRotationY = head.transform.localRotation.eulerAngles.y;
                startHeadRotationX = targetHeadRotationX = head.transform.localRotation.eulerAngles.x;

                // Reseeding the shared generator with the game tick makes the same tick always
                // give the same head turn; Next(-90, 90) yields -90 to 89.
                GameRender.instance.rndGen = new System.Random(Game.instance.gameTick);
                targetHeadRotationY = GameRender.instance.rndGen.Next(-90, 90);
                return true;
            case Unit.SubState.IDLING_2:
                startBodyRotation = transform.rotation.eulerAngles.y;

                GameRender.instance.rndGen = new System.Random(Game.instance.gameTick);
                // The body target is a whole-degree heading from 0 to 359.
                targetBodyRotation = GameRender.instance.rndGen.Next(0, 360);
                return true;
            // Returning false leaves every other idle sub-state unhandled here.
            default: return false;
        }
    }

    public override bool CustomUpdate() {
        if (!base.CustomUpdate()) {
            return false;
        }

        // Posing happens only while the animation dirty flag is set and the unit is in worker
        // processing.
        if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION &&
            unit.state == Unit.State.WORKER_PROCESSING) {
            switch (unit.subState) {
                case Unit.SubState.SOLDIER_LOADING:
                    // Loops the loading clip over elapsed ticks: with 90 ticks per loop and 200
                    // ticks elapsed, 200 % 90 = 20, giving 20 / 90 ≈ 0.22.
                    float animWeight = ((Game.instance.gameTick - unit.startedProcessingTick) % (float) attackLoadingAnimTickCount) / attackLoadingAnimTickCount;
                    
                    if (curAnimState != null) {
                        // Enabling the state, sampling, then disabling it poses the model at the
                        // exact time without letting the Animation component advance it on its
                        // own.
                        curAnimState.enabled = true;
                        curAnimState.weight = 1f;
                        curAnimState.normalizedTime = animWeight;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }
                    
                    break;
                case Unit.SubState.SOLDIER_GAINING_TERRITORY:
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1f;
                        // Holds the gain-territory clip on its last frame.
                        curAnimState.normalizedTime = 1f;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }

                    break;
                case Unit.SubState.SOLDIER_PREPARING_FIRE:
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1f;
                        // Preparing to fire and being hit follow the unit's processing progress
                        // instead of a looping tick count.
                        curAnimState.normalizedTime = unit.GetProgress();
                        anim.Sample();
                        curAnimState.enabled = false;
                    }

                    break;
                case Unit.SubState.SOLDIER_HIT:
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1f;
                        curAnimState.normalizedTime = unit.GetProgress();
                        anim.Sample();
                        curAnimState.enabled = false;
                    }

                    break;
            }
        }
        
        return true;
    }
}
