/*
 * Defines two trade commission techs and adds them to Techs.techs when Unity loads. Both have
 * isAvailable false, so Techs.Get leaves them out of availableTechs. commissionReduction is a
 * fraction. The description shows it as a rounded percent. Serialisation places
 * commissionReduction ahead of the base TechInfo block. Bundles before 215 stored an int in that
 * slot, which is read into zzz_commissionReduction instead.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradeCommissionTechInfo : TechInfo
{
    public float commissionReduction;

    /// <summary>
    /// Only receives the int stored by bundles older than 215. Serialise never writes it.
    /// </summary>
    public int zzz_commissionReduction;

    protected override string PopulateDescription(string description)
    {
        // Converts the fraction to a whole percent: 0.1 × 100 = 10, so "<amount>" becomes "10".
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(commissionReduction * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        Techs.techs.Add(new TradeCommissionTechInfo
        {
            typeId = TechID.TRADE_COMMISSION_1,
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
            commissionReduction = 0.1f,
            isAvailable = false
        }
        );
        // The second tier needs Workshop level 2 and the tech with id 95. It has the same 0.1
        // reduction as the first tier but costs more and takes 840 seconds instead of 480.
        Techs.techs.Add(new TradeCommissionTechInfo
        {
            typeId = TechID.TRADE_COMMISSION_2,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 95 }
            },
            costs = new List<Cost> {
            new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.ENERGY_L2, quantity = 100 },
            new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 40 },
            },
            researchTime = 840f,
            commissionReduction = 0.1f,
            isAvailable = false
        }
        );
    }


    /// <summary>
    /// commissionReduction is written as a float ahead of the base fields, so Deserialise must read
    /// it first.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.commissionReduction, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // From 215 on, the slot holds a float. Earlier data holds an int, and reading it into
        // commissionReduction would misread those bytes.
        if (Game.instance.currentBundleVersion >= 215)
        {
            offset = DataEncoder.Decode(out this.commissionReduction, buffer, offset);
        }
        else
        {
            // The old int is not converted, so commissionReduction keeps its existing value for
            // these bundles.
            offset = DataEncoder.Decode(out this.zzz_commissionReduction, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
