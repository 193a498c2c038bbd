/*
 * Builds a new list holding only the Default segment type on each call.
 */
using System.Collections.Generic;

public class RoadBridgeSegments{

	public static List<RoadBridgeSegmentInfo> Get(){
		return new List<RoadBridgeSegmentInfo>{
			new RoadBridgeSegmentInfo{
				typeId = RoadBridgeSegmentID.Default
			}
		};
	}

}
