/*
 * Named sets of item types with a save format. Five presets are built as statics in the static
 * constructor before first use. Each preset is a struct, but its item list is a reference, so
 * copies of a preset share the same list and a change through one shows in all.
 */
using System.Collections.Generic;

public struct ItemGroupPreset
{
	public enum Type
	{
		RESIDENCE_LEVEL_1,
		RESIDENCE_LEVEL_2,
		RESIDENCE_LEVEL_3,
		FUEL,
		ALL
	}

	public Type type;
	public List<ItemID> itemTypeIds;

	public static ItemGroupPreset residenceLevel1;
	public static ItemGroupPreset residenceLevel2;
	public static ItemGroupPreset residenceLevel3;
	public static ItemGroupPreset fuel;
	public static ItemGroupPreset all;

	public int Serialise(byte[] buffer, int offset)
	{
		// The type comes before the item list, and Deserialise reads them in the same order.
		offset = DataEncoder.Encode(type, buffer, offset);
		offset = DataEncoder.Encode(itemTypeIds, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out type, buffer, offset);
		offset = DataEncoder.Decode(out itemTypeIds, buffer, offset);
		return offset;
	}

	static ItemGroupPreset()
	{
		// The residence presets overlap: water appears in all three levels, and wheat in levels 2
		// and 3.
		residenceLevel1 = new ItemGroupPreset()
		{
			type = ItemGroupPreset.Type.RESIDENCE_LEVEL_1,
			itemTypeIds = new List<ItemID>()
			{
				ItemID.WATER,
				ItemID.MEAT,
				ItemID.VEGETABLES,
				ItemID.FISH
			}
		};

		residenceLevel2 = new ItemGroupPreset()
		{
			type = ItemGroupPreset.Type.RESIDENCE_LEVEL_2,
			itemTypeIds = new List<ItemID>()
			{
				ItemID.APPLES,
				ItemID.CIDER,
				ItemID.BEER,
				ItemID.WHEAT,
				ItemID.WATER
			}
		};

		residenceLevel3 = new ItemGroupPreset()
		{
			type = ItemGroupPreset.Type.RESIDENCE_LEVEL_3,
			itemTypeIds = new List<ItemID>()
			{
				ItemID.WHEAT,
				ItemID.FLOUR,
				ItemID.BREAD,
				ItemID.WATER,
				ItemID.COCOA_BEANS,
				ItemID.MILK,
				ItemID.CHOCOLATE,
				ItemID.LOBSTER
			}
		};

		fuel = new ItemGroupPreset()
		{
			type = ItemGroupPreset.Type.FUEL,
			itemTypeIds = new List<ItemID>()
			{
				ItemID.COAL,
				ItemID.CHARCOAL
			}
		};

		// ALL holds a single entry, the _ALL_ITEMS marker, rather than every item type.
		all = new ItemGroupPreset()
		{
			type = ItemGroupPreset.Type.ALL,
			itemTypeIds = new List<ItemID>(){ ItemID._ALL_ITEMS }
		};
	}
}
