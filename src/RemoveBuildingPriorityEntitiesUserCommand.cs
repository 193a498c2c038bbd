/*
 * Removes a set of entities from a building's priority entities, with the building and the
 * entities stored by uid. The constructor copies each entity's uid into targetEntityUIds. Process
 * resolves those uids into a list borrowed from ReusableData and fails if the building is gone.
 * Otherwise it hands the list to TryRemovePriorityEntities and returns that result, giving the
 * list back with Release on every exit.
 */
using System.Collections.Generic;

public class RemoveBuildingPriorityEntitiesUserCommand : UserCommand
{
    private int buildingUId;

    private List<int> targetEntityUIds;

    public override byte byteTypeId { get => 136; set { } }

    public RemoveBuildingPriorityEntitiesUserCommand() { }

    /// <summary>
    /// Builds a new uid list, so later changes to the caller's entity list don't affect the
    /// command.
    /// </summary>
    public RemoveBuildingPriorityEntitiesUserCommand(Building building, List<Entity> entities)
    {
        this.buildingUId = building.uid;
        var count = entities.Count;
        targetEntityUIds = new List<int>();
        for (var i = 0; i < count; i++)
        {
            targetEntityUIds.Add(entities[i].uid);
        }
    }

    public override bool Process()
    {
        var building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        var entityUIds = this.targetEntityUIds;

        var targetEntities = ReusableData.GetEntityList();
        var entitiesCount = entityUIds.Count;
        for (var i = 0; i < entitiesCount; i++)
        {
            var entityUId = entityUIds[i];
            var entity = Game.instance.GetEntityByUId<Entity>(entityUId);
            // Uids that no longer resolve are dropped without failing, so the removal goes ahead
            // with the entities still present: uids [12, 40, 57] with 40 gone pass [12, 57] on.
            if (entity != null)
            {
                targetEntities.Add(entity);
            }
        }

        if (building == null)
        {
            ReusableData.Release(targetEntities);
            return false;
        }
        
        foreach (var entity in targetEntities)
        {
            if (entity == null)
            {
                ReusableData.Release(targetEntities);
                return false;
            }
        }

        // The list is released right after this call, so TryRemovePriorityEntities must not keep a
        // reference to it.
        var isSuccess = building.priorityEntitiesData.TryRemovePriorityEntities(targetEntities);
        ReusableData.Release(targetEntities);
        
        return isSuccess;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - buildingUId: {1}, targetFloorTileLayersRef: {2}", base.ToString(), 
            this.buildingUId, this.targetEntityUIds.PrintInlineList());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.targetEntityUIds, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.targetEntityUIds, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
