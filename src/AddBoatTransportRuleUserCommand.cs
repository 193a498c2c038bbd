/// <summary>
/// Records a request to add an item transport rule to one vehicle stop of a transport boat. The
/// boat and stop are stored as uids, with -1 when the constructor gets null. Both are resolved
/// again in Process. The stop is found through the boat itself, so only a stop known to that boat
/// can receive the rule.
/// </summary>
public class AddBoatTransportRuleUserCommand : UserCommand
{
	private int boatUId = -1;
	private int vehicleStopUId = -1;
	private ItemID itemTypeId;
	private TransportRuleType transportRuleType;
	public override byte byteTypeId
	{
		get => 108;
		set { }
	}

	// External constructor

	public AddBoatTransportRuleUserCommand(){}

	public AddBoatTransportRuleUserCommand(Boat boat, VehicleStop vehicleStop, ItemID itemTypeId, TransportRuleType transportRuleType)
	{
		boatUId = boat != null ? boat.uid : -1;
		vehicleStopUId = vehicleStop != null ? vehicleStop.uid : -1;
		this.itemTypeId = itemTypeId;
		this.transportRuleType = transportRuleType;
	}

	// Create

	// Update

	public override bool Process()
	{
		var boat = Game.instance.GetEntityByUId<TransportBoat>(boatUId);
        // Looked up through the boat. If the boat is missing this stays null, and the boat check
        // below returns false first.
        var vehicleStop = boat?.FindVehicleStopByUId(vehicleStopUId);
		if (boat == null)
		{
			return false;
		}
		if (vehicleStop == null)
		{
			return false;
		}

		// Once both resolve, the rule is added and the command reports true. No result from
		// AddTransportRule is used.
		vehicleStop.AddTransportRule(itemTypeId, transportRuleType);
        return true;
	}

	// Logic

	// Get

	// Interface

	// State

	// Utility

	public override string ToString()
	{
		return "{0} - boatUId: {1}, vehicleStopUId: {2}, itemTypeId: {3}, transportRuleType: {4}".FormatString(base.ToString(), boatUId, vehicleStopUId, itemTypeId, transportRuleType);
	}

	// Serialise

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(boatUId, buffer, offset);
		offset = DataEncoder.Encode(vehicleStopUId, buffer, offset);
		offset = DataEncoder.Encode(itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(transportRuleType, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the four fields in the order Serialise wrote them.
		offset = DataEncoder.Decode(out boatUId, buffer, offset);
		offset = DataEncoder.Decode(out vehicleStopUId, buffer, offset);
		offset = DataEncoder.Decode(out itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out transportRuleType, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
