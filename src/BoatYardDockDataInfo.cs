/*
 * Holds a boatyard dock's layout offsets, its rotation and five phase lengths. It writes these
 * into a byte buffer and reads them back in a fixed order. Each method takes the current buffer
 * offset and returns the offset just past what it handled, so calls can be chained.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoatYardDockDataInfo : ISerialisable
{
    public List<FloorIntVector2> pierAccessOffsets, dockOffsets, clearWaterOffsets;
    public int rotation;
	/// <summary>
	/// These initialisers are the values that remain when older data is read without the length
	/// fields.
	/// </summary>
	public float initialise1Length = 1f, initialise2Length = 3f, finalise1Length = 1.5f, finalise2Length = 3f, finalise3Length = 1f;

    /// <summary>
    /// The write order must match Deserialise field for field. Otherwise every value after the
    /// first mismatch is read from the wrong bytes.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList<FloorIntVector2>(pierAccessOffsets, buffer, offset);
        offset = DataEncoder.EncodeList<FloorIntVector2>(dockOffsets, buffer, offset);
        offset = DataEncoder.Encode(rotation, buffer, offset);
        offset = DataEncoder.Encode(initialise1Length, buffer, offset);
        offset = DataEncoder.Encode(initialise2Length, buffer, offset);
        offset = DataEncoder.Encode(finalise1Length, buffer, offset);
        offset = DataEncoder.Encode(finalise2Length, buffer, offset);
        offset = DataEncoder.Encode(finalise3Length, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList<FloorIntVector2>(out pierAccessOffsets, buffer, offset);
        offset = DataEncoder.DecodeList<FloorIntVector2>(out dockOffsets, buffer, offset);
        offset = DataEncoder.Decode(out rotation, buffer, offset);
		// The five lengths are read only when the bundle version is 207 or higher. For older data
		// they keep their defaults of 1, 3, 1.5, 3 and 1, and the offset advances no further.
		if (Game.instance.currentBundleVersion >= 207) {
			offset = DataEncoder.Decode(out initialise1Length, buffer, offset);
			offset = DataEncoder.Decode(out initialise2Length, buffer, offset);
			offset = DataEncoder.Decode(out finalise1Length, buffer, offset);
			offset = DataEncoder.Decode(out finalise2Length, buffer, offset);
			offset = DataEncoder.Decode(out finalise3Length, buffer, offset);
		}
        return offset;
    }
}
