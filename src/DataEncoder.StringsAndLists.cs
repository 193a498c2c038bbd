/*
 * Reads and writes values in a tagged binary layout: every value starts with a one-byte type tag,
 * and multi-byte numbers are stored little-endian, with the bytes flipped on big-endian hosts.
 * Each method takes a buffer and a start offset and returns the offset just past what it wrote or
 * read, so calls are chained by passing each result into the next; the buffer must already be
 * large enough. Collections write tag, item count and items, and nullable forms add a marker byte
 * where 255 means null. Game objects are written as uids, ids or refs, so the decoders hand back
 * those values for the caller to resolve. A tag mismatch throws with the position and the byte
 * found.
 */
using UnityEngine;

public partial class DataEncoder
{
    /// <summary>
    /// Reads a tag, then x, y, width and height as four-byte floats. Starting at offset 10, it
    /// returns 27, since 1 + 4 × 4 = 17 bytes.
    /// </summary>
    public static int Decode(out Rect rect, byte[] buffer, int offset)
    {
        // The tag byte is consumed even when it is wrong, so the message reports offset - 1, which
        // is the tag's own position.
        if (buffer[offset++] != VECTOR_VALUE)
            throw new System.Exception("Expected VECTOR_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        rect = new Rect();
        int count = 4; //Float
        // One scratch array is reused for all four floats. Each copy overwrites it before it is
        // converted.
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        // Floats are stored little-endian, so a big-endian host flips the four bytes before
        // converting them.
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        rect.x = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        rect.y = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        rect.width = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        rect.height = System.BitConverter.ToSingle(bytes, 0);

        return offset;
    }

    /// <summary>
    /// Writes the tag and the four channel bytes r, g, b and a, 5 bytes in all, so a start at
    /// offset 0 returns 5.
    /// </summary>
    public static int Encode(Color32 col, byte[] buffer, int offset)
    {
        buffer[offset++] = COLOR32_VALUE;

        byte[] bytes = new byte[] { col.r, col.g, col.b, col.a };
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;

        return offset;
    }

    /// <summary>
    /// Reads back the tag plus r, g, b, a layout, taking the channels from the scratch array in
    /// that order.
    /// </summary>
    public static int Decode(out Color32 col, byte[] buffer, int offset)
    {
        if (buffer[offset++] != COLOR32_VALUE)
            throw new System.Exception("Expected COLOR32_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        col = new Color32();
        int count = 4;
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        col.r = bytes[0];
        col.g = bytes[1];
        col.b = bytes[2];
        col.a = bytes[3];

        return offset;
    }

    /// <summary>
    /// Writes the tag and then r, g, b and a as four-byte floats, 17 bytes in all. Each float is
    /// put in little-endian order before it is copied in.
    /// </summary>
    public static int Encode(Color col, byte[] buffer, int offset)
    {
        buffer[offset++] = COLOR_VALUE;

        byte[] rBytes = System.BitConverter.GetBytes(col.r);
        byte[] gBytes = System.BitConverter.GetBytes(col.g);
        byte[] bBytes = System.BitConverter.GetBytes(col.b);
        byte[] aBytes = System.BitConverter.GetBytes(col.a);

        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(rBytes);
        System.Buffer.BlockCopy(rBytes, 0, buffer, offset, rBytes.Length);
        offset += rBytes.Length;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(gBytes);
        System.Buffer.BlockCopy(gBytes, 0, buffer, offset, gBytes.Length);
        offset += gBytes.Length;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bBytes);
        System.Buffer.BlockCopy(bBytes, 0, buffer, offset, bBytes.Length);
        offset += bBytes.Length;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(aBytes);
        System.Buffer.BlockCopy(aBytes, 0, buffer, offset, aBytes.Length);
        offset += aBytes.Length;

        return offset;
    }

    /// <summary>
    /// Starts from a colour of all zeros, then fills r, g, b and a in the order the Color Encode
    /// wrote them.
    /// </summary>
    public static int Decode(out Color col, byte[] buffer, int offset)
    {
        if (buffer[offset++] != COLOR_VALUE)
            throw new System.Exception("Expected COLOR_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        col = new Color(0, 0, 0, 0);
        int count = 4; //Float
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        col.r = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        col.g = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        col.b = System.BitConverter.ToSingle(bytes, 0);

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);
        col.a = System.BitConverter.ToSingle(bytes, 0);

        return offset;
    }

    /// <summary>
    /// Writes the tag, a four-byte UTF-8 byte count and then the UTF-8 bytes. The count is in
    /// bytes, not characters: "né" has 2 characters but 3 bytes, so it takes 1 + 4 + 3 = 8 bytes. A
    /// null string throws; EncodeNullable is the form that accepts null.
    /// </summary>
    public static int Encode(string str, byte[] buffer, int offset)
    {
        buffer[offset++] = STRING_VALUE;

        // The length comes from GetByteCount, so it matches the byte array copied in below.
        byte[] length = System.BitConverter.GetBytes(System.Text.Encoding.UTF8.GetByteCount(str));
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(length);

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);

        System.Buffer.BlockCopy(length, 0, buffer, offset, length.Length);
        offset += length.Length;
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;

        return offset;
    }

    /// <summary>
    /// Reads the tag and the four-byte length, then decodes exactly that many bytes as UTF-8. A
    /// length of 0 gives an empty string.
    /// </summary>
    public static int Decode(out string str, byte[] buffer, int offset)
    {
        if (buffer[offset++] != STRING_VALUE)
            throw new System.Exception("Expected STRING_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 4; //int
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;

        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);

        int length = System.BitConverter.ToInt32(bytes, 0);

        // Decodes straight from the buffer at the current offset. The offset then moves past the
        // string, ready for the next value.
        str = System.Text.Encoding.UTF8.GetString(buffer, offset, length);
        offset += length;

        return offset;
    }

    /// <summary>
    /// Writes the tag and then a marker through the byte Encode: 255 for null, 1 otherwise. A
    /// non-null string follows with its length and bytes as in the string Encode, but without a
    /// second string tag.
    /// </summary>
    public static int EncodeNullable(string str, byte[] buffer, int offset)
    {
        buffer[offset++] = STRING_NULLABLE_VALUE;
        if (str == null)
        {
            // For null, only the tag and the marker are written.
            offset = Encode((byte)255, buffer, offset);
            return offset;
        }
        offset = Encode((byte)1, buffer, offset);

        byte[] length = System.BitConverter.GetBytes(System.Text.Encoding.UTF8.GetByteCount(str));
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(length);

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);

        System.Buffer.BlockCopy(length, 0, buffer, offset, length.Length);
        offset += length.Length;
        System.Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        offset += bytes.Length;

        return offset;
    }

    /// <summary>
    /// Reads the layout of EncodeNullable. Only a marker of exactly 255 means null; any other
    /// marker is read as a present string.
    /// </summary>
    public static int DecodeNullable(out string str, byte[] buffer, int offset)
    {
        if (buffer[offset++] != STRING_NULLABLE_VALUE)
            throw new System.Exception("Expected STRING_NULLABLE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        byte exists;
        offset = Decode(out exists, buffer, offset);
        if (exists == 255)
        {
            str = null;
            return offset;
        }

        int count = 4; //int
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;

        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);

        int length = System.BitConverter.ToInt32(bytes, 0);

        str = System.Text.Encoding.UTF8.GetString(buffer, offset, length);
        offset += length;

        return offset;
    }

    /// <summary>
    /// Same layout as the out-string Decode. It returns the string itself and moves the caller's
    /// offset through ref.
    /// </summary>
    public static string Decode(byte[] buffer, ref int offset)
    {
        if (buffer[offset++] != STRING_VALUE)
            throw new System.Exception("Expected STRING_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 4; //int
        byte[] bytes = new byte[count];

        System.Buffer.BlockCopy(buffer, offset, bytes, 0, count);
        offset += count;

        if (!System.BitConverter.IsLittleEndian)
            System.Array.Reverse(bytes);

        int length = System.BitConverter.ToInt32(bytes, 0);

        string str = System.Text.Encoding.UTF8.GetString(buffer, offset, length);
        offset += length;

        return str;
    }

    /// <summary>
    /// Writes the tag, the item count through the int Encode, then every item as a full tagged
    /// string. For the list "a", "bc", the items take 1 + 4 + 1 and 1 + 4 + 2 bytes. An empty list
    /// writes only the tag and the count; a null list throws.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<string> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_STRING_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        for (int t = 0; t < arr.Count; t++)
        {
            offset = Encode(arr[t], buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Returns a new list even when the count is 0. Each element goes through the string Decode, so
    /// each must carry its own STRING_VALUE tag.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<string> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_STRING_VALUE)
            throw new System.Exception("Expected LIST_STRING_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        // The count is read through the int Decode, the mirror of the Encode(arr.Count) call on
        // the writing side.
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<string>();
        for (int t = 0; t < count; t++)
        {
            string element = "";
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Same tag, count and items shape as the string list, with each int written by the int Encode.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<int> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_INT_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        for (int t = 0; t < arr.Count; t++)
        {
            offset = Encode(arr[t], buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Reads back the count and that many ints, keeping the order they were written in.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<int> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_INT_VALUE)
            throw new System.Exception("Expected LIST_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<int>();
        for (int t = 0; t < count; t++)
        {
            int element = 0;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// The queue is copied into a list in queue order, front first, so the bytes are exactly those
    /// of a List&lt;int&gt;.
    /// </summary>
    public static int Encode(System.Collections.Generic.Queue<int> arr, byte[] buffer, int offset)
    {
        offset = Encode(new System.Collections.Generic.List<int>(arr), buffer, offset);

        return offset;
    }
    /// <summary>
    /// Reads a List&lt;int&gt; layout and enqueues the items in stored order, so the first item
    /// read is the first to dequeue. Bytes written for a List&lt;int&gt; decode here just as well.
    /// </summary>
    public static int Decode(out System.Collections.Generic.Queue<int> arr, byte[] buffer, int offset)
    {
        System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
        offset = Decode(out list, buffer, offset);
        arr = new System.Collections.Generic.Queue<int>(list);

        return offset;
    }

    /// <summary>
    /// Works like the int queue: the queue is written as a List&lt;float&gt; in front-to-back order
    /// and read back the same way.
    /// </summary>
    public static int Encode(System.Collections.Generic.Queue<float> arr, byte[] buffer, int offset)
    {
        offset = Encode(new System.Collections.Generic.List<float>(arr), buffer, offset);

        return offset;
    }
    public static int Decode(out System.Collections.Generic.Queue<float> arr, byte[] buffer, int offset)
    {
        System.Collections.Generic.List<float> list = new System.Collections.Generic.List<float>();
        offset = Decode(out list, buffer, offset);
        arr = new System.Collections.Generic.Queue<float>(list);

        return offset;
    }

    /// <summary>
    /// Writes the tag, then either marker 1 with the count and the Rects, or marker 255 alone for a
    /// null list. An empty list is not null, so it writes marker 1 with a count of 0.
    /// </summary>
    public static int EncodeNullableList(System.Collections.Generic.List<Rect> objects, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_VALUE;

        if (objects != null)
        {
            offset = Encode((byte)1, buffer, offset); //Exists value
            int count = objects.Count;
            offset = Encode(count, buffer, offset);
            for (int t = 0; t < count; t++)
            {
                offset = Encode(objects[t], buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset); //Exists value
        }

        return offset;
    }
    /// <summary>
    /// Leaves objects null for marker 255. Any other marker reads a count and that many Rects.
    /// </summary>
    public static int DecodeNullableList(out System.Collections.Generic.List<Rect> objects, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_VALUE)
            throw new System.Exception("Expected LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        objects = null;

        byte exists = 0;
        offset = Decode(out exists, buffer, offset);

        if (exists != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);

            objects = new System.Collections.Generic.List<Rect>();
            for (int t = 0; t < count; t++)
            {
                Rect element = new Rect();
                offset = Decode(out element, buffer, offset);
                objects.Add(element);
            }
        }

        return offset;
    }

    /// <summary>
    /// Uses the same null-marker layout as the Rect version, with each item written as a full
    /// tagged string.
    /// </summary>
    public static int EncodeNullableList(System.Collections.Generic.List<string> objects, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_VALUE;

        if (objects != null)
        {
            offset = Encode((byte)1, buffer, offset); //Exists value
            int count = objects.Count;
            offset = Encode(count, buffer, offset);
            for (int t = 0; t < count; t++)
            {
                offset = Encode(objects[t], buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset); //Exists value
        }

        return offset;
    }
    /// <summary>
    /// The items come back through the string Decode, which needs each item's STRING_VALUE tag.
    /// </summary>
    public static int DecodeNullableList(out System.Collections.Generic.List<string> objects, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_VALUE)
            throw new System.Exception("Expected LIST_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        objects = null;

        byte exists = 0;
        offset = Decode(out exists, buffer, offset);

        if (exists != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);

            objects = new System.Collections.Generic.List<string>();
            for (int t = 0; t < count; t++)
            {
                string element = null;
                offset = Decode(out element, buffer, offset);
                objects.Add(element);
            }
        }

        return offset;
    }

    /// <summary>
    /// Shares the LIST_INT_VALUE tag with the int list, so the tag alone does not tell the two
    /// apart. Reader and writer must agree on the element type. Each item goes through the float
    /// Encode.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<float> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_INT_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        for (int t = 0; t < arr.Count; t++)
        {
            offset = Encode(arr[t], buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Reads the count and then that many floats through the float Decode, keeping the written
    /// order.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<float> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_INT_VALUE)
            throw new System.Exception("Expected LIST_INT_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<float>();
        for (int t = 0; t < count; t++)
        {
            float element = 0;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Writes the tag, the count, and then each byte through the byte Encode.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<byte> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_BYTE_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        for (int t = 0; t < arr.Count; t++)
        {
            offset = Encode(arr[t], buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Reads the count, then one byte per item, into a new list.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<byte> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_BYTE_VALUE)
            throw new System.Exception("Expected LIST_BYTE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<byte>();
        for (int t = 0; t < count; t++)
        {
            byte element = 0;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Stores only each tile's coord, so DecodeFloorTiles gives back a list of FloorIntVector2
    /// positions rather than tiles.
    /// </summary>
    public static int EncodeFloorTiles(System.Collections.Generic.List<FloorTile> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_FLOORTILE_VALUE;

        int count = arr.Count;
        offset = Encode(count, buffer, offset);
        for (int t = 0; t < count; t++)
        {
            offset = EncodeObj(arr[t].coord, buffer, offset);
        }

        return offset;
    }
    public static int DecodeFloorTiles(out System.Collections.Generic.List<FloorIntVector2> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_FLOORTILE_VALUE)
            throw new System.Exception("Expected LIST_FLOORTILE_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<FloorIntVector2>();
        for (int t = 0; t < count; t++)
        {
            FloorIntVector2 element;
            offset = DecodeObj(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Writes each layer's GetRef() behind a null marker. It shares its tag with the non-nullable
    /// List&lt;FloorTileLayer&gt; Encode but adds the marker byte, so each form must be read by its
    /// own decoder.
    /// </summary>
    public static int EncodeNullable(System.Collections.Generic.List<FloorTileLayer> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_FLOORTILELAYER_VALUE;

        if (arr != null)
        {
            offset = Encode((byte)1, buffer, offset); //Exists value
            int count = arr.Count;
            offset = Encode(count, buffer, offset);
            for (int t = 0; t < count; t++)
            {
                offset = EncodeObj(arr[t].GetRef(), buffer, offset);
            }
        }
        else
        {
            offset = Encode((byte)255, buffer, offset); //Exists value
        }

        return offset;
    }

    /// <summary>
    /// Returns null for marker 255; otherwise it returns the list of refs that were written, in
    /// order.
    /// </summary>
    public static int DecodeNullable(out System.Collections.Generic.List<FloorTileLayerRef> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_FLOORTILELAYER_VALUE)
            throw new System.Exception("Expected LIST_FLOORTILELAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        byte exists = 0;
        offset = Decode(out exists, buffer, offset);

        if (exists != 255)
        {
            int count = 0;
            offset = Decode(out count, buffer, offset);

            arr = new System.Collections.Generic.List<FloorTileLayerRef>();
            for (int t = 0; t < count; t++)
            {
                FloorTileLayerRef element;
                offset = DecodeObj(out element, buffer, offset);
                arr.Add(element);
            }
        }
        else
        {
            arr = null;
        }

        return offset;
    }

    /// <summary>
    /// Same as the nullable form without the marker: tag, count, then each layer's ref.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<FloorTileLayer> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_FLOORTILELAYER_VALUE;

        int count = arr.Count;
        offset = Encode(count, buffer, offset);
        for (int t = 0; t < count; t++)
        {
            offset = EncodeObj(arr[t].GetRef(), buffer, offset);
        }

        return offset;
    }
    public static int Decode(out System.Collections.Generic.List<FloorTileLayerRef> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_FLOORTILELAYER_VALUE)
            throw new System.Exception("Expected LIST_FLOORTILELAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<FloorTileLayerRef>();
        for (int t = 0; t < count; t++)
        {
            FloorTileLayerRef element;
            offset = DecodeObj(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Items are written in the set's own enumeration order.
    /// </summary>
    public static int Encode(System.Collections.Generic.HashSet<FloorTileLayer> hash, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_FLOORTILELAYER_VALUE;

        offset = Encode(hash.Count, buffer, offset); //Number of items

        foreach (FloorTileLayer tileLayer in hash)
        {
            offset = EncodeObj(tileLayer.GetRef(), buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// HashSet.Add skips an item that is already present. If refs compare equal, the decoded set
    /// holds fewer than count items.
    /// </summary>
    public static int Decode(out System.Collections.Generic.HashSet<FloorTileLayerRef> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_FLOORTILELAYER_VALUE)
            throw new System.Exception("Expected HASHSET_FLOORTILELAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.HashSet<FloorTileLayerRef>();
        for (int t = 0; t < count; t++)
        {
            FloorTileLayerRef element;
            offset = DecodeObj(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Enumerates the queue front to back, so the matching Decode re-enqueues the refs in the same
    /// order.
    /// </summary>
    public static int Encode(System.Collections.Generic.Queue<FloorTileLayer> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = QUEUE_FLOORTILELAYER_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (FloorTileLayer tileLayer in arr)
        {
            offset = EncodeObj(tileLayer.GetRef(), buffer, offset);
        }

        return offset;
    }
    public static int Decode(out System.Collections.Generic.Queue<FloorTileLayerRef> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != QUEUE_FLOORTILELAYER_VALUE)
            throw new System.Exception("Expected QUEUE_FLOORTILELAYER_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.Queue<FloorTileLayerRef>();
        for (int t = 0; t < count; t++)
        {
            FloorTileLayerRef element;
            offset = DecodeObj(out element, buffer, offset);
            arr.Enqueue(element);
        }

        return offset;
    }

    /// <summary>
    /// Writes each player's gameId after the tag and count. The List and Queue forms share
    /// QUEUE_PLAYERS_VALUE, so their bytes are interchangeable.
    /// </summary>
    public static int EncodePlayers(System.Collections.Generic.List<Player> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = QUEUE_PLAYERS_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Player player in arr)
        {
            offset = Encode(player.gameId, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Rejects a negative count, or one larger than the bytes left after the count, before an array
    /// of that size is allocated. With 20 bytes left, a count of 1000 throws.
    /// </summary>
    private static void CheckElementCount(int count, byte[] buffer, int offset)
    {
        if (count < 0 || count > buffer.Length - offset)
            throw new System.Exception("Invalid element count " + count + " at " + offset);
    }

    /// <summary>
    /// Reads one byte per player through the byte Decode into an array, in written order.
    /// </summary>
    public static int DecodePlayers(out byte[] arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != QUEUE_PLAYERS_VALUE)
            throw new System.Exception("Expected QUEUE_PLAYERS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);
        CheckElementCount(count, buffer, offset);

        arr = new byte[count];
        for (int t = 0; t < count; t++)
        {
            byte element;
            offset = Decode(out element, buffer, offset);
            arr[t] = element;
        }

        return offset;
    }

    public static int EncodePlayers(System.Collections.Generic.Queue<Player> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = QUEUE_PLAYERS_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Player player in arr)
        {
            offset = Encode(player.gameId, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Reads the same items as the array form, enqueued in written order.
    /// </summary>
    public static int DecodePlayers(out System.Collections.Generic.Queue<byte> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != QUEUE_PLAYERS_VALUE)
            throw new System.Exception("Expected QUEUE_PLAYERS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.Queue<byte>();
        for (int t = 0; t < count; t++)
        {
            byte element;
            offset = Decode(out element, buffer, offset);
            arr.Enqueue(element);
        }

        return offset;
    }

    /// <summary>
    /// Has its own HASHSET_PLAYERS_VALUE tag, so the List and Queue decoders do not read it.
    /// </summary>
    public static int EncodePlayers(System.Collections.Generic.HashSet<Player> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = HASHSET_PLAYERS_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Player player in arr)
        {
            offset = Encode(player.gameId, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Repeated bytes collapse into a single entry of the set.
    /// </summary>
    public static int DecodePlayers(out System.Collections.Generic.HashSet<byte> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_PLAYERS_VALUE)
            throw new System.Exception("Expected HASHSET_PLAYERS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.HashSet<byte>();
        for (int t = 0; t < count; t++)
        {
            byte element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Stores each connection's uid, with -1 for a null entry. The decoder returns uids that the
    /// caller must resolve.
    /// </summary>
    public static int EncodeTransportConnections<T>(System.Collections.Generic.List<T> arr, byte[] buffer, int offset) where T : TransportConnection
    {
        buffer[offset++] = LIST_TRANSPORT_CONNECTIONS_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (TransportConnection connection in arr)
        {
            offset = Encode(connection != null ? connection.uid : -1, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Returns the uids as an array in written order, after the count has passed CheckElementCount.
    /// </summary>
    public static int DecodeTransportConnections(out int[] arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_TRANSPORT_CONNECTIONS_VALUE)
            throw new System.Exception("Expected LIST_TRANSPORT_CONNECTIONS_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);
        CheckElementCount(count, buffer, offset);

        arr = new int[count];
        for (int t = 0; t < count; t++)
        {
            int element;
            offset = Decode(out element, buffer, offset);
            arr[t] = element;
        }

        return offset;
    }

    /// <summary>
    /// Stores each entity's uid, with -1 for a null entry. The List, Queue, HashSet and LinkedList
    /// forms each use their own tag, so each decoder reads only its own form.
    /// </summary>
    public static int EncodeEntities<T>(System.Collections.Generic.List<T> arr, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = LIST_ENTITIES_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Entity entity in arr)
        {
            offset = Encode(entity != null ? entity.uid : -1, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Returns the uids in written order; a -1 entry is where a null entity was written.
    /// </summary>
    public static int DecodeEntities(out int[] arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_ENTITIES_VALUE)
            throw new System.Exception("Expected LIST_ENTITIES_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);
        CheckElementCount(count, buffer, offset);

        arr = new int[count];
        for (int t = 0; t < count; t++)
        {
            int element;
            offset = Decode(out element, buffer, offset);
            arr[t] = element;
        }

        return offset;
    }

    public static int EncodeEntities<T>(System.Collections.Generic.Queue<T> arr, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = QUEUE_ENTITIES_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Entity entity in arr)
        {
            offset = Encode(entity != null ? entity.uid : -1, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Queue form: the uids are enqueued in written order, so the front of the queue is the first
    /// uid written.
    /// </summary>
    public static int DecodeEntities(out System.Collections.Generic.Queue<int> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != QUEUE_ENTITIES_VALUE)
            throw new System.Exception("Expected QUEUE_ENTITIES_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.Queue<int>();
        for (int t = 0; t < count; t++)
        {
            int element;
            offset = Decode(out element, buffer, offset);
            arr.Enqueue(element);
        }

        return offset;
    }

    public static int EncodeEntities<T>(System.Collections.Generic.HashSet<T> arr, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = HASHSET_ENTITIES_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (Entity entity in arr)
        {
            offset = Encode(entity != null ? entity.uid : -1, buffer, offset);
        }

        return offset;
    }
    /// <summary>
    /// Repeated uids, including several -1 entries, collapse into one entry of the set.
    /// </summary>
    public static int DecodeEntities(out System.Collections.Generic.HashSet<int> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != HASHSET_ENTITIES_VALUE)
            throw new System.Exception("Expected HASHSET_ENTITIES_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.HashSet<int>();
        for (int t = 0; t < count; t++)
        {
            int element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }

    /// <summary>
    /// Walks the linked list from First to Last and writes each node's uid.
    /// </summary>
    public static int EncodeEntities<T>(System.Collections.Generic.LinkedList<T> arr, byte[] buffer, int offset) where T : Entity
    {
        buffer[offset++] = LINKEDLIST_ENTITIES_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        System.Collections.Generic.LinkedListNode<T> curr = arr.First;
        while (curr != null)
        {
            offset = Encode(curr.Value.uid, buffer, offset);
            curr = curr.Next;
        }

        return offset;
    }
    /// <summary>
    /// Returns the uids as an array in first-to-last order.
    /// </summary>
    public static int DecodeLinkedListEntities(out int[] arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LINKEDLIST_ENTITIES_VALUE)
            throw new System.Exception("Expected LINKEDLIST_ENTITIES_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);
        CheckElementCount(count, buffer, offset);

        arr = new int[count];
        for (int t = 0; t < count; t++)
        {
            int element;
            offset = Decode(out element, buffer, offset);
            arr[t] = element;
        }

        return offset;
    }
    /// <summary>
    /// Writes the tag, the count, and then each BiomeId through its own Encode overload.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<BiomeId> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_BIOMEID_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (BiomeId biomeId in arr)
        {
            offset = Encode(biomeId, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Reads count BiomeIds back in written order.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<BiomeId> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_BIOMEID_VALUE)
            throw new System.Exception("Expected LIST_BIOMEID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<BiomeId>();
        for (int t = 0; t < count; t++)
        {
            BiomeId element = 0;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }


    /// <summary>
    /// Same layout as the BiomeId list, under the LIST_BOATID_VALUE tag.
    /// </summary>
    public static int Encode(System.Collections.Generic.List<BoatID> arr, byte[] buffer, int offset)
    {
        buffer[offset++] = LIST_BOATID_VALUE;

        offset = Encode(arr.Count, buffer, offset); //Number of items

        foreach (BoatID boatId in arr)
        {
            offset = Encode(boatId, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Reads count BoatIDs back in written order.
    /// </summary>
    public static int Decode(out System.Collections.Generic.List<BoatID> arr, byte[] buffer, int offset)
    {
        if (buffer[offset++] != LIST_BOATID_VALUE)
            throw new System.Exception("Expected LIST_BOATID_VALUE at " + (offset - 1) + " got '" + buffer[offset - 1] + "'");

        int count = 0;
        offset = Decode(out count, buffer, offset);

        arr = new System.Collections.Generic.List<BoatID>();
        for (int t = 0; t < count; t++)
        {
            BoatID element;
            offset = Decode(out element, buffer, offset);
            arr.Add(element);
        }

        return offset;
    }
}
