/*
 * Clears all structures on a building, found by uid. The uid is the only field in the byte stream.
 * Process returns false when the building or its structures data is missing.
 */
using UnityEngine;

public class ClearStructuresUserCommand : UserCommand
{
    private int buildingUId;

    public override byte byteTypeId
    {
        get
        {
            return 7;
        }
        set
        {
        }
    }

    public ClearStructuresUserCommand()
    {
    }

    public ClearStructuresUserCommand(Building building)
    {
        this.buildingUId = building.uid;
    }

    public override bool Process()
    {
        Building building = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // A building can exist without structures data, so both references are checked before the
        // clear.
        if (building == null || building.structuresData == null)
        {
            return false;
        }
        building.structuresData.ClearAllStructures();
        return true;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid is written before the base fields, and Deserialise reads them back in that
        // order.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
