/*
 * ItemPickedUp event that carries the unit involved. Release clears it.
 */
using System;

public class EntityItemPickedUpEvent : EntityEvent
{
	public Unit unit;

	public EntityItemPickedUpEvent()
	{
		this.type = EntityEvent.Type.ItemPickedUp;
	}

	public override void Release()
	{
		this.unit = null;
		base.Release();
	}
}
