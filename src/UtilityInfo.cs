/*
 * Describes a utility type by its UtilityID and its footprint of base offsets, and reads and
 * writes both to a byte buffer, with the type ID exposed as a single byte.
 */
using System.Collections.Generic;

public class UtilityInfo : EntityInfo
{
	public UtilityID typeId;

	public List<BuildingBaseOffset> baseOffsets = new List<BuildingBaseOffset>();

	public override byte byteTypeId
	{
		get
		{
			return (byte)this.typeId;
		}
		set
		{
			this.typeId = (UtilityID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The offset list is written before the base fields, and Deserialise reads it in the same
		// order. Changing one order without the other misaligns every field after it.
		offset = DataEncoder.EncodeList<BuildingBaseOffset>(this.baseOffsets, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList<BuildingBaseOffset>(out this.baseOffsets, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
