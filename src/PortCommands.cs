///
/// COLONY SHIP
///
public class CancelColonyShipProvisionsUserCommand : UserCommand
{
	/// <summary>
	/// The port is kept as a uid and resolved again in Process.
	/// </summary>
	int basePortUId;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Cancel_Colony_Ship_Resources; set { } }
	
	
	/// <summary>
	/// For deserialisation and copy in this class we don't want a building in the constructor.
	/// </summary>
	public CancelColonyShipProvisionsUserCommand() { }

	public CancelColonyShipProvisionsUserCommand(Building basePort)
	{
		basePortUId = basePort.uid;
	}

	public override bool Process()
	{
		Building basePort = Game.instance.GetEntityByUId<Building>(basePortUId);
		if (basePort == null) { return false; }

		// The command's success is whatever CancelColonyShipProvisions returns.
		return basePort.portData.CancelColonyShipProvisions();
	}

	public override string ToString()
	{
		return ReusableData.FormatString("{0} - basePortUId: {1}", base.ToString(), this.basePortUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(basePortUId, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out basePortUId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}

public class CancelColonyShipUserCommand : UserCommand
{
	/// <summary>
	/// Both fields are public and both are serialised.
	/// </summary>
	public int basePortUId;
	public int dockIndex;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Cancel_Colony_Ship; set { } }
	
	
	/// <summary>
	/// For deserialisation and copy in this class we don't want a building in the constructor.
	/// </summary>
	public CancelColonyShipUserCommand() { }

	public CancelColonyShipUserCommand(Building basePort, int dockIndex)
	{
		this.basePortUId = basePort.uid;
		this.dockIndex = dockIndex;
	}

	public override bool Process()
	{
		Building basePort = Game.instance.GetEntityByUId<Building>(basePortUId);
		if (basePort == null) { return false; }

		// Fails when the port uid no longer resolves; otherwise CancelColonyShip's result is
		// returned.
		return basePort.portData.CancelColonyShip();
	}

	public override string ToString()
	{
		// Prints only the port uid; dockIndex is not included.
		return ReusableData.FormatString("{0} - basePortUId: {1}", base.ToString(), this.basePortUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(basePortUId, buffer, offset);
		// Port uid then dock index; Deserialise reads them in the same order before the base
		// fields.
		offset = DataEncoder.Encode(dockIndex, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out basePortUId, buffer, offset);
		offset = DataEncoder.Decode(out dockIndex, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}



///
/// EXPEDITION
///
public class CancelExpeditionUserCommand : UserCommand
{
	/// <summary>
	/// The boat is kept as a uid and looked up as a TransportBoat in Process.
	/// </summary>
	int boatUId;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Cancel_Expedition; set { } }
	
	
	/// <summary>
	/// For deserialisation and copy in this class we don't want a building in the constructor.
	/// </summary>
	public CancelExpeditionUserCommand() { }

	public CancelExpeditionUserCommand(TransportBoat boat)
	{
		boatUId = boat.uid;
	}

	public override bool Process()
	{
		TransportBoat boat = Game.instance.GetEntityByUId<TransportBoat>(boatUId);
		if (boat == null) { return false; }

		boat.CancelExpedition();
		// Success is reported as soon as the boat resolves, whatever CancelExpedition does.
		return true;
	}

	/// <summary>
	/// With no ToString or GetFocusLayer override here, those calls fall back to UserCommand.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(boatUId, buffer, offset);
	
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out boatUId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
