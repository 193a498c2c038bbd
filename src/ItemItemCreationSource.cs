/// <summary>
/// Records the item type an item was created from, by its identifier.
/// </summary>
public class ItemItemCreationSource : ItemCreationSource
{
  public ItemID itemTypeId;
}
