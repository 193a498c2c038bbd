/*
 * Defines research speed technologies that carry a process reduction factor, and registers three
 * chained tiers at startup. The factors are 0.10, 0.25 and 0.50, and the Workshop age rises from
 * level one to level three. The factor reaches descriptions as a percentage. In save data it sits
 * ahead of the base fields and is read back unconditionally in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResearchSpeedTechInfo : TechInfo
{
	#region Fields

	public float processReductionFactor;
	
	#endregion
	
	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Replaces every "<amount>" after base population: 0.10 gives 10, 0.25 gives 25 and 0.50
		// gives 50.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100.0f).ToString());
	}
	
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
        // First tier: no prerequisite, 20 stone at a level-one Workshop.
        Techs.techs.Add(new ResearchSpeedTechInfo()
	    {
			typeId = TechID.RESEARCH_SPEED_1,
			category = TechCategory.SCIENTIFIC,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_1)
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.STONE,
					quantity = 20
				}
			},
			researchTime = 180.0f,
			isAvailable = true,
	        processReductionFactor = 0.10f,
			gridPos = new FloorIntVector2(0, 5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, 5, 5, 0)
			}
		});

        // Requires RESEARCH_SPEED_1 researched and costs 30 tools. It carries both grid line
        // entries that the other tiers each have one of.
        Techs.techs.Add(new ResearchSpeedTechInfo()
	    {
			typeId = TechID.RESEARCH_SPEED_2,
			category = TechCategory.SCIENTIFIC,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.RESEARCH_SPEED_1
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 30
				}
			},
			researchTime = 300.0f,
			isAvailable = true,
	        processReductionFactor = 0.25f,
			gridPos = new FloorIntVector2(0, 5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, 5, 5, 0),
                new TechGridLine(1, 5, 5, 0)
            }
		});

        // Final tier needs RESEARCH_SPEED_2 and a level-three Workshop, and costs 40 tools and 20
        // books.
        Techs.techs.Add(new ResearchSpeedTechInfo()
	    {
			typeId = TechID.RESEARCH_SPEED_3,
			category = TechCategory.SCIENTIFIC,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_3)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.RESEARCH_SPEED_2
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 40
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.BOOKS,
					quantity = 20
				}
			},
			researchTime = 450.0f,
			isAvailable = true,
	        processReductionFactor = 0.50f,
			gridPos = new FloorIntVector2(0, 5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, 5, 5, 0)
            }
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The factor is written first, and the returned offset positions the base fields after it.
		offset = DataEncoder.Encode(processReductionFactor, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// Reads the factor before the base fields, matching Serialise.
		offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
