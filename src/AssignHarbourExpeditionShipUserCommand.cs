/// <summary>
/// Carries a request to assign a transport boat as the expedition ship of a port building, both
/// identified by uid. Process resolves the two and returns the port data's AssignExpeditionShip
/// result. Port uid, dock index and boat uid are encoded in that order.
/// </summary>
public class AssignHarbourExpeditionShipUserCommand : UserCommand
{
	/// <summary>
	/// The fields are public, so callers can fill them directly instead of using the constructor.
	/// </summary>
	public int basePortUId;

	public int dockIndex;

	public int targetBoatUId;

	public override byte byteTypeId
	{
		get
		{
			return 61;
		}
		set
		{
		}
	}

	public AssignHarbourExpeditionShipUserCommand()
	{
	}

	public AssignHarbourExpeditionShipUserCommand(Building basePort, int dockIndex, TransportBoat targetBoat)
	{
		// basePort and targetBoat must both be non-null.
		this.basePortUId = basePort.uid;
		this.dockIndex	= dockIndex;
		this.targetBoatUId = targetBoat.uid;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.basePortUId);
		TransportBoat entityByUId2 = Game.instance.GetEntityByUId<TransportBoat>(this.targetBoatUId);
		if (entityByUId == null || entityByUId2 == null)
		{
			return false;
		}
		// The resolved building must carry portData; the command's result is whatever the
		// assignment reports.
		return entityByUId.portData.AssignExpeditionShip(entityByUId2);
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, int, int>("{0} - basePortUId: {1}, dockIndex: {2}, targetBoatUId: {3}", base.ToString(), this.basePortUId, this.dockIndex, this.targetBoatUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Deserialise reads these three values in this order before the base data.
		offset		= DataEncoder.Encode(this.basePortUId, buffer, offset);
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
