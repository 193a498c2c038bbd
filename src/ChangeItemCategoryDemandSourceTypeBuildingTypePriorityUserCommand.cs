/// <summary>
/// Sets the position of one building or entity type in the sending player's consumption priority
/// order for an item category and demand source type. Process looks the player up by playerId,
/// calls ChangeItemCategoryConsumptionPriority, and returns true whenever that call completes. The
/// constructor narrows newIndex to a byte, so the index carried lies in the range 0 to 255.
/// Serialise always writes entityTypeId as an int. Deserialise reads it as an int from bundle
/// version 1304 onward; for older streams it decodes a BuildingID and converts it to int. Field
/// order is identical in both methods, with base fields last.
/// </summary>
public class ChangeItemCategoryDemandSourceTypeBuildingTypePriorityUserCommand : UserCommand
{
	private Item.Category itemCategory = Item.Category._NONE;
    private ItemDemandBase.SourceType itemDemandSourceType = ItemDemandBase.SourceType.Production;
    private int entityTypeId = (int)BuildingID.None;
    private byte newIndex;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeItemCategoryDemandSourceTypeBuildingTypePriorityUserCommand()
    {
	}

	public ChangeItemCategoryDemandSourceTypeBuildingTypePriorityUserCommand(Item.Category itemCategory, ItemDemandBase.SourceType itemDemandSourceType, int entityTypeId, int newIndex)
	{
		this.itemCategory = itemCategory;
		this.itemDemandSourceType = itemDemandSourceType;
		this.entityTypeId = entityTypeId;
		this.newIndex = (byte)newIndex;
	}

	public override bool Process()
	{
        Player player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);
        player.ChangeItemCategoryConsumptionPriority(this.itemCategory, this.itemDemandSourceType, this.entityTypeId, this.newIndex);

		return true;
    }

    public override string ToString()
    {
        return string.Format("{0} - itemCategory: {1}, itemDemandSourceType: {2}, entityTypeId: {3}, newIndex: {4}", base.ToString(), itemCategory, itemDemandSourceType, entityTypeId, newIndex);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(itemCategory, buffer, offset);
        offset = DataEncoder.Encode(itemDemandSourceType, buffer, offset);
        offset = DataEncoder.Encode(entityTypeId, buffer, offset);
        offset = DataEncoder.Encode(newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out itemCategory, buffer, offset);
        offset = DataEncoder.Decode(out itemDemandSourceType, buffer, offset);
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1304)
            offset = DataEncoder.Decode(out entityTypeId, buffer, offset);
        else
        {
            BuildingID tempTypeId;
            offset = DataEncoder.Decode(out tempTypeId, buffer, offset);
            this.entityTypeId = (int)tempTypeId;
        }
        offset = DataEncoder.Decode(out newIndex, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 106;
}
