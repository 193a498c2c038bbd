/// <summary>
/// Component data for FishingBoat_Catch with no fields of its own, so both overrides pass straight
/// to base and only the type id is written.
/// </summary>
public class FishingBoatCatchDataInfo : EntityDataComponentInfo {

    public FishingBoatCatchDataInfo() : base() {
        typeId = EntityDataComponent.TypeID.FishingBoat_Catch;
    }

    public override int Serialise(byte[] buffer, int offset) {
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        return base.Deserialise(buffer, offset);
    }
}
