/// <summary>
/// Pairs an item type with an amount and can copy itself through Clone. It writes or reads both
/// fields in the same order and returns the offset just past them.
/// </summary>
public class BuildingMilitaryAttackRequirement : ISerialisable {
    public ItemID itemTypeId = ItemID._NONE;
    public int amount;

    /// <summary>
    /// Returns a separate instance holding the same item type and amount.
    /// </summary>
    public BuildingMilitaryAttackRequirement Clone() {
        return new BuildingMilitaryAttackRequirement {
            itemTypeId = itemTypeId,
            amount = amount,
        };
    }
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);
        return offset;
    }
    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);
        return offset;
    }
}
