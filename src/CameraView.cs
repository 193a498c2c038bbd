/*
 * Holds a camera position and rotation and writes them to, or reads them from, a byte buffer in
 * that fixed order, returning the offset just past the data.
 */
using UnityEngine;

public struct CameraView : ISerialisable
{
    public Vector3 position;
    public Vector3 rotation;

    public int Serialise (byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(position, buffer, offset);
        offset = DataEncoder.Encode(rotation, buffer, offset);
        return offset;
    }

    public int Deserialise (byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out position, buffer, offset);
        offset = DataEncoder.Decode(out rotation, buffer, offset);
        return offset;
    }
}
