/*
 * UnitStartPickUpItem event that carries the item. Release clears the reference before the base
 * release.
 */
using System;

public class EntityUnitStartPickUpItemEvent : EntityEvent
{
	public Item item;

	public EntityUnitStartPickUpItemEvent()
	{
		this.type = EntityEvent.Type.UnitStartPickUpItem;
	}

	public override void Release()
	{
		this.item = null;
		base.Release();
	}
}
