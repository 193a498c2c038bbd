/*
 * Describes an ice entity whose type is an IceID, exposed to EntityInfo as a byte; serialisation
 * adds nothing to the base class.
 */
using UnityEngine;

public class IceInfo : EntityInfo
{
  public IceID typeId;

  public override byte byteTypeId
  {
    get
    {
      return (byte) this.typeId;
    }
    set
    {
      this.typeId = (IceID) value;
    }
  }

  public override int Serialise(byte[] buffer, int offset)
  {
    return base.Serialise(buffer, offset);
  }

  public override int Deserialise(byte[] buffer, int offset)
  {
    return base.Deserialise(buffer, offset);
  }
}
