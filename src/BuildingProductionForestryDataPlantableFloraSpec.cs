/*
 * One plantable flora entry for forestry data: a flora type id followed by a nullable requirements
 * list, so an entry with no requirements may keep the list null.
 */
using System.Collections.Generic;

public class BuildingProductionForestryDataPlantableFloraSpec : ISerialisable {

	public FloraID floraTypeId;
	public List< Requirement> requirements;

	public int Serialise (byte[] buffer, int offset) {
		offset = DataEncoder.Encode( this.floraTypeId, buffer, offset);
		offset = DataEncoder.EncodeNullableList< Requirement>( this.requirements, buffer, offset);
		return offset;
	}

	public int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.floraTypeId, buffer, offset);
		offset = DataEncoder.DecodeNullableList< Requirement>( out this.requirements, buffer, offset);
		return offset;
	}

}
