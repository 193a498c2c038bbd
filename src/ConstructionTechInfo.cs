/*
 * Registers nine construction techs at startup as plain TechInfo data with no extra fields, so
 * nothing beyond the base class is serialised. The entries fall into three groups by gridPos, (-2,
 * 5), (-2, -1) and (3, 2), and each group has one entry per Workshop age level 1, 2 and 3. The
 * age-1 entries at (-2, 5) and (-2, -1) set no requirements; every other entry lists one or two
 * Tech_Researched requirements by numeric id. Costs and research time grow with age, from 90 up to
 * 750.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionTechInfo : TechInfo
{
    /// <summary>
    /// Unity runs this static method once when the runtime loads. Its order relative to the other
    /// tech classes' OnInit methods is not guaranteed, so the list order across classes should not
    /// be relied on.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // No requirements list is set here, so this entry keeps whatever the base class gives by
        // default.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.SCAFFOLDING_1,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10 } },
            researchTime = 90f,
            gridPos = new FloorIntVector2(-2, 5),
            gridLines = new List<TechGridLine>() { new TechGridLine(-1, 5, 1) },
            isAvailable = true
        });
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.STONEMASONRY_1,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 10 } },
            researchTime = 90f,
            gridPos = new FloorIntVector2(-2, -1),
            gridLines = new List<TechGridLine>() { new TechGridLine(-1, -1, 1) },
            isAvailable = true
        });
        // Requires two techs by numeric id, both as Tech_Researched. It costs 15 stone and 15
        // planks, the two items that the age-1 entries at (-2, 5) and (-2, -1) each cost 10 of.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.CONSTRUCTION_MEDIEVAL,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 52 }, new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 54 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 15 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 15 } },
            researchTime = 180f,
            gridPos = new FloorIntVector2(3, 2),
            gridLines = new List<TechGridLine>() { new TechGridLine(0, 5, 0, 6), new TechGridLine(0, 2, 2), new TechGridLine(4, 2, 2) },
            isAvailable = true
        });
        // Shares gridPos with SCAFFOLDING_1 but lists more gridLines. At age 2, Tools joins the
        // costs, as it does for every age-2 entry here.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.SCAFFOLDING_2,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 50 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 10 } },
            researchTime = 180f,
            isAvailable = true,
            gridPos = new FloorIntVector2(-2, 5),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, 2, 2), new TechGridLine(-4, 5, 1), new TechGridLine(-1, 5, 1), new TechGridLine(-4, 5, 0, 6) }
        });
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.BRICKWORK_1,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 50 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.CLAY, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 10 } },
            researchTime = 180f,
            isAvailable = true,
            gridPos = new FloorIntVector2(-2, -1),
            gridLines = new List<TechGridLine>() { new TechGridLine(-1, -1, 1), new TechGridLine(-4, -1, 1) }
        });
        // Both required ids must be researched. Its research time of 300 is the longest at age 2;
        // the other two age-2 entries take 180.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.CONSTRUCTION_INDUSTRIAL,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 56 }, new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 55 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20 } },
            researchTime = 300f,
            isAvailable = true,
            gridPos = new FloorIntVector2(3, 2),
            gridLines = new List<TechGridLine>() { new TechGridLine(0, 5, 0, 6), new TechGridLine(0, 2, 2), new TechGridLine(4, 2, 2) }
        });
        // GLASS_MAKING_1 and SCAFFOLDING_3 share the same single requirement id and the same
        // research time of 450.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.GLASS_MAKING_1,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 51 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.QUARTZ, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 20 } },
            researchTime = 450f,
            isAvailable = true,
            gridPos = new FloorIntVector2(-2, -1),
            gridLines = new List<TechGridLine>() { new TechGridLine(-1, -1, 1), new TechGridLine(-4, -1, 1) }
        });
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.SCAFFOLDING_3,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 51 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.STEEL, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20 } },
            researchTime = 450f,
            isAvailable = true,
            gridPos = new FloorIntVector2(-2, 5),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, 2, 2), new TechGridLine(-4, 5, 1), new TechGridLine(-1, 5, 1), new TechGridLine(-4, 5, 0, 6) }
        });
        // The final tier at (3, 2) has the largest costs, 30 of each of three items, and the
        // longest research time, 750. Its gridLines drop the TechGridLine(4, 2, 2) that the two
        // earlier entries at this position list.
        Techs.techs.Add(new ConstructionTechInfo() {
            typeId = TechID.CONSTRUCTION_3,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 57 }, new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 58 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.GLASS, quantity = 30 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 30 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 } },
            researchTime = 750f,
            isAvailable = true,
            gridPos = new FloorIntVector2(3, 2),
            gridLines = new List<TechGridLine>() { new TechGridLine(0, 5, 0, 6), new TechGridLine(0, 2, 2) }
        });
    }

    /// <summary>
    /// Only delegates to the base: the class adds no fields, so its byte layout is exactly
    /// TechInfo's and the returned offset is the base's.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// Must stay a mirror of Serialise; any field written there has to be read here at the same
    /// position.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset) {
        return base.Deserialise(buffer, offset);
    }
}
