/*
 * Describes one trigger point on an animation clip: an ID, a start or stop type, a frame number
 * and a sound group name. Init turns the frame into a fraction of the clip's length. The round
 * field counts how often the trigger has fired since Reset, so a caller can fire it once per loop
 * of the clip.
 */
using UnityEngine;
using Newtonsoft.Json;
using DarkTonic.MasterAudio;

//wrapper class for Unit triggers
[System.Serializable]
public class AnimationTrigger
{
	public enum Type
	{
		Start,
		Stop,
	}

	public enum ID
	{
		//Unit
		UNIT_LUMBERJACK_CHOP = 0,
		UNIT_FORESTER_DIG = 1,
		UNIT_RESOURCE_COLLECTOR_CHOP = 5,
		UNIT_BUILDER_HIT = 10,

		UNIT_FISHER_BOT_SIT_DOWN = 13,
		UNIT_FISHER_BOT_STAND_UP = 14,
		UNIT_FISHER_BOT_CAST = 15,
		UNIT_FISHER_BOT_CATCH = 16,
		UNIT_FISHER_FILL_BASKET = 17,

		BUILDING_FISHING_STATION_CRANE_TURN = 20,
		BUILDING_FISHING_STATION_DROP = 21,
		BUILDING_FISHING_STATION_PICKUP = 22,
		BUILDING_FISHING_STATION_WINCH_UP = 23,
		BUILDING_FISHING_STATION_WINCH_DOWN = 24,
		BUILDING_FISHING_STATION_HATCH_OPEN = 25,
		BUILDING_FISHING_STATION_HATCH_CLOSE = 26,
		BUILDING_FISHING_STATION_CRANE_TURN_END = 27,


		//Building
		BUILDING_WELL_PLOP = 100,
	}

	public AnimationTrigger.ID id;
	public Type type;
	public int frame;
	[SoundGroup]
	public string triggerSFX;

	[HideInInspector]
	public float percent;

	[HideInInspector]
	public int round;

	public void Init(int frameCount)
	{
		// The cast forces float division; for example, frame 15 of a 60-frame clip gives 0.25. A
		// frameCount of 0 gives infinity, or NaN when frame is also 0.
		this.percent = (float)frame / frameCount;
	}

	public void Reset()
	{
		this.round = 0;
	}

	public void Process()
	{
		// AnimationTriggerGroup.ProcessTrigger raises this, and the render code compares it with
		// the current loop number.
		this.round++;
	}

	public void OnDestroy()
    {
    }

	public override string ToString()
	{
		return ReusableData.FormatString<ID, string>("AnimationTrigger[{0}] - triggerSFX: {1}", id, triggerSFX);
	}
}
