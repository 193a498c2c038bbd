/*
 * ItemStartMoveWithinStorage event that carries the source and destination storage locations.
 * Release clears both references before the base release, so the pooled event keeps neither.
 */
using System;

public class ItemNudgedWithinStorageEvent : EntityEvent
{
	public ItemStorageLocation fromStorageLocation;

	public ItemStorageLocation toStorageLocation;

	public ItemNudgedWithinStorageEvent()
	{
		this.type = EntityEvent.Type.ItemStartMoveWithinStorage;
	}

	public override void Release()
	{
		this.fromStorageLocation = null;
		this.toStorageLocation = null;
		base.Release();
	}
}
