/*
 * Poses the well's Animation by hand instead of letting it play. While the ANIMATION dirty flag is
 * set, CustomUpdate samples Well_Down at the first worker's progress and fires the active state's
 * sound triggers as progress passes them. Completing the work samples Well_Idle at its start. Each
 * sample enables the state at full weight, calls Sample, then disables it so the clip never
 * advances by itself.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WellRender : BuildingRender
{
    [Header("Well")]
    public Animation anim = null;

    private const string ANIM_PROCESS = "Well_Down";
    private const string ANIM_IDLE = "Well_Idle";

    protected AnimationState curAnimState = null;

    protected override void InstantRefresh()
    {
        base.InstantRefresh();
    }

    protected override void OnCompleteWorkerProcessing()
    {
        base.OnCompleteWorkerProcessing();

        // A missing idle state is skipped, so the pose stays where the last sample left it.
        this.curAnimState = this.anim[WellRender.ANIM_IDLE];
        if (this.curAnimState != null)
        {
            this.curAnimState.enabled = true;
            this.curAnimState.weight = 1.0f;
            this.curAnimState.normalizedTime = 0.0f;

            this.anim.Sample();

            this.curAnimState.enabled = false;
        }
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            if ((this.entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                // Progress is used as the normalized time, so 0.5 poses the clip at its midpoint.
                // workerUnits must hold at least one unit.
                float factor = this.building.workerUnits[0].GetProgress();
                var group = this.animTriggerDict[Building.State.ACTIVE];

                this.curAnimState = this.anim[WellRender.ANIM_PROCESS];
                if (this.curAnimState != null)
                {
                    this.curAnimState.enabled = true;
                    this.curAnimState.weight = 1.0f;
                    this.curAnimState.normalizedTime = factor;

                    this.anim.Sample();

                    this.curAnimState.enabled = false;
                }
                
                // A trigger fires once progress passes its percent plus round. For example,
                // percent 0.4 and round 0.05 fire above 0.45. At most one trigger is checked per
                // update.
                if (factor > group.currentCheckTrigger.percent + group.currentCheckTrigger.round)
                {
                    if (group.currentCheckTrigger.triggerSFX != null)
                        MasterAudio.PlaySound3DAtVector3AndForget(group.currentCheckTrigger.triggerSFX, this.customAudioTfm.position, 1.0f, CoreManager.instance.GetAudioGameSpeed());

                    group.ProcessTrigger();
                }
            }

            return true;
        }

        return false;
    }
}
