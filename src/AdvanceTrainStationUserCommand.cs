/// <summary>
/// Asks a train, identified by uid, to move on to its next vehicle stop. The command succeeds only
/// if the train resolves and TryAdvanceToNextVehicleStop reports success.
/// </summary>
public class AdvanceTrainStationUserCommand : UserCommand
{
	public int	trainUId;

	public override byte byteTypeId
	{
		get
		{
			return 32;
		}
		set
		{
		}
	}

	public AdvanceTrainStationUserCommand()
	{
	}

	public AdvanceTrainStationUserCommand(Train train)
	{
		// train must be non-null.
		this.trainUId = train.uid;
	}

	public override bool Process()
	{
		Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
		if (entityByUId == null)
		{
			return false;
		}
		return entityByUId.TryAdvanceToNextVehicleStop();
	}

	public override FloorTileLayer GetFocusLayer()
	{
		Train entityByUId = Game.instance.GetEntityByUId<Train>(this.trainUId);
		// Focus comes from the engine's locomotor current layer; null when no train has the uid.
		return entityByUId?.engine.locomotorData.currentLayer;
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int>("{0} - trainUId: {1}", base.ToString(), this.trainUId);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Only the train uid precedes the base data on the wire.
		offset		= DataEncoder.Encode(this.trainUId, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset	= DataEncoder.Decode(out this.trainUId, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
