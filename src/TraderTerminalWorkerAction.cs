/// <summary>
/// Describes one trade terminal worker task: selling, purchasing or supplying an item, with an
/// optional storage block. Saving stores the item as its uid (-1 when absent) and the block as a
/// reference. Loading holds these in ppItemUId and ppStorageBlockRef until OnPostDeserialise
/// resolves them against the game and the given building. item or storageBlock stays unset when
/// nothing was saved.
/// </summary>
public class TraderTerminalWorkerAction : ISerialisable
{
	public enum Type
	{
		SELL,
		PURCHASE,
		SUPPLY
	} 

	public TraderTerminalWorkerAction.Type type;
	public Item item;
	public StorageBlock storageBlock;

	private int ppItemUId = -1;
	private StorageBlockRef ppStorageBlockRef;

	public void OnPostDeserialise(Building building)
	{
		if (ppItemUId > -1)
			item = Game.instance.GetEntityByUId<Item>(ppItemUId);

		if (ppStorageBlockRef != null)
			storageBlock = building.FindStorageBlockByRef(ppStorageBlockRef);
	}

	public override string ToString()
	{
		return "[TraderTerminalWorkerAction:" + type.ToString() + ", item:" + item + "]";
	}

	public int Serialise (byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode (type, buffer, offset);
		offset = DataEncoder.Encode (item != null ? item.uid : -1, buffer, offset);
		offset = DataEncoder.EncodeObj (storageBlock != null ? storageBlock.GetRef() : null, buffer, offset);
		return offset;
	}

	public int Deserialise (byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode (out type, buffer, offset);
		offset = DataEncoder.Decode (out ppItemUId, buffer, offset);
		offset = DataEncoder.DecodeObj<StorageBlockRef> (out ppStorageBlockRef, buffer, offset);
		return offset;
	}
}
