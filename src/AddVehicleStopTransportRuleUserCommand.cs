/// <summary>
/// Carries a request to add a transport rule for one item type to a vehicle stop belonging to
/// either a transport boat or a train. The stop is not looked up globally: Process first resolves
/// the owning vehicle by uid and then asks that vehicle for the stop by its uid. All three uids
/// travel on the wire, with -1 marking an absent vehicle.
/// </summary>
public class AddVehicleStopTransportRuleUserCommand : UserCommand
{
	private ItemID	itemTypeId;

	private TransportRuleType	transportRuleType;

	public override byte byteTypeId
	{
		get
		{
			return 25;
		}
		set
		{
		}
	}

	/// <summary>
	/// -1 means no vehicle of that kind; any value above -1 counts as set, including 0.
	/// </summary>
	private int	boatUId				= -1;
	private int trainUId			= -1;
	private int vehicleStopUId		= -1;

	public AddVehicleStopTransportRuleUserCommand()
	{
	}

	public AddVehicleStopTransportRuleUserCommand(TransportBoat boat, Train train, VehicleStop vehicleStop, ItemID itemTypeId, TransportRuleType transportRuleType)
	{
		this.boatUId			= (boat != null) ? boat.uid : -1;
		this.trainUId			= (train != null) ? train.uid : -1;
		// vehicleStop must be non-null; boat and train may each be null.
		this.vehicleStopUId		= vehicleStop.uid;
		this.itemTypeId			= itemTypeId;
		this.transportRuleType	= transportRuleType;
	}

	public override bool Process()
	{
		VehicleStop vehicleStop = null;

		// A set boat uid takes precedence, and the train uid is then ignored. Example: boatUId 5
		// and trainUId 9 look only in boat 5.
		if (this.boatUId > -1)
		{
			TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
			if (boat == null)
				return false;

			vehicleStop = boat.FindVehicleStopByUId(this.vehicleStopUId);
		}
		else if (this.trainUId > -1)
		{
			Train train = Game.instance.GetEntityByUId<Train>(this.trainUId);
			if (train == null)
				return false;

			vehicleStop = train.FindVehicleStopByUId(this.vehicleStopUId);
		}

		// No stop is found when neither vehicle uid is set or the vehicle has no stop with that
		// uid.
		if (vehicleStop == null)
			return false;

		vehicleStop.AddTransportRule(this.itemTypeId, this.transportRuleType);
		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, int, int, ItemID, TransportRuleType>("{0} - boatUId: {1}, trainUId: {2}, vehicleStopUId: {3}, itemTypeId: {4}, transportRuleType: {5}", base.ToString(), this.boatUId, this.trainUId, this.vehicleStopUId, this.itemTypeId, this.transportRuleType);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Deserialise reads the three uids and two rule values in this same order.
		offset = DataEncoder.Encode(this.boatUId, buffer, offset);
		offset = DataEncoder.Encode(this.trainUId, buffer, offset);
		offset = DataEncoder.Encode(this.vehicleStopUId, buffer, offset);
		offset = DataEncoder.Encode(this.itemTypeId, buffer, offset);
		offset = DataEncoder.Encode(this.transportRuleType, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.boatUId, buffer, offset);
		offset = DataEncoder.Decode(out this.trainUId, buffer, offset);
		offset = DataEncoder.Decode(out this.vehicleStopUId, buffer, offset);
		offset = DataEncoder.Decode(out this.itemTypeId, buffer, offset);
		offset = DataEncoder.Decode(out this.transportRuleType, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
