/*
 * Cliff description that stores a CliffID and hands it to EntityInfo as a byte; serialisation
 * defers entirely to the base class.
 */
using System;

public class CliffInfo : EntityInfo
{
    public CliffID typeId;

    public override Byte byteTypeId
    {
        get => (Byte)typeId;
        set => typeId = (CliffID)value;
    }

    public override int Serialise(byte[] buffer, int offset) => base.Serialise(buffer, offset);

    public override int Deserialise(byte[] buffer, int offset) => base.Deserialise(buffer, offset);
}
