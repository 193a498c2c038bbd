/*
 * Serialises dictionaries into a flat byte buffer and reads them back. The dictionaries are keyed
 * by items, item categories, scenarios, difficulties, medal types, advice types, floor vectors,
 * strings and ints. Every record has the same layout: one tag byte naming the dictionary shape,
 * then the entry count, then each key followed by its value, all written through the shared Encode
 * and Decode overloads for the element types. Each method takes the position to write or read at
 * and returns the position just past what it handled, so callers chain calls by passing each
 * result into the next, and records must be read in the order they were written. Each decoder
 * checks the tag byte first and throws on a mismatch, then rebuilds the dictionary, mostly with a
 * comparer chosen for the key type.
 */
using System;
using System.Collections.Generic;

public partial class DataEncoder
{

	/// <summary>
	/// Reads a tagged int-to-int record whose keys go through DecodeEntity rather than the plain
	/// int decoder, so the key bytes must be in the form DecodeEntity reads. Values use the
	/// ordinary int decoder, and the dictionary uses the default int comparer.
	/// </summary>
	public static int DecodeEntityIntDict(out Dictionary<int, int> dict, byte[] buffer, int offset)
	{
		// The tag is read and the position advanced in one step, which is why the message reports
		// offset - 1: that is the position of the unexpected byte, not the one after it.
		if (buffer[offset++] != DICT_ENTITY_INT_VALUE)
		{
			throw new Exception("Expected DICT_ENTITY_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		// The decoded count alone controls the loop, so a count of zero, or a negative one, gives
		// an empty dictionary with the position left just past the count.
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<int, int>();
		for (int i = 0; i < count; i++)
		{
			offset = DecodeEntity(out int entity, buffer, offset);
			offset = Decode(out int value, buffer, offset);
			// Dictionary.Add throws ArgumentException on a repeated key, so a record holding the
			// same key twice aborts the whole decode rather than keeping one value.
			dict.Add(entity, value);
		}
		return offset;
	}

	/// <summary>
	/// Writes the tag, the count, then each key and its set in the dictionary's enumeration order.
	/// Nothing here checks or grows the buffer, so the caller must size it for the whole record;
	/// writing past the end throws IndexOutOfRangeException.
	/// </summary>
	public static int Encode(Dictionary<FloorIntVector2, HashSet<int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_FLOORINTVECTOR2_INTHASHSET_VALUE;
		// A null dictionary throws here, after the tag byte has already been written into the
		// buffer.
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<FloorIntVector2, HashSet<int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<FloorIntVector2, HashSet<int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_FLOORINTVECTOR2_INTHASHSET_VALUE)
		{
			throw new Exception("Expected DICT_FLOORINTVECTOR2_INTHASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count;
		offset = Decode(out count, buffer, offset);
		// Decoded keys are matched with FloorIntVector2IDComparer, so lookups and duplicate
		// detection in the result follow that comparer rather than the type's default equality.
		dict = new Dictionary<FloorIntVector2, HashSet<int>>(FloorIntVector2IDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out FloorIntVector2 key, buffer, offset);
			offset = Decode(out HashSet<int> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Same record shape as the other ItemID-keyed encoders, with a float list as each value; only
	/// the tag distinguishes it from them.
	/// </summary>
	public static int Encode(Dictionary<ItemID, List<float>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_FLOATLIST_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, List<float>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ItemID, List<float>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_FLOATLIST_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_FLOATLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// ItemIDComparer is supplied so that keys in the rebuilt dictionary compare the same way
		// as in the other ItemID-keyed decoders here.
		dict = new Dictionary<ItemID, List<float>>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			offset = Decode(out List<float> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Writes one float per ItemID after the tag and count; each Encode call returns the next free
	/// position, which the loop feeds straight into the following call.
	/// </summary>
	public static int Encode(Dictionary<ItemID, float> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_FLOAT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, float> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ItemID, float> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_FLOAT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// A key that the comparer treats as equal to an earlier one makes Add throw, so the source
		// dictionary's keys must stay distinct under ItemIDComparer.
		dict = new Dictionary<ItemID, float>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			offset = Decode(out float value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Pairs each ItemID with a ProjectileID value written through its own overload; the decoder
	/// below reads values back with the matching ProjectileID overload.
	/// </summary>
	public static int Encode(Dictionary<ItemID, ProjectileID> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_PROJECTILEID_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, ProjectileID> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ItemID, ProjectileID> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_PROJECTILEID_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_PROJECTILEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ItemID, ProjectileID>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			offset = Decode(out ProjectileID value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Keys are Item.Category values; the matching decoder rebuilds the dictionary with
	/// ItemCategoryComparer.
	/// </summary>
	public static int Encode(Dictionary<Item.Category, float> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMCATEGORY_FLOAT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<Item.Category, float> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<Item.Category, float> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMCATEGORY_FLOAT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMCATEGORY_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// The category keys are read back through the Item.Category overload, so writer and reader
		// must both use that overload for the key bytes to line up.
		dict = new Dictionary<Item.Category, float>(ItemCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category key, buffer, offset);
			offset = Decode(out float value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Starts with the literal tag 134, the same byte the string-keyed overload below writes, so
	/// the tag does not say which key type follows; the reader must know which decoder to call.
	/// Each value is a complete nested ScenarioDifficulty-to-int record.
	/// </summary>
	public static int Encode(Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = 134;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ScenarioID, Dictionary<ScenarioDifficulty, int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// Reads each key as one byte and casts it to ScenarioID. The key bytes written by
	/// Encode(kvp.Key) must therefore be exactly one byte per key, or every later read is shifted.
	/// </summary>
	public static int Decode(out Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != 134)
		{
			throw new Exception("Expected DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ScenarioID, Dictionary<ScenarioDifficulty, int>>(ScenarioIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out byte k, buffer, offset);
			offset = Decode(out Dictionary<ScenarioDifficulty, int> value, buffer, offset);
			// The enum cast does not check the byte against defined ScenarioID values, so any byte
			// becomes a key.
			dict.Add((ScenarioID)k, value);
		}
		return offset;
	}

	/// <summary>
	/// Uses the same 134 tag and layout as the ScenarioID-keyed overload, with string keys. An
	/// empty dictionary of either kind produces identical bytes: the tag, then a count of zero.
	/// </summary>
	public static int Encode(Dictionary<string, Dictionary<ScenarioDifficulty, int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = 134;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<string, Dictionary<ScenarioDifficulty, int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<string, Dictionary<ScenarioDifficulty, int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != 134)
		{
			throw new Exception("Expected DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// No comparer is passed, so string keys use default ordinal, case-sensitive equality; "A"
		// and "a" are separate entries.
		dict = new Dictionary<string, Dictionary<ScenarioDifficulty, int>>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out string key, buffer, offset);
			offset = Decode(out Dictionary<ScenarioDifficulty, int> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Writes a two-level record in which each difficulty key is followed by a full tagged
	/// VictoryMedalType-to-int record. For example, two difficulties with three medals each give
	/// the outer tag, count 2, then twice a key, an inner tag, count 3 and three pairs.
	/// </summary>
	public static int Encode(Dictionary<ScenarioDifficulty, Dictionary<VictoryMedalType, int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ScenarioDifficulty, Dictionary<VictoryMedalType, int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ScenarioDifficulty, Dictionary<VictoryMedalType, int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE)
		{
			throw new Exception("Expected DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ScenarioDifficulty, Dictionary<VictoryMedalType, int>>(ScenarioDifficultyComparer.instance);
		for (int i = 0; i < count; i++)
		{
			// The difficulty key is read as a single byte and cast, so the key writer must emit
			// one byte per ScenarioDifficulty.
			offset = Decode(out byte k, buffer, offset);
			offset = Decode(out Dictionary<VictoryMedalType, int> value, buffer, offset);
			dict.Add((ScenarioDifficulty)k, value);
		}
		return offset;
	}

	/// <summary>
	/// Inner record of the two-level medal dictionary; it is also usable on its own, because it
	/// carries its own tag.
	/// </summary>
	public static int Encode(Dictionary<VictoryMedalType, int> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_VICTORYMEDALTYPE_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<VictoryMedalType, int> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<VictoryMedalType, int> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_VICTORYMEDALTYPE_INT_VALUE)
		{
			throw new Exception("Expected DICT_VICTORYMEDALTYPE_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<VictoryMedalType, int>(VictoryMedalTypeComparer.instance);
		for (int i = 0; i < count; i++)
		{
			// Medal type keys come back as one byte each and are cast without a range check, so an
			// unknown byte still becomes a key.
			offset = Decode(out byte k, buffer, offset);
			offset = Decode(out int value, buffer, offset);
			dict.Add((VictoryMedalType)k, value);
		}
		return offset;
	}

	/// <summary>
	/// Written as the value of each ScenarioID- or string-keyed entry in the 134-tagged records
	/// above, as well as on its own.
	/// </summary>
	public static int Encode(Dictionary<ScenarioDifficulty, int> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_SCENARIODIFFICULTY_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ScenarioDifficulty, int> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ScenarioDifficulty, int> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_SCENARIODIFFICULTY_INT_VALUE)
		{
			throw new Exception("Expected DICT_SCENARIODIFFICULTY_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// ScenarioDifficultyComparer matches the comparer used by the two-level medal decoder, so
		// keys read by either decoder compare the same way.
		dict = new Dictionary<ScenarioDifficulty, int>(ScenarioDifficultyComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out byte k, buffer, offset);
			offset = Decode(out int value, buffer, offset);
			dict.Add((ScenarioDifficulty)k, value);
		}
		return offset;
	}

	/// <summary>
	/// Writes string keys with int values; the key goes through the string overload and the value
	/// through the int overload, in that order.
	/// </summary>
	public static int Encode(Dictionary<string, int> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_STRING_INT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<string, int> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<string, int> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_STRING_INT_VALUE)
		{
			throw new Exception("Expected DICT_STRING_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// Default string equality applies here too, so key case must match exactly when looking
		// values up after decoding.
		dict = new Dictionary<string, int>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out string key, buffer, offset);
			offset = Decode(out int value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Only each StorageBlock's id is written, not the block itself, -1 for none (a type whose blocks
	/// are all full). Reading this record back gives ItemID-to-int pairs, and rebuilding the blocks
	/// from those ids happens elsewhere.
	/// </summary>
	public static int EncodeStorageBlockDict(Dictionary<ItemID, StorageBlock> dict, byte[] buffer, int offset)
	{
		// Shares the same tag as its decoder, but the two value types differ: StorageBlock on the
		// way out, the block's int id on the way back.
		buffer[offset++] = DICT_ITEMID_STORAGEBLOCK_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, StorageBlock> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			// A null block is written as -1 so that its key still survives the round trip. For
			// example, {X: block with id 7, Y: null} is written as X, 7, Y, -1 after the tag and
			// count 2.
			offset = Encode(kvp.Value != null ? kvp.Value.id : -1, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// Gives back the ids written by the encoder, with -1 wherever the block was null, so the
	/// caller must treat -1 as no block.
	/// </summary>
	public static int DecodeStorageBlockDict(out Dictionary<ItemID, int> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_STORAGEBLOCK_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_STORAGEBLOCK_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			// Keys are read as one byte and cast to ItemID, so this relies on the ItemID key
			// having been written as a single byte.
			offset = Decode(out byte key, buffer, offset);
			offset = Decode(out int value, buffer, offset);
			dict.Add((ItemID)key, value);
		}
		return offset;
	}

	/// <summary>
	/// Values go through EncodeObj, so T needs only ISerialisable here; the decoder also needs
	/// new() so it can construct values when reading.
	/// </summary>
	public static int Encode<T>(Dictionary<AdviceType, T> dict, byte[] buffer, int offset) where T : ISerialisable
	{
		buffer[offset++] = DICT_ADVICETYPE_OBJ_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<AdviceType, T> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = EncodeObj(kvp.Value, buffer, offset);
		}
		return offset;
	}

	/// <summary>
	/// Each value is rebuilt by DecodeObj into a T; the tag check guards only the outer record, not
	/// the type of each value.
	/// </summary>
	public static int Decode<T>(out Dictionary<AdviceType, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
	{
		if (buffer[offset++] != DICT_ADVICETYPE_OBJ_VALUE)
		{
			throw new Exception("Expected DICT_ADVICETYPE_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// AdviceTypeComparer decides key equality, so two advice types it treats as equal cannot
		// both be decoded.
		dict = new Dictionary<AdviceType, T>(AdviceTypeComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out AdviceType key, buffer, offset);
			T value = default(T);
			offset = DecodeObj(out value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Same scheme as the AdviceType variant, but with ItemID keys and its own tag, so the two
	/// records cannot be read with each other's decoder.
	/// </summary>
	public static int Encode<T>(Dictionary<ItemID, T> dict, byte[] buffer, int offset) where T : ISerialisable
	{
		buffer[offset++] = DICT_ITEMID_OBJ_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, T> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = EncodeObj(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode<T>(out Dictionary<ItemID, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
	{
		if (buffer[offset++] != DICT_ITEMID_OBJ_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ItemID, T>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			T value = default(T);
			offset = DecodeObj(out value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Item.Category keys with ISerialisable values written through EncodeObj, which returns the
	/// position after each value.
	/// </summary>
	public static int Encode<T>(Dictionary<Item.Category, T> dict, byte[] buffer, int offset) where T : ISerialisable
	{
		buffer[offset++] = DICT_ITEMCATEGORY_OBJ_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<Item.Category, T> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = EncodeObj(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode<T>(out Dictionary<Item.Category, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
	{
		if (buffer[offset++] != DICT_ITEMCATEGORY_OBJ_VALUE)
		{
			throw new Exception("Expected DICT_ITEMCATEGORY_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<Item.Category, T>(ItemCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category key, buffer, offset);
			T value = default(T);
			offset = DecodeObj(out value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Unlike Encode&lt;T&gt;, each value is preceded by its byteTypeId, so the reader can choose
	/// the concrete type before reading the value's bytes. The value then writes itself through
	/// Serialise, which returns the next position.
	/// </summary>
	public static int EncodeExtDict<T>(Dictionary<Item.Category, T> dict, byte[] buffer, int offset) where T : IExtSerialisable
	{
		buffer[offset++] = DICT_ITEMCATEGORY_EXTOBJ_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<Item.Category, T> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			// The type id must come before Serialise's bytes; the decoder reads it first to decide
			// what to construct.
			offset = Encode(kvp.Value.byteTypeId, buffer, offset);
			offset = kvp.Value.Serialise(buffer, offset);
		}
		return offset;
	}

	public static int DecodeExtDict<T>(out Dictionary<Item.Category, T> dict, byte[] buffer, int offset) where T : IExtSerialisable, new()
	{
		if (buffer[offset++] != DICT_ITEMCATEGORY_EXTOBJ_VALUE)
		{
			throw new Exception("Expected DICT_ITEMCATEGORY_EXTOBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<Item.Category, T>(ItemCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category key, buffer, offset);
			// The type id must be read before the value: SerialiseFactory.Create builds an
			// instance of the type that id names, and only then can Deserialise fill it from the
			// bytes that follow.
			offset = Decode(out byte typeId, buffer, offset);
			T val = SerialiseFactory.Create<T>(typeId);
			offset = val.Deserialise(buffer, offset);
			dict.Add(key, val);
		}
		return offset;
	}

	/// <summary>
	/// The explicit Encode&lt;T&gt; call picks the overload for sets of ISerialisable elements, so
	/// T must be the same when the record is decoded.
	/// </summary>
	public static int Encode<T>(Dictionary<int, HashSet<T>> dict, byte[] buffer, int offset) where T : ISerialisable
	{
		buffer[offset++] = DICT_INT_HASHSET_T_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<int, HashSet<T>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode<T>(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode<T>(out Dictionary<int, HashSet<T>> dict, byte[] buffer, int offset) where T : ISerialisable, new()
	{
		if (buffer[offset++] != DICT_INT_HASHSET_T_VALUE)
		{
			throw new Exception("Expected DICT_INT_HASHSET_T_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// Int keys use the default comparer; each value is a separate set decoded by the matching
		// Decode<T> overload.
		dict = new Dictionary<int, HashSet<T>>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out int key, buffer, offset);
			offset = Decode<T>(out HashSet<T> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Int keys with ISerialisable values; the decoder pairs this with DecodeObj under the same
	/// DICT_INT_OBJ_VALUE tag.
	/// </summary>
	public static int Encode<T>(Dictionary<int, T> dict, byte[] buffer, int offset) where T : ISerialisable
	{
		buffer[offset++] = DICT_INT_OBJ_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<int, T> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = EncodeObj(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode<T>(out Dictionary<int, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
	{
		if (buffer[offset++] != DICT_INT_OBJ_VALUE)
		{
			throw new Exception("Expected DICT_INT_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		// The default int comparer is used, so any repeated key in the record makes Add throw.
		dict = new Dictionary<int, T>();
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out int key, buffer, offset);
			T value = default(T);
			offset = DecodeObj(out value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Same record shape as the list and set variants with ItemID keys; only the tag and the value
	/// overload differ, so reading a float-queue record with this shape's decoder fails at the tag
	/// check.
	/// </summary>
	public static int Encode(Dictionary<ItemID, Queue<int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_QUEUEINT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, Queue<int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ItemID, Queue<int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_QUEUEINT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_QUEUEINT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ItemID, Queue<int>>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			offset = Decode(out Queue<int> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Category-keyed version of the int-queue record, under its own tag and read back with
	/// ItemCategoryComparer.
	/// </summary>
	public static int Encode(Dictionary<Item.Category, Queue<int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMCATEGORY_QUEUEINT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<Item.Category, Queue<int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<Item.Category, Queue<int>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMCATEGORY_QUEUEINT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMCATEGORY_QUEUEINT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<Item.Category, Queue<int>>(ItemCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category key, buffer, offset);
			offset = Decode(out Queue<int> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Float-queue counterpart of the ItemID int-queue record; the tag keeps the two element types
	/// from being mixed up when read.
	/// </summary>
	public static int Encode(Dictionary<ItemID, Queue<float>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_QUEUEFLOAT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, Queue<float>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<ItemID, Queue<float>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMID_QUEUEFLOAT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMID_QUEUEFLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<ItemID, Queue<float>>(ItemIDComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out ItemID key, buffer, offset);
			offset = Decode(out Queue<float> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Category-keyed float-queue record, read back by the decoder below with ItemCategoryComparer.
	/// </summary>
	public static int Encode(Dictionary<Item.Category, Queue<float>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMCATEGORY_QUEUEFLOAT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<Item.Category, Queue<float>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}

	public static int Decode(out Dictionary<Item.Category, Queue<float>> dict, byte[] buffer, int offset)
	{
		if (buffer[offset++] != DICT_ITEMCATEGORY_QUEUEFLOAT_VALUE)
		{
			throw new Exception("Expected DICT_ITEMCATEGORY_QUEUEFLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
		}
		int count = 0;
		offset = Decode(out count, buffer, offset);
		dict = new Dictionary<Item.Category, Queue<float>>(ItemCategoryComparer.instance);
		for (int i = 0; i < count; i++)
		{
			offset = Decode(out Item.Category key, buffer, offset);
			offset = Decode(out Queue<float> value, buffer, offset);
			dict.Add(key, value);
		}
		return offset;
	}

	/// <summary>
	/// Writes ItemID keys with integer sets under DICT_ITEMID_HASHINT_VALUE. The layout matches the
	/// FloorIntVector2-keyed set record at the top, but with a different tag and key type.
	/// </summary>
	public static int Encode(Dictionary<ItemID, HashSet<int>> dict, byte[] buffer, int offset)
	{
		buffer[offset++] = DICT_ITEMID_HASHINT_VALUE;
		offset = Encode(dict.Count, buffer, offset);
		foreach (KeyValuePair<ItemID, HashSet<int>> kvp in dict)
		{
			offset = Encode(kvp.Key, buffer, offset);
			offset = Encode(kvp.Value, buffer, offset);
		}
		return offset;
	}
}
