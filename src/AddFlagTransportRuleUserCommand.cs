/// <summary>
/// Carries a request to add a transport rule for one item type to a flag, addressed by the flag's
/// uid. Process looks the flag up and applies the rule. The wire layout holds the flag uid, a
/// building uid, the item type and the rule type in that order, followed by the base command data.
/// </summary>
public class AddFlagTransportRuleUserCommand : UserCommand
{
	private ItemID	itemTypeId;

	private TransportRuleType	transportRuleType;

	public override byte byteTypeId
	{
		get
		{
			return 19;
		}
		set
		{
		}
	}

	private int	flagUId		= -1;
	/// <summary>
	/// Neither constructor assigns this; it keeps -1 unless Deserialise reads a value into it.
	/// </summary>
	private int zzz_buildingUId	= -1;

	public AddFlagTransportRuleUserCommand()
	{
	}

	public AddFlagTransportRuleUserCommand(Flag flag, ItemID itemTypeId, TransportRuleType transportRuleType)
	{
		this.flagUId		= ((flag == null) ? -1 : flag.uid);
		this.itemTypeId		= itemTypeId;
		this.transportRuleType	= transportRuleType;
	}

	public override bool Process()
	{
		Flag entityByUId = Game.instance.GetEntityByUId<Flag>(this.flagUId);
		if (entityByUId == null)
		{
			return false;
		}
		// The result of AddTransportRule is not checked; a resolved flag always yields true.
		entityByUId.AddTransportRule(this.itemTypeId, this.transportRuleType, true);
		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, ItemID, TransportRuleType>("{0} - flagUId: {1}, itemTypeId: {2}, transportRuleType: {3}", base.ToString(), this.flagUId, this.itemTypeId, this.transportRuleType);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.flagUId, buffer, offset);
		offset		= DataEncoder.Encode(this.zzz_buildingUId, buffer, offset);
		offset		= DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset		= DataEncoder.Encode(this.transportRuleType, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.flagUId, buffer, offset);

		// Bundles below version 436 lack this field, so reading it unconditionally would shift
		// every later value; for those bundles it keeps -1.
		if (CoreManager.instance.currentDeserialiseBundleVersion >= 436)
			offset	= DataEncoder.Decode(out this.zzz_buildingUId, buffer, offset);

		offset	= DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset	= DataEncoder.Decode(out this.transportRuleType, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
