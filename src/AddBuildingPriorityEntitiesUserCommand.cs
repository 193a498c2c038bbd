/*
 * A command that adds entities to a building's priority entity list, optionally clearing the list
 * first. Entities are kept as uids and resolved in Process, where any uid that no longer resolves
 * is dropped. The remaining entities go to the building's priority entities data in one call. The
 * command's result is whether that call reported a change.
 */
using System.Collections.Generic;

public class AddBuildingPriorityEntitiesUserCommand : UserCommand
{
	private int buildingUId;
	private List<int> targetEntityUIds;
	private bool isClear;
	public override byte byteTypeId
	{
		get => 135;
		set { }
	}

	// External constructor

	public AddBuildingPriorityEntitiesUserCommand(){}

	public AddBuildingPriorityEntitiesUserCommand(Building building, List<Entity> entities, bool isClear)
	{
		buildingUId = building.uid;
		this.isClear = isClear;
		int __count = entities.Count;
		targetEntityUIds = new List<int>();
		for (int i = 0; i < __count; i++)
		{
			targetEntityUIds.Add(entities[i].uid);
		}
	}

	// Create

	// Update

	public override bool Process()
	{
		var building = Game.instance.GetEntityByUId<Building>(buildingUId);
		if (building == null)
		{
			return false;
		}

		// Pooled list from ReusableData. It is released before returning, so it must not be kept
		// after that.
		var preparedEntities = ReusableData.GetEntityList();
		int __prepareEntityCount = targetEntityUIds.Count;
		for (int i = 0; i < __prepareEntityCount; i++)
		{
			Entity entity = Game.instance.GetEntityByUId<Entity>(targetEntityUIds[i]);
			if (entity != null)
			{
				preparedEntities.Add(entity);
			}
		}

		// Clearing runs before the add, so the entities added by this command are not removed by
		// it.
		if (isClear)
		{
			building.priorityEntitiesData.ClearAllPriorityEntities(false);
		}
		bool changeHappened = building.priorityEntitiesData.TryAddPriorityEntities(preparedEntities, false);

        ReusableData.Release(preparedEntities);
        return changeHappened;
	}

	// Logic

	// Get

	// Interface

	// State

	// Utility

	public override string ToString()
	{
		return "{0} - buildingUId: {1}, targetFloorTileLayerRefs: {2}".FormatString(base.ToString(), buildingUId, targetEntityUIds.PrintInlineList());
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		offset = DataEncoder.Encode(targetEntityUIds, buffer, offset);
		offset = DataEncoder.Encode(isClear, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		// Reads back in the order Serialise wrote: uid, uid list, then the clear flag.
		offset = DataEncoder.Decode(out targetEntityUIds, buffer, offset);
		offset = DataEncoder.Decode(out isClear, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
