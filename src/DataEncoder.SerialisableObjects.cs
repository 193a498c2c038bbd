/*
 * Static Encode/Decode pairs on this partial class write collections and objects into a byte
 * buffer and read them back. Each encoder writes a one-byte tag, then a count or a null marker,
 * then the elements, using other Encode overloads or the element's own Serialise. Each returns the
 * offset just past what it wrote, so callers chain calls by passing the returned offset into the
 * next one. Each decoder checks the tag, throws if it does not match, and rebuilds the value in
 * the same field order, so reads must follow the order of the writes exactly. Entities are stored
 * as uids and come back as plain ints. Storage blocks and floor tile layers are stored through
 * their refs and come back as ref objects. IExtSerialisable values carry a type-id byte that
 * SerialiseFactory turns into a concrete instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public partial class DataEncoder
{
    /// <summary>
    /// Reads a dictionary from ItemID to int sets: tag, count, then each key and set through the
    /// matching Decode overloads. The rebuilt dictionary uses ItemIDComparer, so key equality
    /// follows that comparer rather than the default one.
    /// </summary>
    public static int Decode(out Dictionary<ItemID, HashSet<int>> dict, byte[] buffer, int offset)
    {
        // The tag byte is read and the offset advanced in one step, so the message reports offset
        // - 1, the position of the byte that failed. Example: reading at offset 40 where byte 40
        // is wrong names position 40 and shows that byte.
        if (buffer[offset++] != DICT_ITEMID_HASHINT_VALUE) throw new Exception("Expected DICT_ITEMID_HASHINT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        // The count is read through the int overload, so it takes however many bytes that overload
        // writes. The loop below consumes exactly that many key/value pairs.
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ItemID, HashSet<int>>(ItemIDComparer.instance);
        for (int i = 0; i < size; ++i)
        {
            ItemID key;
            offset = Decode(out key, buffer, offset);

            HashSet<int> value;
            offset = Decode(out value, buffer, offset);

            // Dictionary.Add throws on a duplicate key, so a buffer holding the same key twice
            // fails here instead of overwriting the earlier entry.
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes each BuildingID key and its set of ISerialisable objects one after the other, in the
    /// dictionary's enumeration order. Decode&lt;T&gt; for the same dictionary type reads this
    /// layout back.
    /// </summary>
    public static int Encode<T>(Dictionary<BuildingID, HashSet<T>> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        // The tag goes first so the decoder can confirm it is positioned at this kind of
        // dictionary before it reads the count.
        buffer[offset++] = DICT_BUILDINGID_HASHOBJ_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<BuildingID, HashSet<T>> pair in dict)
        {
            offset = Encode(pair.Key, buffer, offset);
            offset = Encode(pair.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// T needs a parameterless constructor because the set decoder creates each element with new
    /// T() and then fills it by calling Deserialise.
    /// </summary>
    public static int Decode<T>(out Dictionary<BuildingID, HashSet<T>> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_BUILDINGID_HASHOBJ_VALUE) throw new Exception("Expected DICT_BUILDINGID_HASHOBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        // BuildingIDComparer decides key equality for the rebuilt dictionary, and with it which
        // keys Add treats as duplicates.
        dict = new Dictionary<BuildingID, HashSet<T>>(BuildingIDComparer.instance);
        for (int i = 0; i < size; ++i)
        {
            BuildingID key;
            offset = Decode(out key, buffer, offset);

            HashSet<T> value;
            offset = Decode(out value, buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes Item.Category keys with int-set values in the same tag, count, pairs layout as the
    /// other dictionary encoders, under its own tag byte.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, HashSet<int>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ITEMCATEGORY_HASHINT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Item.Category, HashSet<int>> pair in dict)
        {
            offset = Encode(pair.Key, buffer, offset);
            offset = Encode(pair.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reverses the Item.Category encoder above. It uses ItemCategoryComparer so lookups on the
    /// result follow that comparer.
    /// </summary>
    public static int Decode(out Dictionary<Item.Category, HashSet<int>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ITEMCATEGORY_HASHINT_VALUE) throw new Exception("Expected DICT_ITEMCATEGORY_HASHINT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<Item.Category, HashSet<int>>(ItemCategoryComparer.instance);
        for (int i = 0; i < size; ++i)
        {
            Item.Category key;
            offset = Decode(out key, buffer, offset);

            HashSet<int> value;
            offset = Decode(out value, buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Serialises storage blocks and floor tile layers through their refs, not the objects
    /// themselves. Each ref writes its own bytes with no tag before it. The decoder therefore
    /// returns StorageBlockRef/FloorTileLayerRef pairs, which the caller has to resolve back to
    /// objects.
    /// </summary>
    public static int Encode(Dictionary<StorageBlock, FloorTileLayer> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_STORAGE_BLOCK_FLOOR_TILE_LAYER_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<StorageBlock, FloorTileLayer> pair in dict)
        {
            // Key and value refs are written back to back, so the decoder must read a
            // StorageBlockRef and then a FloorTileLayerRef for each pair, in that order.
            offset = pair.Key.GetRef().Serialise(buffer, offset);
            offset = pair.Value.GetRef().Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the ref pairs written by the StorageBlock/FloorTileLayer encoder. Each key and value
    /// is a fresh ref object that fills itself through Deserialise.
    /// </summary>
    public static int Decode(out Dictionary<StorageBlockRef, FloorTileLayerRef> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_STORAGE_BLOCK_FLOOR_TILE_LAYER_VALUE) throw new Exception("Expected DICT_STORAGE_BLOCK_FLOOR_TILE_LAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        // No comparer is passed, so key equality is whatever StorageBlockRef itself defines.
        dict = new Dictionary<StorageBlockRef, FloorTileLayerRef>();
        for (int i = 0; i < size; ++i)
        {
            StorageBlockRef key  = new StorageBlockRef();
            offset = key.Deserialise(buffer, offset);

            FloorTileLayerRef value   = new FloorTileLayerRef();
            offset = value.Deserialise(buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Uses the same layout as the storage-block map, except that each FloorIntVector2 key
    /// serialises itself directly instead of going through a ref. It has distinct method names
    /// because its decoder returns FloorTileLayerRef values rather than layers.
    /// </summary>
    public static int EncodeCoordLayerDict(Dictionary<FloorIntVector2, FloorTileLayer> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_FLOORINTVECTOR2_FLOOR_TILE_LAYER_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorIntVector2, FloorTileLayer> pair in dict)
        {
            // The key is written without the FLOORINTVECTOR_VALUE tag that Encode(FloorIntVector2)
            // adds, so DecodeCoordLayerDict must call key.Deserialise directly and not the tagged
            // Decode overload.
            offset = pair.Key.Serialise(buffer, offset);
            offset = pair.Value.GetRef().Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the coordinate-to-layer map. Keys are rebuilt as FloorIntVector2 values and values as
    /// unresolved FloorTileLayerRef objects.
    /// </summary>
    public static int DecodeCoordLayerDict(out Dictionary<FloorIntVector2, FloorTileLayerRef> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLOORINTVECTOR2_FLOOR_TILE_LAYER_VALUE) throw new Exception("Expected DICT_FLOORINTVECTOR2_FLOOR_TILE_LAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<FloorIntVector2, FloorTileLayerRef>();
        for (int i = 0; i < size; ++i)
        {
            FloorIntVector2 key = new FloorIntVector2();
            offset = key.Deserialise(buffer, offset);

            FloorTileLayerRef value = new FloorTileLayerRef();
            offset = value.Deserialise(buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Each storage block is written as its ref, followed by its list of floor tile layers written
    /// by the list overload of Encode.
    /// </summary>
    public static int Encode(Dictionary<StorageBlock, List<FloorTileLayer>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_STORAGE_BLOCK_FLOOR_TILE_LAYERS_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<StorageBlock, List<FloorTileLayer>> pair in dict)
        {
            offset = pair.Key.GetRef().Serialise(buffer, offset);
            // The list goes through the list overload of Encode, so it carries its own tag and
            // count after the key's ref bytes.
            offset = Encode(pair.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Decodes the block-to-layer-list map into refs. For each pair it reads a StorageBlockRef
    /// directly and then the tagged list of FloorTileLayerRef through Decode.
    /// </summary>
    public static int Decode(out Dictionary<StorageBlockRef, List<FloorTileLayerRef>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_STORAGE_BLOCK_FLOOR_TILE_LAYERS_VALUE) throw new Exception("Expected DICT_STORAGE_BLOCK_FLOOR_TILE_LAYERS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<StorageBlockRef, List<FloorTileLayerRef>>();
        for (int i = 0; i < size; ++i)
        {
            StorageBlockRef key = new StorageBlockRef();
            offset = key.Deserialise(buffer, offset);

            List<FloorTileLayerRef> value = new List<FloorTileLayerRef>();
            offset = Decode(out value, buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes LIST_VALUE, the count, then each element's own Serialise output. Elements carry no
    /// type id, so every element must be read back as the same T.
    /// </summary>
    public static int EncodeList<T>(List<T> objects, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = LIST_VALUE;
        int count = objects.Count;
        offset = Encode(count, buffer, offset);
        for (int i = 0; i < count; i++)
        {
            offset = objects[i].Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Creates every element with new T() and then calls Deserialise on it, so subclasses of T are
    /// not preserved. An empty list is written as just the tag and a zero count.
    /// </summary>
    public static int DecodeList<T>(out List<T> objects, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != LIST_VALUE) throw new Exception("Expected LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int count;
        offset = Decode(out count, buffer, offset);
        objects = new List<T>();
        for (int i = 0; i < count; i++)
        {
            // A fresh instance per element stops one decoded object from being shared between list
            // slots.
            T obj = new T();
            offset = obj.Deserialise(buffer, offset);
            objects.Add(obj);
        }
        return offset;
    }
    /// <summary>
    /// Unlike EncodeList, this writes a marker byte after the tag: 1 when the list exists, 255 when
    /// it is null. A null list is therefore the tag plus one marker.
    /// </summary>
    public static int EncodeNullableList<T>(List<T> objects, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = LIST_VALUE;
        if (objects != null)
        {
            // The marker is written through Encode(byte), and the decoder reads it back with the
            // byte overload of Decode, so both sides agree on its width.
            offset = Encode((byte)1, buffer, offset);
            int count = objects.Count;
            offset = Encode(count, buffer, offset);

            for (int i = 0; i < count; i++)
            {
                offset = objects[i].Serialise(buffer, offset);
            }
        }
        else
        {
            // A null list writes no count, so the decoder must check the marker before it tries to
            // read one.
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Any marker other than 255 counts as present, and objects stays null when the marker is 255.
    /// Example: tag, 255 leaves objects null. Tag, 1, count 2 yields a two-element list.
    /// </summary>
    public static int DecodeNullableList<T>(out List<T> objects, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != LIST_VALUE) throw new Exception("Expected LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        objects = null;
        byte nullCheck;
        offset = Decode(out nullCheck, buffer, offset);
        // Any marker other than 255 is treated as present, so only the exact value 255 means the
        // list was null.
        if (nullCheck != 255)
        {
            int count; 
            offset = Decode(out count, buffer, offset);
            objects = new List<T>();
            for (int i = 0; i < count; i++)
            {
                T obj = new T();
                offset = obj.Deserialise(buffer, offset);
                objects.Add(obj);
            }
        }
        return offset;
    }
    /// <summary>
    /// Writes a set in enumeration order, behind HASHSET_VALUE and the count. The order of a
    /// HashSet is not guaranteed, so two equal sets can produce different bytes.
    /// </summary>
    public static int Encode<T>(HashSet<T> objects, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = HASHSET_VALUE;
        offset = Encode(objects.Count, buffer, offset);
        // Iterating as ISerialisable calls each element's own Serialise, with no type id written
        // first.
        foreach (ISerialisable obj in objects)
        {
            offset = obj.Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Elements are added to a HashSet with the default comparer. If two decoded elements compare
    /// equal, Add drops the second, and the set ends up smaller than the stored count.
    /// </summary>
    public static int Decode<T>(out HashSet<T> objects, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != HASHSET_VALUE) throw new Exception("Expected HASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int count = 0;
        offset = Decode(out count, buffer, offset);
        // This must be a new set on every call because the out parameter has to be assigned before
        // the loop adds to it.
        objects = new HashSet<T>();
        for (int i = 0; i < count; i++)
        {
            T obj = new T();
            offset = obj.Deserialise(buffer, offset);
            objects.Add(obj);
        }
        return offset;
    }
    /// <summary>
    /// Same layout as Encode for HashSet, with a 1/255 presence marker inserted after the tag so
    /// that a null set round-trips as null.
    /// </summary>
    public static int EncodeNullable<T>(HashSet<T> objects, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = HASHSET_VALUE;
        if (objects != null)
        {
            offset = Encode((byte)1, buffer, offset);
            offset = Encode(objects.Count, buffer, offset);
            foreach (ISerialisable obj in objects)
            {
                offset = obj.Serialise(buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// When the marker is 255 the set comes back null and no count is read. Any other marker value
    /// reads the count and then the elements.
    /// </summary>
    public static int DecodeNullable<T>(out HashSet<T> objects, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != HASHSET_VALUE) throw new Exception("Expected HASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullCheck = 0;
        offset = Decode(out nullCheck, buffer, offset);
        if (nullCheck != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);
            objects = new HashSet<T>();
            for (int i = 0; i < count; i++)
            {
                T obj = new T();
                offset = obj.Deserialise(buffer, offset);
                objects.Add(obj);
            }
        }
        else
        {
            objects = null;
        }
        return offset;
    }

    /// <summary>
    /// Stores entities by uid only. Each entity is written as its uid, or as -1 when a slot holds
    /// null, so the decoder can only return raw ids and the caller has to resolve them.
    /// </summary>
    public static int EncodeNullableEntities<T>(HashSet<T> hash, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = HASHSET_VALUE;
        if (hash != null)
        {
            offset = Encode((byte)1, buffer, offset);
            offset = Encode(hash.Count, buffer, offset);
            foreach (T entity in hash)
            {
                // A null entry is written as -1, so the decoded id array can contain -1 values,
                // and the caller has to skip or treat them as missing.
                offset = Encode((entity != null) ? entity.uid : -1, buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }

    /// <summary>
    /// Returns an int array, not a set, in the order the ids were written. A null set on the encode
    /// side comes back as a null array, not an empty one.
    /// </summary>
    public static int DecodeNullableEntities(out int[] ids, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_VALUE) throw new Exception("Expected HASHSET_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullCheck = 0;
        offset = Decode(out nullCheck, buffer, offset);
        if (nullCheck != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);
            // The array is sized from the stored count before any reads, so every slot is filled
            // by the loop below.
            ids = new int[count];
            for (int i = 0; i < count; i++)
            {
                int id;
                offset = Decode(out id, buffer, offset);
                ids[i] = id;
            }
        }
        else
        {
            ids = null;
        }
        return offset;
    }

    /// <summary>
    /// Same as EncodeNullableEntities but for lists, under NULLABLE_LIST_ENTITY_VALUE. List order
    /// is kept and duplicate entities are written once per occurrence.
    /// </summary>
    public static int EncodeNullableEntityList<T>(List<T> list, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = NULLABLE_LIST_ENTITY_VALUE;
        if (list != null)
        {
            offset = Encode((byte)1, buffer, offset);
            offset = Encode(list.Count, buffer, offset);
            foreach (T entity in list)
            {
                offset = Encode((entity != null) ? entity.uid : -1, buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }

    /// <summary>
    /// Mirrors DecodeNullableEntities with the list tag. The returned ids keep list order,
    /// including -1 for null entries.
    /// </summary>
    public static int DecodeNullableEntityList(out int[] ids, byte[] buffer, int offset)
    {
        if (buffer[offset++] != NULLABLE_LIST_ENTITY_VALUE) throw new Exception("Expected NULLABLE_LIST_ENTITY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullCheck = 0;
        offset = Decode(out nullCheck, buffer, offset);
        if (nullCheck != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);
            ids = new int[count];
            for (int i = 0; i < count; i++)
            {
                int id;
                offset = Decode(out id, buffer, offset);
                ids[i] = id;
            }
        }
        else
        {
            ids = null;
        }
        return offset;
    }

    /// <summary>
    /// Writes each element's byteTypeId before its data so that mixed subclasses in one list can be
    /// recreated as the right concrete type on load.
    /// </summary>
    public static int EncodeExtList<T>(List<T> objects, byte[] buffer, int offset) where T : IExtSerialisable
    {
        buffer[offset++] = LIST_EXT_VALUE;
        int count = objects.Count;
        offset = Encode(count, buffer, offset);

        for (int i = 0; i < count; i++)
        {
            T element = objects[i];
            // The type id comes before the element's own bytes, because the decoder needs it to
            // create an instance before it can call Deserialise.
            offset = Encode(element.byteTypeId, buffer, offset);
            offset = element.Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// For each element, reads the type byte, asks SerialiseFactory.Create for an instance of that
    /// type, and lets that instance read its own bytes.
    /// </summary>
    public static int DecodeExtList<T>(out List<T> objects, byte[] buffer, int offset) where T : IExtSerialisable, new()
    {
        if (buffer[offset++] != LIST_EXT_VALUE) throw new Exception("Expected LIST_EXT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int count;
        offset = Decode(out count, buffer, offset);
        objects = new List<T>();
        for (int i = 0; i < count; i++)
        {
            byte typeId;
            offset = Decode(out typeId, buffer, offset);
            // The concrete type comes from the stored byte, not from T, so the result can hold
            // subclasses of T.
            T output = SerialiseFactory.Create<T>(typeId);
            offset = output.Deserialise(buffer, offset);
            objects.Add(output);
        }
        return offset;
    }
    
    /// <summary>
    /// Same decoding as DecodeExtList, except that it logs the offset, T and type id for every
    /// element before reading it. This shows where each element starts in the buffer.
    /// </summary>
    public static int DecodeExtListFix<T>(out List<T> objects, byte[] buffer, int offset) where T : IExtSerialisable, new()
    {
        if (buffer[offset++] != LIST_EXT_VALUE) throw new Exception("Expected LIST_EXT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int count;
        offset = Decode(out count, buffer, offset);
        objects = new List<T>();
        for (int i = 0; i < count; i++)
        {
            byte typeId;
            offset = Decode(out typeId, buffer, offset);
            T output = SerialiseFactory.Create<T>(typeId);
            // The offset is logged after the type byte has been read, so it points at the start of
            // the element's own data.
            Debug.LogFormat("offset: {0}, T: {1}, typeId: {2}", offset, typeof(T), typeId);
            offset = output.Deserialise(buffer, offset);
            objects.Add(output);
        }
        return offset;
    }
    /// <summary>
    /// Same as DecodeExtList, except that a stored type id of 200 is created as type id 100. All
    /// other ids pass through unchanged.
    /// </summary>
    public static int DecodeExtListFlora<T>(out List<T> objects, byte[] buffer, int offset) where T : IExtSerialisable, new()
    {
        if (buffer[offset++] != LIST_EXT_VALUE) throw new Exception("Expected LIST_EXT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int count = 0;
        offset = Decode(out count, buffer, offset);
        objects = new List<T>();
        for (int i = 0; i < count; i++)
        {
            byte typeId = 0;
            offset = Decode(out typeId, buffer, offset);
            // The remap happens before SerialiseFactory.Create, so an element stored with id 200
            // is built and deserialised as the type registered for 100.
            if (typeId == 200)
                typeId = 100;
            T output = SerialiseFactory.Create<T>(typeId);
            offset = output.Deserialise(buffer, offset);
            objects.Add(output);
        }
        return offset;
    }
    /// <summary>
    /// Copies the queue to a list, in dequeue order, and writes it with EncodeList. That makes two
    /// LIST_VALUE bytes in a row: this one and the one EncodeList writes.
    /// </summary>
    public static int Encode<T>(Queue<T> objects, byte[] buffer, int offset) where T : ISerialisable
    {
        // Decode for Queue expects this extra tag before the tag that EncodeList writes, so the
        // two must stay paired.
        buffer[offset++] = LIST_VALUE;
        offset = EncodeList(new List<T>(objects), buffer, offset);
        return offset;
    }
    /// <summary>
    /// Reads the outer LIST_VALUE, then hands off to DecodeList, which checks the second tag and
    /// reads the count and elements.
    /// </summary>
    public static int Decode<T>(out Queue<T> objects, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != LIST_VALUE) throw new Exception("Expected LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        List<T> output;
        offset = DecodeList(out output, buffer, offset);
        // The Queue constructor enqueues the list in order, so the first element written is the
        // first one dequeued.
        objects = new Queue<T>(output);
        return offset;
    }
    /// <summary>
    /// Writes each byte key, then the value's type id, then the value's own data, under
    /// LIST_EXT_VALUE. That is the same tag as extension lists, so the caller has to know which
    /// layout comes next.
    /// </summary>
    public static int EncodeByteExtDict<T>(Dictionary<byte, T> dict, byte[] buffer, int offset) where T : IExtSerialisable
    {
        buffer[offset++] = LIST_EXT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<byte, T> keyValue in dict)
        {
            // The key uses the byte overload, so the decoder reads it back as a single byte with
            // Decode(out byte).
            offset = Encode(keyValue.Key, buffer, offset);
            offset = Encode(keyValue.Value.byteTypeId, buffer, offset);
            offset = keyValue.Value.Serialise(buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Rebuilds the byte-keyed map. Values are created through SerialiseFactory from their stored
    /// type id, so each entry keeps its concrete type.
    /// </summary>
    public static int DecodeByteExtDict<T>(out Dictionary<byte, T> dict, byte[] buffer, int offset) where T : IExtSerialisable, new()
    {
        if (buffer[offset++] != LIST_EXT_VALUE) throw new Exception("Expected LIST_EXT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<byte, T>();
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            byte typeId = 0;
            offset = Decode(out typeId, buffer, offset);
            T value = SerialiseFactory.Create<T>(typeId);
            offset = value.Deserialise(buffer, offset);

            dict.Add(key, value);
        }
        return offset;
    }

    /// <summary>
    /// Writes a single optional object: INSTANCE_VALUE, then marker 1 and the object's data, or
    /// marker 255 alone when the object is null.
    /// </summary>
    public static int EncodeObj(ISerialisable obj, byte[] buffer, int offset)
    {
        buffer[offset++] = INSTANCE_VALUE;
        if (obj != null)
        {
            offset = Encode((byte)1, buffer, offset);
            offset = obj.Serialise(buffer, offset);
        }
        else
        {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads an object written by EncodeObj. On marker 255 it returns default(T), which is null for
    /// reference types. Otherwise it creates a new T and fills it.
    /// </summary>
    public static int DecodeObj<T>(out T obj, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != INSTANCE_VALUE) throw new Exception("Expected INSTANCE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullVal = 0;
        offset = Decode(out nullVal, buffer, offset);
        if (nullVal != 255)
        {
            obj = new T();
            offset = obj.Deserialise(buffer, offset);
        }
        else
        {
            // default(T) is used because T may be a value type, where null cannot be assigned.
            obj = default(T);
        }
        return offset;
    }

    /// <summary>
    /// Writes the ENTITY_VALUE tag and the entity's uid, or -1 for null. No presence marker is
    /// used, so -1 is the only sign of a missing entity.
    /// </summary>
    public static int EncodeEntity(Entity entity, byte[] buffer, int offset)
    {
        buffer[offset++] = ENTITY_VALUE;
        if (entity != null)
        {
            offset = Encode(entity.uid, buffer, offset);
        }
        else
        {
            offset = Encode(-1, buffer, offset);
        }
        return offset;
    }

    /// <summary>
    /// Returns the stored uid without looking it up. The caller resolves it, and must treat -1 as
    /// no entity.
    /// </summary>
    public static int DecodeEntity(out int uid, byte[] buffer, int offset)
    {
        if (buffer[offset++] != ENTITY_VALUE) throw new Exception("Expected ENTITY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        offset = Decode(out uid, buffer, offset);
        return offset;
    }

    /// <summary>
    /// The tagged form of a FloorIntVector2, for standalone values. Coordinate dictionary keys are
    /// written without this tag.
    /// </summary>
    public static int Encode(FloorIntVector2 obj, byte[] buffer, int offset)
    {
        buffer[offset++] = FLOORINTVECTOR_VALUE;
        offset = obj.Serialise(buffer, offset);
        return offset;
    }
    public static int Decode(out FloorIntVector2 obj, byte[] buffer, int offset)
    {
        if (buffer[offset++] != FLOORINTVECTOR_VALUE) throw new Exception("Expected FLOORINTVECTOR_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        obj = new FloorIntVector2();
        offset = obj.Deserialise(buffer, offset);
        return offset;
    }

    /// <summary>
    /// Writes EXT_INSTANCE_VALUE and then the object's byteTypeId, which doubles as the presence
    /// marker. A null object writes 255 in its place, so 255 must never be used as a real type id.
    /// </summary>
    public static int Encode(IExtSerialisable obj, byte[] buffer, int offset)
    {
        buffer[offset++] = EXT_INSTANCE_VALUE;
        if (obj != null)
        {
            // No separate presence marker is written. The type id byte takes that role, which
            // saves one byte per value compared with EncodeObj.
            offset = Encode(obj.byteTypeId, buffer, offset);
            offset = obj.Serialise(buffer, offset);
        }
        else
        {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the type-id-or-null byte. 255 gives default(T). Any other value is passed to
    /// SerialiseFactory.Create to build the concrete type before it deserialises.
    /// </summary>
    public static int Decode<T>(out T obj, byte[] buffer, int offset) where T : IExtSerialisable
    {
        if (buffer[offset++] != EXT_INSTANCE_VALUE) throw new Exception("Expected EXT_INSTANCE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullVal = 0;
        offset = Decode(out nullVal, buffer, offset);
        if (nullVal != 255)
        {
            // The byte read as nullVal is the stored byteTypeId, so it selects the concrete type
            // here.
            obj = SerialiseFactory.Create<T>(nullVal);
            offset = obj.Deserialise(buffer, offset);
        }
        else
        {
            obj = default(T);
        }
        return offset;
    }

    /// <summary>
    /// Writes an optional floor tile layer through its ref, with the same INSTANCE_VALUE and 1/255
    /// marker layout that EncodeObj uses.
    /// </summary>
    public static int EncodeFloorTileLayer(FloorTileLayer layer, byte[] buffer, int offset) {
        buffer[offset++] = INSTANCE_VALUE;
        if (layer != null) {
            offset = Encode((byte)1, buffer, offset);
            offset = layer.GetRef().Serialise(buffer, offset);
        } else {
            offset = Encode((byte)255, buffer, offset);
        }
        return offset;
    }

    /// <summary>
    /// Returns an unresolved FloorTileLayerRef, or null when the marker is 255. The caller has to
    /// turn the ref back into a layer.
    /// </summary>
    public static int DecodeFloorTileLayer(out FloorTileLayerRef layerRef, byte[] buffer, int offset) {
        if (buffer[offset++] != INSTANCE_VALUE) throw new Exception("Expected INSTANCE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        byte nullVal = 0;
        offset = Decode(out nullVal, buffer, offset);
        if (nullVal != 255) {
            layerRef = new FloorTileLayerRef();
            offset = layerRef.Deserialise(buffer, offset);
        } else {
            layerRef = null;
        }
        return offset;
    }

    /// <summary>
    /// Each ItemID key is cast to byte, so only ids that fit in 0–255 survive the round trip.
    /// Example: key 3 with value 7 is written as the tag, count 1, byte 3, then 7 through
    /// Encode(int).
    /// </summary>
    public static int Encode(Dictionary<ItemID, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemID, int> pair in dict)
        {
            // The key is written as a single byte through the byte overload, which keeps every
            // entry's key to one byte.
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = Encode(pair.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads each key as a byte and casts it back to ItemID, the reverse of the cast in the
    /// encoder.
    /// </summary>
    public static int Decode(out Dictionary<ItemID, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE) throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<ItemID, int>(ItemIDComparer.instance);
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            int value;
            offset = Decode(out value, buffer, offset);

            // Add goes through ItemIDComparer, so two bytes that cast to equal ItemIDs make Add
            // throw.
            dict.Add((ItemID)key, value);
        }
        return offset;
    }

    /// <summary>
    /// Writes WaterAmountType keys as bytes and each value through EncodeObj, so a null value is
    /// kept. This and the other setting dictionaries below reuse the DICT_ITEMID_INT_VALUE tag.
    /// </summary>
    public static int Encode<T>(Dictionary<MapGenerationSettings.WaterAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        // Because the tag is shared with the ItemID/int map, it does not tell the decoder which
        // dictionary follows, so the caller must call the matching Decode overload.
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<MapGenerationSettings.WaterAmountType, T> pair in dict)
        {
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = EncodeObj(pair.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the WaterAmountType map. Values come from DecodeObj, so an entry stored as null comes
    /// back as default(T).
    /// </summary>
    public static int Decode<T>(out Dictionary<MapGenerationSettings.WaterAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE) throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<MapGenerationSettings.WaterAmountType, T>();
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            T value;
            offset = DecodeObj(out value, buffer, offset);

            dict.Add((MapGenerationSettings.WaterAmountType)key, value);
        }
        return offset;
    }

    /// <summary>
    /// Same layout as the WaterAmountType encoder, with RunestoneAmountType keys cast to byte.
    /// </summary>
    public static int Encode<T>(Dictionary<MapGenerationSettings.RunestoneAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<MapGenerationSettings.RunestoneAmountType, T> pair in dict)
        {
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = EncodeObj(pair.Value, buffer, offset);
        }
        return offset;
    }
    public static int Decode<T>(out Dictionary<MapGenerationSettings.RunestoneAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE) throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<MapGenerationSettings.RunestoneAmountType, T>();
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            T value;
            offset = DecodeObj(out value, buffer, offset);

            dict.Add((MapGenerationSettings.RunestoneAmountType)key, value);
        }
        return offset;
    }

    /// <summary>
    /// Same byte-key, EncodeObj-value layout, with CoastalRocksAmountType keys.
    /// </summary>
    public static int Encode<T>(Dictionary<MapGenerationSettings.CoastalRocksAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<MapGenerationSettings.CoastalRocksAmountType, T> pair in dict)
        {
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = EncodeObj(pair.Value, buffer, offset);
        }
        return offset;
    }
    public static int Decode<T>(out Dictionary<MapGenerationSettings.CoastalRocksAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE) throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        dict = new Dictionary<MapGenerationSettings.CoastalRocksAmountType, T>();
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            T value;
            offset = DecodeObj(out value, buffer, offset);

            dict.Add((MapGenerationSettings.CoastalRocksAmountType)key, value);
        }
        return offset;
    }

    /// <summary>
    /// NaturalResourceID keys are cast to byte, so their values must fit in 0–255 to decode
    /// unchanged.
    /// </summary>
    public static int Encode<T>(Dictionary<NaturalResourceID, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<NaturalResourceID, T> pair in dict)
        {
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = EncodeObj(pair.Value, buffer, offset);
        }
        return offset;
    }
    public static int Decode<T>(out Dictionary<NaturalResourceID, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE) throw new Exception("Expected DICT_ITEMID_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        int size = 0;
        offset = Decode(out size, buffer, offset);
        // NaturalResourceIDComparer defines key equality here, while the amount-type dictionaries
        // above use the default comparer.
        dict = new Dictionary<NaturalResourceID, T>(NaturalResourceIDComparer.instance);
        for (int i = 0; i < size; ++i)
        {
            byte key;
            offset = Decode(out key, buffer, offset);

            T value;
            offset = DecodeObj(out value, buffer, offset);

            dict.Add((NaturalResourceID)key, value);
        }
        return offset;
    }

    /// <summary>
    /// Writes FishAmountType keys as bytes, with values through EncodeObj, under the shared
    /// DICT_ITEMID_INT_VALUE tag, in the same layout as the other amount-type maps.
    /// </summary>
    public static int Encode<T>(Dictionary<MapGenerationSettings.FishAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ITEMID_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<MapGenerationSettings.FishAmountType, T> pair in dict)
        {
            offset = Encode((byte)pair.Key, buffer, offset);
            offset = EncodeObj(pair.Value, buffer, offset);
        }
        return offset;
    }
}
