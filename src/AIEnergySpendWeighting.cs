using System;

/// <summary>
/// Used to determine the priority that energy is spent
/// </summary>
public class AIEnergySpendWeighting : ISerialisable
{
    /// <summary>
    /// The different types of energy spending methods.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Serialised through DataEncoder, so inserting or reordering members may change what
        /// stored values decode as.
        /// </summary>
        EXPAND_MILITARY,

        SCOUT,
    }

    /// <summary>
    /// The type of spending
    /// </summary>
    public Type type;

    /// <summary>
    /// The priority of this spending type.
    /// </summary>
    public int priority;

    /// <summary>
    /// How much this action costs the AI.
    /// </summary>
    public float cost;

    /// <summary>
    /// AIEnergySpendWeighting - [type] priority:{0}
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Cost is not included in this text.
        return "AIEnergySpendWeighting - [" + this.type.ToString() + "] priority:" + priority;
    }

    #region Serialising

    /// <summary>
    /// Returns the offset just past the last field written, so calls can be chained across records.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        // Fields are written in a fixed order of type, priority, cost that Deserialise must read
        // back in the same order.
        offset = DataEncoder.Encode(type, buffer, offset);
        offset = DataEncoder.Encode(priority, buffer, offset);
        offset = DataEncoder.Encode(cost, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out type, buffer, offset);
        offset = DataEncoder.Decode(out priority, buffer, offset); 
        offset = DataEncoder.Decode(out cost, buffer, offset); 
        return offset;
    }

    #endregion
}
