/*
 * Spins a rotor and runs smoke and a looping sound while a worker is processing in the chocolate
 * factory. The processing hooks start and stop these effects. OnCreation matches the rotor's
 * visibility to the production state. CustomUpdate turns the rotor on animation-dirty frames,
 * easing its speed in and out with the worker's progress.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ChocolateFactoryRender : BuildingRender
{
    [Header("Chocolate Factory")]
    public ParticleSystem[] smokePrts;
    public Transform rotTfm;
    public Vector3 rotateDir;
    public float rotateSpeed;

    [Header("Audio")]
    [SoundGroup] public string loopSFX;
    [SoundGroup] public string endSFX;

    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        // Only for real buildings does the rotor's visibility follow whether production is
        // processing. Temporary previews keep the prefab's state.
        if (building.state != Building.State.TEMPORARY)
        {
            rotTfm.gameObject.SetActive(building.productionData.state == BuildingProductionData.State.PROCESSING);
        }
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        foreach (var smoke in smokePrts) {
            GameRender.instance.RegisterParticleEffect(smoke);
            smoke.Play();
        }

        rotTfm.gameObject.SetActive(true);

        MasterAudio.PlaySound3DAtTransformAndForget(loopSFX, customAudioTfm);
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();

        foreach (var smoke in smokePrts) {
            smoke.Stop();
            GameRender.instance.DeregisterParticleEffect(smoke);
        }
        
        rotTfm.gameObject.SetActive(false);

        // The end sound is skipped for previews. The loop is faded out over 0.75 seconds in all
        // cases.
        if (building.state != Building.State.TEMPORARY)
        {
            MasterAudio.PlaySound3DAtTransformAndForget(endSFX, customAudioTfm);
        }

        MasterAudio.FadeOutSoundGroupOfTransform(customAudioTfm, loopSFX, 0.75f);
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Needs at least one worker unit. The speed ramps linearly over the first and last
                // tenth of progress: 0.05 gives a factor of 0.5, 0.5 gives 1, and 0.95 gives 0.5.
                float workCurTime = building.workerUnits[0].GetProgress();
                float spinSpeedFactor = 1f;
                if (workCurTime < 0.1f) {
                    spinSpeedFactor = workCurTime * 10f;
                } else if (workCurTime > 0.9f) {
                    spinSpeedFactor = (1-workCurTime) * 10f;
                }
                // The rotation step is applied each animation-dirty update and scales with game
                // speed, so a paused game (speed 0) leaves the rotor still.
                rotTfm.Rotate(rotateDir, rotateSpeed * CoreManager.instance.GetGameSpeed() * spinSpeedFactor);
            }
            return true;
        }
        return false;
    }
}
