/*
 * Unit subclass that picks randomised idle activities and records the game tick at which fire
 * preparation first starts. That tick is cleared on loading and saved ahead of the base Unit data.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SoldierUnit : Unit
{
	public int startedPreparingFireTick = -1;

	protected override bool OnDoIdleActivity()
	{
		if (base.OnDoIdleActivity())
		{
			int randChance = this.ownerData.owner.GetRandomRange(1, 10, this.uid);
			float randPower = 2f;

			// For example, randChance 3 gives IDLING_1 with power 4 to 7, while randChance 7 gives
			// IDLING_2 with power 1 to 1.6.
			if (randChance < 5)
			{
				randPower = ownerData.owner.GetRandomRange(4f, 7f);
				this.subState = SubState.IDLING_1;
			}
			else
			{
				randPower = ownerData.owner.GetRandomRange(1f, 1.6f);
				this.subState = SubState.IDLING_2;
			}

			StartIdleActivity(randPower);

			return true;
		}

		return false;
	}

	protected override void OnCompleteIdleActivity(float minRndLength = -1, float maxRndLength = -1)
	{
		// Ignores the caller's bounds and always passes 8 to 12 to the base.
		base.OnCompleteIdleActivity(8f, 12f);
	}

	public override void StartWorkerProcessing(float processTime, SubState subState = SubState._NONE)
    {
		if (subState == SubState.SOLDIER_LOADING)
			startedPreparingFireTick = -1;
		else if (subState == SubState.SOLDIER_PREPARING_FIRE)
		{
			// Only the first preparing call sets the tick, so repeated preparing keeps the
			// original start until SOLDIER_LOADING resets it to -1.
			if (startedPreparingFireTick < 0)
				startedPreparingFireTick = Game.instance.gameTick;
		}

		base.StartWorkerProcessing(processTime, subState);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(startedPreparingFireTick, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Older saves leave the tick at its current value, -1 for a new unit.
		if (Game.instance.currentBundleVersion >= 244)
			offset = DataEncoder.Decode(out startedPreparingFireTick, buffer, offset);
		return base.Deserialise(buffer, offset);
	}

}
