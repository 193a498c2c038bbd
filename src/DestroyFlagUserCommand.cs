/// <summary>
/// Removes a flag found by uid, with the roads joined to it.
/// </summary>
public class DestroyFlagUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Flag; } set { } }

    public int flagUId;

    public DestroyFlagUserCommand() { }

    public DestroyFlagUserCommand(Flag flag)
    {
        this.flagUId = flag.uid;
    }

    public override bool Process()
    {
        Flag flag = Game.instance.GetEntityByUId<Flag>(this.flagUId);
        if (flag == null)
        {
            return false;
        }

        return Game.instance.DestroyFlag(flag);
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Flag>(this.flagUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - flagUId: {1}", base.ToString(), this.flagUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.flagUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.flagUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
