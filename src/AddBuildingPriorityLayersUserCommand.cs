/*
 * Adds floor tile layers to a building's priority layers. The layers are stored as
 * FloorTileLayerRef values so the command can be serialised, and the game's floor data turns them
 * back into layers in Process. Prepare and Unprepare register and unregister the command object
 * itself with the building's priority layers data. The same instance must therefore reach both
 * calls for the removal to match.
 */
using System.Collections.Generic;

public class AddBuildingPriorityLayersUserCommand : UserCommand
{
	private int buildingUId;
	public List<FloorTileLayerRef> targetFloorTileLayerRefs;
    public override byte byteTypeId
	{
		get => 74;
		set { }
	}

	// External constructor

	public AddBuildingPriorityLayersUserCommand(){}

	public AddBuildingPriorityLayersUserCommand(Building building, List<FloorTileLayer> layers)
	{
		buildingUId = building.uid;
		int __count = layers.Count;
		targetFloorTileLayerRefs = new List<FloorTileLayerRef>();
		for (int i = 0; i < __count; i++)
		{
            targetFloorTileLayerRefs.Add(layers[i].GetRef());
		}
	}

	// Create

	public override void Prepare()
	{
		base.Prepare();
		var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building == null)
        {
            return;
        }

        building.priorityLayersData.AddPreparedAddLayersCommand(this);
    }

    public override void Unprepare()
    {
        base.Unprepare();
        var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building == null)
        {
            return;
        }

        building.priorityLayersData.RemovePreparedAddLayersCommand(this);
    }

    // Update

    public override bool Process()
	{
		var building = Game.instance.GetEntityByUId<Building>(buildingUId);
        if (building == null)
		{
			return false;
		}
        
		var preparedLayers = ReusableData.GetLayerList();
        int __prepareLayerCount = targetFloorTileLayerRefs.Count;
        for (int i = 0; i < __prepareLayerCount; i++)
        {
            // Each ref is resolved through floor data in stored order, and the result is added as
            // returned. The pooled list is released before the method returns.
            preparedLayers.Add(Game.instance.floorData.GetFloorTileLayerByRef(targetFloorTileLayerRefs[i]));
        }
		bool changeHappened = building.priorityLayersData.TryAddPriorityLayers(preparedLayers, true);

        ReusableData.Release(preparedLayers);
		return changeHappened;
	}

	// Logic

	// Get

	// Interface

	// State

	// Utility

	public override string ToString()
	{
		return "{0} - buildingUId: {1}, targetFloorTileLayerRefs: {2}".FormatString(base.ToString(), buildingUId, targetFloorTileLayerRefs.PrintInlineList());
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
        // The ref list goes through EncodeList and DecodeList. Both sides must use that same pair
        // so the element count and items line up.
        offset = DataEncoder.EncodeList(targetFloorTileLayerRefs, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
        offset = DataEncoder.DecodeList(out targetFloorTileLayerRefs, buffer, offset);
        return base.Deserialise(buffer, offset);
	}
}
