/*
 * Registers a one-tile one-way sign at load time on the environment occupier layer, with no
 * placement requirements. Serialisation passes straight through to StructureInfo.
 */
using UnityEngine;
using System.Collections.Generic;

public class OneWaySignInfo : StructureInfo {
	[RuntimeInitializeOnLoadMethod]
	static void OnInit(){
		List<StructureInfo> structures = Structures.structures;

		structures.Add( new OneWaySignInfo{
			typeId = StructureID.One_Way_Sign,
			occupierType = FloorTileLayer.OccupierType.ENVIRONMENT,
			baseOffsets = new List<BuildingBaseOffset>{
				new BuildingBaseOffset {
					// A single tile at the origin; no requirements list is set.
					coord = new FloorIntVector2(0,0)
				}
			}
		});
	}
	public override int Serialise (byte[] buffer, int offset){
		return base.Serialise(buffer,offset);
	}

	public override int Deserialise (byte[] buffer, int offset){
		return base.Deserialise(buffer,offset);
	}
}
