/// <summary>
/// Unit whose idle activity randomly picks one of two idle sub-states with different durations. It
/// passes a fixed 6 to 14 range to the base when idling completes.
/// </summary>
public class UtilityUnit : Unit
{
	protected override bool OnDoIdleActivity()
	{
		// If the base declines to idle, no sub-state or duration is set.
		if (!base.OnDoIdleActivity())
		{
			return false;
		}
		int randomRange = this.ownerData.owner.GetRandomRange(1, 10, this.uid);
		float idleDuration = 4.25f;
		// For example, a roll of 3 (below 5) gives IDLING_1 with a 2 to 5 duration, while a roll
		// of 7 gives IDLING_2 with 0.8 to 1.6.
		if (randomRange < 5)
		{
			idleDuration = this.ownerData.owner.GetRandomRange(2f, 5f, 0);
			this.subState = Unit.SubState.IDLING_1;
		}
		else
		{
			idleDuration = this.ownerData.owner.GetRandomRange(0.8f, 1.6f, 0);
			this.subState = Unit.SubState.IDLING_2;
		}
		base.StartIdleActivity(idleDuration);
		return true;
	}

	protected override void OnCompleteIdleActivity(float minRndLength = -1f, float maxRndLength = -1f)
	{
		base.OnCompleteIdleActivity(6f, 14f);
	}
}
