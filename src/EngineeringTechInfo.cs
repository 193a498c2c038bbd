/*
 * Defines a scientific tech that carries a vehicle speed multiplier and registers two tiers, 1.2
 * and 1.4, at Workshop ages 2 and 3. Unlike the fraction-valued techs, this value is a factor, so
 * the description shows only its excess over 1 as a percentage.
 */
using System.Collections.Generic;
using UnityEngine;

public class EngineeringTechInfo : TechInfo
{
    public float vehicleSpeedIncreaseMultiplier;

    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.vehicleSpeedIncreaseMultiplier, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset) {
        // Below bundle version 390 no multiplier bytes are read, so the field keeps its prior
        // value and the base reads from the unchanged offset. Serialise writes the field
        // unconditionally, so its output matches only reads at version 390 or above.
        if (Game.instance.currentBundleVersion >= 390) {
            offset = DataEncoder.Decode(out this.vehicleSpeedIncreaseMultiplier, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }

    protected override string PopulateDescription(string description) {
        // Subtracts 1 before scaling: 1.2 gives 0.2 * 100, rounded to 20, so "<amount>" reads 20;
        // 1.4 gives 40.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt((this.vehicleSpeedIncreaseMultiplier - 1f) * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit() {
        Techs.techs.Add(new EngineeringTechInfo() {
            typeId = TechID.ENGINEERING_1,
            category = TechCategory.SCIENTIFIC,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30 } },
            researchTime = 300f,
            vehicleSpeedIncreaseMultiplier = 1.2f,
            isAvailable = true,
            gridPos = new FloorIntVector2(0, 0),
            gridLines = new List<TechGridLine>() { new TechGridLine(1, 0, 5) }
        });
        Techs.techs.Add(new EngineeringTechInfo() {
            typeId = TechID.ENGINEERING_2,
            category = TechCategory.SCIENTIFIC,
            researchBuildingAges = new List<BuildingAge>() { new BuildingAge(BuildingID.Workshop, Age.LEVEL_3) },
            requirements = new List<Requirement>() { new Requirement() { type = Requirement.Type.Tech_Researched, targetId = 71 } },
            costs = new List<Cost>() { new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 40 }, new Cost() { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 40 } },
            researchTime = 450f,
            vehicleSpeedIncreaseMultiplier = 1.4f,
            isAvailable = true,
            gridPos = new FloorIntVector2(0, 0),
            gridLines = new List<TechGridLine>() { new TechGridLine(-6, 0, 5) }
        });
    }
}
