/// <summary>
/// Carries a request to add an incoming or outgoing transport rule for one item type to a building.
/// The building is held by uid so the command can be encoded into a byte buffer and applied later.
/// Process resolves the uid through the game's entity lookup and picks the building method by
/// direction. Serialise and Deserialise must walk the four fields in the same order before handing
/// the rest of the buffer to the base command.
/// </summary>
public class AddBuildingTransportRuleUserCommand : UserCommand
{
	private ItemID	itemTypeId;

	private TransportRuleType	transportRuleType;

	private TransportRuleDirection	transportRuleDirection;

	/// <summary>
	/// Fixed tag 109 for this command type; the empty setter discards any assignment, so the tag
	/// cannot change.
	/// </summary>
	public override byte byteTypeId
	{
		get
		{
			return 109;
		}
		set
		{
		}
	}

	private int	buildingUId	= -1;

	public AddBuildingTransportRuleUserCommand()
	{
	}

	public AddBuildingTransportRuleUserCommand(Building building, ItemID itemTypeId, TransportRuleType transportRuleType, TransportRuleDirection transportRuleDirection)
	{
		// A null building is stored as -1 rather than dereferenced.
		this.buildingUId = ((building == null) ? -1 : building.uid);
		this.itemTypeId = itemTypeId;
		this.transportRuleType = transportRuleType;
		this.transportRuleDirection = transportRuleDirection;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		if (entityByUId == null)
		{
			return false;
		}
		// A direction other than Outgoing or Incoming adds nothing, yet Process still reports
		// true.
		if (this.transportRuleDirection == TransportRuleDirection.Outgoing)
		{
			entityByUId.AddOutgoingTransportRule(this.itemTypeId, this.transportRuleType);
		}
		else if (this.transportRuleDirection == TransportRuleDirection.Incoming)
		{
			entityByUId.AddIncomingTransportRule(this.itemTypeId, this.transportRuleType);
		}
		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, ItemID, TransportRuleType, TransportRuleDirection>("{0} - buildingUId: {1}, itemTypeId: {2}, transportRuleType: {3}, transportRuleDirection: {4}", base.ToString(), this.buildingUId, this.itemTypeId, this.transportRuleType, this.transportRuleDirection);
	}

	/// <summary>
	/// Subclass fields are written first, then the base fields; the returned value is the offset
	/// just past everything written.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.buildingUId, buffer, offset);
		offset		= DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset		= DataEncoder.Encode(this.transportRuleType, buffer, offset);
		offset		= DataEncoder.Encode(this.transportRuleDirection, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.buildingUId, buffer, offset);
		offset	= DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset	= DataEncoder.Decode(out this.transportRuleType, buffer, offset);
		offset	= DataEncoder.Decode(out this.transportRuleDirection, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
