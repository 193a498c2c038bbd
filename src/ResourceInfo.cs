/*
 * Describes one item type with its category and an availability flag, exposing the ItemID to
 * EntityInfo as a byte. Serialise writes the category as one byte, then isAvailable, then the base
 * fields. Deserialise reads isAvailable only from bundle version 265, so for older data a new
 * instance keeps it true.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

public class ResourceInfo : EntityInfo
{
  public ItemID typeId;
  public Item.Category category;
  [JsonIgnore]
  public bool isAvailable = true;

  [JsonIgnore]
  public override byte byteTypeId
  {
    get
    {
      return (byte) this.typeId;
    }
    set
    {
      this.typeId = (ItemID) value;
    }
  }

  public override string ToString()
  {
    return ReusableData.FormatString("ItemInfo[{0}][{1}] isA:{2}", this.typeId, this.category, this.isAvailable);
  }

  public override int Serialise(byte[] buffer, int offset)
  {
    offset = DataEncoder.Encode((byte) this.category, buffer, offset);
    offset = DataEncoder.Encode(this.isAvailable, buffer, offset);
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    byte output;
    offset = DataEncoder.Decode(out output, buffer, offset);
    this.category = (Item.Category) output;
    // Below version 265 the flag is absent, so the base read starts right after the category byte.
    if (Game.instance.currentBundleVersion >= 265)
      offset = DataEncoder.Decode(out this.isAvailable, buffer, offset);
    return base.Deserialise(buffer, offset);
  }
}
