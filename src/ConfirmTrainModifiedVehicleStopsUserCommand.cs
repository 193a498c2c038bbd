/*
 * Carries a train's edited stops as whole VehicleStop objects. It encodes them with the list
 * encoder, and on Process it calls OnProcess on every stop before the train confirms the list.
 */
using System.Collections.Generic;

public class ConfirmTrainModifiedVehicleStopsUserCommand : UserCommand
{
    private List<VehicleStop> vehicleStops;

    private int trainUId;

    /// <summary>
    /// The getter returns a fixed id and the setter ignores assignments.
    /// </summary>
    public override byte byteTypeId
    {
        get
        {
            return 28;
        }
        set
        {
        }
    }

    public ConfirmTrainModifiedVehicleStopsUserCommand()
    {
    }

    public ConfirmTrainModifiedVehicleStopsUserCommand(Train train, List<VehicleStop> vehicleStops)
    {
        this.trainUId = train.uid;
        // Copies the list but not the stops, which stay shared with the caller.
        this.vehicleStops = new List<VehicleStop>(vehicleStops);
    }

    public override bool Process()
    {
        Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
        if (entityByUId == null)
        {
            // A missing train stops Process before any stop's OnProcess runs.
            return false;
        }
        foreach (VehicleStop vehicleStop in this.vehicleStops)
        {
            vehicleStop.OnProcess();
        }
        // The same list that was just processed is passed to the train.
        return entityByUId.ConfirmModifyingVehicleStops(this.vehicleStops);
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, string>("{0} - trainUId: {1}, vehicleStops: {2}", base.ToString(), this.trainUId, this.vehicleStops.PrintInlineList<VehicleStop>());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        // Written after the train uid and before the base fields; Deserialise reads them in this
        // order.
        offset = DataEncoder.EncodeList<VehicleStop>(this.vehicleStops, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        offset = DataEncoder.DecodeList<VehicleStop>(out this.vehicleStops, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
