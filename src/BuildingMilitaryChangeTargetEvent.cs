/*
 * MilitaryChangeTarget event that carries a target position as a FloorVector3.
 */
using System;

public class BuildingMilitaryChangeTargetEvent : EntityEvent
{
	public FloorVector3 pos;

	public BuildingMilitaryChangeTargetEvent()
	{
		this.type = EntityEvent.Type.MilitaryChangeTarget;
	}
}
