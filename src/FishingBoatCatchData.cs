/*
 * Holds a fishing boat's catch as a list of item stacks and saves it: the list is written before
 * the base component's data and read back in the same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class FishingBoatCatchData : EntityDataComponent
{
    public List<ItemStack> resourceStacks = new List<ItemStack>();

    public FishingBoatCatchData()
    {
        typeId = TypeID.FishingBoat_Catch;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(resourceStacks, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out resourceStacks, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
