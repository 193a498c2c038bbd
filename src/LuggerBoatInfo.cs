/*
 * Boat subclass with no fields of its own; on load, OnInit adds the lugger definition to
 * Boats.boats as a plain BoatInfo. Unlike the clipper, it costs iron as well as planks, has a
 * requirement and lists one expedition building.
 */
using System.Collections.Generic;
using UnityEngine;

public class LuggerBoatInfo : BoatInfo
{
	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}

	[RuntimeInitializeOnLoadMethod]
	private static void OnInit()
	{
		List<BoatInfo> boats = Boats.boats;
		// Four base offsets go with length 4 and a 300-second build time. The list is appended in
		// whatever order Unity runs the load methods.
		boats.Add(new BoatInfo
		{
			typeId = BoatID.Lugger,
			zzz_baseOffsets = new List<FloorIntVector2>
			{
				new FloorIntVector2(0, 1),
				new FloorIntVector2(0, 2),
				new FloorIntVector2(0, 3),
				new FloorIntVector2(0, 4)
			},
			buildCosts = new List<Cost>
			{
				new Cost
				{
					// Total cost is 10 planks and 20 iron, stored as two separate Cost entries.
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 10
				},
				new Cost
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.IRON,
					quantity = 20
				}
			},
			requirements = new List< Requirement>
			{
				new Requirement
				{
					// A single Tech_Researched requirement, read back only from bundle version 677
					// onward.
					type = Requirement.Type.Tech_Researched,
					targetId = 66
				}
			},
			buildTime = 300f,
			breadth = 1,
			length = 4,
			height = 19,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityStorageDataInfo
				{
					// Three storage slots of height 3 along the length; the outer two are shifted
					// by +0.15 and -0.15 from their tile centres.
					storageOffsets = new List<StorageOffset>
					{
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 0),
							height = 3,
							centreOffset = new FloorVector2(0f, 0.15f)
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 1),
							height = 3
						},
						new StorageOffset
						{
							coord = new FloorIntVector2(0, 2),
							height = 3,
							centreOffset = new FloorVector2(0f, -0.15f)
						}
					}
				},
				new BoatLocomotorDataInfo
				{
					maxSpeed = 0.03f,
					accelerationFactor = 0.002f
				}
			},
			defaultMaximumDockedLength = 20,
			validExpeditionBuildingHash = new HashSet<BuildingID>
			{
				BuildingID.Harbour_Large
			}
		});
	}
}
