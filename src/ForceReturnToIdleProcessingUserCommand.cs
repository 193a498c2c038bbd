/// <summary>
/// Sends a utility unit stuck mid-carry or mid-fetch back to idle.
/// </summary>
public class ForceReturnToIdleProcessingUserCommand : UserCommand
{
    /// <summary>
    /// Fixed type byte; the setter discards any assignment.
    /// </summary>
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Force_Return_To_Idle; } set { } }

    public int unitUId;

    public ForceReturnToIdleProcessingUserCommand() { }

    public ForceReturnToIdleProcessingUserCommand(Unit unit)
    {
        this.unitUId = unit.uid;
    }

    /// <summary>
    /// Unlike the completion command, this performs no state check. Any unit that still exists is
    /// sent back to idle, and the command reports success.
    /// </summary>
    public override bool Process()
    {
        Unit unit = Game.instance.GetEntityByUId<Unit>(unitUId);
        if (unit == null)
        {
            return false;
        }

        unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
        return true;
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
        // The unit uid is written before the base fields, matching the read order in Deserialise.
        offset = DataEncoder.Encode(unitUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out unitUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
