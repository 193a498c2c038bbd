/*
 * Adds smoke and three sounds to a paper mill's processing cycle. Starting processing registers
 * and plays every smoke system and fires the loop and start sounds together. Stopping halts all
 * smoke, plays the end sound unless the building is temporary, and fades the loop over 0.75
 * seconds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PaperMillRender : BuildingRender
{
    [Header("Paper Mill")]
    public ParticleSystem[] smokePrts;

    [Header("Audio")]
    [SoundGroup]
    public string paperMillLoopSFX;
    [SoundGroup]
    public string paperMillEndSFX;
    [SoundGroup]
    public string paperMillStartSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            // Each system is registered with GameRender before it plays and deregistered after it
            // stops.
            GameRender.instance.RegisterParticleEffect(prt);
            prt.Play();
        }

        MasterAudio.PlaySound3DAtTransformAndForget(paperMillLoopSFX, customAudioTfm);
        MasterAudio.PlaySound3DAtTransformAndForget(paperMillStartSFX, customAudioTfm);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        // Temporary buildings get no end sound, but the loop is still faded.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(paperMillEndSFX, customAudioTfm);
        }
        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, paperMillLoopSFX, 0.75f);
    }
}
