/*
 * Defines residence production technologies that carry a process reduction factor. It registers
 * two tiers at startup, both marked unavailable and paid for in energy items. The factor appears
 * in descriptions and is saved ahead of the base TechInfo fields, then read back in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResidenceProductionTechInfo : TechInfo
{
	#region Fields

	public float processReductionFactor;
	
	#endregion
	
	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Rounded percentage of the factor: 5/60 is about 0.0833 and shows as 8, while 10/60 is
		// about 0.1667 and shows as 17.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100.0f).ToString());
	}
	
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
        // No requirements list. Needs a level-one Workshop and 40 ENERGY_L1.
        Techs.techs.Add(new ResidenceProductionTechInfo()
	    {
			typeId = TechID.RESIDENCE_ENERGY_GEN_1,
			category = TechCategory.RESIDENTIAL,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_1)
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.ENERGY_L1,
					quantity = 40
				}
			},
			researchTime = 60.0f,
	        processReductionFactor = 5/60f,
			isAvailable = false,
		});

        // Needs a level-two Workshop and 80 ENERGY_L2. Its factor is double the first tier's.
        Techs.techs.Add(new ResidenceProductionTechInfo()
	    {
			typeId = TechID.RESIDENCE_ENERGY_GEN_2,
			category = TechCategory.RESIDENTIAL,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.ENERGY_L2,
					quantity = 80
				}
			},
			researchTime = 300.0f,
	        processReductionFactor = 10/60f,
			isAvailable = false,
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(processReductionFactor, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the factor first, mirroring the write order in Serialise.
		offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
