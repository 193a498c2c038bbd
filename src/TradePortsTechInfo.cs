/*
 * Defines three trade port techs and adds them to Techs.techs at Unity load, all with isAvailable
 * false, so Techs.Get leaves them out of availableTechs. Each tier sets additionalPorts to 1. The
 * first tier has an empty cost list and keeps TechInfo's empty requirements list. Tiers two and
 * three each need a prior tech and a trade reputation condition. additionalPorts is written ahead
 * of the base TechInfo block and read back without a version check. The class does not override
 * PopulateDescription, so the Lexicon text is returned unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradePortsTechInfo : TechInfo
{
    public int additionalPorts;

    [RuntimeInitializeOnLoadMethod]
    private static void OnInit()
    {
        Techs.techs.Add(new TradePortsTechInfo
        {
            typeId = TechID.TRADE_PORTS_1,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_1) },
            costs = new List<Cost>(),
            researchTime = 480f,
            additionalPorts = 1,
            isAvailable = false
        });
        // Requires the tech with id 85 and a Trade_Reputation requirement with targetId 1. Tier
        // three uses ids 86 and 2 and doubles the energy cost to 200.
        Techs.techs.Add(new TradePortsTechInfo
        {
            typeId = TechID.TRADE_PORTS_2,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 85 },
                new Requirement { type = Requirement.Type.Trade_Reputation, targetId = 1 }
            },
            costs = new List<Cost>
            {
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.ENERGY_L2, quantity = 100 }
            },
            researchTime = 780f,
            additionalPorts = 1,
            isAvailable = false
        }
        );
        Techs.techs.Add(new TradePortsTechInfo
        {
            typeId = TechID.TRADE_PORTS_3,
            category = TechCategory.TRADE,
            researchBuildingAges = new List<BuildingAge> { new BuildingAge(BuildingID.Workshop, Age.LEVEL_2) },
            requirements = new List<Requirement>
            {
                new Requirement { type = Requirement.Type.Tech_Researched, targetId = 86 },
                new Requirement { type = Requirement.Type.Trade_Reputation, targetId = 2 }
            },
            costs = new List<Cost>
            {
                new Cost { type = Cost.Type.ITEM, itemTypeId = ItemID.ENERGY_L2, quantity = 200 }
            },
            researchTime = 780f,
            additionalPorts = 1,
            isAvailable = false
        }
        );
    }

    /// <summary>
    /// The int precedes the base fields in the layout, matching the read order in Deserialise.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.additionalPorts, buffer, offset);

        return base.Serialise(buffer, offset);
    }

    /// <summary>
    /// There is no bundle version gate, so data of every bundle version must contain this int.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.additionalPorts, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
