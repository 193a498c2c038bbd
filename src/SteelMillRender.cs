/*
 * Adds smoke and three sounds to a steel mill's processing cycle. Starting processing registers
 * and plays every smoke system along with the start and loop sounds. Stopping halts and
 * deregisters the smoke, plays the end sound at the game's audio speed unless the building is
 * temporary, and fades the loop over one second.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SteelMillRender : BuildingRender
{
    [Header("Steel Mill")]
    public ParticleSystem[] smokePrts;

    [Header("Audio")]
    [SoundGroup]
    public string steelMillStartSFX;
    [SoundGroup]
    public string steelMillLoopSFX;
    [SoundGroup]
    public string steelMillEndSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            GameRender.instance.RegisterParticleEffect(prt);
            prt.Play();
        }

        MasterAudio.PlaySound3DAtTransformAndForget(steelMillStartSFX, customAudioTfm);
        MasterAudio.PlaySound3DAtTransformAndForget(steelMillLoopSFX, customAudioTfm);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(steelMillEndSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
        }
        // Runs for temporary buildings too, so the loop never outlives processing.
        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, steelMillLoopSFX, 1f);
    }
}
