/*
 * Holds a snapshot of one floor tile layer for debugging: its coordinate, type, corner heights,
 * leeways, slopes, and references to the layers above, below and beside it. ToString flattens all
 * of this into one line. Serialise and Deserialise write and read the fields in the same fixed
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerDebugFloorTileLayerEntry : ISerialisable {
    public FloorIntVector2 coord;
    public FloorTileLayer.Type type;
    /// <summary>
    /// Starts with four entries, but Deserialise replaces the array with the decoded one, so after
    /// a load its length comes from the stream.
    /// </summary>
    public int[] upperHeightData = new int[4];
    public int[] lowerHeightData = new int[4];
    public int topHeight;
    public int lowHeight;
    public int avgUpperHeight;

    public int heightOccupation;
    public int upperHeightLeeway;
    public int lowerHeightLeeway;

    public float slopeWE;
    public float slopeNS;

    public FloorTileLayerRef layerAboveRef;
    public FloorTileLayerRef layerBelowRef;
    public List<FloorTileLayerRef> neighbourRefs;

    /// <summary>
    /// The three height values, the occupation and leeway values, and the two slopes are each
    /// pre-formatted into one sub-string, so the outer format string fills eight slots.
    /// </summary>
    public override string ToString() {
        return ReusableData.FormatString("PlayerDebugFloorTileLayerEntry coord: {0}, type: {1}, uHD: {2}, lHD: {3}, top-low-avgU:{4}, {5}, slope:{6}, neighbours:{7}", 
            coord,
            type,
            upperHeightData.PrintInlineList(),
            lowerHeightData.PrintInlineList(),
            ReusableData.FormatString("{0},{1},{2}", topHeight, lowHeight, avgUpperHeight),
            ReusableData.FormatString("hO:{0}, uHL{1}, lHL:{2}", heightOccupation, upperHeightLeeway, lowerHeightLeeway),
            ReusableData.FormatString("WE: {0}, NS: {1}", slopeWE, slopeNS),
            neighbourRefs.PrintInlineList());
    }

    #region Serialisation
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(coord, buffer, offset);
        offset = DataEncoder.Encode(type, buffer, offset);
        offset = DataEncoder.Encode(upperHeightData, buffer, offset);
        offset = DataEncoder.Encode(lowerHeightData, buffer, offset);
        offset = DataEncoder.Encode(topHeight, buffer, offset);
        offset = DataEncoder.Encode(lowHeight, buffer, offset);
        offset = DataEncoder.Encode(avgUpperHeight, buffer, offset);
        offset = DataEncoder.Encode(heightOccupation, buffer, offset);
        offset = DataEncoder.Encode(upperHeightLeeway, buffer, offset);
        offset = DataEncoder.Encode(lowerHeightLeeway, buffer, offset);
        offset = DataEncoder.Encode(slopeWE, buffer, offset);
        offset = DataEncoder.Encode(slopeNS, buffer, offset);
        // The two layer references go through the object encoder and the neighbour list through
        // the nullable-list encoder; Deserialise must use the matching decoders in the same
        // positions.
        offset = DataEncoder.EncodeObj(layerAboveRef, buffer, offset);
        offset = DataEncoder.EncodeObj(layerBelowRef, buffer, offset);
        offset = DataEncoder.EncodeNullableList(neighbourRefs, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out coord, buffer, offset);
        offset = DataEncoder.Decode(out type, buffer, offset);
        offset = DataEncoder.Decode(out upperHeightData, buffer, offset);
        offset = DataEncoder.Decode(out lowerHeightData, buffer, offset);
        offset = DataEncoder.Decode(out topHeight, buffer, offset);
        offset = DataEncoder.Decode(out lowHeight, buffer, offset);
        offset = DataEncoder.Decode(out avgUpperHeight, buffer, offset);
        offset = DataEncoder.Decode(out heightOccupation, buffer, offset);
        offset = DataEncoder.Decode(out upperHeightLeeway, buffer, offset);
        offset = DataEncoder.Decode(out lowerHeightLeeway, buffer, offset);
        offset = DataEncoder.Decode(out slopeWE, buffer, offset);
        offset = DataEncoder.Decode(out slopeNS, buffer, offset);
        offset = DataEncoder.DecodeObj(out layerAboveRef, buffer, offset);
        offset = DataEncoder.DecodeObj(out layerBelowRef, buffer, offset);
        offset = DataEncoder.DecodeNullableList(out neighbourRefs, buffer, offset);
        return offset;
    }
    #endregion
}
