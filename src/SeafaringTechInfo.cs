/*
 * Registers the two boat building technologies at startup as plain TechInfo entries, and defines a
 * type whose description and serialisation defer entirely to the base. The first tier requires
 * OPTICS to be researched. The second requires the first tier and a level-two Workshop.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeafaringTechInfo : TechInfo
{
	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Adds nothing, so placeholders are filled only by the base.
		return base.PopulateDescription(description);
	}

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// First tier costs ten planks at a level-one Workshop.
		Techs.techs.Add(new TechInfo()
	    {
			typeId = TechID.BOAT_BUILDING_1,
			category = TechCategory.TRANSPORTATION,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_1)
			},
			requirements =new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.OPTICS
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 10
				}
			},
			researchTime = 150.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 0),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, 0, 5, 0)
			}
		});

		// Second tier costs 20 planks and 20 iron.
		Techs.techs.Add(new TechInfo()
	    {
			typeId = TechID.BOAT_BUILDING_2,
			category = TechCategory.TRANSPORTATION,
			researchBuildingAges = new List<BuildingAge>()
			{
				new BuildingAge(BuildingID.Workshop, Age.LEVEL_2)
			},
			requirements = new List<Requirement>()
			{
				new Requirement()
				{
					type = Requirement.Type.Tech_Researched,
					targetId = (int)TechID.BOAT_BUILDING_1
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.PLANKS,
					quantity = 20
				},
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.IRON,
					quantity = 20
				}
			},
			researchTime = 240.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 0),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, 0, 5, 0)
			}
		});
	}

	/// <summary>
	/// There are no extra fields, so the byte layout is the same as the base TechInfo.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset)
	{
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		return base.Deserialise(buffer, offset);
	}

	#endregion
}
