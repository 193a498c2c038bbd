/*
 * Sets a train's control state. The train's uid and the requested state are written to the byte
 * stream. Process resolves the uid when it runs and returns whatever SetControlState reports, or
 * false if the train is gone.
 */
using UnityEngine;

public class ChangeTrainControlStateUserCommand : UserCommand
{
    private int trainUId;

    private Train.ControlState controlState;

    public override byte byteTypeId
    {
        get
        {
            return 31;
        }
        set
        {
        }
    }

    public ChangeTrainControlStateUserCommand()
    {
    }

    public ChangeTrainControlStateUserCommand(Train train, Train.ControlState controlState)
    {
        this.trainUId = train.uid;
        this.controlState = controlState;
    }

    public override bool Process()
    {
        Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);
        // Short-circuit: SetControlState is only called when the uid still resolves to a train,
        // and its result becomes the command's result.
        return train != null && train.SetControlState(this.controlState);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Focuses on the layer the train's engine locomotor is currently on. This returns null
        // when the train no longer exists.
        return Game.instance.GetEntityByUId<Train>(this.trainUId)?.engine.locomotorData.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString<string, int>("{0} - trainUId: {1}", base.ToString(), this.trainUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid is written before the control state, matching the order Deserialise reads them.
        offset = DataEncoder.Encode(this.trainUId, buffer, offset);
        offset = DataEncoder.Encode(this.controlState, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
        offset = DataEncoder.Decode(out this.controlState, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
