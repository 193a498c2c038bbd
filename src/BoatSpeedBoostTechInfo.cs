/*
 * Holds a boostAmount fraction, shown as a whole percentage and stored ahead of the base data.
 * OnInit registers nothing, so no techs of this type are added to Techs.techs here.
 */
using Newtonsoft.Json;
using UnityEngine;

public class BoatSpeedBoostTechInfo : TechInfo
{
    public float boostAmount;

    protected override string PopulateDescription(string description)
    {
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(boostAmount * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(boostAmount, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out boostAmount, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
