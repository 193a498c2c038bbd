/// <summary>
/// One serialisable pair of a storage type and an integer change, encoded storage type first then
/// change, with the returned offset pointing just past both values.
/// </summary>
public class BuildingProductionDataInfoStorageHeightChange : ISerialisable {

	public EntityStorageData.StorageType storageType;
	public int change;

	public int Serialise (byte[] buffer, int offset) {
		offset = DataEncoder.Encode( this.storageType, buffer, offset);
		offset = DataEncoder.Encode( this.change, buffer, offset);
		return offset;
	}

	public int Deserialise (byte[] buffer, int offset) {
		offset = DataEncoder.Decode( out this.storageType, buffer, offset);
		offset = DataEncoder.Decode( out this.change, buffer, offset);
		return offset;
	}

}
