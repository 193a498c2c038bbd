/// <summary>
/// Component data for Locomotor, holding maxSpeed and accelerationFactor, both 1.0 by default.
/// Serialise writes maxSpeed, then accelerationFactor, then the base type id, and Deserialise reads
/// in the same order, so the two must change together.
/// </summary>
public class EntityLocomotorDataInfo : EntityDataComponentInfo {

    public float maxSpeed = 1.0f;
    public float accelerationFactor = 1.0f;

    public EntityLocomotorDataInfo() : base() {
        typeId = EntityDataComponent.TypeID.Locomotor;
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.maxSpeed, buffer, offset);
        offset = DataEncoder.Encode(this.accelerationFactor, buffer, offset);

        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out maxSpeed, buffer, offset);
        offset = DataEncoder.Decode(out accelerationFactor, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
