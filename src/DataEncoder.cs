/*
 * Writes values into a caller-supplied byte array as a one-byte type tag followed by a fixed
 * payload, and reads them back with matching decoders. Every Encode writes at the given offset and
 * returns the offset just past what it wrote. Every Decode reads the tag, throws if it differs
 * from the expected one, and returns the offset past the payload. Callers therefore chain calls by
 * passing each returned offset into the next, and must decode in exactly the order they encoded.
 * Multi-byte numbers go through BitConverter and are reversed on big-endian hosts, so stored
 * payloads are little-endian. Composite entries such as textures and byte arrays reuse the int and
 * byte encoders for their length and null-flag fields, so those nested fields carry their own
 * tags. The buffer must already have room for the whole entry; writing past its end raises the
 * runtime's array exceptions.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class DataEncoder
{
    /// <summary>
    /// Type tags: the first byte of every entry names the payload that follows, and each Decode
    /// compares that byte against one of these values. The values must stay distinct and stable,
    /// because changing one makes previously written data fail the tag check when it is read.
    /// </summary>
    const byte ENUM_VALUE = 0;
    /// <summary>
    /// INT_VALUE, BOOL_VALUE and INSTANCE_VALUE are public, so code outside this class can read
    /// them, for example to compare a buffer's next byte before choosing a decoder.
    /// </summary>
    public const byte INT_VALUE = 1;
    const byte FLOAT_VALUE = 2;
    const byte STRING_VALUE = 3;
    public const byte BOOL_VALUE = 4;
    const byte RECT_VALUE = 5;
    const byte LONG_VALUE = 6;
    const byte DOUBLE_VALUE = 7;
    const byte ARRAY_VALUE = 8;
    const byte VECTOR_VALUE = 9;
    const byte COLOR_VALUE = 10;
    const byte ENUM_INT_VALUE = 11;
    const byte BYTE_VALUE = 12;
    const byte LIST_VALUE = 13;
    const byte COLOR32_VALUE = 14;
    const byte LIST_EXT_VALUE = 15;
    const byte ARRAY_INT_VALUE = 16;
    const byte LIST_STRING_VALUE = 17;
    const byte LIST_BYTE_VALUE = 18;
    const byte DICT_VALUE = 19;
    const byte DICT_INT_ENUM_VALUE = 20;
    const byte LIST_INT_VALUE = 21;
    const byte HASHSET_BYTE_VALUE = 22;
    const byte HASHSET_INT_VALUE = 23;
    const byte DICT_INT_LIST_VALUE = 24;
    const byte TEXTURE_2D_VALUE = 25;
    const byte DICT_BYTE_BYTE_VALUE = 26;
    const byte DICT_BRIDGE_TYPE_INT_VALUE = 27;
    const byte HASHSET_ITEMID_VALUE = 28;
    const byte DICT_ITEMID_INT_VALUE = 29;
    const byte LIST_BUILDINGID_VALUE = 30;
    const byte DICT_ENUM_BUILDINGID_ENUM_PRODRATE_VALUE = 31;
    const byte DICT_ENUM_ITEMID_INT_BYTE_VALUE = 32;
    const byte HASHSET_TECHID_VALUE = 33;
    const byte EXT_INSTANCE_VALUE = 34;
    const byte LIST_ITEMID_VALUE = 35;
    public const byte INSTANCE_VALUE = 36;
    const byte LIST_TUTORIAL_OBJECTIVES_VALUE = 37;
    const byte LIST_BOATID_VALUE = 38;
    const byte LIST_TRAINENGINEID_VALUE = 39;
    const byte LIST_TRAINHOPPERID_VALUE = 40;
    const byte LIST_TRAINID_VALUE = 41;
    const byte DICT_ENUM_BUILDINGID_INT_BYTE_VALUE = 42;
    const byte DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_VALUE = 43;
    const byte DICT_ENUM_ITEMCONSUMPTION_INT_VALUE = 44;
    const byte DICT_STORAGE_BLOCK_FLOOR_TILE_LAYER_VALUE = 45;
    const byte DICT_ITEMID_INTLIST_VALUE = 46;
    const byte DICT_ITEMID_FLOAT_VALUE = 47;
    const byte DICT_ITEMID_FLOATLIST_VALUE = 48;
    const byte LIST_FLOAT_VALUE = 49;
    const byte DICT_ITEMID_QUEUEINT_VALUE = 50;
    const byte QUEUE_INT_VALUE = 51;
    const byte DICT_ACTIVENEEDSTATE_INT_VALUE = 52;
    const byte DICT_ITEMCATEGORY_INT_VALUE = 53;
    const byte DICT_ITEMID_QUEUE_T_VALUE = 54;
    const byte DICT_ITEMID_QUEUEFLOAT_VALUE = 55;
    const byte DICT_INT_STRINGHASHSET_VALUE = 56;
    const byte HASHSET_STRING_VALUE = 57;
    const byte LIST_FLOORTILELAYER_VALUE = 58;
    const byte DICT_INT_INTLIST_VALUE = 59;
    const byte DICT_DIFFICULTY_LIST_VALUE = 60;
    const byte LIST_FLORAID_VALUE = 61;
    const byte DICT_ITEMID_OBJ_VALUE = 62;
    const byte DICT_INT_INT_VALUE = 63;
    const byte HASHSET_VALUE = 64;
    const byte DICT_ITEMID_BOOL_VALUE = 65;
    const byte DICT_INT_OBJ_VALUE = 66;
    const byte DICT_ENUM_NATURALRESOURCEID_INT_BYTE_VALUE = 67;
    const byte LIST_ITEMDEMANDBASESOURCETYPE_VALUE = 68;
    const byte QUEUE_JOBTYPE_VALUE = 69;
    const byte QUEUE_FLOORTILELAYER_VALUE = 70;
    const byte QUEUE_ENTITIES_VALUE = 71;
    const byte QUEUE_ITEMID_VALUE = 72;
    const byte QUEUE_ITEMCATEGORY_VALUE = 73;
    const byte HASHSET_ITEMCATEGORY_VALUE = 74;
    const byte QUEUE_NATURALRESOURCEID_VALUE = 75;
    const byte LIST_FLOORTILE_VALUE = 76;
    const byte QUEUE_PLAYERS_VALUE = 77;
    const byte HASHSET_PLAYERS_VALUE = 78;
    const byte LIST_ENTITIES_VALUE = 79;
    const byte HASHSET_FLOORTILELAYER_VALUE = 80;
    const byte DICT_FLOORTILELAYER_ENTITY_VALUE = 81;
    const byte LIST_TERRAINTYPE_VALUE = 82;
    const byte DICT_PLAYER_FOGOFWAR_VALUE = 83;
    const byte DICT_ENTITY_FLOAT_VALUE = 84;
    const byte HASHSET_ENTITIES_VALUE = 85;
    const byte DICT_PLAYER_BOOL_VALUE = 86;
    const byte LIST_TUTORIALACTIONTYPE_VALUE = 87;
    const byte HASHSET_BUILDINGID_VALUE = 88;
    const byte DICT_FLOORINTVECTOR2_ENTITY_VALUE = 89;
    const byte DICT_ITEMID_STORAGEBLOCK_VALUE = 90;
    const byte DICT_NATURALRESOURCEID_LIST_VALUE = 91;
    const byte FLOORINTVECTOR_VALUE = 92;
    const byte DICT_STORAGE_BLOCK_FLOOR_TILE_LAYERS_VALUE = 93;
    const byte HASHSET_OCCUPIERTYPE_VALUE = 94;
    const byte DICT_AGE_INT_VALUE = 95;
    const byte LINKEDLIST_ENTITIES_VALUE = 96;
    const byte FLOORTILELAYER_HEIGHTS_VALUE = 97;
    const byte DICT_FLOORTILELAYER_FLOORTILELAYER_VALUE = 98;
    const byte HASHSET_FLORAID_VALUE = 99;
    const byte DICT_ENUM_BUILDINGGROUPID_INT_BYTE_VALUE = 100;
    const byte HASHSET_UNITID_VALUE = 101;
    const byte DICT_AGE_BUILDINGID_VALUE = 102;
    const byte DICT_AGE_LIST_VALUE = 103;
    const byte DICT_BUILDINGID_INT_VALUE = 104;
    const byte LIST_AGE_VALUE = 105;
    const byte QUEUE_ADVICETYPE_VALUE = 106;
    const byte DICT_ADVICETYPE_OBJ_VALUE = 107;
    const byte DICT_ITEMCATEGORY_OBJ_VALUE = 108;
    const byte DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_VALUE = 109;
    const byte DICT_ITEMCATEGORY_BOOL_VALUE = 110;
    const byte DICT_ITEMCATEGORY_FLOAT_VALUE = 111;
    const byte ENTITY_VALUE = 112;
    const byte DICT_ITEMCATEGORY_QUEUEFLOAT_VALUE = 113;
    const byte DICT_NOTIFICATIONTYPE_FLOAT_VALUE = 114;
    const byte ARRAY_FLOAT_VALUE = 115;
    const byte DICT_ITEMCATEGORY_QUEUEINT_VALUE = 116;
    const byte DICT_ITEMCATEGORY_HASHINT_VALUE = 117;
    const byte DICT_ITEMID_HASHINT_VALUE = 118;
    const byte DICT_TRADERREPUTATION_OBJ_VALUE = 119;
    const byte DICT_ENUM_NATURALRESOURCEID_FLOAT_BYTE_VALUE = 120;
    const byte DICT_NATURALRESOURCEID_INTHASHSET_VALUE = 121;
    const byte DICT_NATURALRESOURCEID_INTLIST_VALUE = 122;
    const byte DICT_BUILDINGID_HASHOBJ_VALUE = 123;
    const byte HASHSET_NATURALRESOURCEID_VALUE = 124;
    const byte LIST_NATURALRESOURCEID_VALUE = 125;
    const byte HASHSET_ADVICETYPE_VALUE = 126;
    const byte DICT_INT_HASHSET_INT_VALUE = 127;
    const byte DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE = 128;
    const byte DICT_ENUM_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE = 129;
    const byte DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_BUILDINGID_INT_VALUE = 130;
    const byte DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMID_T_VALUE = 131;
    const byte DICT_ENUM_ITEMDEMANDSOURCETYPE_ITEMCATEGORY_T_VALUE = 132;
    const byte DICT_VICTORYMEDALTYPE_INT_VALUE = 133;
    const byte DICT_SCENARIODIFFICULTY_VICTORYMEDALTYPE_INT_VALUE = 134;
    const byte DICT_TECHID_INT_VALUE = 135;
    const byte DICT_BUILDINGID_ENTITY_VALUE = 136;
    const byte DICT_AGE_FLOORINTVECTOR2SUBLOCATION_VALUE = 137;
    const byte DICT_BUILDINGID_AGE_VALUE = 138;
    const byte DICT_HOTKEY_KEYCODE_VALUE = 139;
    const byte ULONG_VALUE = 140;
    const byte DICT_INT_HASHSET_T_VALUE = 141;
    const byte DICT_SCENARIOID_SCENARIODIFFICULTY_INT_VALUE = 142;
    const byte DICT_SCENARIODIFFICULTY_INT_VALUE = 143;
    const byte NULLABLE_LIST_ENTITY_VALUE = 144;
    const byte HASHSET_FLOORTILELAYERTERRAINTYPE_VALUE = 145;
    const byte LIST_TRANSPORT_CONNECTIONS_VALUE = 146;
    const byte HASHSET_BOATID_VALUE = 147;
    const byte DICT_FLOORINTVECTOR2_OBJ_VALUE = 148;
    const byte HASHSET_ACHIEVEMENTID_VALUE = 149;
    const byte DICT_STRING_INT_VALUE = 150;
    const byte DICT_ITEMID_PROJECTILEID_VALUE = 151;
    const byte DICT_BUILDINGID_FLOAT_VALUE = 152;
    const byte LIST_BIOMEID_VALUE = 153;
    const byte LIST_PORTEXPEDITIONTYPE_VALUE = 154;
    const byte DICT_ENUM_ITEMID_ITEMDEMANDSOURCETYPE_INT_INT_VALUE = 155;
    const byte DICT_ENUM_ITEMDEMANDSOURCETYPE_INT_INT_VALUE = 156;
    const byte DICT_ENUM_ITEMCATEGORY_ITEMDEMANDSOURCETYPE_INT_INT_VALUE = 157;
    const byte DICT_FLOORINTVECTOR2_FLOOR_TILE_LAYER_VALUE = 158;
    const byte LIST_MODENTRYTYPE_VALUE = 159;
    const byte DICT_FLOORINTVECTOR2_INTHASHSET_VALUE = 160;
    const byte DICT_INT_FLOAT_VALUE = 161;
    const byte DICT_WATERCONTENTID_INTHASHSET_VALUE = 162;
    const byte DICT_ENTITY_INT_VALUE = 163;
    const byte DICT_ITEMCATEGORY_EXTOBJ_VALUE = 164;
    const byte DICT_WATERCONTENTID_OBJ_VALUE = 165;
    const byte DICT_STRING_STRING_VALUE = 166;
    const byte DICT_FLORAID_INT_VALUE = 167;
    /// <summary>
    /// Numbering jumps here from 167 to 170 and then to 190. A byte in those gaps matches no tag,
    /// so every decoder in this file would reject it.
    /// </summary>
    const byte LIST_NULLABLE_FLORAID_VALUE = 170;
    const byte STRING_NULLABLE_VALUE = 190;
    /// <summary>
    /// These two are payload values, not tags. The nullable form writes one of them through
    /// Encode(byte), so on the wire each appears after a BYTE_VALUE tag. The decoder treats only
    /// 0xFF as null, and any other flag byte means a value follows.
    /// </summary>
    const byte NULL_INSTANCE = 0xFF;
    const byte NOT_NULL_INSTANCE = 0x01;

    /// <summary>
    /// Writes a byte-sized enum as ENUM_VALUE plus one byte, two bytes in all. For e = 3 at offset
    /// 10 it writes 0 and 3 at positions 10 and 11 and returns 12. Callers cast the enum to byte
    /// first, and the overload chosen decides the tag, so the reader must call the matching
    /// DecodeEnum overload.
    /// </summary>
    public static int EncodeEnum(byte e, byte[] buffer, int offset)
    {
        buffer[offset] = ENUM_VALUE;
        offset = offset + 1;
        byte[] bytes = new byte[1];
        bytes[0] = e;
        // Reversing a one-element array leaves it unchanged, so this branch does not alter a
        // single-byte payload on any host.
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads the two-byte form written by EncodeEnum(byte). An int-sized enum written with
    /// ENUM_INT_VALUE fails the tag check here instead of being misread.
    /// </summary>
    public static int DecodeEnum(out byte i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != ENUM_VALUE)
        {
            // The message reports the position of the tag byte, minus one because offset has
            // already advanced past it, together with the byte actually found there.
            throw new System.Exception("Expected ENUM_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 1;
        var bytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }

        i = bytes[0];
        return offset;
    }

    /// <summary>
    /// Writes an int-sized enum as ENUM_INT_VALUE plus four little-endian bytes, five bytes in all.
    /// For e = 258 it writes 11, 2, 1, 0, 0. The separate tag keeps this entry from being accepted
    /// by the plain int decoder.
    /// </summary>
    public static int EncodeEnum(int e, byte[] buffer, int offset)
    {
        buffer[offset] = ENUM_INT_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(e);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Counterpart to EncodeEnum(int): it checks for ENUM_INT_VALUE and rebuilds the value from the
    /// next four bytes.
    /// </summary>
    public static int DecodeEnum(out int i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != ENUM_INT_VALUE)
        {
            throw new System.Exception("Expected ENUM_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 4;
        var bytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }

        i = BitConverter.ToInt32(bytes, 0);
        return offset;
    }

    /// <summary>
    /// Stores a texture as TEXTURE_2D_VALUE, then the PNG length written through Encode(int) (an
    /// INT_VALUE tag and four bytes), then the PNG bytes. A PNG of n bytes therefore takes 1 + 5 +
    /// n bytes, so for n = 100 the returned offset is 106 past the start. tex must be non-null and
    /// readable by EncodeToPNG; EncodeNullable handles the null case.
    /// </summary>
    public static int Encode(Texture2D tex, byte[] buffer, int offset)
    {
        buffer[offset] = TEXTURE_2D_VALUE;
        offset = offset + 1;
        byte[] bytes = tex.EncodeToPNG();
        // Writing the length before the image lets the decoder size its array before it copies the
        // image bytes.
        offset = DataEncoder.Encode(bytes.Length, buffer, offset);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads the layout written by Encode(Texture2D). After the tag, the nested INT_VALUE entry
    /// gives the byte count that sizes the copy. The image is loaded into a new 1x1 ARGB32 texture
    /// without mipmaps, and LoadImage resizes it to the PNG's own dimensions.
    /// </summary>
    public static int Decode(out Texture2D tex, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != TEXTURE_2D_VALUE)
        {
            throw new System.Exception("Expected BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int bytesArrLength = 0;
        // Decode(out int) consumes its own tag and four bytes, so offset then points at the first
        // PNG byte.
        offset = DataEncoder.Decode(out bytesArrLength, buffer, offset);
        var bytes = new byte[bytesArrLength];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, bytesArrLength);
        offset = offset + bytesArrLength;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }

        tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        tex.LoadImage(bytes);
        return offset;
    }

    /// <summary>
    /// Nullable form of Encode(Texture2D). After TEXTURE_2D_VALUE it always writes a flag through
    /// Encode(byte), which takes two bytes (BYTE_VALUE and the flag). A null texture therefore
    /// takes 3 bytes, and a non-null one takes 3 + 5 + n. Both texture forms share the same leading
    /// tag, so the reader has to know which of the two was written.
    /// </summary>
    public static int EncodeNullable(Texture2D tex, byte[] buffer, int offset)
    {
        buffer[offset] = TEXTURE_2D_VALUE;
        offset = offset + 1;
        if (tex != null)
        {
            // NOT_NULL_INSTANCE is a byte constant, so overload resolution picks Encode(byte) and
            // writes a two-byte BYTE_VALUE entry rather than an int entry.
            offset = DataEncoder.Encode(NOT_NULL_INSTANCE, buffer, offset);
            byte[] bytes = tex.EncodeToPNG();
            offset = DataEncoder.Encode(bytes.Length, buffer, offset);
            if (BitConverter.IsLittleEndian == false)
            {
                Array.Reverse(bytes);
            }
            System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
            offset = offset + bytes.Length;
        }
        else
        {
            offset = DataEncoder.Encode(NULL_INSTANCE, buffer, offset);
        }
        return offset;
    }
    /// <summary>
    /// Reads the layout written by EncodeNullable. The flag is read with the byte decoder, so it
    /// must be preceded by BYTE_VALUE. Any flag other than NULL_INSTANCE counts as present, and the
    /// length and PNG bytes are then read exactly as in Decode(out Texture2D).
    /// </summary>
    public static int DecodeNullable(out Texture2D tex, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != TEXTURE_2D_VALUE)
        {
            throw new System.Exception("Expected BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        byte nullable = 0x00;
        offset = DataEncoder.Decode(out nullable, buffer, offset);
        if (nullable != NULL_INSTANCE)
        {
            int bytesArrLength = 0;
            offset = DataEncoder.Decode(out bytesArrLength, buffer, offset);
            var bytes = new byte[bytesArrLength];
            System.Buffer.BlockCopy(buffer, offset, bytes, 0, bytesArrLength);
            offset = offset + bytesArrLength;
            if (BitConverter.IsLittleEndian == false)
            {
                Array.Reverse(bytes);
            }

            tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            tex.LoadImage(bytes);
        }
        else
        {
            // Nothing follows a null flag, so offset stops right after it.
            tex = null;
        }
        return offset;
    }

    /// <summary>
    /// Writes BYTE_VALUE and the byte, two bytes in all. EncodeNullable also uses this to write its
    /// null flag.
    /// </summary>
    public static int Encode(byte i, byte[] buffer, int offset)
    {
        buffer[offset] = BYTE_VALUE;
        offset = offset + 1;
        byte[] bytes = new byte[1] { i };
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads a BYTE_VALUE entry into a byte; DecodeByte reads the same kind of entry into an int.
    /// </summary>
    public static int Decode(out byte i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != BYTE_VALUE)
        {
            throw new System.Exception("Expected BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 1;
        byte[] bytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }

        i = bytes[0];
        return offset;
    }

    /// <summary>
    /// Writes ARRAY_INT_VALUE, then the count through Encode(int), then the first bytesArrLength
    /// bytes of bytes, for 1 + 5 + count bytes in all. The count comes from the caller rather than
    /// bytes.Length, so a prefix of a larger array can be stored. It must not exceed bytes.Length,
    /// or BlockCopy throws. A count of 0 writes only the six header bytes. The bytes are copied
    /// as-is, with no reversal.
    /// </summary>
    public static int Encode(byte[] bytes, byte[] buffer, int offset, int bytesArrLength)
    {
        buffer[offset] = ARRAY_INT_VALUE;
        offset = offset + 1;
        offset = DataEncoder.Encode(bytesArrLength, buffer, offset);
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytesArrLength);
        offset = offset + bytesArrLength;
        return offset;
    }
    /// <summary>
    /// Allocates a fresh array of the stored count and copies that many bytes into it; a stored
    /// count of 0 yields an empty array.
    /// </summary>
    public static int Decode(out byte[] bytes, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != ARRAY_INT_VALUE)
        {
            throw new System.Exception("Expected ARRAY_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int bytesArrLength = 0;
        offset = DataEncoder.Decode(out bytesArrLength, buffer, offset);
        bytes = new byte[bytesArrLength];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, bytesArrLength);
        offset = offset + bytesArrLength;
        return offset;
    }

    /// <summary>
    /// Works like Decode(out byte[]) but copies into the array the caller already holds, so nothing
    /// is allocated. That array must be at least as long as the stored count, and any bytes past
    /// the count keep their earlier contents. The ref parameter is not reassigned here.
    /// </summary>
    public static int DecodeBytes(ref byte[] bytes, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != ARRAY_INT_VALUE)
        {
            throw new System.Exception("Expected ARRAY_INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int bytesArrLength = 0;
        offset = Decode(out bytesArrLength, buffer, offset);
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, bytesArrLength);
        offset = offset + bytesArrLength;
        return offset;
    }
    /// <summary>
    /// Writes LONG_VALUE plus eight little-endian bytes, nine bytes in all.
    /// </summary>
    public static int Encode(long i, byte[] buffer, int offset)
    {
        buffer[offset] = LONG_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(i);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads the nine-byte LONG_VALUE entry.
    /// </summary>
    public static int Decode(out long i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != LONG_VALUE)
        {
            throw new System.Exception("Expected LONG_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 8;
        var longValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, longValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(longValBytes);
        }
        i = BitConverter.ToInt64(longValBytes, 0);

        return offset;
    }
    /// <summary>
    /// Writes INT_VALUE plus four little-endian bytes, five bytes in all; for i = -1 the payload is
    /// FF FF FF FF. The texture and byte-array encoders use this method for their length fields.
    /// </summary>
    public static int Encode(int i, byte[] buffer, int offset)
    {
        buffer[offset] = INT_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(i);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads a BYTE_VALUE entry, as written by Encode(byte), and widens it to int, so the result is
    /// always between 0 and 255. An INT_VALUE entry fails the tag check here.
    /// </summary>
    public static int DecodeByte(out int i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != BYTE_VALUE)
        {
            throw new System.Exception("Expected BYTE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 1;
        var longValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, longValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(longValBytes);
        }

        i = longValBytes[0];
        return offset;
    }
    /// <summary>
    /// Reads the five-byte INT_VALUE entry. A byte or enum entry at this position fails the tag
    /// check.
    /// </summary>
    public static int Decode(out int i, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != INT_VALUE)
        {
            throw new System.Exception("Expected INT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 4;
        var intValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, intValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(intValBytes);
        }
        i = BitConverter.ToInt32(intValBytes, 0);

        return offset;
    }
    /// <summary>
    /// Writes FLOAT_VALUE plus the four IEEE-754 bytes of f, five bytes in all. NaN and infinities
    /// are stored as their bit patterns like any other value.
    /// </summary>
    public static int Encode(float f, byte[] buffer, int offset)
    {
        buffer[offset] = FLOAT_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(f);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    public static int Decode(out float f, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != FLOAT_VALUE)
        {
            throw new System.Exception("Expected FLOAT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 4;
        var floatValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, floatValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(floatValBytes);
        }
        f = BitConverter.ToSingle(floatValBytes, 0);

        return offset;
    }
    /// <summary>
    /// The ulong form writes the FLOAT_VALUE tag followed by eight bytes, nine bytes in all.
    /// Because it shares a tag with the four-byte float form, the tag alone does not tell the two
    /// apart, and the reader has to call the matching overload.
    /// </summary>
    public static int Encode(ulong f, byte[] buffer, int offset)
    {
        buffer[offset] = FLOAT_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(f);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Accepts the FLOAT_VALUE tag and then reads eight bytes, which is the layout Encode(ulong)
    /// writes.
    /// </summary>
    public static int Decode(out ulong f, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != FLOAT_VALUE)
        {
            throw new System.Exception("Expected FLOAT_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        int size = 8;
        var ulongValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, ulongValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(ulongValBytes);
        }
        f = BitConverter.ToUInt64(ulongValBytes, 0);

        return offset;
    }

    /// <summary>
    /// Writes DOUBLE_VALUE plus eight little-endian bytes, nine bytes in all.
    /// </summary>
    public static int Encode(double d, byte[] buffer, int offset)
    {
        buffer[offset] = DOUBLE_VALUE;
        offset = offset + 1;
        byte[] bytes = BitConverter.GetBytes(d);
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    /// <summary>
    /// Reads the nine-byte DOUBLE_VALUE entry.
    /// </summary>
    public static int Decode(out double d, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != DOUBLE_VALUE)
        {
            throw new System.Exception("Expected DOUBLE_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }
        int size = 8;
        var floatValBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, floatValBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(floatValBytes);
        }
        d = BitConverter.ToDouble(floatValBytes, 0);

        return offset;
    }
    /// <summary>
    /// Writes BOOL_VALUE followed by 0x01 for true or 0x00 for false, two bytes in all.
    /// </summary>
    public static int Encode(bool b, byte[] buffer, int offset)
    {
        buffer[offset] = BOOL_VALUE;
        offset = offset + 1;
        byte[] bytes = new byte[1] { b == true ? (byte)0x01 : (byte)0x00 };
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset = offset + bytes.Length;
        return offset;
    }
    public static int Decode(out bool b, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != BOOL_VALUE)
        {
            throw new System.Exception("Expected BOOL_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }
        int size = 1;
        var bytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, bytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes);
        }
        // Only 0x01 decodes as true; any other payload byte, such as 0x02, gives false.
        b = bytes[0] == 0x01 ? true : false;
        return offset;
    }
    /// <summary>
    /// Writes VECTOR_VALUE, then x, y and z as four-byte floats in that order, 13 bytes in all;
    /// starting at offset 0 the method returns 13.
    /// </summary>
    public static int Encode(Vector3 vec, byte[] buffer, int offset)
    {
        buffer[offset] = VECTOR_VALUE;
        offset = offset + 1;
        byte[] bytesX = BitConverter.GetBytes(vec.x);
        byte[] bytesY = BitConverter.GetBytes(vec.y);
        byte[] bytesZ = BitConverter.GetBytes(vec.z);
        // Each component is converted first and reversed only on big-endian hosts just before its
        // copy, so every float is stored little-endian.
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytesX);
        }
        System.Buffer.BlockCopy(bytesX, 0, buffer, offset, bytesX.Length);
        offset = offset + bytesX.Length;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytesY);
        }
        System.Buffer.BlockCopy(bytesY, 0, buffer, offset, bytesY.Length);
        offset = offset + bytesY.Length;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytesZ);
        }
        System.Buffer.BlockCopy(bytesZ, 0, buffer, offset, bytesZ.Length);
        offset = offset + bytesZ.Length;
        return offset;
    }
    /// <summary>
    /// Reads the 13-byte vector entry in the x, y, z order that Encode(Vector3) writes.
    /// </summary>
    public static int Decode(out Vector3 vec, byte[] buffer, int offset)
    {
        byte tag = buffer[offset];
        offset = offset + 1;
        if (tag != VECTOR_VALUE)
        {
            throw new System.Exception("Expected VECTOR_VALUE at " + (offset - 1).ToString() + " got '" + buffer[offset - 1].ToString() + "'");
        }

        // Starting from Vector3.zero gives the out value a full assignment before its fields are
        // set one at a time.
        vec = Vector3.zero;
        int size = 4;
        // One four-byte scratch array serves all three components. Each BlockCopy overwrites it
        // fully before the optional in-place reversal, so no component picks up another's bytes.
        byte[] floatBytes = new byte[size];
        System.Buffer.BlockCopy(buffer, offset, floatBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(floatBytes);
        }
        vec.x = BitConverter.ToSingle(floatBytes, 0);
        System.Buffer.BlockCopy(buffer, offset, floatBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(floatBytes);
        }
        vec.y = BitConverter.ToSingle(floatBytes, 0);
        System.Buffer.BlockCopy(buffer, offset, floatBytes, 0, size);
        offset = offset + size;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(floatBytes);
        }
        vec.z = BitConverter.ToSingle(floatBytes, 0);
        return offset;
    }
    /// <summary>
    /// Writes RECT_VALUE, then x, y, width and height as four-byte floats in that order, 17 bytes
    /// in all. Width and height are stored as given, including negative values.
    /// </summary>
    public static int Encode(Rect rect, byte[] buffer, int offset)
    {
        buffer[offset] = RECT_VALUE;
        offset = offset + 1;
        byte[] bytes1 = BitConverter.GetBytes(rect.x);
        byte[] bytes2 = BitConverter.GetBytes(rect.y);
        byte[] bytes3 = BitConverter.GetBytes(rect.width);
        byte[] bytes4 = BitConverter.GetBytes(rect.height);
        // As in the vector encoder, each field is reversed only on big-endian hosts just before
        // its copy, so all four floats are stored little-endian.
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes1);
        }
        System.Buffer.BlockCopy(bytes1, 0, buffer, offset, bytes1.Length);
        offset = offset + bytes1.Length;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes2);
        }
        System.Buffer.BlockCopy(bytes2, 0, buffer, offset, bytes2.Length);
        offset = offset + bytes2.Length;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes3);
        }
        System.Buffer.BlockCopy(bytes3, 0, buffer, offset, bytes3.Length);
        offset = offset + bytes3.Length;
        if (BitConverter.IsLittleEndian == false)
        {
            Array.Reverse(bytes4);
        }
        System.Buffer.BlockCopy(bytes4, 0, buffer, offset, bytes4.Length);
        offset = offset + bytes4.Length;
        return offset;
    }
}
