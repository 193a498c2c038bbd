/*
 * Records one worker job at a trade terminal, either contributing or withdrawing a specific item,
 * and writes it to a byte buffer as its type, the item's uid and a storage block reference.
 * Deserialise only restores those raw keys, so OnPostDeserialise must then run with the owning
 * building to turn them back into live objects.
 */
using System;

public class AlliedTradeTerminalWorkerAction : ISerialisable
{
	public void OnPostDeserialise(Building building)
	{
		// -1 is what Serialise writes when there is no item, so nothing is looked up then.
		if (this.ppItemUId > -1)
		{
			this.item = Game.instance.GetEntityByUId<Item>(this.ppItemUId);
		}
		if (this.ppStorageBlockRef != null)
		{
			this.storageBlock = building.FindStorageBlockByRef(this.ppStorageBlockRef);
		}
	}

	public override string ToString()
	{
		string text = this.type.ToString();
		Item item = this.item;
		return "[TraderTerminalWorkerAction:" + text + ", item:" + ((item != null) ? item.ToString() : null) + "]";
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// The field order here must match Deserialise exactly, or every later field in the buffer
		// is read from the wrong offset.
		offset = DataEncoder.Encode(this.type, buffer, offset);
		offset = DataEncoder.Encode((this.item != null) ? this.item.uid : -1, buffer, offset);
		offset = DataEncoder.EncodeObj((this.storageBlock != null) ? this.storageBlock.GetRef() : null, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.type, buffer, offset);
		offset = DataEncoder.Decode(out this.ppItemUId, buffer, offset);
		offset = DataEncoder.DecodeObj<StorageBlockRef>(out this.ppStorageBlockRef, buffer, offset);
		return offset;
	}

	public AlliedTradeTerminalWorkerAction.Type type;

	public Item item;

	public StorageBlock storageBlock;

	private StorageBlockRef ppStorageBlockRef;

	private int ppItemUId = -1;

	public enum Type
	{
		Contribute,
		Withdraw
	}
}
