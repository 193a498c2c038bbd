/*
 * Spins a flour mill's blades while a worker is processing, and plays start and stop sounds around
 * that work.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FlourMillRender : BuildingRender
{
    //Child
    public Transform blades;
    public float bladeSpeed;
    
    [Header("audio")]
    [SoundGroup] public string flourMillStartSFX;
    [SoundGroup] public string flourMillStopSFX;
    [SoundGroup] public string flourMillLoopSFX;
    
    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();

        MasterAudio.PlaySound3DAtTransformAndForget(flourMillStartSFX, customAudioTfm, 1f,
            CoreManager.instance.GetAudioGameSpeed());
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();
        
        // The stop sound is skipped for TEMPORARY buildings, but the loop sound group is stopped
        // in every case.
        if(building.state != Building.State.TEMPORARY) {
            MasterAudio.PlaySound3DAtTransformAndForget(flourMillStopSFX, customAudioTfm, 1f, CoreManager.instance.GetAudioGameSpeed());
        }

        MasterAudio.StopSoundGroupOfTransform(customAudioTfm, flourMillLoopSFX);
    }
    
    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // Blades only turn on updates flagged ANIMATION dirty.
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                var progress = building.workerUnits[0].GetProgress();
                // Blade speed ramps over the first and last tenth of progress: 0.05 gives a factor
                // of 0.5, 0.5 gives 1, and 0.95 gives 0.5. The rotation is applied per update and
                // scaled by game speed.
                var speedFactor = 1f;
                if (progress < 0.1f)
                {
                    speedFactor = progress * 10;
                }
                else if (progress > 0.9f)
                {
                    speedFactor = (1f - progress) * 10;
                }
            
                blades.Rotate(Vector3.forward, bladeSpeed * CoreManager.instance.GetGameSpeed() * speedFactor);
            }

            return true;
        }
        else
        {
            return false;
        }
    }
}
