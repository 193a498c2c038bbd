/*
 * Boat storage event carrying the added item and its storage location. Release clears both before
 * the base release.
 */
using System;

public class BoatItemAddedToStorageEvent : EntityEvent
{
	public Item item;

	public ItemStorageLocation itemStorageLocation;

	public BoatItemAddedToStorageEvent()
	{
		this.type = EntityEvent.Type.BoatItemAddedToStorage;
	}

	public override void Release()
	{
		this.item = null;
		this.itemStorageLocation = null;
		base.Release();
	}
}
