/*
 * BuildingItemPurchased event that carries the item type and its price.
 */
using System;

public class EntityItemPurchasedEvent : EntityEvent
{
	public ItemID itemTypeId;

	public float price;

	public EntityItemPurchasedEvent()
	{
		this.type = EntityEvent.Type.BuildingItemPurchased;
	}
}
