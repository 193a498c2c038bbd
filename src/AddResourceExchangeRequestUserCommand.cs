/*
 * Carries a request to add a resource exchange request of a given type, item and amount to a
 * building. Process resolves the building by uid and hands the values to its resourceExchangeData,
 * and AddRequest's result becomes the command's result. GetFocusLayer points at the building's
 * main base layer. The encoding order is type, item, building uid, amount, then base data.
 */
using System;

public class AddResourceExchangeRequestUserCommand : UserCommand
{
	private BuildingResourceExchangeRequest.Type	type;

	private ItemID	itemTypeId;

	private int		buildingUId;

	private int		amount;

	public override byte byteTypeId
	{
		get
		{
			return 147;
		}
		set
		{
		}
	}

	public AddResourceExchangeRequestUserCommand()
	{
	}

	public AddResourceExchangeRequestUserCommand(Building building, BuildingResourceExchangeRequest.Type type, ItemID itemTypeId, int amount)
	{
		// The building must be non-null here, since its uid is read directly.
		this.buildingUId	= building.uid;
		this.type			= type;
		this.itemTypeId		= itemTypeId;
		this.amount			= amount;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Fails when no building has this uid or the building has no resource exchange data.
		if (((entityByUId != null) ? entityByUId.resourceExchangeData : null) == null)
		{
			return false;
		}
		return entityByUId.resourceExchangeData.AddRequest(this.type, this.itemTypeId, this.amount);
	}

	public override FloorTileLayer GetFocusLayer()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.buildingUId);
		// Yields null when no building has this uid.
		return entityByUId?.occupierData.mainBaseLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, BuildingResourceExchangeRequest.Type, ItemID, int>("{0} - buildingUId: {1}, type: {2}, itemTypeId: {3}, amount: {4}", base.ToString(), this.buildingUId, this.type, this.itemTypeId, this.amount);
	}

	/// <summary>
	/// Deserialise reads in exactly this order; changing one side alone would misread every later
	/// field.
	/// </summary>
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
