/// <summary>
/// Production building data with three extra settings, a blessing factor, a duration and a maximum
/// distance, encoded before the inherited production fields.
/// </summary>
public class BuildingProductionBlessingBestowerDataInfo : BuildingProductionDataInfo {

	// Serialise

	public float blessingFactor;
	public float zzz_blessingDuration;
	public int maxDistance;

	// Methods

	public BuildingProductionBlessingBestowerDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Blessing_Bestower;
	}

	public override int Serialise (
		byte[] buffer, int offset
	)
	{
		// Deserialise reads these three back in exactly this order with no version check, so
		// adding or reordering a field here must be mirrored there.
		offset = DataEncoder.Encode( this.blessingFactor, buffer, offset);
		offset = DataEncoder.Encode( this.zzz_blessingDuration, buffer, offset);
		offset = DataEncoder.Encode( this.maxDistance, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Decode( out this.blessingFactor, buffer, offset);
		offset = DataEncoder.Decode( out this.zzz_blessingDuration, buffer, offset);
		offset = DataEncoder.Decode( out this.maxDistance, buffer, offset);

		return base.Deserialise( buffer, offset);
	}

}
