/// <summary>
/// Serializable records that pair an item type or an item category with its en-route count and
/// demand data.
/// </summary>
[System.Serializable]
public class ItemDisplayProps
{
	public ItemID itemTypeId;

	public int enRouteCount;

	public ItemDemand itemDemand;
}

[System.Serializable]
public class ItemCategoryDisplayProps
{
	public Item.Category itemCategory;

	public int enRouteCount;

	public ItemCategoryDemand itemCategoryDemand;
}
