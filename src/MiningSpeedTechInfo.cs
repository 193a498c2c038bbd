/*
 * Defines mining speed technologies that carry a process reduction factor, registers three chained
 * tiers at startup, and puts the factor into descriptions and save data. The factors rise through
 * 0.10, 0.25 and 0.50 as the Workshop age rises. Each tier requires the previous one. Serialise
 * always writes the factor before the base data, but Deserialise reads it only for bundle version
 * 248 and later.
 */
using UnityEngine;
using System.Collections.Generic;

public class MiningSpeedTechInfo : TechInfo
{
	#region Fields

	/// <summary>
	/// A fraction that the description shows as a whole percentage.
	/// </summary>
	public float processReductionFactor;
	
	#endregion

	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Applied after base population, this replaces every "<amount>": 0.10 gives 10, 0.25 gives
		// 25 and 0.50 gives 50.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100.0f).ToString());
	}

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
        // First tier: no prerequisite, 20 stone at a level-one Workshop.
        Techs.techs.Add(new MiningSpeedTechInfo()
	    {
			typeId = TechID.MINING_SPEED_1,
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
					itemTypeId = ItemID.STONE,
					quantity = 20
				}
			},
			researchTime = 180.0f,
			isAvailable = true,
	        processReductionFactor = 0.10f,
			gridPos = new FloorIntVector2(0, -3),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, -3, 5, 0)
			}
		});

        // Requires MINING_SPEED_1 and a level-two Workshop, and its grid line list holds both
        // entries used by its neighbours.
        Techs.techs.Add(new MiningSpeedTechInfo()
	    {
			typeId = TechID.MINING_SPEED_2,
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
					targetId = (int)TechID.MINING_SPEED_1
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 20
				}
			},
			researchTime = 300.0f,
			isAvailable = true,
	        processReductionFactor = 0.25f,
			gridPos = new FloorIntVector2(0, -3),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, -3, 5, 0),
                new TechGridLine(1, -3, 5, 0)
            }
		});

        // Final tier needs MINING_SPEED_2 and costs 30 each of steel, tools and books.
        Techs.techs.Add(new MiningSpeedTechInfo()
	    {
			typeId = TechID.MINING_SPEED_3,
			category = TechCategory.MINING,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_3)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.MINING_SPEED_2
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.STEEL,
					quantity = 30
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 30
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.BOOKS,
					quantity = 30
				}
			},
			researchTime = 450.0f,
			isAvailable = true,
	        processReductionFactor = 0.50f,
			gridPos = new FloorIntVector2(0, -3),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, -3, 5, 0)
            }
		});
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The factor goes first, and the base fields are written at the offset it advanced to.
		offset = DataEncoder.Encode(processReductionFactor, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
        // Below bundle version 248 nothing is read here. The base then reads from the unchanged
        // offset, and processReductionFactor keeps whatever value the instance already held.
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);
        }

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
