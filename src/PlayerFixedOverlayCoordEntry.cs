/*
 * Describes one overlay marker at a floor coordinate, with a display mode (Coord or Number1 to
 * Number9) and a colour choice that GetColour turns into a Unity Color.
 */
using UnityEngine;

public class PlayerFixedOverlayCoordEntry : ISerialisable {
    public DisplayType displayType;
    public ColourType colourType;
    public FloorIntVector2 coord;
    public int[] heightData;

    public Color GetColour() {
        switch (colourType) {
            case ColourType.Black:
                return Color.black;

            case ColourType.White:
                return Color.white;

            case ColourType.Red:
                return Color.red;

            case ColourType.Green:
                return Color.green;

            case ColourType.Blue:
                return Color.blue;

            case ColourType.Yellow:
                return Color.yellow;

            case ColourType.Purple:
                // Purple has no built-in Unity constant, so it is built from RGB 0.7, 0, 1, with
                // alpha defaulting to 1.
                return new Color(0.7f, 0.0f, 1.0f);

            // Any value outside the enum, such as one cast from an unlisted int, falls back to
            // black.
            default:
                return Color.black;
        }
    }

    #region Serialisation
    /// <summary>
    /// Only the display type, colour type and coord are written; heightData is neither written nor
    /// read.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(displayType, buffer, offset);
        offset = DataEncoder.Encode(colourType, buffer, offset);
        offset = DataEncoder.Encode(coord, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out displayType, buffer, offset);
        offset = DataEncoder.Decode(out colourType, buffer, offset);
        offset = DataEncoder.Decode(out coord, buffer, offset);
        return offset;
    }
    #endregion


    public enum DisplayType {
        Coord,
        Number1,
        Number2,
        Number3,
        Number4,
        Number5,
        Number6,
        Number7,
        Number8,
        Number9,
    }

    public enum ColourType {
        Black,
        White,
        Red,
        Green,
        Blue,
        Yellow,
        Purple,
    }
}
