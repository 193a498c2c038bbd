/*
 * ItemStartDropWithinStorage event that carries a storage location. Release clears it before the
 * base release.
 */
using System;

public class ItemDroppedWithinStorageEvent : EntityEvent
{
	public ItemStorageLocation storageLocation;

	public ItemDroppedWithinStorageEvent()
	{
		this.type = EntityEvent.Type.ItemStartDropWithinStorage;
	}

	public override void Release()
	{
		this.storageLocation = null;
		base.Release();
	}
}
