using UnityEngine;


public class ScoutUnit : Unit
{

	/// <summary>
	/// Left empty, so reaching a destination does nothing for a scout.
	/// </summary>
	public override void ReachDestination()
	{
	}

}
