/*
 * Base for resource-check entries. It supplies a type tag read from byteTypeId, a Process hook
 * that does nothing, and serialise hooks that write nothing and return the offset unchanged, so
 * subclasses override only what they need.
 */
using System;

public class AI2CheckResourceEntry : IExtSerialisable {

    /* INTERNAL CLASSES */
    public enum Type : int {
        Apples = 0, Alcohol = 100, _None = 255
    }

    /* MEMBERS */
    public virtual byte byteTypeId { get { return (byte)AI2CheckResourceEntry.Type._None; } set { } }
    /// <summary>
    /// Casts the byte back to the enum, e.g. 100 becomes Type.Alcohol.
    /// </summary>
    public Type type { get { return (Type)this.byteTypeId;  } }


    /* FUNCTIONS */
    public virtual void Process(ref AI2JobProcessLog processLog, AI2LogicData logicData, Player player, AI2ResourceBalanceCheckWeighting checkWeighting, float maximumSurplusFactor) {
    }

    public virtual int Serialise(byte[] buffer, int offset) {
        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        return offset;
    }
}
