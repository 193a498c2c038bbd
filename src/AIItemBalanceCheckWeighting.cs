/// <summary>
/// Weights one item or item category for the AI's stock balance checks, and reads and writes itself
/// to byte buffers.
/// </summary>
public class AIItemBalanceCheckWeighting : ISerialisable
{
    /// <summary>
    /// A product type ID, or None (_NONE)
    /// </summary>
    public ItemID itemTypeId = ItemID._NONE;

    /// <summary>
    /// The Item category, used when no product type ID is set
    /// </summary>
    public Item.Category itemCategory;

    /// <summary>
    /// The weighting
    /// </summary>
    public int weighting;

    /// <summary>
    /// "AIItemBalanceCheckWeighting {0}:{1}"
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Shows the item ID when one is set, otherwise the category.
        return ReusableData.FormatString("AIItemBalanceCheckWeighting {0}:{1}", (itemTypeId != ItemID._NONE) ? itemTypeId.ToString() : itemCategory.ToString(), weighting);
    }

    #region Serialising

    public int Serialise(byte[] buffer, int offset)
    {
        // Write order must match Deserialise, which reads item ID, category, then weighting.
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        // The category is written even when an item ID is set.
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(weighting, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out itemCategory, buffer, offset);
        offset = DataEncoder.Decode(out weighting, buffer, offset);
        return offset;
    }

    #endregion
}
