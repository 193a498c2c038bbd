/*
 * Defines three cannonball damage technologies, each with a damage multiplier whose excess over 1
 * the description shows as a percentage. OnInit appends them to Techs.techs as a chain where each
 * level requires the previous one, all researched at a LEVEL_3 Workshop. Serialise and Deserialise
 * place the multiplier ahead of the base class data in matching order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CannonballDamageTechInfo : TechInfo
{
    public float damageMultiplier;

    protected override string PopulateDescription(string description)
    {
        // Worked values: 1 gives "0", 1.5 gives "50" and 2 gives "100". RoundToInt guards against
        // float error in the subtraction.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt((damageMultiplier - 1f) * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        // Entry level with no requirements; its multiplier of 1 makes the shown bonus 0.
        Techs.techs.Add(new CannonballDamageTechInfo()
        {
            typeId = TechID.CANNONBALL_DAMAGE_1,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 10},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20}
            },
            researchTime = 300f,
            isAvailable = true,
            damageMultiplier = 1f,
            gridPos = new FloorIntVector2(-4, 5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-3, 5, 2, 0),
            }
        });
        // Requires CANNONBALL_DAMAGE_1 and adds BOOKS to the cost on top of IRON and TOOLS.
        Techs.techs.Add(new CannonballDamageTechInfo()
        {
            typeId = TechID.CANNONBALL_DAMAGE_2,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.CANNONBALL_DAMAGE_1},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 10},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 20}
            },
            researchTime = 360f,
            isAvailable = true,
            damageMultiplier = 1.5f,
            gridPos = new FloorIntVector2(0, 5),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(1, 5, 2, 0),
            }
        });
        // Final level: it requires CANNONBALL_DAMAGE_2, replaces IRON with GOLD in its costs and
        // has no gridLines.
        Techs.techs.Add(new CannonballDamageTechInfo()
        {
            typeId = TechID.CANNONBALL_DAMAGE_3,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.CANNONBALL_DAMAGE_2},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.BOOKS, quantity = 30},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.GOLD, quantity = 10}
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
        // The multiplier precedes the base data, and the offset returned by the base call marks
        // the end of everything written.
        offset = DataEncoder.Encode(damageMultiplier, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Decoded without a version check, at the same position where Serialise wrote it, before
        // the advanced offset is handed to the base.
        offset = DataEncoder.Decode(out damageMultiplier, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
