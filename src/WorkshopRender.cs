/*
 * Shows per-age workshop effects while its worker processes. The building's age picks one of three
 * smoke sets and a sound mix at customAudioTfm. OnCreation gathers the three inspector arrays into
 * smokePrts before the base runs, so lookups can index it by age. Stopping covers all three sets
 * and every sound on customAudioTfm. It runs on Reset, when processing stops, and at the start of
 * destruction, while InstantRefresh restarts effects if the worker is already processing.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class WorkshopRender : BuildingRender 
{
    [Header("Workshop")]
    public Transform[] inWorldOverlayTfms = null;
    public ParticleSystem[] smokePrt1 = null;
    public ParticleSystem[] smokePrt2 = null;
    public ParticleSystem[] smokePrt3 = null;

    [Header("audio")]
    [SoundGroup]
    public string workshopActivitySFX = "";
    [SoundGroup]
    public string workshopFurnaceSmallSFX = "";
    [SoundGroup]
    public string workshopFurnaceSFX = "";
    [SoundGroup]
    public string workshopMechanicalSFX = "";

    /// <summary>
    /// Holds smokePrt1 to smokePrt3 in age order, so index 0 is age 0.
    /// </summary>
    private List<ParticleSystem[]> smokePrts = new List<ParticleSystem[]>();

    public override void OnCreation(Entity entity)
    {
        // Clearing first keeps exactly three entries when a pooled instance is created again.
        this.smokePrts.Clear();
        this.smokePrts.Add(this.smokePrt1);
        this.smokePrts.Add(this.smokePrt2);
        this.smokePrts.Add(this.smokePrt3);

        base.OnCreation(entity);
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();
        var unit = (entity as Building).GetWorkerUnit();
        if (unit != null && unit.state == Unit.State.WORKER_PROCESSING)
            StartWorkerProcessingEffects();
    }

    public override void Reset()
    {
        this.StopWorkerProcessingEffects();

        base.Reset();
    }

    public override Vector3 GetInWorldOverlayPosition()
    {
        return this.inWorldOverlayTfms[(int)(entity as Building).age].position;
    }

    private void StartWorkerProcessingEffects()
    {
        // Age 0 plays activity and small-furnace sounds, age 1 two activity layers plus the
        // furnace, and age 2 the furnace and mechanical sounds. Any other age would need a fourth
        // smokePrts entry.
        var ageId = (int)(entity as Building).age;
        foreach (var p in this.smokePrts[ageId])
        {
            p.Play();
            GameRender.instance.RegisterParticleEffect(p);
        }

        if (ageId == 0)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopActivitySFX, this.customAudioTfm);
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopFurnaceSmallSFX, this.customAudioTfm);
        }
        else if (ageId == 1)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopActivitySFX, this.customAudioTfm);
            // Second activity layer at volume 1.0 and pitch 1.5.
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopActivitySFX, this.customAudioTfm, 1.0f, 1.5f);
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopFurnaceSFX, this.customAudioTfm);
        }
        else if (ageId == 2)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopFurnaceSFX, this.customAudioTfm);
            MasterAudio.PlaySound3DAtTransformAndForget(this.workshopMechanicalSFX, this.customAudioTfm);
        }
    }

    private void StopWorkerProcessingEffects()
    {
        foreach (var i in this.smokePrts)
        {
            foreach (var p in i)
            {
                p.Stop();
                GameRender.instance.DeregisterParticleEffect(p);
            }
        }

        // Stops every sound on customAudioTfm, not only the groups this class started.
        MasterAudio.StopAllSoundsOfTransform(this.customAudioTfm);
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        this.StartWorkerProcessingEffects();
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        this.StopWorkerProcessingEffects();
    }

    public override void OnStartDestruction(bool isUnderConstruction, bool isStarting)
    {
        // Processing effects are stopped before the base begins destruction.
        this.StopWorkerProcessingEffects();

        base.OnStartDestruction(isUnderConstruction, isStarting);
    }
}
