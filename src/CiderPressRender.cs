/*
 * Poses the cider press animation from its worker. CustomUpdate samples the process clip at the
 * worker's progress on animation-dirty frames. InstantRefresh and the stop hook snap it back to
 * the first frame of the idle clip. Start and end sounds play on the processing hooks.
 */
using UnityEngine;

public class CiderPressRender : BuildingRender
{
    [Header("Cider Press")]
    public Animation anim;

    [Header("audio")]
    [DarkTonic.MasterAudio.SoundGroup] public string ciderPressStartSFX;
    [DarkTonic.MasterAudio.SoundGroup] public string ciderPressEndSFX;

    private const string ANIM_PROCESS = "CiderPress_Process";
    private const string ANIM_IDLE = "CiderPress_Idle";

    protected AnimationState curAnimState;

    protected override void InstantRefresh()
    {
        base.InstantRefresh();

        // With no worker, or a worker that is not processing, the press is snapped to idle. A
        // processing worker is left for CustomUpdate to pose.
        Unit workerUnit = building.workerUnits.Count > 0 ? building.workerUnits[0] : null;
        if (workerUnit == null || workerUnit.state != Unit.State.WORKER_PROCESSING)
        {
            SetToIdle();
        }
    }

    protected override void OnStartWorkerProcessing()
    {
        base.OnStartWorkerProcessing();
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(ciderPressStartSFX, customAudioTfm, 1, CoreManager.instance.GetAudioGameSpeed());
    }

    protected override void OnStopWorkerProcessing()
    {
        base.OnStopWorkerProcessing();
        // The end sound is skipped for previews, but the press returns to idle either way.
        if (building.state != Building.State.TEMPORARY)
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(ciderPressEndSFX, customAudioTfm, 1, CoreManager.instance.GetAudioGameSpeed());
        }
        SetToIdle();
    }

    /// <summary>
    /// Samples frame 0 of the idle clip using the same enable, sample, disable pattern. It does
    /// nothing if the Animation has no such state.
    /// </summary>
    private void SetToIdle()
    {
        curAnimState = anim[ANIM_IDLE];
        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1f;
            curAnimState.normalizedTime = 0;
            anim.Sample();
            curAnimState.enabled = false;
        }
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Assumes a first worker unit exists. Its progress becomes normalised time, so 0.3
                // shows the process clip 30% through.
                float workCurTime = building.workerUnits[0].GetProgress();

                curAnimState = anim[ANIM_PROCESS];
                if (curAnimState != null)
                {
                    curAnimState.enabled = true;
                    curAnimState.weight = 1f;
                    curAnimState.normalizedTime = workCurTime;
                    anim.Sample();
                    curAnimState.enabled = false;
                }
            }
            return true;
        }
        return false;
    }
}
