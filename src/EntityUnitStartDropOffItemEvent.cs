/*
 * UnitStartDropOffItem event that carries the item. Release clears the reference before the base
 * release.
 */
using System;

public class EntityUnitStartDropOffItemEvent : EntityEvent
{
	public Item item;

	public EntityUnitStartDropOffItemEvent()
	{
		this.type = EntityEvent.Type.UnitStartDropOffItem;
	}

	public override void Release()
	{
		this.item = null;
		base.Release();
	}
}
