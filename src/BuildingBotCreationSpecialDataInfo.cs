/// <summary>
/// Stores a creation time, a building offset and an optional restricted unit type. It writes them
/// to a byte buffer, reads them back in that same order, and then hands the remaining offset to the
/// base class.
/// </summary>
public class BuildingBotCreationSpecialDataInfo : EntityDataComponentInfo {
    public float creationDuration;
    public FloorIntVector2 buildingOffset;
    /// <summary>
    /// Starts as _NONE; Deserialise always overwrites it with the stored value because this class
    /// reads no version checks.
    /// </summary>
    public UnitID restrictedUnitTypeId = UnitID._NONE;

    public BuildingBotCreationSpecialDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Bot_Creation_Special;
    }
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(creationDuration, buffer, offset);
        offset = DataEncoder.Encode(buildingOffset, buffer, offset);
        offset = DataEncoder.Encode(restrictedUnitTypeId, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out creationDuration, buffer, offset);
        offset = DataEncoder.Decode(out buildingOffset, buffer, offset);
        offset = DataEncoder.Decode(out restrictedUnitTypeId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
