
/// <summary>
/// Names a group of items either by one item type or by a whole item category, with an id, and
/// writes those three fields to a byte buffer in the order it reads them. Equality matches on item
/// type first when it is set, then falls back to category; a group with neither set equals nothing,
/// itself included. Example: groups of types BREAD and CHOCOLATE that both hold category
/// FOOD_LUXURY are equal through the category.
/// </summary>
public class ItemSpecGroup : ISerialisable
{
  public int id;
  public ItemID itemTypeId = ItemID._NONE;
  public Item.Category itemCategory;

  public override bool Equals(object obj)
  {
    if (obj == null)
      return false;
    ItemSpecGroup itemSpecGroup = obj as ItemSpecGroup;
    if (itemSpecGroup == null)
      return false;
    if (this.itemTypeId != ItemID._NONE && this.itemTypeId == itemSpecGroup.itemTypeId)
      return true;
    if (this.itemCategory != Item.Category._NONE)
      return this.itemCategory == itemSpecGroup.itemCategory;
    return false;
  }

  public bool Equals(ItemSpecGroup p)
  {
    if (p == null)
      return false;
    if (this.itemTypeId != ItemID._NONE && this.itemTypeId == p.itemTypeId)
      return true;
    if (this.itemCategory != Item.Category._NONE)
      return this.itemCategory == p.itemCategory;
    return false;
  }

  /// <summary>
  /// Groups that are equal may share only the item type or only the category, so every group
  /// returns the same hash code.
  /// </summary>
  public override int GetHashCode()
  {
    return 0;
  }

  public int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode(this.id, buffer, offset);
    offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
    offset = DataEncoder.Encode(this.itemCategory, buffer, offset);
    return offset;
  }

  public int Deserialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Decode(out this.id, buffer, offset);
    offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
    offset = DataEncoder.Decode(out this.itemCategory, buffer, offset);
    return offset;
  }
}
