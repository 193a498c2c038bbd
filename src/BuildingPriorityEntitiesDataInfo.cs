/// <summary>
/// Adds an int limit to the storage building data, encoding it before the base storage fields, so
/// Serialise and Deserialise must both keep limit first.
/// </summary>
public class BuildingPriorityEntitiesDataInfo : BuildingStorageDataInfo {

	public int limit;

	public BuildingPriorityEntitiesDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Priority_Entities;
	}

	public override int Serialise (byte[] buffer, int offset) {
		offset = DataEncoder.Encode( this.limit, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.limit, buffer, offset);

		return base.Deserialise( buffer, offset);
	}

}
