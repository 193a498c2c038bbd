/*
 * Defines mining technologies that carry a process reduction factor, and registers two tiers at
 * startup. The factor is written into descriptions and save data. Serialise writes it ahead of the
 * base TechInfo fields, and Deserialise reads it back in the same order without any version check.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiningTechInfo : TechInfo
{
	#region Fields

	public float processReductionFactor;
	
	#endregion

	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Each "<amount>" becomes the factor as a rounded percentage, so a factor of 0.25 would
		// show 25.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100.0f).ToString());
	}

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// First tier: no prerequisite, 20 planks at a level-one Workshop.
		Techs.techs.Add(new MiningTechInfo()
	    {
			typeId = TechID.MINING_1,
			category = TechCategory.MINING,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_1)
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 20
				}
			},
			researchTime = 150.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 3),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, 3, 5, 0)
			}
		});

        // Requires MINING_1 researched and a level-two Workshop, and costs 30 tools and 15 stone.
        Techs.techs.Add(new MiningTechInfo()
	    {
			typeId = TechID.MINING_2,
			category = TechCategory.MINING,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.MINING_1
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 30
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.STONE,
					quantity = 15
				}
			},
			researchTime = 300.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 3),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, 3, 5, 0)
			}
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// Factor first, then base fields at the advanced offset.
		offset = DataEncoder.Encode(processReductionFactor, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Must read in the order Serialise wrote, with the factor before the base fields.
		offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
