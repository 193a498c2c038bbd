/*
 * Starts or cancels stop editing on a vehicle, given only its uid and an on/off flag. At process
 * time the uid is resolved as a plain Entity. Then it is tested against TransportBoat and Train,
 * and the matching type's start or cancel method is called depending on the flag.
 */
using UnityEngine;

public class ChangeVehicleStopsModificationStateUserCommand : UserCommand
{
    private int vehicleUId;

    private bool isOn;

    public override byte byteTypeId
    {
        get
        {
            return 126;
        }
        set
        {
        }
    }

    public ChangeVehicleStopsModificationStateUserCommand()
    {
    }

    /// <summary>
    /// Takes a raw uid instead of an entity, so the command can be built without the caller holding
    /// a typed vehicle reference.
    /// </summary>
    public ChangeVehicleStopsModificationStateUserCommand(int vehicleUId, bool isOn)
    {
        this.vehicleUId = vehicleUId;
        this.isOn = isOn;
    }

    public override bool Process()
    {
        // The lookup uses the Entity base type, so any entity with this uid is found; its actual
        // type is sorted out below.
        Entity entityByUId = Game.instance.GetEntityByUId<Entity>(this.vehicleUId);
        if (entityByUId == null)
        {
            return false;
        }
        // isOn true calls StartModifyingVehicleStops, and false calls CancelModifyingVehicleStops.
        TransportBoat transportBoat = entityByUId as TransportBoat;
        if (transportBoat != null)
        {
            if (this.isOn)
            {
                transportBoat.StartModifyingVehicleStops();
            }
            else
            {
                transportBoat.CancelModifyingVehicleStops();
            }
        }
        // The same start or cancel choice is made for trains, each through its own methods.
        Train train = entityByUId as Train;
        if (train != null)
        {
            if (this.isOn)
            {
                train.StartModifyingVehicleStops();
            }
            else
            {
                train.CancelModifyingVehicleStops();
            }
        }
        // Returns true for any entity that exists, including one that is neither a boat nor a
        // train, in which case nothing is changed.
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, bool>("{0} - buildingUId: {1}, isOn: {2}", base.ToString(), this.vehicleUId, this.isOn);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Uid then flag, followed by base fields; Deserialise reads in the same order.
        offset = DataEncoder.Encode(this.vehicleUId, buffer, offset);
        offset = DataEncoder.Encode(this.isOn, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.vehicleUId, buffer, offset);
        offset = DataEncoder.Decode(out this.isOn, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
