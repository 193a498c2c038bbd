/// <summary>
/// One mineable resource entry for a mountain mine: a resource type id, its process time and a
/// group id used to fetch related entries, encoded in that order with no version checks.
/// </summary>
public class BuildingProductionMountainMineDataMineableNaturalResourceInfo : ISerialisable {

	public NaturalResourceID naturalResourceTypeId;
	public float processTime;
	public int groupId;

	public int Serialise (byte[] buffer, int offset) {
		 offset = DataEncoder.Encode( this.naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode( this.processTime, buffer, offset);
		offset = DataEncoder.Encode( this.groupId, buffer, offset);
		return offset;
	}

	public int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Decode( out this.processTime, buffer, offset);
		offset = DataEncoder.Decode( out this.groupId, buffer, offset);
		return offset;
	}

}
