/*
 * Resets the heights of a set of tile layers as one command. It keeps layer refs that are turned
 * back into layers only when it runs or is focused, and serialises them as a list ahead of the
 * base fields.
 */
using System.Collections.Generic;

/// <summary>
/// Puts tile layers back to their original heights. Occupied layers and layers with a road or
/// path keep their heights.
/// </summary>
public class DoSculptResetUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Do_Sculpt_Reset; } set { } }

    /// <summary>
    /// Null after the parameterless constructor until Deserialise fills it.
    /// </summary>
    public List<FloorTileLayerRef> floorTileLayerRefs;

    public DoSculptResetUserCommand() { }

    public DoSculptResetUserCommand(FloorTileLayer layer)
    {
        this.floorTileLayerRefs = new List<FloorTileLayerRef>() { layer.GetRef() };
    }

    public DoSculptResetUserCommand(List<FloorTileLayer> layers)
    {
        this.floorTileLayerRefs = new List<FloorTileLayerRef>();
        foreach (var layer in layers)
        {
            this.floorTileLayerRefs.Add(layer.GetRef());
        }
    }

    /// <summary>
    /// Succeeds when at least one layer was reset.
    /// </summary>
    public override bool Process()
    {
        bool isAnyReset = false;
        foreach (var layerRef in floorTileLayerRefs)
        {
            FloorTileLayer layer = layerRef.GetLayer();
            // Layers that no longer resolve, or whose reset does not happen, are skipped without
            // stopping the loop.
            if (layer != null && layer.TryResetToOriginalHeights())
            {
                // These follow-up steps run only for layers whose heights actually changed.
                layer.ConfirmUpperHeights();
                layer.RecheckForSecondaryBuildingEntrances();
                isAnyReset = true;
            }
        }
        // For example, three refs with one layer reset give true, and an empty list gives false.
        return isAnyReset;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Uses the first layer only; an empty list gives null.
        return floorTileLayerRefs.Count > 0 ? floorTileLayerRefs[0].GetLayer() : null;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - layers: {1}", base.ToString(), floorTileLayerRefs.Count);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList(floorTileLayerRefs, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.DecodeList(out floorTileLayerRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
