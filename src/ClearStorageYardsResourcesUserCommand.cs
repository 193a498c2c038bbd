/*
 * Destroys all items held in a building's temporary storage, given the building's uid. The uid is
 * the only payload in the byte stream. Process fails when the building or its temporary storage
 * data is missing.
 */
using UnityEngine;

public class ClearStorageYardsResourcesUserCommand : UserCommand
{
    private int buildingUId;

    public override byte byteTypeId
    {
        get
        {
            return 124;
        }
        set
        {
        }
    }

    public ClearStorageYardsResourcesUserCommand()
    {
    }

    /// <summary>
    /// Takes a raw uid, so it can be built from a stored id without a Building reference.
    /// </summary>
    public ClearStorageYardsResourcesUserCommand(int buildingUId)
    {
        this.buildingUId = buildingUId;
    }

    public override bool Process()
    {
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // Buildings with no temporary storage data are refused here rather than reaching
        // DestroyStoredItems.
        if (entityByUId == null || entityByUId.temporaryStorageData == null)
        {
            return false;
        }
        // Clears every stored item in one call. The true and null arguments are passed through
        // without interpretation here.
        entityByUId.temporaryStorageData.DestroyStoredItems(true, null);
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - buildingUId: {1}", base.ToString(), this.buildingUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
