/*
 * Defines two techs that reduce the trade visit interval and adds them to Techs.techs at Unity
 * load, both with isAvailable false. intervalReductionPercentage is already a whole percent,
 * unlike the fraction used by the commission techs. It goes into the description as is and into
 * the binary format ahead of the base TechInfo block.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradeIntervalTechInfo : TechInfo
{
    public int intervalReductionPercentage;

    protected override string PopulateDescription(string description)
    {
        // The int is widened to float and rounded back, so the value is unchanged: 20 becomes "20"
        // in place of "<amount>".
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(intervalReductionPercentage).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        Techs.techs.Add(new TradeIntervalTechInfo
        {
            typeId = TechID.TRADE_VISIT_INTERVAL_1,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 85 }
            },
            costs = new List<Cost> {
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.ENERGY_L1, quantity = 40 }
            },
            researchTime = 480f,
            intervalReductionPercentage = 20,
            isAvailable = false
        });
        // The second tier needs the tech with id 90 and Workshop level 2, and raises the reduction
        // from 20 to 50 percent.
        Techs.techs.Add(new TradeIntervalTechInfo
        {
            typeId = TechID.TRADE_VISIT_INTERVAL_2,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 90 }
            },
            costs = new List<Cost>
            {
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.ENERGY_L2, quantity = 100 }
            },
            researchTime = 840f,
            intervalReductionPercentage = 50,
            isAvailable = false
        }
        );
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.intervalReductionPercentage, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// The value is read with no bundle version check, so every bundle holding this type must
    /// contain the int before the base fields.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.intervalReductionPercentage, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
