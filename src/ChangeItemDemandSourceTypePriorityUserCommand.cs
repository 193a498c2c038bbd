/// <summary>
/// Sets the position of one demand source type in the sending player's consumption priority order
/// for a single item type. Process finds the player by playerId, calls the three-argument
/// ChangeItemConsumptionPriority, and returns true whenever that call completes. The constructor
/// narrows newIndex to a byte, so the index carried lies in the range 0 to 255. The field defaults
/// apply only until the constructor or Deserialise sets them. Serialise and Deserialise handle item
/// type, source type and index in that order, then the base fields.
/// </summary>
public class ChangeItemDemandSourceTypePriorityUserCommand : UserCommand
{
    private ItemID itemTypeId = ItemID._NONE;
    private ItemDemandBase.SourceType itemDemandSourceType = ItemDemandBase.SourceType.Production;
    private byte newIndex;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeItemDemandSourceTypePriorityUserCommand()
    {
	}

	public ChangeItemDemandSourceTypePriorityUserCommand(ItemID itemTypeId, ItemDemandBase.SourceType itemDemandSourceType, int newIndex)
	{
		this.itemTypeId = itemTypeId;
		this.itemDemandSourceType = itemDemandSourceType;
		this.newIndex = (byte)newIndex;
	}

	public override bool Process()
	{
        Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
        player.ChangeItemConsumptionPriority(this.itemTypeId, this.itemDemandSourceType, this.newIndex);

		return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - itemTypeId: {1}, itemDemandSourceType: {2}, newIndex: {3}", base.ToString(), itemTypeId, itemDemandSourceType, newIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemTypeId, buffer, offset);
        offset = DataEncoder.Encode(itemDemandSourceType, buffer, offset);
        offset = DataEncoder.Encode(newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out itemDemandSourceType, buffer, offset);
        offset = DataEncoder.Decode(out newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 59;
}
