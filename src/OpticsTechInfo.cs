/*
 * Defines the optics technology with a distance multiplier of 2.0. It is registered at startup
 * with isAvailable false and with no category or grid placement set. Its serialisation writes the
 * multiplier ahead of the base TechInfo fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpticsTechInfo : TechInfo
{
	#region Fields

	public float distanceMultiplier;

	#endregion

	#region Methods

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		Techs.techs.Add(new OpticsTechInfo()
	    {
			typeId = TechID.OPTICS,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.GLASS,
					quantity = 10
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.LEATHER,
					quantity = 10
				}
			},
			researchTime = 10.0f,
			isAvailable = false,
			distanceMultiplier = 2.0f
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The multiplier is written before the base fields, using the returned offset.
		offset = DataEncoder.Encode(distanceMultiplier, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the multiplier first to mirror the write order in Serialise.
		offset = DataEncoder.Decode(out distanceMultiplier, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
