/// <summary>
/// Asks the port building found by basePortUId to prepare resources for the expedition named by
/// expeditionId. It returns false if that building no longer exists, and otherwise whatever
/// PrepareColonyShipExpeditionResources reports.
/// </summary>
public class PrepareColonyShipExpeditionProvisionsUserCommand : UserCommand
{
    private int basePortUId;

    private PortExpeditionId expeditionId;

    public override byte byteTypeId { get => 63; set { } }

    public PrepareColonyShipExpeditionProvisionsUserCommand() { }

    public PrepareColonyShipExpeditionProvisionsUserCommand(Building basePort, PortExpeditionId expeditionId)
    {
        this.basePortUId = basePort.uid;
        this.expeditionId = expeditionId;
    }
    
    public override bool Process()
    {
        var basePort = Game.instance.GetEntityByUId<Building>(this.basePortUId);
        if (basePort == null)
        {
            return false;
        }

        return basePort.portData.PrepareColonyShipExpeditionResources(this.expeditionId);
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - basePortUId: {1}", base.ToString(), 
            this.basePortUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(basePortUId, buffer, offset);
        // Always writes the expedition id after the uid, which is the layout Deserialise expects
        // for bundle version 1147 and above.
        offset = DataEncoder.Encode(expeditionId, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.basePortUId, buffer, offset);

        // Bundles below version 1147 carry no expedition id, so expeditionId keeps its default
        // value and the offset doesn't move past it.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1147)
        {
            offset = DataEncoder.Decode(out expeditionId, buffer, offset);
        }

        return base.Deserialise(buffer, offset);
    }
}
