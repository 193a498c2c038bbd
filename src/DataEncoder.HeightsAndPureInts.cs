/*
 * Serializes game enums, two enum-keyed dictionaries, a fixed block of floor-tile heights and raw
 * integers into a caller-supplied byte buffer, and reads them back. Every method takes a position
 * and returns the position just past what it handled, so calls are chained by feeding each result
 * into the next, and decoding must follow the same order as encoding. Enums and dictionary keys
 * reuse the byte and int encoders, while the Pure methods write fixed four-byte little-endian
 * ints. Callers size the buffer; writing or reading past its end throws.
 */
using System;
using System.Collections.Generic;

public partial class DataEncoder
{
	public static int Encode(MultiplayerGameSettings.GameType id, byte[] buffer, int offset)
	{
		// Goes through the byte encoder, so the enum's value must fit in 0..255 to survive the
		// round trip.
		return Encode((byte)id, buffer, offset);
	}

	public static int Decode(out MultiplayerGameSettings.GameType id, byte[] buffer, int offset)
	{
		byte id2;
		offset = Decode(out id2, buffer, offset);
		id = (MultiplayerGameSettings.GameType)id2;
		return offset;
	}

	public static int Decode(out ScenarioGame.Type id, byte[] buffer, int offset)
	{
		int typeValue = 0;
		offset = Decode(out typeValue, buffer, offset);
		// The value is read with the int decoder but narrowed to a byte before the cast, so only
		// the low 8 bits count: a stored 300 comes back as 44.
		id = (ScenarioGame.Type)(byte)typeValue;
		return offset;
	}

	/// <summary>
	/// Unlike GameType, this enum and the two after it travel as ints, so their full range is kept.
	/// </summary>
	public static int Encode(AI2CoordReservationEntry.Type id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	public static int Decode(out AI2CoordReservationEntry.Type id, byte[] buffer, int offset)
	{
		int id2 = 0;
		offset = Decode(out id2, buffer, offset);
		id = (AI2CoordReservationEntry.Type)id2;
		return offset;
	}

	public static int Encode(TechOverrideTechInfo.TechPresetType id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	public static int Decode(out TechOverrideTechInfo.TechPresetType id, byte[] buffer, int offset)
	{
		int id2 = 0;
		offset = Decode(out id2, buffer, offset);
		id = (TechOverrideTechInfo.TechPresetType)id2;
		return offset;
	}

	public static int Encode(BuildingOverrideBuildingInfo.BuildingPresetState id, byte[] buffer, int offset)
	{
		return Encode((int)id, buffer, offset);
	}

	public static int Decode(out BuildingOverrideBuildingInfo.BuildingPresetState id, byte[] buffer, int offset)
	{
		int id2 = 0;
		offset = Decode(out id2, buffer, offset);
		id = (BuildingOverrideBuildingInfo.BuildingPresetState)id2;
		return offset;
	}

	/// <summary>
	/// Writes a marker byte, the entry count, then each key narrowed to a byte followed by its int
	/// value, in the dictionary's enumeration order; the matching Decode expects exactly this
	/// layout.
	/// </summary>
	public static int Encode(Dictionary<AI2BuildingPlacementSpec.Type, int> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<AI2BuildingPlacementSpec.Type, int> kvp in dict)
		{
			offset = Encode((byte)kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<AI2BuildingPlacementSpec.Type, int> dict, byte[] buffer, int offset)
	{
		// A wrong marker means the read position is out of step with the writer, so decoding stops
		// with an exception naming the position and the byte found.
		if (buffer[offset++] != DICT_ITEMID_INT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// Rebuilt with the type comparer; Add throws if the stream holds the same key twice.
		dict = new Dictionary<AI2BuildingPlacementSpec.Type, int>(AI2BuildingPlacementSpecTypeComparer.instance);
		for (int i = 0; i < count; i++)
		{
			byte id;
			offset = Decode(out id, buffer, offset);
			int entryValue;
			offset = Decode(out entryValue, buffer, offset);
			dict.Add((AI2BuildingPlacementSpec.Type)id, entryValue);
		}
		return offset;
	}

	/// <summary>
	/// Same layout as the int-valued dictionary above, with each value written by the LimitedReason
	/// overload.
	/// </summary>
	public static int Encode(Dictionary<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason> kvp in dict)
		{
			offset = Encode((byte)kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_INT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<AI2BuildingPlacementSpec.Type, AI2BuildingPlacementSpec.LimitedReason>(AI2BuildingPlacementSpecTypeComparer.instance);
		for (int i = 0; i < count; i++)
		{
			byte id;
			offset = Decode(out id, buffer, offset);
			AI2BuildingPlacementSpec.LimitedReason limitedReason;
			offset = Decode(out limitedReason, buffer, offset);
			dict.Add((AI2BuildingPlacementSpec.Type)id, limitedReason);
		}
		return offset;
	}

	/// <summary>
	/// Writes a marker then exactly 12 heights as one byte each, so ints needs at least 12 entries
	/// and heights outside 0..255 wrap: 256 is stored as 0 and -1 as 255.
	/// </summary>
	public static int EncodeFloorTileLayerHeights(int[] ints, byte[] buffer, int offset)
	{
		buffer[offset++] = FLOORTILELAYER_HEIGHTS_VALUE;
		for (int i = 0; i < 12; i++)
		{
			offset = Encode((byte)ints[i], buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// Fills the caller's existing array in place rather than allocating, so it must already hold
	/// at least 12 slots; decoded heights are always 0..255.
	/// </summary>
	public static int DecodeFloorTileLayerHeightsUsingRef(ref int[] ints, byte[] buffer, int offset)
	{
		if (buffer[offset++] != FLOORTILELAYER_HEIGHTS_VALUE)
		{
			throw new Exception("Expected FLOORTILELAYER_HEIGHTS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		for (int i = 0; i < 12; i++)
		{
			byte id;
			offset = Decode(out id, buffer, offset);
			ints[i] = id;
		}
		return offset;
	}

	public static int EncodePure(int i, byte[] buffer, int offset)
	{
		// BitConverter follows machine byte order, so bytes are reversed on big-endian hosts to
		// always emit little-endian: 1 becomes 01 00 00 00.
		byte[] bytes = BitConverter.GetBytes(i);
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(bytes);
		}
		Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
		offset += bytes.Length;
		return offset;
	}

	/// <summary>
	/// Reads exactly four bytes and reverses them on big-endian hosts, mirroring EncodePure.
	/// </summary>
	public static int DecodePure(out int i, byte[] buffer, int offset)
	{
		int intSize = 4;
		byte[] bytes = new byte[intSize];
		Buffer.BlockCopy(buffer, offset, bytes, 0, intSize);
		offset += intSize;
		if (!BitConverter.IsLittleEndian)
		{
			Array.Reverse(bytes);
		}
		i = BitConverter.ToInt32(bytes, 0);
		return offset;
	}

	/// <summary>
	/// Writes only key/value pairs, 8 bytes each, with no marker or count; the reader must learn
	/// the entry count some other way and pass it as length.
	/// </summary>
	public static int EncodeIntIntDictPure(Dictionary<int, int> dict, byte[] buffer, int offset)
	{
		foreach (KeyValuePair<int, int> kvp in dict)
		{
			offset = EncodePure(kvp.Key, buffer, offset);
			offset = EncodePure(kvp.Value, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// length counts entries, not bytes: reading 3 entries consumes 24 bytes. Duplicate keys make
	/// Add throw.
	/// </summary>
	public static int DecodeIntIntDictPure(out Dictionary<int, int> dict, int length, byte[] buffer, int offset)
	{
		dict = new Dictionary<int, int>();
		for (int i = 0; i < length; i++)
		{
			int key;
			offset = DecodePure(out key, buffer, offset);
			int value;
			offset = DecodePure(out value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}
}
