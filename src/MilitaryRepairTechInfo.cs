/*
 * Defines repair technologies that carry a hit-point multiplier, registers three chained tiers at
 * startup, and feeds the multiplier into descriptions and save data. Each tier requires the
 * previous one through Tech_Researched and needs a higher Workshop age. The multipliers step
 * through 1.2, 1.4 and 1.6. Serialisation writes the multiplier ahead of the base TechInfo fields,
 * and deserialisation must read them back in that same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class MilitaryRepairTechInfo : TechInfo
{
	#region Fields

	/// <summary>
	/// Kept above 1.0 by every registered tier, because the description shows only the part above
	/// 1.0.
	/// </summary>
	public float hitPointMultiplier;

	#endregion

	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Base placeholders are filled first, then every "<amount>" becomes the gain over 1.0 as a
		// rounded percentage: 1.2 gives (1.2 - 1) * 100 = 20, 1.4 gives 40 and 1.6 gives 60.
		// Rounding absorbs float error such as 1.2f - 1 landing slightly above 0.2.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt((hitPointMultiplier - 1.0f) * 100.0f).ToString());
	}

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// First tier: no prerequisite, a level-one Workshop, and ten stone plus ten planks.
		Techs.techs.Add(new MilitaryRepairTechInfo()
	    {
			typeId = TechID.REPAIR_1,
			category = TechCategory.MILITARY,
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
					quantity = 10
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 10
				}
			},
			researchTime = 150.0f,
			isAvailable = true,
	        hitPointMultiplier = 1.2f,
			gridPos = new FloorIntVector2(0, -5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, -5, 5, 0)
			}
		});

	    // The middle tier lists both grid line entries, while the first and last tiers each carry
	    // only one of them.
	    Techs.techs.Add(new MilitaryRepairTechInfo()
	    {
			typeId = TechID.REPAIR_2,
			category = TechCategory.MILITARY,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.REPAIR_1
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 10
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.IRON,
					quantity = 10
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 20
				}
			},
			researchTime = 300.0f,
			isAvailable = true,
	        hitPointMultiplier = 1.4f,
			gridPos = new FloorIntVector2(0, -5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, -5, 5, 0),
                new TechGridLine(1, -5, 5, 0)
            }
		});

	    // Final tier needs REPAIR_2 and a level-three Workshop, and costs bricks, steel and 30
	    // tools.
	    Techs.techs.Add(new MilitaryRepairTechInfo()
	    {
			typeId = TechID.REPAIR_3,
			category = TechCategory.MILITARY,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_3)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.REPAIR_2
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.BRICKS,
					quantity = 20
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.STEEL,
					quantity = 20
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.TOOLS,
					quantity = 30
				}
			},
			researchTime = 450.0f,
			isAvailable = true,
	        hitPointMultiplier = 1.6f,
			gridPos = new FloorIntVector2(0, -5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, -5, 5, 0)
			}
		});
	}

	/// <summary>
	/// Writes the multiplier, then passes the advanced offset to the base so its fields follow. The
	/// result is the offset just past everything written.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(hitPointMultiplier, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	/// <summary>
	/// Mirrors Serialise: the multiplier is read first, then the base fields from the advanced
	/// offset.
	/// </summary>
	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out hitPointMultiplier, buffer, offset);

		return base.Deserialise(buffer, offset);
	}

	#endregion
}
