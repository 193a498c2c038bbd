/*
 * Forestry production data listing the flora that can be planted, each with its own requirements;
 * radius and totalRange are not part of the binary encoding.
 */
using System.Collections.Generic;

public class BuildingProductionForestryDataInfo : BuildingProductionDataInfo {

	public List< BuildingProductionForestryDataPlantableFloraSpec> plantableFloraSpecs;
	public int radius;
	public int totalRange;

	public BuildingProductionForestryDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Forestry;
	}

	public override int Serialise (byte[] buffer, int offset) {
		// Nullable list encoding, so a null plantableFloraSpecs survives the round trip; bundles
		// before version 1059 leave it unread.
		offset = DataEncoder.EncodeNullableList< BuildingProductionForestryDataPlantableFloraSpec>( this.plantableFloraSpecs, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (byte[] buffer, int offset) {
		if ( Game.instance.currentBundleVersion >= 1059) {
			offset = DataEncoder.DecodeNullableList< BuildingProductionForestryDataPlantableFloraSpec>( out this.plantableFloraSpecs, buffer, offset);
		}

		return base.Deserialise( buffer, offset);
	}

}
