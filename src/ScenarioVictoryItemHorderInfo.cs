/*
 * Victory condition data that serialises a list of item stacks before the base fields. No checks
 * are overridden, so HasMet, the description and the final entity keep the base defaults.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenarioVictoryItemHorderInfo : ScenarioVictoryConditionInfo
{
    public List<ItemStack> itemTypeIds;

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList<ItemStack>(itemTypeIds, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList<ItemStack>(out itemTypeIds, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
