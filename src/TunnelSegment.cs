/*
 * Represents one tile of a tunnel. It is created on a tunnel floor layer, occupies that layer as a
 * soft occupier, and keeps a reference to its parent Tunnel. That reference is saved as a uid and
 * turned back into the entity in OnPostDeserialise.
 */
using UnityEngine;
#region Using Statements
#endregion

public class TunnelSegment : Entity
{
    public TunnelSegmentID typeId;

    public Tunnel parentTunnel;
    /// <summary>
    /// Parent uid read by Deserialise and held until OnPostDeserialise looks the tunnel up.
    /// </summary>
    private int ppParentTunnelUId;


    #region Overrides

    public override byte byteTypeId
    {
        get { return (byte)typeId; }
        set { this.typeId = (TunnelSegmentID)value; }
    }

    #endregion Overrides

    #region Public Methods

    /// <summary>
    /// Sets the parent and owner before occupying the layer, and calls base.OnCreation last.
    /// </summary>
    public void OnCreation(
        Player owner,
        Tunnel tunnel,
        FloorTileLayer layer,
        FloorIntVector2 direction,
        int baseHeight,
        int ceilingHeight
        )
    {
        this.parentTunnel = tunnel;

        SetOwner(owner);

        Debug.LogFormat("TunnelSegment.OnCreation - layer: {0}", layer);
        // Occupies the layer at its own coordinate facing direction; baseHeight and ceilingHeight
        // are not used in this method.
        SetOccupier(FloorTileLayer.OccupierType.SOFT, layer, layer.coord, direction);

        base.OnCreation();
    }

    /// <summary>
    /// Must follow Deserialise, which is the only place ppParentTunnelUId is set.
    /// </summary>
    public override void OnPostDeserialise()
    {
        base.OnPostDeserialise();

        this.parentTunnel = Game.instance.GetEntityByUId<Tunnel>(ppParentTunnelUId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    #endregion Public Methods

    #region ISerialisable

    public override string ToString()
    {
        return "[TunnelSegment]";
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // When serialising, encode Entity references as uIds
        offset = DataEncoder.EncodeEntity(this.parentTunnel, buffer, offset);

        // Serialise the rest of serialisable Members
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // When deserialising, decode as uIds, THEN use GetEntityByUId post-deserialisation to extract the actual Entity instances
        offset = DataEncoder.DecodeEntity(out ppParentTunnelUId, buffer, offset);

        // Deserialise the rest of serialisable Members
        return base.Deserialise(buffer, offset);
    }

    #endregion ISerialisable
}
