/*
 * Component data for Direct_Locomotor, holding speed and accelerationFactor, both 1.0 by default.
 * Serialise writes speed, then accelerationFactor, then the base type id, and Deserialise must
 * read them back in exactly that order.
 */
using Newtonsoft.Json; 

public class EntityDirectLocomotorDataInfo : EntityDataComponentInfo {

    public float speed = 1.0f;
    public float accelerationFactor = 1.0f;

    public EntityDirectLocomotorDataInfo() : base() {
        typeId = EntityDataComponent.TypeID.Direct_Locomotor;
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(speed, buffer, offset);
        offset = DataEncoder.Encode(accelerationFactor, buffer, offset);

        // The base call comes last, so the type id follows the two floats in the buffer.
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out speed, buffer, offset);
        offset = DataEncoder.Decode(out accelerationFactor, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
