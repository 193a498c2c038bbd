/*
 * Renders a fishing station: a catch model matching what the boat is unloading, harbour ambience,
 * an idle pose when work stops, and an unload animation scrubbed by unload progress, with sounds
 * fired at set points of that progress. Creation, and the start and stop of worker processing, all
 * refresh the catch display from the building's fishing boat production data. CustomUpdate does
 * its own work only when the base update returns true and the entity is flagged ANIMATION dirty.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class FishingStationRender : BuildingRender
{
    //anim
    public Animation anim;
    public AnimationClip unloadClip;
    public AnimationClip idleClip;
    protected AnimationState curAnimState;
    
    public GameObject fishCatchGrp;
    public GameObject lobsterCatchGrp;
    
    [Header("Audio")]
    [SoundGroup] public string harbourCreakingSFX;    
    [SoundGroup] public string harbourGullsSFX;
    
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        RefreshCatch();
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();

        // The ambient gull and creaking sounds are attached to this transform, and Reset stops
        // every sound on it before the base reset.
        MasterAudio.PlaySound3DAtTransformAndForget(harbourGullsSFX, transform);
        MasterAudio.PlaySound3DAtTransformAndForget(harbourCreakingSFX, transform);
    }

    public override void Reset()
    {
        MasterAudio.StopAllSoundsOfTransform(transform);
        base.Reset();
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();
        
        RefreshCatch();
    }
    
    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();
        
        RefreshCatch();
        SetToIdle();
    }

    private void RefreshCatch()
    {
        // The item type stays _NONE, which hides both catch groups, when production data is
        // missing, is not fishing boat data, or has no unloading stacks. Otherwise only the first
        // stack's item type is shown.
        var itemTypeId = ItemID._NONE;
        var activeUnloadingResourceStacks = (building?.productionData as BuildingProductionFishingBoatData)?.activeUnloadingResourceStacks;
        if (activeUnloadingResourceStacks != null && activeUnloadingResourceStacks.Count > 0)
        {
            itemTypeId = (building.productionData as BuildingProductionFishingBoatData).activeUnloadingResourceStacks[0].itemTypeId;
        }
        
        fishCatchGrp.SetActive(itemTypeId == ItemID.FISH);
        lobsterCatchGrp.SetActive(itemTypeId == ItemID.LOBSTER);
    }

    private void SetToIdle()
    {
        curAnimState = anim[idleClip.name];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0f;
            anim.Sample();
            curAnimState.enabled = false;
        }
    }
    
    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // The test is bitwise, so other dirty flags set alongside ANIMATION do not block the
            // update.
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                var progress = (building.productionData as BuildingProductionFishingBoatData).GetUnloadProgress();
                
                //Animation
                var animTriggerGrp = animTriggerDict[Building.State.ACTIVE];
                curAnimState = anim[unloadClip.name];
                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1f;
                    curAnimState.normalizedTime = progress;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
                
                //Audio
                while (progress > animTriggerGrp.currentCheckTrigger.percent + animTriggerGrp.currentCheckTrigger.round)
                {
                    if (animTriggerGrp.currentCheckTrigger.triggerSFX != null)
                    {
                        if (animTriggerGrp.currentCheckTrigger.type == AnimationTrigger.Type.Start)
                        {
                            MasterAudio.PlaySound3DAtTransformAndForget(animTriggerGrp.currentCheckTrigger.triggerSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
                        }
                        else if (animTriggerGrp.currentCheckTrigger.type == AnimationTrigger.Type.Stop)
                        {
                            // Stop triggers fade the group out with a 0.15 fade time rather than
                            // cutting it off.
                            MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, animTriggerGrp.currentCheckTrigger.triggerSFX, 0.15f);
                        }
                    }

                    animTriggerGrp.ProcessTrigger();
                }
            }

            return true;
        }
        else
        {
            return false;
        }
    }
}
