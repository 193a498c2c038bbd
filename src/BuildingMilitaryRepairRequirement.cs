/// <summary>
/// Pairs a repair item type with the amount needed and writes or reads both fields in a fixed
/// order. It returns the offset just past them so callers can chain further encoding.
/// </summary>
public class BuildingMilitaryRepairRequirement : ISerialisable {
    public ItemID itemTypeId = ItemID._NONE;
    public int amount;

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
