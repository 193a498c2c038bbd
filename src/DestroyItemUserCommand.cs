/// <summary>
/// Destroys an item found by uid; its owner's demands for it are raised again.
/// </summary>
public class DestroyItemUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Destroy_Item; } set { } }

    public int itemUId;

    public DestroyItemUserCommand() { }

    public DestroyItemUserCommand(Item item)
    {
        this.itemUId = item.uid;
    }

    public override bool Process()
    {
        Item item = Game.instance.GetEntityByUId<Item>(this.itemUId);
        if (item == null)
        {
            return false;
        }

        Game.instance.DestroyItem(GetPlayer(), item);
        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
        // Null once the entity is gone, for example after this command ran.
        return Game.instance.GetEntityByUId<Item>(this.itemUId)?.occupierData?.mainBaseLayer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - itemUId: {1}", base.ToString(), this.itemUId);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.itemUId, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.itemUId, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
