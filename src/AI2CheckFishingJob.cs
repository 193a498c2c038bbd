/*
 * Turns water content entities into fishing hut placement specs. AddFish queues an entity, and
 * Process takes up to 20 per call. For each one it tries a hut entrance on every side in both
 * mirrored forms, and adds a spec wherever a level-1 hut can be built. Queued entities are saved
 * by uid and resolved again after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class AI2CheckFishingJob : AI2Job
{
	public override byte byteTypeId
	{
		get
		{
			return 10;
		}
		set
		{
			//Null
		}
	}


	/// <summary>
	/// Entities waiting for a check; each is dequeued once and not queued again.
	/// </summary>
	private Queue<WaterContent> dirtyFishes = new Queue<WaterContent>();
	/// <summary>
	/// Uids read by Deserialise and turned into entities in OnPostDeserialise; a uid whose entity
	/// no longer resolves is dropped.
	/// </summary>
	private Queue<int> ppDirtyFishUIds = new Queue<int>();
	private const int PROCESS_COUNT = 20;


	public override void OnPostDeserialise(AI2LogicData logicData)
	{
		base.OnPostDeserialise(logicData);

		foreach (int fishUId in ppDirtyFishUIds)
		{
			WaterContent fish = Game.instance.GetEntityByUId<WaterContent>(fishUId);
			if (fish != null)
			{
				dirtyFishes.Enqueue(fish);
			}
		}
	}

	public void AddFish(WaterContent waterContent)
	{
		dirtyFishes.Enqueue(waterContent);
	}

	public override bool ShouldKeep()
	{
		//Need this to continually check
		return false;
	}

	public override bool Process(ref AI2JobProcessLog processLog)
	{
		// Caps the work done per call; for example, 35 queued entities gives 20 now and leaves 15
		// for later calls.
		int processCount = Mathf.Min(dirtyFishes.Count, PROCESS_COUNT);

		FloorIntVector2 offsetCoord = CustomEnumExt.ToInfo(BuildingID.Fishing_Hut).GetAgeCompInfo<BuildingProductionFishingHutDataInfo>(Age.LEVEL_1).fishingTileOffset;

		while (processCount-- > 0)
		{
			WaterContent waterContent = dirtyFishes.Dequeue();

			List<FloorIntVector2> rotations = FloorIntVector2.GetDirections();
			for (int i = 0; i < rotations.Count; i++)
			{
				// For each direction, the hut faces the reverse direction. The candidate entrance
				// is the level-1 fishing tile offset turned by that direction plus one step back
				// along it, measured from the entity's base coord.
				FloorIntVector2 rotation = FloorIntVector2.Reverse(rotations[i]);

				FloorIntVector2 checkCoord = FloorIntVector2.Rotate(offsetCoord, rotations[i]) + rotation;
				ReusableData.tempCheckLayer = Game.instance.floorData.GetLandLayer(waterContent.occupierData.mainBaseLayer.coord + checkCoord);
				if (ReusableData.tempCheckLayer != null)
				{
					if (logicData.CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, ReusableData.tempCheckLayer, rotation, false, false))
					{
						AI2FishingHutPlacementSpec spec = new AI2FishingHutPlacementSpec
						{
							entranceCoord = ReusableData.tempCheckLayer.coord,
							rotation = rotation,
							isFlipped = false,
						};

						logicData.AddBuildingPlacementSpec(spec);
					}
				}


				// The second candidate mirrors the offset and is tested and recorded as flipped,
				// so each direction can yield up to two specs.
				checkCoord = FloorIntVector2.Rotate(FloorIntVector2.Flip(offsetCoord), rotations[i]) + rotation;
				ReusableData.tempCheckLayer = Game.instance.floorData.GetLandLayer(waterContent.occupierData.mainBaseLayer.coord + checkCoord);
				if (ReusableData.tempCheckLayer != null)
				{
					if (logicData.CanBuildAt(BuildingID.Fishing_Hut, Age.LEVEL_1, ReusableData.tempCheckLayer, rotation, true, false))
					{
						AI2FishingHutPlacementSpec spec = new AI2FishingHutPlacementSpec
						{
							entranceCoord = ReusableData.tempCheckLayer.coord,
							rotation = rotation,
							isFlipped = true,
						};

						logicData.AddBuildingPlacementSpec(spec);
					}
				}
			}
		}

		return true;
	}


	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.EncodeEntities(dirtyFishes, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.DecodeEntities(out ppDirtyFishUIds, buffer, offset);

		return base.Deserialise(buffer, offset);
	}
}
