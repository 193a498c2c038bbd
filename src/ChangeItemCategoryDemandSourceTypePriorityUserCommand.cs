/// <summary>
/// Sets the position of one demand source type in the sending player's consumption priority order
/// for a whole item category. Process finds the player by playerId, calls the category form of
/// ChangeItemConsumptionPriority, and returns true whenever that call completes. The constructor
/// narrows newIndex to a byte, so the index carried lies in the range 0 to 255. The defaults (_NONE
/// category, Production source) hold only until the constructor or Deserialise overwrites them.
/// Serialise and Deserialise handle category, source type and index in that order, then the base
/// fields.
/// </summary>
public class ChangeItemCategoryDemandSourceTypePriorityUserCommand : UserCommand
{
	private Item.Category itemCategory = Item.Category._NONE;
    private ItemDemandBase.SourceType itemDemandSourceType = ItemDemandBase.SourceType.Production;
    private byte newIndex;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeItemCategoryDemandSourceTypePriorityUserCommand()
    {
	}

	public ChangeItemCategoryDemandSourceTypePriorityUserCommand(Item.Category itemCategory, ItemDemandBase.SourceType itemDemandSourceType, int newIndex)
	{
		this.itemCategory = itemCategory;
		this.itemDemandSourceType = itemDemandSourceType;
		this.newIndex = (byte)newIndex;
	}

	public override bool Process()
	{
        Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
        player.ChangeItemConsumptionPriority(this.itemCategory, this.itemDemandSourceType, this.newIndex);

		return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - itemCategory: {1}, itemDemandSourceType: {2}, newIndex: {3}", base.ToString(), itemCategory, itemDemandSourceType, newIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(itemDemandSourceType, buffer, offset);
        offset = DataEncoder.Encode(newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemCategory, buffer, offset);
        offset = DataEncoder.Decode(out itemDemandSourceType, buffer, offset);
        offset = DataEncoder.Decode(out newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 118;
}
