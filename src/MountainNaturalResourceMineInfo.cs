/*
 * Extends FloraInfo with two building-related offsets and registers one 3x3 mountain mine type at
 * runtime initialisation. Serialise and Deserialise handle these two fields before the FloraInfo
 * data and then call the base methods, so both methods have to keep that order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MountainNaturalResourceMineInfo : FloraInfo
{
	public List<FloorIntVector2> matchBuildingOffsets;

	public FloorIntVector2 buildingMainBaseLayerOffset;

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// can360Rotate is false, and colourPaletteCategory is left at its zero value.
		Floras.floras.Add(new MountainNaturalResourceMineInfo
		{
			category = Flora.Category.MountainMine,
			typeId = FloraID.MOUNTAIN_NATURAL_RESOURCE_MINE_3_3_A,
			growthTime = -1f,
			minScale = 0.9f,
			maxScale = 1f,
			can360Rotate = false,
			occupierType = FloorTileLayer.OccupierType.SEMI_HARD,
			baseOffsets = new List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					// These footprint cells do not set isPassable, so they keep
					// BuildingBaseOffset's default; only the cell at (0,1) requests FLATTEN
					// auto-adjustment.
					coord = new FloorIntVector2(-1, -1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(-1, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, -1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1),
					autoAdjustType = BuildingBaseOffset.AutoAdjustType.FLATTEN
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, -1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				}
			},
			matchBuildingOffsets = new List<FloorIntVector2>
			{
				new FloorIntVector2(0, 0),
				new FloorIntVector2(0, -1)
			},
			buildingMainBaseLayerOffset = new FloorIntVector2(0, -4),
			heightOccupation = 16
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeList(matchBuildingOffsets, buffer, offset);
		offset = DataEncoder.Encode(buildingMainBaseLayerOffset, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeList(out matchBuildingOffsets, buffer, offset);
		// Streams older than bundle version 238 carry only the list, so
		// buildingMainBaseLayerOffset keeps whatever value the instance already holds.
		if (Game.instance.currentBundleVersion >= 238)
		{
			offset = DataEncoder.Decode(out buildingMainBaseLayerOffset, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
