/*
 * Component data for Storage: a storage type and a list of storage offsets.
 * GetTotalStorageCapacity sums height × 4 over the offsets. Serialise writes storageType, the
 * offset list and zzz_maximumIncomingSimultaneously, then the base type id, and Deserialise reads
 * them back in that order.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class EntityStorageDataInfo : EntityDataComponentInfo {

	public EntityStorageData.StorageType storageType;
	public List<StorageOffset> storageOffsets = new List<StorageOffset>();

    /// <summary>
    /// Left out of JSON but still written and read in the binary form; -1 by default.
    /// </summary>
    [JsonIgnore]
    public int zzz_maximumIncomingSimultaneously = -1;

    public EntityStorageDataInfo() : base() {
		typeId =  EntityDataComponent.TypeID.Storage;
	}

	/// <summary>
	/// Counts four per unit of height: offsets of height 1 and 3 give 4 + 12 = 16, and an empty
	/// list gives 0.
	/// </summary>
	public int GetTotalStorageCapacity() {
		int retVal = 0;
		for(int i = 0; i < this.storageOffsets.Count; i++) {
			retVal += this.storageOffsets[i].height*4;
		}
		return retVal;
	}

	public override int Serialise(byte[] buffer, int offset) {
		offset = DataEncoder.Encode(this.storageType, buffer, offset);
		offset = DataEncoder.EncodeList(this.storageOffsets, buffer, offset);
        offset = DataEncoder.Encode(zzz_maximumIncomingSimultaneously, buffer, offset);

        return base.Serialise(buffer, offset);
	}
	public override int Deserialise(byte[] buffer, int offset) {
		offset = DataEncoder.Decode(out this.storageType, buffer, offset);
		offset = DataEncoder.DecodeList(out this.storageOffsets, buffer, offset);
        offset = DataEncoder.Decode(out zzz_maximumIncomingSimultaneously, buffer, offset);

        return base.Deserialise(buffer, offset);
	}
}
