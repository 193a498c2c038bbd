/*
 * Serialises typed dictionaries into a caller-supplied byte array and reads them back. Each layout
 * is a one-byte tag, then the entry count written by the int overload, then each key followed by
 * its value, in the dictionary's enumeration order. Every method takes the write or read position
 * and returns the position just past what it handled, so callers chain calls by passing each
 * returned offset into the next call. Decoding checks the tag, rebuilds the dictionary with a
 * type-specific comparer, and hands nested dictionaries to the overload for the inner type.
 * Because of this, reads must use the same overloads in the same order as the writes.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;
using System.Linq;

public partial class DataEncoder
{
    /// <summary>
    /// Writes each hot key followed by its key code. The buffer must already have room for the
    /// whole layout, because nothing here checks capacity. Writing past the end of the array throws
    /// IndexOutOfRangeException partway through, leaving a partial layout behind.
    /// </summary>
    public static int Encode(Dictionary<HotKeyID, KeyCode> dict, byte[] buffer, int offset)
    {
        // This is the same tag byte that the BuildingID-to-Age layout below writes. The tag alone
        // cannot tell the two apart, so the caller must choose the matching Decode.
        buffer[offset++] = DICT_BUILDINGID_AGE_VALUE;
        // The count comes before the entries so Decode knows how many pairs to read. For an empty
        // dictionary, only the tag and the count are written.
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<HotKeyID, KeyCode> kvp in dict)
        {
            // Each entry is written key first, then value. Decode reads them in this same order,
            // so swapping the two calls would make every key be read from a value's bytes.
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<HotKeyID, KeyCode> dict, byte[] buffer, int offset)
    {
        // The post-increment consumes the tag whether or not it matches, which is why the message
        // reports offset - 1. For example, starting at offset 10, the tag is read from buffer[10],
        // offset becomes 11, and the exception names position 10.
        if (buffer[offset++] != DICT_BUILDINGID_AGE_VALUE)
        {
            throw new System.Exception("Expected " + nameof(DICT_BUILDINGID_AGE_VALUE) + " at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        // A count of zero gives an empty dictionary, with the returned offset just past the count.
        // A negative count also skips the loop entirely.
        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // Add uses this comparer for key equality. If the buffer holds two keys that it treats as
        // equal, Add throws ArgumentException and the decode stops without returning an offset.
        dict = new Dictionary<HotKeyID, KeyCode>(HotKeyIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            HotKeyID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            KeyCode data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }

    /// <summary>
    /// Ages are written through a byte cast, so each entry is the building key followed by exactly
    /// one byte. Decode reads that byte back through the Age overload.
    /// </summary>
    public static int Encode(Dictionary<BuildingID, Age> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_BUILDINGID_AGE_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<BuildingID, Age> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            // For an enum whose values exceed a byte, this explicit conversion keeps only the low
            // eight bits in an unchecked context.
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<BuildingID, Age> dict, byte[] buffer, int offset)
    {
        // Shares its tag check with the HotKeyID reader above. A buffer written by either Encode
        // passes this check, so the caller's choice of overload decides how the entries are read.
        if (buffer[offset++] != DICT_BUILDINGID_AGE_VALUE)
        {
            throw new System.Exception("Expected " + nameof(DICT_BUILDINGID_AGE_VALUE) + " at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // Keys are compared with BuildingIDComparer, so a duplicate key under that comparer makes
        // Add throw.
        dict = new Dictionary<BuildingID, Age>(BuildingIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            BuildingID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Age data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }



    /// <summary>
    /// Each item count is written as one byte, so only values from 0 to 255 round-trip. Under
    /// unchecked arithmetic, 300 is stored as 44 (300 minus 256) and decodes as 44.
    /// </summary>
    public static int EncodeEnumIntByteDict(Dictionary<ItemID, int> dict, byte[] buffer, int offset)
    {
        // Decode compares against the same constant, so both change together.
        buffer[offset++] = DICT_ENUM_ITEMID_INT_BYTE_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemID, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Each value is read as a byte and widened to int, so decoded values always lie between 0 and
    /// 255. A negative value given to the encoder comes back positive: -1 is stored as 255 and
    /// returns as 255.
    /// </summary>
    public static int DecodeEnumIntByteDict(out Dictionary<ItemID, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMID_INT_BYTE_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_BUILDINGID_INT_BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);

            // The byte converts implicitly to int here, which is why a byte local is used instead
            // of decoding straight into an int.
            dict.Add(key, bData);
        }

        return offset;
    }



    /// <summary>
    /// The key goes through the Age overload and the BuildingID value through a byte cast. Each
    /// entry is therefore the key's encoding followed by a single byte.
    /// </summary>
    public static int Encode(Dictionary<Age, BuildingID> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_AGE_BUILDINGID_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Age, BuildingID> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Age, BuildingID> dict, byte[] buffer, int offset)
    {
        // A tag mismatch throws before the count is read, so the offset past the tag is never
        // returned to the caller.
        if (buffer[offset++] != DICT_AGE_BUILDINGID_VALUE)
        {
            throw new System.Exception("Expected DICT_AGE_BUILDINGID_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // AgeComparer governs duplicates here, so two entries with the same Age in the buffer make
        // Add throw.
        dict = new Dictionary<Age, BuildingID>(AgeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            Age key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            BuildingID data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;

    }

    /// <summary>
    /// The value's size is whatever EncodeObj writes for it. The offset that EncodeObj returns is
    /// therefore the only way to know where the next key starts.
    /// </summary>
    public static int Encode(Dictionary<Age, FloorIntVector2SubLocation> dict, byte[] buffer, int offset)
    {
        // The tag is compared again in the matching Decode. Both sides must keep the
        // same byte.
        buffer[offset++] = DICT_AGE_FLOORINTVECTOR2SUBLOCATION_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Age, FloorIntVector2SubLocation> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.EncodeObj(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Age, FloorIntVector2SubLocation> dict, byte[] buffer, int offset)
    {
        // The error text names a different constant from the one compared, so use the position and
        // the byte reported in the message rather than the name.
        if (buffer[offset++] != DICT_AGE_FLOORINTVECTOR2SUBLOCATION_VALUE)
        {
            throw new System.Exception("Expected DICT_AGE_FLOORTILELAYERSUBLOCATION_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<Age, FloorIntVector2SubLocation>(AgeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            Age key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            FloorIntVector2SubLocation data;
            // DecodeObj must consume exactly the bytes that EncodeObj wrote for this value.
            // Otherwise every later key in the loop is read from the wrong position.
            offset = DataEncoder.DecodeObj(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;

    }

    /// <summary>
    /// Uses a literal tag byte rather than a named constant. The matching Decode compares against
    /// the same literal, so the two must change together. Here T only needs ISerialisable, because
    /// each value is handed to EncodeObj.
    /// </summary>
    public static int Encode<T>(Dictionary<PortExpeditionId, T> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = 0x89;
        offset = Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<PortExpeditionId, T> kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = EncodeObj(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Decode also requires new() on T, a constraint that Encode lacks. Only types with a public
    /// parameterless constructor can be read back through this method.
    /// </summary>
    public static int Decode<T>(out Dictionary<PortExpeditionId, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != 0x89)
        {
            throw new Exception($"Expected DICT_AGE_FLOORTILELAYERSUBLOCATION_VALUE at {(offset - 1).ToString()} got '{buffer[offset - 1]}'");
        }

        int count = 0;
        offset = Decode(out count, buffer, offset);

        // PortExpeditionTypeComparer decides whether two decoded keys collide. A collision makes
        // Add throw and aborts the read.
        dict = new Dictionary<PortExpeditionId, T>(PortExpeditionTypeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            PortExpeditionId key;
            offset = Decode(out key, buffer, offset);
            T data = default;
            offset = DecodeObj(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }


    /// <summary>
    /// Each int is truncated to one byte by the cast, so counts above 255 do not survive. This is
    /// the same byte layout as EncodeEnumIntByteDict for this dictionary type, but with a different
    /// tag, so each buffer can be read only by its own Decode.
    /// </summary>
    public static int Encode(Dictionary<BuildingID, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_BUILDINGID_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<BuildingID, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<BuildingID, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_BUILDINGID_INT_VALUE)
        {
            // Rejects buffers written by EncodeEnumIntByteDict for the same dictionary type,
            // because that method writes its own tag.
            throw new System.Exception("Expected DICT_BUILDINGID_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<BuildingID, int>(BuildingIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            BuildingID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            // The value is read as one byte to mirror the cast in Encode. Reading an int here
            // would consume bytes that belong to the next key.
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);

            dict.Add(key, bData);
        }

        return offset;
    }

    /// <summary>
    /// FloraID values are packed into one byte, so only 0 to 255 round-trip. Under unchecked
    /// arithmetic, 256 is stored as 0.
    /// </summary>
    public static int Encode(Dictionary<FloraID, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_FLORAID_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<FloraID, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<FloraID, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_FLORAID_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_FLORAID_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // FloraIDComparer is used for the rebuilt dictionary's key lookups and duplicate
        // detection.
        dict = new Dictionary<FloraID, int>(FloraIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            FloraID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);

            dict.Add(key, bData);
        }

        return offset;
    }



    /// <summary>
    /// Floats are written whole through the float overload, unlike the int-valued layouts in this
    /// class that truncate each value to a byte.
    /// </summary>
    public static int Encode(Dictionary<BuildingID, float> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_BUILDINGID_FLOAT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<BuildingID, float> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<BuildingID, float> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_BUILDINGID_FLOAT_VALUE)
        {
            throw new System.Exception("Expected DICT_BUILDINGID_FLOAT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // The rebuilt dictionary uses BuildingIDComparer, as the other BuildingID-keyed readers
        // here do.
        dict = new Dictionary<BuildingID, float>(BuildingIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            BuildingID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            float data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }
    
    /// <summary>
    /// Writes each float as a single byte and reuses the BuildingID-to-int tag, so the tag alone
    /// does not identify this layout.
    /// </summary>
    public static int Encode(Dictionary<Notification2.Type, float> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_BUILDINGID_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Notification2.Type, float> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            // The cast drops the fraction, so 2.7f is stored as 2 and decoded as 2.0f. Only values
            // from 0 up to 255 have a defined result when cast to a byte.
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }
        
        return offset;
    }
    
    public static int Decode(out Dictionary<Notification2.Type, float> dict, byte[] buffer, int offset)
    {
        // Accepts any buffer carrying the BuildingID-to-int tag. A BuildingID-keyed buffer passed
        // here is read with notification keys instead.
        if (buffer[offset++] != DICT_BUILDINGID_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_BUILDINGID_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }
        
        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);
        
        dict = new Dictionary<Notification2.Type, float>(NotificationTypeComparer.instance);
        
        for (int i = 0; i < count; ++i)
        {
            Notification2.Type key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);
            
            // The byte widens implicitly to float, so every decoded value is a whole number
            // between 0 and 255.
            dict.Add(key, bData);
        }
        
        return offset;
    }

    /// <summary>
    /// Age-keyed int values are cast to one byte each, so values outside 0 to 255 change on a round
    /// trip.
    /// </summary>
    public static int Encode(Dictionary<Age, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_AGE_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Age, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Age, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_AGE_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_AGE_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // AgeComparer makes two equal Age keys in the buffer throw at Add.
        dict = new Dictionary<Age, int>(AgeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            Age key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);

            dict.Add(key, bData);
        }

        return offset;
    }





    /// <summary>
    /// Needs its own name because Encode already accepts Dictionary&lt;BuildingID, int&gt;, and C#
    /// cannot overload on an identical parameter list. Its bytes differ from that overload only in
    /// the leading tag.
    /// </summary>
    public static int EncodeEnumIntByteDict(Dictionary<BuildingID, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_BUILDINGID_INT_BYTE_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<BuildingID, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode((byte)kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int DecodeEnumIntByteDict(out Dictionary<BuildingID, int> dict, byte[] buffer, int offset)
    {
        // Accepts only the tag written by EncodeEnumIntByteDict, not the one written by the Encode
        // overload for the same dictionary type.
        if (buffer[offset++] != DICT_ENUM_BUILDINGID_INT_BYTE_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_BUILDINGID_INT_BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<BuildingID, int>(BuildingIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            BuildingID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            byte bData;
            offset = DataEncoder.Decode(out bData, buffer, offset);

            dict.Add(key, bData);
        }

        return offset;
    }





    /// <summary>
    /// Values are written through the full int overload rather than a byte cast, so the whole int
    /// range survives a round trip.
    /// </summary>
    public static int Encode(Dictionary<NaturalResourceID, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_NATURALRESOURCEID_INT_BYTE_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<NaturalResourceID, int> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<NaturalResourceID, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_NATURALRESOURCEID_INT_BYTE_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_NATURALRESOURCEID_INT_BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<NaturalResourceID, int>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            NaturalResourceID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            int data;
            // Reads a full int, matching the int written by the encoder. Reading a byte here would
            // misalign every later entry.
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }

    /// <summary>
    /// Writes each float value in full, with its own tag, so it cannot be confused with the
    /// int-valued NaturalResourceID layout above.
    /// </summary>
    public static int Encode(Dictionary<NaturalResourceID, float> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_NATURALRESOURCEID_FLOAT_BYTE_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<NaturalResourceID, float> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<NaturalResourceID, float> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_NATURALRESOURCEID_FLOAT_BYTE_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_NATURALRESOURCEID_FLOAT_BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<NaturalResourceID, float>(NaturalResourceIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            NaturalResourceID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            float data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }



    /// <summary>
    /// Each value is itself a dictionary, written by the overload for
    /// Dictionary&lt;ItemDemandBase.SourceType, int&gt;. The outer layout is the tag, the count,
    /// then for each entry the key followed by the complete inner encoding.
    /// </summary>
    public static int Encode(Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, int>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemID, Dictionary<ItemDemandBase.SourceType, int>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Each inner dictionary is decoded by the matching Decode overload. That overload must consume
    /// exactly what its Encode counterpart wrote, or the next ItemID key is read from the wrong
    /// bytes.
    /// </summary>
    public static int Decode(out Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, int>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, int>>(ItemIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, int> data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }
    /// <summary>
    /// Same shape as the ItemID-keyed table above, but keyed by item category and carrying its own
    /// tag so the two buffers stay distinct.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, int>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Item.Category, Dictionary<ItemDemandBase.SourceType, int>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, int>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }


        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // Keys are compared with ItemCategoryComparer. Inner dictionaries are stored exactly as
        // the inner Decode returns them.
        dict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, int>>(ItemCategoryComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            Item.Category key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, int> data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }




    /// <summary>
    /// The explicit type argument limits overload resolution to generic Encode methods, so each
    /// inner ItemID-to-T dictionary goes to a generic overload rather than a non-generic one.
    /// </summary>
    public static int Encode<T>(Dictionary<ItemDemandBase.SourceType, Dictionary<ItemID, T>> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMID_T_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<ItemID, T>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode<T>(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Inner dictionaries come from the generic Decode&lt;T&gt;, so T must satisfy the same
    /// ISerialisable and new() constraints at both levels.
    /// </summary>
    public static int Decode<T>(out Dictionary<ItemDemandBase.SourceType, Dictionary<ItemID, T>> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMID_T_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMID_T_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<ItemDemandBase.SourceType, Dictionary<ItemID, T>>(ItemDemandBaseSourceTypeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemDemandBase.SourceType key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemID, T> data;
            offset = DataEncoder.Decode<T>(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }


    /// <summary>
    /// Mirrors the ItemID-keyed generic table above, with category-keyed inner dictionaries and a
    /// separate tag.
    /// </summary>
    public static int Encode<T>(Dictionary<ItemDemandBase.SourceType, Dictionary<Item.Category, T>> dict, byte[] buffer, int offset) where T : ISerialisable
    {
        buffer[offset++] = DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMCATEGORY_T_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemDemandBase.SourceType, Dictionary<Item.Category, T>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode<T>(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode<T>(out Dictionary<ItemDemandBase.SourceType, Dictionary<Item.Category, T>> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        if (buffer[offset++] != DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMCATEGORY_T_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMCATEGORY_T_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // The outer keys use ItemDemandBaseSourceTypeComparer. The comparer of each inner
        // dictionary is whatever its own Decode chooses.
        dict = new Dictionary<ItemDemandBase.SourceType, Dictionary<Item.Category, T>>(ItemDemandBaseSourceTypeComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemDemandBase.SourceType key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<Item.Category, T> data;
            offset = DataEncoder.Decode<T>(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }




    /// <summary>
    /// Three levels deep: each inner value is encoded by the overload for source-type-to-BuildingID
    /// dictionaries. The whole tree is therefore written depth-first, with each level following its
    /// parent's key.
    /// </summary>
    public static int Encode(Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Rebuilds the tree depth-first in the same order that Encode wrote it. A failed tag check at
    /// any inner level throws and abandons the whole read.
    /// </summary>
    public static int Decode(out Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        dict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>>(ItemIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }
    /// <summary>
    /// Same nesting as the BuildingID variant above, but the innermost dictionaries use plain int
    /// keys, so they go through a different overload and tag.
    /// </summary>
    public static int Encode(Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }

        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // Only the outer level uses ItemIDComparer. The nested levels get their comparers from
        // their own Decode overloads.
        dict = new Dictionary<ItemID, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>>(ItemIDComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            ItemID key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>> data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }


    /// <summary>
    /// Category-keyed form of the three-level demand table. Its tag keeps it apart from the
    /// ItemID-keyed form, which has the same inner shape.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE)
        {
            throw new System.Exception("Expected DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1] + "'");
        }


        int count = 0;
        offset = DataEncoder.Decode(out count, buffer, offset);

        // ItemCategoryComparer detects duplicate categories. A repeated category makes Add throw
        // after its whole subtree has been decoded.
        dict = new Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>>>(ItemCategoryComparer.instance);

        for (int i = 0; i < count; ++i)
        {
            Item.Category key;
            offset = DataEncoder.Decode(out key, buffer, offset);
            Dictionary<ItemDemandBase.SourceType, Dictionary<BuildingID, int>> data;
            offset = DataEncoder.Decode(out data, buffer, offset);

            dict.Add(key, data);
        }

        return offset;
    }
    /// <summary>
    /// The tag identifies this layout. Any reader of this table must compare against
    /// the same byte.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> dict, byte[] buffer, int offset)
    {
        // Writes the tag, then the count and each category followed by its full nested subtree, in
        // the same depth-first order as the other three-level layouts.
        buffer[offset++] = DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_INT_VALUE;
        offset = DataEncoder.Encode(dict.Count, buffer, offset);
        foreach (KeyValuePair<Item.Category, Dictionary<ItemDemandBase.SourceType, Dictionary<int, int>>> kvp in dict)
        {
            offset = DataEncoder.Encode(kvp.Key, buffer, offset);
            offset = DataEncoder.Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }
}
