/*
 * BuildingRemoved event that carries a list of floor coordinates.
 */
using System;
using System.Collections.Generic;

public class BuildingRemovedEvent : EntityEvent
{
	public List<FloorIntVector2> floorCoords;

	public BuildingRemovedEvent()
	{
		this.type = EntityEvent.Type.BuildingRemoved;
	}
}
