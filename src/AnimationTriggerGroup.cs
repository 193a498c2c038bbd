/*
 * Holds the ordered triggers of one clip and steps through them as a ring. Init must run before
 * the other methods: it caches the trigger count, sets each trigger's percent from the clip's
 * frame count and points currentCheckTrigger at the first trigger. ProcessTrigger fires the
 * current trigger and moves to the next. Reset clears every round and rewinds to the first
 * trigger.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class AnimationTriggerGroup
{
	public Unit.State unitState;
	public Building.State buildingState;
	public AnimationClip animClip;
	public int numRounds;
	public AnimationTrigger[] triggers;

	private int triggerCount;

	[HideInInspector]
	private int currentTriggerIndex;
	
	[HideInInspector]
	public AnimationTrigger currentCheckTrigger;

	public void Init()
	{
		this.triggerCount = this.triggers.Length;
		int i = this.triggerCount;
		while (i-- > 0)
		{
			// Frame count is length times frame rate, rounded; for example, a 2 s clip at 30 fps
			// gives 60 frames.
			this.triggers[i].Init(Mathf.RoundToInt(this.animClip.length * this.animClip.frameRate));
		}
		// Needs at least one trigger; on an empty array, index 0 throws.
		this.currentCheckTrigger = this.triggers[0];
	}

	public void Reset()
	{
		int i = this.triggerCount;
		while (i-- > 0)
		{
			this.triggers[i].Reset();
		}
		this.currentTriggerIndex = 0;
		this.currentCheckTrigger = this.triggers[this.currentTriggerIndex];
	}

	public void OnDestroy()
    {
		int i = this.triggerCount;
		while (i-- > 0)
		{
			this.triggers[i].OnDestroy();
		}
		this.currentTriggerIndex = 0;
		this.currentCheckTrigger = this.triggers[this.currentTriggerIndex];
	}

	public void ProcessTrigger()
	{
		this.currentCheckTrigger.Process();
		this.currentTriggerIndex++;
		// After the last trigger it wraps to the first, which then waits for a higher round before
		// it fires again.
		if (this.currentTriggerIndex >= this.triggerCount)
		{
			this.currentTriggerIndex = 0;
		}
		this.currentCheckTrigger = this.triggers[this.currentTriggerIndex];
	}
}
