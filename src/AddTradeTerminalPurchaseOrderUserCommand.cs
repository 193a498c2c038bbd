/*
 * Carries a request to add a purchase order of a given type, item and amount to a trade terminal
 * building. Process resolves the building by uid and returns the result of its tradeTerminalData's
 * AddPurchaseOrder. GetFocusLayer points at the building's main base layer. Fields travel as type,
 * item, building uid and amount, followed by base data.
 */
using System;

public class AddTradeTerminalPurchaseOrderUserCommand : UserCommand
{
	/// <summary>
	/// The fields are public, so they can be set directly as well as through the constructor; the
	/// wire order below still applies.
	/// </summary>
	public BuildingTradeTerminalPurchaseOrder.Type	type;

	public ItemID									itemTypeId;

	public int										buildingUId;

	public int										amount;

	public override byte byteTypeId
	{
		get
		{
			return 72;
		}
		set
		{
		}
	}

	public AddTradeTerminalPurchaseOrderUserCommand()
	{
	}

	public AddTradeTerminalPurchaseOrderUserCommand(Building building, BuildingTradeTerminalPurchaseOrder.Type type, ItemID itemTypeId, int amount)
	{
		// The building must be non-null, since its uid is read directly.
		this.buildingUId	= building.uid;
		this.type			= type;
		this.itemTypeId		= itemTypeId;
		this.amount			= amount;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Fails when no building has this uid or the building carries no trade terminal data.
		if (((entityByUId != null) ? entityByUId.tradeTerminalData : null) == null)
		{
			return false;
		}
		return entityByUId.tradeTerminalData.AddPurchaseOrder(this.type, this.itemTypeId, this.amount);
	}

	public override FloorTileLayer GetFocusLayer()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Null when the building does not resolve.
		return entityByUId?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, BuildingTradeTerminalPurchaseOrder.Type, ItemID, int>("{0} - buildingUId: {1}, type: {2}, itemTypeId: {3}, amount: {4}", base.ToString(), this.buildingUId, this.type, this.itemTypeId, this.amount);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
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
