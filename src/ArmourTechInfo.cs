/*
 * Defines the three military armour technologies, each with a damageReductionMultiplier. OnInit
 * appends them to Techs.techs as a chain: each level requires the one before and needs a higher
 * Workshop age. PopulateDescription shows one minus the multiplier as a whole percentage. The
 * multiplier is written ahead of the base data in the binary stream.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArmourTechInfo : TechInfo
{
    /// <summary>
    /// The description shows one minus this value as a percentage, so 0.8, 0.6 and 0.4 give 20, 40
    /// and 60.
    /// </summary>
    public float damageReductionMultiplier;

    protected override string PopulateDescription(string description)
    {
        // RoundToInt absorbs float error: 1 - 0.8f is slightly under 0.2, which gives 19.99...,
        // and that rounds to 20 rather than being cut to 19.
        return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt((1f - damageReductionMultiplier) * 100f).ToString());
    }

    [RuntimeInitializeOnLoadMethod]
    static void OnInit()
    {
        #region TECH OVERRIDES

        // ARMOUR_1 is the chain's entry point, with no requirements and a LEVEL_1 Workshop.
        Techs.techs.Add(new ArmourTechInfo()
        {
            typeId = TechID.ARMOUR_1,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_1)
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.STONE, quantity = 10},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10}
            },
            researchTime = 150f,
            isAvailable = true,
            damageReductionMultiplier = 0.8f,
            gridPos = new FloorIntVector2(0, 0),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(1,0,5,0),
            }
        });
        // Requires ARMOUR_1 and raises the Workshop age to LEVEL_2; ARMOUR_3 below repeats the
        // pattern at LEVEL_3.
        Techs.techs.Add(new ArmourTechInfo()
        {
            typeId = TechID.ARMOUR_2,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_2)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.ARMOUR_1},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.PLANKS, quantity = 10},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.IRON, quantity = 10},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 20}
            },
            researchTime = 300f,
            isAvailable = true,
            damageReductionMultiplier = 0.6f,
            gridPos = new FloorIntVector2(0, 0),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-6,0,5,0),
                new TechGridLine(1,0,5,0),
            }
        });
        Techs.techs.Add(new ArmourTechInfo()
        {
            typeId = TechID.ARMOUR_3,
            category = TechCategory.MILITARY,
            researchBuildingAges = new List<BuildingAge>()
            {
                new (BuildingID.Workshop, Age.LEVEL_3)
            },
            requirements = new List<Requirement>()
            {
                new Requirement{type = Requirement.Type.Tech_Researched, targetId = (int)TechID.ARMOUR_2},
            },
            costs = new List<Cost>()
            {
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.BRICKS, quantity = 20},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.STEEL, quantity = 20},
                new Cost {type = Cost.Type.ITEM, itemTypeId = ItemID.TOOLS, quantity = 30}
            },
            researchTime = 450f,
            isAvailable = true,
            damageReductionMultiplier = 0.4f,
            gridPos = new FloorIntVector2(0, 0),
            gridLines = new List<TechGridLine>()
            {
                new TechGridLine(-6,0,5,0),
            }
        });

        #endregion
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // Written before the base data, so Deserialise must read it at the same position.
        offset = DataEncoder.Encode(damageReductionMultiplier, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Read without any bundle-version check, so every stream this reads must contain the value
        // at this position.
        offset = DataEncoder.Decode(out damageReductionMultiplier, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
