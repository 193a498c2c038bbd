/*
 * Refers to a transport boat and a sea connection, each held both as an object reference and as a
 * uid. Only the two uids are serialised, so after Deserialise the object references are not filled
 * in from the buffer. Process restores the boat reference from its uid when it is missing.
 * GetFocusLayer reads the boat's current locomotor layer.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemovePortCallUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 36; } set { } }

    public TransportBoat boat;
    public int boatUId;
    public SeaConnection seaConnection;
    public int seaConnectionUId;

    public RemovePortCallUserCommand() { }

    /// <summary>
    /// Both arguments are dereferenced for their uids, so neither may be null.
    /// </summary>
    public RemovePortCallUserCommand(TransportBoat boat, SeaConnection seaConnection)
    {
        this.boat = boat;
        this.boatUId = boat.uid;
        this.seaConnection = seaConnection;
        this.seaConnectionUId = seaConnection.uid;
    }

    public override bool Process()
    {
        // After deserialisation only boatUId is known, so the boat object is looked up here on
        // demand.
        if(this.boat == null)
        {
            this.boat = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        }

        return false;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Relies on boat already being set by the constructor or by Process.
        return this.boat.boatLocomotorData.currentLayer;
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        offset = DataEncoder.Encode(this.seaConnectionUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.Decode(out this.seaConnectionUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
