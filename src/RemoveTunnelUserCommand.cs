/*
 * Destroys a tunnel, identified by uid, through Game.instance.DestroyTunnel. Process returns false
 * if no tunnel has that uid and true after the destroy call. Only the tunnel uid is serialised,
 * written before the base class data.
 */
using ProtoBuf;

[ProtoContract(SkipConstructor = true)]
public class RemoveTunnelUserCommand : UserCommand
{
    public override byte byteTypeId { get { return 145; } set { } }

    private int tunnelUId;

    public RemoveTunnelUserCommand() { }

    public RemoveTunnelUserCommand(Tunnel tunnel)
    {
        this.tunnelUId = tunnel.uid;
    }

    public override bool Process()
    {
        Tunnel tunnel = Game.instance.GetEntityByUId<Tunnel>(this.tunnelUId);
        // A tunnel that has already gone makes the command fail without side effects.
        if (tunnel == null)
        {
            return false;
        }

        Game.instance.DestroyTunnel(tunnel);
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString(
            "{0} - tunnelUId: {1}",
            base.ToString(),
            this.tunnelUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.tunnelUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.tunnelUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
