/*
 * Holds a list of road bridge definitions, which starts empty rather than null.
 */
using System.Collections.Generic;

public class RoadBridgesOverrideInfo{
	public List<RoadBridgeInfo> roadBridges = new List<RoadBridgeInfo>();
}
