/*
 * Runs the weaponsmith's smoke particles and loop sound while its worker is processing. Start and
 * stop follow the base's worker-processing callbacks. InstantRefresh restarts the effects when the
 * worker is already processing, and Reset stops them.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WeaponsmithRender : BuildingRender
{
    [Header("Weaponsmith")]
    public ParticleSystem[] smokePrts;

    [Header("Audio")]
    [SoundGroup]
    public string weaponsmithLoopSFX = "";

    protected override void InstantRefresh()
    {
        base.InstantRefresh();
        var unit = (entity as Building).GetWorkerUnit();
        if (unit != null && unit.state == Unit.State.WORKER_PROCESSING)
            this.StartWorkerProcessingEffects();
    }

    public override void Reset()
    {
        this.StopWorkerProcessingEffects();

        base.Reset();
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

    private void StartWorkerProcessingEffects()
    {
        // The loop sound is started inside the loop, so each smoke system adds another play at
        // customAudioTfm: three systems give three plays.
        foreach (var p in this.smokePrts)
        {
            GameRender.instance.RegisterParticleEffect(p);
            p.Play();
            MasterAudio.PlaySound3DAtTransformAndForget(this.weaponsmithLoopSFX, this.customAudioTfm);
        }
    }

    private void StopWorkerProcessingEffects()
    {
        foreach (var p in this.smokePrts)
        {
            p.Stop();
            GameRender.instance.DeregisterParticleEffect(p);
            // Fades the loop group on customAudioTfm with a fade time of 1.5, repeated once per
            // smoke system.
            MasterAudio.FadeOutSoundGroupOfTransform(this.customAudioTfm, this.weaponsmithLoopSFX,1.5f);
        }
    }
}
