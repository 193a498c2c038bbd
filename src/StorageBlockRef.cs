/// <summary>
/// Identifies a block by entity id, floor coordinate and block id, compares references by those
/// values, and writes or reads them at a buffer offset, returning the offset just past the data.
/// </summary>
public class StorageBlockRef : ISerialisable
{
	public int entityUId;

	public int blockId;

	public FloorIntVector2 coord;

	public StorageBlockRef()
	{
		coord = default(FloorIntVector2);
	}

	public StorageBlockRef(int entityUId, FloorIntVector2 coord, int blockId)
	{
		this.entityUId = entityUId;
		this.coord = coord;
		this.blockId = blockId;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0}, lId: {1}", coord.ToString(), blockId);
	}

	public static bool operator ==(StorageBlockRef a, StorageBlockRef b)
	{
		// Catches the same reference and two nulls; the object casts below keep the null test from
		// calling this operator again.
		if (object.Equals(a, b))
		{
			return true;
		}
		if ((object)a == null || (object)b == null)
		{
			return false;
		}
		if (a.entityUId == b.entityUId && a.coord.x == b.coord.x && a.coord.y == b.coord.y)
		{
			return a.blockId == b.blockId;
		}
		return false;
	}

	public static bool operator !=(StorageBlockRef a, StorageBlockRef b)
	{
		return !(a == b);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(entityUId, buffer, offset);
		offset = coord.Serialise(buffer, offset);
		// Only the low eight bits of blockId are written, so 300 is stored as 44.
		offset = DataEncoder.Encode((byte)blockId, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		// Reads fields in the order Serialise writes them; changing one side alone shifts every
		// later read.
		offset = DataEncoder.Decode(out entityUId, buffer, offset);
		offset = coord.Deserialise(buffer, offset);
		offset = DataEncoder.DecodeByte(out blockId, buffer, offset);
		return offset;
	}
}
