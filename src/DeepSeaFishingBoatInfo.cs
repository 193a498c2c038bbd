/*
 * Fishing boat definition with an added fishCapacity. Its Serialise and Deserialise neither write
 * nor read that field, so the value exists only in memory. OnInit registers one instance with
 * capacity 16.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeepSeaFishingBoatInfo : BoatInfo
{
	public int fishCapacity;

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
		// Fields not set here keep their defaults: buildTime and defaultMaximumDockedLength are 0,
		// there is no storage component and the expedition set is empty.
		boats.Add(new DeepSeaFishingBoatInfo
		{
			typeId = BoatID.Fishing_Boat,
			zzz_baseOffsets = new List<FloorIntVector2>
			{
				new FloorIntVector2(0, 1)
			},
			buildCosts = new List<Cost>
			{
				new Cost
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 16
				}
			},
			breadth = 1,
			length = 3,
			height = 19,
			fishCapacity = 16,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new BoatLocomotorDataInfo
				{
					maxSpeed = 0.04f,
					accelerationFactor = 0.005f
				}
			}
		});
	}
}
