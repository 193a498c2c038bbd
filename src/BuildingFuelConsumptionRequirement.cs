/// <summary>
/// Describes one fuel option: a specific item type, or an item category when itemTypeId is _NONE,
/// with a usage figure and a per-day rate that AddFuel turns into ticks per item. Fields are
/// written in a fixed order. On read, bundles before version 209 have no item type, which leaves
/// _NONE so the category applies, and bundles before 211 have no rate, which leaves it at 0.
/// </summary>
public class BuildingFuelConsumptionRequirement : ISerialisable
{
    #region Variables.
    public ItemID itemTypeId = ItemID._NONE;
    public Item.Category itemCategory;  //If the itemTypeId is None, then use this item category instead.
    public int usage;
    public float usageRatePerDay;
    #endregion

    #region Serialising / Deserialising
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(usage, buffer, offset);
        offset = DataEncoder.Encode(usageRatePerDay, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        if (Game.instance.currentBundleVersion >= 209)
            offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out itemCategory, buffer, offset);
        offset = DataEncoder.Decode(out usage, buffer, offset);
        if (Game.instance.currentBundleVersion >= 211)
            offset = DataEncoder.Decode(out usageRatePerDay, buffer, offset);

        return offset;
    }
    #endregion
}
