/// <summary>
/// Fishing hut production data adding two tile offsets and into and out-of process times, each
/// encoded before the production fields and read only from bundle versions that contain them.
/// </summary>
public class BuildingProductionFishingHutDataInfo : BuildingProductionDataInfo {

	public FloorIntVector2 fishingTileOffset;
	public FloorIntVector2SubLocation fisherWorkingTileOffset;
	public float intoProcessTime;
	public float outOfProcessTime;

	public BuildingProductionFishingHutDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Fishing_Hut;
	}

	public override int Serialise (
		byte[] buffer, int offset
	)
	{
		offset = DataEncoder.Encode( this.fishingTileOffset, buffer, offset);
		// Written with EncodeObj and read back with DecodeObj, unlike the plain offset before it.
		offset = DataEncoder.EncodeObj( this.fisherWorkingTileOffset, buffer, offset);
		offset = DataEncoder.Encode( this.intoProcessTime, buffer, offset);
		offset = DataEncoder.Encode( this.outOfProcessTime, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (
		byte[] buffer, int offset
	)
	{
		if ( Game.instance.currentBundleVersion >= 1070) {
			offset = DataEncoder.Decode( out this.fishingTileOffset, buffer, offset);
		}
		// Read only for versions 1251 to 1254 and from 1369 on; other versions keep the default
		// offset.
		if (
			Game.instance.currentBundleVersion >= 1251 && Game.instance.currentBundleVersion < 1255
			|| Game.instance.currentBundleVersion >= 1369
		) {
			offset = DataEncoder.DecodeObj< FloorIntVector2SubLocation>( out this.fisherWorkingTileOffset, buffer, offset);
		}

		// Both times share one version gate from 241.
		if ( Game.instance.currentBundleVersion >= 241) {
			offset = DataEncoder.Decode( out this.intoProcessTime, buffer, offset);
			offset = DataEncoder.Decode( out this.outOfProcessTime, buffer, offset);
		}

		return base.Deserialise( buffer, offset);
	}

}
