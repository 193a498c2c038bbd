/// <summary>
/// Entity event carrying a traded item type and a price. The constructor assigns no event type.
/// </summary>
public class BuildingItemTradedEvent : EntityEvent
{
	public ItemID itemTypeId;

	public float price;

	public BuildingItemTradedEvent()
	{
	}
}
