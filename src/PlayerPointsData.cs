/*
 * Accumulates a float point total for one category, religion or technology, and saves the category
 * and the total.
 */
using System;

public class PlayerPointsData : ISerialisable {
    public Type type;
    public float amount;

    public void OnCreation(Type type) {
        this.type = type;
    }

    /// <summary>
    /// Adds without any bound, so a negative inc lowers the total.
    /// </summary>
    public void Increment(float inc) {
        amount += inc;
    }

    public override string ToString() {
        string s = "PlayerPoints [" + type.ToString() + "]: " + amount.ToString();
        return s;
    }

    #region Serialisation
    public virtual int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(type, buffer, offset);
        offset = DataEncoder.Encode(amount, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out type, buffer, offset);
        offset = DataEncoder.Decode(out amount, buffer, offset);

        return offset;
    }
    #endregion

    public enum Type {
        RELIGION,
        TECHNOLOGY,
    }
}
