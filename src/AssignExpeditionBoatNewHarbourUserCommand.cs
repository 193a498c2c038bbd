/// <summary>
/// Carries a request to give a transport boat a new harbour building through
/// AssignNewHarbourToColonyShip. The port may be supplied at construction or later through SetPort.
/// Process fails unless both the port and the boat resolve by uid.
/// </summary>
public class AssignExpeditionBoatNewHarbourUserCommand : UserCommand
{
	private int basePortUId;

	private int dockIndex;

	private int targetBoatUId;

	public override byte byteTypeId
	{
		get
		{
			return 66;
		}
		set
		{
		}
	}

	public AssignExpeditionBoatNewHarbourUserCommand()
	{
	}

	public AssignExpeditionBoatNewHarbourUserCommand(Building basePort, TransportBoat targetBoat)
	{
		// With a null port, the uid keeps its default until SetPort supplies one; the boat
		// argument is required.
		if (basePort != null)
		{
			this.basePortUId	= basePort.uid;
		}
		this.targetBoatUId		= targetBoat.uid;
	}

	public void SetPort(Building basePort)
	{
		// basePort must be non-null; this replaces any port given to the constructor.
		this.basePortUId		= basePort.uid;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.basePortUId);
		TransportBoat entityByUId2 = Game.instance.GetEntityByUId<TransportBoat>(this.targetBoatUId);
		if (entityByUId == null || entityByUId2 == null)
		{
			return false;
		}
		// The outcome of the assignment is not checked; once both entities resolve, the command
		// reports true.
		entityByUId2.AssignNewHarbourToColonyShip(entityByUId);
		return true;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, int>("{0} - basePortUId: {1}, targetBoatUId: {2}", base.ToString(), this.basePortUId, this.targetBoatUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.basePortUId, buffer, offset);
		// dockIndex sits between the two uids on the wire, so Deserialise must read in the same
		// order.
		offset		= DataEncoder.Encode(this.dockIndex, buffer, offset);
		offset		= DataEncoder.Encode(this.targetBoatUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.basePortUId, buffer, offset);
		offset = DataEncoder.Decode(out this.dockIndex, buffer, offset);
		offset = DataEncoder.Decode(out this.targetBoatUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
