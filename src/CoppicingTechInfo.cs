/*
 * Defines a tech that carries a growthSpeedBonus fraction and registers three agriculture tiers of
 * it at startup, at Workshop age levels 1 to 3. The bonus rises from 0.15 to 0.3 to 0.5 and
 * appears as a whole percentage in the description, and all three tiers share gridPos (0, 4). The
 * bonus is serialised ahead of the base TechInfo fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoppicingTechInfo : TechInfo
{
    public float growthSpeedBonus;

    protected override string PopulateDescription(string description) {
        // Example: 0.15f * 100f is only close to 15, and RoundToInt turns it into exactly 15, so
        // "<amount>" becomes "15". Rounding keeps float error out of the text.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(this.growthSpeedBonus * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        Techs.techs.Add(new CoppicingTechInfo() {
            typeId = TechID.COPPICING_1,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 10 } },
            researchTime = 150f,
            growthSpeedBonus = 0.15f,
            isAvailable = true,
            gridPos = new FloorIntVector2(0, 4),
            gridLines = new List<TechGridLine>() { new TechGridLine(1, 4, 5) }
        });
        // The second and third tiers each require one tech by numeric id. Only the first tier has
        // no requirements and needs no Tools.
        Techs.techs.Add(new CoppicingTechInfo() {
            typeId = TechID.COPPICING_2,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 0 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 15 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 15 } },
            researchTime = 300f,
            growthSpeedBonus = 0.3f,
            isAvailable = true,
            gridPos = new FloorIntVector2(0, 4),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, 4, 5), new TechGridLine(1, 4, 5) }
        });
        Techs.techs.Add(new CoppicingTechInfo() {
            typeId = TechID.COPPICING_3,
            category = TechCategory.AGRICULTURE,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 1 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 20 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 } },
            researchTime = 600f,
            growthSpeedBonus = 0.5f,
            isAvailable = true,
            gridPos = new FloorIntVector2(0, 4),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, 4, 5) }
        });
    }

    public override int Serialise(byte[] buffer, int offset) {
        // Written before the base data. Deserialise reads it first for the same reason, and the
        // returned offset points past both.
        offset = DataEncoder.Encode(this.growthSpeedBonus, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.growthSpeedBonus, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
