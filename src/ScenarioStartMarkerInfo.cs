/*
 * Registers a utility definition for the scenario player start marker in the shared Utilities
 * list, using Unity's RuntimeInitializeOnLoadMethod hook, which runs once at load. Its footprint
 * has 16 tile offsets: the anchor tile (0,0) alone in row 0, then x = -1, 0 and 1 across each of
 * rows 1 to 5.
 */
using UnityEngine;

public class ScenarioStartMarkerInfo : BuildingInfo
{
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// This appends to the static list without checking for an existing entry with the same
		// typeId, so a second run would add a duplicate definition.
		Utilities.utilities.Add(new UtilityInfo
		{
			typeId = UtilityID.Scenario_Player_Start_Marker,
			baseOffsets = 
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 2)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 2)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 2)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 3)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 3)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 3)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 4)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 4)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 4)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 5)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 5)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 5)
				}
			}
		});
	}
}
