/*
 * Writes and reads nested dictionaries as tagged byte sequences in a shared buffer, as part of the
 * partial DataEncoder class. Every encoder writes a one-byte layout tag, then the entry count,
 * then each key followed by its value, and leaves keys, counts and values to other Encode
 * overloads. Each returns the offset just past what it wrote. Each decoder reads in the same
 * order: it checks the tag, throws an Exception naming the expected tag and its position when the
 * byte differs, reads the count, and then adds that many pairs to a new dictionary. Callers pass
 * each returned offset into the next call, so writer and reader must call matching pairs in the
 * same sequence. Entity-valued maps are written as references and read back as int values, not
 * objects.
 */
using System;
using System.Collections.Generic;

// Proxies encoding into ISerialisable list, dicts and other data (like numeric arrays)

public partial class DataEncoder {
    //
    // Dict Encoding Methods <
    //
    public static int Decode(out Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> dict, byte[] buffer, int offset) {
        // The tag here has to equal the byte the matching encoder writes. The error text
        // names the layout it expects, because a bare number is hard to trace when a load fails.
        if (buffer[offset++] != DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_INT_VALUE) { throw new Exception("Expected DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        // The count is read through the int Decode overload, which matches the Encode(dict.Count)
        // call on the writing side. When size is 0 the loop is skipped, and an empty dictionary
        // comes back with the offset just past the count.
        int size;
        offset = Decode(out size, buffer, offset);
        // Keys compare through ItemCategoryComparer.instance instead of default equality, so
        // lookups on the loaded map follow that comparer.
        dict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>>(ItemCategoryComparer.instance);

        for (int i = 0; i < size; i++) {
            Item.Category key;
            // Each entry is read key first and value second, in the order the encoders write them.
            // Swapping these two calls would misread every byte that follows.
            offset = Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> value;
            // The value is itself a tagged dictionary, read by the SourceType-to-int-int overload
            // below. That overload checks its own tag, so a corrupt inner map fails with the inner
            // tag's message, not this one.
            offset = Decode(out value, buffer, offset);
            // Dictionary.Add throws ArgumentException when a key appears twice in the data. A
            // buffer with duplicate keys therefore aborts the whole load instead of keeping the
            // last value.
            dict.Add(key, value);
        }

        // The returned offset sits just past the last value, and the caller's next Decode must
        // start there.
        return offset;
    }

    /// <summary>
    /// The buffer must already be large enough. Writing past its end throws
    /// IndexOutOfRangeException and leaves a partly written record behind.
    /// </summary>
    public static int Encode(Dictionary<ItemDemandBase.SourceType, int> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_ENUM_ITEMCONSUMPTION_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        // Pairs are written in the dictionary's enumeration order, and the decoder adds them back
        // in the order it reads them. The contents match, though no particular order is promised.
        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            // The value is narrowed to a single byte, so only 0 to 255 round-trip unchanged. In an
            // unchecked context 300 is written as 44 (300 minus 256), and the decoder reads it
            // back as 44.
            offset = Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Reads the layout written by the byte-valued encoder above: a tag, a count, and then pairs of
    /// a SourceType key and a one-byte value.
    /// </summary>
    public static int Decode(out Dictionary<ItemDemandBase.SourceType, int> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_ENUM_ITEMCONSUMPTION_INT_VALUE) { throw new Exception("Expected DICT_ENUM_ITEMCONSUMPTION_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // SourceType keys use the shared ItemDemandBaseSourceTypeComparer instance. The same
        // comparer is used for every SourceType-keyed map in this file.
        dict = new Dictionary<ItemDemandBase.SourceType, int>(ItemDemandBaseSourceTypeComparer.instance);

        for (int i = 0; i < size; i++) {
            ItemDemandBase.SourceType key;
            offset = Decode(out key, buffer, offset);
            byte value;
            // Reads the single byte written by the cast in the encoder. At Add it widens
            // implicitly to int, which restores any value from 0 to 255.
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Each value is a map keyed by BuildingID, written by its own Encode overload. That overload
    /// places its own tag and count inside each entry, so a record with two keys holds three tags
    /// in all.
    /// </summary>
    public static int Encode(Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_ENUM_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> dict, byte[] buffer, int offset) {
        // By the time the check fails, offset has already moved past the tag byte, so the message
        // reports offset - 1. A bad tag at position 10 is reported "at 10".
        if (buffer[offset++] != DICT_ENUM_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE) {
            throw new Exception("Expected DICT_ENUM_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>(ItemDemandBaseSourceTypeComparer.instance);

        for (int i = 0; i < size; i++) {
            ItemDemandBase.SourceType key;
            offset = Decode(out key, buffer, offset);
            Dictionary<BuildingID, int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// The outer keys follow the usual layout. The inner int-to-int maps go through the named
    /// helper pair and not through an Encode overload.
    /// </summary>
    public static int Encode(Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_ENUM_ITEMDEMANDSOURCETYPE_INT_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            // This call must stay paired with the DecodeIntIntDict call in the decoder below. If
            // only one side changes, the inner bytes are read in a different layout.
            offset = EncodeIntIntDict(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_ENUM_ITEMDEMANDSOURCETYPE_INT_INT_VALUE) {
            throw new Exception("Expected DICT_ENUM_ITEMDEMANDSOURCETYPE_INT_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>(ItemDemandBaseSourceTypeComparer.instance);

        for (int i = 0; i < size; i++) {
            ItemDemandBase.SourceType key;
            offset = Decode(out key, buffer, offset);
            Dictionary<int, int> value;
            // This call is the counterpart of EncodeIntIntDict in the encoder above. It also
            // serves the Item.Category decoder at the top, which reaches it through this method.
            offset = DecodeIntIntDict(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Keys and values are both enums. The BuildingID key goes through its own Encode overload, and
    /// the ConsumptionRate is stored as one byte, so its underlying values must fit in 0 to 255.
    /// </summary>
    public static int EncodeEnumEnumDict(Dictionary<BuildingID, EntityEnergyConsumptionData.ConsumptionRate> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_ENUM_BUILDINGID_ENUM_PRODRATE_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int DecodeEnumEnumDict(out Dictionary<BuildingID, EntityEnergyConsumptionData.ConsumptionRate> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_ENUM_BUILDINGID_ENUM_PRODRATE_VALUE) { throw new Exception("Expected DICT_ENUM_BUILDINGID_ENUM_PRODRATE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // BuildingID keys compare through BuildingIDComparer.instance, the same comparer the
        // building-entity decoder further down uses.
        dict = new Dictionary<BuildingID, EntityEnergyConsumptionData.ConsumptionRate>(BuildingIDComparer.instance);

        for (int i = 0; i < size; i++) {
            BuildingID key;
            offset = Decode(out key, buffer, offset);
            byte value;
            offset = Decode(out value, buffer, offset);
            // The byte is cast straight back to ConsumptionRate with no range check. A byte that
            // matches no named member still produces an enum value instead of an error.
            dict.Add(key, (EntityEnergyConsumptionData.ConsumptionRate)value);
        }

        return offset;
    }

    /// <summary>
    /// Values are lists of ISerialisable items written by EncodeList. Each list carries its own
    /// framing, so lists of different lengths can follow one another.
    /// </summary>
    public static int EncodeIntListDict<T>(Dictionary<int, List<T>> dict, byte[] buffer, int offset) where T : ISerialisable {
        buffer[offset++] = DICT_INT_LIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeList(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int DecodeIntListDict<T>(out Dictionary<int, List<T>> dict, byte[] buffer, int offset) where T : ISerialisable, new() {
        if (buffer[offset++] != DICT_INT_LIST_VALUE) { throw new Exception("Expected DICT_INT_LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // No comparer is passed here, so int keys use default equality. The enum- and ID-keyed
        // maps in this file each pass a shared comparer instance instead.
        dict = new Dictionary<int, List<T>>();

        for (int i = 0; i < size; i++) {
            int key;
            offset = Decode(out key, buffer, offset);
            List<T> value;
            // DecodeList is the reader for the EncodeList call in the encoder above, and it fills
            // a new List<T> for each key.
            offset = DecodeList(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Each HashSet value is written by the Encode(HashSet&lt;int&gt;) overload directly after its
    /// int key.
    /// </summary>
    public static int Encode(Dictionary<int, HashSet<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_INT_HASHSET_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<int, HashSet<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_INT_HASHSET_INT_VALUE) { throw new Exception("Expected DICT_INT_HASHSET_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<int, HashSet<int>>();

        for (int i = 0; i < size; i++) {
            int key;
            offset = Decode(out key, buffer, offset);
            HashSet<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Uses EncodeExtList instead of EncodeList because T here is IExtSerialisable. The decoder
    /// below must call DecodeExtList to match.
    /// </summary>
    public static int Encode<T>(Dictionary<Age, List<T>> dict, byte[] buffer, int offset) where T : IExtSerialisable {
        buffer[offset++] = DICT_AGE_LIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeExtList(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<Age, List<T>> dict, byte[] buffer, int offset) where T : IExtSerialisable, new() {
        if (buffer[offset++] != DICT_AGE_LIST_VALUE) { throw new Exception("Expected DICT_AGE_LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // Age keys use AgeComparer.instance, so the rebuilt map matches keys through that
        // comparer.
        dict = new Dictionary<Age, List<T>>(AgeComparer.instance);

        for (int i = 0; i < size; i++) {
            Age key;
            offset = Decode(out key, buffer, offset);
            List<T> value;
            offset = DecodeExtList(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Each value is a single object written through EncodeObj, one object for each reputation key.
    /// </summary>
    public static int Encode<T>(Dictionary<TraderReputation, T> dict, byte[] buffer, int offset) where T : ISerialisable {
        buffer[offset++] = DICT_TRADERREPUTATION_OBJ_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeObj(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<TraderReputation, T> dict, byte[] buffer, int offset) where T : ISerialisable, new() {
        if (buffer[offset++] != DICT_TRADERREPUTATION_OBJ_VALUE) { throw new Exception("Expected DICT_TRADERREPUTATION_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<TraderReputation, T>(TraderReputationComparer.instance);

        for (int i = 0; i < size; i++) {
            TraderReputation key;
            offset = Decode(out key, buffer, offset);
            T value = default(T);
            // DecodeObj is the counterpart of EncodeObj on the writing side, and it supplies the T
            // added under this key.
            offset = DecodeObj(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Has the same shape as the Age-keyed encoder, but uses a different tag. A buffer written by
    /// one of the two is rejected by the other's decoder.
    /// </summary>
    public static int Encode<T>(Dictionary<ScenarioDifficulty, List<T>> dict, byte[] buffer, int offset) where T : IExtSerialisable {
        buffer[offset++] = DICT_DIFFICULTY_LIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeExtList(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<ScenarioDifficulty, List<T>> dict, byte[] buffer, int offset) where T : IExtSerialisable, new() {
        if (buffer[offset++] != DICT_DIFFICULTY_LIST_VALUE) { throw new Exception("Expected DICT_DIFFICULTY_LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ScenarioDifficulty, List<T>>(ScenarioDifficultyComparer.instance);

        for (int i = 0; i < size; i++) {
            ScenarioDifficulty key;
            offset = Decode(out key, buffer, offset);
            List<T> value;
            offset = DecodeExtList(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Values are lists of ISerialisable items, written under DICT_NATURALRESOURCEID_LIST_VALUE.
    /// That tag is distinct from the int-list tag that the other NaturalResourceID maps use.
    /// </summary>
    public static int Encode<T>(Dictionary<NaturalResourceID, List<T>> dict, byte[] buffer, int offset) where T : ISerialisable {
        buffer[offset++] = DICT_NATURALRESOURCEID_LIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeList(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<NaturalResourceID, List<T>> dict, byte[] buffer, int offset) where T : ISerialisable, new() {
        if (buffer[offset++] != DICT_NATURALRESOURCEID_LIST_VALUE) { throw new Exception("Expected DICT_NATURALRESOURCEID_LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<NaturalResourceID, List<T>>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < size; i++) {
            NaturalResourceID key;
            offset = Decode(out key, buffer, offset);
            List<T> value;
            offset = DecodeList(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Writes each entity's uid instead of the object. It uses the same tag as
    /// Encode(Dictionary&lt;TechID, int&gt;), so either DecodeEntityDict or Decode(out
    /// Dictionary&lt;TechID, int&gt;) can read the result.
    /// </summary>
    public static int EncodeEntityDict<T>(Dictionary<TechID, T> dict, byte[] buffer, int offset) where T : Entity {
        buffer[offset++] = DICT_TECHID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            // A null entity is written as -1, so after decoding, -1 marks a key whose entity was
            // null. An entity with uid 42 is written as the int 42.
            offset = Encode(kvp.Value != null ? kvp.Value.uid : -1, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Returns uids as plain ints, not entities. Turning them back into objects is left to whoever
    /// calls this.
    /// </summary>
    public static int DecodeEntityDict(out Dictionary<TechID, int> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_TECHID_INT_VALUE) { throw new Exception("Expected DICT_TECHID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<TechID, int>(TechIDComparer.instance);

        for (int i = 0; i < size; i++) {
            TechID key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Produces bytes that cannot be told apart from EncodeEntityDict's output, because both use
    /// the same tag and int values.
    /// </summary>
    public static int Encode(Dictionary<TechID, int> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_TECHID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<TechID, int> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_TECHID_INT_VALUE) { throw new Exception("Expected DICT_TECHID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<TechID, int>(TechIDComparer.instance);

        for (int i = 0; i < size; i++) {
            TechID key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Each Building value is written through EncodeEntity after its BuildingID key.
    /// </summary>
    public static int EncodeEntities<T>(Dictionary<BuildingID, T> dict, byte[] buffer, int offset) where T : Building {
        buffer[offset++] = DICT_BUILDINGID_ENTITY_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeEntity(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Reads what EncodeEntities wrote for a BuildingID map. It yields one int per building from
    /// DecodeEntity, not Building objects.
    /// </summary>
    public static int DecodeEntities(out Dictionary<BuildingID, int> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_BUILDINGID_ENTITY_VALUE) { throw new Exception("Expected DICT_BUILDINGID_ENTITY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<BuildingID, int>(BuildingIDComparer.instance);

        for (int i = 0; i < size; i++) {
            BuildingID key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = DecodeEntity(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Writes under DICT_NATURALRESOURCEID_INTLIST_VALUE, the same tag used by
    /// Encode(Dictionary&lt;NaturalResourceID, List&lt;int&gt;&gt;) further down. The tag does not
    /// tell the two apart, so the reader must be the decoder paired with the writer that produced
    /// the buffer.
    /// </summary>
    public static int EncodeEntities<T>(Dictionary<NaturalResourceID, List<T>> dict, byte[] buffer, int offset) where T : Entity {
        buffer[offset++] = DICT_NATURALRESOURCEID_INTLIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            // Each list goes through the list overload of EncodeEntities and is read back as int[]
            // by the DecodeEntities call in the decoder below.
            offset = EncodeEntities(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Pairs with the entity-list encoder above and returns arrays of ints, not entity lists.
    /// </summary>
    public static int DecodeEntities(out Dictionary<NaturalResourceID, int[]> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_NATURALRESOURCEID_INTLIST_VALUE) { throw new Exception("Expected DICT_NATURALRESOURCEID_INTLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<NaturalResourceID, int[]>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < size; i++) {
            NaturalResourceID key;
            offset = Decode(out key, buffer, offset);
            int[] value;
            offset = DecodeEntities(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Int keys followed by int lists, each list written by the Encode(List&lt;int&gt;) overload.
    /// </summary>
    public static int Encode(Dictionary<int, List<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_INT_INTLIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<int, List<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_INT_INTLIST_VALUE) { throw new Exception("Expected DICT_INT_INTLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<int, List<int>>();

        for (int i = 0; i < size; i++) {
            int key;
            offset = Decode(out key, buffer, offset);
            List<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Each queue is written through the Encode(Queue&lt;T&gt;) overload, so its element layout
    /// comes from that overload.
    /// </summary>
    public static int Encode<T>(Dictionary<ItemID, Queue<T>> dict, byte[] buffer, int offset) where T : ISerialisable {
        buffer[offset++] = DICT_ITEMID_QUEUE_T_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<ItemID, Queue<T>> dict, byte[] buffer, int offset) where T : ISerialisable, new() {
        if (buffer[offset++] != DICT_ITEMID_QUEUE_T_VALUE) { throw new Exception("Expected DICT_ITEMID_QUEUE_T_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // ItemID keys use ItemIDComparer.instance, the same comparer as the ItemID-to-int-list map
        // below.
        dict = new Dictionary<ItemID, Queue<T>>(ItemIDComparer.instance);

        for (int i = 0; i < size; i++) {
            ItemID key;
            offset = Decode(out key, buffer, offset);
            Queue<T> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Has the same shape as the int-keyed list map, but uses ItemID keys and its own tag.
    /// </summary>
    public static int Encode(Dictionary<ItemID, List<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_ITEMID_INTLIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<ItemID, List<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_ITEMID_INTLIST_VALUE) { throw new Exception("Expected DICT_ITEMID_INTLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ItemID, List<int>>(ItemIDComparer.instance);

        for (int i = 0; i < size; i++) {
            ItemID key;
            offset = Decode(out key, buffer, offset);
            List<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    public static int Encode(Dictionary<int, HashSet<string>> dict, byte[] buffer, int offset) {
        // The tag must stay equal to the one checked in the decoder below. If only one of
        // them changes, every load of this dictionary fails.
        buffer[offset++] = DICT_INT_STRINGHASHSET_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<int, HashSet<string>> dict, byte[] buffer, int offset) {
        // The tag checked here is the one written by the encoder above. The message name is
        // only for reading, and the check does not use it.
        if (buffer[offset++] != DICT_INT_STRINGHASHSET_VALUE) { throw new Exception("Expected DICT_INT_STRINGLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // Int keys again use default equality here, with no comparer passed.
        dict = new Dictionary<int, HashSet<string>>();

        for (int i = 0; i < size; i++) {
            int key;
            offset = Decode(out key, buffer, offset);
            HashSet<string> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// Shares its tag with the entity-list EncodeEntities above. Only Decode(out
    /// Dictionary&lt;NaturalResourceID, List&lt;int&gt;&gt;) below matches this int-list layout.
    /// </summary>
    public static int Encode(Dictionary<NaturalResourceID, List<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_NATURALRESOURCEID_INTLIST_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<NaturalResourceID, List<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_NATURALRESOURCEID_INTLIST_VALUE) { throw new Exception("Expected DICT_NATURALRESOURCEID_INTLIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<NaturalResourceID, List<int>>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < size; i++) {
            NaturalResourceID key;
            offset = Decode(out key, buffer, offset);
            List<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    /// <summary>
    /// HashSet values are written after each NaturalResourceID key under a separate hash-set tag,
    /// so the list and set forms of this map do not accept each other's bytes.
    /// </summary>
    public static int Encode(Dictionary<NaturalResourceID, HashSet<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_NATURALRESOURCEID_INTHASHSET_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<NaturalResourceID, HashSet<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_NATURALRESOURCEID_INTHASHSET_VALUE) { throw new Exception("Expected DICT_NATURALRESOURCEID_INTHASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<NaturalResourceID, HashSet<int>>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < size; i++) {
            NaturalResourceID key;
            offset = Decode(out key, buffer, offset);
            HashSet<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }
    

    /// <summary>
    /// Has the same layout as the NaturalResourceID set map, but with WaterContentID keys and their
    /// own tag.
    /// </summary>
    public static int Encode(Dictionary<WaterContentID, HashSet<int>> dict, byte[] buffer, int offset) {
        buffer[offset++] = DICT_WATERCONTENTID_INTHASHSET_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<WaterContentID, HashSet<int>> dict, byte[] buffer, int offset) {
        if (buffer[offset++] != DICT_WATERCONTENTID_INTHASHSET_VALUE) { throw new Exception("Expected DICT_WATERCONTENTID_INTHASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'"); }

        int size;
        offset = Decode(out size, buffer, offset);
        // WaterContentID keys use WaterContentIDComparer.instance.
        dict = new Dictionary<WaterContentID, HashSet<int>>(WaterContentIDComparer.instance);

        for (int i = 0; i < size; i++) {
            WaterContentID key;
            offset = Decode(out key, buffer, offset);
            HashSet<int> value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }

        return offset;
    }

    //
    // < Dict Encoding Methods
    //
    
    public static int EncodeEntityIntDict(Dictionary<Entity, int> dict, byte[] buffer, int offset) {
        // The tag must be kept unique among the tags in this encoder, or a reader could
        // accept the wrong layout.
        buffer[offset++] = DICT_ENTITY_INT_VALUE;
        // The count comes right after the tag, as in every other encoder in this file, so a reader
        // can size the loop before it reads any keys.
        offset = Encode(dict.Count, buffer, offset);

        foreach (var kvp in dict) {
            // The key is an entity written through EncodeEntity, and its int value follows it
            // directly.
            offset = EncodeEntity(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }
}
