/// <summary>
/// Completes the processing of a worker whose completion timestamp was lost.
/// </summary>
public class ForceCompleteWorkerProcessingUserCommand : UserCommand
{
    /// <summary>
    /// Fixed type byte; the setter discards any assignment.
    /// </summary>
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Force_Complete_Worker_Processing; } set { } }

    /// <summary>
    /// The unit is stored by uid, so the command can be serialised and the unit looked up again
    /// when it is processed.
    /// </summary>
    public int unitUId;

    /// <summary>
    /// Leaves unitUId at 0 until Deserialise sets it.
    /// </summary>
    public ForceCompleteWorkerProcessingUserCommand() { }

    public ForceCompleteWorkerProcessingUserCommand(Unit unit)
    {
        this.unitUId = unit.uid;
    }

    public override bool Process()
    {
        Unit unit = Game.instance.GetEntityByUId<Unit>(unitUId);
        if (unit == null)
        {
            return false;
        }

        // Only a unit still in WORKER_PROCESSING is completed. Any other state fails the command
        // rather than pushing a unit that has moved on.
        if (unit.state != Unit.State.WORKER_PROCESSING)
        {
            return false;
        }

        // The command's result is whatever ProcessAction returns for the completion action.
        return unit.ProcessAction((int)TimestampAction.UNIT_COMPLETE_WORKER_PROCESSING);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Yields null if the unit is gone or has no locomotor data.
        return Game.instance.GetEntityByUId<Unit>(unitUId)?.locomotorData?.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - unitUId: {1}", base.ToString(), unitUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The unit uid is written before the base fields, and Deserialise reads it in the same
        // order.
        offset = DataEncoder.Encode(unitUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out unitUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
