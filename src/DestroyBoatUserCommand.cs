/// <summary>
/// Removes a boat found by uid.
/// </summary>
public class DestroyBoatUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Boat; } set { } }

    /// <summary>
    /// Holds the uid rather than the boat, so Process and GetFocusLayer both resolve it afresh and
    /// see null once it is destroyed.
    /// </summary>
    public int boatUId;

    public DestroyBoatUserCommand() { }

    public DestroyBoatUserCommand(Boat boat)
    {
        this.boatUId = boat.uid;
    }

    public override bool Process()
    {
        Boat boat = Game.instance.GetEntityByUId<Boat>(this.boatUId);
        if (boat == null)
        {
            // A missing boat, such as one already destroyed by an earlier command, makes the
            // command fail.
            return false;
        }

        Game.instance.DestroyBoat(boat);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Boat>(this.boatUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - boatUId: {1}", base.ToString(), this.boatUId);
    }

    /// <summary>
    /// Offsets chain: each Encode returns the position after what it wrote, so the base fields
    /// follow boatUId directly and the final offset is returned.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.boatUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
