/*
 * Drives a boat builder unit's build animation from the game tick and plays a hit sound at trigger
 * points. OnCreation works out the clip's loop length in ticks, and InstantRefresh or the
 * processing-start event selects the build clip. While the unit is in WORKER_PROCESSING, each
 * update that carries the animation dirty flag poses the clip at the fraction of the current loop
 * and advances the trigger group. When processing completes, the group is reset and the unit
 * returns to idle.
 */
using UnityEngine;
using Newtonsoft.Json;

public class BoatBuilderUnitRender : UnitRender {

	[Header("Builder")]
    public AnimationClip buildingClip;
	private int buildAnimTickCount;

    public override void OnCreation(Entity entity)
    {
		// Clip length times 60; for example, a 2 s clip gives 120 ticks per loop.
		this.buildAnimTickCount = Mathf.RoundToInt(buildingClip.length * 60f);
        base.OnCreation(entity);
    }

    protected override void InstantRefresh()
    {
        base.InstantRefresh();

        // Reselects the build clip when a refresh happens mid-processing, so sampling starts from
        // the right state.
        if (((Unit)entity).state == Unit.State.WORKER_PROCESSING)
        {
			this.curAnimState = this.anim[this.buildingClip.name];
		}
    }

    protected override void OnStartWorkerProcessing(EntityEvent entityEvent)
    {
		base.OnStartWorkerProcessing(entityEvent);
		this.curAnimState = this.anim[this.buildingClip.name];
	}

	protected override void OnCompleteWorkerProcessing()
    {
		base.OnCompleteWorkerProcessing();

		// Clears trigger rounds so the next build run starts again from round 0.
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
					// Example with 120 ticks per loop: 300 elapsed ticks give round ceil(2.5) = 3
					// and percent 60 / 120 = 0.5.
					int gameTick = (Game.instance.gameTick - unit.startedProcessingTick);
					int round = Mathf.CeilToInt(gameTick / (float)buildAnimTickCount);
					float percent = (gameTick % (float)buildAnimTickCount) / buildAnimTickCount;

					// The clip state is looked up again on every update, so it does not depend on
					// an earlier event having set it.
					this.curAnimState = this.anim[this.buildingClip.name];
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
							// Plays at full volume, with pitch taken from the audio game speed so
							// the hit keeps pace with faster game speeds.
							DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(animTriggerGroup.currentCheckTrigger.triggerSFX, transform.position, 1f, CoreManager.instance.GetAudioGameSpeed());
						}

						// Moves on to the next trigger and raises this one's round so it fires
						// only once per loop.
						animTriggerGroup.ProcessTrigger();
					}
				}
			}
			return true;
		}
		return false;
    }
}
