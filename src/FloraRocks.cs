/*
 * Registers eight rock and mountain flora types in the shared Floras.floras list at runtime
 * initialisation. Each one is built with an object initialiser, so any field it does not name
 * keeps FloraInfo's initial value; for example, heightOccupation stays -1 and
 * validTerrainCategoryHash stays empty. Every entry uses the Rock category and palette, growthTime
 * -1, the SEMI_HARD occupier type and canHaveSubLoc false, and every footprint cell is impassable.
 * The entries differ in id, scale range, footprint size, heightOccupation and whether the map
 * editor may place them.
 */
using UnityEngine;

public class FloraRocks
{
	/// <summary>
	/// Unity does not guarantee the order in which separate RuntimeInitializeOnLoadMethod methods
	/// run, so where these entries sit relative to other files' entries is not fixed; inside this
	/// method they are added in source order.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// This entry and ROCK_2_2_B share the same 2x2 footprint and 0.9–1.1 scale range; both set
		// isMapEditorPlaceable to false explicitly, which equals the field's default.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.ROCK_2_2_A,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// Footprint offsets are relative to the anchor cell: (0,0), (0,1), (1,0) and
					// (1,1) form a 2x2 square that extends in the positive direction from the
					// anchor rather than being centred on it.
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			isMapEditorPlaceable = false
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.ROCK_2_2_B,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			isMapEditorPlaceable = false
		});
		// MOUNTAIN_2_2_A and MOUNTAIN_2_2_B cap scale at 1 and set neither heightOccupation nor
		// isMapEditorPlaceable, so they keep -1 and false.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_2_2_A,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false
		});
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_2_2_B,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false
		});
		// Uses the same 2x2 footprint as the other mountains, with heightOccupation set to 15.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_2_2_C,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			heightOccupation = 15
		});
		// Differs from MOUNTAIN_2_2_C only in heightOccupation (36 against 15) and in being
		// placeable in the map editor.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_2_2_C_TALL,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			heightOccupation = 36,
			isMapEditorPlaceable = true
		});
		// This is the only entry in this method with can360Rotate false and the only one with a
		// two-cell footprint, (0,0) and (0,1); its scale range is 0.9–1.1.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_2_1_A,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1.1f,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			can360Rotate = false,
			heightOccupation = 10,
			isMapEditorPlaceable = true
		});
		// Setting can360Rotate to true here repeats the field's default.
		Floras.floras.Add(new FloraInfo
		{
			category = Flora.Category.Rock,
			colourPaletteCategory = Flora.ColourPaletteCategory.Rock,
			typeId = FloraID.MOUNTAIN_3_3_A,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			can360Rotate = true,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// Offsets run from -1 to 1 on both axes, so this 3x3 footprint is centred on
					// the anchor cell instead of extending from it like the 2x2 footprints.
					coord = new FloorIntVector2(-1, -1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, -1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, -1),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0),
					isPassable = false
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1),
					isPassable = false
				}
			},
			canHaveSubLoc = false,
			heightOccupation = 13,
			isMapEditorPlaceable = true
		});
	}
}
