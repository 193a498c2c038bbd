/*
 * Carries a request to add a selling rule of a given type, item and amount to a trade terminal
 * building. Process resolves the building by uid and returns the result of its tradeTerminalData's
 * AddSellingRule. GetFocusLayer points at the building's main base layer. Encoding order is type,
 * item, building uid, amount, then base data.
 */
using System;

public class AddTradeTerminalSellingRuleUserCommand : UserCommand
{
	private BuildingTradeTerminalSellingRule.Type	type;

	private ItemID	itemTypeId;

	private int		buildingUId;

	private int		amount;

	public override byte byteTypeId
	{
		get
		{
			return 70;
		}
		set
		{
		}
	}

	public AddTradeTerminalSellingRuleUserCommand()
	{
	}

	public AddTradeTerminalSellingRuleUserCommand(Building tradeTerminal, BuildingTradeTerminalSellingRule.Type type, ItemID itemTypeId, int amount)
	{
		this.type		= type;
		// tradeTerminal must be non-null, since its uid is read directly.
		this.buildingUId	= tradeTerminal.uid;
		this.itemTypeId		= itemTypeId;
		this.amount			= amount;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Returns false when the uid resolves to nothing or the building has no trade terminal
		// data.
		if (((entityByUId != null) ? entityByUId.tradeTerminalData : null) == null)
		{
			return false;
		}
		return entityByUId.tradeTerminalData.AddSellingRule(this.type, this.itemTypeId, this.amount);
	}

	public override FloorTileLayer GetFocusLayer()
	{
		// The null-conditional makes a missing building give a null focus layer.
		return Game.instance.GetEntityByUId<Building>(this.buildingUId)?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, BuildingTradeTerminalSellingRule.Type, ItemID, int>("{0} - buildingUId: {1}, type: {2}, itemTypeId: {3}, amount: {4}", base.ToString(), this.buildingUId, this.type, this.itemTypeId, this.amount);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Deserialise mirrors this order field for field.
		offset		= DataEncoder.Encode(this.type, buffer, offset);
		offset		= DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset		= DataEncoder.Encode(this.buildingUId, buffer, offset);
		offset		= DataEncoder.Encode(this.amount, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.type, buffer, offset);
		offset	= DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset	= DataEncoder.Decode(out this.buildingUId, buffer, offset);
		offset	= DataEncoder.Decode(out this.amount, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
