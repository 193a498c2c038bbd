/// <summary>
/// Removes a bridge found by uid.
/// </summary>
public class DestroyBridgeUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Bridge; } set { } }

    /// <summary>
    /// Only the uid is kept; the bridge is looked up by it each time it is needed.
    /// </summary>
    public int bridgeUId;

    /// <summary>
    /// bridgeUId stays 0 until Deserialise sets it.
    /// </summary>
    public DestroyBridgeUserCommand() { }

    public DestroyBridgeUserCommand(Bridge bridge)
    {
        this.bridgeUId = bridge.uid;
    }

    public override bool Process()
    {
        Bridge bridge = Game.instance.GetEntityByUId<Bridge>(this.bridgeUId);
        if (bridge == null)
        {
            // Returns false with nothing changed when no bridge has this uid.
            return false;
        }

        Game.instance.DestroyBridge(bridge);
        // Success is reported whenever DestroyBridge is called, without checking any result from
        // it.
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Bridge>(this.bridgeUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - bridgeUId: {1}", base.ToString(), this.bridgeUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.bridgeUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Reads bridgeUId before the base fields, mirroring Serialise; reordering either side breaks
    /// decoding.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.bridgeUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
