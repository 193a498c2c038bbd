/// <summary>
/// Production building data for a fishing boat, adding a boat type id encoded ahead of the
/// inherited production fields.
/// </summary>
public class BuildingProductionFishingBoatDataInfo : BuildingProductionDataInfo {

	public BoatID boatTypeId;

	public BuildingProductionFishingBoatDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Fishing_Boat;
	}

	public override int Serialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Encode( this.boatTypeId, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (
		byte[] buffer, int offset
	)
	{
		// Read back first with no version check.
		offset = DataEncoder.Decode( out this.boatTypeId, buffer, offset);

		return base.Deserialise( buffer, offset);
	}

}
