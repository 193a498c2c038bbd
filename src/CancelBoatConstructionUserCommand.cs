/*
 * Carries a request to cancel the boat under construction at one dock of a boatyard building.
 * Process resolves the building, bounds-checks the dock index against the docks collection and
 * returns that dock's CancelConstruction result. Encoding holds the building uid, then the dock
 * index.
 */
using System.Linq;

public class CancelBoatConstructionUserCommand : UserCommand
{
	public int baseBoatYardUId;

	public int dockIndex;

	public override byte byteTypeId
	{
		get
		{
			return 46;
		}
		set
		{
		}
	}

	public CancelBoatConstructionUserCommand()
	{
	}

	public CancelBoatConstructionUserCommand(Building baseBoatYard, int dockIndex)
	{
		// baseBoatYard must be non-null, since its uid is read directly.
		baseBoatYardUId = baseBoatYard.uid;
		this.dockIndex = dockIndex;
	}

	public override bool Process()
	{
		Building entityByUId = Game.instance.GetEntityByUId<Building>(this.baseBoatYardUId);
		if (entityByUId == null || entityByUId.boatyardDocksData == null)
		{
			return false;
		}
		var docks = entityByUId.boatyardDocksData.docks;
		// The index is checked against LINQ Count(). Anything below 0, or at or past the count,
		// fails; for example, index 2 with two docks returns false.
		if (docks == null || this.dockIndex < 0 || this.dockIndex >= docks.Count())
		{
			return false;
		}
		// The command's success is whatever the dock reports for the cancellation.
		return docks[this.dockIndex].CancelConstruction();
	}

	public override string ToString()
	{
		return ReusableData.FormatString<string, int, int>("{0} - baseBoatYardUId: {1}, dockIndex: {2}", base.ToString(), this.baseBoatYardUId, this.dockIndex);
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset		= DataEncoder.Encode(this.baseBoatYardUId, buffer, offset);
		offset		= DataEncoder.Encode(this.dockIndex, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.baseBoatYardUId, buffer, offset);
		offset = DataEncoder.Decode(out this.dockIndex, buffer, offset);
		return base.Deserialise(buffer, offset);
	}
}
