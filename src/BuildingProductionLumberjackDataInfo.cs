/*
 * Lumberjack production data: a radius, a target flora category and a nullable list of target
 * flora ids, encoded before the production fields and read according to bundle version.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using I2.Loc;

public class BuildingProductionLumberjackDataInfo : BuildingProductionDataInfo {

	public int radius;
	/// <summary>
	/// Kept out of JSON but still part of the binary encoding.
	/// </summary>
	[JsonIgnore]
	public Flora.Category targetFloraCategory;
	public List< FloraID> targetFloraIds;
	
	public BuildingProductionLumberjackDataInfo () : base () {
		this.typeId = EntityDataComponent.TypeID.Building_Production_Lumberjack;
	}

	public override int Serialise (byte[] buffer, int offset) {
		offset = DataEncoder.Encode( this.radius, buffer, offset);
		offset = DataEncoder.Encode( this.targetFloraCategory, buffer, offset);
		offset = DataEncoder.EncodeNullable( this.targetFloraIds, buffer, offset);

		return base.Serialise( buffer, offset);
	}

	public override int Deserialise (byte[] buffer, int offset) {
		int version = Game.instance.currentBundleVersion;

		if ( version >= 1014) {
			offset = DataEncoder.Decode( out this.radius, buffer, offset);
		}
		// Category and ids are read together only for versions 1250 to 1299 and from 1360 on.
		if (
			version >= 1250 && version < 1300
			|| version >= 1360
		) {
			offset = DataEncoder.Decode( out this.targetFloraCategory, buffer, offset);
			offset = DataEncoder.DecodeNullable( out this.targetFloraIds, buffer, offset);
		}

		return base.Deserialise( buffer, offset);
	}

}
