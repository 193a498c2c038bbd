/// <summary>
/// Holds a balance weighting for either one item type or an item category. ProcessWeighting adds
/// weighting into the running totalWeighting on each call, and ClearWeighting sets it back to 0.
/// For example, weighting 3 processed twice gives a total of 6. ToString shows the item type when
/// one is set, otherwise the category. Serialise and Deserialise handle the four fields in the same
/// order, so the two must stay in step.
/// </summary>
public class AI2ResourceBalanceCheckWeighting : ISerialisable {
    /* MEMBERS */
    public Item.Category itemCategory;
    public ItemID itemTypeId = ItemID._NONE;
    public int weighting;
    public int totalWeighting;


    /* FUNCTIONS */
    public void ProcessWeighting() {
        this.totalWeighting += this.weighting;
    }

    public void ClearWeighting() {
        this.totalWeighting = 0;
    }

    public override string ToString() {
        return ReusableData.FormatString(
            "AIItemBalanceCheckWeighting {0} - {1}({2})",
            (this.itemTypeId != ItemID._NONE) ? this.itemTypeId.ToString() : this.itemCategory.ToString(),
            this.totalWeighting,
            this.weighting
        );
    }

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.itemCategory, buffer, offset);
        offset = DataEncoder.Encode(this.weighting, buffer, offset);
        offset = DataEncoder.Encode(this.totalWeighting, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemCategory, buffer, offset);
        offset = DataEncoder.Decode(out this.weighting, buffer, offset);
        offset = DataEncoder.Decode(out this.totalWeighting, buffer, offset);
        return offset;
    }
}
