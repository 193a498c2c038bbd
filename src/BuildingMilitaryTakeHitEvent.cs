/*
 * MilitaryTakeHit event that carries a hit position and an isFirst flag.
 */
using System;

public class BuildingMilitaryTakeHitEvent : EntityEvent
{
	public FloorVector3 pos;

	public bool isFirst;

	public BuildingMilitaryTakeHitEvent()
	{
		this.type = EntityEvent.Type.MilitaryTakeHit;
	}
}
