/*
 * Defines a tech type that carries one float, multiplier, and registers three tiers of it in the
 * shared Techs.techs list at startup. Each tier is researched at the Workshop at a higher age
 * level, costs more items and takes longer, while multiplier rises from 0.2 to 0.5 to 1. The
 * multiplier is shown in the description as a whole percentage and is written ahead of the base
 * TechInfo data when serialised.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionSpeedTechInfo : TechInfo
{
    /// <summary>
    /// Holds a fraction, not a factor: 0.2 is shown as 20 in the description.
    /// </summary>
    public float multiplier;

    protected override string PopulateDescription(string description) {
        // Fills the base text first, then replaces every "<amount>" with the rounded percentage;
        // for the second tier, 0.5f * 100f gives 50. Text without the placeholder comes back
        // unchanged.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(this.multiplier * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        // Unity calls this once at runtime start, and each Add appends, so calling it again would
        // add duplicate entries.
        Techs.techs.Add(new ConstructionSpeedTechInfo() {
            typeId = TechID.CONSTRUCTION_SPEED_1,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 10 } },
            researchTime = 180f,
            isAvailable = true,
            multiplier = 0.2f,
            gridPos = new FloorIntVector2(0, -6),
            gridLines = new List<TechGridLine>() { new TechGridLine(1, -6, 5) }
        });
        // The later tiers each add a Tech_Researched requirement on a numeric tech id, and all
        // three tiers share gridPos (0, -6).
        Techs.techs.Add(new ConstructionSpeedTechInfo() {
            typeId = TechID.CONSTRUCTION_SPEED_2,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 5 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 } },
            researchTime = 270f,
            isAvailable = true,
            multiplier = 0.5f,
            gridPos = new FloorIntVector2(0, -6),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, -6, 5), new TechGridLine(1, -6, 5) }
        });
        Techs.techs.Add(new ConstructionSpeedTechInfo() {
            typeId = TechID.CONSTRUCTION_SPEED_3,
            category = TechCategory.CONSTRUCTION,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 6 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.STEEL, quantity = 30 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 } },
            researchTime = 360f,
            isAvailable = true,
            multiplier = 1f,
            gridPos = new FloorIntVector2(0, -6),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, -6, 5) }
        });
    }

    public override int Serialise(byte[] buffer, int offset) {
        // The subclass field goes first, so Deserialise must read it before passing the advanced
        // offset to the base. Swapping the order in only one of the two methods would misalign
        // every later field.
        offset = DataEncoder.Encode(this.multiplier, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.multiplier, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
