/*
 * A numbered group of item stacks that can be deep-copied, totalled and saved as the stack list
 * followed by the id.
 */
using System.Collections.Generic;

public class ItemStackGroup : ISerialisable
{
	public List<ItemStack> stacks;
	public int id;

    public ItemStackGroup Clone()
	{
		// Each stack is cloned, so the copy's stacks can change without touching this group.
		List<ItemStack> stacks = new List<ItemStack>();

		for (int i = 0, j = this.stacks.Count; i < j; i++)
	    {
			stacks.Add(this.stacks[i].Clone());
		}

		ItemStackGroup itemStackGroup = new ItemStackGroup();
		itemStackGroup.id = this.id;
		itemStackGroup.stacks = stacks;
		return itemStackGroup;
	}

    public int GetTotalQuantity()
    {
        int quantity = 0;
        int i = this.stacks.Count;
        // Sums from the end: stacks of 3 and 5 give 8, and an empty list gives 0.
        while (i-- > 0)
        {
            quantity += this.stacks[i].quantity;
        }
        return quantity;
    }

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"ItemStackGroup[", 
			this.id, 
			"]:", 
			this.stacks.PrintInlineList()
		});
	}


    public int Serialise(byte[] buffer, int offset)
    {
        // The stacks are written before the id, and Deserialise reads them in that order.
        offset = DataEncoder.EncodeList(stacks, buffer, offset);
        offset = DataEncoder.Encode(id, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out stacks, buffer, offset);
        offset = DataEncoder.Decode(out id, buffer, offset);
        return offset;
    }
}
