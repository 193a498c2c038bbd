using System.Collections.Generic;

/// <summary>
/// Sets the corner heights of one or more tile layers, as the sculpt tools and the AI shape the
/// ground.
/// </summary>
public class DoSculptUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Do_Sculpt; } set { } }

    public List<FloorTileLayerHeightRef> layerHeightRefs;

    public DoSculptUserCommand() { }

    public DoSculptUserCommand(List<FloorTileLayerHeightRef> layerHeightRefs)
    {
        this.layerHeightRefs = layerHeightRefs;
    }

    /// <summary>
    /// Fails when a layer no longer exists; every earlier layer in the list has been sculpted by
    /// then.
    /// </summary>
    public override bool Process()
    {
        if (layerHeightRefs == null || layerHeightRefs.Count == 0)
        {
            return false;
        }

        foreach (var layerHeightRef in layerHeightRefs)
        {
            if (layerHeightRef.layerRef.GetLayer() == null)
            {
                return false;
            }
            Game.instance.SculptFloorTileLayer(layerHeightRef);
        }
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        if (layerHeightRefs == null || layerHeightRefs.Count == 0)
        {
            return null;
        }
        return layerHeightRefs[0].layerRef.GetLayer();
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - layers: {1}", base.ToString(), layerHeightRefs != null ? layerHeightRefs.Count : 0);
    }

    /// <summary>
    /// Each entry is its layer ref followed by its corner heights.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(layerHeightRefs.Count, buffer, offset);
        foreach (var layerHeightRef in layerHeightRefs)
        {
            offset = DataEncoder.EncodeObj(layerHeightRef.layerRef, buffer, offset);
            offset = DataEncoder.Encode(layerHeightRef.cornerHeights, buffer, offset);
        }
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        int count;
        offset = DataEncoder.Decode(out count, buffer, offset);
        layerHeightRefs = new List<FloorTileLayerHeightRef>(count);
        for (int i = 0; i < count; i++)
        {
            FloorTileLayerRef layerRef;
            int[] cornerHeights;
            offset = DataEncoder.DecodeObj(out layerRef, buffer, offset);
            offset = DataEncoder.Decode(out cornerHeights, buffer, offset);
            layerHeightRefs.Add(new FloorTileLayerHeightRef() { layerRef = layerRef, cornerHeights = cornerHeights });
        }
        return base.Deserialise(buffer, offset);
    }
}
