/*
 * Sets a transport boat's control state. The boat's uid and the requested state are written to and
 * read from the byte stream in that order. When processed, the boat is looked up by uid and the
 * outcome of SetControlState is returned; if the boat is gone, the result is false.
 */
using UnityEngine;

public class ChangeTransportBoatControlStateUserCommand : UserCommand
{
    private int boatUId;

    private TransportBoat.ControlState controlState;

    public override byte byteTypeId
    {
        get
        {
            return 43;
        }
        set
        {
        }
    }

    public ChangeTransportBoatControlStateUserCommand()
    {
    }

    public ChangeTransportBoatControlStateUserCommand(TransportBoat boat, TransportBoat.ControlState controlState)
    {
        this.boatUId = boat.uid;
        this.controlState = controlState;
    }

    public override bool Process()
    {
        TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
        // Because && evaluates left to right, SetControlState only runs on a boat that still
        // exists, and a false from it fails the command.
        return entityByUId != null && entityByUId.SetControlState(this.controlState);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Uses the boat locomotor's current layer. ?. yields null when the uid no longer resolves.
        return Game.instance.GetEntityByUId<TransportBoat>(this.boatUId)?.boatLocomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - boatUId: {1}", base.ToString(), this.boatUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Uid first, then control state, then base fields; Deserialise mirrors this order exactly.
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        offset = DataEncoder.Encode(this.controlState, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        offset = DataEncoder.Decode(out this.controlState, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
