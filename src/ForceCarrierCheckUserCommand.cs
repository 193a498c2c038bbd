/// <summary>
/// Makes a stuck carrier look for work again at its flags; recorded when a save holds a carrier dropping off nothing.
/// </summary>
public class ForceCarrierCheckUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Force_Carrier_Check; } set { } }

    public int unitUId;

    public ForceCarrierCheckUserCommand() { }

    public ForceCarrierCheckUserCommand(Unit unit)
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

        // Only a carrier on a road has flags to check.
        if (unit.typeId != UnitID.CARRIER || unit.landRoute == null)
        {
            return false;
        }

        unit.ForceCarrierRecheck();
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        return Game.instance.GetEntityByUId<Unit>(unitUId)?.locomotorData?.currentLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - unitUId: {1}", base.ToString(), unitUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(unitUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out unitUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
