/*
 * Registers the two land-route technologies in the shared Techs.techs list at startup, as plain
 * TechInfo entries with no extra fields of their own. The brick tier is chained to the stone tier
 * by a Tech_Researched requirement, and it needs a higher Workshop age.
 */
using UnityEngine;
using System.Collections.Generic;

public class LandRoutesTechInfo : TechInfo
{
	#region Methods

	/// <summary>
	/// Unity runs this once when the runtime loads, so registration needs no explicit call.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{
		// Stone tier: no prerequisite, researched at a level-one Workshop for 20 stone.
		Techs.techs.Add(new TechInfo()
	    {
			typeId = TechID.LAND_ROUTES_STONE,
			category = TechCategory.TRANSPORTATION,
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
			researchTime = 240.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(1, 5, 5, 0)
			}
		});

		// Needs LAND_ROUTES_STONE researched first and a level-two Workshop.
		Techs.techs.Add(new TechInfo()
	    {
			typeId = TechID.LAND_ROUTES_BRICK,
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
					targetId = (int)TechID.LAND_ROUTES_STONE
				}
			},
			costs = new List<Cost>()
			{
				new Cost()
				{
					type = Cost.Type.ITEM,
					itemTypeId = ItemID.BRICKS,
					quantity = 20
				}
			},
			researchTime = 360.0f,
			isAvailable = true,
			gridPos = new FloorIntVector2(0, 5),
			gridLines = new List<TechGridLine>()
			{
				new TechGridLine(-6, 5, 5, 0)
			}
		});
	}

	#endregion
}
