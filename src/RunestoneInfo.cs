/*
 * Extends FloraInfo with two point-related values and registers a small and a large runestone
 * type, which differ only in pointsPerCycle (1 against 2). Serialise writes both values before the
 * FloraInfo data. Deserialise logs three bundle version values, then reads the two fields under
 * their own version gates before reading the base data.
 */
using UnityEngine;

public class RunestoneInfo : FloraInfo
{
	public int pointsPerCycle;

	public float daysPerPoint;

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		// growthTime is not set, so these entries keep the default of 60, unlike the rocks and
		// mountains, which use -1.
		Floras.floras.Add(new RunestoneInfo
		{
			typeId = FloraID.Small_Runestone,
			category = Flora.Category.Special,
			minScale = 1f,
			maxScale = 1f,
			can360Rotate = true,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				}
			},
			pointsPerCycle = 1,
			daysPerPoint = 4f
		});
		Floras.floras.Add(new RunestoneInfo
		{
			typeId = FloraID.Large_Runestone,
			category = Flora.Category.Special,
			minScale = 1f,
			maxScale = 1f,
			can360Rotate = true,
			occupierType = FloorTileLayer.OccupierType.HARD,
			baseOffsets = new System.Collections.Generic.List<BuildingBaseOffset>
			{
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 0)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(0, 1)
				},
				new BuildingBaseOffset
				{
					coord = new FloorIntVector2(1, 1)
				}
			},
			pointsPerCycle = 2,
			daysPerPoint = 4f
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(pointsPerCycle, buffer, offset);
		offset = DataEncoder.Encode(daysPerPoint, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// These three logs run on every call and do not change the offset.
		Debug.LogFormat("Game.instance.currentBundleVersion: {0}", Game.instance.currentBundleVersion);
		Debug.LogFormat("CoreManager.instance.currentDeserialiseBundleVersion: {0}", CoreManager.instance.currentDeserialiseBundleVersion);
		Debug.LogFormat("SaveGameManager.currentDeserialiseBundleVersion: {0}", SaveGameManager.currentDeserialiseBundleVersion);
		// The two gates differ by one. At version 1475 only daysPerPoint is read, and
		// pointsPerCycle keeps its current value. From 1476 onward both are read, in the order
		// Serialise writes them.
		if (Game.instance.currentBundleVersion >= 1476)
		{
			offset = DataEncoder.Decode(out pointsPerCycle, buffer, offset);
		}
		if (Game.instance.currentBundleVersion >= 1475)
		{
			offset = DataEncoder.Decode(out daysPerPoint, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
