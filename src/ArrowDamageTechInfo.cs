/*
 * Defines the three arrow damage technologies, each holding a damage multiplier. The description
 * shows the multiplier's excess over 1 as a percentage. OnInit appends the techs to Techs.techs,
 * and each later level requires the one before. Serialise and Deserialise put the multiplier ahead
 * of the base class data.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArrowDamageTechInfo : TechInfo
{
    /// <summary>
    /// Treated as a factor over 1: the bonus shown in the description is (damageMultiplier - 1) ×
    /// 100.
    /// </summary>
    public float damageMultiplier;

    protected override string PopulateDescription(string description)
    {
        // Worked values: 1 gives "0", 1.5 gives "50" and 2 gives "100". A value under 1 would
        // produce a negative number.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt((damageMultiplier - 1f) * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        // ARROWS_1 has a multiplier of exactly 1, so its <amount> placeholder becomes 0.
        Techs.techs.Add(new ArrowDamageTechInfo()
        {
            typeId = TechID.ARROWS_1,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 20},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 10}
            },
            researchTime = 150f,
            isAvailable = true,
            damageMultiplier = 1f,
            gridPos = new FloorIntVector2(-4, 5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-3, 5, 2, 0),
            }
        });
        Techs.techs.Add(new ArrowDamageTechInfo()
        {
            typeId = TechID.ARROWS_2,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.ARROWS_1},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 30},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 10}
            },
            researchTime = 300f,
            isAvailable = true,
            damageMultiplier = 1.5f,
            gridPos = new FloorIntVector2(0, 5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(1, 5, 2, 0),
            }
        });
        // Last in the chain: it requires ARROWS_2 and, unlike the two earlier levels, defines no
        // gridLines.
        Techs.techs.Add(new ArrowDamageTechInfo()
        {
            typeId = TechID.ARROWS_3,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.ARROWS_2},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.LOGS, quantity = 50},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20}
            },
            researchTime = 450f,
            isAvailable = true,
            damageMultiplier = 2f,
            gridPos = new FloorIntVector2(4, 5),
        });

        #endregion
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Written first, before the base data, and read back first by Deserialise.
        offset = DataEncoder.Encode(damageMultiplier, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Must mirror the order in Serialise; the offset returned by Decode is where the base
        // class resumes reading.
        offset = DataEncoder.Decode(out damageMultiplier, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
