/*
 * Drives a unit's visuals from its simulation entity. OnCreation sets the player colour, indexes
 * the animation trigger groups by state, registers for game speed updates, snaps to the simulated
 * position and restores sleep and blessing effects. Reset hands the pooled effects back and
 * deregisters. ProcessEvent turns simulation events into one-off reactions such as sleep
 * particles, face changes, idle head or body turns and destruction. CustomUpdate reacts to the
 * entity's dirty flags by moving the transform and posing clips at the simulated progress, so
 * clips here are sampled rather than left to play.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;
using UnityEngine;

public class UnitRender : EntityRender {
    /// <summary>
    /// Each entry names one material slot, so RefreshColour writes the colour block to that slot
    /// only and leaves the renderer's other materials alone.
    /// </summary>
    public List<UnitSkinnedMeshRendererMaterialRef> skinnedColourisedMeshRenderers = new List<UnitSkinnedMeshRendererMaterialRef>();
    public List<UnitMeshRendererMaterialRef> plainColourisedMeshRenderers = new List<UnitMeshRendererMaterialRef>();
    /// <summary>
    /// Legacy Animation component whose states are looked up by clip name and posed through Sample
    /// instead of being played.
    /// </summary>
    public Animation anim;
    protected BotFace botFace;

    /// <summary>
    /// Typed view of the entity given to OnCreation; Reset sets it to null.
    /// </summary>
    protected Unit unit;

    /// <summary>
    /// Surface normal found by UpdateHeight; UpdatePosition uses it as the up vector when turning
    /// the unit to face its movement.
    /// </summary>
    private Vector3 targetUp;

    /// <summary>
    /// World position built from the simulated fixed-point position, with y filled in by
    /// UpdateHeight.
    /// </summary>
    private Vector3 currentPos;
    /// <summary>
    /// Transform position before the latest move; the difference to currentPos gives the facing
    /// direction.
    /// </summary>
    private Vector3 lastPos;

    public Transform head;
    private float targetCurLookX;
    private float targetCurLookZ;
    private Vector3 targetLook;

    /// <summary>
    /// Animation state currently posed. It is null until a clip is chosen, and sampling is skipped
    /// while it is null.
    /// </summary>
    protected AnimationState curAnimState;
    /// <summary>
    /// Clip name that subclasses set and that is looked up in anim each animated frame.
    /// </summary>
    protected string curAnim;

    [Header("generic animation")]
    public AnimationClip idleClp;

    public AnimationClip sleepClp;
    public AnimationClip destructionClp;

    [Header("Custom Animation")]
    public List<AnimationTriggerGroup> animTriggerGroups;
    public UnitRenderWaveTrigger waveTrigger;
    /// <summary>
    /// Filled in OnCreation from animTriggerGroups, with UnitStateComparer.instance used to compare
    /// the state keys.
    /// </summary>
    protected Dictionary<Unit.State, AnimationTriggerGroup> animTriggerDict = new Dictionary<Unit.State, AnimationTriggerGroup>(UnitStateComparer.instance);

    [Header("Audio")]
    [SoundGroup]
    public string energySuppliedSFX;

    public Transform firstPersonCamTfm;

    /// <summary>
    /// Pooled sleep particles attached to the head. It is non-null only between OnStartSleep and
    /// OnEndSleep or Reset, which return it to the pool.
    /// </summary>
    private UnitSleepingEffectRender sleepingVFX;

    /// <summary>
    /// In-world boost marker, created on demand by OnBoostIndicatorUpdated and returned to the pool
    /// when switched off or on Reset.
    /// </summary>
    private InWorldBoostIndicatorOverlayUI boostIndicatorOverlayUI;

    /// <summary>
    /// Cached game speed, read at creation and then kept current by OnUpdateGameSpeed;
    /// UpdatePosition scales its rotation easing by it.
    /// </summary>
    private int gameSpeed;

    /// <summary>
    /// unit and _transform are assigned first because the height, colour and refresh steps that
    /// follow all read them.
    /// </summary>
    public override void OnCreation(Entity entity) {
        _transform = transform;
        unit = entity as Unit;
        base.OnCreation(entity);
        // Raycast mask with only the Floor layer bit set. It is static, so every unit render
        // shares it and each creation rewrites the same value.
        heightCollider = 1 << LayerMask.NameToLayer("Floor");
        // Decides per unit type whether UpdateHeight uses a physics raycast or the floor layer
        // data.
        isGroundCollider = ResourceSingleton<GlobalAssetManager>.Instance.GetFloorColliderUnitId(unit.typeId);
        RefreshHeightRoomNeeded();

        RefreshColour(entity.ownerData.owner.colourId);

        int len = animTriggerGroups.Count;
        // Walking the list backwards means that when two groups share a state, the one earlier in
        // the list is written last and stays in the dictionary.
        for (int i = len - 1; i >= 0; --i) {
            AnimationTriggerGroup animTriggerGroup = animTriggerGroups[i];
            animTriggerGroup.Init();
            animTriggerDict[animTriggerGroup.unitState] = animTriggerGroup;
        }

        gameSpeed = CoreManager.instance.GetGameSpeed();
        GameRender.instance.RegisterGameSpeedEntityRender(this);
        // Places the unit at its simulated position and rotation before any effect is attached. It
        // then restores the sleep pose and blessing particles for a unit created already in those
        // states.
        InstantRefresh();
        GoToAnimInstant();
        OnBlessingChanged();
    }

    /// <summary>
    /// Returns the pooled sleep, boost and blessing effects and deregisters from game speed
    /// updates. unit is cleared just before base.Reset, so nothing after that point may read it.
    /// </summary>
    public override void Reset() {
        if (sleepingVFX != null) {
            // Particles are stopped before the effect goes back to the pool.
            sleepingVFX.mainParticleSystem.Stop();
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(sleepingVFX);
            sleepingVFX = null;
        }

        if (boostIndicatorOverlayUI != null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(boostIndicatorOverlayUI);
            boostIndicatorOverlayUI = null;
        }

        ClearBlessing();

        GameRender.instance.DeregisterGameSpeedEntityRender(this);
        // Cleared so that a reused render gets its value again from RefreshHeightRoomNeeded in
        // OnCreation.
        heightRoomNeeded = 0;

        unit = null;
        base.Reset();
    }

    /// <summary>
    /// Extra clearance above the current layer's top at which the height raycast starts; subclasses
    /// can override the value.
    /// </summary>
    protected virtual void RefreshHeightRoomNeeded() {
        heightRoomNeeded = FloorData.unitHeightLeewayNeeded;
    }

    public override void OnUpdateGameSpeed(int gameSpeed) {
        this.gameSpeed = gameSpeed;
    }

    protected override void OnChangeColour() {
        RefreshColour(entity.ownerData.owner.colourId);
    }

    /// <summary>
    /// Clears the shared property block first so no value from an earlier colour remains, then
    /// applies the same block to every listed material slot.
    /// </summary>
    public void RefreshColour(PlayerColourId playerColourId) {
        propertyBlock.Clear();
        propertyBlock.PopulatePropertyBlockWithPlayerColour(playerColourId);
        foreach (UnitSkinnedMeshRendererMaterialRef r in skinnedColourisedMeshRenderers) {
            r.skinnedMeshRenderer.SetPropertyBlock(propertyBlock, r.materialIndex);
        }
        foreach (UnitMeshRendererMaterialRef meshRenderer in plainColourisedMeshRenderers) {
            meshRenderer.meshRenderer.SetPropertyBlock(propertyBlock, meshRenderer.materialIndex);
        }
    }

    /// <summary>
    /// Restores a pose that an event would normally trigger, for a unit that is created already in
    /// that state; here only sleep.
    /// </summary>
    protected virtual void GoToAnimInstant() {
        if (unit.isSleeping) {
            OnStartSleep();
        }
    }

    /// <summary>
    /// Simulation positions are fixed point scaled by 10000, and pos2.y maps to world z. For
    /// example, pos2 (15000, -2500) gives x 1.5 and z -0.25. Rotation is set directly, with none of
    /// UpdatePosition's easing.
    /// </summary>
    protected virtual void InstantRefresh() {
        currentPos.x = unit.locomotorData.pos2.x * 0.0001f;
        currentPos.z = unit.locomotorData.pos2.y * 0.0001f;
        UpdateHeight();
        transform.rotation = Quaternion.Euler(unit.locomotorData.rotation);
        // lastPos takes the old transform position, so the next UpdatePosition turns the unit
        // along this jump.
        lastPos = transform.position;
        transform.position = currentPos;
    }

    protected void ResetHeadRotation() {
        head.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Sets both currentPos.y and targetUp. They come either from a downward raycast or from the
    /// floor layer's height and normal at currentPos's x and z.
    /// </summary>
    protected virtual void UpdateHeight() {
        if (isGroundCollider) {
            UpdateHeightByCollider();
        } else {
            currentPos.y = FloorRender.GetLayerHeight(currentPos, unit.locomotorData.currentLayer);
            targetUp = FloorRender.GetLayerNormal(currentPos, unit.locomotorData.currentLayer);
        }
    }

    private static int heightCollider;

    protected virtual void UpdateHeightByCollider() {
        // The ray starts at the layer's top plus heightRoomNeeded, scaled to world height, and
        // reaches 1000 units down against the Floor mask only. On a miss, currentPos.y and
        // targetUp keep their previous values.
        if (Physics.Raycast(
            new Ray(
                new Vector3(currentPos.x, (unit.locomotorData.currentLayer.topHeight + heightRoomNeeded) * FloorTileLayerRender.HEIGHT_SCALE, currentPos.z), -Vector3.up),
            out var hitInfo, 1000, heightCollider)
        ) {
            if (hitInfo.transform) {
                currentPos.y = hitInfo.point.y;
                targetUp = hitInfo.normal;
            }
        }
    }

    protected bool isGroundCollider;
    protected int heightRoomNeeded;

    /// <summary>
    /// Records the current head or body angles and picks random targets for the given idle
    /// sub-state. Returns false for any sub-state it does not handle.
    /// </summary>
    protected virtual bool OnStartIdleAnim(Unit.SubState subState) {
        switch (subState) {
            case Unit.SubState.IDLING_1: {
                startHeadRotationY = head.transform.localRotation.eulerAngles.y;
                startHeadRotationX = head.transform.localRotation.eulerAngles.x;

                // Reseeding with the game tick makes the target depend only on the tick. Next's
                // upper bound is exclusive, so yaw falls in -90 to 89 and pitch in -60 to 29
                // degrees.
                GameRender.instance.rndGen = new System.Random(Game.instance.gameTick);
                targetHeadRotationY = GameRender.instance.rndGen.Next(-90, 90);
                targetHeadRotationX = GameRender.instance.rndGen.Next(-60, 30);
                return true;
            }
            case Unit.SubState.IDLING_2: {
                startBodyRotation = transform.rotation.eulerAngles.y;

                GameRender.instance.rndGen = new System.Random(Game.instance.gameTick);
                // Any whole-degree heading from 0 to 359, seeded from the tick in the same way as
                // the head turn.
                targetBodyRotation = GameRender.instance.rndGen.Next(0, 360);
                return true;
            }
            default: {
                return false;
            }
        }
    }

    /// <summary>
    /// Head turn eases to its target over the first 25 ticks, holds it, then eases back over the
    /// last 25. timeLeft is estimated from progress: 50 ticks elapsed at progress 0.25 means 200 in
    /// total and 150 left.
    /// </summary>
    protected virtual bool OnUpdateIdleAnim() {
        switch (unit.subState) {
            case Unit.SubState.IDLING_1: {
                // Starting from the current angles means frames between the two ramps leave the
                // head where it is.
                Vector3 r = head.transform.localRotation.eulerAngles;

                float progress = unit.GetProgress();

                int timeElapsed = Game.instance.gameTick - unit.startedProcessingTick;
                float timeLeft = (((1f / progress) * timeElapsed) - timeElapsed);

                float rampUpTicks = 25;

                if (timeElapsed < rampUpTicks) {
                    r.y = Mathf.LerpAngle(startHeadRotationY, targetHeadRotationY, timeElapsed / rampUpTicks);
                    r.x = Mathf.LerpAngle(startHeadRotationX, targetHeadRotationX, timeElapsed / rampUpTicks);
                } else if (timeLeft < rampUpTicks) {
                    // 1 - timeLeft/25 rises from 0 to 1 as the end nears, so with 5 ticks left the
                    // head is 80% of the way back to its start angles.
                    r.y = Mathf.LerpAngle(targetHeadRotationY, startHeadRotationY, 1.0f - (timeLeft / rampUpTicks));
                    r.x = Mathf.LerpAngle(targetHeadRotationX, startHeadRotationX, 1.0f - (timeLeft / rampUpTicks));
                }

                head.transform.localRotation = Quaternion.Euler(r);
                return true;
            }
            case Unit.SubState.IDLING_2: {
                Vector3 r = transform.rotation.eulerAngles;
                // Body yaw follows progress directly from start to target, and LerpAngle takes the
                // shorter way round 360.
                r.y = Mathf.LerpAngle(startBodyRotation, targetBodyRotation, unit.GetProgress());
                transform.rotation = Quaternion.Euler(r);
                return true;
            }
            default: {
                return false;
            }
        }
    }

    /// <summary>
    /// Returns to the idle clip's first frame without re-snapping the position, then clears the
    /// head turn and face.
    /// </summary>
    protected virtual void OnCompleteIdleAnim() {
        OnSetToIdle(false);
        head.transform.localRotation = Quaternion.identity;
        ChangeFace(BotFace.FaceType.DEFAULT);
    }

    /// <summary>
    /// Angles in degrees, captured and chosen in OnStartIdleAnim and interpolated between in
    /// OnUpdateIdleAnim.
    /// </summary>
    protected float startHeadRotationY;
    protected float targetHeadRotationY;
    protected float startHeadRotationX;
    protected float targetHeadRotationX;
    protected float startBodyRotation;
    protected float targetBodyRotation;

    protected virtual void OnStartWorkerProcessing(EntityEvent entityEvent) { }

    protected virtual void OnCompleteWorkerProcessing() {
    }

    protected virtual void OnCancelWorkerProcessing() {
    }

    protected void SetToAnim(AnimationClip animClp) {
        curAnimState = anim[animClp.name];
        ResetToCurrentAnim();
    }

    protected void SetToSleep() {
        if (sleepClp == null) {
            return;
        }
        curAnimState = anim[sleepClp.name];
        ResetToCurrentAnim();
    }

    public virtual void SetToDestruction() {
        if (destructionClp == null) {
            return;
        }
        curAnimState = anim[destructionClp.name];
        ResetToCurrentAnim();
    }

    /// <summary>
    /// When no idle clip is assigned, nothing happens, including the position refresh.
    /// </summary>
    public virtual void OnSetToIdle(bool needsInstantRefresh = true) {
        if (idleClp == null) {
            return;
        }
        curAnimState = anim[idleClp.name];
        ResetToCurrentAnim();
        if (needsInstantRefresh) {
            InstantRefresh();
        }
    }

    /// <summary>
    /// Enables the state only long enough for Sample to apply its first frame at full weight, then
    /// disables it so the component does not advance it. CustomUpdate scrubs clips the same way.
    /// </summary>
    public void ResetToCurrentAnim() {
        if (curAnimState == null) {
            return;
        }
        curAnimState.enabled = true;
        curAnimState.weight = 1;
        curAnimState.normalizedTime = 0.0f;
        anim.Sample();
        curAnimState.enabled = false;
    }

    /// <summary>
    /// Creates the overlay at most once while on and returns it to the pool when off, so repeated
    /// events with the same value change nothing.
    /// </summary>
    protected void OnBoostIndicatorUpdated(bool isOn) {
        if (isOn) {
            if (boostIndicatorOverlayUI == null) {
                boostIndicatorOverlayUI = GameUI.instance.CreateInWorldBoostIndicator(transform);
            }
        } else if (boostIndicatorOverlayUI != null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(boostIndicatorOverlayUI);
            boostIndicatorOverlayUI = null;
        }
    }

    /// <summary>
    /// The carried item's render gets the same darkness factor. Nothing extra happens when the base
    /// render returns false.
    /// </summary>
    public override bool ApplyDarkness(float factor) {
        if (!base.ApplyDarkness(factor)) {
            return false;
        }

        if (unit.carryingItem != null
            && unit.carryingItem.TryGetRender(out EntityRender itemRender)) {
            itemRender.ApplyDarkness(factor);
        }
        return true;
    }

    private void OnStartSleep() {
        // Units of these three types get no sleep particles, pose or face. Elsewhere the effect is
        // fetched only when none is held, so repeated sleep events do not stack particles.
        if (unit.typeId != UnitID.SOLDIER
            && unit.typeId != UnitID.UTILITY
            && unit.typeId != UnitID.MILITARY_REPAIRER) {
            if (sleepingVFX == null) {
                sleepingVFX = ResourceSingleton<AssetPoolManager>.Instance.Get<UnitSleepingEffectRender>();
                sleepingVFX.Activate(head, true);
                sleepingVFX.mainParticleSystem.Play();
            }
            SetToSleep();
            ChangeFace(BotFace.FaceType.SLEEPY);
        }
    }

    private void OnEndSleep() {
        // The face resets only when a sleep effect was held, so unit types skipped by OnStartSleep
        // keep their current face.
        if (sleepingVFX != null) {
            sleepingVFX.mainParticleSystem.Stop();
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(sleepingVFX);
            sleepingVFX = null;
            ChangeFace(BotFace.FaceType.DEFAULT);
        }
    }

    /// <summary>
    /// The base IsValidEnergyEffect returns false, so only a subclass that overrides it shows the
    /// effect and sound. The sound pitch follows the audio game speed.
    /// </summary>
    private void OnEnergySupplied() {
        if (!IsValidEnergyEffect()) {
            return;
        }

        UnitEnergySuppliedEffectRender vfx = ResourceSingleton<AssetPoolManager>.Instance.Get<UnitEnergySuppliedEffectRender>();
        vfx.Activate(head, true);
        vfx.AutoPlayAndDestroy();
        MasterAudio.PlaySound3DAtTransformAndForget(energySuppliedSFX, transform, 1f, pitch: CoreManager.instance.GetAudioGameSpeed());
    }

    protected virtual bool IsValidEnergyEffect() {
        return false;
    }

    public void SetBotFace(BotFace botFace) {
        this.botFace = botFace;
    }

    public void ChangeFace(BotFace.FaceType faceType) {
        if (botFace == null) {
            return;
        }

        botFace.ChangeFace(faceType);
    }

    /// <summary>
    /// Recomputes only the height and surface normal; x and z are left to UpdatePosition.
    /// </summary>
    protected override void OnPositionUpdated() {
        UpdateHeight();
    }

    protected Transform _transform;

    /// <summary>
    /// Turns toward the movement since the last frame, with the floor normal as up, then eases from
    /// the old rotation by 6 * deltaTime * gameSpeed. At speed 1 and 60 frames per second that is
    /// 0.1 per frame; Slerp clamps values above 1 to an instant turn.
    /// </summary>
    private void UpdatePosition() {
        currentPos.x = unit.locomotorData.pos2.x * 0.0001f;
        currentPos.z = unit.locomotorData.pos2.y * 0.0001f;

        UpdateHeight();

        Quaternion newRot = _transform.rotation;
        Vector3 turningVec = -(lastPos - currentPos);
        // A stationary unit keeps its current facing instead of passing a zero vector to
        // LookRotation.
        if (turningVec == Vector3.zero) {
            turningVec = _transform.forward;
        }
        _transform.rotation = Quaternion.LookRotation(turningVec, targetUp);
        _transform.rotation = Quaternion.Slerp(newRot, _transform.rotation, 0.3f * Time.deltaTime * gameSpeed * 20.0f);

        lastPos = _transform.position;
        _transform.position = currentPos;
    }

    private void OnStartDestruction1() {
        ChangeFace(BotFace.FaceType.CONFUSED);
        SetToDestruction();
    }

    private void OnCompleteDestruction1() {
        // Spawns the explosion effect at the unit's current world position.
        UnitExplodeEffectRender unitExplodeEffectRender = ResourceSingleton<AssetPoolManager>.Instance.Get<UnitExplodeEffectRender>();
        unitExplodeEffectRender.Activate();
        unitExplodeEffectRender.transform.position = transform.position;
        unitExplodeEffectRender.AutoPlayAndDestroy();
    }

    /// <summary>
    /// Pooled blessing particles attached to the head; non-null only while one is borrowed.
    /// </summary>
    protected UnitBlessingEffectRender blessingVFX;

    private void ClearBlessing() {
        if (blessingVFX != null) {
            blessingVFX.mainParticleSystem.Stop();
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(blessingVFX);
            blessingVFX = null;
        }
    }

    /// <summary>
    /// Shows the particles while the worker building has a blessing boost and returns them
    /// otherwise; repeated calls keep a single effect.
    /// </summary>
    private void OnBlessingChanged() {
        if (unit.workerBuilding != null && unit.workerBuilding.HasBlessingBoost()) {
            if (blessingVFX == null) {
                blessingVFX = ResourceSingleton<AssetPoolManager>.Instance.Get<UnitBlessingEffectRender>();
                blessingVFX.Activate(head, true);
                blessingVFX.mainParticleSystem.Play();
            }
        } else {
            ClearBlessing();
        }
    }

    protected override void OnEventCreation() {
        OnSetToIdle();
    }

    protected virtual void OnGameComplete(bool isIdle) {
        ChangeFace(BotFace.FaceType.HAPPY);
    }

    /// <summary>
    /// Handles only events the base render did not, returning true when one of this class's
    /// handlers ran. Item and carrier events fall through with false so a subclass's ProcessEvent
    /// can handle them after calling this one.
    /// </summary>
    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitStartPickUpItem:
                case EntityEvent.Type.UnitUtilityStartPickUpItemA:
                case EntityEvent.Type.UnitUtilityStartPickUpItemB:
                case EntityEvent.Type.UnitUtilityStartDropOffItemA:
                case EntityEvent.Type.UnitUtilityStartDropOffItemB:
                case EntityEvent.Type.UnitStartDropOffItem:
                case EntityEvent.Type.UnitCompleteDropOffItem:
                case EntityEvent.Type.UnitToggleRawMaterial:
                case EntityEvent.Type.UnitCarrierToggleBlocked:
                case EntityEvent.Type.zzz_UnitHideCarryingRawMaterial: {
                    break;
                }
                case EntityEvent.Type.UnitStartWorkerProcessing: {
                    OnStartWorkerProcessing(entityEvent);
                    return true;
                }
                case EntityEvent.Type.UnitCompleteWorkerProcessing: {
                    OnCompleteWorkerProcessing();
                    return true;
                }
                case EntityEvent.Type.UnitCancelWorkerProcessing: {
                    OnCancelWorkerProcessing();
                    return true;
                }
                case EntityEvent.Type.UnitStartSleep: {
                    OnStartSleep();
                    return true;
                }
                case EntityEvent.Type.UnitEndSleep: {
                    OnEndSleep();
                    return true;
                }
                case EntityEvent.Type.UnitStartIdle: {
                    // targetInt carries the idle sub-state for this event.
                    OnStartIdleAnim((Unit.SubState)entityEvent.targetInt);
                    return true;
                }
                case EntityEvent.Type.UnitCompleteIdle: {
                    OnCompleteIdleAnim();
                    return true;
                }
                case EntityEvent.Type.UnitInstantRefresh: {
                    InstantRefresh();
                    return true;
                }
                case EntityEvent.Type.UnitEnergySupplied: {
                    OnEnergySupplied();
                    return true;
                }
                case EntityEvent.Type.UnitStartDestruction1: {
                    OnStartDestruction1();
                    return true;
                }
                case EntityEvent.Type.UnitCompleteDestruction1: {
                    OnCompleteDestruction1();
                    return true;
                }
                case EntityEvent.Type.UnitOnGameComplete: {
                    // targetInt is 1 for true and any other value for false; the boost event below
                    // uses the same encoding.
                    OnGameComplete(entityEvent.targetInt == 1);
                    return true;
                }
                case EntityEvent.Type.UnitBoostIndicatorUpdated: {
                    OnBoostIndicatorUpdated(entityEvent.targetInt == 1);
                    return true;
                }
                case EntityEvent.Type.UnitBlessingChanged: {
                    OnBlessingChanged();
                    return true;
                }
                default: {
                    break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs only when the base update returns true. Position and animation flags are checked
    /// independently, so both can apply in one frame.
    /// </summary>
    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.POSITION) == EntityDirtyType.POSITION) {
                UpdatePosition();
            }
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
                switch (unit.state) {
                    case Unit.State.IDLE:
                        OnUpdateIdleAnim();
                        break;
                    case Unit.State.UNDER_DESTRUCTION_1: {
                        if (curAnimState != null) {
                            curAnimState.enabled = true;
                            curAnimState.weight = 1;
                            // The destruction clip is posed at the simulated destruction progress
                            // each animated frame rather than played.
                            curAnimState.normalizedTime = unit.GetDestructionProgress();
                            anim.Sample();
                            curAnimState.enabled = false;
                        }
                        break;
                    }
                }
            }
            return true;
        }
        return false;
    }
}
