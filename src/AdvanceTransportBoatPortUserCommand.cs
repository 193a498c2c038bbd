/// <summary>
/// Asks a transport boat, identified by uid, to move on to its next vehicle stop. The command's
/// result is the result of the boat's TryAdvanceToNextVehicleStop call.
/// </summary>
public class AdvanceTransportBoatPortUserCommand : UserCommand
{
	private int boatUId;

	public override byte byteTypeId
	{
		get
		{
			return 44;
		}
		set
		{
		}
	}

	public AdvanceTransportBoatPortUserCommand()
	{
	}

	public AdvanceTransportBoatPortUserCommand(TransportBoat boat)
	{
		// boat must be non-null.
		this.boatUId	= boat.uid;
	}

	public override bool Process()
	{
		TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
		if (entityByUId == null)
		{
			return false;
		}
		// null is passed as the only argument, and the call's own result decides the command's
		// result.
		return entityByUId.TryAdvanceToNextVehicleStop(null);
	}

	public override FloorTileLayer GetFocusLayer()
	{
		TransportBoat entityByUId = Game.instance.GetEntityByUId<TransportBoat>(this.boatUId);
		// Focus comes from the boat locomotor's current layer; null when no boat has the uid.
		return entityByUId?.boatLocomotorData.currentLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int>("{0} - boatUId: {1}", base.ToString(), this.boatUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.boatUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.boatUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
