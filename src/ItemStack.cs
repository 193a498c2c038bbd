/*
 * A quantity of one item type that can be copied and is saved as the type id followed by the
 * quantity.
 */
using System;

[Serializable]
public class ItemStack : ISerialisable
{
    public ItemID itemTypeId;
    public int quantity;

    public ItemStack Clone()
    {
        // Clone returns a separate stack, so changing the copy's quantity leaves the original
        // unchanged.
        ItemStack stack = new ItemStack();
        stack.itemTypeId = itemTypeId;
        stack.quantity = quantity;
        return stack;
    }

    public override string ToString()
    {
        return string.Format("ItemStack[{0}:{1}]", itemTypeId, quantity);
    }

    public int Serialise(byte[] buffer, int offset)
    {
        // The order must match Deserialise: item id, then quantity.
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(quantity, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out quantity, buffer, offset);
        return offset;
    }
}
