/*
 * Ice occupies one layer as a soft occupier at the default rotation. It adds no fields of its own
 * and passes serialisation straight to the base entity.
 */
using UnityEngine;

public class Ice : Entity {
    public IceID typeId;
    public override byte byteTypeId {
        get { return (byte)typeId; }
        set { typeId = (IceID)value; } 
    }

   public virtual void OnCreation(FloorTileLayer layer) {
      SetOccupier(FloorTileLayer.OccupierType.SOFT, layer, layer.coord, FloorIntVector2.DEFAULT_ROTATION);
      base.OnCreation();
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
