/*
 * Removes a transport rule for one item type from a vehicle stop owned by either a transport boat
 * or a train. The stop isn't looked up globally: Process first resolves the owning vehicle by uid,
 * checking the boat before the train, then asks that vehicle for the stop by vehicleStopUId. It
 * returns false when the chosen vehicle or the stop can't be found. All five fields are serialised
 * in the same order on write and read.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveVehicleStopTransportRuleUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 26; } set { } }

    /// <summary>
    /// Owner uids are -1 when the matching vehicle isn't given.
    /// </summary>
    private int boatUId = -1;
    private int trainUId = -1;
    private int vehicleStopUId = -1;
    private ItemID itemTypeId;
    private TransportRuleType transportRuleType;

    public RemoveVehicleStopTransportRuleUserCommand() { }

    public RemoveVehicleStopTransportRuleUserCommand(TransportBoat boat, Train train, VehicleStop vehicleStop, ItemID itemTypeId, TransportRuleType transportRuleType)
    {
        this.boatUId = boat != null ? boat.uid : -1;
        this.trainUId = train != null ? train.uid : -1;
        // The vehicle stop is required; it is dereferenced here for its uid.
        this.vehicleStopUId = vehicleStop.uid;
        this.itemTypeId = itemTypeId;
        this.transportRuleType = transportRuleType;
    }

    public override bool Process()
    {
        VehicleStop vehicleStop = null;
        // The boat takes precedence: with boatUId 3 and trainUId 9, only boat 3's stops are
        // searched.
        if (this.boatUId > -1)
        {
            TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
            if (boat == null)
            {
                return false;
            }

            vehicleStop = boat.FindVehicleStopByUId(this.vehicleStopUId);
        }
        else if (this.trainUId > -1)
        {
            Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);
            if (train == null)
            {
                return false;
            }

            vehicleStop = train.FindVehicleStopByUId(this.vehicleStopUId);
        }
        
        // Also reached when both owner uids are -1, since vehicleStop is never assigned in that
        // case.
        if (vehicleStop == null)
        {
            return false;
        }

        vehicleStop.RemoveTransportRule(this.itemTypeId, this.transportRuleType);
        // True means the stop was found; whether a matching rule existed is not reported.
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - boatUId: {1}, trainUId: {2}, vehicleStopUId: {3}",
            base.ToString(),
            this.boatUId,
            this.trainUId,
            this.vehicleStopUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        offset = DataEncoder.Encode(this.vehicleStopUId, buffer, offset);
        offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.transportRuleType, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        offset = DataEncoder.Decode(out this.vehicleStopUId, buffer, offset);
        offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.transportRuleType, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
