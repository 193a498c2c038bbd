/// <summary>
/// Moves one item type to a new position in the sending player's transport priority list. Its type
/// id is the literal 6 rather than a Guid constant, and its public fields are set directly, since
/// there is no constructor that takes values. Serialise writes itemId and then newIndex and returns
/// the offset from base.Serialise; Deserialise reads them in the same order.
/// </summary>
public class ChangeItemTransportPriorityUserCommand : UserCommand
{
    public ItemID itemId;
    public byte newIndex;

    public override byte byteTypeId { get { return 6; } set { } }

    public override bool Process()
    {
        Game.instance.playerManager.GetPlayerByGameId(this.playerId).ChangeItemTransportPriority(itemId, newIndex);

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - itemId: {1}, newIndex: {2}", base.ToString(), itemId, newIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.itemId, buffer, offset);
        offset = DataEncoder.Encode(this.newIndex, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemId, buffer, offset);
        offset = DataEncoder.Decode(out newIndex, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
