/*
 * Adds smoke and start and end sounds to the charcoal burner's worker processing hooks, after the
 * base behaviour has run for each hook.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class CharcoalBurnerRender : BuildingRender
{
    [Header("Charcoal Burner")]
    public ParticleSystem smokePrt;

    [Header("Audio")]
    [SoundGroup] public string processingStartSFX;
    [SoundGroup] public string processingEndSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();
        StartWorkerProcessingEffects();
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();
        StopWorkerProcessingEffects();
    }

    private void StartWorkerProcessingEffects()
    {
        // Registered with GameRender before playing, and on stop it is stopped before
        // deregistering.
        GameRender.instance.RegisterParticleEffect(smokePrt);
        smokePrt.Play();

        MasterAudio.PlaySound3DAtTransformAndForget(processingStartSFX, customAudioTfm);
    }

    private void StopWorkerProcessingEffects()
    {
        smokePrt.Stop();
        GameRender.instance.DeregisterParticleEffect(smokePrt);

        // The end sound is skipped for temporary (preview) buildings. The start sound has no such
        // check.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(processingEndSFX, customAudioTfm, 1, CoreManager.instance.GetAudioGameSpeed());
        }
    }
}
