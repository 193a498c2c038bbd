/*
 * Plays a one-shot start sound when a tannery's worker begins processing; stopping adds nothing to
 * the base behaviour.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class TanneryRender : BuildingRender
{
    [Header("Audio")]
    [SoundGroup]
    public string tanneryStartSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        MasterAudio.PlaySound3DAtTransformAndForget(tanneryStartSFX, customAudioTfm);
    }
}
