/*
 * Adds smoke and sound to a printing press's processing cycle. Starting processing registers and
 * plays all smoke systems and fires the loop and start sounds. Stopping halts and deregisters the
 * smoke, plays the end sound unless the building is temporary, and fades the loop over 0.75
 * seconds.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class PrintingPressRender : BuildingRender
{
    [Header("Printing Press")]
    public ParticleSystem[] smokePrts;

    [Header("Audio")]
    [SoundGroup]
    public string printingPressLoopSFX;
    [SoundGroup]
    public string printingPressStartSFX;
    [SoundGroup]
    public string printingPressEndSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            GameRender.instance.RegisterParticleEffect(prt);
            prt.Play();
        }

        MasterAudio.PlaySound3DAtTransformAndForget(printingPressLoopSFX, customAudioTfm);
        MasterAudio.PlaySound3DAtTransformAndForget(printingPressStartSFX, customAudioTfm);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        foreach (var prt in smokePrts)
        {
            prt.Stop();
            GameRender.instance.DeregisterParticleEffect(prt);
        }

        // The fade below still runs for temporary buildings, so no loop is left playing.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(printingPressEndSFX, customAudioTfm);
        }

        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, printingPressLoopSFX, 0.75f);
    }
}
