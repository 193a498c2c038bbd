/*
 * Carries a boat's edited stops as the VehicleStop objects themselves, encoded whole with the list
 * encoder instead of being reduced to uids. Process resolves the boat by uid, calls OnProcess on
 * every stop, then hands the same list to ConfirmModifyingVehicleStops.
 */
using System.Collections.Generic;

public class ConfirmBoatModifiedVehicleStopsUserCommand : UserCommand
{
    private List<VehicleStop> vehicleStops;

    /// <summary>
    /// Set only by the two-argument constructor, so it is null on a decoded instance.
    /// </summary>
    private TransportBoat boat;

    private int boatUId;

    public override byte byteTypeId
    {
        get
        {
            return 27;
        }
        set
        {
        }
    }

    public ConfirmBoatModifiedVehicleStopsUserCommand()
    {
    }

    public ConfirmBoatModifiedVehicleStopsUserCommand(TransportBoat boat, List<VehicleStop> vehicleStops)
    {
        this.boat = boat;
        this.boatUId = boat.uid;
        // The new list copies references only, so the stops themselves are still shared with the
        // caller.
        this.vehicleStops = new List<VehicleStop>(vehicleStops);
    }

    public override bool Process()
    {
        // If the boat is gone, Process returns false without calling OnProcess on any stop.
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        if (entityByUId == null)
        {
            return false;
        }
        foreach (VehicleStop vehicleStop in this.vehicleStops)
        {
            // Every stop gets OnProcess before the list is confirmed.
            vehicleStop.OnProcess();
        }
        return entityByUId.ConfirmModifyingVehicleStops(this.vehicleStops, false);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Uses the stored boat reference, or looks the boat up by uid on a decoded instance, since
        // Deserialise only fills the uid and the stops.
        TransportBoat transportBoat = this.boat ?? Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        return transportBoat.boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int, string>("{0} - boatUId: {1}, vehicleStops: {2}", base.ToString(), this.boatUId, this.vehicleStops.PrintInlineList<VehicleStop>());
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        // The boat uid is written first, then the stops, then the base fields; Deserialise reads
        // them in this order.
        offset = DataEncoder.EncodeList<VehicleStop>(this.vehicleStops, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.DecodeList<VehicleStop>(out this.vehicleStops, buffer, offset);
        offset = base.Deserialise(buffer, offset);
        return offset;
    }
}
