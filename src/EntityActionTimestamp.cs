/*
 * Pairs an entity with an action id so that a scheduled action can be dispatched to
 * Entity.ProcessAction. On save the entity is stored as its uid, and after loading the uid is
 * resolved back into the entity.
 */
using UnityEngine;

public class EntityActionTimestamp : ObjectCacheItem, ISerialisable {
    public Entity entity;
    public int action;

    /// <summary>
    /// Holds the uid read by Deserialise; -1 means there was no entity.
    /// </summary>
    int ppEntityUId = -1;

    public void OnPostDeserialise() {
        if (this.ppEntityUId > -1) {
            this.entity = Game.instance.GetEntityByUId<Entity>(this.ppEntityUId);
        }

        ReusableData.SetEntityActionTimestampPool(this);
    }

    public void Process() {

        if (entity == null) {
            Debug.Log("HMMMMM[" + Game.instance.gameTick + "] - action:" + action);
            return;
        }

        entity.ProcessAction(action);
    }

    public override string ToString() {
        return "EntityActionTimestamp - entity:" + this.entity + ", action:" + (TimestampAction)this.action;
    }

    public override void Release() {
        // Does nothing when entity is already null, so a second Release never reaches
        // base.Release.
        if (this.entity != null) {
            this.entity = null;
            base.Release();
        }
    }

    #region Interfaces

    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode((this.entity != null) ? this.entity.uid : -1, buffer, offset);
        // Written with EncodeIntToByte and read back with DecodeByteToInt; the two calls must stay
        // paired.
        offset = DataEncoder.EncodeIntToByte(this.action, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.ppEntityUId, buffer, offset);
        offset = DataEncoder.DecodeByteToInt(out this.action, buffer, offset);
        return offset;
    }
    #endregion
}
