/*
 * Animates a carrier unit that picks items up and drops them off, along with its blocked effect,
 * its idle variations and its victory dance. ProcessEvent routes the start and complete item
 * events. A start event records the item's render in tempItemRender, along with fixed start and
 * end positions and the clip to play. While the ANIMATION dirty flag is set, CustomUpdate moves
 * that render along an arched path and scrubs the clip, both by unit.GetProgress(). A complete
 * event clears tempItemRender, which stops the movement. It then parents the item under itemHolder
 * or hands it back to its storage location. The blocked effect is a pooled particle render paired
 * with an angry face, and the victory dance loops by game tick with a per-unit offset.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class CarrierUnitRender : UnitRender , IUnitRenderItemHolder {
    [Header("item interaction")]
	public AnimationCurve itemPickUpCrv;
	public AnimationCurve itemDropOffCrv;
	public Transform itemHolder;

	[Header("Idling")]
	public AnimationClip idleDanceClp;
    public AnimationClip idleDance2Clp;
    public AnimationClip idleWaveClp;
	public AnimationClip idleSighClp;
    	
	[Header("Audio")]
	[SoundGroup]
	public string carrierLiftSFX;
	[SoundGroup]
	public string carrierDropSFX;
	[SoundGroup]
	public string carrierIdleDance1SFX;
	[SoundGroup]
	public string carrierIdleDance2SFX;

	private int victoryDance1TickCount;
	[Header("Victory")]
	public AnimationClip victoryDance1Clp;

	private Vector3 itemStartPos;
	private Vector3 itemEndPos;

	private Quaternion itemStartRot;
	private Quaternion itemTargetRot;

    public override void OnCreation(Entity entity) {
        
        // Converts the clip length from seconds to ticks at 60 per second; a 2.5 s clip gives 150
        // ticks. This is the loop period of the victory dance and the range of rndVictoryOffset.
        victoryDance1TickCount = Mathf.RoundToInt(victoryDance1Clp.length * 60f);
        base.OnCreation(entity);
        
        // For a unit that already carries an item when its render is created, snap the item's
        // render into the holder at zero local offset and rotation, so there is no pick-up motion
        // to play.
        if (unit.carryingItem != null) {
            tempItemRender = unit.carryingItem?.GetRender();
            if (tempItemRender != null) {
                Transform tempItemTransform = tempItemRender.transform;
                tempItemTransform.SetParent(itemHolder);
                tempItemTransform.localPosition = Vector3.zero;
                tempItemTransform.localRotation = Quaternion.identity;
            }
        }

        if (unit.isBlocked) {
            // isInstant makes the effect pre-simulate, so it appears already running rather than
            // just starting.
            OnStartBlockedEffect(true);
        }
    }

    /// <summary>
    /// Returns any pooled blocked effect and drops the item reference before the base reset, so a
    /// reused render holds neither.
    /// </summary>
    public override void Reset() {
        ClearBlockedEffect();
        tempItemRender = null;
        base.Reset();
    }

    /// <summary>
    /// Clip names looked up with anim[curAnim] in CustomUpdate while picking up or dropping off.
    /// </summary>
    protected string animPickUpItemClp = "Carrier_Pick_Up";
    protected string animPutDownItemClp = "Carrier_Put_Down";

    /// <summary>
    /// Restores the pose for the current state with no transition: the two item states pick their
    /// clip, and any other state goes to idle. The pose is then rebuilt from curAnim.
    /// </summary>
    protected override void GoToAnimInstant() {
        switch (unit.state) {
            case Unit.State.PICKING_UP_ITEM:
                curAnim = animPickUpItemClp;
                break;
            case Unit.State.DROPPING_OFF_ITEM:
                curAnim = animPutDownItemClp;
                break;
            default:
                OnSetToIdle(true);
                break;
        }

        ResetToCurrentAnim();

        base.GoToAnimInstant();
    }

    /// <summary>
    /// Plays the lift sound (unless bot voices are culled) at the game's audio speed, then turns
    /// the carrier toward the item. The look target's y is set to the carrier's own height so the
    /// body only turns about the vertical. If the item has no render, only the clip and the sound
    /// change.
    /// </summary>
    protected virtual void OnStartPickUpItem(Item item) {
        curAnim = animPickUpItemClp;
        if (CameraManager.instance.shouldCullBotVoices == false) {
            MasterAudio.PlaySound3DAtVector3AndForget(carrierLiftSFX,transform.position,1,CoreManager.instance.GetAudioGameSpeed());
        }
        
        EntityRender itemRender = item?.GetRender();
        if (itemRender == null) {
            return;
        }

        tempItemRender = itemRender;
        Vector3 tempDestinationStoragePos = itemRender.transform.position;
        tempDestinationStoragePos.y = transform.position.y;
        transform.LookAt(tempDestinationStoragePos);

        itemStartPos = itemRender.transform.position;
        // The holder's world position is captured once here. The item's path in CustomUpdate ends
        // at this point even if the holder moves during the pick-up.
        itemEndPos = itemHolder.TransformPoint(Vector3.zero);

    }


    /// <summary>
    /// Clearing tempItemRender first stops CustomUpdate from moving the item. Parenting it under
    /// itemHolder at zero local offset then makes it follow the carrier.
    /// </summary>
    protected virtual void OnCompletePickUpItem(Item item) {
        tempItemRender = null;

        EntityRender entityRender = item?.GetRender();
        if (entityRender == null) {
            return;
        }

        Transform tfmItem = entityRender.transform;
        tfmItem.SetParent(itemHolder);
        tfmItem.localPosition = Vector3.zero;
        tfmItem.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Without a next storage location nothing changes: no turn, no clip switch and no sound.
    /// Unlike pick-up, the look target keeps the storage position's height.
    /// </summary>
    private void OnStartDropOffItem(Item item) {
        if (item.nextStorageLocation == null ) {
            return;
        }

        Vector3 storagePos = ItemRender.GetStoragePosition(item.nextStorageLocation);

        transform.LookAt(storagePos);

        // The path runs from the holder's current world position to the storage position, and
        // CustomUpdate lifts it over an arc.
        itemStartPos = itemHolder.position;
        itemEndPos = storagePos;

        curAnim = animPutDownItemClp;
        tempItemRender = item.GetRender();

        if (CameraManager.instance.shouldCullBotVoices == false)
        {
            MasterAudio.PlaySound3DAtVector3AndForget(carrierDropSFX, transform.position, 1, CoreManager.instance.GetAudioGameSpeed());    
        }
    }

    /// <summary>
    /// The direct cast needs the render to be an ItemRender or null. ResetParent receives the
    /// storage location from the completion event.
    /// </summary>
    protected virtual void OnCompleteDropOffItem(Item item, ItemStorageLocation itemStorageLocation) {
        tempItemRender = null;

        ItemRender itemRender = (ItemRender)item.GetRender();
        if (itemRender == null) {
            return;
        }
        itemRender.ResetParent(itemStorageLocation);
    }

    /// <summary>
    /// The pooled effect currently shown; null means none. Both methods below check it, so repeated
    /// start or clear calls do nothing extra.
    /// </summary>
    CarrierUnitBlockedEffectRender blockedVFX;
    /// <summary>
    /// Stops the particles, returns the effect to the pool and restores the default face. It does
    /// nothing when no effect is active.
    /// </summary>
    private void ClearBlockedEffect() {
        if (blockedVFX != null) {
            blockedVFX.mainParticleSystem.Stop();
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(blockedVFX);
            blockedVFX = null;
            ChangeFace(BotFace.FaceType.DEFAULT);
        }
    }
    /// <summary>
    /// Takes an effect from the pool, activates it on the head, sets its local y to 0.2 and plays
    /// it. With isInstant, Simulate(10f) advances it ten seconds, so a unit that is blocked on
    /// creation shows a developed effect.
    /// </summary>
    private void OnStartBlockedEffect(bool isInstant = false) {
        if (blockedVFX == null) {
            blockedVFX = ResourceSingleton<AssetPoolManager>.Instance.Get<CarrierUnitBlockedEffectRender>();
            blockedVFX.Activate(head, true);

            Vector3 offsetPos = blockedVFX.transform.localPosition;
            offsetPos.y = 0.2f;
            blockedVFX.transform.localPosition = offsetPos;
            blockedVFX.mainParticleSystem.Play();
            if (isInstant) {
                blockedVFX.mainParticleSystem.Simulate(10f);
            }
            
            ChangeFace(BotFace.FaceType.ANGRY);
        }
    }
    
    /// <summary>
    /// Targets computed when the wave starts and approached in OnUpdateIdleAnim.
    /// </summary>
    private Quaternion targetRot;
    private Quaternion targetHeadRot;
    
    /// <summary>
    /// The base class gets the first chance. Carrier substates are handled only when it declines,
    /// and the method returns true only when one of them was started.
    /// </summary>
    protected override bool OnStartIdleAnim(Unit.SubState subState) {
        if (!base.OnStartIdleAnim(subState)) {
            switch (subState) {
                case Unit.SubState.CARRIER_IDLE_DANCE:
                    SetToAnim(idleDanceClp);
                    if (CameraManager.instance.shouldCullBotVoices == false) {
                        MasterAudio.PlaySound3DAtTransformAndForget(carrierIdleDance1SFX, transform);
                    }
                    return true;
                case Unit.SubState.CARRIER_IDLE_DANCE_2:
                    SetToAnim(idleDance2Clp);
                    ChangeFace(BotFace.FaceType.HAPPY);
                    
                    if (CameraManager.instance.shouldCullBotVoices == false) {
                        MasterAudio.PlaySound3DAtTransformAndForget(carrierIdleDance2SFX, transform);
                    }
                    return true;
                case Unit.SubState.CARRIER_IDLE_WAVE:

                    // Works out where the wave turns the body. The carrier briefly looks at the
                    // camera on the level plane (lookRot), then is turned 180 degrees (backRot).
                    // targetRot lies 70% of the way from backRot to lookRot, and the original
                    // rotation is restored afterwards.
                    Vector3 lookAtPos = CameraManager.instance.transform.position;
                    lookAtPos.y = transform.position.y;
                    Quaternion cacheOriRot = transform.localRotation;
                    transform.LookAt(lookAtPos);
                    Quaternion lookRot = transform.localRotation;
                    transform.Rotate(transform.up, 180);
                    Quaternion backRot = transform.localRotation;
                    targetRot = Quaternion.Lerp(backRot, lookRot, .7f);
                    transform.localRotation = targetRot;

                    // The head's target is found the same way: look at the camera, store the local
                    // rotation, then put the head back. Nothing visibly moves until the update
                    // starts blending.
                    Quaternion cacheHeadLookRot = head.localRotation;
                    head.LookAt(CameraManager.instance.transform.position);
                    targetHeadRot = head.localRotation;
                    head.localRotation = cacheHeadLookRot;
                    
                    transform.localRotation = cacheOriRot;

                    SetToAnim(idleWaveClp);
                    ChangeFace(BotFace.FaceType.HAPPY);

                    if (CameraManager.instance.shouldCullBotVoices == false) {
                        MasterAudio.PlaySound3DAtTransformAndForget(carrierIdleDance1SFX, transform);
                    }
                    return true;
                case Unit.SubState.CARRIER_IDLE_SLEEP:
                    SetToAnim(idleSighClp);
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each scrubbed case enables the state at full weight, sets normalizedTime from progress,
    /// samples, then disables it. The pose therefore follows game progress rather than the
    /// Animation component's own clock. CARRIER_IDLE_3 changes nothing and ends at return false.
    /// </summary>
    protected override bool OnUpdateIdleAnim() {
        if (!base.OnUpdateIdleAnim()) {
            switch (unit.subState) {
                case Unit.SubState.CARRIER_IDLE_3: {
                    break;
                }
                case Unit.SubState.CARRIER_IDLE_DANCE:
                case Unit.SubState.CARRIER_IDLE_SLEEP:
                case Unit.SubState.CARRIER_IDLE_DANCE_2: {
                    float percent = unit.GetProgress();
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = percent;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }

                    return true;
                }    
                case Unit.SubState.CARRIER_IDLE_WAVE:
                    float rotT = unit.GetProgress();
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = rotT;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }
                    
                    // The body's Slerp factor is 1.4 times progress, capped at 1; progress 0.5
                    // gives 0.7. Because the Slerp starts from the current rotation each update,
                    // the body reaches targetRot once progress passes about 0.714.
                    float moveRotT = rotT * 1.4f;
                    if (moveRotT > 1) {
                        moveRotT = 1;
                    }

                    transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRot, moveRotT);

                    // Up to 0.8 progress, the head factor is 4.5 times progress, capped at 1, so
                    // it is full from about 0.222. After 0.8 it falls linearly to 0 at the end;
                    // progress 0.9 gives 1 - 0.1/0.2 = 0.5.
                    float headMoveInPercent = .8f;
                    if (rotT > headMoveInPercent) {
                        moveRotT = 1 - (rotT - 0.8f) / (1f - headMoveInPercent);
                    } else {
                        moveRotT = rotT * 4.5f;
                        if (moveRotT > 1) {
                            moveRotT = 1;
                        }
                    }
                    
                    head.localRotation = Quaternion.Slerp(head.localRotation, targetHeadRot, moveRotT);
                    break;
                
                case Unit.SubState.VICTORY_DANCING: {
                    // Ticks since the victory started, plus the unit's offset, taken modulo the
                    // clip's tick length, give a looping fraction. With 150 ticks, 320 elapsed and
                    // an offset of 40: 360 % 150 = 60, so the fraction is 0.4.
                    float percent = (Game.instance.gameTick - unit.victoryStartTick + rndVictoryOffset) % (float)victoryDance1TickCount / victoryDance1TickCount;
                    if (curAnimState != null) {
                        curAnimState.enabled = true;
                        curAnimState.weight = 1;
                        curAnimState.normalizedTime = percent;
                        anim.Sample();
                        curAnimState.enabled = false;
                    }
                    return true;
                }
                default:
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Offset into the victory loop. It is drawn from a hash seeded with the entity uid, so it
    /// depends on the uid and not on earlier draws, and carriers do not dance in step.
    /// </summary>
    int rndVictoryOffset;
    protected override void OnGameComplete(bool isIdle) {
        base.OnGameComplete(isIdle);
        if (isIdle) {
            GameRender.instance.xxHash.SetSeed(entity.uid);
            rndVictoryOffset = GameRender.instance.xxHash.Range(0, victoryDance1TickCount);
            
            SetToAnim(victoryDance1Clp);
        }
    }

    /// <summary>
    /// Item events are cast to UnitItemInteractionEvent for their item and storage location. For
    /// the blocked toggle, targetInt 1 starts the effect and any other value clears it.
    /// </summary>
    public override bool ProcessEvent(EntityEvent entityEvent) {
        if (!base.ProcessEvent(entityEvent)) {
            switch (entityEvent.type) {
                case EntityEvent.Type.UnitStartPickUpItem:
                    OnStartPickUpItem(((UnitItemInteractionEvent) entityEvent).item);
                    return true;
                case EntityEvent.Type.UnitCompletePickUpItem:
                    OnCompletePickUpItem(((UnitItemInteractionEvent) entityEvent).item);
                    return true;
                case EntityEvent.Type.UnitStartDropOffItem:
                    OnStartDropOffItem(((UnitItemInteractionEvent) entityEvent).item);
                    return true;
                case EntityEvent.Type.UnitCompleteDropOffItem:
                    OnCompleteDropOffItem(((UnitItemInteractionEvent)entityEvent).item, ((UnitItemInteractionEvent)entityEvent).itemStorageLocation);
                    return true;
                case EntityEvent.Type.UnitCarrierToggleBlocked:
                    if (entityEvent.targetInt == 1) {
                        OnStartBlockedEffect();
                    }
                    else {
                        ClearBlockedEffect();
                    }
                    return true;
            }
        }
        return false;
    }

	/// <summary>
	/// The render being carried between a start event and its completion. Null means CustomUpdate
	/// has nothing to move.
	/// </summary>
	private EntityRender tempItemRender;
    /// <summary>
    /// Works only when the base update reports true and the ANIMATION flag is set. In pick-up, the
    /// horizontal motion uses SmoothStep over the whole progress. The height rises to 0.25 above
    /// the end point by 65% progress, then settles onto the end point. At progress 0.325,
    /// lerpPercent is 0.5, which puts y midway between start and peak.
    /// </summary>
    public override bool CustomUpdate() {
        if (base.CustomUpdate()) {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION) {
				switch(unit.state) {
                    case Unit.State.PICKING_UP_ITEM: {
                            float percent = unit.GetProgress();
                            Vector3 endPos = itemEndPos;
                            Vector3 newPos = Vector3.LerpUnclamped(itemStartPos, endPos, Mathf.SmoothStep(0,1,percent));
                            
                            float maxY = endPos.y + 0.25f;
                            float quarterLengthRatio = .65f;
                            if (percent < quarterLengthRatio) {
                                float lerpPercent = percent / quarterLengthRatio;
                                newPos.y = Mathf.LerpUnclamped(itemStartPos.y,maxY, Mathf.SmoothStep(0,1,lerpPercent));
                            } else {
                                float lerpPercent = (percent - quarterLengthRatio) / (1 - quarterLengthRatio);
                                newPos.y = Mathf.LerpUnclamped(maxY,endPos.y, Mathf.SmoothStep(0,1,lerpPercent));
                            }

                            if (tempItemRender != null) {
                                tempItemRender.transform.position = newPos;
                            }
                            
                            // The state is fetched again from curAnim on every update, so a change
                            // of clip is picked up here.
                            curAnimState = anim[curAnim];

                            if (curAnimState != null) {
                                curAnimState.enabled = true;
                                curAnimState.weight = 1;
                                curAnimState.normalizedTime = percent;
                                anim.Sample();
                                curAnimState.enabled = false;
                            }   
                        break;
                    }
                    // Drop-off peaks 0.3 above the start height. The vertical arc is squeezed into
                    // the first 75% of progress: it rises until stepPercent 0.525 (progress about
                    // 0.394) and reaches the end height at 0.75. The horizontal SmoothStep runs on
                    // to 1. At progress 0.6, stepPercent is 0.8 and the descent is about 58% done.
                    case Unit.State.DROPPING_OFF_ITEM: {
                        float percent = unit.GetProgress();
                        Vector3 endPos = itemEndPos;
                        Vector3 newPos = Vector3.LerpUnclamped(itemStartPos, endPos, Mathf.SmoothStep(0,1,percent));
                            
                        float maxY = itemStartPos.y + 0.3f;
                        float quarterLengthRatio = 0.525f;
                        float stepPercent = percent / 0.75f;
                        stepPercent = Mathf.Clamp(stepPercent, 0f, 1f);
                        if (stepPercent < quarterLengthRatio) {
                            float lerpPercent = stepPercent / quarterLengthRatio;
                            newPos.y = Mathf.LerpUnclamped(itemStartPos.y,maxY, Mathf.SmoothStep(0,1,lerpPercent));
                        } else {
                            float lerpPercent = (stepPercent - quarterLengthRatio) / (1 - quarterLengthRatio);
                            newPos.y = Mathf.LerpUnclamped(maxY,endPos.y, Mathf.SmoothStep(0,1,lerpPercent));
                        }
                        
                        if (tempItemRender != null) {
                            tempItemRender.transform.position = newPos;
                        }
                            
                        curAnimState = anim[curAnim];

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
			}
			
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gives other code the transform that carried items are parented to.
    /// </summary>
    public Transform GetItemHolder() {
        return itemHolder;
    }

}
