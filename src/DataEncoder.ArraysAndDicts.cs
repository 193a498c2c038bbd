/*
 * Serialises hash sets, arrays and dictionaries into a caller-supplied byte buffer and reads them
 * back, as one part of the partial DataEncoder class. Every Encode writes a one-byte type tag,
 * then an element count, then each element through the scalar Encode overloads, and returns the
 * offset just past what it wrote. Every Decode reads and checks that tag, throws if it differs,
 * and rebuilds the collection from the count, returning the advanced offset. Calls therefore
 * chain: each call's returned offset is the next call's input, and a reader must call the decoders
 * in the same order the writer called the encoders. Entity and player dictionaries are not rebuilt
 * as objects: they come back keyed or valued by uid, gameId or FloorTileLayerRef, for the caller
 * to resolve.
 */
using System.Collections.Generic;

public partial class DataEncoder
{
    /// <summary>
    /// Reads a UnitID set written as tag, count, then elements. The returned offset points just
    /// past the last element, ready for the next decode.
    /// </summary>
    public static int Decode(out HashSet<UnitID> arr, byte[] buffer, int offset)
    {
        // The post-increment consumes the tag byte, so the error message reports offset - 1 as the
        // position of the bad byte.
        if (buffer[offset++] != HASHSET_UNITID_VALUE)
        {
            throw new System.Exception("Expected HASHSET_UNITID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        // The count is not passed to CheckArrayLength here. A negative count skips the loop and
        // yields an empty set.
        offset = Decode(out len, buffer, offset);
        // The decoded set is built with UnitIDComparer.instance, so membership tests on the result
        // use that comparer rather than the default equality.
        arr = new HashSet<UnitID>(UnitIDComparer.instance);
        for (int i = 0; i < len; i++)
        {
            UnitID element;
            offset = Decode(out element, buffer, offset);
            // HashSet.Add returns false and keeps one copy when an element repeats, so a stream
            // holding duplicates still decodes without an error.
            arr.Add(element);
        }
        return offset;
    }
    /// <summary>
    /// The layout is tag, Count, then each category in the set's enumeration order. The decoder
    /// does not depend on that order because it rebuilds a set.
    /// </summary>
    public static int Encode(HashSet<Item.Category> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_ITEMCATEGORY_VALUE;
        // The count has to come before the elements, because the decoder reads it first to know
        // how many elements to consume.
        offset = Encode(arr.Count, buffer, offset);
        foreach (var element in arr)
        {
            offset = Encode(element, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Mirrors the category encoder and builds the set with ItemCategoryComparer.instance.
    /// </summary>
    public static int Decode(out HashSet<Item.Category> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_ITEMCATEGORY_VALUE)
        {
            throw new System.Exception("Expected HASHSET_ITEMCATEGORY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        arr = new HashSet<Item.Category>(ItemCategoryComparer.instance);
        for (int i = 0; i < len; i++)
        {
            Item.Category element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }
        return offset;
    }
    public static int Encode(HashSet<AchievementID> arr, byte[] buffer, int offset)
    {
        // This set is written under the HASHSET_ACHIEVEMENTID_VALUE tag, and its decoder checks that same tag.
        // Both sides must change together.
        buffer[offset++] = HASHSET_ACHIEVEMENTID_VALUE;
        offset = Encode(arr.Count, buffer, offset);
        foreach (var element in arr)
        {
            offset = Encode(element, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads back what the AchievementID encoder above writes and builds the set with
    /// AchievementIDComparer.instance.
    /// </summary>
    public static int Decode(out HashSet<AchievementID> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_ACHIEVEMENTID_VALUE)
        {
            throw new System.Exception("Expected HASHSET_TECHID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        arr = new HashSet<AchievementID>(AchievementIDComparer.instance);
        for (int i = 0; i < len; i++)
        {
            AchievementID element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }
        return offset;
    }
    /// <summary>
    /// Same tag-count-elements layout as the other set encoders, under HASHSET_TECHID_VALUE.
    /// </summary>
    public static int Encode(HashSet<TechID> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_TECHID_VALUE;
        offset = Encode(arr.Count, buffer, offset);
        foreach (var element in arr)
        {
            offset = Encode(element, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the TechID set and builds it with TechIDComparer.instance.
    /// </summary>
    public static int Decode(out HashSet<TechID> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_TECHID_VALUE)
        {
            throw new System.Exception("Expected HASHSET_TECHID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        arr = new HashSet<TechID>(TechIDComparer.instance);
        for (int i = 0; i < len; i++)
        {
            TechID element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }
        return offset;
    }
    /// <summary>
    /// Writes AdviceType sets. Each element goes through the AdviceType overload of Encode, and the
    /// matching decoder reads it back with the AdviceType overload of Decode.
    /// </summary>
    public static int Encode(HashSet<AdviceType> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_ADVICETYPE_VALUE;
        offset = Encode(arr.Count, buffer, offset);
        foreach (AdviceType element in arr)
        {
            offset = Encode(element, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Builds the decoded set with AdviceTypeComparer.instance.
    /// </summary>
    public static int Decode(out HashSet<AdviceType> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_ADVICETYPE_VALUE)
        {
            throw new System.Exception("Expected HASHSET_ADVICETYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        arr = new HashSet<AdviceType>(AdviceTypeComparer.instance);
        for (int i = 0; i < len; i++)
        {
            AdviceType element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }
        return offset;
    }
    /// <summary>
    /// Writes FloorTileLayer.OccupierType sets under their own tag.
    /// </summary>
    public static int Encode(HashSet<FloorTileLayer.OccupierType> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_OCCUPIERTYPE_VALUE;
        offset = Encode(arr.Count, buffer, offset);
        foreach (FloorTileLayer.OccupierType element in arr)
        {
            offset = Encode(element, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Builds the decoded set with FloorTileLayerOccupierTypeComparer.instance.
    /// </summary>
    public static int Decode(out HashSet<FloorTileLayer.OccupierType> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_OCCUPIERTYPE_VALUE)
        {
            throw new System.Exception("Expected HASHSET_OCCUPIERTYPE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        arr = new HashSet<FloorTileLayer.OccupierType>(FloorTileLayerOccupierTypeComparer.instance);
        for (int i = 0; i < len; i++)
        {
            FloorTileLayer.OccupierType element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }
        return offset;
    }

    /// <summary>
    /// Writes a mixed array by dispatching on each element's runtime type. The decoder later
    /// dispatches on each element's leading tag, so every scalar encoder used here has to start its
    /// output with the tag that the object-array decoder tests for.
    /// </summary>
    public static int Encode(object[] arr, byte[] buffer, int offset)
    {
        buffer[offset++] = ARRAY_VALUE;
        offset = Encode(arr.Length, buffer, offset);

        for (int i = 0; i < arr.Length; i++)
        {
            // GetType is called on every element, so a null element throws NullReferenceException
            // before anything is written for it.
            System.Type t = arr[i].GetType();
            // A boxed enum reports the enum type from GetType, never typeof(int), so enums need
            // this branch ahead of the plain int test. For example, a byte-backed enum of value 5
            // goes to EncodeEnum as the byte 5.
            if (t.IsEnum)
            {
                // Unboxing with (byte) only works when the enum's underlying type is byte, so other
                // enums are unboxed as int. An enum backed by any other type throws
                // InvalidCastException here.
                if (System.Enum.GetUnderlyingType(t) == typeof(byte))
                {
                    offset = EncodeEnum((byte)arr[i], buffer, offset);
                }
                else
                {
                    offset = EncodeEnum((int)arr[i], buffer, offset);
                }
            }
            else if (t.IsArray)
            {
                // Any array element, such as an int[], becomes an ARRAY_VALUE block. Array.Copy
                // boxes each item into an object[], and the encoder then recurses. An int[] { 1, 2
                // } is written as a two-element object array and decodes as object[], not as
                // int[].
                System.Array nestedArray = (System.Array)arr[i];
                object[] values = new object[nestedArray.Length];
                System.Array.Copy(nestedArray, values, nestedArray.Length);
                offset = Encode(values, buffer, offset);
            }
            else if (t == typeof(float))
            {
                offset = Encode((float)arr[i], buffer, offset);
            }
            else if (t == typeof(int))
            {
                offset = Encode((int)arr[i], buffer, offset);
            }
            else if (t == typeof(bool))
            {
                offset = Encode((bool)arr[i], buffer, offset);
            }
            else if (t == typeof(double))
            {
                offset = Encode((double)arr[i], buffer, offset);
            }
            else if (t == typeof(string))
            {
                offset = Encode((string)arr[i], buffer, offset);
            }
            else if (t == typeof(UnityEngine.Vector3))
            {
                offset = Encode((UnityEngine.Vector3)arr[i], buffer, offset);
            }
            else if (t == typeof(UnityEngine.Color))
            {
                offset = Encode((UnityEngine.Color)arr[i], buffer, offset);
            }
            else
            {
                // When this throws, the tag, the count and any earlier elements have already been
                // written, so the buffer holds a partial array.
                throw new System.Exception("Unable to encode: " + t);
            }
        }
        return offset;
    }
    /// <summary>
    /// Rebuilds a mixed array. Each element comes back as its boxed primitive, string, Vector3,
    /// Color or nested object[].
    /// </summary>
    public static int Decode(out object[] arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != ARRAY_VALUE)
        {
            throw new System.Exception("Expected ARRAY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        // The length is checked before the allocation, so a corrupt count cannot request an array
        // larger than the bytes left in the buffer.
        CheckArrayLength(len, buffer, offset);
        arr = new object[len];
        for (int i = 0; i < len; i++)
        {
            // The tag is only peeked here and offset is not advanced, because each branch's
            // decoder reads and checks the same tag byte again.
            byte valueType = buffer[offset];
            if (valueType == ENUM_VALUE)
            {
                byte value;
                offset = DecodeEnum(out value, buffer, offset);
                // Enums come back as their raw byte or int value. The original enum type is not
                // stored, so the caller must cast the value back.
                arr[i] = value;
            }
            else if (valueType == ENUM_INT_VALUE)
            {
                int value;
                offset = DecodeEnum(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == ARRAY_VALUE)
            {
                object[] values;
                // Nested arrays recurse through this same method, so arbitrarily deep nesting
                // decodes as object[] inside object[].
                offset = Decode(out values, buffer, offset);
                arr[i] = values;
            }
            else if (valueType == FLOAT_VALUE)
            {
                float value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == INT_VALUE)
            {
                int value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == BOOL_VALUE)
            {
                bool value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == DOUBLE_VALUE)
            {
                double value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == STRING_VALUE)
            {
                string value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == VECTOR_VALUE)
            {
                UnityEngine.Vector3 value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else if (valueType == COLOR_VALUE)
            {
                UnityEngine.Color value;
                offset = Decode(out value, buffer, offset);
                arr[i] = value;
            }
            else
            {
                // An unknown tag stops decoding, because without its size the decoder cannot skip
                // the element and read the next one.
                throw new System.Exception("Unable to decode: " + valueType);
            }
        }
        return offset;
    }

    /// <summary>
    /// Writes a non-null int array as tag, length, then each value. A null argument throws at
    /// ints.Length, after the tag has been written.
    /// </summary>
    public static int Encode(int[] ints, byte[] buffer, int offset)
    {
        buffer[offset++] = ARRAY_INT_VALUE;
        offset = Encode(ints.Length, buffer, offset);
        for (int i = 0; i < ints.Length; i++)
        {
            offset = Encode(ints[i], buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the int array written by the encoder above. The element values themselves are not
    /// range-checked.
    /// </summary>
    public static int Decode(out int[] ints, byte[] buffer, int offset)
    {
        if (buffer[offset++] != ARRAY_INT_VALUE)
        {
            throw new System.Exception("Expected ARRAY_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        // This check bounds only the allocation. Too few bytes for the elements still fail later,
        // inside the element decodes.
        CheckArrayLength(len, buffer, offset);
        ints = new int[len];
        for (int i = 0; i < len; i++)
        {
            int x = 0;
            offset = Decode(out x, buffer, offset);
            ints[i] = x;
        }
        return offset;
    }

    /// <summary>
    /// Differs from the plain int[] encoder by a byte marker after the tag: 255 means null, and 1
    /// means a length and values follow. Both encoders share ARRAY_INT_VALUE, so a reader must know
    /// which of the two was used.
    /// </summary>
    public static int EncodeNullable(int[] ints, byte[] buffer, int offset)
    {
        buffer[offset++] = ARRAY_INT_VALUE;

        if (ints == null)
        {
            // A null array is written as just the tag and the 255 marker, with no length.
            offset = Encode((byte)255, buffer, offset);
        }
        else
        {
            // Writes the 1 marker for a present array. An array { 7 } is written as the tag, 1,
            // length 1, then 7.
            offset = Encode((byte)1, buffer, offset);
            offset = Encode(ints.Length, buffer, offset);
            for (int i = 0; i < ints.Length; i++)
            {
                offset = Encode(ints[i], buffer, offset);
            }
        }
        return offset;
    }
    /// <summary>
    /// Starts from null and fills the array only when the marker is not 255.
    /// </summary>
    public static int DecodeNullable(out int[] ints, byte[] buffer, int offset)
    {
        if (buffer[offset++] != ARRAY_INT_VALUE)
        {
            throw new System.Exception("Expected ARRAY_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        ints = null;
        byte is_null;
        offset = Decode(out is_null, buffer, offset);
        // Any marker other than 255 is read as "present", not only 1.
        if (is_null != 255)
        {
            int len;
            offset = Decode(out len, buffer, offset);
            CheckArrayLength(len, buffer, offset);
            ints = new int[len];
            for (int i = 0; i < len; i++)
            {
                int x = 0;
                offset = Decode(out x, buffer, offset);
                ints[i] = x;
            }
        }
        return offset;
    }
    /// <summary>
    /// Accepts len from 0 up to the number of bytes left after offset. With a 100-byte buffer and
    /// offset 40, lengths 0 to 60 pass and 61 throws. The check allows at most one element per
    /// remaining byte.
    /// </summary>
    private static void CheckArrayLength(int len, byte[] buffer, int offset)
    {
        if (len < 0 || len > buffer.Length - offset)
        {
            throw new System.Exception("Invalid array length " + len + " at " + offset);
        }
    }
    /// <summary>
    /// Writes a float array as tag, length, then each value through the float overload. The
    /// parameter keeps the name ints.
    /// </summary>
    public static int Encode(float[] ints, byte[] buffer, int offset)
    {
        buffer[offset++] = ARRAY_FLOAT_VALUE;
        offset = Encode(ints.Length, buffer, offset);
        for (int i = 0; i < ints.Length; i++)
        {
            offset = Encode(ints[i], buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the float array written above. Its length check is the same as the int array's.
    /// </summary>
    public static int Decode(out float[] ints, byte[] buffer, int offset)
    {
        if (buffer[offset++] != ARRAY_FLOAT_VALUE)
        {
            throw new System.Exception("Expected ARRAY_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int len;
        offset = Decode(out len, buffer, offset);
        CheckArrayLength(len, buffer, offset);
        ints = new float[len];
        for (int i = 0; i < len; i++)
        {
            float x = 0;
            offset = Decode(out x, buffer, offset);
            ints[i] = x;
        }
        return offset;
    }

    /// <summary>
    /// Flattens a layer-to-entity map: each key is written as its FloorTileLayerRef through
    /// EncodeObj, and each value only as the entity's uid.
    /// </summary>
    public static int EncodeEntityDict<T>(Dictionary<FloorTileLayer, T> dict, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = DICT_FLOORTILELAYER_ENTITY_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorTileLayer, T> kvp in dict)
        {
            // The reference from GetRef is written instead of the layer itself, so the decoder
            // returns refs rather than live FloorTileLayer objects.
            offset = EncodeObj(kvp.Key.GetRef(), buffer, offset);
            offset = Encode(kvp.Value.uid, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Returns FloorTileLayerRef keys mapped to entity uids. The dictionary uses the default
    /// comparer for FloorTileLayerRef.
    /// </summary>
    public static int DecodeEntityDict(out Dictionary<FloorTileLayerRef, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLOORTILELAYER_ENTITY_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORTILELAYER_ENTITY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<FloorTileLayerRef, int>();
        for (int i = 0; i < cnt; i++)
        {
            FloorTileLayerRef o;
            offset = DecodeObj(out o, buffer, offset);
            int key;
            offset = Decode(out key, buffer, offset);
            // Dictionary.Add throws ArgumentException if two decoded refs compare equal.
            dict.Add(o, key);
        }
        return offset;
    }
    /// <summary>
    /// Both key and value are reduced to FloorTileLayerRef through GetRef before they are written.
    /// </summary>
    public static int Encode(Dictionary<FloorTileLayer, FloorTileLayer> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_FLOORTILELAYER_FLOORTILELAYER_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorTileLayer, FloorTileLayer> kvp in dict)
        {
            offset = EncodeObj(kvp.Key.GetRef(), buffer, offset);
            offset = EncodeObj(kvp.Value.GetRef(), buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Rebuilds a ref-to-ref map with Add, so equal keys throw. The layers are not resolved here.
    /// </summary>
    public static int Decode(out Dictionary<FloorTileLayerRef, FloorTileLayerRef> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLOORTILELAYER_FLOORTILELAYER_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORTILELAYER_FLOORTILELAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<FloorTileLayerRef, FloorTileLayerRef>();
        for (int i = 0; i < cnt; i++)
        {
            FloorTileLayerRef key;
            offset = DecodeObj(out key, buffer, offset);
            FloorTileLayerRef value;
            offset = DecodeObj(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Keys are written with EncodeRotation, not Encode, so the decoder must read them back with
    /// DecodeRotation. Values are written as entity uids.
    /// </summary>
    public static int EncodeEntityDict<T>(Dictionary<FloorIntVector2, T> dict, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = DICT_FLOORINTVECTOR2_ENTITY_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorIntVector2, T> kvp in dict)
        {
            // Each key goes through EncodeRotation, so reading it back with the plain
            // FloorIntVector2 Decode would misalign every later read.
            offset = EncodeRotation(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value.uid, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Builds the result with FloorIntVector2IDComparer.instance, so the result's key equality
    /// matches that comparer.
    /// </summary>
    public static int DecodeEntityDict(out Dictionary<FloorIntVector2, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLOORINTVECTOR2_ENTITY_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORINTVECTOR2_ENTITY_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<FloorIntVector2, int>(FloorIntVector2IDComparer.instance);
        for (int i = 0; i < cnt; i++)
        {
            FloorIntVector2 coord;
            offset = DecodeRotation(out coord, buffer, offset);
            int entityId;
            offset = Decode(out entityId, buffer, offset);
            // The indexer is used here instead of Add, so a repeated coordinate keeps its last uid
            // instead of throwing.
            dict[coord] = entityId;
        }
        return offset;
    }
    /// <summary>
    /// Writes a coordinate-keyed map of serialisable objects: each key through the FloorIntVector2
    /// Encode, each value through EncodeObj.
    /// </summary>
    public static int Encode<T>(Dictionary<FloorIntVector2, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        // The WaterContentID and uid dictionary encoders below write this same tag, so the tag
        // check cannot tell these formats apart. The reader has to pick the decoder that matches
        // the writer.
        buffer[offset++] = DICT_FLOORINTVECTOR2_OBJ_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorIntVector2, T> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeObj(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// The new() constraint on T sits here and not on the encoder. Values are read through
    /// DecodeObj, starting from default(T).
    /// </summary>
    public static int Decode<T>(out Dictionary<FloorIntVector2, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_FLOORINTVECTOR2_OBJ_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORINTVECTOR2_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<FloorIntVector2, T>(FloorIntVector2IDComparer.instance);
        for (int i = 0; i < cnt; i++)
        {
            FloorIntVector2 key;
            offset = Decode(out key, buffer, offset);
            T value = default(T);
            // DecodeObj fills value through its out parameter. The default(T) assignment is
            // overwritten.
            offset = DecodeObj(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Same layout as the coordinate-keyed object map, but the keys go through the WaterContentID
    /// overload of Encode.
    /// </summary>
    public static int Encode<T>(Dictionary<WaterContentID, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        // This tag is the one the coordinate dictionaries use, and the WaterContentID decoder
        // checks for that same byte.
        buffer[offset++] = DICT_FLOORINTVECTOR2_OBJ_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<WaterContentID, T> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeObj(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Builds the map with WaterContentIDComparer.instance and adds entries with Add, so equal keys
    /// throw.
    /// </summary>
    public static int Decode<T>(out Dictionary<WaterContentID, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_FLOORINTVECTOR2_OBJ_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORINTVECTOR2_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        // Keys in the decoded map are compared with WaterContentIDComparer.instance.
        dict = new Dictionary<WaterContentID, T>(WaterContentIDComparer.instance);
        for (int i = 0; i < cnt; i++)
        {
            WaterContentID key;
            offset = Decode(out key, buffer, offset);
            T value = default(T);
            offset = DecodeObj(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Stores only each reservation entry's uid against its coordinate, so decoding yields
    /// coordinate-to-uid pairs rather than entries.
    /// </summary>
    public static int EncodeUIdDict(Dictionary<FloorIntVector2, AI2CoordReservationEntry> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_FLOORINTVECTOR2_OBJ_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloorIntVector2, AI2CoordReservationEntry> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            // Only uid is kept from each AI2CoordReservationEntry. Any other state of the entry is
            // not written.
            offset = Encode(kvp.Value.uid, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Returns coordinate-to-uid pairs. The caller has to look the uids up to rebuild the entries.
    /// </summary>
    public static int DecodeUIdDict(out Dictionary<FloorIntVector2, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLOORINTVECTOR2_OBJ_VALUE)
        {
            throw new System.Exception("Expected DICT_FLOORINTVECTOR2_OBJ_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<FloorIntVector2, int>(FloorIntVector2IDComparer.instance);
        for (int i = 0; i < cnt; i++)
        {
            FloorIntVector2 key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Replaces each Player key with its gameId, so the decoded map is keyed by that id rather than
    /// by Player objects.
    /// </summary>
    public static int EncodePlayerDict(Dictionary<Player, FloorTile.FogOfWar> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_PLAYER_FOGOFWAR_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Player, FloorTile.FogOfWar> kvp in dict)
        {
            // The decoder reads each key as a byte, so gameId has to go through the byte overload
            // of Encode for the stream to stay aligned.
            offset = Encode(kvp.Key.gameId, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Rebuilds a gameId-to-fog-of-war map. Two equal ids throw at Add.
    /// </summary>
    public static int DecodePlayerDict(out Dictionary<byte, FloorTile.FogOfWar> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_PLAYER_FOGOFWAR_VALUE)
        {
            throw new System.Exception("Expected DICT_PLAYER_FOGOFWAR_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<byte, FloorTile.FogOfWar>();
        for (int i = 0; i < cnt; i++)
        {
            byte key;
            offset = Decode(out key, buffer, offset);
            FloorTile.FogOfWar value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Same gameId keying as the fog-of-war map, with a bool per player and a separate tag.
    /// </summary>
    public static int EncodePlayerDict(Dictionary<Player, bool> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_PLAYER_BOOL_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Player, bool> kvp in dict)
        {
            offset = Encode(kvp.Key.gameId, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads each key as a byte and each value as a bool, in the order the encoder wrote them.
    /// </summary>
    public static int DecodePlayerDict(out Dictionary<byte, bool> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_PLAYER_BOOL_VALUE)
        {
            throw new System.Exception("Expected DICT_PLAYER_BOOL_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<byte, bool>();
        for (int i = 0; i < cnt; i++)
        {
            byte key;
            offset = Decode(out key, buffer, offset);
            bool value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes an entity-to-float map as uid-float pairs under DICT_ENTITY_FLOAT_VALUE.
    /// </summary>
    public static int EncodeEntityDict<T>(Dictionary<T, float> dict, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = DICT_ENTITY_FLOAT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<T, float> kvp in dict)
        {
            // Each entity is reduced to its uid. The decoder returns Dictionary<int, float> keyed
            // by those uids.
            offset = Encode(kvp.Key.uid, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Decodes to the same type as the int-float Decode further down, but it checks a different
    /// tag, so each decoder accepts only its own encoder's output.
    /// </summary>
    public static int DecodeEntityDict(out Dictionary<int, float> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENTITY_FLOAT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENTITY_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<int, float>();
        for (int i = 0; i < cnt; i++)
        {
            int key;
            offset = Decode(out key, buffer, offset);
            float value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Adds a byte marker after the tag: 255 for a null dictionary, 1 for one whose count and pairs
    /// follow. It shares its tag with EncodeEntityDict, so this format must be read with
    /// DecodeEntityDictNullable.
    /// </summary>
    public static int EncodeEntityDictNullable<T>(Dictionary<T, float> dict, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = DICT_ENTITY_FLOAT_VALUE;

        if (dict == null)
        {
            // A null dictionary costs only the tag and the marker, with no count.
            offset = Encode((byte)255, buffer, offset);
        }
        else
        {
            offset = Encode((byte)1, buffer, offset);

            offset = Encode(dict.Count, buffer, offset);
            foreach (KeyValuePair<T, float> kvp in dict)
            {
                offset = Encode(kvp.Key.uid, buffer, offset);
                offset = Encode(kvp.Value, buffer, offset);
            }
        }
        return offset;
    }
    /// <summary>
    /// Leaves dict null when the marker is 255. Otherwise it reads uid-float pairs as in
    /// DecodeEntityDict.
    /// </summary>
    public static int DecodeEntityDictNullable(out Dictionary<int, float> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENTITY_FLOAT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENTITY_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        dict = null;
        byte nullAsByte;
        offset = Decode(out nullAsByte, buffer, offset);
        // Despite its name, isNullable is true when a dictionary is present. Any marker other than
        // 255 counts as present.
        bool isNullable = nullAsByte != 255;
        if (isNullable)
        {
            int cnt;
            offset = Decode(out cnt, buffer, offset);
            dict = new Dictionary<int, float>();
            for (int i = 0; i < cnt; i++)
            {
                int key;
                offset = Decode(out key, buffer, offset);
                float value;
                offset = Decode(out value, buffer, offset);
                dict.Add(key, value);
            }
        }
        return offset;
    }

    /// <summary>
    /// The DICT_BYTE_BYTE_VALUE tag here has to match the check in DecodeByteByteDict.
    /// </summary>
    public static int EncodeByteByteDict(Dictionary<byte, byte> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_BYTE_BYTE_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<byte, byte> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    public static int DecodeByteByteDict(out Dictionary<byte, byte> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_BYTE_BYTE_VALUE)
        {
            throw new System.Exception("Expected DICT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<byte, byte>();
        for (int i = 0; i < cnt; i++)
        {
            byte key;
            offset = Decode(out key, buffer, offset);
            byte value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes a byte-to-int map under the generic DICT_VALUE tag.
    /// </summary>
    public static int EncodeByteIntDict(Dictionary<byte, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<byte, int> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Checks for DICT_VALUE, reads each key as a byte and each value as an int, and throws if a
    /// key repeats.
    /// </summary>
    public static int DecodeByteIntDict(out Dictionary<byte, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_VALUE)
        {
            throw new System.Exception("Expected DICT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<byte, int>();
        for (int i = 0; i < cnt; i++)
        {
            byte key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }

    /// <summary>
    /// Writes the int keys one byte each, while the values stay full ints.
    /// </summary>
    public static int EncodeEnumIntDict(Dictionary<int, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_INT_ENUM_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<int, int> kvp in dict)
        {
            // The (byte) cast keeps only the low 8 bits of each key, so only keys from 0 to 255
            // come back unchanged.
            offset = Encode((byte) kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads back what EncodeEnumIntDict wrote, with DICT_INT_ENUM_VALUE as the tag.
    /// </summary>
    public static int DecodeEnumIntDict(out Dictionary<int, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_INT_ENUM_VALUE)
        {
            throw new System.Exception("Expected DICT_INT_ENUM_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<int, int>();
        for (int i = 0; i < cnt; i++)
        {
            byte key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            // Each key is read as a byte and widened to int when it is added, so the result has
            // the int keys the encoder started from when they were in 0 to 255.
            dict.Add(key, value);
        }
        return offset;
    }

    /// <summary>
    /// Writes both keys and values as full ints, unlike EncodeEnumIntDict, which writes its keys as
    /// single bytes.
    /// </summary>
    public static int EncodeIntIntDict(Dictionary<int, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_INT_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<int, int> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    public static int DecodeIntIntDict(out Dictionary<int, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_INT_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_INT_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<int, int>();
        for (int i = 0; i < cnt; i++)
        {
            int key;
            offset = Decode(out key, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// Writes an int-to-float map under DICT_INT_FLOAT_VALUE, in the same pair layout as the
    /// entity-float map but under a separate tag.
    /// </summary>
    public static int Encode(Dictionary<int, float> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_INT_FLOAT_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<int, float> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads int-float pairs, and throws if a key repeats.
    /// </summary>
    public static int Decode(out Dictionary<int, float> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_INT_FLOAT_VALUE)
        {
            throw new System.Exception("Expected DICT_INT_FLOAT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<int, float>();
        for (int i = 0; i < cnt; i++)
        {
            int key;
            offset = Decode(out key, buffer, offset);
            float value;
            offset = Decode(out value, buffer, offset);
            dict.Add(key, value);
        }
        return offset;
    }
    /// <summary>
    /// The DICT_STRING_STRING_VALUE tag has to match the check in the string dictionary decoder. A null key
    /// throws, since Dictionary does not allow null keys.
    /// </summary>
    public static int Encode(Dictionary<string, string> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_STRING_STRING_VALUE;
        offset = Encode(dict.Count, buffer, offset);

        foreach (KeyValuePair<string, string> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads back string pairs written by the string dictionary encoder above. The tag check is on
    /// DICT_STRING_STRING_VALUE.
    /// </summary>
    public static int Decode(out Dictionary<string, string> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_STRING_STRING_VALUE)
        {
            throw new System.Exception("Expected DICT_INT_STRING_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");
        }

        int cnt;
        offset = Decode(out cnt, buffer, offset);
        dict = new Dictionary<string, string>();
        for (int i = 0; i < cnt; i++)
        {
            string key;
            offset = Decode(out key, buffer, offset);
            string value;
            offset = Decode(out value, buffer, offset);
            // Add throws ArgumentException on a repeated key, and also on a key that decodes as
            // null.
            dict.Add(key, value);
        }
        return offset;
    }
}
