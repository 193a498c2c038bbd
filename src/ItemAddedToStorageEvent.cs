/*
 * ItemAddedToStorage event that carries the storage location. Release clears it before the base
 * release.
 */
using System;

public class ItemAddedToStorageEvent : EntityEvent
{
	public ItemStorageLocation itemStorageLocation;

	public ItemAddedToStorageEvent()
	{
		this.type = EntityEvent.Type.ItemAddedToStorage;
	}

	public override void Release()
	{
		this.itemStorageLocation = null;
		base.Release();
	}
}
