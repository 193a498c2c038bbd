/*
 * Carries a building uid and a flag as a user command: both round-trip through a byte buffer, and
 * processing looks the building up and starts its upgrade when the flag is set.
 */
using UnityEngine;

public class ChangeResidenceAutoUpgradeUserCommand : UserCommand
{
    private int buildingUId;

    private bool isOn;

    public override byte byteTypeId
    {
        get
        {
            // The setter ignores assignments, so the type id stays fixed.
            return 17;
        }
        set
        {
        }
    }

    public ChangeResidenceAutoUpgradeUserCommand()
    {

    }

    public ChangeResidenceAutoUpgradeUserCommand(Building building, bool isOn)
    {
        this.buildingUId = building.uid;
        this.isOn = isOn;
    }

    public override bool Process()
    {
        Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
        // False signals that no building has the stored uid.
        if (entityByUId == null)
            return false;

        // A false flag changes nothing yet still reports success.
        if (this.isOn)
            entityByUId.StartUpgrade();

        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Own fields precede base data; Deserialise reads them back in this order.
        offset = DataEncoder.Encode(this.buildingUId, buffer, offset);
        offset = DataEncoder.Encode(this.isOn, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.buildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.isOn, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
