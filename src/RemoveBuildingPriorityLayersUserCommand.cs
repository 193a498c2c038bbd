/*
 * Removes a set of floor tile layers from a building's priority layers. The constructor turns each
 * layer into a FloorTileLayerRef. Prepare and Unprepare register and unregister this command
 * object with the building's priorityLayersData. Process resolves the refs into a list borrowed
 * from ReusableData, calls TryRemovePriorityLayers, and releases the list on every path.
 */
using System.Collections.Generic;

public class RemoveBuildingPriorityLayersUserCommand : UserCommand
{
    private int buildingUId;

    public List<FloorTileLayerRef> targetFloorTileLayerRefs;

    public override byte byteTypeId { get => 75; set { } }

    public RemoveBuildingPriorityLayersUserCommand() { }

    public RemoveBuildingPriorityLayersUserCommand(Building building, List<FloorTileLayer> layers)
    {
        this.buildingUId = building.uid;
        var count = layers.Count;
        targetFloorTileLayerRefs = new List<FloorTileLayerRef>();
        for (var i = 0; i < count; i++)
        {
            targetFloorTileLayerRefs.Add(layers[i].GetRef());
        }
    }

    /// <summary>
    /// Registers the command object itself, so Unprepare has to be called on the same instance to
    /// take that registration off; both methods do nothing if the building is gone.
    /// </summary>
    public override void Prepare()
    {
        base.Prepare();
        
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building == null)
        {
            return;
        }
        
        building.priorityLayersData.AddPreparedRemoveLayersCommand(this);
    }

    public override void Unprepare()
    {
        base.Unprepare();
        
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        if (building == null)
        {
            return;
        }
        
        building.priorityLayersData.RemovePreparedRemoveLayersCommand(this);
    }

    public override bool Process()
    {
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        var layerRefs = this.targetFloorTileLayerRefs;

        var targetLayers = ReusableData.GetLayerList();
        var layersCount = layerRefs.Count;
        for (var i = 0; i < layersCount; i++)
        {
            var layerRef = layerRefs[i];
            // Unresolvable refs are added as null rather than skipped, unlike the entity variant,
            // so one missing layer makes the whole command fail below.
            targetLayers.Add(Game.instance.floorData.GetFloorTileLayerByRef(layerRef));
        }

        if (building == null)
        {
            ReusableData.Release(targetLayers);
            return false;
        }
        
        // All or nothing: with refs to layers A and B and a deleted layer C the list is [A, B,
        // null], and Process returns false without removing A or B.
        foreach (var layer in targetLayers)
        {
            if (layer == null)
            {
                ReusableData.Release(targetLayers);
                return false;
            }
        }

        var isSuccess = building.priorityLayersData.TryRemovePriorityLayers(targetLayers);
        ReusableData.Release(targetLayers);
        
        return isSuccess;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}, targetFloorTileLayersRef: {2}", base.ToString(), 
            this.buildingUId, this.targetFloorTileLayerRefs.PrintInlineList());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        // Layer refs go through EncodeList while the uid uses Encode; Deserialise must call
        // DecodeList at the same position.
        offset = DataEncoder.EncodeList(this.targetFloorTileLayerRefs, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.DecodeList(out this.targetFloorTileLayerRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
