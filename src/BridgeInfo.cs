/*
 * Holds bridge width limits and base offsets, encoding them ahead of the inherited EntityInfo
 * fields and decoding them in the same order.
 */
using System.Collections.Generic;

public class BridgeInfo : EntityInfo
{
	public int maxWidth;
	public int widthPerSupport;
	public List<BridgeBaseOffset> baseOffsets = new List<BridgeBaseOffset>();

	public BridgeID typeId;
	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}

		set
		{
			typeId = (BridgeID)value;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(maxWidth, buffer, offset);
		offset = DataEncoder.Encode(widthPerSupport, buffer, offset);
		offset = DataEncoder.EncodeList(baseOffsets, buffer, offset);

		// Bridge fields are written before the base fields, so Deserialise must read them first
		// too.
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out maxWidth, buffer, offset);
		offset = DataEncoder.Decode(out widthPerSupport, buffer, offset);
		// Data from bundle versions below 519 has no offset list, so baseOffsets keeps its current
		// list.
		if (Game.instance.currentBundleVersion >= 519)
			offset = DataEncoder.DecodeList(out baseOffsets, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
