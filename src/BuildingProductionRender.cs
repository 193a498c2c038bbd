/*
 * Drives a production building's worker-processing visuals: particle effects, start and end
 * sounds, and an animation that is posed by hand on each update rather than played. Awake turns
 * the assigned clips into state names. Init binds the BuildingRender and its Building, and the
 * start/stop handlers and CustomUpdate then read the building's first worker unit. When a
 * process-once clip is assigned, it is scrubbed by that unit's progress; otherwise the loop clip
 * is scrubbed by elapsed ticks. Reset drops both bindings, so Init must run again before any
 * refresh or update.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Enables a building to have a production animation + particles. 
/// </summary>
public class BuildingProductionRender : BaseMonoBehaviour
{
    //anim
    public Animation anim;

    public AnimationClip productionIdleClp;
    public AnimationClip productionProcessOnceClp;
    public AnimationClip productionProcessLoopClp;
    public List<ParticleSystem> productionPrts;

    [SoundGroup] public string productionStartSFX;
    [SoundGroup] public string productionEndSFX;
    
    //state
    private Building building;
    private BuildingRender buildingRender;

    //anim
    private string animIdle;
    private string animProcessOnce;
    private string animProcessLoop;
    
    //optimisation
    bool isProcessOnce;
    
    private AnimationState curAnimState;

    
    
    
    #region BOILERPLATE
    
    private void Awake()
    {
        ProcessClips();
    }

    #endregion BOILERPLATE


    #region SUPPORT

    public void ProcessClips()
    {
        animIdle = productionIdleClp != null ? productionIdleClp.name : "";
        animProcessOnce = productionProcessOnceClp != null ? productionProcessOnceClp.name : "";
        animProcessLoop = productionProcessLoopClp != null ? productionProcessLoopClp.name : "";
        
        // Caches which clip mode CustomUpdate uses, so the choice is made once here and not on
        // every update. A once clip takes priority over a loop clip when both are assigned.
        isProcessOnce = !string.IsNullOrEmpty(animProcessOnce);
    }
    
    public void ProcessAudio()
    {
    }
    
    #endregion SUPPORT

    
    #region CUSTOM
    
    public void Init(BuildingRender buildingRender)
    {
        this.buildingRender = buildingRender;
        building = buildingRender.entity as Building;
    }

    public void Reset()
    {
        building = null;
        buildingRender = null;
    }
    
    public void InstantRefresh()
    {
        // Only the first worker unit decides the pose. With no workers, or with a first worker not
        // in WORKER_PROCESSING, the model snaps back to idle.
        var workerUnit = building.workerUnits.Count > 0 ? building.workerUnits[0] : null;
        if (workerUnit == null || workerUnit.state != Unit.State.WORKER_PROCESSING)
            SetToIdle();
    }
    
    public void OnStartWorkerProcessing()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(productionStartSFX, buildingRender.customAudioTfm, 1f,
            CoreManager.instance.GetAudioGameSpeed());

        foreach (ParticleSystem particleSystem in productionPrts)
        {
            GameRender.instance.RegisterParticleEffect(particleSystem);
            particleSystem.Play();
        }
    }

    public void OnStopWorkerProcessing()
    {
        foreach (ParticleSystem particleSystem in productionPrts)
        {
            particleSystem.Stop();
            GameRender.instance.DeregisterParticleEffect(particleSystem);
        }
        
        SetToIdle();
        
        // The end sound is skipped for TEMPORARY buildings and after Reset has cleared building.
        if (building != null && building.state != Building.State.TEMPORARY) 
        {
            MasterAudio.PlaySound3DAtTransformAndForget(productionEndSFX, buildingRender.customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
        }
    }

    private void SetToIdle()
    {
        // Poses the idle clip at its first frame. The state is enabled only around Sample, so the
        // model holds that pose and the Animation component does not keep playing it.
        curAnimState = anim[animIdle];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0f;
            anim.Sample();
            curAnimState.enabled = false;
        }
    }
    
    public void CustomUpdate()
    {
        if (isProcessOnce)
        {
            var progress = building.workerUnits[0].GetProgress();

            //Animation per-progress
            curAnimState = anim[animProcessOnce];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                curAnimState.normalizedTime = progress;
                anim.Sample();
                curAnimState.enabled = false;
            }
        }
        else
        {
            // Elapsed ticks are divided by 60, so 90 ticks gives a normalizedTime of 1.5, beyond
            // one full pass of the clip.
            var progress = building.workerUnits[0].GetTicksSinceStartOfProgress() / 60f;

            //Animation @hacky
            curAnimState = anim[animProcessLoop];
            if (curAnimState != null)
            {
                curAnimState.enabled = true;
                curAnimState.weight = 1f;
                curAnimState.normalizedTime = progress;
                anim.Sample();
                curAnimState.enabled = false;
            }
        }
    }
    
    #endregion CUSTOM
}
