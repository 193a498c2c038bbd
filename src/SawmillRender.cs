/*
 * Animates a sawmill: while processing it runs smoke and wood-bit particles and a processing
 * sound, and whenever the animation dirty flag is set it turns the core spindle. The sound is
 * started with PlaySound3DAtTransform and stopped outright with StopSoundGroupOfTransform, with no
 * fade.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SawmillRender : BuildingRender
{
    [Header("Sawmill")]
    public Transform coreSpindle;
    /// <summary>
    /// Degrees per animation update around the spindle's forward axis, multiplied by the game
    /// speed.
    /// </summary>
    public float rotationSpeed;
    public ParticleSystem smokePrt;
    public ParticleSystem bitsPrt;

    [Header("audio")]
    [SoundGroup]
    public string sawmillProcessingSFX;

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        GameRender.instance.RegisterParticleEffect(smokePrt);
        smokePrt.Play();

        GameRender.instance.RegisterParticleEffect(bitsPrt);
        bitsPrt.Play();

        MasterAudio.PlaySound3DAtTransform(sawmillProcessingSFX, customAudioTfm);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        GameRender.instance.DeregisterParticleEffect(smokePrt);
        smokePrt.Stop();

        GameRender.instance.DeregisterParticleEffect(bitsPrt);
        bitsPrt.Stop();

        // Stops the processing sound at once instead of fading it.
        MasterAudio.StopSoundGroupOfTransform(customAudioTfm, sawmillProcessingSFX);
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // animation
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Turns the spindle only on updates flagged for animation, so its speed follows
                // both rotationSpeed and the game speed.
                coreSpindle.Rotate(Vector3.forward, rotationSpeed * CoreManager.instance.GetGameSpeed());
            }

            return true; // continue update
        }

        return false; // deactivated update
    }
}
