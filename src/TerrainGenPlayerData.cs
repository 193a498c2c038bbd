/*
 * Holds a player's id, coordinate and rotation from terrain generation and writes them to or reads
 * them from a byte buffer in a fixed order.
 */
using Priority_Queue;
using UnityEngine;

public class TerrainGenPlayerData : ISerialisable
{
    public int playerId;
    public FloorIntVector2 coord;
    public FloorIntVector2 rotation;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.playerId, buffer, offset);
        offset = DataEncoder.Encode(this.coord, buffer, offset);
        offset = DataEncoder.Encode(this.rotation, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Reads playerId, coord and rotation in the order Serialise writes them and returns the offset
    /// after the last one, so a change on either side needs the same change on the other.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.playerId, buffer, offset);
        offset = DataEncoder.Decode(out this.coord, buffer, offset);
        offset = DataEncoder.Decode(out this.rotation, buffer, offset);
        return offset;
    }
}
