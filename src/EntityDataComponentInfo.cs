/// <summary>
/// Base for entity component data. It holds the component type id and exposes it as a byte for
/// IExtSerialisable. The id is written after subclass fields, because each override encodes its own
/// fields first and then calls base.
/// </summary>
public class EntityDataComponentInfo : IExtSerialisable {
    public EntityDataComponent.TypeID typeId;

    byte IExtSerialisable.byteTypeId
    {
        get { return (byte) typeId; }
        set { typeId = (EntityDataComponent.TypeID) value; }
    }
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(typeId, buffer, offset);

        return offset;
    }
    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out typeId, buffer, offset);

        return offset;
    }
}
