/// <summary>
/// Changes the contribution rule amount of an item type on an allied trade terminal.
/// </summary>
public class ChangeAlliedTradeTerminalContributionRuleAmountUserCommand : UserCommand
{
	/// <summary>
	/// Stored as a uid rather than a Building reference, so the command holds only values that
	/// DataEncoder can write. Process resolves the uid back to the building when the command runs.
	/// </summary>
	int buildingUId;
	ItemID itemTypeId;
	int changeAmount;
	
	
	/// <summary>
	/// The getter always yields the fixed Change_Allied_Trade_Terminal_Contribution_Rule_Amount
	/// tag. The empty setter discards any assignment, so the tag cannot drift away from the class.
	/// </summary>
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Allied_Trade_Terminal_Contribution_Rule_Amount; set { } }
	

	public ChangeAlliedTradeTerminalContributionRuleAmountUserCommand() {}

	/// <summary>
	/// The building and item type are read once here, and only the building's uid is kept.
	/// </summary>
	public ChangeAlliedTradeTerminalContributionRuleAmountUserCommand(Building tradeTerminal, ItemID itemTypeId, int change)
	{
		buildingUId = tradeTerminal.uid;
		this.itemTypeId = itemTypeId;
		changeAmount = change;
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// Fails instead of throwing when the building has gone or has no alliedTradeTerminalData.
		if (building == null || building.alliedTradeTerminalData == null) { return false; }

		// changeAmount is handed to UpdateContributionRule unchanged, and that method's boolean
		// becomes the command's result.
		return building.alliedTradeTerminalData.UpdateContributionRule(itemTypeId, changeAmount);
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		// The null-conditional makes this return null once the building uid no longer resolves.
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, itemTypeId: {2}, changeAmount: {3}", base.ToString(), this.buildingUId, this.itemTypeId, this.changeAmount);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// This class's fields are written before the base fields, and each Encode returns the
		// offset just past what it wrote. Deserialise must read them back in exactly this order.
		offset = DataEncoder.Encode(buildingUId, buffer, offset);

		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(changeAmount, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}
	
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);

		offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out changeAmount, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// Changes the withdrawal order amount of an item type on an allied trade terminal.
/// </summary>
public class ChangeAlliedTradeTerminalWithdrawalOrderAmountUserCommand : UserCommand
{
	int buildingUId;
	ItemID itemTypeId;
	int changeAmount;
	
	
	/// <summary>
	/// Fixed tag for the withdrawal variant; assignments are ignored as in the contribution
	/// command.
	/// </summary>
	public override byte byteTypeId { get => (byte)UserCommand.Type.Change_Allied_Trade_Terminal_Withdrawal_Order_Amount; set { } }
	

	public ChangeAlliedTradeTerminalWithdrawalOrderAmountUserCommand() {}

	public ChangeAlliedTradeTerminalWithdrawalOrderAmountUserCommand(Building tradeTerminal, ItemID itemTypeId, int changeAmount)
	{
		buildingUId = tradeTerminal.uid;
		this.itemTypeId = itemTypeId;
		this.changeAmount = changeAmount;
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// Same check as the contribution command, written with ?. so that a missing building and a
		// building without terminal data both give false.
		if (building?.alliedTradeTerminalData == null) { return false; }

		// changeAmount goes to UpdateWithdrawalOrder unchanged, and that method's result decides
		// success.
		return building.alliedTradeTerminalData.UpdateWithdrawalOrder(itemTypeId, changeAmount);
	}
	
	public override FloorTileLayer GetFocusLayer()
	{
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - buildingUId: {1}, itemTypeId: {2}, changeAmount: {3}", base.ToString(), this.buildingUId, this.itemTypeId, this.changeAmount);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);

		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(changeAmount, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}
	
	public override int Deserialise(byte[] buffer, int offset)
	{
		// Must mirror Serialise field for field. Reordering either side shifts every later value,
		// including the base fields.
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);

		offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out changeAmount, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
