/*
 * Defines a tech type with a boostAmount fraction, shown as a whole percentage in its description
 * and serialised before the base fields; its OnInit registers no entries.
 */
using UnityEngine;

public class LandRoutesBoostTechInfo : TechInfo
{
    public float boostAmount;

    protected override string PopulateDescription(string description) {
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(this.boostAmount * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
    }

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.boostAmount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.boostAmount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
