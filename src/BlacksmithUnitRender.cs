/*
 * Drives a blacksmith unit's activity animation from the game tick rather than from Unity's clock,
 * and plays a hit sound at trigger points. While the unit is in WORKER_PROCESSING, each update
 * that carries the animation dirty flag samples the activity clip at the point given by the ticks
 * elapsed since processing began. It then checks the trigger group's current trigger. When
 * processing completes, the group is reset and the unit goes back to idle.
 */
using UnityEngine;
using Newtonsoft.Json;

public class BlacksmithUnitRender : UnitRender {

    public AnimationClip activityClip;
	private int activityAnimTickCount;

    public override void OnCreation(Entity entity)
    {
		// Loop length in ticks is clip length times 60; for example, a 1.5 s clip gives 90 ticks.
		this.activityAnimTickCount = Mathf.RoundToInt(activityClip.length * 60f);
        if (((Unit)entity).state == Unit.State.WORKER_PROCESSING)
        {
			this.curAnimState = this.anim[activityClip.name];
		}
		base.OnCreation(entity);
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent)
    {
		base.OnStartWorkerProcessing(entityEvent);
		this.curAnimState = this.anim[this.activityClip.name];
	}

	protected override void OnCompleteWorkerProcessing()
    {
		base.OnCompleteWorkerProcessing();

		// Zeroing the rounds lets the next processing run fire its triggers again from the first
		// one.
		animTriggerDict[Unit.State.WORKER_PROCESSING].Reset();

		OnSetToIdle(true);
    }

    public override bool CustomUpdate()
    {
		if (base.CustomUpdate())
		{
			if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
			{
				if(unit.state == Unit.State.WORKER_PROCESSING)
				{
					var animTriggerGroup = animTriggerDict[Unit.State.WORKER_PROCESSING];
					// Example with 90 ticks per loop: 135 elapsed ticks give round ceil(1.5) = 2
					// and percent 45 / 90 = 0.5. At 0 elapsed ticks the round is 0, so no trigger
					// can fire.
					int gameTick = (Game.instance.gameTick - unit.startedProcessingTick);
					int round = Mathf.CeilToInt(gameTick / (float)activityAnimTickCount);
					float percent = (gameTick % (float)activityAnimTickCount) / activityAnimTickCount;

					// Enabling, setting the time, sampling and then disabling poses the mesh at
					// exactly this point, so the Animation component does not advance the state on
					// its own.
					if (this.curAnimState != null)
					{
						this.curAnimState.enabled = true;
						this.curAnimState.weight = 1f;
						this.curAnimState.normalizedTime = percent;
						this.anim.Sample();
						this.curAnimState.enabled = false;
					}

					//********** Start ActivityAnimation Triggers ************
					if ((percent > animTriggerGroup.currentCheckTrigger.percent) && (animTriggerGroup.currentCheckTrigger.round < round))
					{
						//unit hit sfx
						if (animTriggerGroup.currentCheckTrigger.id == AnimationTrigger.ID.UNIT_BUILDER_HIT && animTriggerGroup.currentCheckTrigger.triggerSFX != null)
						{
							// Only UNIT_BUILDER_HIT triggers that have a sound group play audio;
							// other triggers still advance below.
							DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(animTriggerGroup.currentCheckTrigger.triggerSFX, transform.position);
						}

						// This runs once percent passes the trigger's point and the trigger has
						// fired fewer times than the current round. Raising its round stops it
						// from firing twice in the same loop.
						animTriggerGroup.ProcessTrigger();
					}
				}
			}
			return true;
		}
		return false;
    }
}
