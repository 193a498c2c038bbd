/*
 * Boat subclass with no fields of its own whose serialisation defers entirely to BoatInfo. Its
 * load-time OnInit adds the clipper definition to the shared Boats.boats list as a plain BoatInfo
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClipperBoatInfo : BoatInfo
{
	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}

	/// <summary>
	/// Unity calls this once at startup. Order between such methods in different classes is not
	/// guaranteed, so the position of each boat in Boats.boats is not fixed.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		List<BoatInfo> boats = Boats.boats;
		// No requirements are given, so that list keeps its empty initialiser.
		// zzz_lengthCentreOffset and zzz_energyCost keep their defaults of 1 and -1.
		boats.Add(new BoatInfo
		{
			typeId = BoatID.Clipper,
			zzz_baseOffsets = new List<FloorIntVector2>
			{
				new FloorIntVector2(0, 1),
				new FloorIntVector2(0, 2)
			},
			buildCosts = new List<Cost>
			{
				new Cost
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 24
				}
			},
			buildTime = 240f,
			breadth = 1,
			length = 3,
			height = 19,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityStorageDataInfo
				{
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 0),
							height = 2
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 1),
							height = 1,
							centreOffset = new FloorVector2(0f, -0.2f)
						}
					}
				},
				new BoatLocomotorDataInfo
				{
					maxSpeed = 0.04f,
					accelerationFactor = 0.005f
				}
			},
			defaultMaximumDockedLength = 20,
			validExpeditionBuildingHash = new HashSet<BuildingID>
			{
				BuildingID.Harbour,
				BuildingID.Floating_Watchtower
			}
		});
	}
}
