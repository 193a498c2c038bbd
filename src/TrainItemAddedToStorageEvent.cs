using System;

public class TrainItemAddedToStorageEvent : EntityEvent
{
	public Item item;

	public ItemStorageLocation itemStorageLocation;

	public TrainItemAddedToStorageEvent()
	{
		this.type = EntityEvent.Type.TrainItemAddedToStorage;
	}

	public override void Release()
	{
		// The item and the location are both cleared before the event is reused.
		this.item = null;
		this.itemStorageLocation = null;
		base.Release();
	}
}
