/// <summary>
/// Cancel the current research.
/// </summary>
public class CancelTechResearchUserCommand : UserCommand
{
	public int buildingUId;
	TechID zzz_techId;

	public override byte byteTypeId { get => (byte)UserCommand.Type.Cancel_Tech_Research; set { } }

	public CancelTechResearchUserCommand() {}

	/// <summary>
	/// Only the building's uid is kept.
	/// </summary>
	public CancelTechResearchUserCommand(Building building)
	{
		this.buildingUId = building.uid;
	}

	public override bool Process()
	{
		Building building = Game.instance.GetEntityByUId<Building>(buildingUId);
		// A building without techResearchData fails the command; otherwise CancelTechResearch's
		// own result decides it.
		if (building?.techResearchData == null) { return false; }

		return building.techResearchData.CancelTechResearch();
	}

	public override FloorTileLayer GetFocusLayer()
	{
		return Game.instance.GetEntityByUId<Building>(buildingUId)?.occupierData.mainBaseLayer;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(buildingUId, buffer, offset);
		// The encoded layout is buildingUId followed by zzz_techId, and Deserialise reads both
		// back in that order before the base fields.
		offset = DataEncoder.Encode(zzz_techId, buffer, offset);
		
		return base.Serialise(buffer, offset);
	}
	
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out buildingUId, buffer, offset);
		offset = DataEncoder.Decode(out zzz_techId, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
